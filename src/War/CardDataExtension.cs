/*
 * Extension helpers for card data: they format a card's stat as display text, remove a card by id
 * from a list and filter cards by which stats they carry.
 */
using System.Collections.Generic;
using UnityEngine;

using CoreFramework;

namespace War
{
    public static class CardDataExtension
    {
        private const int k_earthRadius = 6371;
        private const int k_distanceRoundThreshold = 100000;

        public static void UpdateDistance(this CardData cardData, CardData referencePoint)
        {

        }

        public static string GetTextValue(this CardData cardData, SortDataType type)
        {
            string value = string.Empty;

            // Throws KeyNotFoundException if the card has no value for this type, so callers check
            // first, as CreateStats does with ContainsKey.
            long rawValue = cardData.m_sortData[type];

            // Speed gets an mph suffix and Cost a dollar prefix, and any type without its own case
            // is shown as a plain number.
            switch (type)
            {
                case SortDataType.Speed:
                    value = TextUtils.GetNumberString(rawValue) + "mph";
                    break;

                case SortDataType.Weight:
                    value = TextUtils.GetWeightString(rawValue);
                    break;

                case SortDataType.Year:
                    value = TextUtils.GetYear(rawValue);
                    break;
                
                case SortDataType.Cost:
                    value = "$" + TextUtils.GetFormattedCurrencyString(rawValue);
                    break;

                default:
                    value = TextUtils.GetNumberString(rawValue);
                    break;
            }

            return value;
        }

        public static void Remove(this List<CardData> cardList, string cardID)
        {
            foreach (CardData data in cardList)
            {
                if (data.m_id == cardID)
                {
                    // Only the first matching card is removed. The break stops the loop straight
                    // after the removal, because continuing to enumerate a modified List would
                    // throw InvalidOperationException.
                    cardList.Remove(data);
                    break;
                }
            }
        }

        public static List<CardData> FilterByType(this List<CardData> cardList, SortDataType type)
        {
            return cardList.FindAll((card) =>
                {
                    return card.m_sortData.ContainsKey(type);
                });
        }

    }
}
