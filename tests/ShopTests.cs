using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using War;
using Xunit;

namespace Tests
{
	/// <summary>The shop and the economy: boosters, power-ups, covers, store products, ads for rewards and the banks on the server.</summary>
	public sealed class ShopTests : GameTest
	{
		/// <summary>Boots to the menu, opens the shop and closes its first-visit tip.</summary>
		void OpenShop()
		{
			Boot();
			Press("MainMenuView.OnShopPressed");
			RunUntil(() => ActiveScene == "Shop");
			// The one-second wait lets the shop's first-visit tip come up before it is confirmed.
			Run(1f);
			Press("PopupView.OnConfirmPressed");
		}

		/// <summary>The views in one of the shop's sections, in the order it shows them.</summary>
		static List<T> Section<T>(string holder) where T : Component
		{
			// The holder is read by its private field name. Its children are enumerated in sibling
			// order, which is the order shown on screen. A child that lacks a T gives a null entry
			// rather than being skipped.
			return Field<RectTransform>(Find<ShopView>(), holder).Cast<Transform>().Select(t => t.GetComponent<T>()).ToList();
		}

		static int Balance(string currencyID)
		{
			// This reads the live BankService, so the value reflects any SetBalance a test made
			// earlier.
			return Service<BankService>().GetBalance(currencyID);
		}

		[Fact]
		public void ShopListsItsItemsInOrderAndSnapsToTheCreditsAndPowerupSections()
		{
			OpenShop();
			Assert.Equal(new[] { "BoosterTier1", "BoosterTier2" }, Section<BoosterView>("m_boostersHolder").Select(v => v.name));
			Assert.Equal(new[] { "Undo" }, Section<PurchasableView>("m_powerupsHolder").Select(v => v.name));
			Assert.Equal(new[] { "Default", "Camo", "Gold", "Navy" }, Section<CoverView>("m_coversHolder").Select(v => v.name));
			Assert.Equal(new[] { "no_ads" }, Section<IAPView>("m_iapHolder").Select(v => v.name));
			Assert.Contains("Recruit Pack", Texts());
			Assert.Contains("$2.99", Texts());

			// Each time ScrollSnap settles, the name of its section is recorded. The Credits tab
			// therefore shows up here as the section named "IAP".
			var snapped = new List<string>();
			Find<ScrollSnap>().OnSnapped += section => snapped.Add(section.name);
			Press("ShopView.OnPowerupsTapped");
			Press("ShopView.OnCreditsTapped");
			Assert.Equal(new[] { "Powerups", "IAP" }, snapped);
		}

		/// <summary>Confirms the purchase the last tap asked about and collects its rewards: the names of the rewards shown.</summary>
		List<string> ConfirmAndCollect()
		{
			// The caller must already have opened a yes/no purchase question; this press accepts
			// it.
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "Rewards");
			// The wait gives the reward views time to appear before FindObjectsOfType collects
			// them.
			Run(2f);
			List<RewardItemView> rewards = Object.FindObjectsOfType<RewardItemView>().ToList();
			// Each reward is revealed by tapping its cover. The rewards screen is only confirmed
			// after every reward has been flipped.
			rewards.ForEach(reward => reward.OnCoverTapped());
			Run(1f);
			Press("RewardsView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "Shop");
			return rewards.Select(reward => reward.name).ToList();
		}

		static void Unlock(params string[] cards)
		{
			foreach (string card in cards)
			{
				// Cards are marked unlocked directly in the inventory, so a booster can later roll
				// only the cards that are still locked.
				Service<CardInventoryService>().SetCardUnlocked(card);
			}
		}

		[Fact]
		public void BoosterShowsItsInfoAndBuyingOneUnlocksItsLockedCardAsNew()
		{
			OpenShop();
			List<BoosterView> boosters = Section<BoosterView>("m_boostersHolder");
			boosters[0].OnInfoTapped();
			Assert.Contains("Pack contents", Texts());
			Assert.Contains("One card from the starter set.", Texts());
			Press("PopupView.OnConfirmPressed");

			// With these five starter cards unlocked, Dublin is the card the tier-1 roll is
			// expected to give.
			Unlock("Atlanta", "Austin", "Auckland", "Boston", "Cairo");
			boosters[0].OnTapped();
			Assert.Contains("Buy Booster for 100 credits?", Texts());
			Assert.Equal(new[] { "Dublin" }, ConfirmAndCollect());
			// 200 starting credits minus the 100 the booster costs leaves 100.
			Assert.Equal(100, Balance("credits"));
			Assert.True(Service<CardInventoryService>().IsCardUnlocked("Dublin"));
			Assert.True(Service<GameProgressService>().IsCardNew(5)); // Dublin's index
			// Once every card in its pack is owned, the booster's state component reports
			// "completed".
			Assert.Equal("completed", Field<StateComponent>(boosters[0], "m_stateComponent").GetCurrentState());

			// The pack with no locked card left, then one the player cannot afford: neither charges.
			boosters[0].OnTapped();
			Assert.Contains("You already own every card in this pack.", Texts());
			Press("PopupView.OnConfirmPressed");
			boosters[1].OnTapped();
			Assert.Contains("You need 250 credits for this.", Texts());
			// An unaffordable item opens only an information popup and no yes/no question, so
			// nothing can be charged.
			Assert.Null(Find<PopupYesNoView>());
			Assert.Equal(100, Balance("credits"));
		}

		[Fact]
		public void BoosterRollsUpToItsAmountOfDistinctLockedCardsAndTheExactPriceIsAffordable()
		{
			OpenShop();
			BoosterView veteran = Section<BoosterView>("m_boostersHolder")[1];
			// The tier-2 booster costs 250, so 500 credits pay for exactly two purchases: 500 -
			// 250 - 250 = 0.
			Service<BankService>().SetBalance("credits", 500);
			// Lisbon is unlocked beforehand and must never come out of a roll.
			Unlock("Lisbon");
			veteran.OnTapped();
			List<string> first = ConfirmAndCollect();
			Assert.Equal(2, first.Distinct().Count());
			Assert.DoesNotContain("Lisbon", first);

			// Of the five candidate names, the ones the first roll gave are removed. All but the
			// first remaining name are then unlocked, so exactly one card stays locked and the
			// second roll can yield only that card.
			Unlock(new[] { "Oslo", "Sydney", "Iceland", "Chile", "Yukon" }.Except(first).Skip(1).ToArray());
			veteran.OnTapped();
			List<string> last = ConfirmAndCollect();
			Assert.Single(last);
			Assert.Equal(0, Balance("credits"));
			// Six cards in all: Lisbon, two from the first roll, two unlocked by hand and one from
			// the last roll.
			Assert.Equal(6, Service<CardInventoryService>().GetUnlockedCardIDs().Count);
		}

		/// <summary>Plays the default level until its first card is placed wrongly and the Undo power-up is offered.</summary>
		void MisplaceACardInALevel()
		{
			// The level scene is loaded directly, without going through level selection. The popup
			// waited for below is that level's opening tip.
			Service<SceneService>().SwitchToScene("Level_SP");
			RunUntil(() => Find<PopupView>() != null);
			Press("PopupView.OnConfirmPressed");
			// A drag at x = 0 drops the top card in front of the first placed card, and this
			// placement is the one the level treats as wrong.
			Host.Program.Drag(new Vector2(0f, 0f));
			RunUntil(() => Find<PopupView>() != null);
			Press("PopupView.OnConfirmPressed");
			// The wait leaves time for the Undo power-up to be offered after the mistake.
			Run(2f);
		}

		[Fact]
		public void PowerupIsBoughtThroughRewardsAndRunningOutInALevelOffersAnAd()
		{
			OpenShop();
			Section<PurchasableView>("m_powerupsHolder")[0].OnTapped();
			Assert.Contains("Buy Power-up for 50 credits?", Texts());
			ConfirmAndCollect();
			// 10 starting Undo plus the 3 granted by the pack gives 13.
			Assert.Equal(13, Balance("Undo"));
			// 200 - 50 = 150.
			Assert.Equal(150, Balance("credits"));

			// With no Undo left, tapping the power-up in the level takes the out-of-undos path.
			Service<BankService>().SetBalance("Undo", 0);
			MisplaceACardInALevel();
			Press("PowerupView.OnTapped");
			Assert.Contains("Out of undos", Texts());
			Assert.Contains("Watch a video to get more undos?", Texts());
			Press("PopupYesNoView.OnConfirmPressed");
			Run(1f);
			// The finished ad grants 3 Undo, added to the 0 set above.
			Assert.Equal(3, Balance("Undo"));
			// Besides the bank balance, the power-up's on-screen counter is checked to show the
			// new amount.
			Assert.Equal("3", Field<TMPro.TextMeshProUGUI>(Find<PowerupView>(), "m_amountText").text);
		}

		[Fact]
		public void WithAdsOffRunningOutOfUndoOpensTheShopOnPowerups()
		{
			// The private m_adsEnabled field on the GameSettings instance is switched off by
			// reflection. The finally block switches it back so that later tests see ads enabled
			// again.
			var adsEnabled = typeof(GameSettings).GetField("m_adsEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			adsEnabled.SetValue(GameSettings.Instance(), false);
			try
			{
				// No ad question without ads.
				Start();
				Press("PopupPrivacyNoticeView.OnConfirmPressed");
				RunUntil(() => ActiveScene == "MainMenu");
				Run(1f);
				Service<BankService>().SetBalance("Undo", 0);
				MisplaceACardInALevel();
				Press("PowerupView.OnTapped");
				Assert.Contains("Buy more undos in the shop?", Texts());
				Press("PopupYesNoView.OnConfirmPressed");
				RunUntil(() => ActiveScene == "Shop");
				// The listener is attached before the run below, because the shop snaps to the
				// Powerups section while opening.
				var snapped = new List<string>();
				Find<ScrollSnap>().OnSnapped += section => snapped.Add(section.name);
				Run(1f);
				Press("PopupView.OnConfirmPressed");
				Assert.Equal(new[] { "Powerups" }, snapped);

				// A payer's purchase goes through with no ads to turn off.
				UnityPurchasing.PayNextPurchase();
				Section<IAPView>("m_iapHolder")[0].OnTapped();
				Run(1f);
				Assert.Contains("Thank you for your purchase!", Texts());
			}
			finally
			{
				adsEnabled.SetValue(GameSettings.Instance(), true);
			}
		}

		[Fact]
		public void CoverIsBoughtThenEquippedOnlyWhenThePlayerSaysSo()
		{
			OpenShop();
			List<CoverView> covers = Section<CoverView>("m_coversHolder");
			CoverView camo = covers[1];
			// The Default cover is owned from the start, while Camo has to be bought.
			Assert.True(covers[0].IsUnlocked());
			Assert.False(camo.IsUnlocked());

			camo.OnTapped();
			Assert.Contains("Buy Cover for 150 credits?", Texts());
			Press("PopupYesNoView.OnConfirmPressed");
			Assert.Contains("Purchase complete", Texts());
			// 200 - 150 = 50. The purchase unlocks the cover but does not equip it.
			Assert.Equal(50, Balance("credits"));
			Assert.True(Service<CardInventoryService>().IsCoverUnlocked("Camo"));
			Press("PopupView.OnConfirmPressed");
			Assert.True(camo.IsUnlocked());
			Assert.Equal("Default", Service<GameProgressService>().CardCover);

			camo.OnTapped();
			Assert.Contains("Use this cover on your cards?", Texts());
			Press("PopupYesNoView.OnCancelPressed");
			Assert.Equal("Default", Service<GameProgressService>().CardCover);
			camo.OnTapped();
			Press("PopupYesNoView.OnConfirmPressed");
			Assert.Equal("Camo", Service<GameProgressService>().CardCover);

			// The Gold cover costs 600 and 50 credits cannot pay for it, so the balance stays at
			// 50.
			covers[2].OnTapped();
			Assert.Contains("You need 600 credits for this.", Texts());
			Assert.Equal(50, Balance("credits"));
		}

		[Fact]
		public void StoreProductUnpaidGrantsNothingAndAPaidOneIsSavedAndTurnsAdsOff()
		{
			OpenShop();
			IAPView noAds = Section<IAPView>("m_iapHolder")[0];
			// Because PayNextPurchase was not called, this purchase fails: credits, PurchaseMade
			// and the ads are all left as they were.
			noAds.OnTapped();
			Run(0.5f);
			Assert.Contains("The purchase did not go through. You have not been charged.", Texts());
			Press("PopupView.OnConfirmPressed");
			Assert.Equal(200, Balance("credits"));
			Assert.False(Service<GameProgressService>().PurchaseMade);
			Assert.True(Service<AdService>().AreAdsReady());

			UnityPurchasing.PayNextPurchase();
			noAds.OnTapped();
			Run(1f);
			Assert.Contains("Thank you for your purchase!", Texts());
			Assert.True(Service<GameProgressService>().PurchaseMade);
			// The purchase flag is saved under the player's PlayFab ID in the "Progression" user
			// data, which is what keeps ads off after a restart.
			Assert.Contains("\"PurchaseMade\":true", PlayFabStandIn.GetUserData(Service<LoginService>().m_playFabID, "Progression"));
			Assert.False(Service<AdService>().AreAdsReady());

			// Ads stay off on the player's next start.
			Restart();
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.False(Service<AdService>().AreAdsReady());
		}

		[Fact]
		public void FinishedRewardedAdPaysAndShowsItsRewardWhileASkippedOnePaysNothing()
		{
			OpenShop();
			Assert.Contains("1 credits", Texts());
			Press("WatchForRewardView.OnWatchAd");
			// The ad pays its reward of 1 credit: 200 + 1 = 201.
			Assert.Equal(201, Balance("credits"));
			Assert.Contains("You earned 1 credits!", Texts());
			Press("PopupView.OnConfirmPressed");

			// The ad is made to end as skipped, so it pays nothing and no reward popup appears.
			Advertisement.SetNextResult(ShowResult.Skipped);
			Press("WatchForRewardView.OnWatchAd");
			Assert.Equal(201, Balance("credits"));
			Assert.Null(Find<PopupView>());
		}

		[Fact]
		public void RewardedAdsIgnoreTheAdSpacingAndStopOnceAdsAreOff()
		{
			OpenShop();
			for (int i = 0; i < 4; i++)
			{
				Press("WatchForRewardView.OnWatchAd");
				Press("PopupView.OnConfirmPressed");
			}
			// All four ads in a row pay, even with no time between them: 200 + 4 = 204.
			Assert.Equal(204, Balance("credits"));

			// Once ads are disabled, the watch button pays nothing and opens no popup.
			Service<AdService>().DisableAds();
			Press("WatchForRewardView.OnWatchAd");
			Assert.Equal(204, Balance("credits"));
			Assert.Null(Find<PopupView>());
		}

		[Fact]
		public void StoreTakesOnePurchaseAtATimeAndTheOtherIsNotCharged()
		{
			OpenShop();
			IAPView noAds = Section<IAPView>("m_iapHolder")[0];
			// Only one purchase is set to succeed. The second tap arrives while the first is still
			// pending and is refused at once. The first purchase completes after the wait below.
			UnityPurchasing.PayNextPurchase();
			noAds.OnTapped();
			noAds.OnTapped();
			Assert.Contains("The purchase did not go through. You have not been charged.", Texts());
			Press("PopupView.OnConfirmPressed");
			Run(0.5f);
			Assert.Contains("Thank you for your purchase!", Texts());
			Assert.True(Service<GameProgressService>().PurchaseMade);
		}

		[Fact]
		public void BalancesReachTheServerAndComeBackFromItOnTheNextStart()
		{
			Boot();
			string playFabID = Service<LoginService>().m_playFabID;
			// Each balance changes in a different way: Undo 10 → 9, credits 200 → 180, and AP 0 →
			// 10.
			Service<PowerupService>().SpendPowerup(PowerupType.Undo);
			Service<BankService>().Withdraw("credits", 20);
			Service<BankService>().Deposit("AP", 10);
			// The run gives the bank time to write to the server. Credits and Undo are stored in
			// the user data "LocalBank", while AP goes to the publisher read-only "GlobalBank".
			Run(1f);
			Assert.Contains("\"credits\":180", PlayFabStandIn.GetUserData(playFabID, "LocalBank"));
			Assert.Contains("\"Undo\":9", PlayFabStandIn.GetUserData(playFabID, "LocalBank"));
			Assert.Equal("{\"AP\":10}", PlayFabStandIn.GetPublisherReadOnlyData(playFabID, "GlobalBank"));

			// Another device of the same player changes the balances on the server.
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "LocalBank", "{\"credits\":75,\"Undo\":4}" } } }, r => { }, e => { });
			PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "alterGlobalCurrency", FunctionParameter = new JsonDictionary { { "currencyID", "AP" }, { "amount", 5 } } }, r => { }, e => { });
			Run(0.1f);
			Restart();
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
			// After the restart every balance comes from the server: 75 credits, 4 Undo and 10 + 5
			// = 15 AP.
			Assert.Equal(new[] { 75, 4, 15 }, new[] { Balance("credits"), Balance("Undo"), Balance("AP") });
		}
	}
}
