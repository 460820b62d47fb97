/*
 * Runs one two-player card-placing match over Photon on each client, driven by a state machine
 * that moves through the intro, alternating Playing and Waiting turns, placement, mistake and save
 * steps, and a final win, draw or lose screen before rewards. The master client picks the
 * question, deals the starting table card and its own hand, then sends the room data; the other
 * client builds its table and hand from that data. Peer events are subscribed per state and
 * removed when that state ends. Handlers that only set m_forceEndGame and m_endGameRequested hand
 * control to CheckEndGame, which decides when the match moves to EndingGame. StartGame must be
 * called after construction to start the machine.
 */
using Photon;
using UnityEngine;
using System;
using System.Collections.Generic;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
	#region Multi Player Controller
	
	public sealed class MultiPlayerController : LevelController
    {
		#region Constants
		/// <summary>
		/// Size of each player's starting hand; it also seeds the opponent's card counter, since
		/// only that count of the opponent's hand is shown.
		/// </summary>
		public const int k_playerHandAmount = 4;
		/// <summary>
		/// Number of cards the master puts on the table at the start.
		/// </summary>
		const int k_placedCardsAmount = 1;
		#endregion
		#region Private Attributes
		private FSM<MultiPlayerControllerFSM> m_fsm;
		private MultiPlayerView m_multiPlayerView;
		private MultiPlayerPeer m_multiPlayerPeer;
		private LoginService m_loginService;
        private ProfileService m_profileService;
        private CardInventoryService m_cardInventoryService;
        private GameSettingsService m_settingsService;
		private CardController m_opponentCard;
		/// <summary>
		/// Reset at the start of each turn and after a mistake is shown; GetTimeLeft measures from
		/// it.
		/// </summary>
		private DateTime m_turnStartTime = DateTime.MinValue;
		private TimeSpan m_maxTurnTime = TimeSpan.Zero;
		private TimeSpan m_maxMistakeTime = TimeSpan.Zero;
		/// <summary>
		/// Incremented on entering both Playing and Waiting, so it counts the turns of both
		/// players.
		/// </summary>
		private int m_turnsPassed;
		/// <summary>
		/// Counts our turns in a row that ran out of time; entering Placing resets it, and the
		/// fourth in a row ends the match.
		/// </summary>
		private int m_turnsTimedOut;
		/// <summary>
		/// Set when a hand empties or an end or disconnect signal arrives; CheckEndGame acts on it.
		/// </summary>
		private bool m_endGameRequested;
		private bool m_giveRewards;
		/// <summary>
		/// Lets a non-master client end the match; without it, only the master acts on
		/// m_endGameRequested.
		/// </summary>
		private bool m_forceEndGame;
		private bool m_timedOut;
		private bool m_opponentLeft;
		private bool m_playerLeft;
		private bool m_showTimer;
		/// <summary>
		/// Set on the master when it empties its hand while the opponent holds exactly one card;
		/// StartWaitingState then skips CheckEndGame so the opponent gets one last turn.
		/// </summary>
		private bool m_lastChance;
		#endregion
		#region Attributes
		/// <summary>
		/// Filled with the credits amount in StartEndingGameState and handed to the rewards scene
		/// through RewardsLocalDirector.
		/// </summary>
		public RewardsContainer m_rewards = new RewardsContainer();
		#endregion
		#region Constructor Methods	
		/// <summary>
		/// Takes services from GlobalDirector and turns the turn and mistake timers from seconds
		/// into TimeSpans. The four peer handlers subscribed here stay for the controller's life
		/// and are removed in OnDispose. Each state binding gives a start callback, an optional
		/// per-frame update and an optional end callback.
		/// </summary>
		public MultiPlayerController (LocalDirector localDirector, MultiPlayerView levelView, MultiPlayerPeer multiPlayerPeer) : base(localDirector, levelView) 
		{
			m_multiPlayerView = levelView;
			m_loginService = GlobalDirector.Service<LoginService> ();
			m_profileService = GlobalDirector.Service<ProfileService>();
            m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
			m_settingsService = GlobalDirector.Service<SettingsService>() as GameSettingsService;

			m_audioService.PlayMusic (AudioIdentifiers.k_musicMultiPlayer, true);

			m_maxTurnTime = TimeSpan.FromSeconds(m_settingsService.m_multiplayerTurnTimer);
			m_maxMistakeTime = TimeSpan.FromSeconds(m_settingsService.m_multiplayerMistakeTimer);

			m_multiPlayerPeer = multiPlayerPeer;
			m_multiPlayerPeer.OnOpponentInitialised += OnOpponentInitialised;
			m_multiPlayerPeer.OnOpponentEndedGame += OnOpponentRequestedGameEnd;
			m_multiPlayerPeer.OnOpponentDisconnected += OnOpponentRequestedDisconnect;
			m_multiPlayerPeer.OnPlayerDisconnected += OnPlayerDisconnect;

			m_fsm = new FSM<MultiPlayerControllerFSM> ();
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Initialising, StartInitialisingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Introducing, StartIntroducingState, null, EndIntroducingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Playing, StartPlayingState, UpdatePlayingState, EndPlayingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Waiting, StartWaitingState, UpdateWaitingState, EndWaitingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Placing, StartPlacingState, null, EndPlacingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Mistaking, StartMistakingState, UpdateMistakingState, EndMistakingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Saving, StartSavingCardState, null, EndSavingCardState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.EndingGame, StartEndingGameState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Draw, StartDrawState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Winning, StartWinningState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Losing, StartLosingState);
			m_fsm.AddStateBinding<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Rewarding, StartRewardingState);
		}

		/// <summary>
		/// Sends our ID, display name, picture ID and card cover to the opponent, then enters
		/// Initialising; the opponent's copy of this data arrives through OnOpponentInitialised.
		/// </summary>
		public void StartGame()
		{
			m_multiPlayerPeer.SendPlayerData (m_loginService.m_playFabID, m_profileService.GetDisplayName (), m_profileService.GetProfilePictureID(), m_gameProgressService.CardCover);
			m_fsm.Start<MultiPlayerControllerFSM.State> (MultiPlayerControllerFSM.State.Initialising);
		}

		/// <summary>
		/// Unsubscribes itself, so only the first opponent info is applied. The counter starts at
		/// the full hand size, because the opponent is dealt the same number of cards.
		/// </summary>
		private void OnOpponentInitialised(ServerPlayerInfo playerInfo)
		{
			m_multiPlayerPeer.OnOpponentInitialised -= OnOpponentInitialised;

			m_multiPlayerView.OpponentInfoView.SetCoverPrefab (playerInfo.m_coverID);
			m_multiPlayerView.OpponentInfoView.SetCounterAmount (k_playerHandAmount);
			m_multiPlayerView.OpponentInfoView.SetName (playerInfo.m_playerName);
			m_multiPlayerView.OpponentInfoView.SetPictureID (playerInfo.m_playerPicture);
			m_multiPlayerView.OpponentInfoView.SetPlayerID (playerInfo.m_playerID);
		}
		/// <summary>
		/// Only sets flags, so the match does not leave its state at once. CheckEndGame at the next
		/// turn start, or UpdateWaitingState while waiting, moves it to EndingGame, where
		/// m_playerLeft picks the disconnected message.
		/// </summary>
		private void OnPlayerDisconnect()
		{
			m_forceEndGame = true;
			m_endGameRequested = true;
			m_playerLeft = true;
		}
		/// <summary>
		/// m_opponentLeft only picks the message shown in EndingGame; the end itself works like any
		/// other end request.
		/// </summary>
		private void OnOpponentRequestedDisconnect()
		{
			m_opponentLeft = true;
			OnOpponentRequestedGameEnd ();
		}
		private void OnOpponentRequestedGameEnd()
		{
			m_forceEndGame = true;
			m_endGameRequested = true;
		}
		/// <summary>
		/// The state machine runs the update callback of the current state, if it has one, every
		/// frame.
		/// </summary>
		public override void Update () 
		{
			m_fsm.Update ();
		}

		/// <summary>
		/// Removes every peer handler, including those added by states. Removing a delegate that
		/// was never added leaves a C# event unchanged, so this works from any state before
		/// disconnecting from Photon.
		/// </summary>
		public override void OnDispose ()
		{
			base.OnDispose ();

			m_multiPlayerPeer.OnOpponentInitialised -= OnOpponentInitialised;
			m_multiPlayerPeer.OnOpponentPlacedCard -= OnOpponentCardPlaced;
			m_multiPlayerPeer.OnOpponentEndedTurn -= OnOpponentTurnEnded;
			m_multiPlayerPeer.OnOpponentEndedGame -= OnOpponentRequestedGameEnd;
			m_multiPlayerPeer.OnOpponentDisconnected -= OnOpponentRequestedDisconnect;
			m_multiPlayerPeer.OnPlayerDisconnected -= OnPlayerDisconnect;

			PhotonNetwork.Disconnect();
		}
		#endregion

		#region Initialising State
		/// <summary>
		/// Only the master picks the question and deals. The other client waits for the room data
		/// the master sends from InitialiseData.
		/// </summary>
		private void StartInitialisingState()
		{
			m_multiPlayerView.m_placedCardsView.AllowListDrag(false);

            if(PhotonNetwork.isMasterClient)
            {
                if(m_settingsService.m_versusCriteria.Count > 0)
                {
					// A non-empty list of configured criteria takes priority over a random
					// criterion.
					m_questionType = m_settingsService.m_versusCriteria.GetRandom();
                }
                else
                {
                    // Loops until the random value differs from SortDataType.Unspecified, which is not
                    // a usable sort criterion.
                    while (m_questionType == SortDataType.Unspecified)
                    {
                        m_questionType = RandomUtils.RandomEnum<SortDataType>();
                    }
                }

                // The starting table card is drawn only from unlocked cards that fit the chosen
                // sort type.
                List<CardData> allCards = m_cardInventoryService.GetUnlockedCards().FilterByType(m_questionType);
                SetQuestion(m_questionType);

                List<CardData> placedCards = allCards.GetDistinctRandoms(k_placedCardsAmount);
                // The master passes its table cards as the excluded list too, so they cannot be
                // dealt into its own hand.
                InitialiseData(placedCards, placedCards);
            }
            else
            {
				m_multiPlayerPeer.OnRoomInitialised += OnRoomInitialised;
            }
        }

		/// <summary>
		/// Unsubscribes first, so the room data is applied once. Table cards are also added to the
		/// excluded list, together with the master's excluded IDs, so this client's hand cannot
		/// repeat a card already in play.
		/// </summary>
		private void OnRoomInitialised(ServerRoomData roomInfo)
		{
			m_multiPlayerPeer.OnRoomInitialised -= OnRoomInitialised;

			SetQuestion(roomInfo.m_question);
			
			List<CardData> placedCards = new List<CardData>();
			List<CardData> excludedCards = new List<CardData>();

			foreach(string id in roomInfo.m_placedCards)
			{
				CardData card = m_cardLoader.GetItem(id);
				placedCards.Add(card);
				excludedCards.Add(card);
			}
			foreach(string id in roomInfo.m_excludedCards)
			{
				excludedCards.Add(m_cardLoader.GetItem(id));
			}

			InitialiseData(placedCards, excludedCards);
		}

		/// <summary>
		/// Deals the hand by removing excluded cards from a fresh list of unlocked cards and taking
		/// four at random. For example, with 20 unlocked cards and 1 on the table, the master draws
		/// 4 from the remaining 19; the other client also excludes those 4 and the reference card,
		/// so it draws from at most 14. Only after dealing does the master know its hand, so the
		/// room data is sent here, after the draw.
		/// </summary>
		private void InitialiseData(List<CardData> placedCards, List<CardData> excludedCards)
		{
			InitialisePlacedCards (placedCards);

			List<CardData> unlockedCards = m_cardInventoryService.GetUnlockedCards();
			foreach(CardData card in excludedCards)
			{
				unlockedCards.RemoveIfContained (card);
			}
			
			List<CardData> handCards = unlockedCards.ExtractRandoms (k_playerHandAmount);
			InitialisePlayerHand(handCards);

			if (PhotonNetwork.isMasterClient) 
			{
				// The excluded list also holds the master's hand and reference card.
				var excludedIds = new List<string>();
				var placedIds = new List<string>();

				foreach(CardData card in placedCards)
				{
					excludedIds.Add(card.m_id);
					placedIds.Add(card.m_id);
				}
				foreach(CardData card in handCards)
				{
					excludedIds.Add(card.m_id);
				}

				// Stays empty when there is no reference point, and then nothing more is excluded.
				string referenceID = string.Empty;
				if(m_referencePoint != null)
				{
					referenceID = m_referencePoint.m_id;
					excludedIds.Add(m_referencePoint.m_id);
				}

				m_multiPlayerPeer.SendRoomData (m_questionType, placedIds, excludedIds, referenceID);
			}

			// Fills in our name and picture from the profile service; it runs in parallel with the
			// intro and does not block the state change.
			m_profileService.RetrieveAccountInfo ((profileData) => 
			{
				m_multiPlayerView.PlayerInfoView.SetName(profileData.GetDisplayName());

				profileData.RetrieveProfilePicture((sprite)=>
				{
					m_multiPlayerView.PlayerInfoView.SetPicture(sprite);
				});
			});

			m_multiPlayerView.PlayIntro(()=>
			{
				// Kept in m_coroutine so StartEndingGameState can stop it; the Intro action fires
				// one second after the intro animation ends.
				m_coroutine = GlobalDirector.WaitFor(1.0f, ()=>
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Intro);
				});
			});
		}
		#endregion

		#region Intro State	
		/// <summary>
		/// Chains the intro: the start animation, then the table cards' intro, then OnReady sets up
		/// the hand, then OnInitialised shows it. The handlers are added inside the callback so
		/// they cannot fire before PlayStart has finished.
		/// </summary>
		private void StartIntroducingState()
		{
			m_multiPlayerView.PlayStart(()=>
			{				
				m_placedCardsController.OnReady += OnPlacedCardsReady;
				m_playerHandController.OnInitialised += OnPlayerHandInitialised;
				m_placedCardsController.PlayIntro();
			});
		}

		private void OnPlacedCardsReady()
		{
			m_playerHandController.Initialise ();
		}

		/// <summary>
		/// The master always takes the first turn and the other client starts in Waiting; the back
		/// button is registered only once the hand is visible.
		/// </summary>
		private void OnPlayerHandInitialised()
		{
			m_playerHandController.ShowHand(()=>
			{
				RegisterBackButton();

				if (PhotonNetwork.isMasterClient) 
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Play);
				}
				else
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Wait);
				}
			});
		}

		/// <summary>
		/// Card selection is enabled once the intro is done. It is removed again by the result
		/// states and added back in ShowEndGame.
		/// </summary>
		private void EndIntroducingState()
		{
			m_multiPlayerView.OnCardSelected += OnCardSelected;

			m_placedCardsController.OnReady -= OnPlacedCardsReady;
			m_playerHandController.OnInitialised -= OnPlayerHandInitialised;
		}
		#endregion
		#region Waiting State
		/// <summary>
		/// The card-placed and turn-ended handlers are added in every case. The disconnect and
		/// end-game handlers, list drag and timer are added only when the match goes on. If
		/// CheckEndGame ends the match, EndWaitingState removes what was added.
		/// </summary>
		private void StartWaitingState()
		{
			// Waiting counts as a turn too, so m_turnsPassed adds both players' turns.
			m_turnsPassed++;
			m_turnStartTime = DateTime.Now;
			m_multiPlayerView.HideTimer ();
			m_showTimer = false;

			m_multiPlayerPeer.OnOpponentPlacedCard += OnOpponentCardPlaced;
			m_multiPlayerPeer.OnOpponentEndedTurn += OnOpponentTurnEnded;
			m_multiPlayerView.PlayerInfoView.PlayIdle ();

			if (m_lastChance || !CheckEndGame()) 
			{	
				m_multiPlayerPeer.OnOpponentDisconnected += OnOpponentDisconnected;
				m_multiPlayerPeer.OnOpponentEndedGame += OnOpponentEndedGame;
				m_multiPlayerView.OpponentInfoView.PlayActive ();
				m_multiPlayerView.m_placedCardsView.AllowListDrag (true);

				if (m_lastChance) 
				{
					m_multiPlayerView.ShowWaitingLastChance ();
				} 
				else 
				{
					m_multiPlayerView.ShowWaiting ();
				}

				m_showTimer = true;
			}
		}

		/// <summary>
		/// Handles the opponent's placement sent from their StartPlacingState. The extra end
		/// handlers are dropped first, and the peer handlers from the constructor still record a
		/// disconnect. A well-placed card is resolved here and closes the turn by calling
		/// OnOpponentTurnEnded directly, so the peer's turn-ended handler is removed to avoid a
		/// second call. A wrong card keeps that handler so the opponent's own end of turn, sent
		/// after their save step, closes the turn.
		/// </summary>
		private void OnOpponentCardPlaced(ServerCardPlacement cardInfo)
		{
			m_multiPlayerPeer.OnOpponentDisconnected -= OnOpponentDisconnected;
			m_multiPlayerPeer.OnOpponentEndedGame -= OnOpponentEndedGame;
			m_multiPlayerView.m_placedCardsView.AllowListDrag (false);

			if(cardInfo.m_wellPlaced)
			{
				m_multiPlayerPeer.OnOpponentEndedTurn -= OnOpponentTurnEnded;
			}

			m_showTimer = false;
			m_multiPlayerView.HideTimer ();
			
			CardData cardData = m_cardLoader.GetItem (cardInfo.m_cardID);
			m_opponentCard = m_cardFactory.CreateGameCard (cardData);
			m_opponentCard.m_cardView.ShowFrontImmediate ();
			m_multiPlayerView.AddCardListener (m_opponentCard.m_cardView);
			m_placedCard = m_opponentCard;
			// Lets UpdateWaitingState close the turn on a forced end while the wrong card is still
			// on the table.
			m_mistaking = !cardInfo.m_wellPlaced;

			CardPlacement placementInfo = new CardPlacement() 
			{ 
				m_cardController = m_opponentCard, 
				m_index = cardInfo.m_placementIndex, 
				m_wellPlaced = cardInfo.m_wellPlaced 
			};

			m_multiPlayerView.OpponentInfoView.RemoveCounter(()=>
			{
				ResolveAndAddCard(placementInfo, (success)=>
				{
					if (success)
					{
						m_opponentCard = null;
						// A counter at zero means the opponent has emptied their hand. On the
						// master this ends the match at the next CheckEndGame.
						if (m_multiPlayerView.OpponentInfoView.GetCounterAmount () == 0)
						{
							m_endGameRequested = true;
						}
						OnOpponentTurnEnded();
					}
					else if(m_opponentCard != null)
					{
						// The wrong card stays in m_opponentCard until OnOpponentTurnEnded lifts
						// it off the table.
						m_opponentCard.m_cardView.PlayWronglyPlaced(null);
					}
				});
			});
		}

		/// <summary>
		/// Reached from a successful opponent placement, from the opponent's end of turn, or from a
		/// forced end. If a wrongly placed card is still set, it is lifted off the table and the
		/// counter taken when it arrived is given back before our turn starts; for example, a
		/// counter of 3 drops to 2 on arrival and returns to 3 here.
		/// </summary>
		private void OnOpponentTurnEnded()
		{
			m_mistaking = false;
			m_multiPlayerPeer.OnOpponentEndedTurn -= OnOpponentTurnEnded;
			m_multiPlayerPeer.OnOpponentDisconnected -= OnOpponentDisconnected;
			m_multiPlayerPeer.OnOpponentEndedGame -= OnOpponentEndedGame;
			m_multiPlayerView.m_placedCardsView.AllowListDrag (false);

			m_multiPlayerView.HideTurnText(()=>
			{
				if(m_opponentCard != null)
				{
					m_placedCardsController.RemovePlacedCardUp(m_opponentCard, ()=>
					{
						m_multiPlayerView.OpponentInfoView.AddCounter();
						m_opponentCard = null;
						m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Play);
					});
				}
				else
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Play);
				}
			});
		}

		/// <summary>
		/// The timer runs only while the opponent is thinking. It never triggers anything here,
		/// since the opponent's own client handles their timeout.
		/// </summary>
		private void UpdateWaitingState()
		{
			if (m_showTimer) 
			{
				TimeSpan timeLeft = GetTimeLeft(m_turnStartTime, m_maxTurnTime);
				m_multiPlayerView.SetTimer (timeLeft);
			}

			// A forced end while waiting, or while the opponent's wrong card waits for its
			// correction, closes the opponent turn so Playing starts and its CheckEndGame moves to
			// EndingGame.
			if (m_forceEndGame && (m_showTimer || m_mistaking)) 
			{
				m_showTimer = false;
				OnOpponentTurnEnded ();
			}
		}

		/// <summary>
		/// Removes all four handlers, because Waiting can end through Play or EndGame with any of
		/// them still attached.
		/// </summary>
		private void EndWaitingState()
		{
			m_multiPlayerPeer.OnOpponentDisconnected -= OnOpponentDisconnected;
			m_multiPlayerPeer.OnOpponentPlacedCard -= OnOpponentCardPlaced;
			m_multiPlayerPeer.OnOpponentEndedTurn -= OnOpponentTurnEnded;
			m_multiPlayerPeer.OnOpponentEndedGame -= OnOpponentEndedGame;
		}
		#endregion

		#region Playing State
		/// <summary>
		/// The hand handlers are added before CheckEndGame so that EndPlayingState can always
		/// remove them, even when the match ends at once.
		/// </summary>
		private void StartPlayingState()
		{
			m_turnsPassed++;
			m_multiPlayerView.HideTimer ();
			m_turnStartTime = DateTime.Now;

			m_playerHandController.OnCardStartMoving += OnMPCardStartMoving;
			m_playerHandController.OnCardMoved += OnCardMoved;
			m_playerHandController.OnCardDropped += OnMPCardDropped;

			m_multiPlayerView.OpponentInfoView.PlayIdle ();

			if(!CheckEndGame())
			{
				m_placedCardsController.OnStartPlacing ();
				m_playerHandController.EnableHandDrag ();
				m_multiPlayerView.PlayerInfoView.PlayActive ();
				m_multiPlayerView.m_placedCardsView.AllowListDrag (true);

				m_multiPlayerPeer.OnOpponentDisconnected += OnOpponentDisconnected;
				m_multiPlayerPeer.OnOpponentEndedGame += OnOpponentEndedGame;

				// On the non-master, a zero opponent counter can only mean the master emptied its
				// hand and granted a last-chance turn.
				bool isLastCard = !PhotonNetwork.isMasterClient && m_multiPlayerView.OpponentInfoView.GetCounterAmount() == 0;
				if(isLastCard)
				{
					m_multiPlayerView.ShowLastChance ();
				}
				else
				{
					m_multiPlayerView.ShowPlaying ();
				}
			}
		}

		/// <summary>
		/// Moving the dragged card's parent to the last sibling makes Unity's UI draw it above the
		/// other hand cards.
		/// </summary>
		private void OnMPCardStartMoving(CardController cardController)
		{
			cardController.m_cardView.transform.parent.SetAsLastSibling ();
		}	

		/// <summary>
		/// The shared drop handling runs for every drop; only a drop inside the drop area moves to
		/// Placing.
		/// </summary>
		private void OnMPCardDropped(CardController cardController, bool inDropArea)
		{
			OnCardDropped (cardController, inDropArea);

			if (inDropArea)
			{
				m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Place);
			}
		}

		/// <summary>
		/// For example, with a 30-second limit, 31 seconds after the turn started the time left is
		/// minus 1 second and the turn times out. The dragged card is returned, and the turn passes
		/// to the opponent until the fourth timeout in a row. Then m_timedOut ends the match for
		/// both sides and withholds our rewards.
		/// </summary>
		private void UpdatePlayingState()
		{
			TimeSpan timeLeft = GetTimeLeft(m_turnStartTime, m_maxTurnTime);
			m_multiPlayerView.SetTimer (timeLeft);

			if (timeLeft <= TimeSpan.Zero) 
			{
				m_multiPlayerView.ShowTimeOut(null);
				m_playerHandController.m_playerHandView.ReturnDraggedCard(null);
				m_turnsTimedOut++;

				if (m_turnsTimedOut > 3) 
				{
					m_timedOut = true;
					m_multiPlayerPeer.TriggerEndGame ();
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.EndGame);
				} 
				else 
				{
					m_multiPlayerPeer.TriggerEndTurn ();
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Wait);
				}
			}
		}

		/// <summary>
		/// Undoes everything StartPlayingState may have added, because Playing can end through
		/// Place, Wait or EndGame.
		/// </summary>
		private void EndPlayingState()
		{
			m_placedCardsController.OnEndPlacing ();
			m_playerHandController.DisableHandDrag ();

			m_playerHandController.OnCardStartMoving -= OnMPCardStartMoving;
			m_playerHandController.OnCardMoved -= OnCardMoved;
			m_playerHandController.OnCardDropped -= OnMPCardDropped;

			m_multiPlayerPeer.OnOpponentDisconnected -= OnOpponentDisconnected;
			m_multiPlayerPeer.OnOpponentEndedGame -= OnOpponentEndedGame;

			m_multiPlayerView.m_placedCardsView.AllowListDrag (false);
		}
		#endregion
		#region Placing State
		/// <summary>
		/// The placement is sent to the opponent before the local feedback plays, so both sides
		/// resolve it at the same time. When we are the master and our hand is now empty, an
		/// opponent with exactly 1 card gets a last-chance turn, since placing it would draw. With
		/// 2 or more cards left the opponent cannot catch up, and the match ends at once. A
		/// non-master that empties its hand only waits; the match ends when the master, seeing the
		/// opponent counter reach zero, sends the end signal.
		/// </summary>
		private void StartPlacingState()
		{
			m_turnsTimedOut = 0;
			m_multiPlayerView.HideTurnText (null);
			
			CardPlacement placementInfo = CheckCardPlacement(m_placedCard);
			m_placedCardIndex = placementInfo.m_index;
			m_multiPlayerPeer.TriggerPlacedCard (m_placedCard.m_cardData.m_id, m_placedCardIndex, placementInfo.m_wellPlaced);
			
			ResolvePlacedCardWithFeedback(placementInfo, (success)=>
			{
				if(success)
				{
					if (!m_playerHandController.HasCardsLeft())
					{
						m_endGameRequested = true;
					}

					if (PhotonNetwork.isMasterClient && m_playerHandController.GetAmountInHand() == 0) 
					{
						int counterAmount = m_multiPlayerView.OpponentInfoView.GetCounterAmount();
						if (counterAmount == 1) 
						{
							m_lastChance = true;
							m_multiPlayerPeer.TriggerEndTurn ();
							m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Wait);
						}
						else
						{
							m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.EndGame);
						}
					}
					else
					{
						m_multiPlayerPeer.TriggerEndTurn ();
						m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Wait);
					}
				}
				else
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Mistake);
				}
			});
		}

		private void EndPlacingState()
		{
			m_multiPlayerView.HideFeedbackText (null);
		}
		#endregion
		#region Mistaking State
		/// <summary>
		/// The timer is hidden while the mistake is shown, then restarts from zero with the mistake
		/// limit. A tap or the time running out confirms the mistake.
		/// </summary>
		private void StartMistakingState()
		{
			m_showTimer = false;
			m_multiPlayerView.HideTimer ();
			
			ShowMistake(()=>
			{
				m_showTimer = true;
				m_turnStartTime = DateTime.Now;

				m_multiPlayerView.EnableScreenTap();
				m_multiPlayerView.OnScreenTapped += OnConfirmedMistake;
				m_multiPlayerView.m_placedCardsView.AllowListDrag(true);
			});
		}

		/// <summary>
		/// Called from the tap handler and from UpdateMistakingState; both lead to the saving step.
		/// </summary>
		private void OnConfirmedMistake()
		{
			m_multiPlayerView.m_placedCardsView.AllowListDrag(false);
			m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Save);
		}

		private void UpdateMistakingState()
		{
			if (m_showTimer) 
			{
				TimeSpan timeLeft = GetTimeLeft(m_turnStartTime, m_maxMistakeTime);
				m_multiPlayerView.SetTimer (timeLeft);

				if (timeLeft <= TimeSpan.Zero) 
				{
					OnConfirmedMistake ();
				}
			}
		}

		private void EndMistakingState()
		{
			m_multiPlayerView.HideFeedbackText (null);
			m_multiPlayerView.DisableScreenTap();
			m_multiPlayerView.OnScreenTapped -= OnConfirmedMistake;
		}
		#endregion
		#region Saving Card State
		/// <summary>
		/// Returns the wrong card to the hand and removes it from the table, then ends our turn.
		/// The Wait action follows after half a second, held in m_coroutine so an end of the match
		/// can stop it.
		/// </summary>
		private void StartSavingCardState()
		{
			m_multiPlayerView.HideTimer();
			m_placedCard.m_cardView.PlaySaved(()=>
			{
				m_playerHandController.ReaddCard (m_placedCard, ()=>
				{
					m_placedCardsController.RemovePlacedCardImmediate (m_placedCard);

					m_multiPlayerPeer.TriggerEndTurn ();

					m_coroutine = GlobalDirector.WaitFor(0.5f, ()=>
					{
						m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Wait);
					});
				});
			});
		}

		/// <summary>
		/// Cleared here because it was set when the placement failed.
		/// </summary>
		private void EndSavingCardState()
		{
			m_mistaking = false;
		}
		#endregion

		#region Ending Game State
		/// <summary>
		/// Stops any pending delayed action so it cannot fire after the match has ended. Only the
		/// master sends the end signal; a non-master gets here through a forced end, so its own end
		/// is always the result of a request already made. The result compares cards left: for
		/// example, 0 in our hand against 2 in the opponent's is a win, 1 against 1 a draw, and 2
		/// against 0 a loss.
		/// </summary>
		private void StartEndingGameState()
		{
			m_coroutine.Stop ();

			m_multiPlayerView.HideTimer ();

			if (PhotonNetwork.isMasterClient) 
			{
				m_multiPlayerPeer.TriggerEndGame ();
			}

			int playerCardAmount = m_playerHandController.GetAmountInHand ();
			int opponentCardAmount = m_multiPlayerView.OpponentInfoView.GetCounterAmount ();

			// Rewards are withheld after our own timeout; otherwise they need an emptied hand on
			// either side or more than m_minTurnForRewards turns, counting both players' turns
			// since Playing and Waiting each increment m_turnsPassed.
			m_giveRewards = !m_timedOut && 
				(playerCardAmount == 0 || opponentCardAmount == 0 || m_turnsPassed > m_settingsService.m_minTurnForRewards);

			int currencyAmount = 0;
			string metricResult = string.Empty;
			MultiPlayerControllerFSM.Action nextAction = MultiPlayerControllerFSM.Action.Draw;
			if (playerCardAmount < opponentCardAmount)
			{
				currencyAmount = m_settingsService.m_multiplayerRewardWin;
				nextAction = MultiPlayerControllerFSM.Action.Win;
				metricResult = "Win";
			} 
			else if(playerCardAmount == opponentCardAmount)
			{
				currencyAmount = m_settingsService.m_multiplayerRewardDraw;
				nextAction = MultiPlayerControllerFSM.Action.Draw;
				metricResult = "Draw";
			} 
			else
			{
				currencyAmount = m_settingsService.m_multiplayerRewardLose;
				nextAction = MultiPlayerControllerFSM.Action.Lose;
				metricResult = "Lose";
			}

			m_attributionService.LogCustomEvent(MetricsIdentifiers.k_playedMP);
			m_metricsService.LogEvent("Multiplayer", "End", metricResult);

			if(m_giveRewards)
			{
				m_metricsService.LogSourceCreditsEvent(currencyAmount, MetricsIdentifiers.k_typeGameplay, MetricsIdentifiers.k_multiplayer);	
			}

			// The credits are recorded for every result, but the rewards scene uses them only when
			// m_giveRewards is set.
			m_rewards.m_currencies.Add ("credits", currencyAmount);

			// Only one message is shown, checked in this order: our disconnect, the opponent
			// leaving, then our timeout. A normal end moves straight to the result state.
			if(m_playerLeft)
			{
				m_metricsService.LogEvent("Multiplayer", "End", "PlayerLeft");
				m_multiPlayerView.ShowDisconnected(()=>
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (nextAction);
				});
			}
			else if(m_opponentLeft)
			{
				m_metricsService.LogEvent("Multiplayer", "End", "OpponentLeft");
				m_multiPlayerView.ShowOpponentDisconnected(()=>
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (nextAction);
				});
			}
			else if(m_timedOut)
			{
				m_metricsService.LogEvent("Multiplayer", "End", "TimedOut");
				m_multiPlayerView.ShowTimeOut(()=>
				{
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (nextAction);
				});
			}
			else
			{
				m_multiPlayerView.HideTurnText(null);
				m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (nextAction);
			}
		}
		#endregion

		#region Draw State
		/// <summary>
		/// Like the win and lose states, removes the back button and card selection while the
		/// result plays. After that a tap leads to the rewards.
		/// </summary>
		private void StartDrawState()
		{
			UnregisterBackButton();

			m_multiPlayerView.OnCardSelected -= OnCardSelected;
		
			ShowDraw(()=>
			{
				m_multiPlayerView.m_placedCardsView.AllowListDrag (true);
				m_multiPlayerView.EnableScreenTap();
				m_multiPlayerView.OnScreenTapped += OnShowRewards;
			});
		}
		#endregion
		#region Winning State
		private void StartWinningState()
		{
			UnregisterBackButton();

			m_multiPlayerView.HideFeedbackText (null);

			m_multiPlayerView.OnCardSelected -= OnCardSelected;
			m_multiPlayerView.ShowLastCardPlayed (()=>
			{
				ShowWinning(()=>
				{
					if (m_giveRewards) 
					{
						// The win achievement counts only when rewards were earned, so a short
						// match does not count.
						m_achievementService.LogEvent("WinVersus", 1);
					}

					m_multiPlayerView.m_placedCardsView.AllowListDrag(true);
					m_multiPlayerView.HideTurnText (null);
					m_multiPlayerView.EnableScreenTap();
					m_multiPlayerView.OnScreenTapped += OnShowRewards;
				});
			});
		}
		#endregion
		#region Losing State
		private void StartLosingState()
		{
			UnregisterBackButton();

			m_multiPlayerView.OnCardSelected -= OnCardSelected;

			m_multiPlayerView.ShowLastOpponentCardPlayed(()=>
			{
				ShowLosing(()=>
				{
					m_multiPlayerView.m_placedCardsView.AllowListDrag(true);
					m_multiPlayerView.HideTurnText (null);
					m_multiPlayerView.EnableScreenTap();
					m_multiPlayerView.OnScreenTapped += OnShowRewards;
				});
			});
		}
		#endregion

		#region Rewarding State
		/// <summary>
		/// Removes its own handler so a second tap cannot run the Reward action twice.
		/// </summary>
		private void OnShowRewards()
		{
			m_multiPlayerView.DisableScreenTap();
			m_multiPlayerView.OnScreenTapped -= OnShowRewards;

			m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.Reward);
		}

		private void StartRewardingState()
		{
			ShowRewards();
		}

		/// <summary>
		/// The card details scene is unloaded before the rewards scene loads additively. The static
		/// fields are set before loading so the rewards scene can read them. The end screen waits
		/// until the rewards scene is unloaded.
		/// </summary>
		private void ShowRewards()
		{
			if(m_giveRewards && m_rewards.m_currencies.Count > 0 )
			{
				m_sceneService.UnloadScene (SceneIdentifiers.k_cardDetails, null);

				RewardsLocalDirector.s_showAd = m_gameProgressService.TutorialDone;
				RewardsLocalDirector.s_rewards = m_rewards;

				m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_rewards, null);
				m_sceneService.CallWhenUnloaded(SceneIdentifiers.k_rewards, ()=>
				{
					ShowEndGame();
				});
			}
			else
			{
				ShowEndGame();
			}
		}

		/// <summary>
		/// Restores the back button and card selection that the result states removed, so the
		/// player can browse the final table.
		/// </summary>
		private void ShowEndGame()
		{
			RegisterBackButton();
			m_multiPlayerView.ShowGoBackButton ();
			m_multiPlayerView.OnCardSelected += OnCardSelected;
			m_multiPlayerView.PlayerInfoView.gameObject.SetActive (false);
		}
		#endregion

		#region Utils
		/// <summary>
		/// Used only while it is subscribed during Playing or Waiting. Unlike the constructor's
		/// handler, it ends the match at once through CheckEndGame; setting the same flags twice
		/// changes nothing.
		/// </summary>
		private void OnOpponentDisconnected()
		{
			m_opponentLeft = true;
			OnOpponentEndedGame ();
		}

		private void OnOpponentEndedGame()
		{
			OnOpponentRequestedGameEnd();
			CheckEndGame ();
		}

		/// <summary>
		/// The master ends as soon as m_endGameRequested is set; a non-master needs m_forceEndGame
		/// as well. The return value is true only when the EndGame action was fired, so callers
		/// skip setting up the rest of the turn.
		/// </summary>
		private bool CheckEndGame()
		{
			bool gameEnded = false;

			if (m_forceEndGame || PhotonNetwork.isMasterClient) 
			{
				if (m_endGameRequested) 
				{
					gameEnded = true;
					m_fsm.ExecuteAction<MultiPlayerControllerFSM.Action> (MultiPlayerControllerFSM.Action.EndGame);
				}
			}

			return gameEnded;
		}
		
		/// <summary>
		/// For example, a 30-second limit with 12 seconds elapsed leaves 18 seconds. The value goes
		/// below zero once the limit passes, and callers test for that.
		/// </summary>
		TimeSpan GetTimeLeft(DateTime startTime, TimeSpan maxTime)
		{
			return maxTime - (DateTime.Now - startTime);
		}
		#endregion
		
		#region MultiPlayer FSM
		/// <summary>
		/// The constructor lists every allowed move between states. Playing and Waiting loop
		/// through Play and Wait, and only Waiting, Playing and Placing lead to EndingGame.
		/// Mistaking can only leave through Save, and Saving only through Wait.
		/// </summary>
		private sealed class MultiPlayerControllerFSM : FSMData
		{
			public MultiPlayerControllerFSM()
			{
				//Define all the transition pairs of states where the action applied to the machine will result in give another state as a result	
				AddTransitionInfo<Action, State> (Action.Intro, State.Initialising, State.Introducing);

				AddTransitionInfo<Action, State> (Action.Play, State.Introducing, State.Playing);
				AddTransitionInfo<Action, State> (Action.Play, State.Waiting, State.Playing);

				AddTransitionInfo<Action, State> (Action.Place, State.Playing, State.Placing);

				AddTransitionInfo<Action, State> (Action.Mistake, State.Placing, State.Mistaking);

				AddTransitionInfo<Action, State> (Action.Save, State.Mistaking, State.Saving);

				AddTransitionInfo<Action, State> (Action.Wait, State.Introducing, State.Waiting);
				AddTransitionInfo<Action, State> (Action.Wait, State.Playing, State.Waiting);
				AddTransitionInfo<Action, State> (Action.Wait, State.Placing, State.Waiting);
				AddTransitionInfo<Action, State> (Action.Wait, State.Saving, State.Waiting);

				AddTransitionInfo<Action, State> (Action.EndGame, State.Waiting, State.EndingGame);
				AddTransitionInfo<Action, State> (Action.EndGame, State.Playing, State.EndingGame);
				AddTransitionInfo<Action, State> (Action.EndGame, State.Placing, State.EndingGame);

				AddTransitionInfo<Action, State> (Action.Win, State.EndingGame, State.Winning);
				AddTransitionInfo<Action, State> (Action.Draw, State.EndingGame, State.Draw);
				AddTransitionInfo<Action, State> (Action.Lose, State.EndingGame, State.Losing);

				AddTransitionInfo<Action, State> (Action.Reward, State.Winning, State.Rewarding);
				AddTransitionInfo<Action, State> (Action.Reward, State.Draw, State.Rewarding);
				AddTransitionInfo<Action, State> (Action.Reward, State.Losing, State.Rewarding);
			}

			/// <summary>
			/// Draw is both an action and a state name: the action moves EndingGame to the Draw
			/// state.
			/// </summary>
			public enum Action
			{
				Intro,
				Play,
				Place,
				Mistake,
				Save,
				Wait,
				EndGame,
				Draw,
				Win,
				Lose,
				Reward
			}	

			public enum State
			{
				Initialising,
				Introducing,
				Playing,
				Placing,
				Mistaking,
				Saving,
				Waiting,
				EndingGame,
				Draw,
				Winning,
				Losing,
				Rewarding
			}
		}	
		#endregion
	}
	#endregion
}
