// Stands in for the PlayFab SDK with a title kept in the device's data folder: no network. Every call answers
// through its callbacks on a later frame; offline (WAR_OFFLINE=1 or PlayFabStandIn.Offline) every call fails
// with ConnectionError. The title itself is in PlayFabTitle.cs; PlayFabStandIn is the tests' handle on it.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.EntityModels;

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId { get; set; }
	}

	public enum PlayFabErrorCode
	{
		Success,
		ServiceUnavailable,
		ConnectionError,
		AccountNotFound,
		InvalidParams,
		CloudScriptNotFound,
		NotAuthenticated
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error { get; set; }
		public string ErrorMessage { get; set; }
	}

	public static class PlayFabClientAPI
	{
		public static bool IsClientLoggedIn()
		{
			return PlayFabTitle.IsLoggedIn;
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> onSuccess, Action<PlayFabError> onError)
		{
			string customId = request?.CustomId;
			bool create = request?.CreateAccount == true;
			PlayFabTitle.Call(false, () => PlayFabTitle.Login(customId, create), onSuccess, onError);
		}

		public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> onSuccess, Action<PlayFabError> onError)
		{
			PlayFabTitle.Call(true, () =>
			{
				PlayFabTitle.Account account = PlayFabTitle.Current;
				return new GetAccountInfoResult
				{
					AccountInfo = new UserAccountInfo
					{
						PlayFabId = account.m_playFabId,
						TitleInfo = new UserTitleInfo { DisplayName = account.m_displayName }
					}
				};
			}, onSuccess, onError);
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			GetAccountData(request, a => a.m_userData, onSuccess, onError);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			UpdateAccountData(request, a => a.m_userData, onSuccess, onError);
		}

		public static void GetUserPublisherData(GetUserDataRequest request, Action<GetUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			GetAccountData(request, a => a.m_publisherData, onSuccess, onError);
		}

		public static void UpdateUserPublisherData(UpdateUserDataRequest request, Action<UpdateUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			UpdateAccountData(request, a => a.m_publisherData, onSuccess, onError);
		}

		public static void GetUserPublisherReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			GetAccountData(request, a => a.m_publisherReadOnlyData, onSuccess, onError);
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> onSuccess, Action<PlayFabError> onError)
		{
			List<string> keys = request?.Keys == null ? null : new List<string>(request.Keys);
			PlayFabTitle.Call(true, () => new GetTitleDataResult { Data = PlayFabTitle.Select(PlayFabTitle.TitleData, keys) }, onSuccess, onError);
		}

		public static void GetPublisherData(GetPublisherDataRequest request, Action<GetPublisherDataResult> onSuccess, Action<PlayFabError> onError)
		{
			List<string> keys = request?.Keys == null ? null : new List<string>(request.Keys);
			PlayFabTitle.Call(true, () => new GetPublisherDataResult { Data = PlayFabTitle.Select(PlayFabTitle.PublisherData, keys) }, onSuccess, onError);
		}

		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> onSuccess, Action<PlayFabError> onError)
		{
			string functionName = request?.FunctionName;
			Dictionary<string, object> parameters = request?.FunctionParameter as Dictionary<string, object> ?? new Dictionary<string, object>();
			PlayFabTitle.Call(true, () => PlayFabTitle.RunCloudScript(functionName, parameters), onSuccess, onError);
		}

		public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> onSuccess, Action<PlayFabError> onError)
		{
			PlayFabTitle.Call(true, () => new GetFriendsListResult
			{
				Friends = PlayFabTitle.Current.m_friends.Select(friend => new FriendInfo { FriendPlayFabId = friend.Key, TitleDisplayName = friend.Value }).ToList()
			}, onSuccess, onError);
		}

		public static void GetTime(GetTimeRequest request, Action<GetTimeResult> onSuccess, Action<PlayFabError> onError)
		{
			PlayFabTitle.Call(true, () => new GetTimeResult { Time = PlayFabTitle.ServerTime }, onSuccess, onError);
		}

		static void GetAccountData(GetUserDataRequest request, Func<PlayFabTitle.Account, Dictionary<string, string>> store, Action<GetUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			List<string> keys = request?.Keys == null ? null : new List<string>(request.Keys);
			PlayFabTitle.Call(true, () =>
			{
				var data = new Dictionary<string, UserDataRecord>();
				foreach (KeyValuePair<string, string> pair in PlayFabTitle.Select(store(PlayFabTitle.Current), keys))
				{
					data[pair.Key] = new UserDataRecord { Value = pair.Value };
				}
				return new GetUserDataResult { Data = data };
			}, onSuccess, onError);
		}

		static void UpdateAccountData(UpdateUserDataRequest request, Func<PlayFabTitle.Account, Dictionary<string, string>> store, Action<UpdateUserDataResult> onSuccess, Action<PlayFabError> onError)
		{
			Dictionary<string, string> changes = request?.Data == null ? null : new Dictionary<string, string>(request.Data);
			PlayFabTitle.Call(true, () =>
			{
				if (changes == null)
				{
					throw PlayFabTitle.Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
				}
				PlayFabTitle.Merge(store(PlayFabTitle.Current), changes);
				PlayFabTitle.Save();
				return new UpdateUserDataResult();
			}, onSuccess, onError);
		}
	}

	public static class PlayFabEntityAPI
	{
		public static void GetFiles(GetFilesRequest request, Action<GetFilesResponse> onSuccess, Action<PlayFabError> onError)
		{
			string entityId = request?.Entity?.Id;
			PlayFabTitle.Call(true, () =>
			{
				if (string.IsNullOrEmpty(entityId))
				{
					throw PlayFabTitle.Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
				}
				return new GetFilesResponse { Metadata = PlayFabTitle.GetFiles(entityId) };
			}, onSuccess, onError);
		}
	}

	/// <summary>Stand-in only: what tests see of and set in the title.</summary>
	public static class PlayFabStandIn
	{
		/// <summary>When set, every call fails with ConnectionError. Starts as WAR_OFFLINE=1 says, and goes back to that on reset.</summary>
		public static bool Offline
		{
			get { return PlayFabTitle.Offline; }
			set { PlayFabTitle.Offline = value; }
		}

		/// <summary>The number of accounts on the server of the current data folder.</summary>
		public static int AccountCount
		{
			get { return PlayFabTitle.AccountCount; }
		}

		/// <summary>Sets (or, with null, removes) a title data key, after the seeding from Resources.</summary>
		public static void SetTitleData(string key, string value)
		{
			PlayFabTitle.SetTitleData(key, value);
		}

		/// <summary>The player's user data value for the key, or null.</summary>
		public static string GetUserData(string playFabId, string key)
		{
			return PlayFabTitle.Lookup(playFabId, a => a.m_userData, key);
		}

		/// <summary>The player's publisher read-only data value for the key (e.g. "GlobalBank"), or null.</summary>
		public static string GetPublisherReadOnlyData(string playFabId, string key)
		{
			return PlayFabTitle.Lookup(playFabId, a => a.m_publisherReadOnlyData, key);
		}

		/// <summary>Makes the other player a friend of the player's account.</summary>
		public static void AddFriend(string playFabId, string friendPlayFabId, string friendDisplayName)
		{
			PlayFabTitle.FindById(playFabId).m_friends[friendPlayFabId] = friendDisplayName;
			PlayFabTitle.Save();
		}

		/// <summary>Stores a file for the entity (replacing one of the same name), which GetFiles then lists.</summary>
		public static void SetEntityFile(string entityId, string fileName, string contents)
		{
			PlayFabTitle.SetEntityFile(entityId, fileName, contents);
		}
	}
}
