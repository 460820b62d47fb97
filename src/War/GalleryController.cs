/*
 * Drives the card gallery scene. It lays out a slot for every card in sorted order, then a
 * coroutine fills owned cards with controller-backed cards and unowned ones with placeholders. A
 * three-state machine sequences the work. Initialising creates cards and moves to Idling once the
 * first batch exists and the gallery tutorial popup is done. Idling snaps to a card, turns the
 * first batch face up and handles taps. Exiting loads the details scene additively and returns to
 * Idling when the gallery scene is active again. Static card IDs on the two local directors pass
 * the focused card between the scenes.
 */
using System.Collections;
using System.Collections.Generic;
using FrameworkOverlay;
using DG.Tweening;
using UnityEngine;
using CoreFramework;

namespace War
{
	public sealed class GalleryController : SceneController
	{
		private FSM<GalleryControllerFSM> m_fsm;
		private PopupService m_popupService;
		private TutorialService m_tutorialService;
		private CardInventoryService m_cardInventory;
		private CardFactory m_cardFactory;
		private CardDataLoader m_cardDataLoader;
		private GalleryView m_galleryView;
		/// <summary>
		/// Kept so OnDispose can stop them; the snap and reveal handles are replaced on every entry
		/// into Idling.
		/// </summary>
		private Coroutine m_coroutineCreate;
		private Coroutine m_coroutineSnap;
		private Coroutine m_coroutineReveal;
		/// <summary>
		/// Owned cards made before the initial callback fires; StaggerCardReveals turns these face
		/// up.
		/// </summary>
		private List<CardView> m_cardsToReveal = new List<CardView>();
		private List<string> m_cardsOwned = new List<string>();
		/// <summary>
		/// Tap handling uses key presence here to tell owned cards from placeholders.
		/// </summary>
		private Dictionary<CardView, CardGalleryController> m_cardControllers = new Dictionary<CardView, CardGalleryController>();
		private bool m_allCardsCreated;

		// -------------------------------------------------------

		public GalleryController(LocalDirector localDirector, GalleryView galleryView) : base(localDirector, galleryView, SceneIdentifiers.k_mainMenu)
		{
			m_galleryView = galleryView;
			m_galleryView.ShowLoading();
			m_popupService = GlobalDirector.Service<PopupService>();
			m_tutorialService = GlobalDirector.Service<TutorialService>();
			m_audioService.PlayMusic(AudioIdentifiers.k_musicGallery, true);

			m_cardInventory = GlobalDirector.Service<CardInventoryService>();
			m_cardsOwned = m_cardInventory.GetUnlockedCardIDs();
			m_cardFactory = localDirector.GetFactory<CardFactory>();
			m_cardDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;

			List<CardData> cardsOwned = m_cardInventory.GetUnlockedCards();
			List<string> allCardIds = m_cardDataLoader.GetAllIDs();
			// Owned count against every card ID the loader knows, e.g. 7 of 120.
			m_galleryView.SetProgress(cardsOwned.Count, allCardIds.Count);

			m_fsm = new FSM<GalleryControllerFSM>();
			m_fsm.AddStateBinding<GalleryControllerFSM.State>(GalleryControllerFSM.State.Initialising, StartInitialisingState, null, EndInitialisingState);
			m_fsm.AddStateBinding<GalleryControllerFSM.State>(GalleryControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);
			m_fsm.AddStateBinding<GalleryControllerFSM.State>(GalleryControllerFSM.State.Exiting, StartExitingState, null, EndExitingState);
			m_fsm.Start<GalleryControllerFSM.State>(GalleryControllerFSM.State.Initialising);
		}

		public override void Update()
		{
			m_fsm.Update();
		}

		public override void OnDispose()
		{
			// Also removed here in case disposal happens while Exiting, before EndExitingState
			// runs.
			m_sceneService.OnSceneActive -= OnSceneChanged;
			m_coroutineCreate.Stop();
			m_coroutineSnap.Stop();
			m_coroutineReveal.Stop();
			base.OnDispose();
		}

		// -------------------------------------------------------

		private void StartInitialisingState()
		{
			RegisterBackButton();

			List<CardData> cardDatas = m_cardDataLoader.GetSortedCards();
			foreach (CardData cardData in cardDatas)
			{
				// One container per card, owned or not, named by its card ID; the coroutine adds
				// the cards later.
				GameObject cardContainer = new GameObject(cardData.m_id, typeof(RectTransform));
				m_galleryView.AddCardContainer(cardContainer);
			}
			
			m_coroutineCreate = GlobalDirector.ExecuteCoroutine(StaggerCreateCards(12, OnResourcesLoaded));
		}
		
		/// <summary>
		/// Makes a controller-backed card for each owned ID and a placeholder for the rest, waiting
		/// 0.15 s after owned cards only. The callback fires once, when an owned card is reached
		/// with created &gt;= amount. With amount 12 that is the thirteenth owned card. If fewer
		/// are owned, it fires after the loop. Creation keeps going after the callback, while the
		/// FSM is already idling.
		/// </summary>
		private IEnumerator StaggerCreateCards(int amount, System.Action callback)
		{
			bool callbackTriggered = false;
			List<CardData> cards = m_cardDataLoader.GetSortedCards();
			int created = 0;
			for (int i = 0; i < cards.Count; ++i)
			{
				string cardID = cards[i].m_id;
				if (m_cardsOwned.Contains(cardID))
				{
					// Create actual card
					CardGalleryController cardController = m_cardFactory.CreateGalleryCard(cardID);
					m_cardControllers.Add(cardController.m_cardView, cardController);
					m_galleryView.AddCard(cardController.m_cardView);
					yield return new WaitForSeconds(0.15f);
					// Cards made after Idling has started get their only RefreshNew here, because
					// StartIdlingState refreshes only once all cards exist.
					cardController.RefreshNew();

					if (!callbackTriggered)
					{
						// Cards up to and including the one that triggers the callback are queued,
						// so at most amount + 1, e.g. 13.
						m_cardsToReveal.Add(cardController.m_cardView);
						if (created >= amount)
						{
							callbackTriggered = true;
							callback.SafeInvoke();
						}
					}
					created += 1;
				}
				else
				{
					// Create placeholder
					CardView cardView = m_cardFactory.CreateEmptyCard(cardID);
					m_galleryView.AddCard(cardView);
				}
			}

			m_allCardsCreated = true;
			if (!callbackTriggered)
			{
				callback.SafeInvoke();
			}
		}

		private void OnResourcesLoaded()
		{
			// Idle follows the first-time gallery popup's dismissal, or comes at once if it was
			// seen before.
			m_tutorialService.ShowGalleryOpened(() =>
			{
				m_fsm.ExecuteAction<GalleryControllerFSM.Action>(GalleryControllerFSM.Action.Idle);
			});
		}

		private void EndInitialisingState()
		{
			
		}

		private void StartIdlingState()
		{
			m_galleryView.gameObject.SetActive(true);

			// On entry after creation has finished, e.g. on return from details, every owned card
			// is refreshed again.
			if (m_allCardsCreated)
			{
				foreach (KeyValuePair<CardView, CardGalleryController> cardController in m_cardControllers)
				{
					cardController.Value.RefreshNew();
				}
			}

			// The static ID is the card the details scene was left on. It is cleared after the
			// snap, so a later entry starts at the first card.
			m_coroutineSnap = GlobalDirector.ExecuteCoroutine(SnapToCard(GalleryLocalDirector.s_centeredCardID, () =>
			{
				// Subscribed only after snapping; EndIdlingState removes it, so each entry adds it
				// once.
				m_galleryView.OnTapped += OnCardTapped;

				m_galleryView.HideLoading();

				GalleryLocalDirector.s_centeredCardID = string.Empty;

				m_coroutineReveal = GlobalDirector.ExecuteCoroutine(StaggerCardReveals());
			}));
		}

		/// <summary>
		/// A named card is polled every 0.5 s until the view holds it, since StaggerCreateCards may
		/// still be making it. An empty ID snaps to the first card.
		/// </summary>
		private IEnumerator SnapToCard(string cardID, System.Action callback = null)
		{
			if (cardID != string.Empty)
			{
				while (true)
				{
					if (m_galleryView.HasCard(cardID))
					{
						break;
					}
					yield return new WaitForSeconds(0.5f);
				}
				m_galleryView.SnapToCard(cardID, callback);
			}
			else
			{
				m_galleryView.SnapToFirst(callback);
			}
		}

		private IEnumerator StaggerCardReveals()
		{
			foreach (CardView cardView in m_cardsToReveal)
			{
				cardView.ShowFront(null);
				yield return new WaitForSeconds(0.1f);
			}
			m_galleryView.EnableShowCards();
		}

		private void OnCardTapped(CardView cardView)
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			if (m_cardControllers.ContainsKey(cardView))
			{
				// The view's name serves as the card ID that the details scene focuses on.
				GalleryDetailsLocalDirector.s_centeredCardID = cardView.name;
				m_fsm.ExecuteAction<GalleryControllerFSM.Action>(GalleryControllerFSM.Action.Exit);
			}
			else
			{
				ShowWhereToPopup(cardView.name);
			}
		}

		private void EndIdlingState()
		{
			m_galleryView.OnTapped -= OnCardTapped;
		}

		private void StartExitingState()
		{
			m_sceneService.OnSceneActive += OnSceneChanged;
			m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_galleryDetails, null);
		}

		private void OnSceneChanged(string sceneName)
		{
			// Only the gallery scene becoming active again returns to Idling.
			if (sceneName == SceneIdentifiers.k_gallery)
			{
				m_fsm.ExecuteAction<GalleryControllerFSM.Action>(GalleryControllerFSM.Action.Idle);
			}
		}

		private void EndExitingState()
		{
			m_sceneService.OnSceneActive -= OnSceneChanged;
		}

		private void ShowWhereToPopup(string cardID)
		{
			PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
			popup.SetLocalisedHeaderText(GameTextIdentifiers.k_getCardHeader);

			// Takes the first level in loader order whose rewards include the card and shows
			// m_index + 1, so index 0 reads as level 1. With no match, the booster text is used.
			bool found = false;
			List<LevelData> allLevels = GlobalDirector.Service<MetadataService>().GetLoader<LevelData>().GetAllItems();
			foreach (LevelData levelData in allLevels)
			{
				if (levelData.m_rewards.HasReward("Card", cardID))
				{
					found = true;
					popup.SetLocalisedBodyText(GameTextIdentifiers.k_getCardInLevel, levelData.m_index + 1);
					break;
				}
			}
			
			if (!found)
			{
				popup.SetLocalisedBodyText(GameTextIdentifiers.k_getCardInBooster);
			}
		}

		// -------------------------------------------------------

		private sealed class GalleryControllerFSM : FSMData
		{
			public enum State
			{
				Initialising,
				Idling,
				Exiting
			}

			public enum Action
			{
				Initialise,
				Idle,
				Exit
			}

			public GalleryControllerFSM()
			{
				// Idle is accepted from every state; Exit is accepted only from Idling.
				AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
				AddTransitionInfo(Action.Idle, State.Idling, State.Idling);
				AddTransitionInfo(Action.Idle, State.Exiting, State.Idling);
				AddTransitionInfo(Action.Exit, State.Idling, State.Exiting);
			}
		}
	}
}
