// Stand-in for the Facebook SDK (Facebook.Unity): it initialises, but sign-in is not available, so
// the player is never logged in.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		AccessToken AccessToken { get; }
	}

	public sealed class AccessToken
	{
		AccessToken() { }

		public string UserId { get; private set; }
	}

	public static class FB
	{
		const string k_loginError = "Facebook sign-in is not available";

		static bool s_initialized;

		static FB()
		{
			EngineLoop.AddResetHandler(() => s_initialized = false);
		}

		public static bool IsInitialized { get { return s_initialized; } }

		/// <summary>Initialised on the next frame, then the callback runs.</summary>
		public static void Init(InitDelegate onInitComplete)
		{
			EngineLoop.Post(() =>
			{
				s_initialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		/// <summary>Answers on the next frame with Error "Facebook sign-in is not available".</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			EngineLoop.Post(() =>
			{
				if (callback != null)
				{
					callback(new LoginResult(k_loginError));
				}
			});
		}

		public static void LogOut()
		{
		}

		sealed class LoginResult : ILoginResult
		{
			public LoginResult(string error)
			{
				Error = error;
			}

			public string Error { get; }
			public bool Cancelled { get { return false; } }
			public AccessToken AccessToken { get { return null; } }
		}
	}
}
