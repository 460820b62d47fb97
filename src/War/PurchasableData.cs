/*
 * Holds one purchasable entry read from metadata: a grouping type, a prefab path, and cost and
 * reward containers. Deserialize fills it from a dictionary-like object and defaults missing text
 * fields to empty strings. The id is a settable property that Deserialize leaves untouched.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;

namespace War
{
    public sealed class PurchasableData : IMetaDataSerializable
    {
        private const string k_keyType = "Type";
        private const string k_keyPrefab = "Prefab";
        private const string k_keyCosts = "Costs";
        private const string k_keyRewards = "Rewards";

        public string m_id
        {
            get;
            set;
        }

        public string m_type
        {
            get;
            set;
        }

        public string m_prefab
        {
            get;
            set;
        }

        public CostsContainer m_costs
        {
            get;
            private set;
        }
        
        public RewardsContainer m_rewards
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
            var dictionary = data.AsDictionary();
            m_type = dictionary.GetValueOrDefault(k_keyType, string.Empty).AsString();
            m_prefab = dictionary.GetValueOrDefault(k_keyPrefab, string.Empty).AsString();
            // A fresh container is created before the key check, so m_costs is non-null after any
            // Deserialize, even without a Costs entry; rewards follow the same rule.
            m_costs = new CostsContainer();
            if (dictionary.ContainsKey(k_keyCosts))
            {
                m_costs.Deserialize(dictionary.GetValue(k_keyCosts));
            }

            m_rewards = new RewardsContainer();
            if (dictionary.ContainsKey(k_keyRewards))
            {
                m_rewards.Deserialize(dictionary.GetValue(k_keyRewards));
            }
        }
    }
}
