/*
 * Runs the row of placed cards through a small state machine. PlayIntro enters Initialising, which
 * deals the starting cards one by one with flips and focus moves, then moves to Idling and raises
 * OnReady. OnGameWon moves from Idling to Winning, which walks the row triggering each card's win
 * and then calls the win callbacks. In between, callers insert and remove cards, and m_placedCards
 * is kept in the same order as the view's cards. Hover, drop and placing calls turn drag activity
 * into auto-scrolling, hover highlighting, collapsing and hint display on the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace War
{
    public sealed class PlacedCardsController : Controller
	{
        private sealed class PlacedCardsControllerFSM : FSMData
        {
            /// <summary>
            /// Only two transitions are registered: Idle from Initialising, and Win from Idling, so
            /// the intro must reach Idling before Win applies.
            /// </summary>
            public enum Action
            {
                Idle, Win
            }
            public enum State
            {
                Initialising, Idling, Winning
            }

            public PlacedCardsControllerFSM()
            {
                AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
                AddTransitionInfo(Action.Win, State.Idling, State.Winning);
            }
        }

        /// <summary>
        /// Each dealt card waits 0.35 s before its flip and 0.65 s after it, 1 s per card; with 3
        /// cards plus the final 0.65 s wait, the intro lasts about 3.65 s.
        /// </summary>
        private const float k_staggerCardTime = 0.35f;
        private const float k_staggerFlipTime = 0.65f;
        
        private FSM<PlacedCardsControllerFSM> m_fsm = null;

        private PlacedCardsView m_placedCardsView = null;

		private Coroutine m_coroutine = null;

        /// <summary>
        /// m_placedCards is the live row in display order; m_cardsToPlace is the starting set given
        /// to the constructor and read only by the intro.
        /// </summary>
        private List<CardController> m_placedCards = new List<CardController>();
		private List<CardController> m_cardsToPlace = new List<CardController>();

        public event Action OnReady = null;
        /// <summary>
        /// OnGameWon adds to this with +=, so each call adds another subscriber that runs when the
        /// ceremony ends.
        /// </summary>
        private event Action OnWinningCeremonyDone = null;

        public List<CardController> PlacedCards { get { return m_placedCards; } }

        public PlacedCardsController(LocalDirector localDirector, PlacedCardsView view, List<CardController> placedCards) 
            : base(localDirector)
        {
            m_placedCardsView = view;
			m_cardsToPlace = placedCards;

            m_fsm = new FSM<PlacedCardsControllerFSM>();
            m_fsm.AddStateBinding(PlacedCardsControllerFSM.State.Initialising, StartInitialisingState);
            m_fsm.AddStateBinding(PlacedCardsControllerFSM.State.Idling, StartIdlingState);
            m_fsm.AddStateBinding(PlacedCardsControllerFSM.State.Winning, StartWinningState);
        }

        public override void Update()
        {
            m_fsm.Update();
		}
		
		public override void OnDispose()
		{
			// Stops whichever intro or win coroutine is running, so it stops driving the view once
			// the controller is disposed.
			m_coroutine.Stop();
			base.OnDispose();
        }

        public void PlayIntro()
        {
            m_fsm.Start(PlacedCardsControllerFSM.State.Initialising);
        }

        public void AddPlacedCard(int index, CardController cardController, Action callback = null)
        {
            // Inserts into the model and the view at the same index so the two stay aligned; the
            // callback then runs synchronously.
            m_placedCards.Insert(index, cardController);
            m_placedCardsView.AddPlacedCard(index, cardController.m_cardView);
            callback.SafeInvoke();
        }

		public void FocusOnCard(int cardIndex, Action callback = null)
        {
			m_placedCardsView.FocusOnCard(cardIndex, callback);
		}

        public void RemovePlacedCard(CardController cardController, Action callback = null)
        {
            // The model keeps the card until the view's removal animation completes, so
            // PlacedCards still includes it while the animation plays.
            m_placedCardsView.RemovePlacedCard(cardController.m_cardView, () =>
            {
                m_placedCards.Remove(cardController);
                callback.SafeInvoke();
            });
        }

        public void RemovePlacedCardUp(CardController cardController, Action callback = null)
        {
            m_placedCardsView.RemovePlacedCardUp(cardController.m_cardView, () =>
            {
                m_placedCards.Remove(cardController);
                callback.SafeInvoke();
            });
        }

        public void RemovePlacedCardImmediate(CardController cardController)
        {
            // Removes the card from view and model at once, with no animation and no callback.
            m_placedCardsView.RemovePlacedCardImmediate(cardController.m_cardView, false);
            m_placedCards.Remove(cardController);
        }

        public void OnCardHovers(int cardIndex, Vector2 position)
        {
            // A pointer inside the left scroll area tries to scroll left; otherwise, inside the
            // right area, it tries to scroll right. If a scroll started, all slots collapse. If
            // not, including when a Start call returns false, scrolling stops and the hovered
            // index is highlighted.
            bool isScrolling = false;
			if ( RectTransformUtility.RectangleContainsScreenPoint( m_placedCardsView.AutoScrollAreaLeft, position ) )
			{
                isScrolling = m_placedCardsView.StartScrollLeft();
            }
            else if ( RectTransformUtility.RectangleContainsScreenPoint( m_placedCardsView.AutoScrollAreaRight, position ) )
			{
                isScrolling = m_placedCardsView.StartScrollRight();
            }

			if ( !isScrolling )
            {
                m_placedCardsView.StopAutoScrolling();
				m_placedCardsView.TriggerHover(cardIndex);
            }
            else
            {
				m_placedCardsView.CollapseAll();
            }
        }

        public void OnCardDroppedOutside()
        {
            m_placedCardsView.StopAutoScrolling();
            m_placedCardsView.CollapseAll();
        }

        public void OnStartPlacing()
        {
			m_placedCardsView.ShowHints();
        }

        public void OnEndPlacing()
        {
			m_placedCardsView.HideHints();
        }

        public void OnGameWon(Action callback)
        {
            // The callback is attached before the action, so it is already in place when
            // StartWinningState starts the ceremony.
            OnWinningCeremonyDone += callback;
            m_fsm.ExecuteAction(PlacedCardsControllerFSM.Action.Win);
        }

// Intro state

        private void StartInitialisingState()
        {
            m_coroutine = GlobalDirector.ExecuteCoroutine(StaggerPlaceCards(() =>
            {
                m_fsm.ExecuteAction(PlacedCardsControllerFSM.Action.Idle);
            }));
        }

        private IEnumerator StaggerPlaceCards(Action callback)
        {
			// Each card is shown face down, inserted at its index and then flipped; focus follows
			// only from the second card on.
			for ( int i = 0; i < m_cardsToPlace.Count; i++ )
            {
                CardController cardController = m_cardsToPlace[i];

                cardController.m_cardView.ShowCoverImmediate();
                AddPlacedCard(i, cardController);

                yield return new WaitForSeconds(k_staggerCardTime);

                cardController.m_cardView.ShowFront();
                yield return new WaitForSeconds(k_staggerFlipTime);

                if (i > 0)
                {
                    m_placedCardsView.FocusOnCard(i);
                }
            }

            // Focuses the slot at twice the number of placed cards, for example slot 6 after three
            // cards, before the last wait and the Idle transition.
            m_placedCardsView.FocusOnSlot(m_placedCards.Count * 2);
            yield return new WaitForSeconds(k_staggerFlipTime);

            callback.SafeInvoke();
        }

// Idling state

		private void StartIdlingState()
		{
			OnReady.SafeInvoke();
		}

// Winning state

		private void StartWinningState()
        {
			m_coroutine = GlobalDirector.ExecuteCoroutine(StaggerWinCeremony( () =>
			{
				OnWinningCeremonyDone.SafeInvoke();
			}));
        }

        private IEnumerator StaggerWinCeremony(Action callback)
        {
            // Each card takes 0.35 s for the focus move and 0.35 s after TriggerWin, which
            // receives the card's index; four cards take 2.8 s before the callback.
            for (int i = 0; i < m_placedCards.Count; i++)
            {
                m_placedCardsView.FocusOnCard(i);
                yield return new WaitForSeconds(k_staggerCardTime);

                var cardController = m_placedCards[i];
                cardController.TriggerWin(i);
                yield return new WaitForSeconds(k_staggerCardTime);
            }
            callback.SafeInvoke();
        }
	}
}
