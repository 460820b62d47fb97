/*
 * Animates a powerup counter and relays taps. Show and Hide scale the whole object to 1 or 0 over
 * k_appearTime with a bounce. ChangeAmount pulses the number text and swaps the digits at the
 * peak.
 */
using System;
using CoreFramework;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace War
{
    public sealed class PowerupUndoView : MonoBehaviour
    {
        public event Action OnSelected;

        private const float k_appearTime = 0.5f;

        [SerializeField]
        private TextMeshProUGUI m_amountText;

        private Tweener m_appearTween;

        private Sequence m_amountSequence;

        private void OnDestroy()
        {
            m_appearTween.Stop();
            m_amountSequence.Stop();
        }

        public void Show()
        {
            // Stopping the previous scale tween keeps a Show and a Hide that overlap from fighting
            // over the transform.
            m_appearTween.Stop();
            m_appearTween = transform.DOScale(1f, k_appearTime).SetEase(Ease.OutBounce);
        }

        public void SetAmount(int amount)
        {
            m_amountText.SafeText(amount.ToString());
        }

        /// <summary>
        /// Scales the text to 1.5 in 0.5s, sets the new number, then scales back in 0.5s, so the
        /// callback fires about 1s later. Starting a new call first stops any running pulse.
        /// </summary>
        public void ChangeAmount(int amount, Action callback = null)
        {
            m_amountSequence.Stop();
            m_amountSequence = DOTween.Sequence();
            m_amountSequence.Append(m_amountText.rectTransform.DOScale(1.5f, k_appearTime).SetEase(Ease.OutBounce));
            m_amountSequence.AppendCallback(() =>
            {
                m_amountText.SafeText(amount.ToString());
            });
            m_amountSequence.Append(m_amountText.rectTransform.DOScale(1f, k_appearTime).SetEase(Ease.InBounce));
            m_amountSequence.OnComplete(() => callback.SafeInvoke());
            m_amountSequence.Play();
        }

        public void Hide()
        {
            m_appearTween.Stop();
            m_appearTween = transform.DOScale(0f, k_appearTime).SetEase(Ease.OutBounce);
        }

        public void HideImmediate()
        {
            m_appearTween.Stop();
            // Skips the tween and sets the scale to zero in the same frame.
            transform.localScale = Vector3.zero;
        }

        public void OnTapped()
        {
            OnSelected.SafeInvoke();
        }
    }
}
