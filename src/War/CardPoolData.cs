/*
 * Holds a card pool as a count plus a list of card identifiers, built from card data, from an
 * identifier list, or read back from dictionary data.
 */
using System.Collections.Generic;

using CoreFramework.Json;

namespace War
{
	/// <summary>
	/// Data for a single card pool: its amount and the identifiers of its cards.
	/// </summary>
	public sealed class CardPoolData : ISerializable
	{
		private const string k_keyAmount = "Amount";
		private const string k_keyIDs = "IDs";

		public int m_amount = 0;
		public List<string> m_cardIDS = new List<string>();

		public CardPoolData() { }

		public CardPoolData(List<CardData> pool)
		{
			m_amount = pool.Count;
			foreach (CardData item in pool)
			{
				m_cardIDS.Add(item.m_id);
			}
		}

		public CardPoolData(List<string> pool)
		{
			m_amount = pool.Count;
			// The list reference is stored without copying, so later changes to the caller's list
			// show here.
			m_cardIDS = pool;
		}
		
		public CardPoolData(List<string> pool, int amount)
		{
			m_amount = amount;
			m_cardIDS = pool;
		}
		
		public object Serialize()
		{
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = data.AsDictionary(true);

			// A missing key keeps the current value, so absent fields stay unchanged.
			m_amount = dictionary.GetValueOrDefault(k_keyAmount, m_amount).AsInt();
			m_cardIDS = dictionary.GetValueOrDefault(k_keyIDs, m_cardIDS).AsList<string>();
		}
	}
}
