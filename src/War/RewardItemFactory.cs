/*
 * Turns a RewardsContainer into a list of instantiated reward views, with cards first and then
 * currencies. Cards get their name, number and image from card metadata and localisation. A
 * currency uses a prefab named after its ID if one loads, or the generic currency prefab
 * otherwise. OnCompleteInitialisation must run first to resolve the localisation service and the
 * card loader.
 */
using System.Collections.Generic;
using CoreFramework;
using FrameworkOverlay;
using UnityEngine;

namespace War
{
    public sealed class RewardItemFactory : Factory
    {
        private const string k_rewardCardPrefabPath = "Prefabs/Rewards/CardReward";
        private const string k_rewardCurrencyPrefabPath = "Prefabs/Rewards/CurrencyReward";
        private const string k_rewardPrefabPathFormat = "Prefabs/Rewards/{0}Reward";

        private LocalisationService m_localisationService;
        private CardDataLoader m_cardDataLoader;

        protected override void OnCompleteInitialisation()
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_cardDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;
        }

        public List<RewardItemView> CreateRewardItems(RewardsContainer rewards)
        {
            List<RewardItemView> rewardItems = new List<RewardItemView>();

            // Rewards Items.
            foreach (KeyValuePair<string, List<InventoryItem>> kvp in rewards.m_items)
            {
                string type = kvp.Key;
                List<InventoryItem> inventoryItems = kvp.Value;

                foreach (InventoryItem inventoryItem in inventoryItems)
                {
                    // An item becomes a card if it carries the Card tag or sits under the "Card"
                    // key. Any other item produces no view.
                    if (inventoryItem.HasTag(RewardIdentifiers.k_card) || type == RewardIdentifiers.k_card)
                    {
                        rewardItems.Add(CreateRewardCard(inventoryItem));
                    }
                }
            }

            // Rewards Currencies.
            foreach (KeyValuePair<string, int> kvp in rewards.m_currencies)
            {
                // Currencies with zero or negative amounts produce no view.
                if (kvp.Value > 0)
                {
                    rewardItems.Add(CreateRewardCurrency(kvp.Key, kvp.Value));
                }
            }

            return rewardItems;
        }

        private RewardItemView CreateRewardCard(InventoryItem inventoryItem)
        {
            RewardItemView rewardItem = CreateRewardItem(k_rewardCardPrefabPath, inventoryItem.m_id);

            CardData cardData = m_cardDataLoader.GetItem(inventoryItem.m_id);

            // The card name comes from the "Names" localisation table keyed by the card ID.
            string nameText = m_localisationService.GetText("Names", cardData.m_id);
            rewardItem.SetName(nameText);

            rewardItem.SetValue(cardData.m_number);
            rewardItem.SetRewardImage(cardData.m_frontImagePath);

            return rewardItem;
        }

        private RewardItemView CreateRewardCurrency(string currencyID, int currencyAmount)
        {
            // Try and find a specific reward prefab.
            RewardItemView rewardItem = CreateRewardItem(string.Format(k_rewardPrefabPathFormat, currencyID), currencyID);
            if (rewardItem == null)
            {
                rewardItem = CreateRewardItem(k_rewardCurrencyPrefabPath, currencyID);
            }

            string currencyText = string.Empty;
            // Credits use a localised format string. Any other currency shows the amount after an
            // "x", so 5 becomes "x5".
            if (currencyID == "credits")
            {
                currencyText = m_localisationService.GetGameText("CreditDisplay");
            }
            else
            {
                currencyText = "x{0}";
            }

            rewardItem.SetValue(string.Format(currencyText, currencyAmount));

            string titleText = m_localisationService.GetGameText("NewCurrency");
            rewardItem.SetTitle(titleText);

            return rewardItem;
        }

        /// <summary>
        /// Returns null when the load yields no GameObject. Otherwise the instance is renamed to
        /// the given ID.
        /// </summary>
        private RewardItemView CreateRewardItem(string prefabPath, string id)
        {
            RewardItemView rewardItem = null;

            GameObject rewardGameObject = ResourceUtils.LoadAndInstantiateGameObject(prefabPath);
            if (rewardGameObject != null)
            {
                rewardGameObject.name = id;
                rewardItem = rewardGameObject.GetComponent<RewardItemView>();
            }

            return rewardItem;
        }
    }
}
