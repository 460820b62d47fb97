/*
 * Button handler that either unloads the currently active scene or switches to a scene named by a
 * string or by a GameScenes value, using the global SceneService.
 */
using UnityEngine;
using FrameworkOverlay;
using CoreFramework;
using UnityEngine.SceneManagement;

namespace War
{
    public sealed class SceneChangeButton : MonoBehaviour
    {
        [SerializeField]
        private bool m_unloadScene;

        [Tooltip("Change the scene by specifying a name")]
        [SerializeField]
        private string m_sceneName = string.Empty;

        [Tooltip("Change the scene by specifying a scene enum")]
        [SerializeField]
        private GameScenes m_sceneEnum = GameScenes.Undefined;

        public void OnSceneChangeTapped()
        {
            // A defined enum value overrides m_sceneName, and the overwritten name stays in the
            // field for later taps.
            if (m_sceneEnum != GameScenes.Undefined)
            {
                m_sceneName = m_sceneEnum.ToString();
            }

            SceneService sceneService = GlobalDirector.Service<SceneService>();

            // When unloading, both the scene name and the enum are ignored.
            if (m_unloadScene)
            {
                sceneService.UnloadScene(sceneService.GetActiveScene());
            }
            else
            {
                sceneService.SwitchToScene(m_sceneName);
            }
        }
    }
}
