/*
 * Holds an amount and a list of card identifiers that outside code can read but only the
 * constructors and Deserialize can set.
 */
using System.Collections.Generic;

using CoreFramework.Json;

namespace War
{
	/// <summary>
	/// Data for the pool of cards remaining to the player when the game is started.
	/// </summary>
	public sealed class CardPoolModel : ISerializable
	{
		private const string k_keyAmount = "Amount";
		private const string k_keyIDs = "IDs";

		public CardPoolModel()
		{
			m_amount = 0;
			m_cardIDS = new List<string>();
		}

		/// <summary>
		/// Chaining to the parameterless constructor first means the ID list is never null here.
		/// </summary>
		public CardPoolModel(int cardAmount) : this()
		{
			m_amount = cardAmount;
		}

		public int m_amount
		{
			get;
			private set;
		}

		public List<string> m_cardIDS
		{
			get;
			private set;
		}

		public object Serialize()
		{
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = data.AsDictionary(true);

			m_amount = dictionary.GetValueOrDefault(k_keyAmount, m_amount).AsInt();
			m_cardIDS = dictionary.GetValueOrDefault(k_keyIDs, m_cardIDS).AsList<string>();

			// The amount is raised to at least the ID count; Amount 2 with four IDs gives 4, while
			// Amount 6 stays 6.
			if (m_cardIDS.Count > m_amount)
			{
				m_amount = m_cardIDS.Count;
			}
		}
	}
}
