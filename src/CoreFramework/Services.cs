using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>Runs queued tasks for other services; nothing in the game queues one.</summary>
	public class TaskSchedulerService : Service
	{
	}

	/// <summary>Remote notifications; the game only registers it.</summary>
	public class PushService : Service
	{
	}

	/// <summary>Checks names for profanity; the game only registers it.</summary>
	public class ProfanityCheckerService : Service
	{
	}

	/// <summary>Shared Resources access; the game only registers it.</summary>
	public class ResourceService : Service
	{
	}

	/// <summary>Google Play sign-in, registered on Android only.</summary>
	public class GooglePlayService : Service
	{
	}

	public class LeaderboardService : Service
	{
	}

	/// <summary>The player's friends on the server.</summary>
	public class FriendsService : Service
	{
		/// <summary>Each friend's profile by PlayFab ID; none when the server cannot be reached.</summary>
		public void RetrieveFriends(Action<Dictionary<string, ProfileData>> callback)
		{
			PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest(), result =>
			{
				callback.SafeInvoke(result.Friends.ToDictionary(friend => friend.FriendPlayFabId, friend => new ProfileData { m_displayName = friend.TitleDisplayName }));
			}, error => callback.SafeInvoke(new Dictionary<string, ProfileData>()));
		}
	}

	/// <summary>
	/// Notifications the device shows while the game is closed. There is no device here, so each
	/// request is logged.
	/// </summary>
	public class LocalNotificationService : Service
	{
		const string k_retentionMessage = "Notification scheduled: AppRetention in 3 days";

		public void ScheduleAppRetention()
		{
			Debug.Log(k_retentionMessage);
		}

		public void CancelAll()
		{
			Debug.Log("Notifications cancelled");
		}
	}
}
