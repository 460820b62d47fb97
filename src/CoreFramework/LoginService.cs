/*
 * Picks an identity for the game server and signs in with it. The stored login type chooses
 * between this device's ID and a Facebook user ID obtained through FacebookService. LoginWithID
 * then sends that ID to PlayFab, creating the account when needed. Linking or logging out of
 * Facebook only changes the stored type and the Facebook session, which takes effect at the next
 * Login.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace CoreFramework
{
	public enum LoginAccountResult
	{
		NewAccount,
		ExistingAccount,
		FacebookFailed,
		NoConnection,
		DifferentAccount,
		WrongGameID
	}

	public enum LoginType
	{
		Device,
		Facebook
	}

	public enum FacebookLinkAccountResult
	{
		Linked,
		Failed
	}

	/// <summary>
	/// Signs the player in to the game server: by this device's ID, or through Facebook once the
	/// player chose it. The login type is kept in PlayerPrefs.
	/// </summary>
	public class LoginService : Service
	{
		const string k_keyLoginType = "LoginType";

		FacebookService m_facebookService;

		internal event Action OnLoggedIn;

		public string m_gameID { get; private set; } = string.Empty;
		public string m_playFabID { get; private set; } = string.Empty;

		public override void OnCompleteInitialisation()
		{
			// Fetched once all services exist. Before that, or when no FacebookService is
			// registered, it is null.
			m_facebookService = GlobalDirector.Service<FacebookService>();
		}

		public void SetGameID(string gameID)
		{
			m_gameID = gameID;
		}

		public void SetLoginType(LoginType loginType)
		{
			PlayerPrefs.SetInt(k_keyLoginType, (int)loginType);
		}

		public void Login(Action<LoginAccountResult> callback)
		{
			if (string.IsNullOrEmpty(m_gameID))
			{
				callback.SafeInvoke(LoginAccountResult.WrongGameID);
				return;
			}
			// The stored type defaults to Device when it was never set.
			if ((LoginType)PlayerPrefs.GetInt(k_keyLoginType, (int)LoginType.Device) == LoginType.Facebook)
			{
				m_facebookService.LogIn((bool success) =>
				{
					if (success)
					{
						// Facebook users get a prefixed ID, so user 123 signs in as Facebook_123,
						// kept apart from device IDs.
						LoginWithID("Facebook_" + m_facebookService.m_facebookID, callback);
					}
					else
					{
						callback.SafeInvoke(LoginAccountResult.FacebookFailed);
					}
				});
				return;
			}
			LoginWithID(SystemInfo.deviceUniqueIdentifier, callback);
		}

		void LoginWithID(string customID, Action<LoginAccountResult> callback)
		{
			// Set on every attempt, so a changed game ID applies to the next login.
			PlayFabSettings.TitleId = m_gameID;
			// CreateAccount turns an unknown ID into a new account, which is reported as
			// NewAccount.
			var request = new LoginWithCustomIDRequest { CustomId = customID, CreateAccount = true };
			PlayFabClientAPI.LoginWithCustomID(request, (LoginResult result) =>
			{
				m_playFabID = result.PlayFabId;
				OnLoggedIn.SafeInvoke();
				callback.SafeInvoke(result.NewlyCreated ? LoginAccountResult.NewAccount : LoginAccountResult.ExistingAccount);
			}, (PlayFabError error) =>
			{
				Debug.LogWarning("Login failed: " + error.ErrorMessage);
				// Every server error is reported as NoConnection, whatever its cause.
				callback.SafeInvoke(LoginAccountResult.NoConnection);
			});
		}

		public void LogoutFacebook()
		{
			m_facebookService.LogOut();
			// Resetting the type makes the next Login use the device ID again.
			SetLoginType(LoginType.Device);
		}

		/// <summary>Links the current account to the player's Facebook account.</summary>
		public void LinkFacebookAccount(Action<FacebookLinkAccountResult> callback, bool forceLink)
		{
			m_facebookService.LogIn((bool success) =>
			{
				if (success)
				{
					// Only a successful sign-in stores Facebook as the login type.
					SetLoginType(LoginType.Facebook);
				}
				callback.SafeInvoke(success ? FacebookLinkAccountResult.Linked : FacebookLinkAccountResult.Failed);
			});
		}

		public void ResetPlayFabID()
		{
			m_playFabID = string.Empty;
		}
	}

	/// <summary>The player's Facebook session; connected once the player has signed in.</summary>
	public class FacebookService : ConnectedService
	{
		static readonly List<string> k_readPermissions = new List<string> { "public_profile" };

		public string m_facebookID { get; private set; }

		internal void LogIn(Action<bool> callback)
		{
			if (!FB.IsInitialized)
			{
				// Initialises the SDK first, then retries the same login once initialisation calls
				// back.
				FB.Init(() => LogIn(callback));
				return;
			}
			FB.LogInWithReadPermissions(k_readPermissions, (ILoginResult result) =>
			{
				// Success needs no error, no cancellation and an access token; only then is the
				// user ID stored.
				bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.AccessToken != null;
				if (success)
				{
					m_facebookID = result.AccessToken.UserId;
					OnConnected();
				}
				callback.SafeInvoke(success);
			});
		}

		internal void LogOut()
		{
			FB.LogOut();
			m_facebookID = null;
			m_connected = false;
		}
	}
}
