/*
 * Drives the player's hand through a small state machine. Initialising adds the shuffled starting
 * cards to the view one at a time, raises OnInitialised and moves to Playing. In Playing, drag
 * callbacks from the view are turned into controller events. m_currentHand maps each card view in
 * the hand back to its controller; hand counts and drag toggling also read it. Trivia goes through
 * a TriviaController that exists only when the view has a trivia view. Initialise starts the
 * machine, and Update must run each frame to drive it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

namespace War
{
    public sealed class PlayerHandController : Controller
    {
        public event Action<CardController> OnCardStartMoving;
        public event Action<CardController, bool> OnCardMoved;
        public event Action<CardController, bool> OnCardDropped;
        /// <summary>
        /// Raised once, when the starting hand has been added. The handler list is cleared
        /// afterwards, so handlers added later never run.
        /// </summary>
        public event Action OnInitialised;

        public PlayerHandView m_playerHandView { get; private set; }

        private const float k_staggerCardTime = 0.2f;

        private FSM<PlayerHandControllerFSM> m_fsm = null;
        private TriviaController m_triviaController = null;

        private Coroutine m_addHandCoroutine = null;
        
        private List<CardController> m_handToAdd = new List<CardController>();
        /// <summary>
        /// Keyed by view because view events carry only the CardView, and the controller is looked
        /// up from it.
        /// </summary>
        private Dictionary<CardView, CardController> m_currentHand = new Dictionary<CardView, CardController>();

        public PlayerHandController(LocalDirector localDirector, PlayerHandView view, List<CardController> hand)
            : base(localDirector)
        {
            m_playerHandView = view;
            m_playerHandView.Initialise();

            // m_handToAdd refers to the caller's list, not a copy, so the shuffle reorders that
            // list.
            m_handToAdd = hand;
            List.Shuffle(m_handToAdd);

            if (m_playerHandView.TriviaView != null)
            {
                m_triviaController = new TriviaController(localDirector, m_playerHandView.TriviaView);
            }

            m_fsm = new FSM<PlayerHandControllerFSM>();
            // Only Playing has an exit callback, which drops view subscriptions made when Playing
            // was entered.
            m_fsm.AddStateBinding(PlayerHandControllerFSM.State.Initialising, StartInitialisingState, null, null);
            m_fsm.AddStateBinding(PlayerHandControllerFSM.State.Playing, StartPlayingState, null, EndPlayingState);
            m_fsm.AddStateBinding(PlayerHandControllerFSM.State.Locked, StartLockedState, null, null);
        }

        public override void Update()
        {
            m_fsm.Update();
        }

        public override void OnDispose()
        {
            m_addHandCoroutine.Stop();
        }

        public void Initialise()
        {
            // Nothing is added to the hand until this runs; the constructor only builds the state
            // bindings.
            m_fsm.Start(PlayerHandControllerFSM.State.Initialising);
        }

        public void SetQuestionType(SortDataType dataType)
        {
            // With no trivia view there is no controller, and the call does nothing.
            if (m_triviaController != null)
            {
                m_triviaController.ExcludeType(dataType);
            }
        }

        public void ShowTrivia(SortDataType dataType, CardData cardData)
        {
            m_triviaController.ShowTriviaForCard(cardData, dataType);
            m_triviaController.FadeTrivia(1.0f);
        }

        public void ClearTrivia()
        {
            // The trivia content is cleared only after the fade to zero completes.
            m_triviaController.FadeTrivia(0.0f,
            () =>
            {
                m_triviaController.ClearTrivia();
            });
        }

        public void ShowHand(System.Action callback)
        {
            m_playerHandView.RevealHand(callback);
        }

        public void EnableHandDrag()
        {
            foreach (var cardView in m_currentHand)
            {
                cardView.Key.AllowDrag(true);
            }
        }

        public void DisableHandDrag()
        {
            foreach (var cardView in m_currentHand)
            {
                cardView.Key.AllowDrag(false);
            }
        }

        public int GetAmountInHand()
        {
            return m_currentHand.Count;
        }

        public void AddCard(CardController cardController, System.Action callback)
        {
            // Dictionary.Add throws if this view is already in the hand.
            m_currentHand.Add(cardController.m_cardView, cardController);
            m_playerHandView.AddCard(cardController.m_cardView, callback);
        }

        /// <summary>
        /// A card already in the hand is left untouched and callback runs at once. Otherwise the
        /// card is placed in a holder and tweened back into place.
        /// </summary>
        public void ReaddCard(CardController cardController, System.Action callback)
        {
            if (!m_currentHand.ContainsKey(cardController.m_cardView))
            {
                m_currentHand.Add(cardController.m_cardView, cardController);
                m_playerHandView.AddCardImmediate(cardController.m_cardView);
                m_playerHandView.ReturnCard(cardController.m_cardView, callback);
            }
            else
            {
                callback.SafeInvoke();
            }
        }

        public void SetTopCard(CardController cardController, System.Action callback)
        {
            // Unlike AddCard, an existing entry for this view is accepted here.
            m_currentHand.AddOrUpdate(cardController.m_cardView, cardController);
            m_playerHandView.SetTopCard(cardController.m_cardView, callback);
        }

        public bool HasCardsLeft()
        {
            return m_currentHand.Count > 0;
        }

        /// <summary>
        /// The card in the lowest-numbered occupied holder becomes the top card only when the hand
        /// is not empty and no top card is set. In every other case callback runs immediately.
        /// </summary>
        public void SelectNextCard(System.Action callback)
        {
            if (HasCardsLeft() && m_playerHandView.TopCard == null)
            {
                CardView firstCard = m_playerHandView.GetFirstCard();
                CardController firstController = m_currentHand[firstCard];
                m_playerHandView.SetNextTopCard(firstCard,
                () =>
                {
                    callback.SafeInvoke();
                });
            }
            else
            {
                callback.SafeInvoke();
            }
        }

        public void SelectLastCard(System.Action callback)
        {
            // The next card is chosen only after the last-card animation ends.
            m_playerHandView.PlayLastCard(
            () =>
            {
                SelectNextCard(callback);
            });
        }

        private void StartInitialisingState()
        {
            // The coroutine handle is kept so OnDispose can stop it.
            m_addHandCoroutine = GlobalDirector.ExecuteCoroutine(
                StaggerSetHand(
                () =>
                {
                    OnInitialised.SafeInvoke();
                    OnInitialised = null;
                    m_fsm.ExecuteAction(PlayerHandControllerFSM.Action.Play);

                }));
        }

        /// <summary>
        /// Each card is added without a callback and followed by a 0.2 second wait. A five-card
        /// hand therefore calls callback after five waits, about 1.0 second.
        /// </summary>
        private IEnumerator<WaitForSeconds> StaggerSetHand(System.Action callback)
        {
            foreach (var cardController in m_handToAdd)
            {
                AddCard(cardController, null);
                yield return new WaitForSeconds(k_staggerCardTime);
            }
            
            callback.SafeInvoke();
        }

        private void StartPlayingState()
        {
            // Playing is entered through the Play action from either Initialising or Locked.
            m_playerHandView.PlayDisplayHand();

            m_playerHandView.OnCardStartMoving += OnCardViewStartedMoving;
            m_playerHandView.OnCardMoved += OnCardViewMoved;
            m_playerHandView.OnCardDropped += OnCardViewDropped;
        }

        private void OnCardViewStartedMoving(CardView cardView)
        {
            CardController cardController = m_currentHand[cardView];
            OnCardStartMoving.SafeInvoke(cardController);
        }

        private void OnCardViewMoved(CardView cardView)
        {
            // Reports whether the card's transform position currently lies inside the drop area,
            // so listeners can react before the card is released.
            bool wasDropped = RectTransformUtility.RectangleContainsScreenPoint(m_playerHandView.DropArea, cardView.transform.position);
            CardController cardController = m_currentHand[cardView];
            OnCardMoved.SafeInvoke(cardController, wasDropped);
        }

        private void OnCardViewDropped(CardView cardView)
        {
            // Use the cardController for events. It could have been removed since the view stuff is async.
            CardController cardController = null;
            if (m_currentHand.ContainsKey(cardView))
            {
                cardController = m_currentHand[cardView];
            }
            
            // A drop inside the area takes the card out of both the view and the hand. A drop
            // anywhere else tweens it back to its holder.
            bool wasDropped = RectTransformUtility.RectangleContainsScreenPoint(m_playerHandView.DropArea, cardView.transform.position);
            if (wasDropped)
            {
                m_playerHandView.DetachCard(cardView);
                m_currentHand.Remove(cardView);
            }
            else
            {
                m_playerHandView.ReturnCard(cardView);
            }

            if (cardController != null)
            {
                OnCardDropped.SafeInvoke(cardController, wasDropped);
            }
        }

        private void EndPlayingState()
        {
            m_playerHandView.OnCardMoved -= OnCardViewMoved;
            m_playerHandView.OnCardDropped -= OnCardViewDropped;
        }

        private void StartLockedState()
        {
        }

        private sealed class PlayerHandControllerFSM : FSMData
        {
            public enum State
            {
                Initialising,
                Playing,
                Locked,
            }

            public enum Action
            {
                Play,
                Lock,
            }

            public PlayerHandControllerFSM()
            {
                // Play leads to Playing from Initialising or Locked. Lock is accepted only from
                // Playing.
                AddTransitionInfo(Action.Play, State.Initialising, State.Playing);
                AddTransitionInfo(Action.Play, State.Locked, State.Playing);
                AddTransitionInfo(Action.Lock, State.Playing, State.Locked);
            }
        }
    }
}
