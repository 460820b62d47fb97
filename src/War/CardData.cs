/*
 * Holds one card's metadata: its number label, type, ordering index, front image path and a map of
 * numeric stats keyed by SortDataType. Deserialize reads these from a JSON dictionary, while m_id
 * is not in the JSON and is assigned from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;

namespace War
{
    public sealed class CardData : IMetaDataSerializable, ISerializable
    {
        private const string k_frontPathFormat = "Images/MilitaryImages/{0}";

        private const string k_keyIndex = "Index";
        private const string k_keyNumber = "Number";
        private const string k_keyType = "Type";
        private const string k_keySortData = "SortData";
        
        public CardData()
        {
        }

        public string m_id { get; set; }
        public string m_number { get; private set; }
        public string m_frontImagePath { get; private set; }
        public CardType m_type { get; private set; }
        public int m_index { get; set; }
        public Dictionary<SortDataType, long> m_sortData { get; private set; }

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            var dictionary = JsonWrapper.AsDictionary(data);

            m_number = JsonWrapper.AsString(dictionary.GetValueOrAssert(k_keyNumber, string.Empty));
            // A missing Type key gives CardType.Undefined.
            m_type = JsonWrapper.AsEnum<CardType>(JsonWrapper.GetValueOrDefault(dictionary, k_keyType, CardType.Undefined));
            m_index = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyIndex));
            // The image path is built from whatever m_id holds at this point, so m_id has to be
            // set before Deserialize runs.
            m_frontImagePath = string.Format(k_frontPathFormat, m_id);

            m_sortData = new Dictionary<SortDataType, long>();
            var sortDictionary = JsonWrapper.AsDictionary(JsonWrapper.GetValueOrDefault(dictionary, k_keySortData, new JsonDictionary()));
            foreach (var sort in sortDictionary)
            {
                // Each SortData key is parsed as a SortDataType name and its value as a long. A
                // missing SortData section leaves the map empty.
                m_sortData.Add(JsonWrapper.AsEnum<SortDataType>(sort.Key), JsonWrapper.AsLong(sort.Value));
            }
        }
    }
}
