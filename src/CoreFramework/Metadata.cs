using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>Data that a MetadataLoader reads from a Resources file; the file name is its m_id.</summary>
	public interface IMetaDataSerializable : ISerializable
	{
		string m_id { get; set; }
	}

	/// <summary>Fires once; callers after that run at once.</summary>
	public sealed class Trigger
	{
		event Action OnTriggered;
		bool m_triggered;

		public void CallWhenTriggered(Action callback)
		{
			if (m_triggered)
			{
				callback.SafeInvoke();
			}
			else
			{
				OnTriggered += callback;
			}
		}

		internal void Fire()
		{
			m_triggered = true;
			Action callbacks = OnTriggered;
			OnTriggered = null;
			callbacks.SafeInvoke();
		}
	}

	public abstract class MetadataLoaderBase
	{
		public enum LoaderBehaviour
		{
			LoadAllAtInit,
			LoadIndividuallyWhenNeeded
		}

		internal abstract void Load();
	}

	/// <summary>
	/// Reads the JSON files under m_dataPath: all of them at init, or each on its first GetItem.
	/// </summary>
	public class MetadataLoader<T> : MetadataLoaderBase where T : IMetaDataSerializable, new()
	{
		protected string m_dataPath = string.Empty;
		protected LoaderBehaviour m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;

		readonly Dictionary<string, T> m_items = new Dictionary<string, T>();

		public Trigger OnDataLoaded { get; } = new Trigger();

		protected virtual void Init()
		{
		}

		internal override void Load()
		{
			Init();
			if (m_loaderBehaviour == LoaderBehaviour.LoadAllAtInit)
			{
				foreach (TextAsset asset in Resources.LoadAll<TextAsset>(m_dataPath))
				{
					Add(asset);
				}
			}
			OnDataLoaded.Fire();
		}

		T Add(TextAsset asset)
		{
			var item = new T { m_id = asset.name };
			item.Deserialize(JsonWrapper.Deserialize(asset.text));
			m_items[item.m_id] = item;
			return item;
		}

		/// <summary>The item with that ID, or null when there is none.</summary>
		public T GetItem(string id)
		{
			if (id == null)
			{
				return default(T);
			}
			if (m_items.TryGetValue(id, out T item))
			{
				return item;
			}
			if (m_loaderBehaviour == LoaderBehaviour.LoadIndividuallyWhenNeeded)
			{
				TextAsset asset = Resources.Load<TextAsset>(m_dataPath.TrimEnd('/') + "/" + id);
				if (asset != null)
				{
					return Add(asset);
				}
			}
			return default(T);
		}

		/// <summary>A new list each call, so callers may sort or change it.</summary>
		public List<T> GetAllItems()
		{
			return m_items.Values.ToList();
		}

		public List<string> GetAllIDs()
		{
			return m_items.Keys.ToList();
		}
	}

	public class MetadataService : Service
	{
		readonly Dictionary<Type, Type> m_defaultLoaders = new Dictionary<Type, Type>();
		readonly Dictionary<Type, MetadataLoaderBase> m_loaders = new Dictionary<Type, MetadataLoaderBase>();

		public void SetDefaultLoader(Type dataType, Type loaderType)
		{
			m_defaultLoaders[dataType] = loaderType;
		}

		/// <summary>One shared loader per data type, created and loaded on first use.</summary>
		public MetadataLoader<T> GetLoader<T>() where T : IMetaDataSerializable, new()
		{
			if (!m_loaders.TryGetValue(typeof(T), out MetadataLoaderBase loader))
			{
				m_defaultLoaders.TryGetValue(typeof(T), out Type loaderType);
				loader = (MetadataLoaderBase)Activator.CreateInstance(loaderType ?? typeof(MetadataLoader<T>));
				m_loaders[typeof(T)] = loader;
				loader.Load();
			}
			return (MetadataLoader<T>)loader;
		}
	}
}
