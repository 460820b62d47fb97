/*
 * Runs one single-player card-placement level as a finite state machine. The constructor loads the
 * level's reference card and question type, creates the hidden undo powerup, binds start and end
 * handlers for all ten states, and starts the machine in Initialising. Each start handler
 * subscribes to view, hand or powerup events and later moves the machine on by executing an action
 * from a callback. The matching end handler removes those subscriptions, so a state's listeners
 * are meant to live only while that state is current. A turn goes Playing, Placing, then
 * ShowingTrivia or Mistaking, and a mistake is settled through Saving (undo powerup) or
 * DitchingCard (a lost life). Play is executed to return to Playing, and the level ends in Winning
 * or Losing; Update only forwards to the FSM.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using DG.Tweening;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
	public sealed class SinglePlayerController : LevelController
	{
		/// <summary>
		/// Transition table for the level. Only the registered (action, from, to) triples are
		/// transitions. For example, Play returns to Playing from six states, Win is registered
		/// only from Playing and Placing, and Lose is registered only from DitchingCard.
		/// </summary>
		private sealed class SinglePlayerControllerFSM : FSMData
		{
			public enum State
			{
				Initialising,
				Introducing,
				Playing,
				Placing,
				Mistaking,
				ShowingTrivia,
				DitchingCard,
				Saving,
				Winning,
				Losing,
			}

			public enum Action
			{
				Intro,
				Play,
				Place,
				Mistake,
				Trivia,
				DitchCard,
				Save,
				Win,
				Lose,
			}

			public SinglePlayerControllerFSM()
			{
				AddTransitionInfo<Action, State>(Action.Intro, State.Initialising, State.Introducing);
				AddTransitionInfo<Action, State>(Action.Play, State.Introducing, State.Playing);
				AddTransitionInfo<Action, State>(Action.Play, State.Placing, State.Playing);
				AddTransitionInfo<Action, State>(Action.Play, State.Mistaking, State.Playing);
				AddTransitionInfo<Action, State>(Action.Play, State.Saving, State.Playing);
				AddTransitionInfo<Action, State>(Action.Play, State.ShowingTrivia, State.Playing);
				AddTransitionInfo<Action, State>(Action.Play, State.DitchingCard, State.Playing);
				AddTransitionInfo<Action, State>(Action.Place, State.Playing, State.Placing);
				AddTransitionInfo<Action, State>(Action.Trivia, State.Placing, State.ShowingTrivia);
				AddTransitionInfo<Action, State>(Action.Mistake, State.Placing, State.Mistaking);
				AddTransitionInfo<Action, State>(Action.Save, State.Mistaking, State.Saving);
				AddTransitionInfo<Action, State>(Action.DitchCard, State.Mistaking, State.DitchingCard);
				AddTransitionInfo<Action, State>(Action.Win, State.Playing, State.Winning);
				AddTransitionInfo<Action, State>(Action.Win, State.Placing, State.Winning);
				AddTransitionInfo<Action, State>(Action.Lose, State.DitchingCard, State.Losing);
			}
		}

		FSM<SinglePlayerControllerFSM> m_fsm;

		SinglePlayerView m_singlePlayerView;
		TutorialService m_tutorialService;

		PowerupController m_powerupUndo;

		LevelData m_levelData;

		/// <summary>
		/// Looped sound that starts once the undo choice is offered in Mistaking. It is stopped by
		/// a successful undo, by bypassing the save, or in OnDispose.
		/// </summary>
		AudioSource m_sfxSaveOrLose;

		/// <summary>
		/// Number of extra cards dealt at the start. StartWinningState compares it with the current
		/// count to decide whether the game was perfect.
		/// </summary>
		int m_startLives;

		/// <summary>
		/// Set through SetPracticeLevel and first read when Introducing's start animation ends, so
		/// it must be set before then. It adds the practice tutorial, rules out a perfect result,
		/// and skips progress and rewards.
		/// </summary>
		bool m_practice;

		public SinglePlayerController(LocalDirector localDirector, SinglePlayerView levelView, LevelData levelData) : base(localDirector, levelView)
		{
			m_singlePlayerView = levelView;
			m_levelData = levelData;

			// The reference point is set before the FSM starts below, because InitialiseCardsData
			// uses it to update each dealt card's distance.
			if(levelData.m_reference != string.Empty)
			{
				m_referencePoint = m_cardLoader.GetItem(levelData.m_reference);
			}

			SetQuestion(levelData.m_questionType);

			m_audioService.PlayMusic(AudioIdentifiers.k_musicSinglePlayer);

			// Subscribed here and removed in OnDispose. It restores the level music whenever the
			// single-player level scene becomes active again.
			m_sceneService.OnSceneActive += OnSceneChanged;

			m_tutorialService = GlobalDirector.Service<TutorialService>();

			// ----------------------------------------------------------------

			m_powerupUndo = localDirector.GetFactory<PowerupFactory>().CreatePowerup(PowerupType.Undo);
			// The undo powerup stays hidden until a card is misplaced. StartMistakingState shows
			// it, and EndMistakingState and OnBypassSaving hide it.
			m_powerupUndo.HidePowerupImmediate();
			m_singlePlayerView.AttachPowerup(m_powerupUndo.PowerupView);

			// ----------------------------------------------------------------

			m_fsm = new FSM<SinglePlayerControllerFSM>();

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Initialising,
				StartInitialisingState,
				null,
				EndInitialisingState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Introducing,
				StartIntroducingState,
				null,
				EndIntroducingState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Playing,
				StartPlayingState,
				null,
				EndPlayingState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Placing,
				StartPlacingState,
				null,
				EndPlacingState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Mistaking,
				StartMistakingState,
				null,
				EndMistakingState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.ShowingTrivia,
				StartShowingTriviaState,
				null,
				EndShowingTriviaState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.DitchingCard,
				StartDitchingCardState,
				null,
				EndDitchingCardState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Saving,
				StartSavingState,
				null,
				EndSavingState
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Winning,
				StartWinningState,
				null,
				null
			);

			m_fsm.AddStateBinding<SinglePlayerControllerFSM.State>
			(
				SinglePlayerControllerFSM.State.Losing,
				StartLosingState,
				null,
				null
			);

			// Starts the machine in Initialising. No action leads back to Initialising or
			// Introducing, so the setup runs once per controller.
			m_fsm.Start<SinglePlayerControllerFSM.State>(SinglePlayerControllerFSM.State.Initialising);

		}

		public override void Update()
		{
			m_fsm.Update();
		}

		public override void OnDispose()
		{
			// Unsubscribes before base disposal so scene changes no longer reach this controller.
			m_sceneService.OnSceneActive -= OnSceneChanged;

			m_sfxSaveOrLose.SafeStop();

			base.OnDispose();
		}

		public void SetPracticeLevel()
		{
			m_practice = true;
		}

		void StartInitialisingState()
		{
			// The three deals below share this pool in order: hand, placed cards, extras. A card
			// drawn from the pool by one deal is not drawn again by a later one.
			List<CardData> cardsWithCorrectSortType = m_cardLoader.GetCardsWithSortType(m_questionType);

			List<CardData> playerCards = new List<CardData>();
			InitialiseCardsData(ref playerCards, ref cardsWithCorrectSortType, m_levelData.m_playerHand);
			InitialisePlayerHand(playerCards);

			List<CardData> placedCards = new List<CardData>();
			InitialiseCardsData(ref placedCards, ref cardsWithCorrectSortType, m_levelData.m_placedCards);
			InitialisePlacedCards(placedCards);

			List<CardData> extraCards = new List<CardData>();
			InitialiseCardsData(ref extraCards, ref cardsWithCorrectSortType, m_levelData.m_extraCards);
			InitialiseExtraCards(extraCards);

			// Shows one more life counter than there are extra cards in m_extraCards, which
			// InitialiseExtraCards fills. For example, 2 extras give 3 counters and m_startLives =
			// 2.
			m_singlePlayerView.LifeCounterView.Initialise(m_extraCards.Count + 1);

			m_startLives = m_extraCards.Count;

			// After the intro animation, waits 1 second and then executes Intro. The wait is kept
			// in m_coroutine.
			m_singlePlayerView.PlayIntro(delegate
			{
				m_coroutine = GlobalDirector.WaitFor(1.0f, () => m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Intro));
			});

			RegisterBackButton();
		}

		void EndInitialisingState()
		{

		}

		/// <summary>
		/// The chain here is: start animation, then the placed cards' PlayIntro, then OnReady, then
		/// the hand's Initialise, then OnInitialised, then Play. Both handlers are subscribed
		/// before PlayIntro is called, so neither event can fire unobserved.
		/// </summary>
		void StartIntroducingState()
		{
			m_singlePlayerView.m_placedCardsView.AllowListDrag(false);

			m_singlePlayerView.PlayStart(delegate
			{
				m_placedCardsController.OnReady += OnPlacedCardsReady;
				m_playerHandController.OnInitialised += OnPlayerHandInitialised;

				if(m_practice)
				{
					// On practice levels, the practice tutorial must finish before the placed
					// cards' intro begins.
					m_tutorialService.ShowPractice(() => m_placedCardsController.PlayIntro());
				}
                else 
				{
                    m_placedCardsController.PlayIntro();
                }
			});
		}

		void OnPlacedCardsReady()
		{
			m_playerHandController.Initialise();
		}

		void OnPlayerHandInitialised()
		{
			m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Play);
		}

		void EndIntroducingState()
		{
			// Removes the two intro handlers so later ready or initialised events cannot execute
			// Play again.
			m_placedCardsController.OnReady -= OnPlacedCardsReady;
			m_playerHandController.OnInitialised -= OnPlayerHandInitialised;
		}

		void StartPlayingState()
		{
			m_singlePlayerView.m_placedCardsView.AllowListDrag(true);

			// If a next card was picked, placing is enabled only after the game-started tutorial's
			// callback. If the hand is empty, the level is won straight from Playing.
			TriggerNextCard(delegate(bool pickedCard)
			{
				if(pickedCard)
				{
					m_tutorialService.ShowGameStarted
					(
						delegate()
						{
							m_placedCardsController.OnStartPlacing();

							m_playerHandController.OnCardMoved += OnCardMoved;
							m_playerHandController.OnCardDropped += OnSPCardDropped;

							m_singlePlayerView.OnCardSelected += OnCardSelected;
						}
					);
				}
				else
				{
					m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Win);
				}
			});
		}

		/// <summary>
		/// The shared OnCardDropped handling runs before Place, so Placing, which reads
		/// m_placedCard, starts after the drop is handled. A drop outside the drop area leaves the
		/// machine in Playing.
		/// </summary>
		void OnSPCardDropped( CardController cardController, bool inDropArea )
		{
			OnCardDropped(cardController, inDropArea);

			if(inDropArea)
			{
				m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Place);
			}
		}

		void EndPlayingState()
		{
			// Ends placing and removes the drag and drop handlers whichever action left Playing.
			m_placedCardsController.OnEndPlacing();

			m_playerHandController.OnCardMoved -= OnCardMoved;
			m_playerHandController.OnCardDropped -= OnSPCardDropped;

			m_singlePlayerView.OnCardSelected -= OnCardSelected;

			m_singlePlayerView.m_placedCardsView.AllowListDrag(false);
		}

		/// <summary>
		/// Card selection stays available while the placement is being resolved. The checked index
		/// is stored in m_placedCardIndex for the base class's later use.
		/// </summary>
		void StartPlacingState()
		{
			m_singlePlayerView.OnCardSelected += OnCardSelected;

			CardPlacement cardPlacement = CheckCardPlacement(m_placedCard);

			m_placedCardIndex = cardPlacement.m_index;

			ResolvePlacedCardWithFeedback(cardPlacement, delegate (bool success)
			{
				if(success)
				{
					m_tutorialService.ShowWellPlaced
					(
						() => 
						{
							// A correct placement of the last card in hand wins directly from
							// Placing. Otherwise the card's trivia is shown.
							if(!m_playerHandController.HasCardsLeft())
							{
								m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Win);
							}
							else
							{
								m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Trivia);
							}
						}
					);
				}
				else 
				{
					m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Mistake);
				}
			});
		}

		void EndPlacingState()
		{
			m_singlePlayerView.OnCardSelected -= OnCardSelected;
		}

		/// <summary>
		/// Shows the trivia for the placed card. A tap anywhere on the screen confirms it and
		/// returns to Playing.
		/// </summary>
		void StartShowingTriviaState()
		{
			m_singlePlayerView.OnCardSelected += OnCardSelected;
			m_singlePlayerView.OnScreenTapped += OnConfirmTrivia;

			m_singlePlayerView.EnableScreenTap();

			m_singlePlayerView.m_placedCardsView.AllowListDrag(true);

			ShowCardTrivia();
		}

		void OnConfirmTrivia()
		{
			// Drag and screen tap are disabled before Play. StartPlayingState then turns drag back
			// on.
			m_singlePlayerView.m_placedCardsView.AllowListDrag(false);
			m_singlePlayerView.DisableScreenTap();

			m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Play);
		}

		void EndShowingTriviaState()
		{
			m_singlePlayerView.OnCardSelected -= OnCardSelected;
			m_singlePlayerView.OnScreenTapped -= OnConfirmTrivia;

			m_singlePlayerView.HideFeedbackText();

			HideCardTrivia();
		}
		
		/// <summary>
		/// Each step waits for the previous one: the mistake animation, the wrongly-placed
		/// tutorial, the discard button, and the powerup bar. Only then are the two choices armed:
		/// the undo powerup, which leads to Save, and a screen tap, which leads to OnBypassSaving.
		/// </summary>
		void StartMistakingState()
		{
			ShowMistake(() => 
			{
				m_tutorialService.ShowWronglyPlaced(()=> 
				{
					m_singlePlayerView.ShowDiscardButton();
					m_singlePlayerView.ShowPowerups(()=>
					{
						m_singlePlayerView.m_placedCardsView.AllowListDrag(true);

						m_sfxSaveOrLose = m_audioService.PlaySFXLooped(AudioIdentifiers.k_saveOrLose);

						m_singlePlayerView.OnCardSelected += OnCardSelected;
						m_singlePlayerView.OnScreenTapped += OnBypassSaving;
						m_singlePlayerView.EnableScreenTap();

						m_powerupUndo.ShowPowerup();

						m_powerupUndo.OnPowerupSelected += OnUndoSelected;
					});
				});
			});
		}

		/// <summary>
		/// Both choices are unsubscribed before TryUsePowerup, so a tap or a second selection
		/// cannot run while the attempt is pending. If the attempt fails, both are re-armed and
		/// drag is re-enabled so the player can choose again.
		/// </summary>
		void OnUndoSelected()
		{
			m_powerupUndo.OnPowerupSelected -= OnUndoSelected;
			m_singlePlayerView.OnScreenTapped -= OnBypassSaving;

			m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

			m_singlePlayerView.m_placedCardsView.AllowListDrag(false);

			m_powerupUndo.TryUsePowerup( delegate(bool success)
			{
				if(success)
				{
					m_sfxSaveOrLose.SafeStop();

					m_audioService.PlaySFX(AudioIdentifiers.k_powerupUse);

					m_metricsService.LogSinkEvent( "Undo", 1,
						MetricsIdentifiers.k_typeGameplay, MetricsIdentifiers.k_saveCard);

					m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Save);
				}
				else 
				{
					m_singlePlayerView.OnScreenTapped += OnBypassSaving;
					m_powerupUndo.OnPowerupSelected += OnUndoSelected;

					m_singlePlayerView.m_placedCardsView.AllowListDrag(true);
				}
			});
		}

		/// <summary>
		/// Taking the loss: the sound stops, both choices are disarmed, and the save UI is hidden.
		/// Then the lose-life tutorial, sound, counter removal and value reveal run in sequence
		/// before DitchCard.
		/// </summary>
		void OnBypassSaving()
		{
			m_sfxSaveOrLose.SafeStop();

			m_powerupUndo.OnPowerupSelected -= OnUndoSelected;
			m_singlePlayerView.OnScreenTapped -= OnBypassSaving;

			m_singlePlayerView.HidePowerups();
			m_singlePlayerView.HideDiscardButton();

			m_powerupUndo.HidePowerup();

			m_singlePlayerView.m_placedCardsView.AllowListDrag(false);
			
			m_tutorialService.ShowLoseLife(()=>
			{
				m_audioService.PlaySFX(AudioIdentifiers.k_loseLife);

				m_singlePlayerView.LifeCounterView.RemoveCounter( delegate()
				{
					RevealMistakenValue( delegate () 
					{
						m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.DitchCard);
					});
				});
			});
		}

		/// <summary>
		/// Repeats the cleanup that OnBypassSaving and OnUndoSelected partly do, so it holds
		/// whichever path left Mistaking. It also clears the base class's m_mistaking flag.
		/// </summary>
		void EndMistakingState()
		{
			m_singlePlayerView.OnCardSelected -= OnCardSelected;
			m_singlePlayerView.OnScreenTapped -= OnBypassSaving;
			m_singlePlayerView.DisableScreenTap();

			m_singlePlayerView.HideFeedbackText();

			m_mistaking = false;

			m_powerupUndo.OnPowerupSelected -= OnUndoSelected;
			m_powerupUndo.HidePowerup();

			m_singlePlayerView.HidePowerups();
			m_singlePlayerView.HideDiscardButton();
		}

		/// <summary>
		/// Reopens the trivia for the misplaced card once the card-details tutorial finishes. A
		/// screen tap then confirms the loss through OnConfirmedMistake.
		/// </summary>
		void StartDitchingCardState()
		{
			m_tutorialService.ShowCardDetailsOpened(delegate
			{
				m_singlePlayerView.OnCardSelected += OnCardSelected;
				m_singlePlayerView.OnScreenTapped += OnConfirmedMistake;

				m_singlePlayerView.EnableScreenTap();

				m_singlePlayerView.m_placedCardsView.AllowListDrag(true);

				ShowCardTrivia();
			});
		}

		/// <summary>
		/// DitchCard reports whether lives remain. If they do, play resumes after 0.5 seconds. If
		/// not, the machine moves to Losing.
		/// </summary>
		void OnConfirmedMistake()
		{
			HideCardTrivia();

			m_singlePlayerView.DisableScreenTap();

			m_singlePlayerView.m_placedCardsView.AllowListDrag(false);

			DitchCard( delegate(bool hasLives)
			{
				if(hasLives)
				{
					m_coroutine = GlobalDirector.WaitFor(0.5f, () => m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Play));
				}
				else 
				{
					m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Lose);
				}
			});
		}

		void EndDitchingCardState()
		{
			m_singlePlayerView.OnCardSelected -= OnCardSelected;
			m_singlePlayerView.OnScreenTapped -= OnConfirmedMistake;
			m_singlePlayerView.DisableScreenTap();
		}

		void StartSavingState()
		{
			string metricsID = MetricsIdentifiers.k_powerupSave;
			m_attributionService.LogCustomEvent(metricsID);
			m_metricsService.LogEvent(metricsID);

			// Setting m_firstCard makes the next TriggerNextCard use SelectNextCard even if the
			// returned card is the only one in hand.
			m_firstCard = true;

			m_placedCard.m_cardView.PlaySaved
			( 
				delegate()
				{
					// The saved card goes back on top of the hand before it is removed from the
					// placed list. Play follows 0.5 seconds later.
					m_playerHandController.SetTopCard(m_placedCard, delegate()
					{
						m_placedCardsController.RemovePlacedCardImmediate(m_placedCard);

						m_coroutine = GlobalDirector.WaitFor(0.5f, () => m_fsm.ExecuteAction<SinglePlayerControllerFSM.Action>(SinglePlayerControllerFSM.Action.Play)); 
					});
				}
			);
		}

		void EndSavingState()
		{
			m_mistaking = false;
		}

		void StartWinningState()
		{
			// The back button is unregistered during the ceremony, and ShowEndGame registers it
			// again.
			UnregisterBackButton();

			m_singlePlayerView.HideFeedbackText();

			m_metricsService.LogProgressCompleteEvent("Level", m_levelData.m_id);

			// The game is perfect only outside practice when no extra card was used. For example,
			// 2 extras at the start and 2 now is perfect, but 1 now is not.
			bool perfect = !m_practice && m_extraCards.Count == m_startLives;

			if(perfect)
			{				
				ShowPerfect( delegate()
				{
					OnWinningCeremonyDone();

					m_achievementService.LogEvent("PerfectGame", 1);
				});
			}
			else 
			{
				ShowWinning( delegate()
				{
					OnWinningCeremonyDone();
				});
			}
		}

		/// <summary>
		/// Only the first completion of a non-practice level records progress. If the level also
		/// has rewards, ShowWonUI is deferred until the rewards scene unloads. In every other case
		/// it runs immediately.
		/// </summary>
		void OnWinningCeremonyDone()
		{
			bool goToEnd = true;

			if(!m_practice && !m_gameProgressService.IsLevelCompleted(m_levelData.m_index))
			{
				m_gameProgressService.SetCurrentLevelCompleted();

				if(m_levelData.m_rewards.m_items.Count > 0 || m_levelData.m_rewards.m_currencies.Count > 0)
				{
					goToEnd = false;

					// The static fields are set before the load so the rewards scene can read
					// them.
					RewardsLocalDirector.s_showAd = m_gameProgressService.TutorialDone;
					RewardsLocalDirector.s_rewards = m_levelData.m_rewards;
					m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_rewards);
					m_sceneService.CallWhenUnloaded(SceneIdentifiers.k_rewards, () => ShowWonUI());

					int amount = m_levelData.m_rewards.GetCurrencyAmount("credits");

					if(amount > 0)
					{
						m_metricsService.LogSourceCreditsEvent( amount,
							MetricsIdentifiers.k_typeGameplay, MetricsIdentifiers.k_singlePlayer);
					}

					List<string> itemIDs = m_levelData.m_rewards.GetItemIDs("Card");

					foreach(string itemID in itemIDs)
					{
						m_metricsService.LogEvent("CardUnlock", new string[]{ "Singleplayer", itemID });
					}
				}
			}

			if(goToEnd)
			{
				ShowWonUI();
			}
		}

		void ShowWonUI()
		{
			ShowCardTrivia();
			ShowEndGame();
		}

		/// <summary>
		/// Shared end screen for both winning and losing. It is shown once the game-finished
		/// tutorial completes, then re-enables the back button, list drag and card inspection.
		/// </summary>
		void ShowEndGame()
		{
			m_tutorialService.ShowGameFinished(delegate
			{
				RegisterBackButton();

				m_singlePlayerView.m_placedCardsView.AllowListDrag(true);
				m_singlePlayerView.ShowGoBackButton();

				m_singlePlayerView.OnCardSelected += OnCardSelected;

				string metricsID = string.Format(MetricsIdentifiers.k_finishedLevelFormat, m_levelData.m_index);
				m_attributionService.LogCustomEvent(metricsID);
			});
		}

		void StartLosingState()
		{
			// Logs the failure before the back button is removed and the losing sequence plays.
			m_metricsService.LogProgressFailEvent("Level", m_levelData.m_id);

			UnregisterBackButton();

			ShowLosing(()=>	ShowEndGame());
		}

		/// <summary>
		/// Fills cardList up to cardPoolData.m_amount. It first takes distinct random picks from
		/// the listed IDs, removing each from the pool. It then tops up with random cards extracted
		/// from the pool until the amount is reached or the pool is empty. For example, with an
		/// amount of 4, no listed IDs and 10 pool cards, 4 are extracted and 6 remain. With only 2
		/// pool cards, the list ends with 2.
		/// </summary>
		void InitialiseCardsData( ref List<CardData> cardList, ref List<CardData> poolList, CardPoolData cardPoolData)
		{
			if(cardPoolData.m_cardIDS.Count > 0)
			{
				List<string> randomSubset = List.GetDistinctRandoms(cardPoolData.m_cardIDS, cardPoolData.m_amount);

				foreach(string cardID in randomSubset)
				{
					CardData cardData = m_cardLoader.GetItem(cardID);
					cardList.Add(cardData);

					List.RemoveIfContained(poolList, cardData);
				}
			}

			while(cardList.Count < cardPoolData.m_amount)
			{
				if(poolList.Count == 0)
				{
					break;
				}

				CardData cardData = List.ExtractRandom(poolList);
				cardList.Add(cardData);
			}

			// Distances are updated only when the level defines a reference card.
			if(m_referencePoint != null)
			{
				foreach(CardData cardData in cardList)
				{
					cardData.UpdateDistance(m_referencePoint);
				}
			}
		}

		/// <summary>
		/// Selects the next card and reports true once it is selected, or reports false at once
		/// when the hand is empty. After the first card, a hand holding exactly one card uses
		/// SelectLastCard. m_firstCard is cleared on every call.
		/// </summary>
		void TriggerNextCard(System.Action<bool> callback = null)
		{
			if(m_playerHandController.HasCardsLeft())
			{
				if(!m_firstCard && m_playerHandController.GetAmountInHand() == 1)
					m_playerHandController.SelectLastCard(() => callback.SafeInvoke<bool>(true));
				else
					m_playerHandController.SelectNextCard(() => callback.SafeInvoke<bool>(true));
			}
			else 
			{
				callback.SafeInvoke<bool>(false);
			}

			m_firstCard = false;
		}

		/// <summary>
		/// Restores the single-player music when this level's scene becomes active again, such as
		/// after an additively loaded scene unloads.
		/// </summary>
		void OnSceneChanged(string sceneName)
		{
			if(sceneName == SceneIdentifiers.k_levelSP)
			{
				m_audioService.PlayMusic(AudioIdentifiers.k_musicSinglePlayer);
			}
		}
	}
}
