// Stand-in for the PlayFab SDK's client models: the requests and results of the client calls the framework makes.
using System;
using System.Collections.Generic;
using PlayFab.EntityModels;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest
	{
		public string CustomId { get; set; }
		public bool? CreateAccount { get; set; }
	}

	public class LoginResult
	{
		public string PlayFabId { get; set; }
		public bool NewlyCreated { get; set; }
		public EntityTokenResponse EntityToken { get; set; }
	}

	public class EntityTokenResponse
	{
		/// <summary>The player's title_player_account entity.</summary>
		public EntityKey Entity { get; set; }
	}

	public class GetAccountInfoRequest
	{
	}

	public class GetAccountInfoResult
	{
		public UserAccountInfo AccountInfo { get; set; }
	}

	public class UserAccountInfo
	{
		public string PlayFabId { get; set; }
		public UserTitleInfo TitleInfo { get; set; }
	}

	public class UserTitleInfo
	{
		public string DisplayName { get; set; }
	}

	public class GetUserDataRequest
	{
		/// <summary>The keys to read; null or empty reads every key.</summary>
		public List<string> Keys { get; set; }
	}

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data { get; set; }
	}

	public class UserDataRecord
	{
		public string Value { get; set; }
	}

	public class UpdateUserDataRequest
	{
		/// <summary>The keys to write; a null value removes its key.</summary>
		public Dictionary<string, string> Data { get; set; }
	}

	public class UpdateUserDataResult
	{
	}

	public class GetTitleDataRequest
	{
		public List<string> Keys { get; set; }
	}

	public class GetTitleDataResult
	{
		public Dictionary<string, string> Data { get; set; }
	}

	public class GetPublisherDataRequest
	{
		public List<string> Keys { get; set; }
	}

	public class GetPublisherDataResult
	{
		public Dictionary<string, string> Data { get; set; }
	}

	public class ExecuteCloudScriptRequest
	{
		public string FunctionName { get; set; }
		public object FunctionParameter { get; set; }
	}

	public class ExecuteCloudScriptResult
	{
		public string FunctionName { get; set; }
		public object FunctionResult { get; set; }
		/// <summary>Set when the script could not run; null on success.</summary>
		public ScriptExecutionError Error { get; set; }
	}

	public class ScriptExecutionError
	{
		public string Error { get; set; }
		public string Message { get; set; }
	}

	public class GetFriendsListRequest
	{
	}

	public class GetFriendsListResult
	{
		public List<FriendInfo> Friends { get; set; }
	}

	public class FriendInfo
	{
		public string FriendPlayFabId { get; set; }
		public string TitleDisplayName { get; set; }
	}

	public class GetTimeRequest
	{
	}

	public class GetTimeResult
	{
		/// <summary>The server time, UTC.</summary>
		public DateTime Time { get; set; }
	}
}
