/*
 * Once the scene director reaches its initialised state, it hands itself and the serialized
 * selection view to a new LevelSelectionController; it registers no local services.
 */
using UnityEngine;
using CoreFramework;

namespace War
{
    public sealed class LevelSelectionLocalDirector : LocalDirector
    {
        [SerializeField]
        private LevelSelectionView m_levelSelectionView;

        protected override void OnRegisteringLocalServices()
        {
        }

        protected override void StartInitialisedState()
        {
            new LevelSelectionController(this, m_levelSelectionView);
        }
    }
}
