using System.Linq;
using CoreFramework;
using FrameworkOverlay;
using PlayFab;
using UnityEngine;
using War;
using Xunit;

namespace Tests
{
	/// <summary>Starting the game: connecting, the legal popups, offline play, restart, the main menu and back.</summary>
	public sealed class StartupTests : GameTest
	{
		[Fact]
		public void FirstStartAsksTermsAndAdsThenTheSameDeviceStartsStraightToTheMenu()
		{
			Start();
			Assert.NotNull(Find<PopupConnecting>());
			Assert.Contains("Terms of service", Texts());

			Press("PopupPrivacyNoticeView.OnConfirmPressed");
			Assert.Contains("Allow ads tailored to you?", Texts());
			// Accepting the ads question stores 1 under "AdOptIn" in PlayerPrefs.
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
			Assert.Null(Find<PopupConnecting>());
			// These are the starting balances of a new account.
			Assert.Equal(200, Service<BankService>().GetBalance("credits"));
			Assert.Equal(10, Service<BankService>().GetBalance("Undo"));
			Assert.Equal(1, PlayerPrefs.GetInt("AdOptIn"));

			Restart();
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.Null(Find<PopupPrivacyNoticeView>());
			Assert.Null(Find<PopupYesNoView>());
		}

		[Fact]
		public void OfflineStartGoesOnFromTheCachedData()
		{
			Boot();
			// The run lets the lowered balance be written to the local cache before the restart.
			Service<BankService>().Withdraw("credits", 50);
			Run(1f);

			// The engine loop is reset, but the persistent data path points at the same folder, so
			// the cached data survives for the offline start.
			EngineLoop.Reset();
			Application.SetPersistentDataPath(m_dataFolder);
			PlayFabStandIn.Offline = true;
			Start();
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);

			Assert.False(Service<ConnectionService>().m_isOnline);
			Assert.Equal(150, Service<BankService>().GetBalance("credits"));
			// Starting offline does not create a second account.
			Assert.Equal(1, PlayFabStandIn.AccountCount);
		}

		[Fact]
		public void RestartMessageReturnsToStartupAndConnectsAgain()
		{
			Boot();
			Service<MessageService>().PostMessage(Messages.GAME_RESTART);
			// The restart message passes through the Startup scene before the menu returns.
			RunUntil(() => ActiveScene == "Startup");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);

			Assert.True(Service<ConnectionService>().m_isOnline);
			// Only one GlobalDirector may exist after the restart.
			Assert.Single(Object.FindObjectsOfType<GlobalDirector>());
		}

		[Fact]
		public void MainMenuLocksModesUntilEnoughCardsAndShowsAlerts()
		{
			Boot();
			Assert.True(IsShown("practiceLocked"));
			Assert.True(IsShown("multiplayerLocked"));
			Assert.False(IsShown("shopHolder"));
			Assert.False(IsShown("galleryHolder"));
			Assert.False(IsShown("galleryNotification"));
			Assert.True(IsShown("shopNotification"));

			Press("MainMenuView.OnPracticePressed");
			Assert.Contains("You need at least 9 cards for this mode.", Texts());
			Press("PopupView.OnConfirmPressed");
			Press("MainMenuView.OnMultiPlayerLevelPressed");
			Assert.Contains("You need at least 9 cards for this mode.", Texts());
			Press("PopupView.OnConfirmPressed");

			// Six new cards and the tutorial done, then back to the menu.
			foreach (string card in new[] { "Atlanta", "Austin", "Auckland", "Boston", "Cairo", "Dublin" })
			{
				Service<CardInventoryService>().SetCardUnlocked(card);
			}
			Service<GameProgressService>().SetTutorialCompleted();
			Service<SceneService>().SwitchToScene("MainMenu");
			Run(2f);
			// Six cards are still fewer than the nine that the lock message asks for, so both
			// modes remain locked.
			Assert.True(IsShown("practiceLocked"));
			Assert.True(IsShown("multiplayerLocked"));
			Assert.True(IsShown("shopHolder"));
			Assert.True(IsShown("galleryNotification"));
		}

		[Fact]
		public void BackSwitchesToTheExitSceneOrUnloadsAnAdditiveOne()
		{
			Boot();
			Service<GameProgressService>().SetTutorialCompleted();
			Press("MainMenuView.OnCustomisePressed");
			RunUntil(() => ActiveScene == "Customise");
			Run(1f);
			Press("CustomiseView.OnBackTapped");
			RunUntil(() => ActiveScene == "MainMenu");

			// An empty exit scene ID makes back unload the additively loaded shop instead of
			// switching scenes. The scene count of 1 checked below confirms this.
			ShopLocalDirector.s_exitSceneID = string.Empty;
			Service<SceneService>().LoadSceneAdditively("Shop");
			RunUntil(() => ActiveScene == "Shop");
			Run(1f);
			// The shop's first-visit tip is on top and takes the first back.
			Input.SimulateKeyDown(KeyCode.Escape);
			Run(0.1f);
			Assert.Equal("Shop", ActiveScene);
			Input.SimulateKeyDown(KeyCode.Escape);
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);

			// A SceneChangeButton is built at runtime, and its private scene field is set by
			// reflection.
			var button = new GameObject("AboutButton").AddComponent<SceneChangeButton>();
			typeof(SceneChangeButton).GetField("m_sceneEnum", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(button, GameScenes.Gallery);
			button.OnSceneChangeTapped();
			RunUntil(() => ActiveScene == "Gallery");

			var link = new GameObject("Link").AddComponent<OpenURLComponent>();
			typeof(OpenURLComponent).GetField("m_url", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(link, "https://war.example");
			// The engine records the opened address in m_log, which is what the assertion below
			// checks.
			link.OpenURL();
			Assert.Contains("OpenURL: https://war.example", m_log);
		}
	}
}
