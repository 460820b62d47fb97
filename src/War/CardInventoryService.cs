/*
 * Tracks which cards and covers the player owns by turning string IDs into metadata indices
 * through the card and cover loaders, then reading or writing unlock and "new" flags on the game
 * progress service. OnCompleteInitialisation fetches those services and registers this object with
 * the inventory service as the reward handler for "Card" and "Cover". Reward then sends each
 * granted item to the matching unlock setter. The query methods scan every loaded card or cover
 * and filter by the progress flags, and the cover with ID "Default" counts as unlocked whatever
 * progress holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = UnityEngine.Object;

using CoreFramework;
using FrameworkOverlay;


namespace War
{
    public sealed class CardInventoryService : Service, IRewardHandler
    {
        private FrameworkOverlay.InventoryService m_inventoryService;
        private GameProgressService m_gameProgressService;
        private CardDataLoader m_cardDataLoader;
        private CoverDataLoader m_coverDataLoader;

        /// <summary>
        /// Fallback pool for GetRandomOwnedCardData; each entry is a card ID resolved through the
        /// card loader.
        /// </summary>
        private readonly List<string> k_defaultCards = new List<string> { "Atlanta", "Austin", "Auckland" };

        
        /// <summary>
        /// Must run before any other member is used, since every method relies on the loaders or
        /// the progress service assigned here.
        /// </summary>
        public override void OnCompleteInitialisation()
        {
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();
            
            MetadataService metaDataService = GlobalDirector.Service<MetadataService>();
            m_cardDataLoader = metaDataService.GetLoader<CardData>() as CardDataLoader;
            m_coverDataLoader = metaDataService.GetLoader<CoverData>() as CoverDataLoader;
            
            m_inventoryService = GlobalDirector.Service<FrameworkOverlay.InventoryService>();
            m_inventoryService.RegisterRewardHandler("Card", this);
            m_inventoryService.RegisterRewardHandler("Cover", this);
        }
        
        
        /// <summary>
        /// An item tagged both "Card" and "Cover" is handled only as a card; an item with neither
        /// tag is ignored.
        /// </summary>
        public void Reward(InventoryItem newItem)
        {
            if (newItem.HasTag("Card"))
            {
                SetCardUnlocked(newItem.m_id);
            } 
            else if (newItem.HasTag("Cover"))
            {
                SetCoverUnlocked(newItem.m_id);
            }
        }
        

        public bool IsCardUnlocked(string cardID)
        {
            CardData cardData = m_cardDataLoader.GetItem(cardID);
            // An unknown ID gives null card data and so reports locked instead of failing.
            return cardData != null && m_gameProgressService.IsCardUnlocked(cardData.m_index);
        }
        
        /// <summary>
        /// The ID must resolve through the card loader. Unlocking also marks the card as new, and
        /// the flag stays set until SetCardViewed clears it.
        /// </summary>
        public void SetCardUnlocked(string cardID)
        {
            CardData cardData = m_cardDataLoader.GetItem(cardID);
            m_gameProgressService.SetCardUnlocked(cardData.m_index);
            m_gameProgressService.SetCardNew(cardData.m_index, true);
        }
        
        /// <summary>
        /// Results follow the order of the loader's GetAllItems list.
        /// </summary>
        public List<string> GetUnlockedCardIDs()
        {
            List<string> unlockedCards = new List<string>();
            List<CardData> cardDataList = m_cardDataLoader.GetAllItems();
            foreach (CardData cardData in cardDataList)
            {
                if (m_gameProgressService.IsCardUnlocked(cardData.m_index))
                {
                    unlockedCards.Add(cardData.m_id);
                }
            }
            return unlockedCards;
        }
        
        /// <summary>
        /// Same filter as GetUnlockedCardIDs, but it returns the data objects instead of their IDs.
        /// </summary>
        public List<CardData> GetUnlockedCards()
        {
            List<CardData> unlockedCards = new List<CardData>();
            List<CardData> cardDataList = m_cardDataLoader.GetAllItems();

            foreach (CardData cardData in cardDataList)
            {
                if (m_gameProgressService.IsCardUnlocked(cardData.m_index))
                {
                    unlockedCards.Add(cardData);
                }
            }

            return unlockedCards;
        }
        
        /// <summary>
        /// Takes the card's metadata index, not its string ID.
        /// </summary>
        public bool IsCardNew(int cardIndex)
        {
            return m_gameProgressService.IsCardNew(cardIndex);
        }
        
        public void SetCardViewed (string cardID)
        {
            CardData cardData = m_cardDataLoader.GetItem(cardID);
            m_gameProgressService.SetCardNew(cardData.m_index, false);
        }

        
        
        public bool IsCoverUnlocked(string coverID)
        {
            CoverData coverData = m_coverDataLoader.GetItem(coverID);
            // "Default" is reported unlocked even when the loader holds no data for it.
            return coverID == "Default" || (coverData != null && m_gameProgressService.IsCoverUnlocked(coverData.m_index));
        }
        
        public void SetCoverUnlocked(string coverID)
        {
            CoverData coverData = m_coverDataLoader.GetItem(coverID);
            // Covers with m_canBuy false are never recorded, so rewarding such a cover leaves its
            // progress flag unchanged.
            if (coverData.m_canBuy)
            {
                m_gameProgressService.SetCoverUnlocked(coverData.m_index);
            }
        }
        public List<CoverData> GetUnlockedCovers()
        {
            List<CoverData> unlockedCovers = new List<CoverData>();
            List<CoverData> coverDataList = m_coverDataLoader.GetAllItems();
            foreach (CoverData coverData in coverDataList)
            {
                if (m_gameProgressService.IsCoverUnlocked(coverData.m_index) || coverData.m_id == "Default")
                {
                    unlockedCovers.Add(coverData);
                }
            }
            return unlockedCovers;
        }

        public CardData GetRandomOwnedCardData()
        {
            CardData cardData = null;
            List<CardData> unlockedCards = GetUnlockedCards();
            // Owning three or fewer cards falls back to the default IDs. For example, 3 unlocked
            // cards still pick from k_defaultCards, while 4 pick from the owned list.
            if (unlockedCards.Count > 3)
            {
                cardData = unlockedCards.GetRandom(); 
            }
            else
            {
                cardData = m_cardDataLoader.GetItem(k_defaultCards.GetRandom());
            }

            return cardData;
        }
      
    }
}
