// Stand-in for UnityEngine.Debug, Application, PlayerPrefs, SystemInfo and Input: logs print one line
// each to the console; player prefs and the device id live in files under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, "", Text(message), "");
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, "Warning: ", Text(message), "");
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, "Error: ", Text(message), "");
		}

		public static void LogException(Exception exception)
		{
			if (exception == null)
			{
				Write(LogType.Exception, "Exception: ", "Null", "");
				return;
			}
			Write(LogType.Exception, "Exception: ", exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				Write(LogType.Assert, "Error: ", message, "");
			}
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static void Write(LogType type, string prefix, string condition, string stackTrace)
		{
			// One line per log, whatever the message holds.
			string line = (condition ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
			Console.Out.WriteLine(prefix + line);
			Application.RaiseLog(condition, stackTrace, type);
		}
	}

	public enum RuntimePlatform
	{
		Android,
		IPhonePlayer,
		LinuxPlayer,
		WindowsEditor,
		OSXEditor
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string s_persistentDataPath;

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// These three values are fixed here, while Unity reports whether it runs in the editor,
		/// the real platform and the version set for the build.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get { return "1.0"; } }

		public static string persistentDataPath
		{
			get
			{
				string path = s_persistentDataPath;
				if (path == null)
				{
					string env = Environment.GetEnvironmentVariable("WAR_DATA");
					// Unity's folder is fixed for each app; here it is WAR_DATA when that is set,
					// else a data folder under the working directory, and it is created on every
					// read.
					path = Path.GetFullPath(!string.IsNullOrEmpty(env) ? env : Path.Combine(Directory.GetCurrentDirectory(), "data"));
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Stand-in only: the folder that plays the device's persistent data folder.</summary>
		public static void SetPersistentDataPath(string folder)
		{
			s_persistentDataPath = folder == null ? null : Path.GetFullPath(folder);
		}

		public static void OpenURL(string url)
		{
			// Only logs the URL here; Unity opens it with the system's browser or handler.
			Debug.Log("OpenURL: " + url);
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public static class PlayerPrefs
	{
		const string k_fileName = "PlayerPrefs.json";

		static Dictionary<string, object> s_values;
		static string s_loadedFrom;

		static PlayerPrefs()
		{
			EngineLoop.AddResetHandler(() =>
			{
				s_values = null;
				s_loadedFrom = null;
			});
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Write();
		}

		/// <summary>Every change is written at once, so there is nothing left to save.</summary>
		public static void Save()
		{
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Write();
		}

		static string FilePath(string folder)
		{
			return Path.Combine(folder, k_fileName);
		}

		/// <summary>The values of the current data folder, read from its file the first time.</summary>
		static Dictionary<string, object> Values
		{
			get
			{
				string folder = Application.persistentDataPath;
				if (s_values == null || s_loadedFrom != folder)
				{
					s_values = Read(FilePath(folder));
					s_loadedFrom = folder;
				}
				return s_values;
			}
		}

		// The file keeps each type apart: {"ints": {...}, "strings": {...}}
		static Dictionary<string, object> Read(string file)
		{
			var values = new Dictionary<string, object>();
			if (!File.Exists(file))
			{
				return values;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				{
					foreach (JsonProperty section in doc.RootElement.EnumerateObject())
					{
						foreach (JsonProperty entry in section.Value.EnumerateObject())
						{
							switch (section.Name)
							{
								case "ints":
									values[entry.Name] = entry.Value.GetInt32();
									break;
								case "strings":
									values[entry.Name] = entry.Value.GetString();
									break;
							}
						}
					}
				}
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
			{
				Debug.LogWarning("PlayerPrefs: cannot read " + file + " (" + e.Message + "), starting empty");
				values.Clear();
			}
			return values;
		}

		static void Write()
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					writer.WriteStartObject();
					WriteSection<int>(writer, "ints", (w, v) => w.WriteNumberValue(v));
					WriteSection<string>(writer, "strings", (w, v) => w.WriteStringValue(v));
					writer.WriteEndObject();
				}
				File.WriteAllBytes(FilePath(s_loadedFrom), stream.ToArray());
			}
		}

		static void WriteSection<T>(Utf8JsonWriter writer, string name, Action<Utf8JsonWriter, T> write)
		{
			writer.WriteStartObject(name);
			foreach (KeyValuePair<string, object> pair in s_values)
			{
				if (pair.Value is T value)
				{
					writer.WritePropertyName(pair.Key);
					write(writer, value);
				}
			}
			writer.WriteEndObject();
		}
	}

	public static class SystemInfo
	{
		const string k_fileName = "device-id";

		/// <summary>One data folder is one device: the id is kept in the folder.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, k_fileName);
				if (File.Exists(file))
				{
					string id = File.ReadAllText(file).Trim();
					if (id.Length > 0)
					{
						return id;
					}
				}
				string created = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, created);
				return created;
			}
		}
	}

	public enum KeyCode
	{
		None,
		Escape,
		Space,
		Return
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

		static Input()
		{
			EngineLoop.AddFrameHandler(() => s_down.Clear());
			EngineLoop.AddResetHandler(() => s_down.Clear());
		}

		public static bool GetKeyDown(KeyCode key)
		{
			// Here only keys posted by SimulateKeyDown read as pressed; Unity reads the real
			// keyboard.
			return s_down.Contains(key);
		}

		/// <summary>Stand-in only: the key reads as pressed during the next frame.</summary>
		public static void SimulateKeyDown(KeyCode key)
		{
			EngineLoop.Post(() => s_down.Add(key));
		}
	}
}
