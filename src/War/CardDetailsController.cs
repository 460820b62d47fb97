/*
 * Runs the card details scene as a three-state machine. Initialising builds the trivia and the
 * detail card and plays the enter animation, Idling enables the back button, and Exiting plays the
 * exit animation before handing the back request to the base scene controller. The only
 * transitions are Initialising to Idling on Idle and Idling to Exiting on Exit. Control moves
 * forward through animation callbacks and the back button, while Update forwards to the FSM.
 */
using System;
using UnityEngine;

using CoreFramework;

namespace War
{
    public sealed class CardDetailsController : SceneController
    {

        private const string k_animationEnter = "CardDetail_Enter";
        private const string k_animationExit = "CardDetail_Exit";

		private FSM<CardDetailsControllerFSM> m_fsm;

        private CardDataLoader m_cardLoader;
        private CardDetailsView m_cardDetailsView;
        
        private TutorialService m_tutorialService;
        private CardInventoryService m_cardInventory;
        private CardFactory m_cardFactory;
        private TriviaController m_triviaController;

        private CardGalleryController m_cardController;
        private SortDataType m_triviaSortData;
        private string m_cardID = string.Empty;
        private bool m_showStats = true;


        /// <summary>
        /// The state machine is started in Initialising only after the services, loader, factory
        /// and trivia controller are set up, because that state's handler uses all of them.
        /// </summary>
        public CardDetailsController(LocalDirector localDirector, CardDetailsView cardDetailsView, string cardID, bool showStats, SortDataType triviaSortData) : base(localDirector, cardDetailsView) 
		{
            m_cardDetailsView = cardDetailsView;
            m_cardID = cardID;
            m_showStats = showStats;
            m_triviaSortData = triviaSortData;
            m_tutorialService = GlobalDirector.Service<TutorialService>();
            m_cardInventory = GlobalDirector.Service<CardInventoryService>();
            m_cardFactory = localDirector.GetFactory<CardFactory>();
            m_cardLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;
            
            m_triviaController = new TriviaController(localDirector, m_cardDetailsView.TriviaView);
            m_triviaController.ClearTrivia();

            m_fsm = new FSM<CardDetailsControllerFSM>();
			m_fsm.AddStateBinding(CardDetailsControllerFSM.State.Initialising, StartInitialisingState);	
			m_fsm.AddStateBinding(CardDetailsControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);	
			m_fsm.AddStateBinding(CardDetailsControllerFSM.State.Exiting, StartExitingState);
			m_fsm.Start(CardDetailsControllerFSM.State.Initialising);
        }

		public override void Update()
		{
			m_fsm.Update();
        }

        /// <summary>
        /// The back button goes through the Exit action instead of leaving directly, so the exit
        /// animation plays first.
        /// </summary>
        protected override void OnBackButtonRequest()
        {
            m_fsm.ExecuteAction(CardDetailsControllerFSM.Action.Exit);
        }

        private void StartInitialisingState()
        {
            CardData data = m_cardLoader.GetItem(m_cardID);

            // Unspecified means no stat was requested, so the overload without a stat is used.
            if (m_triviaSortData != SortDataType.Unspecified)
            {
                m_triviaController.ShowScienceTriviaForCard(data, m_triviaSortData);
            }
            else
            {
                m_triviaController.ShowScienceTriviaForCard(data);
            }
            
            m_cardController = m_cardFactory.CreateGalleryDetailsCard(m_cardID);
            m_cardDetailsView.SetCard(m_cardController.m_cardView);

            // The Idle action fires only when the enter animation finishes, which keeps the back
            // button unavailable until then.
            m_cardDetailsView.Animator.PlayAnimation(k_animationEnter, () => 
                {
                    m_fsm.ExecuteAction(CardDetailsControllerFSM.Action.Idle);
                });

            // Hiding stats removes the Stats page from the gallery card, which also hides its
            // arrows.
            if (!m_showStats)
            {
                m_cardController.DisableStats();
            }

            // Opening the details marks the card as viewed in the inventory.
            m_cardInventory.SetCardViewed(m_cardID);
        }

        private void StartIdlingState()
        {
            if (m_showStats)
            {
                // When stats are shown, the back button is registered only after the card details
                // tutorial callback runs.
                m_tutorialService.ShowCardDetailsOpened(() => 
                    {
                        RegisterBackButton();
                    });
            }
            else
            {
                RegisterBackButton();
            }
        }

        private void EndIdlingState()
        {
            // Unregistering when Idling ends pairs with the registration made in StartIdlingState.
            UnregisterBackButton();
        }

        private void StartExitingState()
        {
            m_cardDetailsView.Animator.PlayAnimation(k_animationExit, () => 
                {
                    // Calls the base handler directly, bypassing this class's override, which
                    // would only fire Exit again.
                    base.OnBackButtonRequest();
                });
        }

        private sealed class CardDetailsControllerFSM : FSMData
        {
            public enum State
            {
                Initialising,
                Idling,
                Exiting,
            }

            public enum Action
            {
                Idle,
                Exit,
            }

            public CardDetailsControllerFSM()
            {
				AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
				AddTransitionInfo(Action.Exit, State.Idling, State.Exiting);
            }
        }
    }
}
