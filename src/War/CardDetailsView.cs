/*
 * Scene view for card details that exposes its animator and trivia view to the controller and
 * hosts the detail card under a holder transform.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class CardDetailsView : SceneView
    {
        public Animator Animator
        {
			get {
				return m_animator;
			}
		}

        public TriviaView TriviaView
        {
            get
            {
                return m_triviaView;
            }
        }

        [SerializeField]
        private TriviaView m_triviaView;

        [SerializeField]
        private RectTransform m_cardHolder;
        
        [SerializeField]
        private Animator m_animator;

        public void SetCard(CardView cardView)
        {
            // Passing false keeps the card's local position, rotation and scale, so it lays out
            // relative to the holder.
            cardView.transform.SetParent(m_cardHolder, false);
        }

    }
}
