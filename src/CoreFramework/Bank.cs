using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;
using FrameworkOverlay;

namespace CoreFramework
{
	/// <summary>
	/// The player's balances by currency ID (an unknown one is 0). Listeners of a currency are told
	/// at once, inside the call that changed it.
	/// </summary>
	public class BankService : Service
	{
		public sealed class Balance
		{
			public int m_previous;
			public int m_current;
		}

		readonly Dictionary<string, int> m_balances = new Dictionary<string, int>();
		readonly Dictionary<string, Action<string, Balance>> m_listeners = new Dictionary<string, Action<string, Balance>>();

		public int GetBalance(string currencyID)
		{
			m_balances.TryGetValue(currencyID, out int balance);
			return balance;
		}

		public bool CanAfford(string currencyID, int amount)
		{
			return GetBalance(currencyID) >= amount;
		}

		public void Deposit(string currencyID, int amount)
		{
			SetBalance(currencyID, GetBalance(currencyID) + amount);
		}

		public void Deposit(CurrencyItem item)
		{
			Deposit(item.m_currencyID, item.m_value);
		}

		public void Withdraw(string currencyID, int amount)
		{
			SetBalance(currencyID, GetBalance(currencyID) - amount);
		}

		public void SetBalance(string currencyID, int amount)
		{
			var balance = new Balance { m_previous = GetBalance(currencyID), m_current = amount };
			m_balances[currencyID] = amount;
			if (m_listeners.TryGetValue(currencyID, out Action<string, Balance> listeners))
			{
				listeners.SafeInvoke(currencyID, balance);
			}
		}

		public void AddCurrencyListener(string currencyID, Action<string, Balance> listener)
		{
			m_listeners.TryGetValue(currencyID, out Action<string, Balance> listeners);
			m_listeners[currencyID] = listeners + listener;
		}

		public void RemoveCurrencyListener(string currencyID, Action<string, Balance> listener)
		{
			if (m_listeners.TryGetValue(currencyID, out Action<string, Balance> listeners))
			{
				m_listeners[currencyID] = listeners - listener;
			}
		}
	}

	/// <summary>A currency and an amount, as a reward's data gives them.</summary>
	public sealed class CurrencyItem
	{
		const string k_keyCurrencyID = "CurrencyID";
		const string k_keyValue = "Value";

		public string m_currencyID;
		public int m_value;

		public void Deserialize(Dictionary<string, object> data)
		{
			m_currencyID = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(data, k_keyCurrencyID, string.Empty));
			m_value = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(data, k_keyValue, 0));
		}
	}

	/// <summary>An item a player can own, with tags that say which handler takes it.</summary>
	[Serializable]
	public class InventoryItem
	{
		public string m_id = string.Empty;
		public int m_amount = 1;
		public List<string> m_tags = new List<string>();

		public InventoryItem()
		{
		}

		public InventoryItem(string id, int amount)
		{
			m_id = id;
			m_amount = amount;
		}

		public bool HasTag(string tag)
		{
			return m_tags.Contains(tag);
		}

		public void AddTag(string tag)
		{
			m_tags.AddUnique(tag);
		}
	}

	public interface IRewardHandler
	{
		void Reward(InventoryItem newItem);
	}

	/// <summary>
	/// Items by group (e.g. "Card") and currencies by ID. JSON:
	/// {"Items": {"Card": ["Austin"]}, "Currencies": {"credits": 50}}.
	/// </summary>
	public class RewardsContainer : ISerializable
	{
		const string k_keyItems = "Items";
		const string k_keyCurrencies = "Currencies";

		public Dictionary<string, List<InventoryItem>> m_items = new Dictionary<string, List<InventoryItem>>();
		public Dictionary<string, int> m_currencies = new Dictionary<string, int>();

		public object Serialize()
		{
			var items = new JsonDictionary();
			foreach (KeyValuePair<string, List<InventoryItem>> group in m_items)
			{
				items[group.Key] = group.Value.Select(item => (object)item.m_id).ToList();
			}
			return new JsonDictionary { { k_keyItems, items }, { k_keyCurrencies, new Dictionary<string, int>(m_currencies) } };
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data, true);
			m_items = new Dictionary<string, List<InventoryItem>>();
			foreach (KeyValuePair<string, object> group in JsonWrapper.AsDictionary(JsonWrapper.GetValue(dictionary, k_keyItems), true))
			{
				m_items[group.Key] = JsonWrapper.AsList<string>(group.Value).Select(id => new InventoryItem(id, 1)).ToList();
			}
			m_currencies = JsonWrapper.AsDictionary<string, int>(JsonWrapper.GetValue(dictionary, k_keyCurrencies));
		}

		public int GetCurrencyAmount(string currencyID)
		{
			m_currencies.TryGetValue(currencyID, out int amount);
			return amount;
		}

		public int GetFirstCurrencyAmount()
		{
			return m_currencies.Count == 0 ? 0 : m_currencies.First().Value;
		}

		public List<string> GetItemIDs(string type)
		{
			return m_items.TryGetValue(type, out List<InventoryItem> items) ? items.Select(item => item.m_id).ToList() : new List<string>();
		}

		public bool HasReward(string type, string id)
		{
			return GetItemIDs(type).Contains(id);
		}
	}

	/// <summary>Amounts by currency ID. JSON: {"credits": 100}.</summary>
	public class CostsContainer : ISerializable
	{
		internal Dictionary<string, int> m_costs = new Dictionary<string, int>();

		public CostsContainer()
		{
		}

		public CostsContainer(Dictionary<string, object> data, string key)
		{
			Deserialize(JsonWrapper.GetValue(data, key));
		}

		public object Serialize()
		{
			return new Dictionary<string, int>(m_costs);
		}

		public void Deserialize(object data)
		{
			m_costs = JsonWrapper.AsDictionary<string, int>(data);
		}

		public int GetCostAmount(string currencyID)
		{
			m_costs.TryGetValue(currencyID, out int amount);
			return amount;
		}
	}

	/// <summary>Costs come out of the bank; rewards go to the bank (currencies) and the inventory (items).</summary>
	public class TransactionService : Service
	{
		BankService m_bankService;
		InventoryService m_inventoryService;

		public override void OnCompleteInitialisation()
		{
			m_bankService = GlobalDirector.Service<BankService>();
			m_inventoryService = GlobalDirector.Service<InventoryService>();
		}

		public bool CanAfford(CostsContainer costs)
		{
			return costs.m_costs.All(cost => m_bankService.CanAfford(cost.Key, cost.Value));
		}

		public void Spend(CostsContainer costs)
		{
			foreach (KeyValuePair<string, int> cost in costs.m_costs)
			{
				m_bankService.Withdraw(cost.Key, cost.Value);
			}
		}

		/// <summary>Each item is tagged with its group before it is handed on.</summary>
		public void Reward(RewardsContainer rewards)
		{
			foreach (KeyValuePair<string, int> currency in rewards.m_currencies)
			{
				m_bankService.Deposit(currency.Key, currency.Value);
			}
			foreach (KeyValuePair<string, List<InventoryItem>> group in rewards.m_items)
			{
				foreach (InventoryItem item in group.Value)
				{
					item.AddTag(group.Key);
					m_inventoryService.Reward(item);
				}
			}
		}
	}
}
