/*
 * Describes one level loaded from metadata: question type, difficulty, optional reference card,
 * three card pools and rewards. Deserialize derives the numeric index from the ID, so m_id must
 * already hold a "Level_"-prefixed string. Missing keys fall back to difficulty 1, the Cost
 * question type, an empty reference, untouched pools and an empty rewards container. Serialize
 * writes nothing and returns null.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;
using UnityEngine.Purchasing;

namespace War
{
    public sealed class LevelData : IMetaDataSerializable, ISerializable
    {
        public const string k_levelPrefix = "Level_";
        
        private const string k_keyQuestionType = "QuestionType";
        private const string k_keyDifficulty = "Difficulty";
        private const string k_keyReference = "Reference";
        public const string k_levelNameFormat = "Level_{0}";
        private const string k_keyPlacedCards = "PlacedCards";
        private const string k_keyPlayerHand = "PlayerHand";
        private const string k_keyExtraCards = "ExtraCards";
        private const string k_keyRewards = "Rewards";
        
        public string m_id { get; set; }
        public int m_index { get; private set; }
        public int m_difficulty { get; private set; }
        public SortDataType m_questionType;
        public string m_reference = string.Empty;
        public CardPoolData m_placedCards = new CardPoolData();
        public CardPoolData m_playerHand = new CardPoolData();
        public CardPoolData m_extraCards = new CardPoolData();
        public RewardsContainer m_rewards { get; private set; }

        
        /// <summary>
        /// Strips the "Level_" prefix and converts the rest with JsonWrapper.AsInt, e.g. "Level_12"
        /// gives 12; the ID must start with that prefix. GetLevelID goes the other way, turning 12
        /// into "Level_12".
        /// </summary>
        public static int GetLevelIndex(string levelID)
        {
            return JsonWrapper.AsInt(levelID.Substring(k_levelPrefix.Length));
        }

        public static string GetLevelID(int levelIndex)
        {
            return string.Format(k_levelNameFormat, levelIndex);
        }

        
        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            System.Collections.Generic.Dictionary<string, object> dataDict = JsonWrapper.AsDictionary(data);

            m_index = GetLevelIndex(m_id);
            m_difficulty = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dataDict, k_keyDifficulty, 1));
            m_questionType = JsonWrapper.AsEnum<SortDataType>(JsonWrapper.GetValueOrDefault(dataDict, k_keyQuestionType, SortDataType.Cost));
            m_reference = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dataDict, k_keyReference, string.Empty));
            // Each pool is filled in place only when its key exists; otherwise it keeps whatever
            // it already held.
            if (dataDict.ContainsKey(k_keyPlacedCards))
            {
                m_placedCards.Deserialize(JsonWrapper.GetValue(dataDict, k_keyPlacedCards));
            }
            if (dataDict.ContainsKey(k_keyPlayerHand))
            {
                m_playerHand.Deserialize(JsonWrapper.GetValue(dataDict, k_keyPlayerHand));
            }
            if (dataDict.ContainsKey(k_keyExtraCards))
            {
                m_extraCards.Deserialize(JsonWrapper.GetValue(dataDict, k_keyExtraCards));
            }

            // A new container is made on every call, so earlier rewards are dropped even when the
            // key is missing.
            m_rewards = new RewardsContainer();
            if (dataDict.ContainsKey(k_keyRewards))
            {
                m_rewards.Deserialize(JsonWrapper.GetValue(dataDict, k_keyRewards));
            }
        }
    }
}
