/*
 * Holds multiplayer rewards, turn timers, the AI move cap and the versus sort criteria. The
 * constructor sets defaults for all of them. `LoadSettings` replaces only the values whose keys
 * appear in the data, so any setting missing from the data keeps its current value.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
namespace War
{
    // Service

    public sealed class GameSettingsService : SettingsService
    {
        private const string k_keyMPRewardWin = "MPRewardWin";
        private const string k_keyMPRewardDraw = "MPRewardDraw";
        private const string k_keyMPRewardLose = "MPRewardLose";
        private const string k_keyMinTurnForRewards = "MinTurnForRewards";
        private const string k_keyMPTurnTimer = "MPTurnTimer";
        private const string k_keyMPMistakeTimer = "MPMistakeTimer";
        private const string k_keyAIMaxMoves = "AIMaxMoves";
        private const string k_keyVersusCriteria = "VersusCriteria";
            

        public int m_multiplayerRewardWin { get; private set; }
        public int m_multiplayerRewardDraw { get; private set; }
        public int m_multiplayerRewardLose { get; private set; }
        public int m_minTurnForRewards { get; private set; }
        public int m_multiplayerTurnTimer { get; private set; }
        public int m_multiplayerMistakeTimer { get; private set; }
        public int m_aiMaxMoves { get; private set; }
        public List<SortDataType> m_versusCriteria { get; private set; }

        public GameSettingsService()
        {
            // Defaults: win 20, draw 10, lose 5, rewards from turn 5, turn timer 10, mistake timer
            // 5, AI max moves 3. The versus criteria start as an empty list.
            m_multiplayerRewardWin = 20;
            m_multiplayerRewardDraw = 10;
            m_multiplayerRewardLose = 5;
            m_minTurnForRewards = 5;
            m_multiplayerTurnTimer = 10;
            m_multiplayerMistakeTimer = 5;
            m_aiMaxMoves = 3;
            m_versusCriteria = new List<SortDataType>();
        }

        protected override void LoadSettings(Dictionary<string, object> jsonData)
        {
            // Each value is overwritten only when its key is present. With data containing only
            // "MPRewardWin": 30, the win reward becomes 30 and everything else stays the same.
            if (jsonData.ContainsKey(k_keyMPRewardWin))
                m_multiplayerRewardWin = DictionaryUtils.GetInt(jsonData, k_keyMPRewardWin, false);

			if (jsonData.ContainsKey(k_keyMPRewardDraw))
                m_multiplayerRewardDraw = DictionaryUtils.GetInt(jsonData, k_keyMPRewardDraw, false);

			if (jsonData.ContainsKey(k_keyMPRewardLose))
                m_multiplayerRewardLose = DictionaryUtils.GetInt(jsonData, k_keyMPRewardLose, false);

            if(jsonData.ContainsKey(k_keyMinTurnForRewards))
                m_minTurnForRewards = DictionaryUtils.GetInt(jsonData, k_keyMinTurnForRewards, false);

			if (jsonData.ContainsKey(k_keyMPTurnTimer))
                m_multiplayerTurnTimer = DictionaryUtils.GetInt(jsonData, k_keyMPTurnTimer, false);

			if (jsonData.ContainsKey(k_keyMPMistakeTimer))
                m_multiplayerMistakeTimer = DictionaryUtils.GetInt(jsonData, k_keyMPMistakeTimer, false);
            
			if (jsonData.ContainsKey(k_keyAIMaxMoves))
				m_aiMaxMoves = DictionaryUtils.GetInt(jsonData, k_keyAIMaxMoves, false);

            if (jsonData.ContainsKey(k_keyVersusCriteria))
            {
                // The criteria list is replaced as a whole, with each entry converted to a
                // `SortDataType` value. It is not merged with the existing list.
                m_versusCriteria = JsonWrapper.AsEnumList<SortDataType>(jsonData[k_keyVersusCriteria]);
            }
        }
    }
}
