using System.Collections.Generic;
using System.IO;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
	public interface ISavable : ISerializable
	{
	}

	public static class SavableExtensions
	{
		/// <summary>Registers the object with the save cache under its type name.</summary>
		public static void RegisterCaching(this ISavable savable)
		{
			GlobalDirector.Service<SaveService>().Register(savable);
		}

		public static void Save(this ISavable savable)
		{
			GlobalDirector.Service<SaveService>().Save(savable);
		}
	}

	/// <summary>The local save cache: one JSON file in the data folder, one entry per registered object.</summary>
	public class SaveService : Service
	{
		const string k_fileName = "SaveData.json";

		readonly Dictionary<string, ISavable> m_savables = new Dictionary<string, ISavable>();

		string FilePath { get { return Path.Combine(Application.persistentDataPath, k_fileName); } }

		internal void Register(ISavable savable)
		{
			m_savables[savable.GetType().Name] = savable;
		}

		internal void Save(ISavable savable)
		{
			Dictionary<string, object> cache = ReadCache();
			cache[savable.GetType().Name] = savable.Serialize();
			File.WriteAllText(FilePath, JsonWrapper.Serialize(cache));
		}

		/// <summary>Hands each registered object its cached data.</summary>
		public void LoadCachedData()
		{
			Dictionary<string, object> cache = ReadCache();
			foreach (KeyValuePair<string, ISavable> pair in m_savables)
			{
				if (cache.TryGetValue(pair.Key, out object data))
				{
					pair.Value.Deserialize(data);
				}
			}
		}

		Dictionary<string, object> ReadCache()
		{
			return File.Exists(FilePath) ? JsonWrapper.AsDictionary(JsonWrapper.Deserialize(File.ReadAllText(FilePath)), true) : new JsonDictionary();
		}
	}
}
