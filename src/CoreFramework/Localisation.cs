/*
 * Text is looked up by category and key. The service queues category names, loads them a frame
 * after start-up through the metadata service's text loader, and answers lookups from the loaded
 * tables. The extension methods reach the service through the global director. A category added
 * after the first load triggers an immediate reload of the whole queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;

namespace CoreFramework.Localisation
{
	/// <summary>Marks the namespace that scripts import for localised views.</summary>
	internal static class LocalisationNamespace
	{
	}
}

namespace CoreFramework
{
	/// <summary>One category of text (a file of key to text), named by its ID.</summary>
	public sealed class LocalisedTextData : IMetaDataSerializable
	{
		public string m_id { get; set; }
		public Dictionary<string, string> m_texts { get; private set; } = new Dictionary<string, string>();

		public object Serialize()
		{
			// Nothing is written back; the data serializes as null.
			return null;
		}

		public void Deserialize(object data)
		{
			// Every value is converted to text, so a number 5 becomes "5". Input that is null or
			// not a dictionary gives an empty table.
			m_texts = JsonWrapper.AsDictionary<string, string>(data);
		}
	}

	public sealed class LocalisedTextLoader : MetadataLoader<LocalisedTextData>
	{
		const string k_language = "English";

		protected override void Init()
		{
			// The language is fixed, so every category resolves under one folder.
			m_dataPath = "Localisation/" + k_language + "/";
			m_loaderBehaviour = LoaderBehaviour.LoadIndividuallyWhenNeeded;
		}
	}

	/// <summary>
	/// Loads the queued text categories a frame after start-up, then sets m_loaded and raises
	/// OnLanguageChanged. A missing key gives the key itself.
	/// </summary>
	public class LocalisationService : Service
	{
		const string k_categoryGame = "Game";
		const string k_categoryFramework = "Framework";

		readonly List<string> m_categoriesToLoad = new List<string>();
		readonly Dictionary<string, LocalisedTextData> m_categories = new Dictionary<string, LocalisedTextData>();
		event Action OnCategoriesLoaded;

		public bool m_loaded { get; private set; }
		public event Action OnLanguageChanged;

		public override void OnCompleteInitialisation()
		{
			GlobalDirector.WaitForFrame(LoadCategories);
		}

		public void AddCategoryToLoad(string category)
		{
			AddCategoryToLoad(category, null);
		}

		public void AddCategoryToLoad(string category, Action onLoaded)
		{
			// A category is queued only once, but each call's callback is added; a null callback
			// adds nothing.
			m_categoriesToLoad.AddUnique(category);
			OnCategoriesLoaded += onLoaded;
			if (m_loaded)
			{
				// After the first load, a new category is loaded at once. That reloads every
				// queued category and raises OnLanguageChanged again.
				LoadCategories();
			}
		}

		void LoadCategories()
		{
			MetadataLoader<LocalisedTextData> loader = GlobalDirector.Service<MetadataService>().GetLoader<LocalisedTextData>();
			foreach (string category in m_categoriesToLoad)
			{
				// A category the loader lacks becomes an empty entry, so its lookups fall back to
				// the key.
				m_categories[category] = loader.GetItem(category) ?? new LocalisedTextData { m_id = category };
			}
			m_loaded = true;
			Action onLoaded = OnCategoriesLoaded;
			OnCategoriesLoaded = null;
			// Callbacks are detached before running, so each runs once even if it queues another
			// category.
			onLoaded.SafeInvoke();
			OnLanguageChanged.SafeInvoke();
		}

		public bool HasText(string category, string key)
		{
			return m_categories.TryGetValue(category, out LocalisedTextData data) && data.m_texts.ContainsKey(key);
		}

		public string GetText(string category, string key)
		{
			return HasText(category, key) ? m_categories[category].m_texts[key] : key;
		}

		public string GetGameText(string key)
		{
			return GetText(k_categoryGame, key);
		}

		public string GetFrameworkText(string key)
		{
			return GetText(k_categoryFramework, key);
		}

		/// <summary>The text from the Game category, else Framework, else any other category.</summary>
		public string GetAnyText(string key)
		{
			// Game and Framework are tried first, then the loaded categories in dictionary order.
			// A key found in both Framework and a Menu category gives the Framework text.
			string category = new[] { k_categoryGame, k_categoryFramework }.Concat(m_categories.Keys).FirstOrDefault(c => HasText(c, key));
			return category == null ? key : GetText(category, key);
		}
	}

	public static class LocalisationExtension
	{
		public static string Localise(this string key)
		{
			// These need the global director and the service to exist. Before the first load they
			// return the key.
			return GlobalDirector.Service<LocalisationService>().GetAnyText(key);
		}

		public static string LocaliseGame(this string key)
		{
			return GlobalDirector.Service<LocalisationService>().GetGameText(key);
		}

		public static string LocaliseFramework(this string key)
		{
			return GlobalDirector.Service<LocalisationService>().GetFrameworkText(key);
		}
	}
}
