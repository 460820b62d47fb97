/*
 * Shows one level as a tappable item: SetLevelData fills its name, label and difficulty counter
 * from a LevelData, and SetTileIndex stores a position the caller reads back. The level's state
 * lives only as a lowercase string in the StateComponent, so SetState writes the lowercased enum
 * name and GetState maps it back.
 */
using UnityEngine;
using TMPro;
using CoreFramework;
using CoreFramework.Json;
using System;

namespace War
{
    public sealed class LevelItemView : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI m_levelText;
        [SerializeField] StateComponent m_stateComponent;
        [SerializeField] CounterView m_difficultyCounter;
        string m_levelID = string.Empty;
        int m_tileIndex;

        #region Events
        public event Action<LevelItemView> OnLevelTapped;
        #endregion
        
        #region LevelItemView
        public void SetLevelData(LevelData levelData)
        {
            // The GameObject is renamed to the level ID.
            name = levelData.m_id;
            m_levelID = levelData.m_id;
            // The stored index is zero-based and shown one-based, so index 0 displays "1".
            m_levelText.text = (levelData.m_index + 1).ToString();
            m_difficultyCounter.Initialise(levelData.m_difficulty);
        }

        /// <summary>
        /// Return ID of what level the LevelItemView holds
        /// </summary>
        public string GetLevelID()
        {
            return m_levelID;
        }

        public void SetTileIndex(int tileIndex)
        {
            m_tileIndex = tileIndex;
        }

        public int GetTileIndex()
        {
            return m_tileIndex;
        }
        #endregion

        #region State
        public void SetState(LevelState levelState)
        {
            m_stateComponent.SetState(levelState.ToString().ToLower());
        }

        /// <summary>
        /// Return current level state
        /// </summary>
        public LevelState GetState()
        {
            // Locked is returned when the component's state string matches no LevelState name.
            LevelState currentState = LevelState.Locked;
            string[] stateNames = Enum.GetNames(typeof(LevelState));
            foreach (string name in stateNames)
            {
                // Names are lowercased to match what SetState writes, e.g. Locked becomes
                // "locked".
                if (m_stateComponent.GetCurrentState() == name.ToLower())
                {
                    currentState = name.AsEnum<LevelState>();
                }
            }
            return currentState;
        }
        #endregion

        #region UI
        public void OnLevelItemTapped()
        {
            // Passes this item so listeners can read its level ID and tile index.
            OnLevelTapped.SafeInvoke(this);
        }
        #endregion
    }
}
