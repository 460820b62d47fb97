/*
 * Debug panel whose button handlers change player data directly: they unlock cards and covers,
 * complete levels, add to or zero bank balances and wipe progress. Services and metadata loaders
 * are looked up once the global director is ready, and every handler after that uses the cached
 * references. Card changes are followed by UpdateCardsAmount so the unlocked-over-total label
 * stays current. The level and data-wiping actions end with ShowDonePopup, whose dismissal hides
 * this menu.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using CoreFramework;
using FrameworkOverlay;
using System;

namespace War
{
    public sealed class DebugMenuView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_cardsText = null;

        private BankService m_bankService;
        private GameProgressService m_gameProgressService;
        private PopupService m_popupService;
        private CardInventoryService m_cardInventoryService;

        private CardDataLoader m_cardLoader;
        private CoverDataLoader m_coverLoader;
        private LevelDataLoader m_levelLoader;

        public void Awake ()
        {
            // The service and loader fields are assigned only inside this callback, so the button
            // handlers assume it has already run; the first label refresh also waits for it.
            GlobalDirector.CallWhenReady(delegate
            {
                m_bankService = GlobalDirector.Service<BankService>();
                m_gameProgressService = GlobalDirector.Service<GameProgressService>();
                m_popupService = GlobalDirector.Service<PopupService>();
                m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();

                MetadataService metadataService = GlobalDirector.Service<MetadataService>();
                // The loaders are cast with as, so a field ends up null if the loader registered
                // for that data type is of another class.
                m_cardLoader = metadataService.GetLoader<CardData>() as CardDataLoader;
                m_coverLoader = metadataService.GetLoader<CoverData>() as CoverDataLoader;
                m_levelLoader = metadataService.GetLoader<LevelData>() as LevelDataLoader;

                UpdateCardsAmount();
            });
        }

        public void OnUnlockAllCardsPressed ()
        {
            List<string> allCardIDs = m_cardLoader.GetAllIDs();
            foreach (string cardID in allCardIDs)
            {
                m_cardInventoryService.SetCardUnlocked(cardID);
            }

            UpdateCardsAmount();
        }

        public void OnUnlockOneCardPressed ()
        {
            // Removing the unlocked IDs from the full list leaves only locked cards. With 10 cards
            // of which 7 are unlocked, three candidates remain and one is picked at random.
            List<string> allCardIDs = m_cardLoader.GetAllIDs();
            List<string> unlockedIDs = m_cardInventoryService.GetUnlockedCardIDs();
            foreach(string id in unlockedIDs)
            {
                allCardIDs.RemoveIfContained(id);
            }

            // When every card is already unlocked, nothing changes and no popup is shown.
            if (allCardIDs.Count > 0)
            {
                string foundID = allCardIDs.GetRandom();
                m_cardInventoryService.SetCardUnlocked(foundID);

                UpdateCardsAmount();

                PopupView view = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
                view.SetHeaderText("Done!");
                view.SetBodyText("Unlocked card " + foundID);
            }
        }

        public void OnUnlockAllCoversPressed ()
        {
            // Only covers returned as unlockables are unlocked; other cover data is left alone.
            List<CoverData> allCoverData = m_coverLoader.GetAllUnlockables();
            foreach(CoverData data in allCoverData)
            {
                m_cardInventoryService.SetCoverUnlocked(data.m_id);
            }
        }

        public void OnCompleteAllLevelsPressed ()
        {
            int levelCount = m_levelLoader.GetAllIDs().Count;

            // Builds the level indices 0 to levelCount - 1 and drops the one equal to
            // TilesCompleted. With 5 levels and TilesCompleted of 2, the loop below runs over 0,
            // 1, 3 and 4.
            List<int> ids = new List<int>();
            for(int i = 0; i < levelCount; i += 1)
            {
                ids.Add(i);
            }

            ids.RemoveIfContained(m_gameProgressService.TilesCompleted);

            for (int i = 0; i < ids.Count; i += 1)
            {
                // For each remaining index, the tile is unlocked and then the current level is
                // marked completed, one pair of calls per index.
                m_gameProgressService.SetTileUnlocked(ids[i]);
                m_gameProgressService.SetCurrentLevelCompleted();
            }

            ShowDonePopup();
        }

        public void OnCompleteNextLevelPressed ()
        {
            int levelCount = m_levelLoader.GetAllIDs().Count;

            List<int> ids = new List<int>();
            for (int i = 0; i < levelCount; i += 1)
            {
                ids.Add(i);
            }

            ids.RemoveIfContained(m_gameProgressService.TilesCompleted);

            // Takes the first index left after that removal but unlocks it only if the currently
            // unlocked tile is already completed; the current level is marked completed either
            // way.
            int id = ids.GetFirst();
            if(m_gameProgressService.IsUnlockedTileCompleted())
            {
                m_gameProgressService.SetTileUnlocked(id);
            }

            m_gameProgressService.SetCurrentLevelCompleted();
        }

        public void OnAddCredits ()
        {
            m_bankService.Deposit("credits", 100);
            m_bankService.Deposit("Undo", 5);
        }

        public void OnClearCredits ()
        {
            m_bankService.SetBalance("credits", 0);
            m_bankService.SetBalance("Undo", 0);
        }

        public void OnClearPowerups ()
        {
            m_bankService.SetBalance("Undo", 0);
        }

        public void OnClearData ()
        {
            // Undo is zeroed by both OnClearCredits and OnClearPowerups. The done popup is queued
            // before the first-encounter records are cleared.
            m_gameProgressService.Clear();
            UpdateCardsAmount();

            OnClearCredits();
            OnClearPowerups();

            ShowDonePopup();

            FirstEncounterService encounterService = GlobalDirector.Service<FirstEncounterService>();
            encounterService.ClearEncounters();
        }

        private void ShowDonePopup ()
        {
            PopupView view = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
            view.SetHeaderText("Done!");
            view.SetBodyText("Done!");
            // Dismissing the popup deactivates this menu's GameObject, which closes the debug
            // panel.
            view.OnPopupDismissed += delegate (PopupView popup)
            {
                gameObject.SetActive(false);
            };
        }

        private void UpdateCardsAmount ()
        {
            List<CardData> cards = m_cardInventoryService.GetUnlockedCards();
            List<string> allIDs = m_cardLoader.GetAllIDs();
            // Shows unlocked over total: for 3 unlocked of 10 cards the label reads Cards, a line
            // break, then 3/10.
            m_cardsText.SafeText("Cards:\n" + cards.Count + "/" + allIDs.Count);
        }
    }
}
