using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;
using PlayFab;
using War;
using Xunit;

namespace Tests
{
	/// <summary>Sign-in, server data, banks and transactions.</summary>
	public sealed class ServerTests : GameTest
	{
		[Fact]
		public void LoginTellsNewFromExistingAccountsAndReportsNoConnection()
		{
			Boot();
			var results = new List<LoginAccountResult>();
			Service<LoginService>().Login(results.Add);
			Run(0.1f);
			PlayFabStandIn.Offline = true;
			Service<LoginService>().Login(results.Add);
			Run(0.1f);

			Assert.Equal(new[] { LoginAccountResult.ExistingAccount, LoginAccountResult.NoConnection }, results);
			// Boot's login and this test's login share one account, which is why the first result
			// is ExistingAccount.
			Assert.Equal(1, PlayFabStandIn.AccountCount);
		}

		[Fact]
		public void ChangesMadeOfflineReachTheServerWhenTheConnectionReturns()
		{
			Boot();
			string playFabID = Service<LoginService>().m_playFabID;
			PlayFabStandIn.Offline = true;
			// Waits long enough offline for the connection service to mark itself offline.
			Run(31f);
			Assert.False(Service<ConnectionService>().m_isOnline);

			Service<BankService>().Deposit("credits", 25);
			Run(1f);
			// The server still holds the 200 from before the deposit; the 25 stays local while
			// offline.
			Assert.Contains("\"credits\":200", PlayFabStandIn.GetUserData(playFabId: playFabID, key: "LocalBank"));

			PlayFabStandIn.Offline = false;
			Service<ConnectionService>().RequestConnect();
			// Reconnecting waits for the yes/no popup; once it is confirmed, the local 225 (200 +
			// 25) and the progression data are uploaded.
			Press("PopupYesNoView.OnConfirmPressed");
			Run(2f);
			Assert.True(Service<ConnectionService>().m_isOnline);
			Assert.Contains("\"credits\":225", PlayFabStandIn.GetUserData(playFabID, "LocalBank"));
			Assert.Contains("\"Init\":true", PlayFabStandIn.GetUserData(playFabID, "Progression"));
		}

		[Fact]
		public void BankListenersHearEveryChangeAndAffordabilityFollowsTheBalance()
		{
			Boot();
			BankService bank = Service<BankService>();
			var heard = new List<string>();
			bank.AddCurrencyListener("credits", (id, balance) => heard.Add(balance.m_previous + ">" + balance.m_current));
			bank.Withdraw("credits", 30);
			bank.SetBalance("credits", 100);
			// 200 minus 30 gives 200>170, then setting 100 gives 170>100.
			Assert.Equal(new[] { "200>170", "170>100" }, heard);
			Assert.False(bank.CanAfford("credits", 101));
		}

		[Fact]
		public void TransactionsSpendCostsAndRewardCurrenciesAndItemsByGroup()
		{
			Boot();
			TransactionService transactions = Service<TransactionService>();
			var costs = new CostsContainer(new JsonDictionary { { "Costs", new JsonDictionary { { "credits", 150 } } } }, "Costs");
			Assert.True(transactions.CanAfford(costs));
			transactions.Spend(costs);
			// 200 − 150 leaves 50, which no longer covers another 150.
			Assert.False(transactions.CanAfford(costs));

			var rewards = new RewardsContainer();
			rewards.Deserialize(JsonWrapper.Deserialize("{\"Items\": {\"Card\": [\"Boston\"], \"Cover\": [\"Camo\"]}, \"Currencies\": {\"Undo\": 3}}"));
			transactions.Reward(rewards);

			Assert.Equal(50, Service<BankService>().GetBalance("credits"));
			// 13 means 10 held before plus the 3 rewarded.
			Assert.Equal(13, Service<BankService>().GetBalance("Undo"));
			Assert.True(Service<CardInventoryService>().IsCardUnlocked("Boston"));
			Assert.False(Service<CardInventoryService>().IsCardUnlocked("Cairo"));
			Assert.Equal(1, Service<GameProgressService>().NewCardsAmount);
			Assert.True(Service<CardInventoryService>().IsCoverUnlocked("Camo"));
		}
	}
}
