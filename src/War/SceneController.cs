/*
 * Base for scene controllers. It fetches the audio, input and scene services once at construction.
 * When a subclass calls RegisterBackButton, both the view's back event and the input service's
 * back listener are routed to one handler, which plays a button sound and then either unloads the
 * current scene or switches to the exit scene. Disposal unregisters both routes.
 */
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public abstract class SceneController : Controller
    {
        private SceneView m_sceneView = null;
        protected AudioService m_audioService = null;
        protected InputService m_inputService = null;
        protected SceneService m_sceneService = null;
        protected string m_exitSceneID = string.Empty;

        /// <summary>
        /// An empty exitSceneID makes the back action unload the scene rather than switch to
        /// another one.
        /// </summary>
        public SceneController(LocalDirector localDirector, SceneView sceneView, string exitSceneID = "")
			: base(localDirector)
		{
            m_sceneView = sceneView;
            m_exitSceneID = exitSceneID;

            m_audioService = GlobalDirector.Service<AudioService>();
            m_inputService = GlobalDirector.Service<InputService>();
            m_sceneService = GlobalDirector.Service<SceneService>();
        }

		public override void OnDispose()
		{
            UnregisterBackButton();
        }

        public void SetExitScene(string exitSceneID)
        {
            m_exitSceneID = exitSceneID;
        }

        protected void RegisterBackButton()
        {
            // Event += and -= pair one for one, so registering twice subscribes the view event
            // twice until both subscriptions are removed.
            m_sceneView.OnBackRequested += OnBackButtonRequest;
            m_inputService.AddBackButtonListener(OnBackButtonRequest);
        }

        protected void UnregisterBackButton()
        {
            m_sceneView.OnBackRequested -= OnBackButtonRequest;
            m_inputService.RemoveBackButtonListener(OnBackButtonRequest);
        }

        /// <summary>
        /// Virtual so subclasses can replace the back behaviour; an override that does not call the
        /// base also drops the button sound.
        /// </summary>
        protected virtual void OnBackButtonRequest()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            if (m_exitSceneID == string.Empty)
            {
                m_sceneService.UnloadScene();
            }
            else
            {
                m_sceneService.SwitchToScene(m_exitSceneID);
            }
        }
	}
}
