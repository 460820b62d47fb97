/*
 * Holds the game's serialized configuration in a single asset that is loaded lazily: feature
 * switches, the game ID, the version text, manifest keys and ads data, all read through getters.
 * GetGameData looks up the game ID in the metadata service's games list.
 */
using System;
using FrameworkOverlay;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>The game's settings asset, read from Resources/GameSettings.</summary>
	public class GameSettings : ScriptableObject
	{
		const string k_resourcePath = "GameSettings";

		static GameSettings s_instance;

		public string m_gameID = string.Empty;
		public bool m_debugBuild;
		[SerializeField] string m_version = "1.0.0";
		[SerializeField] bool m_adsEnabled;
		[SerializeField] bool m_iapsEnabled;
		[SerializeField] bool m_multiplayerEnabled;
		[SerializeField] bool m_leaderboardsEnabled;
		[SerializeField] bool m_leaderboardsDisplayed;
		[SerializeField] bool m_googleEnabled;
		[SerializeField] bool m_deepLinkingEnabled;
		[SerializeField] bool m_apConversionEnabled;
		[SerializeField] string m_titleManifestKey = string.Empty;
		[SerializeField] string m_publisherManifestKey = string.Empty;
		[SerializeField] AdsData m_adsData = new AdsData();

		public bool AdsEnabled { get { return m_adsEnabled; } }
		public bool IAPsEnabled { get { return m_iapsEnabled; } }
		public bool MultiplayerEnabled { get { return m_multiplayerEnabled; } }
		public bool LeaderboardsEnabled { get { return m_leaderboardsEnabled; } }
		public bool LeaderboardsDisplayed { get { return m_leaderboardsDisplayed; } }
		public bool GoogleEnabled { get { return m_googleEnabled; } }
		public bool DeepLinkingEnabled { get { return m_deepLinkingEnabled; } }
		public bool APConversionEnabled { get { return m_apConversionEnabled; } }

		public static GameSettings Instance()
		{
			if (s_instance == null)
			{
				// Loaded once and cached. If no asset exists at the path, an in-memory instance
				// with the field defaults is used instead, so every switch reads false and the
				// version is 1.0.0.
				s_instance = Resources.Load<GameSettings>(k_resourcePath) ?? CreateInstance<GameSettings>();
			}
			return s_instance;
		}

		public AdsData GetAdsData()
		{
			// Returns the stored object itself, so changes made through it show in later calls.
			return m_adsData;
		}

		/// <summary>This game's entry in the games metadata.</summary>
		public GameData GetGameData()
		{
			// Needs the global director to exist, since Service returns null without it.
			return GlobalDirector.Service<MetadataService>().GetLoader<GameData>().GetItem(m_gameID);
		}

		public string GetTitleManifestKey()
		{
			return m_titleManifestKey;
		}

		public string GetPublisherManifestKey()
		{
			return m_publisherManifestKey;
		}

		public Version GetCurrentVersion()
		{
			// Parsed on every call. Text that is not two to four dot-separated numbers makes the
			// Version constructor throw.
			return new Version(m_version);
		}
	}
}
