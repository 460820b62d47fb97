// Stand-in for the Branch SDK: no deep link opens the game unless a test hands one in with
// Branch.StandInOpenLink. setIdentity, userCompletedAction and sendEvent are recorded and printed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

public enum BranchEventType
{
	COMPLETE_TUTORIAL,
	PURCHASE
}

public sealed class BranchContentMetadata
{
	readonly Dictionary<string, string> m_customMetadata = new Dictionary<string, string>();

	public BranchContentMetadata AddCustomMetadata(string key, string value)
	{
		m_customMetadata[key] = value;
		return this;
	}

	public Dictionary<string, string> GetCustomMetadata()
	{
		return m_customMetadata;
	}
}

public sealed class BranchUniversalObject
{
	public BranchContentMetadata metadata = new BranchContentMetadata();
}

public sealed class BranchLinkProperties
{
	public string channel = "";
}

public sealed class BranchEvent
{
	public BranchEvent(BranchEventType type)
	{
		EventType = type;
	}

	public BranchEventType EventType { get; }
}

public static class Branch
{
	sealed class Link
	{
		public BranchUniversalObject m_object;
		public BranchLinkProperties m_properties;
	}

	static BranchCallbackWithBranchUniversalObject s_sessionCallback;
	static Link s_pendingLink;
	static readonly List<string> s_events = new List<string>();

	static Branch()
	{
		EngineLoop.AddResetHandler(() =>
		{
			s_sessionCallback = null;
			s_pendingLink = null;
			s_events.Clear();
		});
	}

	/// <summary>Calls back on the next frame with the link a test opened, or (null, null, null); a link opened later calls back again.</summary>
	public static void initSession(BranchCallbackWithBranchUniversalObject callback)
	{
		s_sessionCallback = callback;
		EngineLoop.Post(() =>
		{
			Link link = TakePendingLink();
			if (callback != null)
			{
				callback(link != null ? link.m_object : null, link != null ? link.m_properties : null, null);
			}
		});
	}

	public static void setIdentity(string userId)
	{
		Record("Branch setIdentity: " + userId);
	}

	public static void userCompletedAction(string action)
	{
		Record("Branch userCompletedAction: " + action);
	}

	public static void userCompletedAction(string action, Dictionary<string, object> state)
	{
		string data = state == null ? "" : string.Join(", ", state.Select(pair => pair.Key + "=" + pair.Value));
		Record("Branch userCompletedAction: " + action + " {" + data + "}");
	}

	public static void sendEvent(BranchEvent branchEvent)
	{
		Record("Branch sendEvent: " + branchEvent.EventType);
	}

	/// <summary>Stand-in only: what setIdentity, userCompletedAction and sendEvent were given, one line each, oldest first.</summary>
	public static IReadOnlyList<string> StandInEvents
	{
		get { return s_events; }
	}

	/// <summary>
	/// Stand-in only: the game is opened by this link. initSession's callback gets it on the next
	/// frame, or, before initSession, on the frame after initSession is called.
	/// </summary>
	public static void StandInOpenLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
	{
		s_pendingLink = new Link { m_object = universalObject, m_properties = linkProperties ?? new BranchLinkProperties() };
		if (s_sessionCallback != null)
		{
			BranchCallbackWithBranchUniversalObject callback = s_sessionCallback;
			EngineLoop.Post(() =>
			{
				Link link = TakePendingLink();
				if (link != null)
				{
					callback(link.m_object, link.m_properties, null);
				}
			});
		}
	}

	static Link TakePendingLink()
	{
		Link link = s_pendingLink;
		s_pendingLink = null;
		return link;
	}

	static void Record(string line)
	{
		s_events.Add(line);
		Debug.Log(line);
	}
}
