/*
 * Checks the framework's services end to end: achievements and their points, point-to-credit
 * conversion on the overlay, terms and ad consent, ads, deep links, analytics, first-encounter
 * tips and entity file downloads. Most tests boot straight into the game and drive it by presses
 * or direct service calls. They read results from visible texts, the test log, the GameAnalytics
 * and Branch event lists, and the server's copy of player data. ServerData reads that copy through
 * the PlayFab client API. RestartWith starts again on the same data folder with chosen title data,
 * so the next start loads what the previous one saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.EntityModels;
using UnityEngine;
using UnityEngine.Purchasing;
using War;
using Xunit;

namespace Tests
{
	/// <summary>The overlay and the framework's own jobs: achievements, conversion, legal, ads, attribution, metrics, first encounters, files.</summary>
	public sealed class FrameworkJobTests : GameTest
	{
		/// <summary>The value under the key in the server's copy of the player's user (or publisher) data.</summary>
		static string ServerData(string key, bool publisher = false)
		{
			// The value stays null if the key is absent or the request fails, because the error
			// callback does nothing.
			string value = null;
			Action<GetUserDataResult> read = result => value = result.Data.TryGetValue(key, out UserDataRecord record) ? record.Value : null;
			// Publisher data is kept apart from the title's user data, so the flag picks which
			// store is read.
			if (publisher)
			{
				PlayFabClientAPI.GetUserPublisherData(new GetUserDataRequest(), read, error => { });
			}
			else
			{
				PlayFabClientAPI.GetUserData(new GetUserDataRequest(), read, error => { });
			}
			// The short run lets the request's callback fire before value is returned.
			Run(0.1f);
			return value;
		}

		/// <summary>The same device starting again, the server's title holding these values.</summary>
		void RestartWith(bool offline, params (string key, string value)[] titleData)
		{
			// Resetting the engine loop drops the running game, and pointing persistent data at
			// the same folder keeps its saves for the next start.
			EngineLoop.Reset();
			Application.SetPersistentDataPath(m_dataFolder);
			// Offline makes the server calls fail, so the start has to rely on the local saves.
			PlayFabStandIn.Offline = offline;
			foreach ((string key, string value) in titleData)
			{
				// Title data is set before Start so the new start reads it.
				PlayFabStandIn.SetTitleData(key, value);
			}
			Start();
		}

		[Fact]
		public void LoggedEventsUnlockAchievementsWithAToastPointsAndServerCopiesAfterTheServersProgress()
		{
			// Start rather than Boot, so the server data can be seeded before the privacy and
			// ad-consent popups are answered.
			Start();
			// Two versus wins made on another device wait on the server.
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "Achievements", "{\"2\":2}" } } }, result => { }, error => { });
			Press("PopupPrivacyNoticeView.OnConfirmPressed");
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
			AchievementService achievements = Service<AchievementService>();
			// The server's count of 2 for achievement 2 is picked up on load.
			Assert.Equal(2, achievements.GetAchievementProgress(2));

			foreach (string card in new[] { "Boston", "Cairo", "Dublin", "Lisbon", "Oslo" })
			{
				Service<CardInventoryService>().SetCardUnlocked(card);
			}
			// Five unlocked cards meet achievement 0, which shows a Collector toast with +10 and
			// deposits 10 AP.
			Assert.True(achievements.IsAchievementUnlocked(0));
			Assert.Contains("Collector", Texts());
			Assert.Contains("+10", Texts());
			Assert.Equal(10, Service<BankService>().GetBalance("AP"));

			// As a won match and a perfect level log them.
			achievements.LogEvent("WinVersus", 1);
			achievements.LogEvent("PerfectGame");
			Run(1f);
			// WinVersus takes achievement 2 from 2 to its target of 3, and PerfectGame unlocks
			// achievement 1: 10 + 30 + 20 makes 60 AP.
			Assert.Equal(60, Service<BankService>().GetBalance("AP"));
			// The user data holds progress by index, the publisher data lists the unlocked
			// indices, and the global bank holds the AP balance.
			Assert.Equal("{\"0\":5,\"1\":1,\"2\":3}", ServerData("Achievements"));
			Assert.Equal("{\"Achievements\":[0,1,2]}", ServerData("War", true));
			Assert.Equal("{\"AP\":60}", PlayFabStandIn.GetPublisherReadOnlyData(Service<LoginService>().m_playFabID, "GlobalBank"));
		}

		[Fact]
		public void AchievementsUnlockOnceClampServerProgressAndMatchValueThresholds()
		{
			Boot();
			AchievementService achievements = Service<AchievementService>();
			achievements.LogEvent("UnlockCard", 5);
			Run(1f);
			achievements.LogEvent("UnlockCard", 5);
			Run(1f);
			// The second batch of five comes after achievement 0 is done, so it adds nothing:
			// still one toast and 10 AP.
			Assert.Equal(10, Service<BankService>().GetBalance("AP"));
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ToastAchievement>());
			// Another game's events and unknown events move nothing.
			achievements.LogEvent("Win");
			// Achievement 0 of the Tiles game is looked up by its game ID and stays locked.
			Assert.False(achievements.IsAchievementUnlocked(0, "Tiles"));

			// Progress read from the server is clamped to the target and unlocks without points.
			achievements.SetAchievementRepetition(2, 7);
			// 7 becomes 3, the target of achievement 2.
			Assert.Equal(3, achievements.GetAchievementProgress(2));
			Assert.True(achievements.IsAchievementUnlocked(2));
			Assert.Equal(10, Service<BankService>().GetBalance("AP"));

			// Two more achievements are built from JSON and added to the live list, one with an
			// integer threshold and one with a string value.
			var streak = new AchievementData { m_id = "War_Streak" };
			streak.Deserialize(JsonWrapper.Deserialize("{\"Index\": 3, \"GameID\": \"War\", \"Event\": \"Streak\", \"ValueInt\": 5, \"RewardAmount\": 5}"));
			var city = new AchievementData { m_id = "War_City" };
			city.Deserialize(JsonWrapper.Deserialize("{\"Index\": 4, \"GameID\": \"War\", \"Event\": \"Visit\", \"ValueString\": \"Oslo\"}"));
			foreach (AchievementData data in new[] { streak, city })
			{
				var model = new AchievementModel();
				model.SetData(data);
				achievements.GetAchievements().Add(model);
			}
			// 4 is below the threshold of 5 and Cairo is not Oslo, so neither unlocks; 7 passes
			// and Oslo matches.
			achievements.LogEventWithValue("Streak", 4);
			achievements.LogEventWithValue("Visit", "Cairo");
			Assert.False(achievements.IsAchievementUnlocked(3));
			Assert.False(achievements.IsAchievementUnlocked(4));
			achievements.LogEventWithValue("Streak", 7);
			achievements.LogEventWithValue("Visit", "Oslo");
			Assert.True(achievements.IsAchievementUnlocked(3));
			Assert.True(achievements.IsAchievementUnlocked(4));
			// Only the streak has a reward amount: 5 AP on 10 makes 15.
			Assert.Equal(15, Service<BankService>().GetBalance("AP"));
		}

		[Fact]
		public void AchievementsPageListsTheGamesOpensDetailsAndConvertsPointsAtTheTitleRate()
		{
			Boot();
			Service<BankService>().Deposit("AP", 10);
			OverlayLocalDirector.ShowOverlay(PageType.Achievements);
			RunUntil(() => ActiveScene == "FrameworkOverlay");
			Run(2f);
			// Ordering by sibling index makes the array follow the on-screen order, with War first
			// and expanded.
			AchievementGroup[] groups = UnityEngine.Object.FindObjectsOfType<AchievementGroup>().OrderBy(group => group.transform.GetSiblingIndex()).ToArray();
			Assert.Equal(new[] { "War", "Tiles" }, groups.Select(group => group.m_gameID));
			Assert.True(groups[0].m_expandOnRefresh);
			Assert.Contains("10 points in the bank", Texts());
			Assert.Contains("0/4 trophies", Texts());

			// 10 points at 0.25 make 2 credits, which cost 8 points.
			Press("CurrencyConversionPanel.OnSliderValueChanged", "10");
			Assert.Contains("Convert 8 points into 2 credits (you have 200 credits)", Texts());
			// Convert shows the loading object until the confirmation question appears; confirming
			// deposits 2 credits on 200, leaves 2 AP and writes that balance to the global bank.
			Press("CurrencyConversionPanel.OnConvertPressed");
			Assert.True(IsShown("loadingObject"));
			Run(0.5f);
			Assert.Contains("Convert 8 points into 2 credits?", Texts());
			Press("PopupYesNoView.OnConfirmPressed");
			Run(1f);
			Assert.Contains("8 points became 2 credits.", Texts());
			Assert.False(IsShown("loadingObject"));
			Assert.Equal(202, Service<BankService>().GetBalance("credits"));
			Assert.Equal(2, Service<BankService>().GetBalance("AP"));
			Assert.Equal("{\"AP\":2}", PlayFabStandIn.GetPublisherReadOnlyData(Service<LoginService>().m_playFabID, "GlobalBank"));
			Press("PopupView.OnConfirmPressed");
			Assert.Contains("2 points in the bank", Texts());

			// The server script fails: the error popup, balances kept.
			Service<BankService>().Deposit("AP", 6);
			// 6 on the 2 left makes 8, which converts to a whole 2 credits at 0.25.
			Run(1f);
			Press("CurrencyConversionPanel.OnSliderValueChanged", "8");
			Press("CurrencyConversionPanel.OnConvertPressed");
			Run(0.5f);
			// Going offline between the question and the confirm makes the conversion call fail,
			// so both balances stay as they were.
			PlayFabStandIn.Offline = true;
			Press("PopupYesNoView.OnConfirmPressed");
			Run(1f);
			Assert.Contains("Something went wrong. Please try again.", Texts());
			Assert.Equal(8, Service<BankService>().GetBalance("AP"));
			Assert.Equal(202, Service<BankService>().GetBalance("credits"));
			Press("PopupView.OnConfirmPressed");

			// A tap on a trophy opens its detail page: title, points, progress.
			groups[0].OnAchievementTapped(1);
			// Tapping trophy 1 swaps the list page for the detail page: Flawless, worth 20, 0%
			// done.
			Run(0.5f);
			Assert.True(IsShown("AchievementDetailPage"));
			Assert.False(IsShown("AchievementsPage"));
			Assert.Equal(new[] { "Flawless", "20", "0%" }, new[] { "m_titleText", "m_pointsText", "m_progressText" }.Select(text => Field<TMPro.TMP_Text>(Find<AchievementDetailPageView>(), text).text));
		}

		[Fact]
		public void ConversionAtARateAboveOneIsNotSnappedAndAMissingRateLeavesThePageReadyWithoutThePanel()
		{
			Boot();
			Service<BankService>().Deposit("AP", 7);
			OverlayLocalDirector.ShowOverlay(PageType.Achievements);
			RunUntil(() => ActiveScene == "FrameworkOverlay");
			Run(2f);
			var panel = Find<CurrencyConversionPanel>();
			// Writes new title data, marks the title cache dirty so the panel reads it again, and
			// lets the refresh finish.
			void RateIs(string rate)
			{
				PlayFabStandIn.SetTitleData("Conversion", rate);
				Service<ServerDataService>().SetTitleCacheDirty();
				panel.RefreshRate(success => { });
				Run(0.5f);
			}

			// 7 points at 3 make 21 credits, with no snapping; the amount is clamped to the balance and rounded.
			RateIs("{\"AP\": 3}");
			// 50 is clamped to the 7 AP held, which gives 21 credits at 3; 0.4 rounds to 0.
			panel.OnSliderValueChanged(50f);
			Assert.Contains("Convert 7 points into 21 credits (you have 200 credits)", Texts());
			panel.OnSliderValueChanged(0.4f);
			Assert.Contains("Convert 0 points into 0 credits (you have 200 credits)", Texts());

			// Without a rate for the points the page still gets ready, with the panel hidden.
			RateIs("{\"Gems\": 2}");
			// Leaving and reopening the achievements page makes it load again under a rate that
			// has no AP entry.
			Press("NavigationBar.OnPageTapped", "Games");
			Press("NavigationBar.OnPageTapped", "Achievements");
			Run(2f);
			Assert.False(IsShown("loadingObject"));
			Assert.False(IsShown("conversionPanel"));
		}

		[Fact]
		public void NewerTermsAreShownAgainWithTheUpdatedWordingAndTheAdAnswerIsKept()
		{
			Start();
			// The first start shows the terms popup, and declining the next question turns
			// personalised ads off.
			Assert.Contains("Terms of service", Texts());
			Press("PopupPrivacyNoticeView.OnConfirmPressed");
			Press("PopupYesNoView.OnCancelPressed");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
			Assert.False(Service<LegalService>().PersonalisedAdsEnabled);
			// Analytics get an empty custom ID, and the ad request built for the interstitial
			// carries npa 1.
			Assert.Contains("GA SetCustomId: ", GameAnalytics.StandInEvents);
			Service<AdService>().ShowInterstitial(null);
			Assert.Equal("1", AdRequest.LastBuilt.Extras["npa"]);

			// Version 2 is newer than the terms agreed so far, so the popup shows the updated
			// wording; no ad question follows, and the stored answer still builds requests with
			// npa 1.
			RestartWith(false, ("Legal", "{\"TermsVersion\": 2}"));
			Assert.Contains("Terms updated", Texts());
			Assert.Contains("Our terms of service have changed. Please read and accept them.", Texts());
			Press("PopupPrivacyNoticeView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.Null(Find<PopupYesNoView>());
			Assert.Equal(2, PlayerPrefs.GetInt("CurrentTermsAgreed"));
			Assert.Equal("1", AdRequest.LastBuilt.Extras["npa"]);

			// An older version on the server asks nothing.
			RestartWith(false, ("Legal", "{\"TermsVersion\": 1}"));
			// Version 1 is not newer than the agreed 2, so nothing is asked.
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.Null(Find<PopupPrivacyNoticeView>());

			// A restart in play passes the legal step once and connects once.
			int established = 0;
			// A posted restart goes back through Startup to MainMenu, and the counter shows the
			// connection is established once.
			Service<ConnectionService>().OnConnectionEstablished += () => established++;
			Service<MessageService>().PostMessage(Messages.GAME_RESTART);
			RunUntil(() => ActiveScene == "Startup");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
			Assert.Equal(1, established);
		}

		[Fact]
		public void BannerShowsUntilAPurchaseTurnsAdsOffAndInterstitialsKeepTheirSpacing()
		{
			Boot();
			Assert.Contains("AdMob banner war-banner shown", m_log);
			AdService ads = Service<AdService>();
			// The interstitial is marked as loaded, so the fourth ask can show it.
			InterstitialAd.StandInLoaded = true;

			// With a spacing of 3, three asks are counted and the fourth shows the ad.
			int closed = 0;
			// Asks one to three only move m_currentAttempt to 1, 2 and 3 and call back at once;
			// the fourth resets it to 0 and shows the ad, which calls back after the run.
			for (int i = 0; i < 4; i++)
			{
				ads.ShowInterstitial(() => closed++);
				Assert.Equal(i < 3 ? i + 1 : 0, Field<int>(ads, "m_currentAttempt"));
			}
			Assert.Equal(3, closed);
			Assert.Contains("AdMob interstitial shown", m_log);
			Run(0.1f);
			Assert.Equal(4, closed);
			// The fifth ask is counted again and calls back at once, making closed 5 and the
			// counter 1.
			ads.ShowInterstitial(() => closed++);

			// The paid no_ads purchase hides the banner and saves PurchaseMade in the progression.
			UnityPurchasing.PayNextPurchase();
			Service<IAPService>().BuyProductID("no_ads", status => { });
			Run(1f);
			// Only log lines from the shown line onwards are searched, so the hidden line must
			// come after it.
			Assert.Contains("AdMob banner war-banner hidden", m_log.SkipWhile(line => line != "AdMob banner war-banner shown"));
			Assert.False(ads.AreAdsReady());
			// With ads off, an ask calls back at once without moving the counter.
			ads.ShowInterstitial(() => closed++);
			Assert.Equal(6, closed);
			Assert.Equal(1, Field<int>(ads, "m_currentAttempt"));
			Assert.Contains("\"PurchaseMade\":true", PlayFabStandIn.GetUserData(Service<LoginService>().m_playFabID, "Progression"));

			// The next start (offline, from the saves) turns ads off once the progression is read.
			m_log.Clear();
			RestartWith(true);
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
			Assert.Equal(1, Field<int>(Service<AdService>(), "m_currentAttempt"));
			Assert.False(Service<AdService>().AreAdsReady());
			// After the first banner line, the restart shows the banner and then hides it.
			Assert.Equal(new[] { "AdMob banner war-banner shown", "AdMob banner war-banner hidden" }, m_log.Where(line => line.StartsWith("AdMob banner")).Skip(1));
		}

		[Fact]
		public void DeepLinkIsStoredAndItsRewardGrantedOnceAndGameEventsReachBranch()
		{
			// The link is opened before Boot, so the start finds it waiting.
			var link = new BranchUniversalObject();
			link.metadata.AddCustomMetadata("Reward", "{\"From\": \"Ana\", \"CurrencyID\": \"credits\", \"Value\": 50}");
			Branch.StandInOpenLink(link, new BranchLinkProperties { channel = "Facebook" });
			Boot();
			AttributionService attribution = Service<AttributionService>();
			Assert.True(attribution.DeepLinkReceived());
			// The link's channel becomes the first custom analytics dimension.
			Assert.Contains("GA SetCustomDimension01: Facebook", GameAnalytics.StandInEvents);
			Assert.Contains("Ana sent you a reward of 50!", Texts());
			Press("PopupView.OnConfirmPressed");
			// Confirming grants 50 credits on 200 and records the sender as claimed.
			Assert.Equal(250, Service<BankService>().GetBalance("credits"));
			Assert.Equal(new[] { "Ana" }, Service<PlayerProgressionService>().ClaimedRewards);

			// The same link again grants nothing; a game's listener takes a new one instead of the popup.
			Branch.StandInOpenLink(link, null);
			Run(0.5f);
			// The sender is already claimed, so the same link brings no popup.
			Assert.Null(Find<PopupView>());
			var heard = new List<string>();
			attribution.ListenForRewards(reward => heard.Add(JsonWrapper.Serialize(reward)));
			var other = new BranchUniversalObject();
			other.metadata.AddCustomMetadata("Reward", "{\"From\": \"Ben\", \"CurrencyID\": \"credits\", \"Value\": 5}");
			Branch.StandInOpenLink(other, null);
			Run(0.5f);
			Branch.StandInOpenLink(other, null);
			Run(0.5f);
			// With a listener set, a new reward goes to it instead of the popup and is not
			// deposited; the second opening of the same link reaches it only once, and credits
			// stay at 250.
			Assert.Equal(new[] { "{\"CurrencyID\":\"credits\",\"From\":\"Ben\",\"Value\":5}" }, heard);
			Assert.Null(Find<PopupView>());
			Assert.Equal(250, Service<BankService>().GetBalance("credits"));
			Run(1f);
			// After a run, the progression on the server lists both senders.
			Assert.Contains("\"LinkRewards\":[\"Ana\",\"Ben\"]", PlayFabStandIn.GetUserData(Service<LoginService>().m_playFabID, "Progression"));

			Service<GameProgressService>().SetTutorialCompleted();
			Service<GameProgressService>().SetTutorialCompleted();
			attribution.LogCustomEvent("PlayedMP");
			// Completing the tutorial twice sends a single COMPLETE_TUTORIAL event.
			Assert.Equal(new[] { "Branch sendEvent: COMPLETE_TUTORIAL", "Branch userCompletedAction: PlayedMP" }, Branch.StandInEvents);
		}

		[Fact]
		public void MetricsStartWithTheConsentedIDAndShapeDesignResourceAndProgressionEvents()
		{
			Boot();
			string playFabID = Service<LoginService>().m_playFabID;
			Service<CardInventoryService>().SetCardUnlocked("Boston");
			Service<AchievementService>().LogEvent("PerfectGame");
			Service<GameProgressService>().SetTutorialCompleted();
			// The analytics start sequence comes first with the player's ID; the card unlock logs
			// nothing, and the perfect-game achievement logs its 20 AP as a resource source.
			Assert.Equal(new[] { "GA RefreshCustomData", "GA SetCustomId: " + playFabID, "GA Initialize", "GA Resource: Source:AP:Achievement:War_PerfectGame (amount 20)", "GA Design: TutorialDone" }, GameAnalytics.StandInEvents);

			MetricsService metrics = Service<MetricsService>();
			metrics.LogEvent("Multiplayer", "End", "Win");
			metrics.LogSinkCreditsEvent(30, "Purchase", "Cover");
			metrics.LogProgressCompleteEvent("Level", "Level_1");
			metrics.LogProgressFailEvent("w1", "lvl2", "150");
			metrics.LogProgressStartEvent("Level");
			// Skip(5) drops the start events; the progress start event adds nothing, and the fail
			// event carries its score.
			Assert.Equal(new[] { "GA Design: Multiplayer:End:Win", "GA Resource: Sink:credits:Purchase:Cover (amount 30)", "GA Progression: Complete:Level:Level_1", "GA Progression: Fail:w1:lvl2 (score 150)" }, GameAnalytics.StandInEvents.Skip(5));
			Assert.Contains("credits", GameAnalytics.SettingsGA.ResourceCurrencies);
			Assert.Contains("Undo", GameAnalytics.SettingsGA.ResourceCurrencies);
		}

		[Fact]
		public void FirstEncounterTipsShowOnceAClearIsSavedAndNotificationsAreRescheduledAtEachStart()
		{
			Boot();
			// Each start cancels notifications and schedules the retention one 3 days ahead.
			Assert.Equal(new[] { "Notifications cancelled", "Notification scheduled: AppRetention in 3 days" }, m_log.Where(line => line.StartsWith("Notification")));
			int calls = 0;
			// The first call shows the tip and holds its callback until the popup is confirmed;
			// the second skips the tip and calls back at once, which makes 2.
			Service<TutorialService>().ShowShopOpened(() => calls++);
			Assert.Equal(0, calls);
			Press("PopupView.OnConfirmPressed");
			Service<TutorialService>().ShowShopOpened(() => calls++);
			Assert.Equal(2, calls);
			Assert.Null(Find<PopupView>());
			Assert.Equal(1, Service<FirstEncounterService>().GetNumberOfTimesEncountered("Tutorial_ShopOpened"));

			// The clear is saved, so after a restart the tip is unseen again.
			Service<FirstEncounterService>().ClearEncounters();
			m_log.Clear();
			Restart();
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.False(Service<FirstEncounterService>().IsEncountered("Tutorial_ShopOpened"));
			Assert.Equal(new[] { "Notifications cancelled", "Notification scheduled: AppRetention in 3 days" }, m_log.Where(line => line.StartsWith("Notification")));
		}

		[Fact]
		public void FileDownloaderReadsAnEntitysFirstFileAndAnEmptyEntityAsEmpty()
		{
			Boot();
			PlayFabStandIn.SetEntityFile("entity-1", "Profile.json", "{\"Name\": \"Ana\", \"Level\": 3}");
			var results = new List<string>();
			int errors = 0;
			new PlayfabFileDownloader("entity-1", EntityTypes.title_player_account, "Profile.json").DownloadData(data => results.Add(JsonWrapper.Serialize(data)), () => errors++);
			new PlayfabFileDownloader("entity-2", EntityTypes.title_player_account).DownloadData(data => results.Add(JsonWrapper.Serialize(data)), () => errors++);
			Run(0.5f);
			// The entity with no files yields an empty object; results are sorted by length so the
			// check does not depend on completion order.
			Assert.Equal(new[] { "{}", "{\"Level\":3,\"Name\":\"Ana\"}" }, results.OrderBy(result => result.Length));

			PlayFabStandIn.SetEntityFile("entity-3", "Broken.json", "{\"Name\": ");
			// Broken JSON and a null entity ID each call the error callback and add no result, so
			// the count stays at 2.
			new PlayfabFileDownloader("entity-3", EntityTypes.title_player_account).DownloadData(data => results.Add("broken"), () => errors++);
			new PlayfabFileDownloader(null, EntityTypes.title_player_account).DownloadData(data => results.Add("no id"), () => errors++);
			Run(0.5f);
			Assert.Equal(2, errors);
			Assert.Equal(2, results.Count);
		}
	}
}
