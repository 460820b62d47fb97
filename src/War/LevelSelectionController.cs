/*
 * Builds the level selection screen: one tile per level with its state from saved progress, then a
 * hint, then, once the tutorial step ends, the back button and tile taps. A tap on a playable tile
 * stores the chosen level data in a static field and switches to the single player scene; a locked
 * tile only changes the hint.
 */
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    /// <summary>
    /// Levels run in order on tiles of the same index: the completed ones can be replayed, the next
    /// one played, the rest stay locked. A played tile is recorded as the unlocked one, so its
    /// completion is saved against it.
    /// </summary>
    public sealed class LevelSelectionController : SceneController
    {
        private LevelSelectionView m_levelSelectionView;
        private GameProgressService m_gameProgressService;
        private LevelDataLoader m_levelDataLoader;

        public LevelSelectionController(LocalDirector localDirector, LevelSelectionView view) : base(localDirector, view, SceneIdentifiers.k_mainMenu)
        {
            m_levelSelectionView = view;
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();
            m_levelDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<LevelData>() as LevelDataLoader;
            m_audioService.PlayMusic(AudioIdentifiers.k_musicLevelSelection, true);

            // Tiles are added in index order, so tile i shows level i.
            int levelCount = m_levelDataLoader.GetAllIDs().Count;
            for (int i = 0; i < levelCount; ++i)
            {
                m_levelSelectionView.AddLevel(m_levelDataLoader.GetItem(LevelData.GetLevelID(i)), i, GetLevelState(i));
            }
            // A next index past the last level means every level is done, so the hint turns to
            // replay.
            m_levelSelectionView.SetHint(m_gameProgressService.GetNextLevelIndex() < levelCount ? GameTextIdentifiers.k_levelSelectionHintPlay : GameTextIdentifiers.k_levelSelectionHintReplay);

            // Back button and tile taps are wired only when the tutorial step finishes, so earlier
            // taps reach no handler here.
            GlobalDirector.Service<TutorialService>().ShowLevelSelectionOpened(() =>
            {
                RegisterBackButton();
                m_levelSelectionView.OnLevelSelected += OnLevelSelected;
            });
        }

        public override void OnDispose()
        {
            m_levelSelectionView.OnLevelSelected -= OnLevelSelected;
            base.OnDispose();
        }

        private LevelState GetLevelState(int levelIndex)
        {
            // Completion wins over the next-level check. With next index 2, tile 2 is Unlocked and
            // tiles 3 onward Locked.
            if (m_gameProgressService.IsLevelCompleted(levelIndex))
            {
                return LevelState.Completed;
            }
            return levelIndex == m_gameProgressService.GetNextLevelIndex() ? LevelState.Unlocked : LevelState.Locked;
        }

        private void OnLevelSelected(LevelItemView levelItem)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            LevelState levelState = levelItem.GetState();
            if (levelState == LevelState.Locked)
            {
                m_levelSelectionView.SetHint(GameTextIdentifiers.k_levelSelectionHintUnlock);
                return;
            }

            if (levelState == LevelState.Unlocked)
            {
                // Only the unlocked tile is recorded; replaying a completed level records nothing.
                m_gameProgressService.SetTileUnlocked(levelItem.GetTileIndex());
            }
            // Set before the switch, so the field already holds the chosen level when the scene
            // loads.
            SinglePlayerLocalDirector.s_levelData = m_levelDataLoader.GetItem(levelItem.GetLevelID());
            m_sceneService.SwitchToScene(SceneIdentifiers.k_levelSP);
        }
    }
}
