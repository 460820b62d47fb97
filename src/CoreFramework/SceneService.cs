using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoreFramework
{
	/// <summary>Every scene of the build, by the name it was saved under.</summary>
	public enum GameScenes
	{
		Undefined,
		Startup,
		MainMenu,
		Level_SP,
		Level_MP,
		MP_Lobby,
		CardDetails,
		Level_Selection,
		Gallery,
		GalleryDetails,
		Customise,
		Rewards,
		Shop,
		FrameworkOverlay
	}

	/// <summary>
	/// Scene changes over the engine's SceneManager: a scene loaded additively becomes the active
	/// one, and when the top scene unloads the one under it is active again (OnSceneActive).
	/// </summary>
	public class SceneService : Service
	{
		readonly Dictionary<string, Action> m_unloadCallbacks = new Dictionary<string, Action>();

		public event Action<string> OnSceneActive;

		public override void OnCompleteInitialisation()
		{
			SceneManager.activeSceneChanged += (Scene previous, Scene active) => OnSceneActive.SafeInvoke(active.name);
			SceneManager.sceneUnloaded += OnSceneUnloaded;
		}

		public void SwitchToScene(string sceneName)
		{
			SwitchToScene(sceneName, null);
		}

		public void SwitchToScene(string sceneName, Action onLoaded)
		{
			AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
			if (operation != null)
			{
				operation.completed += (AsyncOperation op) => onLoaded.SafeInvoke();
			}
		}

		public void LoadSceneAdditively(string sceneName, Action onLoaded = null)
		{
			AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			if (operation != null)
			{
				operation.completed += (AsyncOperation op) =>
				{
					SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
					onLoaded.SafeInvoke();
				};
			}
		}

		/// <summary>Unloads the active (top) scene.</summary>
		public void UnloadScene()
		{
			UnloadScene(GetActiveScene());
		}

		public void UnloadScene(string sceneName, Action onUnloaded = null)
		{
			SceneManager.UnloadSceneAsync(sceneName).completed += (AsyncOperation op) =>
			{
				if (SceneManager.sceneCount > 0)
				{
					SceneManager.SetActiveScene(SceneManager.GetSceneAt(SceneManager.sceneCount - 1));
				}
				onUnloaded.SafeInvoke();
			};
		}

		public string GetActiveScene()
		{
			return SceneManager.GetActiveScene().name;
		}

		public int GetSceneCount()
		{
			return SceneManager.sceneCount;
		}

		/// <summary>Runs the callback once that scene has unloaded.</summary>
		public void CallWhenUnloaded(string sceneName, Action callback)
		{
			m_unloadCallbacks.TryGetValue(sceneName, out Action callbacks);
			m_unloadCallbacks[sceneName] = callbacks + callback;
		}

		void OnSceneUnloaded(Scene scene)
		{
			if (m_unloadCallbacks.TryGetValue(scene.name, out Action callbacks))
			{
				m_unloadCallbacks.Remove(scene.name);
				callbacks.SafeInvoke();
			}
		}
	}
}
