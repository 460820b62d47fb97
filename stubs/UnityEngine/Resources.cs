// Stand-in for UnityEngine.Resources: assets are read from a root folder (the repo's Resources/, or
// the folder that the WAR_RESOURCES variable names). A text asset is path.json or path.txt;
// a ScriptableObject is path.json read with JsonUtility; a prefab is path.prefab, which lists the
// components of its object, one type name a line (an empty file is a blank placeholder). Sprites and
// audio clips are blank when their file exists, else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static string s_root;

		static string Root
		{
			get
			{
				if (s_root == null)
				{
					string env = Environment.GetEnvironmentVariable("WAR_RESOURCES");
					s_root = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : FindRepoResources();
				}
				return s_root;
			}
		}

		static string FindRepoResources()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "Resources");
					if (Directory.Exists(candidate) && Directory.Exists(Path.Combine(dir.FullName, "src")))
					{
						return candidate;
					}
				}
			}
			return Path.GetFullPath("Resources");
		}

		static string Find(string path, params string[] extensions)
		{
			string basePath = Path.Combine(Root, path.TrimEnd('/'));
			return extensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			if (type == typeof(GameObject))
			{
				string prefab = Find(path, ".prefab");
				return prefab == null ? null : LoadPrefab(prefab);
			}
			if (type == typeof(Sprite))
			{
				return Blank<Sprite>(path, ".png", ".jpg");
			}
			if (type == typeof(AudioClip))
			{
				return Blank<AudioClip>(path, ".wav", ".ogg", ".mp3");
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				string file = Find(path, ".json", ".asset");
				if (file == null)
				{
					return null;
				}
				var asset = ScriptableObject.CreateInstance(type);
				asset.name = Path.GetFileNameWithoutExtension(file);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
				return asset;
			}
			string text = Find(path, ".json", ".txt", ".bytes");
			if (text != null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				return LoadText(text);
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).Cast<T>().ToArray();
		}

		/// <summary>Every asset of the type in the folder and its subfolders, in name order.</summary>
		public static Object[] LoadAll(string path, Type type)
		{
			string folder = Path.Combine(Root, path.TrimEnd('/'));
			if (!Directory.Exists(folder))
			{
				return new Object[0];
			}
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
				.OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(Path.ChangeExtension(Path.GetRelativePath(Root, f), null), type))
				.Where(o => o != null)
				.Distinct()
				.ToArray();
		}

		static TextAsset LoadText(string file)
		{
			return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
		}

		static T Blank<T>(string path, params string[] extensions) where T : Object, new()
		{
			string file = Find(path, extensions);
			return file == null ? null : new T { name = Path.GetFileNameWithoutExtension(file) };
		}

		static GameObject LoadPrefab(string file)
		{
			var prefab = new GameObject(Path.GetFileNameWithoutExtension(file), true) { m_placeholder = true };
			var types = new List<Type>();
			foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0))
			{
				Type type = FindComponentType(line);
				if (type == null)
				{
					Debug.LogError("Prefab " + file + " names an unknown component " + line);
				}
				else
				{
					types.Add(type);
				}
			}
			prefab.AddComponents(types);
			return prefab;
		}

		static Type FindComponentType(string typeName)
		{
			return AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
				.FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == typeName || t.Name == typeName));
		}
	}
}
