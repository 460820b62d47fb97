/*
 * Builds the single-player level chosen by static fields that are set before this scene loads.
 * Explicit level data comes first, then a random practice level, then the serialized default level
 * index. The selection statics are cleared once read, so a later load falls back to the default.
 * The exit scene is applied once connected, or switched to at once if no controller was created.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


using CoreFramework;
using FrameworkOverlay;

namespace War
{
	public class SinglePlayerLocalDirector : LocalDirector
	{
		/// <summary>
		/// Static hand-off from the scene that opens single-player. These values are read once in
		/// StartInitialisedState and then reset.
		/// </summary>
		public static LevelData s_levelData = null;
		public static string s_exitSceneID = SceneIdentifiers.k_levelSelection;
		public static bool s_random = false;

		[SerializeField]
		SinglePlayerView m_levelView = null;

		[SerializeField]
		int m_defaultLevel = 0;

		LevelFactory m_levelFactory;

		protected override void OnRegisteringLocalServices()
		{
			m_factorySupplier.RegisterFactory<CardFactory>();
			m_factorySupplier.RegisterFactory<PowerupFactory>();

			m_levelFactory = m_factorySupplier.RegisterFactory<LevelFactory>();
		}

		override protected void StartInitialisedState()
		{
			SinglePlayerController levelController = null;

			if(s_levelData != null)
			{
				levelController = m_levelFactory.CreateLevel(m_levelView, s_levelData);
			}
			else if(s_random)
			{
				levelController = m_levelFactory.CreatePracticeLevel(m_levelView, 3);
			}
			else
			{
				levelController = m_levelFactory.CreateLevel(m_levelView, m_defaultLevel);
			}

			// Clearing the selection means the next entry without new settings loads
			// m_defaultLevel.
			s_levelData = null;
			s_random = false;

			if(levelController != null)
			{
				ConnectionService connectionService = GlobalDirector.Service<ConnectionService>();
				// The exit scene is set only once a connection exists. It is then reset to level
				// selection so later entries default to it.
				connectionService.CallWhenConnected( delegate ()
				{
					levelController.SetExitScene(s_exitSceneID);

					// reset the scene to return by default 
					s_exitSceneID = SceneIdentifiers.k_levelSelection;
				});
			}
			else 
			{
				SceneService sceneService = GlobalDirector.Service<SceneService>();
				sceneService.SwitchToScene(s_exitSceneID);

				// reset the scene to return by default 
				s_exitSceneID = SceneIdentifiers.k_levelSelection;
			}
		}
	}
}
