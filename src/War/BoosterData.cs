/*
 * Holds one booster's metadata read from a JSON dictionary: its index, how many rewards it grants,
 * the pool of card ids it draws from and its costs. Deserialize fills every field except m_id,
 * which is assigned from outside.
 */
using System.Collections.Generic;
using UnityEngine;

using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;

namespace War
{
    public sealed class BoosterData : IMetaDataSerializable, ISerializable
    {

		private const string k_keyIndex = "Index";
		private const string k_keyRewardsAmount = "RewardsAmount";
		private const string k_keyCardPool = "CardPool";
        private const string k_keyCosts = "Costs";

		public BoosterData()
		{
		}
        
        /// <summary>
        /// Not read from the JSON; set externally, and the factory uses it as the prefab name and
        /// the localisation key.
        /// </summary>
        public string m_id { get; set; }
        public int m_index { get; private set; }
        public int m_rewardsAmount { get; private set; }
        public CostsContainer m_costs { get; private set; }
        public List<string> m_cards { get; private set; }

        public object Serialize()
        {
            return null;
        }
        
        public void Deserialize(object data)
        {
            var dictionary = JsonWrapper.AsDictionary(data);

            m_index = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyIndex));
            m_rewardsAmount = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyRewardsAmount));
            // A missing CardPool key falls back to an empty list, whereas a missing Index or
            // RewardsAmount asserts.
            m_cards = JsonWrapper.AsList<string>(JsonWrapper.GetValueOrDefault(dictionary, k_keyCardPool, new List<string>()));

            m_costs = new CostsContainer(dictionary, k_keyCosts);
        }

    }
}
