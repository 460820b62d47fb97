using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using FrameworkOverlay;
using CoreFramework;
using War;

namespace Host
{
	/// <summary>
	/// Starts the game as Unity would: sets the data folder, fills the scene table, loads Startup and
	/// runs frames, then reads commands from standard input (see README).
	/// </summary>
	public static class Program
	{
		const float k_startSeconds = 2f;

		public static int Main(string[] args)
		{
			int data = Array.IndexOf(args, "--data");
			if (data >= 0 && data + 1 < args.Length)
			{
				Application.SetPersistentDataPath(args[data + 1]);
			}
			if (Environment.GetEnvironmentVariable("WAR_TRACE") == "1")
			{
				Application.logMessageReceived += (condition, stackTrace, type) =>
				{
					if (type == LogType.Exception)
					{
						Console.WriteLine(stackTrace);
					}
				};
			}
			SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name + (mode == LoadSceneMode.Additive ? " (additive)" : string.Empty));
			SceneManager.sceneUnloaded += scene => Console.WriteLine("Scene unloaded: " + scene.name);
			SceneTable.Fill();
			SceneManager.LoadScene(SceneIdentifiers.k_startup);
			EngineLoop.RunSeconds(k_startSeconds);

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || words[0].StartsWith("#"))
				{
					continue;
				}
				Console.WriteLine("> " + line.Trim());
				try
				{
					if (!Run(words))
					{
						break;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("! " + e.Message);
				}
			}
			return 0;
		}

		static bool Run(string[] words)
		{
			switch (words[0])
			{
				case "press":
					Press(words[1], words.Skip(2).ToArray());
					EngineLoop.RunFrame();
					break;
				case "drag":
					Drag(new Vector2(Parse<float>(words[1]), Parse<float>(words[2])));
					EngineLoop.RunFrame();
					break;
				case "wait":
					EngineLoop.RunSeconds(Parse<float>(words[1]));
					break;
				case "texts":
					foreach (PopupView popup in UnityEngine.Object.FindObjectsOfType<PopupView>())
					{
						Console.WriteLine("[popup " + popup.name + "]");
					}
					foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => !string.IsNullOrEmpty(t.text)))
					{
						Console.WriteLine(text.name + ": " + text.text);
					}
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("! Commands: press Type.Method [args], drag X Y, wait N, texts, quit");
					break;
			}
			return true;
		}

		/// <summary>
		/// What tapping a button does: the public method on the active component of that type (the
		/// newest one), or on the one of that object name when the target reads "Name/Type.Method".
		/// </summary>
		public static void Press(string target, params string[] args)
		{
			int dot = target.LastIndexOf('.'), slash = target.IndexOf('/');
			string typeName = target.Substring(slash + 1, dot - slash - 1), methodName = target.Substring(dot + 1);
			string objectName = slash < 0 ? null : target.Substring(0, slash);
			Component component = UnityEngine.Object.FindObjectsOfType<Component>().LastOrDefault(c => c.GetType().Name == typeName
				&& (!(c is Behaviour behaviour) || behaviour.isActiveAndEnabled) && (objectName == null || c.name == objectName))
				?? throw new InvalidOperationException("No active " + typeName);
			MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length >= args.Length)
				?? throw new MissingMethodException(typeName, methodName);
			object[] values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			method.Invoke(component, values);
		}

		/// <summary>Drags the card that can be dragged to the point and drops it there.</summary>
		public static void Drag(Vector2 point)
		{
			DragHandler handler = UnityEngine.Object.FindObjectsOfType<DragHandler>().LastOrDefault(h => h.isActiveAndEnabled)
				?? throw new InvalidOperationException("No card can be dragged");
			handler.OnBeginDrag(new PointerEventData(null) { position = handler.transform.position });
			EngineLoop.RunFrame();
			handler.OnDrag(new PointerEventData(null) { position = point });
			EngineLoop.RunFrame();
			handler.OnEndDrag(new PointerEventData(null) { position = point });
		}

		static object Convert(string value, Type type)
		{
			if (type.IsEnum)
			{
				return Enum.Parse(type, value, true);
			}
			return type == typeof(string) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static T Parse<T>(string value)
		{
			return (T)Convert(value, typeof(T));
		}
	}
}
