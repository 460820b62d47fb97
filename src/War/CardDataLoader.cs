/*
 * Loads all card metadata from the cards folder at init and offers queries over it: every card
 * ordered by index, and cards filtered by type or by the stats they carry.
 */
using System.Collections.Generic;
using UnityEngine;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class CardDataLoader : MetadataLoader<CardData>
    {
		private const string k_metadataFolder = "Metadata/Cards/";

		public CardDataLoader()
		{
		}

        protected override void Init()
        {
            m_dataPath = k_metadataFolder;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }

        public List<CardData> GetSortedCards()
        {
            List<CardData> allCards = GetAllItems();
            // Sorts ascending by m_index, e.g. indices 3, 1, 2 come out as 1, 2, 3. List.Sort is
            // unstable, so cards that share an index may appear in any order.
            allCards.Sort((card1, card2) =>
                {
                    return card1.m_index.CompareTo(card2.m_index);
                });
            return allCards;
        }

        public List<CardData> GetCardsWithCardType(CardType type)
        {
            List<CardData> allCards = GetAllItems();
            return allCards.FindAll((card) => 
                {
                    return card.m_type == type;
                });
        }

        public List<CardData> GetCardsWithSortType(SortDataType type)
        {
            List<CardData> allCards = GetAllItems();
            return allCards.FilterByType(type);
        }

    }
}
