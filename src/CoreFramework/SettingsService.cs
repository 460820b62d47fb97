/*
 * Loads the Settings JSON from Resources once all services are registered, overwrites only the
 * keys it finds, then marks itself loaded and raises OnSettingsLoaded. Subclasses read their own
 * keys through LoadSettings.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// The game's tuning values from Resources/Settings, read once at start-up; a value missing there
	/// keeps its default. Found as SettingsService whatever the subclass.
	/// </summary>
	public class SettingsService : Service
	{
		const string k_resourcePath = "Settings";
		const string k_keyVideoAdSpacing = "VideoAdSpacing";
		const string k_keyDisableAdsAfterPurchase = "DisableAdsAfterPurchase";

		public bool m_loaded { get; private set; }
		public int m_videoAdSpacing { get; private set; } = 3;
		public bool m_disableAdsAfterPurchase { get; private set; } = true;
		public event Action OnSettingsLoaded;

		/// <summary>
		/// Service lookup also matches on this type, so a registered subclass is still found under
		/// SettingsService.
		/// </summary>
		public override Type GetBaseType()
		{
			return typeof(SettingsService);
		}

		public override void OnCompleteInitialisation()
		{
			TextAsset asset = Resources.Load<TextAsset>(k_resourcePath);
			if (asset != null)
			{
				Dictionary<string, object> settings = JsonWrapper.AsDictionary(JsonWrapper.Deserialize(asset.text), true);
				// The current value is the fallback, so a missing key keeps the default of 3 or
				// true.
				m_videoAdSpacing = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(settings, k_keyVideoAdSpacing, m_videoAdSpacing));
				m_disableAdsAfterPurchase = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(settings, k_keyDisableAdsAfterPurchase, m_disableAdsAfterPurchase));
				// Runs after the base values are read, so a subclass sees them already set.
				LoadSettings(settings);
			}
			// Set even when the asset is absent, so listeners still run, with the defaults.
			m_loaded = true;
			OnSettingsLoaded.SafeInvoke();
		}

		protected virtual void LoadSettings(Dictionary<string, object> jsonData)
		{
		}
	}
}
