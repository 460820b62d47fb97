/*
 * Drives the game through its UI by named presses and checks what the card details, rewards,
 * gallery, customise screen and debug menu show and store. The static helpers wrap the base test's
 * Find, Service and Press. OpenDetails presses a target, waits for the CardDetails scene, runs a
 * second and calls Dismiss. CloseDetails presses back and waits for the scene it is given, so each
 * details visit is bracketed by the two calls. Every test starts from Boot and reads its results
 * either from visible texts or straight from services such as the card inventory, bank and
 * progress.
 */
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using FrameworkOverlay;
using UnityEngine;
using UnityEngine.SceneManagement;
using War;
using Xunit;

namespace Tests
{
	/// <summary>Card details, rewards, the gallery, customisation and the debug menu.</summary>
	public sealed class CollectionTests : LevelTest
	{
		/// <summary>
		/// Reads the child text named triviaText under the TriviaView; Single throws unless exactly
		/// one such text exists, so this only works while a details page is open.
		/// </summary>
		static string Trivia
		{
			get { return Find<TriviaView>().GetComponentsInChildren<TMPro.TMP_Text>().Single(text => text.name == "triviaText").text; }
		}

		/// <summary>
		/// Looks a key up in the Names table of the localisation service, which gives the expected
		/// text of a card's trivia or stat line.
		/// </summary>
		static string Names(string key)
		{
			return Service<LocalisationService>().GetText("Names", key);
		}

		/// <summary>
		/// Finds the live component of type T whose object has this name; Single throws on none or
		/// on duplicates, so the name must be unique at that moment.
		/// </summary>
		static T Named<T>(string objectName) where T : Component
		{
			return Object.FindObjectsOfType<T>().Single(component => component.name == objectName);
		}

		static bool IsNew(string cardID)
		{
			// Asks the inventory by the card's metadata index rather than its ID, so the ID must
			// exist in the card data.
			return Service<CardInventoryService>().IsCardNew(Card(cardID).m_index);
		}

		static void OpenDetails(string pressTarget)
		{
			Press(pressTarget);
			RunUntil(() => ActiveScene == "CardDetails");
			// Waits a second after the scene becomes active, so whatever Dismiss closes has
			// appeared by then.
			Run(1f);
			Dismiss();
		}

		static void CloseDetails(string backTo)
		{
			// Back must land on the given scene, which depends on where the details were opened:
			// Level_SP from a level, Rewards from the rewards.
			Press("CardDetailsView.OnBackTapped");
			RunUntil(() => ActiveScene == backTo);
		}

		[Fact]
		public void CardDetailsShowTheTriviaOfTheCardWithItsStatLineFirstAndClearTheNewFlag()
		{
			Boot();
			PlayLevel("Level_0");

			// A placed card shows its stats and the line of the level's stat before the others.
			OpenDetails("Boston/CardView.OnTapped");
			// In Level_0 the stat line comes first, so the first text is Boston_Speed and the next
			// press reaches the first real trivia.
			Assert.Equal(Names("Boston_Speed"), Trivia);
			Press("TriviaView.OnNextTriviaPressed");
			Assert.Equal(Names("Boston_Trivia1"), Trivia);
			// A placed card starts on its front, and the next-animation press turns it to its
			// stats.
			Assert.Equal(CardAnimationState.Front, Find<CardGalleryView>().m_currentAnimationState);
			Press("CardGalleryView.OnNextAnimation");
			Assert.Equal(CardAnimationState.Stats, Find<CardGalleryView>().m_currentAnimationState);
			CloseDetails("Level_SP");
			// Only one scene is left after back, so the details scene was loaded additively and is
			// unloaded when it closes.
			Assert.Equal(1, SceneManager.sceneCount);

			// A card still in the hand keeps its value hidden.
			string handCard = Find<PlayerHandView>().CardViews.Values.First().name;
			OpenDetails(handCard + "/CardView.OnTapped");
			// A hand card has no stat line before its trivia, and the animation press leaves it on
			// its front.
			Assert.Equal(Names(handCard + "_Trivia1"), Trivia);
			Press("CardGalleryView.OnNextAnimation");
			Assert.Equal(CardAnimationState.Front, Find<CardGalleryView>().m_currentAnimationState);
			CloseDetails("Level_SP");

			// A new card opened from the rewards is no longer new.
			WinLevel();
			Dismiss();
			// The cover is flipped first; the card is already unlocked at this point and still
			// flagged new until its details are opened.
			Press("Boston/RewardItemView.OnCoverTapped");
			Run(1f);
			Assert.True(IsNew("Boston"));
			OpenDetails("Boston/RewardItemView.OnTapped");
			Assert.Equal(Names("Boston_Trivia1"), Trivia);
			Assert.False(IsNew("Boston"));
			CloseDetails("Rewards");
		}

		[Fact]
		public void RewardsAreGrantedAtOnceThenDealtInBatchesFlippedAndConfirmed()
		{
			Boot();
			var levels = Service<MetadataService>().GetLoader<LevelData>();
			// Setting the static list before the load feeds Level_1's rewards to the director
			// without winning the level.
			RewardsLocalDirector.s_rewards = levels.GetItem("Level_1").m_rewards;
			Service<SceneService>().LoadSceneAdditively("Rewards");
			RunUntil(() => ActiveScene == "Rewards");
			Run(2f);
			// Everything is granted as soon as the scene shows, before any cover is flipped: both
			// cards and 75 credits on the starting 200, which makes 275.
			Assert.True(Service<CardInventoryService>().IsCardUnlocked("Cairo"));
			Assert.True(Service<CardInventoryService>().IsCardUnlocked("Dublin"));
			Assert.Equal(275, Service<BankService>().GetBalance("credits"));

			// Two slots: the credits wait for the next batch, which the skip button brings.
			Assert.Null(Named<RewardItemView>("credits").transform.parent);
			// There are two holders and the cards take both, so the credits have no parent and the
			// skip button stays hidden until both shown covers are flipped.
			Assert.False(IsShown("skipButton"));
			Press("Cairo/RewardItemView.OnCoverTapped");
			Press("Dublin/RewardItemView.OnCoverTapped");
			Run(1f);
			Assert.True(IsShown("skipButton"));
			Assert.False(IsShown("confirmButton"));
			// Skip deals the next batch, and the credits move into the first holder.
			Press("RewardsView.OnSkipPressed");
			Run(1f);
			Assert.Equal("RewardHolder0", Named<RewardItemView>("credits").transform.parent.name);
			Assert.Contains("75 credits", Texts());

			// The last flip ends the rewards and offers the confirm button.
			Press("credits/RewardItemView.OnCoverTapped");
			Run(1f);
			// Flipping the last reward shows confirm, and its OK closes the additive scene back to
			// the main menu.
			Assert.True(IsShown("confirmButton"));
			Assert.Contains("OK", Texts());
			Press("RewardsView.OnConfirmPressed");
			RunUntil(() => SceneManager.sceneCount == 1);
			Assert.Equal("MainMenu", ActiveScene);

			// Opened without rewards, the scene gives the ones it lists itself, as cards.
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> listYukon = (scene, mode) => Field<List<InventoryItem>>(Find<RewardsLocalDirector>(), "m_rewards").Add(new InventoryItem("Yukon", 1));
			// When the scene loads, the handler adds Yukon to the director's private m_rewards; it
			// is removed once the scene is active, so later loads are untouched.
			SceneManager.sceneLoaded += listYukon;
			Service<SceneService>().LoadSceneAdditively("Rewards");
			RunUntil(() => ActiveScene == "Rewards");
			SceneManager.sceneLoaded -= listYukon;
			Run(2f);
			// The listed reward is granted as a card and its name is shown.
			Assert.True(Service<CardInventoryService>().IsCardUnlocked("Yukon"));
			Assert.Contains("Yukon", Texts());
			Press("Yukon/RewardItemView.OnCoverTapped");
			Run(1f);
			Press("RewardsView.OnConfirmPressed");
			RunUntil(() => SceneManager.sceneCount == 1);

			// A reward flipped as soon as it has appeared keeps its holder: the next one takes the other, and the third waits.
			RewardsLocalDirector.s_rewards = levels.GetItem("Level_1").m_rewards;
			Service<SceneService>().LoadSceneAdditively("Rewards");
			// Waits until Cairo has been parented to a holder, then one more frame, so the flip
			// lands right after it appears.
			RunUntil(() => Object.FindObjectsOfType<RewardItemView>().Any(reward => reward.name == "Cairo" && reward.transform.parent != null));
			EngineLoop.RunFrame();
			Press("Cairo/RewardItemView.OnCoverTapped");
			Run(2f);
			// Dublin takes the second holder while Cairo keeps the first, and the credits stay
			// unparented because both holders are taken.
			Assert.Equal("RewardHolder1", Named<RewardItemView>("Dublin").transform.parent.name);
			Assert.Null(Named<RewardItemView>("credits").transform.parent);
		}

		[Fact]
		public void GalleryShowsOwnedAndMissingCardsAndItsDetailsBrowseTriviaAndStats()
		{
			Boot();
			// Two unlocked cards out of the 12 in the card data give the 2 / 12 count.
			Service<CardInventoryService>().SetCardUnlocked("Atlanta");
			Service<CardInventoryService>().SetCardUnlocked("Boston");
			Press("MainMenuView.OnGalleryPressed");
			RunUntil(() => ActiveScene == "Gallery");
			Run(1f);
			// The first gallery visit raises the Tutorial_GalleryOpened popup, which must be
			// dismissed before any card is pressed.
			Assert.Equal("Tutorial_GalleryOpened", Find<PopupView>().name);
			Dismiss();
			Run(3f);
			Assert.Contains("2 / 12", Texts());
			// Only owned cards get a CardGalleryView, while all 12 slots get a CardView, missing
			// ones included.
			Assert.Equal(new[] { "Atlanta", "Boston" }, Object.FindObjectsOfType<CardGalleryView>().Select(card => card.name).OrderBy(id => id));
			Assert.Equal(12, Object.FindObjectsOfType<CardView>().Length);

			// Missing cards say where to win them.
			Press("Lisbon/CardView.OnTapped");
			// A missing card's message follows its source: a level reward names the level, other
			// cards point to the shop.
			Assert.Contains("Win level 3 to get this card.", Texts());
			Dismiss();
			Press("Chile/CardView.OnTapped");
			Assert.Contains("Find this card in a booster pack in the shop.", Texts());
			Dismiss();

			// An owned card opens the details on it, with all its trivia, and clears its new flag.
			Press("Boston/CardGalleryView.OnTapped");
			RunUntil(() => ActiveScene == "GalleryDetails");
			Run(2f);
			// The details page holds a CardGalleryView for each owned card, in order, so it can
			// browse between them.
			Assert.Equal(new[] { "Atlanta", "Boston" }, Object.FindObjectsOfType<GalleryDetailsView>().Single().GetComponentsInChildren<CardGalleryView>().Select(card => card.name));
			Assert.False(IsNew("Boston"));
			Assert.True(IsNew("Atlanta"));
			Assert.Equal(Names("Boston_Trivia1"), Trivia);
			// Going back from the first trivia reaches the Boston_Cost line.
			Press("TriviaView.OnPreviousTriviaPressed");
			Assert.Equal(Names("Boston_Cost"), Trivia);

			// Its arrows flip it to its stats.
			Press("Boston/CardGalleryView.OnNextAnimation");
			// The stats face shows the sort rule and the card's value, here 45mph.
			Assert.Contains("Order by top speed", Texts());
			Assert.Contains("45mph", Texts());

			Press("GalleryDetailsView.OnBackTapped");
			RunUntil(() => ActiveScene == "Gallery");
			// Back from the details unloads them and leaves the gallery as the only scene.
			Assert.Equal(1, SceneManager.sceneCount);
			Press("GalleryView.OnBackTapped");
			RunUntil(() => ActiveScene == "MainMenu");
		}

		[Fact]
		public void CustomiseEquipsATappedCoverAndTogglesSound()
		{
			Boot();
			// The debug menu unlocks all four covers, so Camo can be chosen.
			Press("MainMenuView.OnDebugPressed");
			Press("DebugMenuView.OnUnlockAllCoversPressed");
			Press("MainMenuView.OnCustomisePressed");
			RunUntil(() => ActiveScene == "Customise");
			Run(1f);

			// Covers in index order, the one in use turned over.
			CustomiseView view = Find<CustomiseView>();
			// The private m_coverViews dictionary holds the covers in index order: Default, Camo,
			// Navy, Gold.
			Assert.Equal(new[] { "Default", "Camo", "Navy", "Gold" }, Field<Dictionary<RectTransform, CardView>>(view, "m_coverViews").Values.Select(cover => cover.name));
			// The cover in use reports IsRevealed false: Default until Camo is tapped, then Camo.
			Assert.False(Named<CardView>("Default").IsRevealed());
			Assert.True(Named<CardView>("Camo").IsRevealed());
			Press("Camo/CardView.OnTapped");
			Assert.False(Named<CardView>("Camo").IsRevealed());
			Assert.True(Named<CardView>("Default").IsRevealed());
			// The tap equips the cover at once and stores it in the progress service.
			Assert.Equal("Camo", Service<GameProgressService>().CardCover);

			Press("CustomiseView.OnMusicTapped");
			Press("CustomiseView.OnSFXTapped");
			// Each toggle flips only its own mute flag, and the music state component reads off,
			// then on again after a second tap.
			Assert.True(Service<AudioService>().MusicMuted);
			Assert.True(Service<AudioService>().SFXMuted);
			Assert.Equal("off", Field<StateComponent>(view, "m_musicStateComponent").GetCurrentState());
			Press("CustomiseView.OnMusicTapped");
			Assert.False(Service<AudioService>().MusicMuted);
			Assert.Equal("on", Field<StateComponent>(view, "m_musicStateComponent").GetCurrentState());

			Press("CustomiseView.OnSupportTapped");
			// Support opens a mail link whose subject carries the player's PlayFab ID; the check
			// reads the test log.
			Assert.Contains(m_log, line => line.StartsWith("OpenURL: mailto:gamesupport@studio.example?subject=") && line.Contains(Service<LoginService>().m_playFabID));
			Press("CustomiseView.OnAboutTapped");
			Assert.Equal("PopupAbout", Find<PopupView>().name);
			Dismiss();
			Press("CustomiseView.OnBackTapped");
			RunUntil(() => ActiveScene == "MainMenu");

			// The one-second run lets the progression be saved to the server, where Cover is now
			// Camo.
			Run(1f);
			Assert.Contains("\"Cover\":\"Camo\"", PlayFab.PlayFabStandIn.GetUserData(Service<LoginService>().m_playFabID, "Progression"));
		}

		[Fact]
		public void DebugMenuButtonsDoWhatTheySay()
		{
			Boot();
			GameProgressService progress = Service<GameProgressService>();
			BankService bank = Service<BankService>();
			Press("MainMenuView.OnDebugPressed");
			Press("DebugMenuView.OnUnlockOneCardPressed");
			// One unlock press adds exactly one card and reports it.
			Assert.Equal(1, progress.UnlockedCardsAmount);
			Assert.Contains(Texts(), text => text.StartsWith("Unlocked card "));
			Dismiss();
			Press("DebugMenuView.OnUnlockAllCardsPressed");
			// Unlock all brings every card, 12 of 12, and the text shows that count.
			Assert.Equal(12, progress.UnlockedCardsAmount);
			Assert.Contains("Cards:\n12/12", Texts());
			Press("DebugMenuView.OnUnlockAllCoversPressed");
			Assert.Equal(4, Service<CardInventoryService>().GetUnlockedCovers().Count);

			Press("DebugMenuView.OnCompleteNextLevelPressed");
			// Completing the next level moves the next level index from 0 to 1; completing all of
			// them reaches 4, with tiles 0 to 3 done.
			Assert.Equal(1, progress.GetNextLevelIndex());
			Press("DebugMenuView.OnCompleteAllLevelsPressed");
			Assert.Equal(4, progress.GetNextLevelIndex());
			Assert.Equal(new List<int> { 0, 1, 2, 3 }, progress.TilesCompleted);
			Assert.Contains("Done!", Texts());
			Dismiss();
			// Dismissing the Done popup also hides the debug holder, so the menu is opened again
			// before the bank buttons.
			Assert.False(IsShown("debugHolder"));

			Press("MainMenuView.OnDebugPressed");
			Press("DebugMenuView.OnAddCredits");
			// Adding gives 300 credits and 15 Undo, and each clear button empties only its own
			// currency.
			Assert.Equal(300, bank.GetBalance("credits"));
			Assert.Equal(15, bank.GetBalance("Undo"));
			Press("DebugMenuView.OnClearPowerups");
			Assert.Equal(0, bank.GetBalance("Undo"));
			Assert.Equal(300, bank.GetBalance("credits"));
			Press("DebugMenuView.OnClearCredits");
			Assert.Equal(0, bank.GetBalance("credits"));

			// The encounter is set first, so the clear can be seen to reset first encounters along
			// with progress.
			Service<FirstEncounterService>().SetEncountered("Tutorial_StartGame");
			Press("DebugMenuView.OnClearData");
			Assert.Equal(0, progress.UnlockedCardsAmount);
			Assert.Equal(0, progress.GetNextLevelIndex());
			Assert.Empty(progress.TilesCompleted);
			Assert.False(Service<FirstEncounterService>().IsEncountered("Tutorial_StartGame"));
		}
	}
}
