using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreFramework;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Boots the game through the host's scene table on a fresh engine and data folder, drives it as
	/// the host's press does, and fails a test whose run logged an exception.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		static bool s_tableFilled;

		protected readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "war-test-" + Guid.NewGuid().ToString("N"));
		protected readonly List<string> m_log = new List<string>();

		protected GameTest()
		{
			EngineLoop.Reset();
			UnityEngine.Random.InitState(7);
			Application.SetPersistentDataPath(m_dataFolder);
			if (!s_tableFilled)
			{
				SceneTable.Fill();
				s_tableFilled = true;
			}
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			m_log.Add(type == LogType.Exception ? "Exception: " + condition + "\n" + stackTrace : condition);
		}

		/// <summary>Loads Startup and runs until the terms popup waits for the player.</summary>
		protected void Start()
		{
			SceneManager.LoadScene("Startup");
			Run(2f);
		}

		/// <summary>A first start that accepts the terms and the ad question and lands on the main menu.</summary>
		protected void Boot()
		{
			Start();
			Press("PopupPrivacyNoticeView.OnConfirmPressed");
			Press("PopupYesNoView.OnConfirmPressed");
			RunUntil(() => ActiveScene == "MainMenu");
			Run(1f);
		}

		/// <summary>The same device starting again: a new engine on the same data folder.</summary>
		protected void Restart()
		{
			EngineLoop.Reset();
			Application.SetPersistentDataPath(m_dataFolder);
			Start();
		}

		protected static void Run(float seconds)
		{
			EngineLoop.RunSeconds(seconds);
		}

		protected static void RunUntil(Func<bool> condition, float maxSeconds = 30f)
		{
			Assert.True(EngineLoop.RunUntil(condition, maxSeconds), "timed out");
		}

		protected static void Press(string target, params string[] args)
		{
			Program.Press(target, args);
			EngineLoop.RunFrame();
		}

		protected static T Service<T>() where T : Service
		{
			return GlobalDirector.Service<T>();
		}

		protected static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault();
		}

		protected static string ActiveScene
		{
			get { return SceneManager.GetActiveScene().name; }
		}

		/// <summary>Whether an object of that name, in any loaded scene, is on screen.</summary>
		protected static bool IsShown(string objectName)
		{
			GameObject found = AllObjects().FirstOrDefault(go => go.name == objectName);
			Assert.True(found != null, "no object " + objectName);
			return found.activeInHierarchy;
		}

		protected static IEnumerable<GameObject> AllObjects()
		{
			var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).ToList();
			IEnumerable<GameObject> roots = scenes.SelectMany(scene => scene.GetRootGameObjects());
			roots = roots.Concat(UnityEngine.Object.FindObjectsOfType<GlobalDirector>().Select(director => director.gameObject));
			return roots.SelectMany(root => root.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject);
		}

		/// <summary>A serialized value the scene holds, as the inspector shows it.</summary>
		protected static T Field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				System.Reflection.FieldInfo field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (field != null)
				{
					return (T)field.GetValue(owner);
				}
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		protected static string[] Texts()
		{
			return UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			EngineLoop.Reset();
			try
			{
				Directory.Delete(m_dataFolder, true);
			}
			catch (IOException)
			{
			}
			Assert.DoesNotContain(m_log, line => line.StartsWith("Exception: "));
		}
	}
}
