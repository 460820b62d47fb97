/*
 * Drives the card details scene, which shows only owned cards and their trivia. The card handed
 * over through GalleryDetailsLocalDirector.s_centeredCardID is created at once. The other owned
 * cards are queued so its neighbours load first, and a coroutine creates one every 0.2 s. The
 * first load fires OnCardLoaded, moving the FSM to Idling. Idling snaps to the focused card, and
 * each focus change updates the trivia and the viewed state.
 */
using System.Collections;
using System.Collections.Generic;
using FrameworkOverlay;
using UnityEngine;
using CoreFramework;

namespace War
{
	public sealed class GalleryDetailsController : SceneController
	{
		private FSM<GalleryDetailsControllerFSM> m_fsm;
		private CardInventoryService m_cardInventory;
		private CardFactory m_cardFactory;
		private CardDataLoader m_cardDataLoader;
		private GalleryDetailsView m_galleryDetailsView;
		private TriviaController m_triviaController;
		private Dictionary<CardView, CardGalleryController> m_cardControllers = new Dictionary<CardView, CardGalleryController>();
		private List<string> m_cardsOwned = new List<string>();
		private List<string> m_cardsToLoad = new List<string>();
		/// <summary>
		/// Bound to OnResourcesLoaded only during Initialising, so only the first firing moves the
		/// FSM.
		/// </summary>
		private event System.Action OnCardLoaded;
		private Coroutine m_coroutineCreate;
		private string m_focusedCardID = string.Empty;

		// -------------------------------------------------------

		public GalleryDetailsController(LocalDirector localDirector, GalleryDetailsView galleryDetailsView) : base(localDirector, galleryDetailsView, string.Empty)
		{
			m_galleryDetailsView = galleryDetailsView;
			m_galleryDetailsView.ShowLoading();

			m_cardFactory = localDirector.GetFactory<CardFactory>();
			m_cardDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;
			m_cardInventory = GlobalDirector.Service<CardInventoryService>();
			m_cardsOwned = m_cardInventory.GetUnlockedCardIDs();

			m_triviaController = new TriviaController(localDirector, m_galleryDetailsView.TriviaView);
			m_triviaController.ClearTrivia();
			m_triviaController.SetMaxTriviaAmount(10);

			m_fsm = new FSM<GalleryDetailsControllerFSM>();
			m_fsm.AddStateBinding<GalleryDetailsControllerFSM.State>(GalleryDetailsControllerFSM.State.Initialising, StartInitialisingState, null, EndInitialisingState);
			m_fsm.AddStateBinding<GalleryDetailsControllerFSM.State>(GalleryDetailsControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);
			m_fsm.Start<GalleryDetailsControllerFSM.State>(GalleryDetailsControllerFSM.State.Initialising);
		}

		public override void Update()
		{
			m_fsm.Update();
		}

		protected override void OnBackButtonRequest()
		{
			// Gives the gallery the last focused card to snap back to.
			GalleryLocalDirector.s_centeredCardID = m_focusedCardID;
			base.OnBackButtonRequest();
		}

		public override void OnDispose()
		{
			m_coroutineCreate.Stop();
			base.OnDispose();
		}

		// -------------------------------------------------------

		private void StartInitialisingState()
		{
			// The gallery's handoff is consumed once and cleared.
			if (GalleryDetailsLocalDirector.s_centeredCardID != string.Empty)
			{
				m_focusedCardID = GalleryDetailsLocalDirector.s_centeredCardID;
				GalleryDetailsLocalDirector.s_centeredCardID = string.Empty;
			}

			// Builds the load order outward from the focused card. Earlier cards are added in
			// order, then reversed when the focus is reached. Later cards go into odd positions,
			// then are appended once those run out. E.g. owned A B C F D E with focus F gives C D
			// B E A. With no focus match the order stays sorted and no card is made here.
			int insertIndex = 0;
			List<CardData> cardDatas = m_cardDataLoader.GetSortedCards();
			foreach (CardData cardData in cardDatas)
			{
				string cardID = cardData.m_id;
				if (!m_cardsOwned.Contains(cardID))
				{
					continue;
				}

				GameObject cardContainer = new GameObject(cardID, typeof(RectTransform));
				m_galleryDetailsView.AddCardContainer(cardContainer);

				if (cardID == m_focusedCardID)
				{
					CardGalleryController cardController = m_cardFactory.CreateGalleryDetailsCard(cardID);
					m_cardControllers.Add(cardController.m_cardView, cardController);
					m_galleryDetailsView.AddCard(cardController.m_cardView);
					m_cardsToLoad.Reverse();
					insertIndex = 1; 
				}
				else if (insertIndex == 0 || insertIndex > m_cardsToLoad.Count - 1)
				{
					m_cardsToLoad.Add(cardID);
				}
				else
				{
					m_cardsToLoad.Insert(insertIndex, cardID);
					insertIndex += 2;
				}
			}

			OnCardLoaded += OnResourcesLoaded;
			m_coroutineCreate = GlobalDirector.ExecuteCoroutine(StaggerCreateCards());
		}

		private void OnResourcesLoaded()
		{
			m_fsm.ExecuteAction<GalleryDetailsControllerFSM.Action>(GalleryDetailsControllerFSM.Action.Idle);
		}

		private void EndInitialisingState()
		{
			// Later loads fire with no subscriber, so Idle is not re-run.
			OnCardLoaded -= OnResourcesLoaded;
		}

		private void StartIdlingState()
		{
			// The back button is active only while idling; EndIdlingState removes it.
			RegisterBackButton();
			
			m_galleryDetailsView.OnFocused += OnCardFocused;

			if (m_focusedCardID != string.Empty)
			{
				m_galleryDetailsView.SnapToCard(m_focusedCardID, () =>
				{
					m_galleryDetailsView.HideLoading();
				});
			}
			else
			{
				m_galleryDetailsView.SnapToFirst(() =>
				{
					m_galleryDetailsView.HideLoading();
				});
			}
		}
		
		private IEnumerator StaggerCreateCards()
		{
			foreach (string cardID in m_cardsToLoad)
			{
				CardGalleryController cardController = m_cardFactory.CreateGalleryDetailsCard(cardID);
				m_cardControllers.Add(cardController.m_cardView, cardController);
				m_galleryDetailsView.AddCard(cardController.m_cardView);
				yield return new WaitForSeconds(0.2f);
				OnCardLoaded.SafeInvoke();
			}

			// If only the focused card is owned, nothing is queued, so this firing still reaches
			// Idling.
			if (m_cardsToLoad.Count == 0)
			{
				OnCardLoaded.SafeInvoke();
			}
		}

		private void OnCardFocused(CardView cardView)
		{
			m_triviaController.ClearTrivia();
			// Every card in this scene is registered in m_cardControllers when it is created, so
			// the lookup finds it.
			m_triviaController.ShowAllTriviaForCard(m_cardControllers[cardView].m_cardData);
			m_focusedCardID = cardView.name;
			m_cardInventory.SetCardViewed(cardView.name);
		}

		private void EndIdlingState()
		{
			UnregisterBackButton();
			m_galleryDetailsView.OnFocused -= OnCardFocused;
		}

		// -------------------------------------------------------

		private sealed class GalleryDetailsControllerFSM : FSMData
		{
			public enum State
			{
				Initialising,
				Idling
			}

			public enum Action
			{
				Initialise,
				Idle
			}

			public GalleryDetailsControllerFSM()
			{
				AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
				AddTransitionInfo(Action.Idle, State.Idling, State.Idling);
			}
		}
	}
}
