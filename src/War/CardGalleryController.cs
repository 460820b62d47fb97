/*
 * Adds a cycle of display states to a gallery card. It keeps an ordered list of available states,
 * starting with Front and Stats, and moves forward or backward through it with wrap-around
 * whenever the view requests the next or previous state.
 */
using System.Collections.Generic;
using UnityEngine;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public class CardGalleryController : CardController
    {
        public CardGalleryView m_cardGalleryView { get; private set; }

        private List<CardAnimationState> m_availableAnimations = new List<CardAnimationState>();

        public CardGalleryController(LocalDirector localDirector, CardGalleryView cardView) : base(localDirector, cardView)
		{
            m_cardGalleryView = cardView;
        }

        /// <summary>
        /// Each call subscribes the handlers and appends both states again, and the factory calls
        /// it once per controller.
        /// </summary>
        public override void Initialise(CardData cardData)
        {
            base.Initialise(cardData);
            m_cardGalleryView.SetAnimationState(CardAnimationState.Front);
            m_cardGalleryView.SetType(cardData.m_type);

            m_cardGalleryView.OnNextAnimationRequested += ShowNextAnimation;
            m_cardGalleryView.OnPreviousAnimationRequested += ShowPreviousAnimation;

            m_availableAnimations.Add(CardAnimationState.Front);
            m_availableAnimations.Add(CardAnimationState.Stats);
        }

        public void DisableStats()
        {
            m_availableAnimations.RemoveIfContained(CardAnimationState.Stats);

            // With one state or fewer there is nothing to cycle through, so the arrows are hidden.
            if (m_availableAnimations.Count <= 1)
            {
                m_cardGalleryView.DisableArrows();
            }
        }

        public void RefreshNew()
        {
            // The new flag is looked up by the card's index, not by its id.
            m_cardGalleryView.SetNew(m_cardInventoryService.IsCardNew(m_cardData.m_index));
        }

        private void ShowNextAnimation()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            int index = GetCurrentAnimationIndex() + 1;
            if (index >= m_availableAnimations.Count)
            {
                index = 0;
            }

            m_cardGalleryView.SetAnimationState(m_availableAnimations[index]);
        }

        private void ShowPreviousAnimation()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            int index = GetCurrentAnimationIndex() - 1;
            if (index < 0)
            {
                index = m_availableAnimations.Count - 1;
            }

            m_cardGalleryView.SetAnimationState(m_availableAnimations[index]);
        }

        /// <summary>
        /// Returns Count when the current state is not in the list. For example, if the view shows
        /// Stats after DisableStats left only Front, the index is 1: next gives 2, which wraps to
        /// 0, and previous gives 1 - 1 = 0.
        /// </summary>
        private int GetCurrentAnimationIndex()
        {
            int index = 0;
            foreach (var state in m_availableAnimations)
            {
                if (state == m_cardGalleryView.m_currentAnimationState)
                {
                    break;
                }

                index++;
            }

            return index;
        }
    }
}
