/*
 * Creates level tiles from a prefab under the holder and forwards each tile's tap through
 * OnLevelSelected, so listeners receive the tile itself. The hint string is localised from the
 * Game text before it is shown.
 */
using System;
using UnityEngine;
using TMPro;
using CoreFramework;

namespace War
{
    /// <summary>
    /// One tile per level under the holder, and a hint line; a tapped tile is reported with itself.
    /// </summary>
    public sealed class LevelSelectionView : SceneView
    {
        private const string k_levelItemPrefabPath = "Prefabs/Levels/LevelItem";

        [SerializeField]
        private RectTransform m_levelsHolder;
        [SerializeField]
        private TextMeshProUGUI m_hintText;

        public event Action<LevelItemView> OnLevelSelected;

        public void AddLevel(LevelData levelData, int tileIndex, LevelState levelState)
        {
            // The prefab is loaded from Resources on every call, and its root must carry a
            // LevelItemView. Each call adds a new tile, so adding the same level twice shows it
            // twice.
            LevelItemView levelItem = Instantiate(Resources.Load<GameObject>(k_levelItemPrefabPath), m_levelsHolder).GetComponent<LevelItemView>();
            levelItem.SetLevelData(levelData);
            levelItem.SetTileIndex(tileIndex);
            levelItem.SetState(levelState);
            // Every tile this view creates is subscribed here, which is the only route by which a
            // tile tap reaches OnLevelSelected.
            levelItem.OnLevelTapped += OnLevelTapped;
        }

        public void SetHint(string textID)
        {
            m_hintText.SafeText(textID.LocaliseGame());
        }

        private void OnLevelTapped(LevelItemView levelItem)
        {
            OnLevelSelected.SafeInvoke(levelItem);
        }
    }
}
