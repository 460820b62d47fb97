using System.Collections.Generic;
using FrameworkOverlay;
using CoreFramework;
using CoreFramework.Json;
namespace War
{
    /// <summary>
    /// Stores and persists the player's progress. This covers the next level index, the tiles
    /// completed in order, the current unlocked tile, the unlocked card and cover indexes, the
    /// cards still marked new, and the chosen card cover. `SerializeInternal` and
    /// `DeserializeInternal` map these to fixed JSON keys. `ClearInternal` restores the same
    /// defaults the fields start with. Each mutator sets `m_requestSave` only when it changes
    /// something, leaving persistence to the base class.
    /// </summary>
    public sealed class GameProgressService : PlayerProgressionService
    {
        public const string k_defaultCover = "Default";

		private const string k_keyTilesCompleted = "TilesCompleted";
		private const string k_keyNextLevel = "NextLevel";
		private const string k_keyTileUnlocked = "TileUnlocked";
		private const string k_keyCardsUnlocked = "CardsUnlocked";
		private const string k_keyCoversUnlocked = "CoversUnlocked";
        private const string k_keyNewCards = "NewCards";
        private const string k_keyCover = "Cover";
 				        
        private int m_nextLevelIndex = 0;
		private List<int> m_tilesCompleted = new List<int>();
        private CompactListInt m_cardsUnlocked = new CompactListInt();
        private CompactListInt m_coversUnlocked = new CompactListInt();
        private CompactListInt m_newCards = new CompactListInt();
        private string m_cardCover = k_defaultCover;

        /// <summary>
        /// -1 means no tile is currently unlocked.
        /// </summary>
        private int m_tileUnlocked = -1;

        public string CardCover { get { return m_cardCover; } }
        public List<int> TilesCompleted {  get { return m_tilesCompleted; } }
        public int NewCardsAmount { get { return m_newCards.Count; } }
        public int UnlockedCardsAmount { get { return m_cardsUnlocked.Count; } }

		protected override Dictionary<string, object> SerializeInternal()
		{
			var jsonData = new JsonDictionary();
			jsonData.Add(k_keyTilesCompleted, JsonWrapper.SerializeListOfTypes(m_tilesCompleted));
			jsonData.Add(k_keyNextLevel, m_nextLevelIndex);
			jsonData.Add(k_keyTileUnlocked, m_tileUnlocked);
			jsonData.Add(k_keyCardsUnlocked, m_cardsUnlocked.Serialize());
            jsonData.Add(k_keyCoversUnlocked, m_coversUnlocked.Serialize());
            jsonData.Add(k_keyNewCards, m_newCards.Serialize());
            
            // An empty cover id is not written. On load the key is then missing and `m_cardCover`
            // keeps its current value.
            if(m_cardCover != string.Empty)
                jsonData.Add(k_keyCover, m_cardCover);

			return jsonData;
		}

		protected override void DeserializeInternal(Dictionary<string, object> jsonData)
		{
			// A missing key keeps the current list rather than clearing it.
			if (jsonData.ContainsKey(k_keyTilesCompleted))
			{
				m_tilesCompleted = JsonWrapper.AsList<int>(jsonData.GetValue(k_keyTilesCompleted));
			}
            
			// These fallbacks, 0 and -1, match the values `ClearInternal` sets.
			m_nextLevelIndex = JsonWrapper.AsInt(jsonData.GetValueOrDefault(k_keyNextLevel, 0));
			m_tileUnlocked = JsonWrapper.AsInt(jsonData.GetValueOrDefault(k_keyTileUnlocked, -1));

			m_cardsUnlocked.Deserialize(jsonData.GetValueOrDefault(k_keyCardsUnlocked, null));
            m_coversUnlocked.Deserialize(jsonData.GetValueOrDefault(k_keyCoversUnlocked, null));
            m_newCards.Deserialize(jsonData.GetValueOrDefault(k_keyNewCards, null));

            if(jsonData.ContainsKey(k_keyCover))
                m_cardCover = jsonData.GetValue(k_keyCover).AsString();
            
		}

		protected override void ClearInternal()
		{
			m_tilesCompleted.Clear();
			m_cardsUnlocked.Clear();
            m_coversUnlocked.Clear();
            m_newCards.Clear();
            m_cardCover = k_defaultCover;
            
            m_nextLevelIndex = 0;
            m_tileUnlocked = -1;
		}

		/// <summary>
		/// Linear search that returns the tile's position in completion order, or -1 if it is
		/// absent. For example, with [4, 7] and tile 7 it returns 1.
		/// </summary>
		public int GetCompletedIndex(int tileIndex)
		{
			var index = -1;
			for (var i = 0; i < m_tilesCompleted.Count; ++i)
			{
				if (m_tilesCompleted[i] == tileIndex)
				{
					index = i;
					break;
				}
			}

			return index;
		}

		public int GetNextLevelIndex()
		{
			return m_nextLevelIndex;
		}

		public bool IsLevelCompleted(int levelIndex)
		{
			// Every level below the next index counts as completed. With `m_nextLevelIndex` 3,
			// levels 0 to 2 are complete and level 3 is not.
			return m_nextLevelIndex > levelIndex;
		}

		public void SetCurrentLevelCompleted()
		{
			m_nextLevelIndex++;
			// Records the current unlocked tile as completed. There is no duplicate check, so
			// calling this twice adds the tile twice, and `GetCompletedIndex` returns the first
			// match.
			m_tilesCompleted.Add(m_tileUnlocked);

			m_requestSave = true;
		}

		public int GetTileUnlocked()
		{
			return m_tileUnlocked;
		}

		public bool IsUnlockedTileCompleted()
		{
			// Returns true when no tile is unlocked, or when the unlocked tile already appears in
			// the completed list.
			return (m_tileUnlocked == -1 || GetCompletedIndex(m_tileUnlocked) >= 0);
		}

		public void SetTileUnlocked(int tileIndex)
		{
			m_tileUnlocked = tileIndex;
			m_requestSave = true;
		}

		public bool IsCardUnlocked(int cardIndex)
		{
			return m_cardsUnlocked.Contains(cardIndex);
		}

		public void SetCardUnlocked(int cardIndex)
		{
			if (!IsCardUnlocked(cardIndex))
			{
                // The achievement event is logged only on a card's first unlock, because repeat
                // calls skip this block.
                m_achievementService.LogEvent("UnlockCard", 1);

				m_cardsUnlocked.Add(cardIndex);
				m_requestSave = true;
			}
		}

        public bool IsCardNew(int cardIndex)
        {
            return m_newCards.Contains(cardIndex);
        }

        public void SetCardNew(int cardIndex, bool isNew)
        {
            // The set changes only when the requested state differs. Redundant calls neither
            // change it nor request a save.
            if(isNew && !IsCardNew(cardIndex))
            {
                m_newCards.Add(cardIndex);
                m_requestSave = true;
            }
            else if(!isNew && IsCardNew(cardIndex))
            {
                m_newCards.Remove(cardIndex);
                m_requestSave = true;
            }
        }

        public bool IsCoverUnlocked(int coverIndex)
        {
            return m_coversUnlocked.Contains(coverIndex);
        }

        public void SetCoverUnlocked(int coverIndex)
        {
            if(!IsCoverUnlocked(coverIndex))
            {
                m_coversUnlocked.Add(coverIndex);
                m_requestSave = true;
            }
        }

        public void SetActiveCover(string coverID)
        {
            // Saving is requested only for a different id. Re-selecting the current cover does
            // nothing.
            if (m_cardCover != coverID)
            {
                m_cardCover = coverID;
                m_requestSave = true;
            }
        }
	}
}
