using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using FrameworkOverlay;
using GameAnalyticsSDK;
using PlayFab;
using UnityEngine;
using War;
using Xunit;

namespace Tests
{
	/// <summary>The lobby, matches against the computer and against a player, and friend challenges.</summary>
	public sealed class MultiplayerTests : GameTest
	{
		static readonly string[] s_nineCards = { "Atlanta", "Austin", "Auckland", "Boston", "Cairo", "Dublin", "Lisbon", "Oslo", "Sydney" };

		/// <summary>A first start with the nine cards multiplayer needs, on to the lobby.</summary>
		void EnterLobby(params (string key, object value)[] settings)
		{
			Boot();
			foreach (string card in s_nineCards)
			{
				Service<CardInventoryService>().SetCardUnlocked(card);
			}
			Settings(settings);
			Service<SceneService>().SwitchToScene("MainMenu");
			Run(2f);
			Press("MainMenuView.OnMultiPlayerLevelPressed");
			RunUntil(() => ActiveScene == "MP_Lobby");
			Run(1f);
		}

		/// <summary>The settings the title would ship, e.g. shorter timers.</summary>
		static void Settings(params (string key, object value)[] settings)
		{
			typeof(GameSettingsService).GetMethod("LoadSettings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(Service<GameSettingsService>(), new object[] { settings.ToDictionary(s => s.key, s => s.value) });
		}

		static MultiPlayerLocalDirector s_match;

		/// <summary>The match of the loaded Level_MP scene, or null.</summary>
		static MultiPlayerController Match
		{
			get
			{
				if (s_match == null)
				{
					s_match = Find<MultiPlayerLocalDirector>();
				}
				return s_match == null ? null : Field<MultiPlayerController>(s_match, "m_multiPlayerController");
			}
		}

		static string State
		{
			get { return Field<object>(Field<object>(Match, "m_fsm"), "m_state").ToString(); }
		}

		static MultiPlayerView View
		{
			get { return Find<MultiPlayerView>(); }
		}

		static string TurnText
		{
			get { return Field<TMPro.TextMeshProUGUI>(View, "m_turnText").text; }
		}

		static List<string> Row
		{
			get { return Match.PlacedCardsController.PlacedCards.Select(c => c.m_cardData.m_id).ToList(); }
		}

		static List<string> Hand
		{
			get { return Field<Dictionary<CardView, CardController>>(Field<PlayerHandController>(Match, "m_playerHandController"), "m_currentHand").Values.Select(c => c.m_cardData.m_id).ToList(); }
		}

		static long Value(string cardID)
		{
			return (Service<MetadataService>().GetLoader<CardData>() as CardDataLoader).GetItem(cardID).m_sortData[Field<SortDataType>(Match, "m_questionType")];
		}

		/// <summary>The slot of the row where the card belongs (the values are all different).</summary>
		static int RightSlot(string cardID)
		{
			return Row.Count(id => Value(id) < Value(cardID));
		}

		/// <summary>Drags a card of the hand into the row, in its place or one slot off; the card's ID.</summary>
		static string Drop(bool right)
		{
			string card = Object.FindObjectsOfType<DragHandler>().Last(h => h.isActiveAndEnabled).GetComponentInParent<CardView>().name;
			int slot = RightSlot(card);
			Host.Program.Drag(new Vector2((right ? slot : slot == 0 ? 1 : slot - 1) * 200f, 0f));
			EngineLoop.RunFrame();
			return card;
		}

		/// <summary>The remote player's move: a card of theirs into the row, in its place or one slot off, then (unless it ends their hand) their end of turn.</summary>
		static void RemotePlaces(string cardID, bool right, bool endTurn = true)
		{
			int slot = RightSlot(cardID);
			var placement = new ServerCardPlacement { m_cardID = cardID, m_placementIndex = right ? slot : slot == 0 ? 1 : slot - 1, m_wellPlaced = right };
			PhotonStandIn.SendRpcFromRemote("OnPlacedCard", JsonUtility.ToJson(placement));
			if (endTurn)
			{
				PhotonStandIn.SendRpcFromRemote("OnEndedTurn", string.Empty);
			}
		}

		static string[] Sent(string rpc)
		{
			return PhotonStandIn.SentRpcs.Where(r => r.MethodName == rpc).Select(r => (string)r.Args[0]).ToArray();
		}

		/// <summary>The remote player joins the room the local player waits in, and the match loads.</summary>
		void MeetRemotePlayer()
		{
			Press("LobbyView.OnRandomPressed");
			Run(1f);
			PhotonStandIn.AddRemotePlayer("Rival");
			RunUntil(() => ActiveScene == "Level_MP");
			RunUntil(() => Match != null);
			PhotonStandIn.SendRpcFromRemote("OnPlayerData", JsonUtility.ToJson(new ServerPlayerInfo { m_playerID = "R1", m_playerName = "Rival", m_coverID = "Default" }));
		}

		/// <summary>A tap on the screen once the level waits for one.</summary>
		static void Tap()
		{
			RunUntil(() => Field<bool>(View, "m_screenTapEnabled"));
			Press("MultiPlayerView.OnScreenTap");
		}

		static void RunUntilState(params string[] states)
		{
			RunUntil(() => states.Contains(State));
		}

		[Fact]
		public void RandomSearchFindsTheComputerAfterTenSecondsAloneAndANewSearchRunsAfterCancel()
		{
			EnterLobby();
			Press("LobbyView.OnRandomPressed");
			Assert.True(IsShown("searchObject"));
			Assert.Contains(Texts(), t => t.StartsWith("Looking for an opponent"));
			Run(5f);
			Press("LobbyView.OnCancelPressed");
			Assert.False(IsShown("searchObject"));

			// The search after a cancel starts over: ten seconds alone, then the computer.
			Press("LobbyView.OnRandomPressed");
			Run(9f);
			Assert.Equal("MP_Lobby", ActiveScene);
			RunUntil(() => Texts().Contains("Opponent found!"), 2f);
			Assert.Contains("GA Design: Multiplayer:Start:AI", GameAnalytics.StandInEvents);
			RunUntil(() => ActiveScene == "Level_MP");
			RunUntilState("Playing");
			var aiPlayers = Service<MetadataService>().GetLoader<AIPlayerData>();
			Assert.Contains(View.OpponentInfoView.GetName(), Enumerable.Range(0, 100).Select(n => aiPlayers.GetItem("AI_" + n).m_displayName));
		}

		[Fact]
		public void MatchAgainstTheComputerTakesTurnsToTheEndAndPaysItsRewardThroughTheRewardsScene()
		{
			// The mistake timer runs out as soon as the mistake is shown.
			EnterLobby(("MPMistakeTimer", 0));
			Press("LobbyView.OnRandomPressed");
			RunUntil(() => ActiveScene == "Level_MP", 15f);
			var opponentMoves = new List<ServerCardPlacement>();
			Find<MultiPlayerPeer>().OnOpponentPlacedCard += opponentMoves.Add;

			// The master (here, against the computer, always the player) starts.
			RunUntilState("Playing");
			Assert.Contains(Texts(), t => t.StartsWith("Order by "));
			Assert.Single(Row);
			Assert.Equal(4, Hand.Count);
			Assert.Equal("Your turn", TurnText);
			string opponent = View.OpponentInfoView.GetName();
			int credits = Service<BankService>().GetBalance("credits");

			int turn = 0;
			while (State != "Winning" && State != "Losing" && State != "Draw")
			{
				int handBefore = Hand.Count, opponentBefore = View.OpponentInfoView.GetCounterAmount(), movesBefore = opponentMoves.Count;
				// One wrong card on the second turn: it goes back to the hand when the timer runs out.
				bool right = turn++ != 1;
				string card = Drop(right);
				RunUntilState("Waiting", "Winning", "Losing", "Draw");
				Assert.Equal(right ? handBefore - 1 : handBefore, Hand.Count);
				Assert.Equal(right, Row.Contains(card));
				if (State != "Waiting")
				{
					break;
				}
				Assert.Equal("Waiting for " + opponent, TurnText);

				RunUntilState("Playing", "Winning", "Losing", "Draw");
				Assert.Equal(movesBefore + 1, opponentMoves.Count);
				ServerCardPlacement move = opponentMoves.Last();
				Assert.Equal(move.m_wellPlaced ? opponentBefore - 1 : opponentBefore, View.OpponentInfoView.GetCounterAmount());
				Assert.Equal(move.m_wellPlaced, Row.Contains(move.m_cardID));
			}
			// Both sides placed right and wrong cards, and the player won on an empty hand.
			Assert.Contains(opponentMoves, m => !m.m_wellPlaced);
			Assert.Contains(opponentMoves, m => m.m_wellPlaced);
			Assert.Equal("Winning", State);
			Assert.Empty(Hand);

			Tap();
			RunUntil(() => ActiveScene == "Rewards");
			Run(3f);
			Press("RewardsView.OnSkipPressed");
			Press("RewardsView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "Level_MP");
			Assert.Equal(credits + 20, Service<BankService>().GetBalance("credits"));
			Assert.Contains("GA Design: Multiplayer:End:Win", GameAnalytics.StandInEvents);

			Press("MultiPlayerView.OnBackTapped");
			RunUntil(() => ActiveScene == "MP_Lobby");
			Run(1f);
			Press("LobbyView.OnRandomPressed");
			Assert.True(IsShown("searchObject"));
		}

		[Fact]
		public void MatchAgainstAPlayerAsMasterSendsItsMovesAndDrawsWhenTheOpponentUsesItsLastChance()
		{
			EnterLobby();
			MeetRemotePlayer();
			Assert.Contains("GA Design: Multiplayer:Start:Random", GameAnalytics.StandInEvents);
			RunUntilState("Playing");
			Assert.Equal("Your turn", TurnText);
			Assert.Equal("Rival", View.OpponentInfoView.GetName());
			// The master's data and the room: its question, the placed card and the cards in play.
			Assert.Equal(PhotonTargets.OthersBuffered, PhotonStandIn.SentRpcs[0].Target);
			var room = JsonUtility.FromJson<ServerRoomData>(Sent("OnRoomData").Single());
			Assert.Equal(Field<SortDataType>(Match, "m_questionType"), room.m_question);
			Assert.Equal(Row, room.m_placedCards);
			Assert.Equal(Row.Concat(Hand).OrderBy(id => id), room.m_excludedCards.OrderBy(id => id));
			var remoteHand = new Queue<string>(new[] { "Yukon", "Iceland", "Chile", "Auckland", "Cairo" }.Except(room.m_excludedCards));
			int credits = Service<BankService>().GetBalance("credits");

			// Turn by turn: the player's move (wrong on the second turn), then the remote player's (wrong on the first).
			for (int turn = 0; Hand.Count > 0; turn++)
			{
				string card = Drop(turn != 1);
				if (turn == 1)
				{
					Tap();
				}
				RunUntilState("Waiting");
				var placed = JsonUtility.FromJson<ServerCardPlacement>(Sent("OnPlacedCard").Last());
				Assert.Equal((card, turn != 1), (placed.m_cardID, placed.m_wellPlaced));
				Assert.Equal(turn + 1, Sent("OnEndedTurn").Length);
				if (Hand.Count == 0)
				{
					break;
				}
				Assert.Equal("Waiting for Rival", TurnText);
				RemotePlaces(turn == 0 ? remoteHand.Peek() : remoteHand.Dequeue(), turn != 0);
				RunUntilState("Playing");
				Assert.Equal(turn == 0 ? 4 : 4 - turn, View.OpponentInfoView.GetCounterAmount());
			}
			// The player's hand is empty and the opponent holds one card: its last chance, right, is a draw.
			Assert.Equal("Last chance for Rival", TurnText);
			RemotePlaces(remoteHand.Dequeue(), true, false);
			RunUntilState("Draw");
			Assert.Single(Sent("OnEndedGame"));
			Tap();
			RunUntil(() => ActiveScene == "Rewards");
			Assert.Equal(credits + 10, Service<BankService>().GetBalance("credits"));
		}

		[Fact]
		public void MatchAgainstAPlayerAsTheOtherSideWaitsForTheRoomAndEndsWithoutRewardWhenTheOpponentLeavesEarly()
		{
			EnterLobby();
			// The opponent's room is open: the search joins it and the opponent is its master.
			PhotonStandIn.OpenRemoteRoom(null, 2, "Rival");
			Press("LobbyView.OnRandomPressed");
			RunUntil(() => ActiveScene == "Level_MP");
			RunUntil(() => Match != null);
			Run(2f);
			Assert.Equal("Initialising", State);
			Assert.Equal(PhotonTargets.OthersBuffered, PhotonStandIn.SentRpcs.Single().Target);
			PhotonStandIn.SendRpcFromRemote("OnPlayerData", JsonUtility.ToJson(new ServerPlayerInfo { m_playerID = "R1", m_playerName = "Rival", m_coverID = "Default" }));
			var room = new ServerRoomData { m_question = SortDataType.Year, m_placedCards = new List<string> { "Yukon" }, m_excludedCards = new List<string> { "Yukon", "Iceland", "Chile", "Cairo", "Auckland" } };
			PhotonStandIn.SendRpcFromRemote("OnRoomData", JsonUtility.ToJson(room));
			int credits = Service<BankService>().GetBalance("credits");

			// The master moves first; this side waits for it.
			RunUntilState("Waiting");
			Assert.Contains("Order by year", Texts());
			Assert.Equal(new[] { "Yukon" }, Row);
			Assert.Empty(Hand.Intersect(room.m_excludedCards));
			Assert.Equal("Waiting for Rival", TurnText);
			RemotePlaces("Iceland", true);
			RunUntilState("Playing");
			string card = Drop(true);
			RunUntilState("Waiting");
			Assert.Equal(card, JsonUtility.FromJson<ServerCardPlacement>(Sent("OnPlacedCard").Single()).m_cardID);
			Assert.Single(Sent("OnEndedTurn"));
			RemotePlaces("Chile", true);
			RunUntilState("Playing");

			// The opponent leaves: two cards left against three, after four turns, is a loss with no reward.
			PhotonStandIn.RemoveRemotePlayer();
			RunUntil(() => TurnText == "Rival left the game");
			RunUntilState("Losing");
			Assert.Contains("GA Design: Multiplayer:End:Lose", GameAnalytics.StandInEvents);
			Tap();
			RunUntil(() => IsShown("goBackButton"));
			Assert.Equal("Level_MP", ActiveScene);
			Assert.Equal(credits, Service<BankService>().GetBalance("credits"));
			Press("MultiPlayerView.OnBackTapped");
			RunUntil(() => ActiveScene == "MP_Lobby");
		}

		[Fact]
		public void OpponentLeavingBeforeItCorrectsAWrongCardStillEndsTheMatch()
		{
			EnterLobby();
			MeetRemotePlayer();
			RunUntilState("Playing");
			Drop(true);
			RunUntilState("Waiting");
			var room = JsonUtility.FromJson<ServerRoomData>(Sent("OnRoomData").Single());
			RemotePlaces(new[] { "Yukon", "Iceland", "Chile" }.Except(room.m_excludedCards).First(), false, false);
			Run(3f);
			PhotonStandIn.RemoveRemotePlayer();
			RunUntil(() => TurnText == "Rival left the game");
			// The wrong card went back: three cards left against four.
			RunUntilState("Winning");
			Assert.Equal(4, View.OpponentInfoView.GetCounterAmount());
		}

		[Fact]
		public void FriendSearchWithNoRoomOffersTheFriendsPageAndAFailedConnectionShowsAnError()
		{
			EnterLobby();
			Press("LobbyView.OnFriendsPressed");
			Assert.Contains(Texts(), t => t.StartsWith("Waiting for your friend"));
			RunUntil(() => Find<PopupYesNoView>() != null, 2f);
			Assert.Contains("Nobody accepted the challenge. Try again later.", Texts());
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "FrameworkOverlay");
			Run(2f);
			Assert.True(IsShown("FriendsPage"));
			Assert.False(IsShown("searchObject"));
			Press("OverlayLocalDirector.OnExitOverlay");
			RunUntil(() => ActiveScene == "MP_Lobby");

			PhotonStandIn.FailNextConnection(DisconnectCause.ExceptionOnConnect);
			Press("LobbyView.OnFriendsPressed");
			RunUntil(() => Find<PopupView>() != null, 2f);
			Assert.Contains("Something went wrong. Please try again.", Texts());
			Assert.True(IsShown("searchObject"));
			Press("PopupView.OnConfirmPressed");
			Run(1f);
			Assert.False(IsShown("searchObject"));
			// Idle again: a random search starts.
			Press("LobbyView.OnRandomPressed");
			Assert.True(IsShown("searchObject"));

			// Once the lobby is left, a friend challenge no longer drives it.
			Press("LobbyView.OnCancelPressed");
			Input.SimulateKeyDown(KeyCode.Escape);
			RunUntil(() => ActiveScene == "MainMenu");
			Service<MultiplayerService>().ChallengeFriend("F1", null);
			Run(2f);
			Assert.Null(PhotonNetwork.room);
		}

		[Fact]
		public void ChallengingAFriendOnTheFriendsPageMakesTheirRoomAndTheirJoiningStartsTheMatch()
		{
			EnterLobby();
			string me = Service<LoginService>().m_playFabID;
			PlayFabStandIn.AddFriend(me, "F1", "Rival");
			Press("LobbyView.OnFriendsPressed");
			RunUntil(() => Find<PopupYesNoView>() != null, 2f);
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "FrameworkOverlay");
			Run(1f);
			Assert.Contains("Rival", Texts());

			Press("FriendsPageView.OnFriendTapped", "0");
			RunUntil(() => ActiveScene == "MP_Lobby");
			Run(1f);
			Assert.Contains(Texts(), t => t.StartsWith("Waiting for Rival"));
			Assert.Equal(me + "vsF1", PhotonNetwork.room.Name);
			PhotonStandIn.AddRemotePlayer("Rival");
			RunUntil(() => Texts().Contains("Rival joined!"));
			RunUntil(() => ActiveScene == "Level_MP");
		}

		[Fact]
		public void ComputerNeverTriesACardAgainInARangeWhereItFailed()
		{
			// No placement is forced right; the player misplaces every card, so the computer plays until its hand is empty.
			EnterLobby(("AIMaxMoves", 0), ("MPMistakeTimer", 0));
			Press("LobbyView.OnRandomPressed");
			RunUntil(() => ActiveScene == "Level_MP", 15f);
			var moves = new List<(string card, long min, long max, bool right)>();
			Find<MultiPlayerPeer>().OnOpponentPlacedCard += move =>
			{
				List<string> row = Row;
				int index = move.m_placementIndex;
				moves.Add((move.m_cardID, index > 0 ? Value(row[index - 1]) : 0, index < row.Count ? Value(row[index]) : long.MaxValue, move.m_wellPlaced));
			};
			RunUntilState("Playing");
			while (State == "Playing")
			{
				Drop(false);
				RunUntilState("Playing", "Losing");
			}

			Assert.Equal(4, moves.Count(m => m.right));
			Assert.Contains(moves, m => !m.right && moves.Skip(moves.IndexOf(m) + 1).Any(later => later.card == m.card));
			for (int i = 0; i < moves.Count; i++)
			{
				Assert.DoesNotContain(moves.Take(i), failed => !failed.right && failed.card == moves[i].card && failed.min <= moves[i].min && moves[i].max <= failed.max);
			}
			// Four cards left against none.
			Assert.Equal(4, Hand.Count);
			Assert.Contains("GA Design: Multiplayer:End:Lose", GameAnalytics.StandInEvents);
		}

		[Fact]
		public void FourTimeoutsInARowEndTheMatchWithoutRewardWhileTheOpponentsTimeoutsStillPayAfterSixTurns()
		{
			// Every turn of the player times out at once.
			EnterLobby(("MPTurnTimer", 0));
			Press("LobbyView.OnRandomPressed");
			RunUntil(() => ActiveScene == "Level_MP", 15f);
			int credits = Service<BankService>().GetBalance("credits");
			RunUntil(() => TurnText == "Time is up!");
			RunUntilState("Losing");
			// Seven turns have passed, but the player's own timeouts earn nothing.
			Assert.Equal(7, Field<int>(Match, "m_turnsPassed"));
			Assert.Equal(4, Hand.Count);
			Tap();
			RunUntil(() => IsShown("goBackButton"));
			Assert.Equal(credits, Service<BankService>().GetBalance("credits"));
			Press("MultiPlayerView.OnBackTapped");
			RunUntil(() => ActiveScene == "MP_Lobby");

			// Against a player who lets three turns run out and ends the game on the fourth.
			Settings(("MPTurnTimer", 10));
			MeetRemotePlayer();
			for (int turn = 0; turn < 4; turn++)
			{
				RunUntilState("Playing");
				Drop(turn < 3);
				if (turn == 3)
				{
					Tap();
				}
				RunUntilState("Waiting");
				PhotonStandIn.SendRpcFromRemote(turn < 3 ? "OnEndedTurn" : "OnEndedGame", string.Empty);
			}
			RunUntilState("Winning");
			Assert.Equal(1, Hand.Count);
			Tap();
			RunUntil(() => ActiveScene == "Rewards");
			Assert.Equal(credits + 20, Service<BankService>().GetBalance("credits"));
		}
	}
}
