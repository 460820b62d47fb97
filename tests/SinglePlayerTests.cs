using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;
using UnityEngine;
using UnityEngine.SceneManagement;
using War;
using Xunit;

namespace Tests
{
	/// <summary>Plays levels as the player does: level selection, drags into the row, taps and the power-up.</summary>
	public abstract class LevelTest : GameTest
	{
		protected static CardData Card(string cardID)
		{
			return ((CardDataLoader)Service<MetadataService>().GetLoader<CardData>()).GetItem(cardID);
		}

		/// <summary>From the main menu through level selection to the level's first card.</summary>
		protected static void PlayLevel(string levelID)
		{
			Press("MainMenuView.OnSinglePlayerLevelPressed");
			RunUntil(() => ActiveScene == "Level_Selection");
			Run(1f);
			Dismiss();
			Press(levelID + "/LevelItemView.OnLevelItemTapped");
			RunUntil(() => ActiveScene == "Level_SP");
			StartPlaying();
		}

		/// <summary>Waits for the first card to be draggable and closes the tip over it.</summary>
		protected static void StartPlaying()
		{
			RunUntil(() => Object.FindObjectsOfType<DragHandler>().Any(handler => handler.isActiveAndEnabled));
			Run(0.5f);
			Dismiss();
		}

		/// <summary>Confirms every popup on screen: tutorials, tips and toasts.</summary>
		protected static void Dismiss()
		{
			for (PopupView popup = Find<PopupView>(); popup != null && !(popup is PopupYesNoView); popup = Find<PopupView>())
			{
				popup.OnConfirmPressed();
				Run(0.5f);
			}
		}

		protected static string TopCard
		{
			get { return Find<PlayerHandView>().TopCard.name; }
		}

		protected static List<string> Row()
		{
			return Field<List<CardSlotHolder>>(Find<PlacedCardsView>(), "m_slots").Where(slot => slot.CardView != null).Select(slot => slot.CardView.name).ToList();
		}

		protected static int Lives
		{
			get { return Find<LifeCounterView>().GetCounterAmount(); }
		}

		/// <summary>The first slot that keeps the row in order of the stat.</summary>
		protected static int RightSlot(SortDataType stat = SortDataType.Speed)
		{
			long value = Card(TopCard).m_sortData[stat];
			return Row().Count(cardID => Card(cardID).m_sortData[stat] < value);
		}

		/// <summary>Drops the top card in front of the n-th placed card (after the last one for n = row length).</summary>
		protected static void Place(int slot)
		{
			Host.Program.Drag(new Vector2(slot * 200f, 0f));
			EngineLoop.RunFrame();
			Run(4f);
		}

		protected static void PlaceWrong()
		{
			Place(RightSlot() == 0 ? Row().Count : 0);
			Dismiss();
			Run(2f);
		}

		/// <summary>Accepts the mistake: a life goes, the card is shown, then thrown away.</summary>
		protected static void LoseLife()
		{
			Press("SinglePlayerView.OnScreenTap");
			Run(1f);
			Dismiss();
			Run(4f);
			Dismiss();
			Press("SinglePlayerView.OnScreenTap");
			Run(4f);
		}

		/// <summary>Places every card of the hand right, tapping through the trivia.</summary>
		protected static void WinLevel()
		{
			while (Find<PlayerHandView>().TopCard != null)
			{
				Place(RightSlot());
				Dismiss();
				Run(1f);
				Press("SinglePlayerView.OnScreenTap");
				Run(2f);
			}
			Run(8f);
		}

		/// <summary>Flips each reward in turn and confirms.</summary>
		protected static void TakeRewards(params string[] rewardIDs)
		{
			Dismiss();
			foreach (string rewardID in rewardIDs)
			{
				Press(rewardID + "/RewardItemView.OnCoverTapped");
				Run(1f);
			}
			Press("RewardsView.OnConfirmPressed");
			Run(2f);
		}
	}

	/// <summary>Level selection, a level, practice and the tutorial.</summary>
	public sealed class SinglePlayerTests : LevelTest
	{
		static LevelState[] States()
		{
			return Object.FindObjectsOfType<LevelItemView>().OrderBy(tile => tile.name).Select(tile => tile.GetState()).ToArray();
		}

		[Fact]
		public void LevelSelectionShowsEachLevelsStateAndOpensTheOnesThatCanBePlayed()
		{
			Boot();
			Press("MainMenuView.OnSinglePlayerLevelPressed");
			RunUntil(() => ActiveScene == "Level_Selection");
			Run(1f);
			Assert.Equal("Tutorial_LevelSelection", Find<PopupView>().name);
			Dismiss();
			Assert.Equal(new[] { LevelState.Unlocked, LevelState.Locked, LevelState.Locked, LevelState.Locked }, States());
			Assert.Contains("Tap the next level to play it.", Texts());

			Press("Level_1/LevelItemView.OnLevelItemTapped");
			Run(1f);
			Assert.Equal("Level_Selection", ActiveScene);
			Assert.Contains("Win the levels before this one to unlock it.", Texts());
			Press("LevelSelectionView.OnBackTapped");
			RunUntil(() => ActiveScene == "MainMenu");

			// Level 0 won: it can be played again, level 1 is next, and the tip is not shown twice.
			Press("MainMenuView.OnDebugPressed");
			Press("DebugMenuView.OnCompleteNextLevelPressed");
			Press("MainMenuView.OnSinglePlayerLevelPressed");
			RunUntil(() => ActiveScene == "Level_Selection");
			Run(1f);
			Assert.Null(Find<PopupView>());
			Assert.Equal(new[] { LevelState.Completed, LevelState.Unlocked, LevelState.Locked, LevelState.Locked }, States());

			Press("Level_0/LevelItemView.OnLevelItemTapped");
			RunUntil(() => ActiveScene == "Level_SP");
			Assert.Contains("Order by top speed", Texts());
			Press("SinglePlayerView.OnBackTapped");
			Assert.Contains("If you leave now, you forfeit this game.", Texts());
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "Level_Selection");

			Press("Level_1/LevelItemView.OnLevelItemTapped");
			RunUntil(() => ActiveScene == "Level_SP");
			Assert.Contains("Order by year", Texts());
			Assert.Equal(1, Service<GameProgressService>().GetTileUnlocked());
		}

		[Fact]
		public void WinningALevelSavesItAndGivesItsRewardsOnlyTheFirstTimeThenTheTutorialEndsInTheGallery()
		{
			Boot();
			GameProgressService progress = Service<GameProgressService>();
			PlayLevel("Level_0");
			Assert.Equal(3, Lives);

			string first = TopCard;
			Place(RightSlot());
			Assert.Contains("Well placed!", Texts());
			Assert.Equal("Tutorial_WellPlaced", Find<PopupView>().name);
			Dismiss();
			Run(1f);
			Assert.Contains(first + " can reach " + Card(first).m_sortData[SortDataType.Speed] + " mph.", Texts());
			Press("SinglePlayerView.OnScreenTap");
			Run(2f);
			WinLevel();

			// No life lost: a perfect game, and the first win saves the level and opens its rewards.
			Assert.Equal("Rewards", ActiveScene);
			Assert.Contains(m_log, line => line.Contains("Achievement:War_PerfectGame"));
			Assert.Equal(1, progress.GetNextLevelIndex());
			Assert.Equal(new List<int> { 0 }, progress.TilesCompleted);
			Assert.True(Service<CardInventoryService>().IsCardUnlocked("Boston"));
			Assert.Equal(250, Service<BankService>().GetBalance("credits"));
			TakeRewards("Boston", "credits");
			Assert.Equal("Level_SP", ActiveScene);
			Assert.Equal("Tutorial_LevelFinished", Find<PopupView>().name);
			Dismiss();
			RunUntil(() => ActiveScene == "Gallery");
			Assert.True(progress.TutorialDone);

			// Played again: no tips, no rewards, no progress, and back leaves without a question.
			Press("GalleryView.OnBackTapped");
			RunUntil(() => ActiveScene == "MainMenu");
			PlayLevel("Level_0");
			WinLevel();
			Assert.Null(Find<PopupView>());
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Equal(250, Service<BankService>().GetBalance("credits"));
			Assert.Equal(1, progress.GetNextLevelIndex());
			Assert.Single(progress.TilesCompleted);
			Press("SinglePlayerView.OnBackTapped");
			RunUntil(() => ActiveScene == "Level_Selection");
		}

		[Fact]
		public void AMistakeIsSavedByUndoOrElseCostsALifeAndDealsAnExtraCard()
		{
			Boot();
			PlayLevel("Level_0");
			string card = TopCard;
			Place(RightSlot() + 1);
			Assert.Contains("So close! One slot off.", Texts());
			Dismiss();
			Run(2f);

			// The undo puts the same card back on top of the hand and takes it out of the row.
			Press("PowerupView.OnTapped");
			Run(3f);
			Assert.Equal(9, Service<BankService>().GetBalance("Undo"));
			Assert.Equal(card, TopCard);
			Assert.Equal(new[] { "Cairo", "Boston" }, Row());
			Assert.Equal(3, Lives);

			PlaceWrong();
			LoseLife();
			Assert.Equal(2, Lives);
			Assert.Contains("Here is a new card", Texts());
			Assert.Equal(new[] { "Cairo", "Boston" }, Row());
			Assert.DoesNotContain(TopCard, new[] { "Atlanta", "Austin", "Auckland", "Cairo", "Boston" });
			Assert.Equal(2, Find<PlayerHandView>().CardViews.Count);
			Assert.Equal(9, Service<BankService>().GetBalance("Undo"));

			// Losing a life is no perfect game.
			WinLevel();
			Assert.Equal("Rewards", ActiveScene);
			Assert.DoesNotContain(m_log, line => line.Contains("Achievement:War_PerfectGame"));
		}

		[Fact]
		public void LosingTheLastLifeEndsTheLevelWithoutProgressAndOnlyBackBeforeTheEndAsksToForfeit()
		{
			Boot();
			Service<FirstEncounterService>().SetEncountered("Tutorial_LevelFinished");
			PlayLevel("Level_0");
			Press("SinglePlayerView.OnBackTapped");
			Assert.Contains("Leave game", Texts());
			Press("PopupYesNoView.OnCancelPressed");
			Assert.Equal("Level_SP", ActiveScene);

			// Three lives for two extra cards: the third mistake has no card to replace it.
			for (int mistake = 0; mistake < 3; mistake++)
			{
				PlaceWrong();
				LoseLife();
			}
			Run(4f);
			Assert.Equal(0, Lives);
			Assert.Contains("GA Progression: Fail:Level:Level_0", m_log);
			Assert.Equal(0, Service<GameProgressService>().GetNextLevelIndex());
			Press("SinglePlayerView.OnBackTapped");
			Assert.Null(Find<PopupYesNoView>());
			RunUntil(() => ActiveScene == "Level_Selection");
		}

		[Fact]
		public void APlacementIsRightInEverySlotThatKeepsTheRowInOrderAndWrongByTheSlotsToTheNearest()
		{
			Boot();
			// Oslo weighs as much as Cairo, so it fits on either side of it: slots 1 and 2.
			var level = new LevelData { m_id = "Level_0" };
			level.Deserialize(JsonWrapper.Deserialize("{\"QuestionType\": \"Weight\", \"PlayerHand\": {\"Amount\": 1, \"IDs\": [\"Oslo\"]},"
				+ " \"PlacedCards\": {\"Amount\": 5, \"IDs\": [\"Dublin\", \"Cairo\", \"Lisbon\", \"Sydney\", \"Austin\"]}}"));
			SinglePlayerLocalDirector.s_levelData = level;
			Service<SceneService>().SwitchToScene("Level_SP");
			RunUntil(() => ActiveScene == "Level_SP");
			StartPlaying();
			Assert.Equal(1, Lives);
			// The intro ends on the empty slot after the last card, at the row's right end.
			Assert.Equal(1f, Field<UnityEngine.UI.ScrollRect>(Find<PlacedCardsView>(), "m_scrollRect").horizontalNormalizedPosition);

			// Each drag reports one move, for the hand's top card as for the saved card put back on top.
			int moves = 0;
			Find<PlayerHandView>().OnCardMoved += card => moves++;
			foreach ((int slot, string feedback) in new[] { (0, "So close! One slot off."), (3, "So close! One slot off."), (4, "Not quite! Two slots off."), (5, "Wrong place!") })
			{
				Place(slot);
				Assert.Contains(feedback, Texts());
				Dismiss();
				Run(2f);
				Press("PowerupView.OnTapped");
				Run(3f);
			}
			Place(1);
			Assert.Contains("Well placed!", Texts());
			Assert.Equal(new[] { "Dublin", "Oslo", "Cairo", "Lisbon", "Sydney", "Austin" }, Row());
			Assert.Equal(5, moves);
		}

		[Fact]
		public void PracticeNeedsThreeTimesItsDifficultyInCardsOfOneStat()
		{
			Boot();
			var loaded = new List<string>();
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => loaded.Add(scene.name);
			SceneManager.sceneLoaded += onLoaded;
			List<CardData> cards = ((CardDataLoader)Service<MetadataService>().GetLoader<CardData>()).GetSortedCards();
			cards.Take(8).ToList().ForEach(card => Service<CardInventoryService>().SetCardUnlocked(card.m_id));
			Service<SceneService>().SwitchToScene("MainMenu");
			Run(2f);

			// Eight cards keep the mode locked; a practice level that still cannot be made goes back to the menu.
			Press("MainMenuView.OnPracticePressed");
			Assert.Contains("You need at least 9 cards for this mode.", Texts());
			Press("PopupView.OnConfirmPressed");
			SinglePlayerLocalDirector.s_exitSceneID = "MainMenu";
			SinglePlayerLocalDirector.s_random = true;
			Service<SceneService>().SwitchToScene("Level_SP");
			Run(2f);
			SceneManager.sceneLoaded -= onLoaded;
			Assert.Equal(new[] { "MainMenu", "Level_SP", "MainMenu" }, loaded);
			Assert.Equal("MainMenu", ActiveScene);

			cards.Skip(8).Take(1).ToList().ForEach(card => Service<CardInventoryService>().SetCardUnlocked(card.m_id));
			Service<SceneService>().SwitchToScene("MainMenu");
			Run(2f);
			Press("MainMenuView.OnPracticePressed");
			RunUntil(() => ActiveScene == "Level_SP");
			Run(4f);
			Assert.Equal("Tutorial_Practice", Find<PopupView>().name);
			Dismiss();
			StartPlaying();
			List<string> owned = Service<CardInventoryService>().GetUnlockedCardIDs();
			Assert.Equal(3, Row().Count);
			Assert.Subset(new HashSet<string>(owned), new HashSet<string>(Row().Append(TopCard)));
			Assert.Equal(4, Lives);
			Press("SinglePlayerView.OnBackTapped");
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "MainMenu");
		}
	}
}
