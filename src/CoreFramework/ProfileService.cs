using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>One side of an account clash, as the player is shown it.</summary>
	public sealed class AccountClashData
	{
		public string m_displayName;
	}

	/// <summary>The player's entry for one of the studio's games in their global data.</summary>
	public sealed class GameDetailData : ISerializable
	{
		const string k_keyAchievements = "Achievements";

		public string m_gameID { get; set; } = string.Empty;
		public IEnumerable<int> m_achievementsUnlocked { get; private set; } = new List<int>();

		public object Serialize()
		{
			return new JsonDictionary { { k_keyAchievements, JsonWrapper.SerializeListOfTypes(m_achievementsUnlocked.ToList()) } };
		}

		public void Deserialize(object data)
		{
			m_achievementsUnlocked = JsonWrapper.AsList<int>(JsonWrapper.GetValue(JsonWrapper.AsDictionary(data, true), k_keyAchievements));
		}
	}

	public sealed class ProfileData
	{
		const string k_picturePathFormat = "Images/Profiles/{0}";

		public string m_displayName;
		public string m_pictureID = string.Empty;
		public IEnumerable<GameDetailData> m_gamesDetail = new List<GameDetailData>();

		public string GetDisplayName()
		{
			return m_displayName;
		}

		/// <summary>The picture, or null when there is none.</summary>
		public void RetrieveProfilePicture(Action<Sprite> callback)
		{
			callback.SafeInvoke(string.IsNullOrEmpty(m_pictureID) ? null : Resources.Load<Sprite>(string.Format(k_picturePathFormat, m_pictureID)));
		}
	}

	/// <summary>
	/// The signed-in player's profile: name and picture from the account, and their games from the
	/// global data. A player with no name set is called "Player" and the start of their ID.
	/// </summary>
	public class ProfileService : Service
	{
		const string k_defaultNameFormat = "Player {0}";
		const int k_defaultNameIDLength = 4;

		ProfileData m_profileData = new ProfileData();
		bool m_retrieved;

		public void RetrieveAccountInfo(Action<ProfileData> callback)
		{
			RetrieveAccountInfo(callback, false);
		}

		/// <summary>Read from the server once, or again when forced; the callback always comes.</summary>
		public void RetrieveAccountInfo(Action<ProfileData> callback, bool forceRefresh)
		{
			if (m_retrieved && !forceRefresh)
			{
				GlobalDirector.WaitForFrame(() => callback.SafeInvoke(m_profileData));
				return;
			}
			PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
			{
				m_retrieved = true;
				m_profileData.m_displayName = result.AccountInfo.TitleInfo?.DisplayName ?? DefaultName();
				RetrieveGames(callback);
			}, error => RetrieveGames(callback));
		}

		void RetrieveGames(Action<ProfileData> callback)
		{
			GlobalDirector.Service<ServerDataService>().RetrievePlayerGlobalData(data =>
			{
				m_profileData.m_gamesDetail = data.Select(pair =>
				{
					var game = new GameDetailData { m_gameID = pair.Key };
					game.Deserialize(pair.Value);
					return game;
				}).ToList();
				callback.SafeInvoke(m_profileData);
			}, () => callback.SafeInvoke(m_profileData));
		}

		public string GetDisplayName()
		{
			return m_profileData.GetDisplayName() ?? DefaultName();
		}

		static string DefaultName()
		{
			string id = GlobalDirector.Service<LoginService>().m_playFabID;
			return string.Format(k_defaultNameFormat, id.Substring(0, Math.Min(k_defaultNameIDLength, id.Length)));
		}

		public string GetProfilePictureID()
		{
			return m_profileData.m_pictureID;
		}
	}

	/// <summary>The friend challenge the lobby is asked to play, if any.</summary>
	public class MultiplayerService : Service
	{
		string m_friendChallengeID;
		ProfileData m_opponentProfile;

		public event Action<string> OnFriendChallenged;

		public bool IsFriendChallenge()
		{
			return !string.IsNullOrEmpty(m_friendChallengeID);
		}

		public string GetFriendChallengeID()
		{
			return m_friendChallengeID;
		}

		/// <summary>The challenged friend's profile, or null.</summary>
		public ProfileData GetOpponentProfile()
		{
			return m_opponentProfile;
		}

		/// <summary>Challenges the friend: the lobby then looks for their room, or makes one for them.</summary>
		public void ChallengeFriend(string friendID, ProfileData profile)
		{
			m_friendChallengeID = friendID;
			m_opponentProfile = profile;
			OnFriendChallenged.SafeInvoke(friendID);
		}

		public void ResetFriendChallenge()
		{
			m_friendChallengeID = null;
			m_opponentProfile = null;
		}
	}
}
