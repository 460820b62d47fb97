/*
 * Checks the framework's base pieces on their own: the finite state machine, the JSON helpers,
 * service lookup, the popup queue and metadata loading. DoorFSM holds the transition table the FSM
 * test runs against. The other tests either call the helpers directly or Start the game to reach
 * its services.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;
using War;
using Xunit;

namespace Tests
{
	/// <summary>The framework's rules that every job rests on.</summary>
	public sealed class FrameworkTests : GameTest
	{
		/// <summary>
		/// Transition table for the FSM test, one row per action with a from state and a to state;
		/// Knock leads from Open back to Open, so it re-enters the state.
		/// </summary>
		sealed class DoorFSM : FSMData
		{
			public enum State { Closed, Open, Locked }
			public enum Action { Open, Close, Lock, Unlock, Knock }

			public DoorFSM()
			{
				AddTransitionInfo(Action.Open, State.Closed, State.Open);
				AddTransitionInfo(Action.Close, State.Open, State.Closed);
				AddTransitionInfo(Action.Lock, State.Closed, State.Locked);
				AddTransitionInfo(Action.Unlock, State.Locked, State.Closed);
				AddTransitionInfo(Action.Knock, State.Open, State.Open);
			}
		}

		[Fact]
		public void FsmRunsTransitionsAtOnceChainsReentersAndIgnoresUnknownActions()
		{
			var fsm = new FSM<DoorFSM>();
			var calls = new List<string>();
			fsm.AddStateBinding(DoorFSM.State.Closed, () => calls.Add("closed"), () => calls.Add("tick"));
			fsm.AddStateBinding(DoorFSM.State.Open, () => calls.Add("open"), null, () => calls.Add("end open"));
			// A start binding that executes the next action at once.
			fsm.AddStateBinding(DoorFSM.State.Locked, () => { calls.Add("locked"); fsm.ExecuteAction(DoorFSM.Action.Unlock); });

			// Before Start, Update and actions call no binding.
			fsm.Update();
			fsm.ExecuteAction(DoorFSM.Action.Open);
			Assert.Empty(calls);

			// Trace: Closed starts and ticks; Open enters; Knock ends and re-enters Open; Lock has
			// no row from Open and is ignored; Close ends Open; Lock enters Locked, whose start
			// unlocks back to Closed at once; Open again.
			fsm.Start(DoorFSM.State.Closed);
			fsm.Update();
			fsm.ExecuteAction(DoorFSM.Action.Open);
			fsm.ExecuteAction(DoorFSM.Action.Knock);
			fsm.ExecuteAction(DoorFSM.Action.Lock);
			fsm.ExecuteAction(DoorFSM.Action.Close);
			fsm.ExecuteAction(DoorFSM.Action.Lock);
			fsm.ExecuteAction(DoorFSM.Action.Open);

			Assert.Equal(new[] { "closed", "tick", "open", "end open", "open", "end open", "closed", "locked", "closed", "open" }, calls);
		}

		[Fact]
		public void JsonConvertsParsedValuesAndWritesKeysInOrder()
		{
			var parsed = JsonWrapper.AsDictionary(JsonWrapper.Deserialize("{\"b\": [1, 2], \"a\": {\"x\": \"7\"}, \"c\": 2.5, \"d\": \"Speed\"}"));

			// Parsed values come back as plain objects and are converted by the As helpers.
			Assert.Equal(new List<int> { 1, 2 }, JsonWrapper.AsList<int>(parsed["b"]));
			Assert.Equal(7, JsonWrapper.AsInt(JsonWrapper.AsDictionary(parsed["a"])["x"]));
			// AsInt also takes a numeric string, such as the digits after Level_.
			Assert.Equal(7, JsonWrapper.AsInt("Level_7".Substring("Level_".Length)));
			Assert.Equal(2.5f, JsonWrapper.AsFloat(parsed["c"]));
			Assert.Equal(SortDataType.Speed, JsonWrapper.AsEnum<SortDataType>(parsed["d"]));
			// A missing key gives the default passed in, here CardType.Undefined.
			Assert.Equal(CardType.Undefined, JsonWrapper.AsEnum<CardType>(JsonWrapper.GetValueOrDefault(parsed, "e", CardType.Undefined)));
			Assert.Equal(new List<string> { "x" }, JsonWrapper.AsList<string>(new List<string> { "x" }));
			// AsDictionary on null gives an empty dictionary when its flag is true and null
			// otherwise.
			Assert.Empty(JsonWrapper.AsDictionary(null, true));
			Assert.Null(JsonWrapper.AsDictionary(null));
			// Serialize writes keys sorted, so insertion order never changes the output.
			Assert.Equal("{\"a\":{\"x\":\"7\"},\"b\":[1,2],\"c\":2.5,\"d\":\"Speed\"}", JsonWrapper.Serialize(parsed));
			Assert.Equal(JsonWrapper.Serialize(new JsonDictionary { { "y", 1 }, { "x", true } }), JsonWrapper.Serialize(new JsonDictionary { { "x", true }, { "y", 1 } }));
		}

		[Fact]
		public void ServicesAreFoundByTheirOwnTypeOrBaseTypeAndAbsentOnesAreNull()
		{
			Start();

			// Lookup by a base type returns the game's subclass, the same object as lookup by its
			// own type; a service the game lacks gives null.
			Assert.IsType<GameSettingsService>(Service<SettingsService>());
			Assert.Same(Service<SettingsService>(), Service<GameSettingsService>());
			Assert.IsType<GameProgressService>(Service<PlayerProgressionService>());
			Assert.Null(Service<LeaderboardService>());
			Assert.True(Service<SettingsService>().m_loaded);
		}

		[Fact]
		public void QueuedPopupsWaitTheirTurnWhileImmediateOnesShowOverThem()
		{
			Start();
			PopupService popups = Service<PopupService>();
			Press("PopupPrivacyNoticeView.OnConfirmPressed");
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);

			// Queued popups show one at a time, and passing true shows one at once over the queue.
			PopupView first = popups.QueuePopup(PopupIdentifiers.k_popupInfo);
			PopupView second = popups.QueuePopup(PopupIdentifiers.k_popupQuestion);
			PopupView over = popups.QueuePopup(PopupIdentifiers.k_popupInfo, true);
			Assert.True(first.gameObject.activeSelf);
			Assert.False(second.gameObject.activeSelf);
			Assert.True(over.gameObject.activeSelf);

			bool? decided = null;
			((PopupYesNoView)second).OnPopupDecided += confirmed => decided = confirmed;
			first.RequestDismiss();
			// Dismissing the first popup brings up the queued question.
			Assert.True(second.gameObject.activeSelf);
			over.RequestDismiss();

			// The device back key goes to the popup on top: a question declines.
			UnityEngine.Input.SimulateKeyDown(UnityEngine.KeyCode.Escape);
			// Escape reaches the question on top, declines it and leaves no popup.
			Run(0.1f);
			Assert.False(decided);
			Assert.False(popups.HasPopupDisplayed());
		}

		[Fact]
		public void MetadataIsNamedByFileLoadedAtInitOrOnDemandAndUnknownIDsAreNull()
		{
			Start();
			MetadataService metadata = Service<MetadataService>();
			var cards = (CardDataLoader)metadata.GetLoader<CardData>();

			// The 12 cards are loaded at init; after the list is cleared, GetSortedCards loads all
			// 12 again with index 0 first.
			Assert.Equal(12, cards.GetAllItems().Count);
			Assert.Equal("Images/MilitaryImages/Austin", cards.GetItem("Austin").m_frontImagePath);
			// An unknown card ID gives null.
			Assert.Null(cards.GetItem("Atlantis"));
			cards.GetAllItems().Clear();
			Assert.Equal(0, cards.GetSortedCards()[0].m_index);
			Assert.Equal(12, cards.GetAllItems().Count);

			var players = (AIPlayerDataLoader)metadata.GetLoader<AIPlayerData>();
			// AI players load on demand: none until one is asked for, then just that one.
			Assert.Empty(players.GetAllIDs());
			Assert.Equal("AI_5", players.GetItem("AI_5").m_id);
			Assert.Single(players.GetAllIDs());
		}
	}
}
