/*
 * Builds single-player controllers from level metadata given by index, ID or data object, and
 * builds multiplayer controllers from a peer. It also generates practice levels from the player's
 * unlocked cards. OnCompleteInitialisation must run first so the level loader and the card
 * inventory service are available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class LevelFactory : Factory
    {
        LevelDataLoader m_levelDataLoader;
        private  CardInventoryService m_cardInventoryService;
        
        
        protected override void OnCompleteInitialisation()
        {
            m_levelDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<LevelData>() as LevelDataLoader;
            m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
        }

        public SinglePlayerController CreateLevel(SinglePlayerView levelView, int levelIndex)
        {
            // Same format as LevelData.GetLevelID, e.g. 4 gives "Level_4".
            string levelID = string.Format(LevelData.k_levelNameFormat, levelIndex);
            return CreateLevel(levelView, levelID);
        }
        
        public SinglePlayerController CreateLevel(SinglePlayerView levelView, string levelID)
        {
            // The ID must match a level loaded by LevelDataLoader.
            LevelData levelData = m_levelDataLoader.GetItem(levelID);
            return CreateLevel(levelView, levelData);
        }

        public SinglePlayerController CreateLevel(SinglePlayerView levelView, LevelData levelData)
        {
            return new SinglePlayerController(m_ownerDirector, levelView, levelData);
        }

        /// <summary>
        /// Tries question types in random order and uses the first one that qualifies. Returns null
        /// when no type has enough unlocked cards.
        /// </summary>
        public SinglePlayerController CreatePracticeLevel(SinglePlayerView levelView, int difficulty = 3)
        {
            SinglePlayerController controller = null;
 
            // get a list of sort questions, shuffle them so the order is randomised
            LevelData levelData = new LevelData();
            List<SortDataType> sortTypes = System.Enum.GetValues(typeof(SortDataType)).Cast<SortDataType>().ToList();
            sortTypes.Shuffle();
            foreach (SortDataType sortType in sortTypes)
            {
                // ignore unspecified type
                if(sortType == SortDataType.Unspecified)
                {
                    continue;
                }
                
                // does the player have more than or equal to the amount of cards for the requested difficulty for the sortType?
                List<CardData> unlockedCards = m_cardInventoryService.GetUnlockedCards().FilterByType(sortType);
                // Needs three pools of difficulty cards each; the default difficulty 3 needs at
                // least 9 cards of that type.
                if (unlockedCards.Count >= difficulty * 3)
                {
                    levelData.m_questionType = sortType;
                    // All three pools are drawn from the same filtered list of unlocked cards.
                    levelData.m_placedCards = new CardPoolData(unlockedCards.ExtractRandoms(difficulty));
                    levelData.m_playerHand = new CardPoolData(unlockedCards.ExtractRandoms(difficulty));
                    levelData.m_extraCards = new CardPoolData(unlockedCards.ExtractRandoms(difficulty));

                    // The level data is built in memory, so its m_id is never set, and the
                    // controller is flagged as a practice level.
                    controller = new SinglePlayerController(m_ownerDirector, levelView, levelData);
                    controller.SetPracticeLevel();
                    
                    break;
                }
            }
            
            return controller;
        }
        
        
        public MultiPlayerController CreateMultiplayerLevel(MultiPlayerView levelView, MultiPlayerPeer multiPlayerPeer)
        {
            return new MultiPlayerController(m_ownerDirector, levelView, multiPlayerPeer);
        }

    }
}
