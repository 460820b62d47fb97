// Stand-in for the GameAnalytics SDK: every call is recorded as one event string and printed.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Start,
		Complete,
		Fail
	}

	public enum GAResourceFlowType
	{
		Source,
		Sink
	}

	/// <summary>The lists the SDK reads when it starts.</summary>
	public sealed class Settings
	{
		public List<string> ResourceCurrencies { get; } = new List<string>();
		public List<string> ResourceItemTypes { get; } = new List<string>();
		public List<string> CustomDimensions01 { get; } = new List<string>();
	}

	public static class GameAnalytics
	{
		static Settings s_settings = new Settings();
		static readonly List<string> s_events = new List<string>();

		static GameAnalytics()
		{
			EngineLoop.AddResetHandler(() =>
			{
				s_settings = new Settings();
				s_events.Clear();
			});
		}

		public static Settings SettingsGA
		{
			get { return s_settings; }
		}

		/// <summary>Stand-in only: every call so far, one string each (e.g. "GA Design: Multiplayer:Start:AI"), oldest first.</summary>
		public static IReadOnlyList<string> StandInEvents
		{
			get { return s_events; }
		}

		public static void Initialize()
		{
			Record("GA Initialize");
		}

		public static void RefreshCustomData()
		{
			Record("GA RefreshCustomData");
		}

		public static void SetCustomId(string customId)
		{
			Record("GA SetCustomId: " + customId);
		}

		public static void SetFacebookId(string facebookId)
		{
			Record("GA SetFacebookId: " + facebookId);
		}

		public static void SetCustomDimension01(string dimension)
		{
			Record("GA SetCustomDimension01: " + dimension);
		}

		public static void NewDesignEvent(string eventName)
		{
			Record("GA Design: " + eventName);
		}

		/// <summary>Recorded as "GA Resource: Sink:credits:itemType:itemId (amount 10)".</summary>
		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Record("GA Resource: " + flowType + ":" + currency + ":" + itemType + ":" + itemId + " (amount " + amount.ToString(CultureInfo.InvariantCulture) + ")");
		}

		/// <summary>Recorded as "GA Progression: Complete:w1:lvl2", the empty parts left out.</summary>
		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03)
		{
			Record("GA Progression: " + Progression(status, progression01, progression02, progression03));
		}

		/// <summary>Recorded as "GA Progression: Complete:w1:lvl2 (score 150)".</summary>
		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03, int score)
		{
			Record("GA Progression: " + Progression(status, progression01, progression02, progression03) + " (score " + score.ToString(CultureInfo.InvariantCulture) + ")");
		}

		/// <summary>Recorded as "GA Business: itemType:itemId (USD 99, cart Shop)".</summary>
		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
		{
			Record("GA Business: " + Business(currency, amount, itemType, itemId, cartType) + ")");
		}

		/// <summary>Recorded as "GA Business: itemType:itemId (USD 99, cart Shop, receipt R, signature S)".</summary>
		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			Record("GA Business: " + Business(currency, amount, itemType, itemId, cartType) + ", receipt " + receipt + ", signature " + signature + ")");
		}

		static string Progression(GAProgressionStatus status, params string[] parts)
		{
			return string.Join(":", new[] { status.ToString() }.Concat(parts.Where(p => !string.IsNullOrEmpty(p))));
		}

		static string Business(string currency, int amount, string itemType, string itemId, string cartType)
		{
			return itemType + ":" + itemId + " (" + currency + " " + amount.ToString(CultureInfo.InvariantCulture) + ", cart " + cartType;
		}

		static void Record(string line)
		{
			s_events.Add(line);
			Debug.Log(line);
		}
	}
}
