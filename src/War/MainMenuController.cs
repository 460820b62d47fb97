/*
 * Runs the main menu: it starts the menu music, waits until game progress is connected, then
 * refreshes notification markers and mode locks, attaches the view's button events and plays the
 * intro or idle animation before starting its state machine. Initialising refreshes again and,
 * when a user message is pending, moves to Idling only from that message's callback. Each button
 * plays a click sound and switches scene, while practice and multiplayer first check the unlocked
 * card count and otherwise show a popup with the required amount.
 */
namespace War
{
	using System.Collections.Generic;
	using CoreFramework;
	using FrameworkOverlay;

	public sealed class MainMenuController : Controller
	{
		sealed class MainMenuControllerFSM : FSMData
		{
			public enum State
			{
				Initialising,
				Idling
			}

			public enum Action
			{
				Idle
			}

			public MainMenuControllerFSM()
			{
				AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
			}
		}

		/// <summary>
		/// Both are compared with the unlocked card count in CheckModesEnabled and passed to the
		/// popup when a locked mode is pressed.
		/// </summary>
		const int k_practiceModeMinCards = 9;
		const int k_multiplayerModeMinCards = 9;

		FSM<MainMenuControllerFSM> m_fsm;
		AudioService m_audioService;
		UserMessageService m_userMessageService;
		ConnectionService m_connectionService;
		SceneService m_sceneService;
		GameProgressService m_gameProgressService;
		CardInventoryService m_cardInventoryService;
		TransactionService m_transactionService;
		PopupService m_popupService;

		BoosterDataLoader m_boosterDataLoader;

		MainMenuView m_mainMenuView;
		/// <summary>
		/// Static, so the intro plays until it has finished once in this run of the app; it is set
		/// in the animation callback, so leaving before the intro ends plays it again next time.
		/// </summary>
		static bool s_playedIntro = false;
		bool m_practiceEnabled = false;
		bool m_multiplayerEnabled = false;

		public MainMenuController(LocalDirector localDirector, MainMenuView mainView) : base(localDirector)
		{
			m_mainMenuView = mainView;

			m_audioService = GlobalDirector.Service<AudioService>();
			m_audioService.PlayMusic(AudioIdentifiers.k_musicMainMenu, true);

			m_userMessageService = GlobalDirector.Service<UserMessageService>();
			m_connectionService = GlobalDirector.Service<ConnectionService>();
			m_popupService = GlobalDirector.Service<PopupService>();
			m_transactionService = GlobalDirector.Service<TransactionService>();

			m_gameProgressService = GlobalDirector.Service<GameProgressService>();
			m_sceneService = GlobalDirector.Service<SceneService>();
			m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
			m_boosterDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<BoosterData>() as BoosterDataLoader;

			m_fsm = new FSM<MainMenuControllerFSM>();
			m_fsm.AddStateBinding(MainMenuControllerFSM.State.Initialising, StartInitialisingState);
			m_fsm.AddStateBinding(MainMenuControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);

			// Button handlers are attached only here, so presses before the connection reach no
			// handler; removing them in OnDispose is harmless if this never ran.
			m_gameProgressService.CallWhenConnected(() => {
				CheckNotifications();
				CheckModesEnabled();
				m_mainMenuView.OnPracticeRequested += OnPracticeRequested;
				m_mainMenuView.OnSinglePlayerRequested += OnSinglePlayerRequested;
				m_mainMenuView.OnMultiplayerRequested += OnMultiplayerRequested;
				m_mainMenuView.OnGalleryRequested += OnGalleryRequested;
				m_mainMenuView.OnCustomiseRequested += OnCustomiseRequested;
				m_mainMenuView.OnShopRequested += OnShopRequested;
				if (!s_playedIntro)
				{
					m_mainMenuView.PlayIntro(() => {
						s_playedIntro = true;
						m_fsm.Start(MainMenuControllerFSM.State.Initialising);
					});
				}
				else
				{
					m_mainMenuView.PlayIdle();
					m_fsm.Start(MainMenuControllerFSM.State.Initialising);
				}
			});
		}

		public override void Update()
		{
			m_fsm.Update();
		}

		public override void OnDispose()
		{
			m_mainMenuView.OnPracticeRequested -= OnPracticeRequested;
			m_mainMenuView.OnSinglePlayerRequested -= OnSinglePlayerRequested;
			m_mainMenuView.OnMultiplayerRequested -= OnMultiplayerRequested;
			m_mainMenuView.OnGalleryRequested -= OnGalleryRequested;
			m_mainMenuView.OnCustomiseRequested -= OnCustomiseRequested;
			m_mainMenuView.OnShopRequested -= OnShopRequested;
		}

		void StartInitialisingState()
		{
			CheckNotifications();
			CheckModesEnabled();
			if (m_userMessageService.HasNews())
			{
				// Idle runs from the message callback, so Idling starts only after the first
				// message has been handled.
				m_userMessageService.DisplayFirstMessage((amount) =>
				{
					m_fsm.ExecuteAction(MainMenuControllerFSM.Action.Idle);
				});
			}
			else
			{
				m_fsm.ExecuteAction(MainMenuControllerFSM.Action.Idle);
			}
		}

		void StartIdlingState()
		{
		}

		void OnPracticeRequested()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			if (m_practiceEnabled)
			{
				// Static fields read by the single-player scene: exiting it returns to the main
				// menu, and s_random is set for practice.
				SinglePlayerLocalDirector.s_exitSceneID = SceneIdentifiers.k_mainMenu;
				SinglePlayerLocalDirector.s_random = true;
				m_sceneService.SwitchToScene(SceneIdentifiers.k_levelSP);
			}
			else
			{
				ShowMinCardsNeeded(k_practiceModeMinCards);
			}
		}

		void OnSinglePlayerRequested()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			m_sceneService.SwitchToScene(SceneIdentifiers.k_levelSelection);
		}

		void OnMultiplayerRequested()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			if (m_multiplayerEnabled)
			{
				// The lobby opens only if the connection request leaves the service online;
				// otherwise the menu stays.
				m_connectionService.RequestConnect(() =>
				{
					if (m_connectionService.m_isOnline)
					{
						m_sceneService.SwitchToScene(SceneIdentifiers.k_lobby);
					}
				});
			}
			else
			{
				ShowMinCardsNeeded(k_multiplayerModeMinCards);
			}
		}

		void OnGalleryRequested()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			m_sceneService.SwitchToScene(SceneIdentifiers.k_gallery);
		}

		void OnCustomiseRequested()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			m_sceneService.SwitchToScene(SceneIdentifiers.k_customise);
		}

		void OnShopRequested()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			m_sceneService.SwitchToScene(SceneIdentifiers.k_shop);
		}

		void EndIdlingState()
		{
		}

		void CheckNotifications()
		{
			// The gallery marker shows when progress reports any new cards.
			bool hasNewCards = m_gameProgressService.NewCardsAmount > 0;
			m_mainMenuView.ShowGalleryNotification(hasNewCards);

			bool existsBooster = false;
			// The shop marker shows if any booster the player can afford still holds at least one
			// locked card; both loops stop at the first match.
			List<BoosterData> boosters = m_boosterDataLoader.GetAllItems();
			foreach (BoosterData booster in boosters)
			{
				//Player cant afford booster so we can skip checking if theres unlocked cards
				if (!m_transactionService.CanAfford(booster.m_costs))
				{
					continue;
				}

				foreach (string cardID in booster.m_cards)
				{
					if (!m_cardInventoryService.IsCardUnlocked(cardID))
					{
						existsBooster = true;
						break;
					}
				}

				//No need to keep checking
				if (existsBooster)
				{
					break;
				}
			}
			m_mainMenuView.ShowShopNotification(existsBooster);
		}

		/// <summary>
		/// The shop and gallery show only after the tutorial. Practice needs 9 unlocked cards (three
		/// pools of 3 for its level) and multiplayer needs 9.
		/// </summary>
		void CheckModesEnabled()
		{
			m_mainMenuView.ShowShop(m_gameProgressService.TutorialDone);
			m_mainMenuView.ShowGallery(m_gameProgressService.TutorialDone);

			// The counts are inclusive: exactly 9 unlocked cards enables a mode.
			m_practiceEnabled = m_gameProgressService.UnlockedCardsAmount >= k_practiceModeMinCards;
			m_mainMenuView.SetPracticeEnabled(m_practiceEnabled);

			m_multiplayerEnabled = m_gameProgressService.UnlockedCardsAmount >= k_multiplayerModeMinCards;
			m_mainMenuView.SetMultiplayerEnabled(m_multiplayerEnabled);
		}

		void ShowMinCardsNeeded(int amount)
		{
			// The body text is formatted with the required card count.
			PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
			popup.SetLocalisedHeaderText("NotEnoughCardsHeader");
			popup.SetLocalisedBodyText("NotEnoughCardsBodyFormat", amount);
		}
	}
}
