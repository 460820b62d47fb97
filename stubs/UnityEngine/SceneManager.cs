// Stand-in for UnityEngine.SceneManagement. Scene files are not written: a scene table maps each name
// to a builder (filled by the host) that creates the scene's objects. Loads and unloads take effect at
// the start of the next frame, as in Unity; objects built by a scene get Awake once it is all built.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> m_completed;

		public bool isDone { get; private set; }

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
				{
					value(this);
				}
				else
				{
					m_completed += value;
				}
			}
			remove { m_completed -= value; }
		}

		internal void Complete()
		{
			isDone = true;
			m_completed?.Invoke(this);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	internal sealed class SceneData
	{
		internal string m_name;
		internal readonly List<GameObject> m_roots = new List<GameObject>();
		internal bool m_loaded = true;
	}

	public struct Scene
	{
		internal SceneData m_data;

		internal Scene(SceneData data)
		{
			m_data = data;
		}

		public string name { get { return m_data?.m_name; } }
		public bool isLoaded { get { return m_data != null && m_data.m_loaded; } }

		public GameObject[] GetRootGameObjects()
		{
			return m_data == null ? new GameObject[0] : m_data.m_roots.ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a.m_data == b.m_data; }
		public static bool operator !=(Scene a, Scene b) { return a.m_data != b.m_data; }
		public override bool Equals(object other) { return other is Scene s && s == this; }
		public override int GetHashCode() { return m_data == null ? 0 : m_data.GetHashCode(); }
	}

	public static class SceneManager
	{
		sealed class Pending
		{
			internal string m_name;
			internal LoadSceneMode m_mode;
			internal bool m_unload;
			internal AsyncOperation m_operation;
		}

		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		static readonly List<SceneData> s_loaded = new List<SceneData>();
		static readonly List<Pending> s_pending = new List<Pending>();
		static readonly SceneData s_dontDestroyOnLoad = new SceneData { m_name = "DontDestroyOnLoad" };
		static SceneData s_active;
		static SceneData s_building;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		/// <summary>Stand-in only: the scene table. The builder creates the scene's objects.</summary>
		public static void AddScene(string sceneName, Action builder)
		{
			s_builders[sceneName] = builder;
		}

		public static int sceneCount { get { return s_loaded.Count; } }

		public static Scene GetActiveScene()
		{
			return new Scene(Active());
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || !s_loaded.Contains(scene.m_data))
			{
				return false;
			}
			SetActive(scene.m_data);
			return true;
		}

		public static Scene GetSceneAt(int index)
		{
			return new Scene(s_loaded[index]);
		}

		public static Scene GetSceneByName(string sceneName)
		{
			return new Scene(s_loaded.FirstOrDefault(s => s.m_name == sceneName));
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!s_builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var pending = new Pending { m_name = sceneName, m_mode = mode, m_operation = new AsyncOperation() };
			s_pending.Add(pending);
			return pending.m_operation;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			// The last loaded scene can be unloaded here, which Unity refuses.
			var pending = new Pending { m_name = sceneName, m_unload = true, m_operation = new AsyncOperation() };
			s_pending.Add(pending);
			return pending.m_operation;
		}

		internal static void ProcessPending()
		{
			List<Pending> pending = s_pending.ToList();
			s_pending.Clear();
			foreach (Pending p in pending)
			{
				if (p.m_unload)
				{
					SceneData data = s_loaded.LastOrDefault(s => s.m_name == p.m_name);
					if (data != null)
					{
						Unload(data);
					}
				}
				else
				{
					Load(p.m_name, p.m_mode);
				}
				p.m_operation.Complete();
			}
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in s_loaded.ToList())
				{
					Unload(old);
				}
			}
			var data = new SceneData { m_name = sceneName };
			s_loaded.Add(data);
			if (mode == LoadSceneMode.Single)
			{
				SetActive(data);
			}
			SceneData previous = s_building;
			s_building = data;
			EngineLoop.BeginBatch();
			try
			{
				s_builders[sceneName]();
			}
			finally
			{
				s_building = previous;
				EngineLoop.EndBatch();
			}
			sceneLoaded?.Invoke(new Scene(data), mode);
		}

		static void Unload(SceneData data)
		{
			foreach (GameObject root in data.m_roots.ToList())
			{
				EngineLoop.DestroyNow(root);
			}
			data.m_loaded = false;
			s_loaded.Remove(data);
			if (s_active == data)
			{
				SetActive(s_loaded.LastOrDefault());
			}
			sceneUnloaded?.Invoke(new Scene(data));
		}

		static void SetActive(SceneData data)
		{
			if (s_active == data)
			{
				return;
			}
			Scene previous = new Scene(s_active);
			s_active = data;
			if (data != null)
			{
				activeSceneChanged?.Invoke(previous, new Scene(data));
			}
		}

		static SceneData Active()
		{
			if (s_active == null)
			{
				s_active = new SceneData { m_name = "Untitled" };
				s_loaded.Add(s_active);
			}
			return s_active;
		}

		internal static void AddRoot(GameObject go)
		{
			SceneData scene = go.m_scene.m_data ?? s_building ?? Active();
			if (!scene.m_loaded)
			{
				scene = Active();
			}
			go.m_scene = new Scene(scene);
			if (!scene.m_roots.Contains(go))
			{
				scene.m_roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			go.m_scene.m_data?.m_roots.Remove(go);
		}

		internal static void MoveToDontDestroyOnLoad(GameObject go)
		{
			RemoveRoot(go);
			go.m_scene = new Scene(s_dontDestroyOnLoad);
			s_dontDestroyOnLoad.m_roots.Add(go);
		}

		internal static IEnumerable<GameObject> AllRootObjects()
		{
			return s_loaded.Append(s_dontDestroyOnLoad).SelectMany(s => s.m_roots).ToList();
		}

		internal static void DestroyAll()
		{
			s_pending.Clear();
			foreach (GameObject root in AllRootObjects())
			{
				EngineLoop.DestroyNow(root);
			}
			s_loaded.Clear();
			s_dontDestroyOnLoad.m_roots.Clear();
			s_active = null;
		}
	}
}
