/*
 * Plays an AI opponent in a multiplayer room through a small state machine driven by peer events.
 * Room initialisation stores the question and the excluded cards and starts the machine, which
 * picks a random AI profile, announces it, builds a hand and then waits. Each ended player turn
 * moves it to Playing, where it picks a card and a slot among the placed cards and checks whether
 * the card's value fits between the slot's neighbours. After random delays it reports the
 * placement and the end of its turn, then returns to Waiting; wrong slots are remembered per card
 * so later tries avoid them.
 */
namespace War
{
	using System.Collections.Generic;
	using UnityEngine;
	using CoreFramework;
	using FrameworkOverlay;
	using TMPro;

	public sealed class AIController : Controller
	{
		/// <summary>
		/// Seconds, drawn at random between each min and max pair, before the AI shows its card
		/// and, after a wrong card, before it ends its turn.
		/// </summary>
		const float k_minTimeToPlay = 2.0f;
		const float k_maxTimeToPlay = 5.0f;
		const float k_minTimeToEndTurn = 6.0f;
		const float k_maxTimeToEndTurn = 9.0f;

		/// <summary>
		/// Play leads only from Waiting to Playing, Wait from Initialising or Playing to Waiting,
		/// and EndGame from Waiting or Playing to EndingGame; no transition leaves EndingGame.
		/// </summary>
		sealed class AIControllerFSM : FSMData
		{
			public enum State
			{
				Initialising,
				Playing,
				Waiting,
				EndingGame
			}

			public enum Action
			{
				Play,
				Wait,
				EndGame
			}

			public AIControllerFSM()
			{
				AddTransitionInfo(Action.Play, State.Waiting, State.Playing);
				AddTransitionInfo(Action.Wait, State.Initialising, State.Waiting);
				AddTransitionInfo(Action.Wait, State.Playing, State.Waiting);
				AddTransitionInfo(Action.EndGame, State.Waiting, State.EndingGame);
				AddTransitionInfo(Action.EndGame, State.Playing, State.EndingGame);
			}
		}

		FSM<AIControllerFSM> m_fsm;
		List<string> m_excludedCards = new List<string>();

		MultiPlayerController m_multiPlayerController;
		MultiPlayerPeer m_multiPlayerPeer;

		CardDataLoader m_cardLoader;
		AIPlayerDataLoader m_aiPlayerLoader;

		List<string> m_cardsHand = new List<string>();
		Coroutine m_coroutine;

		/// <summary>
		/// Per card id, the slot ranges where that card was already placed wrong; ChooseNextCard
		/// creates the entry and StartPlayingState adds to it.
		/// </summary>
		Dictionary<string, List<RangeLong>> m_lastMoves = new Dictionary<string, List<RangeLong>>();
		string m_lastCardPlayed = string.Empty;
		SortDataType m_question;
		/// <summary>
		/// Placed-card count when the current card was chosen; a different count makes
		/// ChooseNextCard draw a new card.
		/// </summary>
		int m_lastListSize;
		int m_guaranteedMoves;

		/// <summary>
		/// Tries since the last right placement, reset to zero only when a card fits; once it
		/// reaches m_guaranteedMoves (if above zero), only fitting slots are chosen.
		/// </summary>
		int m_currentTry;

		public AIController(LocalDirector localDirector, MultiPlayerPeer multiPlayerPeer, MultiPlayerController multiPlayerController) : base(localDirector)
		{
			m_multiPlayerController = multiPlayerController;

			m_multiPlayerPeer = multiPlayerPeer;
			m_multiPlayerPeer.OnRoomInitialised += OnRoomInitialised;
			m_multiPlayerPeer.OnPlayerEndedTurn += OnPlayerEndedTurn;
			m_multiPlayerPeer.OnPlayerEndedGame += OnPlayerEndedGame;

			m_cardLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;
			m_aiPlayerLoader = GlobalDirector.Service<MetadataService>().GetLoader<AIPlayerData>() as AIPlayerDataLoader;
			m_guaranteedMoves = GlobalDirector.Service<GameSettingsService>().m_aiMaxMoves;

			m_fsm = new FSM<AIControllerFSM>();
			m_fsm.AddStateBinding(AIControllerFSM.State.Initialising, StartInitialisingState);
			m_fsm.AddStateBinding(AIControllerFSM.State.Playing, StartPlayingState);
			m_fsm.AddStateBinding(AIControllerFSM.State.Waiting, StartWaitingState);
			m_fsm.AddStateBinding(AIControllerFSM.State.EndingGame, StartEndingGameState);
		}

		public override void Update()
		{
			m_fsm.Update();
		}

		public override void OnDispose()
		{
			m_coroutine.Stop();
			m_multiPlayerPeer.OnRoomInitialised -= OnRoomInitialised;
			m_multiPlayerPeer.OnPlayerEndedTurn -= OnPlayerEndedTurn;
			m_multiPlayerPeer.OnPlayerEndedGame -= OnPlayerEndedGame;
		}

		void StartInitialisingState()
		{
			AIPlayerData aiPlayer = m_aiPlayerLoader.GetRandomAIPlayer();
			m_multiPlayerPeer.SendAIData(aiPlayer.m_displayName, aiPlayer.m_pictureID, aiPlayer.m_coverID);

			List<string> cards = new List<string>();
			foreach (string card in aiPlayer.m_cardIDs)
			{
				if (!m_excludedCards.Contains(card))
				{
					CardData cardData = m_cardLoader.GetItem(card);
					if (cardData.m_sortData.ContainsKey(m_question))
					{
						cards.Add(card);
					}
				}
			}

			// A short result means too few profile cards are usable, so AddExtraCards tops the
			// hand up.
			m_cardsHand = cards.GetDistinctRandoms(MultiPlayerController.k_playerHandAmount);
			if (m_cardsHand.Count < MultiPlayerController.k_playerHandAmount)
			{
				AddExtraCards();
			}

			m_fsm.ExecuteAction(AIControllerFSM.Action.Wait);
		}

		void StartWaitingState()
		{
		}

		void OnPlayerEndedTurn()
		{
			m_fsm.ExecuteAction(AIControllerFSM.Action.Play);
		}

		void StartPlayingState()
		{
			m_currentTry++;
			string cardID = ChooseNextCard();
			CardData cardData = m_cardLoader.GetItem(cardID);
			long value = cardData.m_sortData[m_question];
			int cardIndex = ChooseNextIndex(value);
			bool wellPlaced = true;

			List<CardController> placedCards = m_multiPlayerController.PlacedCardsController.PlacedCards;
			RangeLong range = GetValuesRange(placedCards, cardIndex);
			if (!range.IsInRange(value))
			{
				wellPlaced = false;
				// The entry exists because ChooseNextCard ran first; storing the range makes later
				// tries with this card skip every slot whose range it contains.
				m_lastMoves[cardID].Add(range);
			}

			float timeToPlay = Random.Range(k_minTimeToPlay, k_maxTimeToPlay);
			// The hand changes and the result is sent only when the delay ends; m_coroutine holds
			// the latest pending wait so OnDispose and EndingGame can stop it.
			m_coroutine = GlobalDirector.WaitFor(timeToPlay, () =>
			{
				if (wellPlaced)
				{
					m_currentTry = 0;
					m_cardsHand.Remove(cardID);
				}
				m_multiPlayerPeer.TriggerAIPlacedCard(cardID, cardIndex, wellPlaced);
				// The player's turn starts as soon as a right card is shown, so only a wrong card
				// stays 6 to 9 seconds before the turn ends and the FSM goes back to Waiting.
				float timeToEnd = wellPlaced ? 0f : Random.Range(k_minTimeToEndTurn, k_maxTimeToEndTurn);
				m_coroutine = GlobalDirector.WaitFor(timeToEnd, () => {
					m_multiPlayerPeer.TriggerAIEndTurn();
					m_fsm.ExecuteAction(AIControllerFSM.Action.Wait);
				});
			});
		}

		void StartEndingGameState()
		{
			m_coroutine.Stop();
		}

		void OnRoomInitialised(ServerRoomData roomInfo)
		{
			m_question = roomInfo.m_question;
			m_excludedCards = roomInfo.m_excludedCards;
			m_fsm.Start(AIControllerFSM.State.Initialising);
		}

		void OnPlayerEndedGame()
		{
			m_fsm.ExecuteAction(AIControllerFSM.Action.EndGame);
		}

		string ChooseNextCard()
		{
			List<CardController> placedCards = m_multiPlayerController.PlacedCardsController.PlacedCards;
			// The same card is retried while the board size is unchanged and the card is still in
			// hand, so its wrong ranges keep narrowing the slots; otherwise a new random hand card
			// is drawn.
			if (m_lastListSize != placedCards.Count || !m_cardsHand.Contains(m_lastCardPlayed))
			{
				m_lastListSize = placedCards.Count;
				m_lastCardPlayed = m_cardsHand.GetRandom();
			}
			if (!m_lastMoves.ContainsKey(m_lastCardPlayed))
			{
				m_lastMoves.Add(m_lastCardPlayed, new List<RangeLong>());
				// For every question but Year, a range from long.MinValue to 0 is recorded as
				// wrong for a new card, so slots whose range it contains are skipped.
				if (m_question != SortDataType.Year)
				{
					//Remove the edge cases as they are not available
					m_lastMoves[m_lastCardPlayed].Add(new RangeLong(long.MinValue, 0));
				}
			}
			return m_lastCardPlayed;
		}

		int ChooseNextIndex(long cardValue)
		{
			bool isLucky = (m_guaranteedMoves > 0 && (m_currentTry >= m_guaranteedMoves));
			List<CardController> placedCards = m_multiPlayerController.PlacedCardsController.PlacedCards;

			List<int> indexes = new List<int>();
			// Slots run from 0 to Count inclusive: before the first card, between each pair, and
			// after the last. With placed values 10 and 50, a value of 30 tried at slot 2 records
			// (50, long.MaxValue), so the next try picks slot 0 or 1.
			for (int i = 0; i <= placedCards.Count; i++)
			{
				indexes.Add(i);
				RangeLong range = GetValuesRange(placedCards, i);
				if (isLucky)
				{
					if (!range.IsInRange(cardValue))
					{
						indexes.Remove(i);
					}
				}
				else
				{
					// Relies on ChooseNextCard having added this card's entry earlier in the same
					// play.
					foreach (RangeLong lastMoveRange in m_lastMoves[m_lastCardPlayed])
					{
						if (lastMoveRange.Contains(range))
						{
							indexes.Remove(i);
							break;
						}
					}
				}
			}

			return indexes.GetRandom();
		}

		/// <summary>
		/// Slot i is bounded below by the question value of card i-1, or 0 at the start, and above
		/// by card i, or long.MaxValue at the end; for values 10 and 50, slot 0 gives (0, 10).
		/// </summary>
		RangeLong GetValuesRange(List<CardController> placedCards, int cardIndex)
		{
			//Get the smaller number available
			long smaller = 0;
			if (cardIndex > 0)
			{
				CardController cardController = placedCards[cardIndex - 1];
				smaller = cardController.m_cardData.m_sortData[m_question];
			}

			//Get the bigger number available
			long bigger = long.MaxValue;
			if (cardIndex < placedCards.Count)
			{
				CardController cardController = placedCards[cardIndex];
				bigger = cardController.m_cardData.m_sortData[m_question];
			}

			return new RangeLong(smaller, bigger);
		}

		/// <summary>
		/// Fills the hand from all cards with a value for the question, in shuffled order, skipping
		/// ones already held or excluded; the hand can stay short if too few remain.
		/// </summary>
		void AddExtraCards()
		{
			List<CardData> cards = m_cardLoader.GetCardsWithSortType(m_question);
			cards.Shuffle();
			foreach (CardData card in cards)
			{
				if (m_cardsHand.Count >= MultiPlayerController.k_playerHandAmount)
				{
					break;
				}

				if (!m_cardsHand.Contains(card.m_id) && !m_excludedCards.Contains(card.m_id))
				{
					m_cardsHand.Add(card.m_id);
				}
			}
		}
	}
}
