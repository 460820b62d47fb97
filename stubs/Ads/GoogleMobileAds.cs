// Stand-in for the Google Mobile Ads (AdMob) SDK: no ad loads, so no loaded event is raised,
// IsLoaded() is false and Show() of an interstitial or video does nothing, unless a test makes
// interstitials load (InterstitialAd.StandInLoaded). Banner Show/Hide print a line.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		public static void Initialize(string appId)
		{
		}
	}

	public enum AdPosition
	{
		Bottom
	}

	public sealed class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);

		public AdSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }
	}

	public sealed class AdRequest
	{
		static AdRequest s_lastBuilt;

		static AdRequest()
		{
			EngineLoop.AddResetHandler(() => s_lastBuilt = null);
		}

		AdRequest(Dictionary<string, string> extras)
		{
			Extras = extras;
		}

		/// <summary>The extras the builder added (for instance "npa").</summary>
		public IReadOnlyDictionary<string, string> Extras { get; }

		/// <summary>Stand-in only: the request that Builder.Build() made last; null before any.</summary>
		public static AdRequest LastBuilt { get { return s_lastBuilt; } }

		public sealed class Builder
		{
			readonly Dictionary<string, string> m_extras = new Dictionary<string, string>();

			public Builder AddExtra(string key, string value)
			{
				m_extras[key] = value;
				return this;
			}

			public AdRequest Build()
			{
				s_lastBuilt = new AdRequest(new Dictionary<string, string>(m_extras));
				return s_lastBuilt;
			}
		}
	}

	public sealed class BannerView
	{
		readonly string m_adUnitId;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			m_adUnitId = adUnitId;
		}

		/// <summary>Never raised: no banner loads.</summary>
		public event EventHandler<EventArgs> OnAdLoaded;

		public void LoadAd(AdRequest request)
		{
		}

		public void Show()
		{
			Debug.Log("AdMob banner " + m_adUnitId + " shown");
		}

		public void Hide()
		{
			Debug.Log("AdMob banner " + m_adUnitId + " hidden");
		}
	}

	public sealed class InterstitialAd
	{
		static InterstitialAd()
		{
			EngineLoop.AddResetHandler(() => StandInLoaded = false);
		}

		public InterstitialAd(string adUnitId)
		{
		}

		/// <summary>
		/// Stand-in only: when set, interstitials are loaded, and Show prints a line and closes the ad
		/// on the next frame (unset after EngineLoop.Reset).
		/// </summary>
		public static bool StandInLoaded { get; set; }

		/// <summary>Raised on the frame after Show, while StandInLoaded is set.</summary>
		public event EventHandler<EventArgs> OnAdClosed;

		public void LoadAd(AdRequest request)
		{
		}

		public bool IsLoaded()
		{
			return StandInLoaded;
		}

		public void Show()
		{
			if (StandInLoaded)
			{
				Debug.Log("AdMob interstitial shown");
				EngineLoop.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
			}
		}
	}

	public sealed class RewardBasedVideoAd
	{
		static RewardBasedVideoAd s_instance;

		static RewardBasedVideoAd()
		{
			EngineLoop.AddResetHandler(() => s_instance = null);
		}

		RewardBasedVideoAd()
		{
		}

		/// <summary>One per process (a fresh one after EngineLoop.Reset, so no handler outlives a test).</summary>
		public static RewardBasedVideoAd Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new RewardBasedVideoAd();
				}
				return s_instance;
			}
		}

		/// <summary>Never raised: no video loads, so none is shown.</summary>
		public event EventHandler<EventArgs> OnAdClosed;

		public void LoadAd(AdRequest request, string adUnitId)
		{
		}

		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
		}
	}
}
