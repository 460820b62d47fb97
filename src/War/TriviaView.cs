/*
 * Shows one trivia text with previous and next buttons and a row of page dots, and forwards button
 * presses as events to TriviaController. SetTriviaAmount rebuilds the dots, and SetText then marks
 * the dot at the current index. Controls and dots exist only when there is more than one entry.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
    public sealed class TriviaView : MonoBehaviour
    {
        public event Action OnPreviousTrivia;
        public event Action OnNextTrivia;

        private const float k_fadeDuration = 1f;

        [SerializeField]
        private TextMeshProUGUI m_triviaText;

        [SerializeField]
        private RectTransform m_triviaDotHolder;

        [SerializeField]
        private GameObject m_previousTrivia;

        [SerializeField]
        private GameObject m_nextTrivia;

        [SerializeField]
        private GameObject m_triviaDotPrefab;

        [SerializeField]
        private Color m_colourDotOn = Color.white;

        [SerializeField]
        private Color m_colourDotOff = Color.black;

        private Tweener m_fadeTween;
        /// <summary>
        /// Holds the dot instances created by SetTriviaAmount. ClearTrivia destroys them and
        /// empties the list.
        /// </summary>
        private List<Image> m_triviaDots = new List<Image>();

        private void OnDestroy()
        {
            m_fadeTween.Stop();
        }

        public void ClearTrivia()
        {
            m_previousTrivia.SafeSetActive(false);
            m_nextTrivia.SafeSetActive(false);
            m_triviaText.SafeText(string.Empty);

            foreach (Image dot in m_triviaDots)
            {
                // Destroys each dot's GameObject, not just the Image component.
                Destroy(dot.gameObject);
            }

            m_triviaDots.Clear();
        }

        public void SetTriviaAmount(int amount)
        {
            // Clears first, so repeated calls replace the dots instead of adding more.
            ClearTrivia();

            // With 0 or 1 entries, no arrows or dots appear, and SetActiveDot then loops over
            // nothing.
            bool buttons = amount > 1;
            m_previousTrivia.SafeSetActive(buttons);
            m_nextTrivia.SafeSetActive(buttons);

            if (buttons)
            {
                for (int i = 0; i < amount; i++)
                {
                    GameObject dot = Instantiate(m_triviaDotPrefab, m_triviaDotHolder);
                    Image dotImage = dot.GetComponent<Image>();
                    m_triviaDots.Add(dotImage);
                }
            }
        }

        public void SetText(string text, int index)
        {
            // Rewrites the text only when it differs from what is already shown.
            if (m_triviaText.text != text)
            {
                m_triviaText.SetText(text);
            }

            SetActiveDot(index);
        }

        public void OnNextTriviaPressed()
        {
            OnNextTrivia.SafeInvoke();
        }

        public void OnPreviousTriviaPressed()
        {
            OnPreviousTrivia.SafeInvoke();
        }

        public void FadeTrivia(float fadeAmount, Action callback)
        {
            m_fadeTween.Stop();
            // Fades only the text's alpha to fadeAmount over 1s. A new fade stops the previous one
            // first.
            m_fadeTween = m_triviaText.DOFade(fadeAmount, k_fadeDuration).OnComplete(() => callback.SafeInvoke());
        }

        private void SetActiveDot(int index)
        {
            for (int i = 0; i < m_triviaDots.Count; i++)
            {
                // Exactly one dot takes the on colour. An index outside the range leaves every dot
                // off.
                m_triviaDots[i].color = index == i ? m_colourDotOn : m_colourDotOff;
            }
        }
    }
}
