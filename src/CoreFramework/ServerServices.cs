/*
 * Wraps server work as services: one polls PlayFab for its time to track whether the link is up,
 * one runs cloud scripts strictly one at a time, and one downloads text with a per-checksum memory
 * cache. A fourth walks a manifest and downloads each listed file through that cache, and a fifth
 * reads version and terms data from PlayFab title data through ServerDataService. The manifest
 * loader relies on WebRequestService being registered. Results come back through callbacks rather
 * than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Networking;

namespace CoreFramework
{
	/// <summary>
	/// Ordered from no answer to most urgent; each CheckVersion call reports exactly one of these.
	/// </summary>
	public enum VersionCheckResult
	{
		NoVersionFound,
		NoUpdateAvailable,
		UpdateSuggested,
		UpdateNeeded
	}

	/// <summary>
	/// Watches the link to the server by asking for its time while listening; OnConnectionChanged
	/// reports each change.
	/// </summary>
	public class ServerTimeService : Service
	{
		const float k_interval = 30f;

		Coroutine m_listening;
		/// <summary>
		/// Null until the first reply, so that reply raises OnConnectionChanged whichever way it
		/// goes; after that, only a flip between online and offline raises it.
		/// </summary>
		bool? m_online;

		public event Action<bool> OnConnectionChanged;

		/// <summary>Asks at once, then every k_interval seconds.</summary>
		public void StartListening()
		{
			// Stops any earlier loop before starting a new one, so repeated calls leave one poll
			// running instead of stacking them.
			m_listening.Stop();
			m_listening = GlobalDirector.ExecuteCoroutine(Listen());
		}

		IEnumerator Listen()
		{
			while (true)
			{
				// The wait starts when the request is sent, not when it answers, so a slow reply
				// can arrive after the next request has gone out.
				PlayFabClientAPI.GetTime(new GetTimeRequest(), result => SetOnline(true), error => SetOnline(false));
				yield return new WaitForSeconds(k_interval);
			}
		}

		void SetOnline(bool online)
		{
			if (m_online != online)
			{
				m_online = online;
				OnConnectionChanged.SafeInvoke(online);
			}
		}
	}

	/// <summary>Runs server scripts one after another; a result with no "success" counts as a success.</summary>
	public class CloudScriptService : Service
	{
		readonly Queue<Action> m_queue = new Queue<Action>();
		/// <summary>
		/// Set while a script is in flight; while it is set, new scripts only join the queue and
		/// wait.
		/// </summary>
		bool m_running;

		public void QueueCloudScript(string functionName, Dictionary<string, object> args, Action<Dictionary<string, object>> onSuccess, Action onError)
		{
			m_queue.Enqueue(() =>
			{
				var request = new ExecuteCloudScriptRequest { FunctionName = functionName, FunctionParameter = args };
				PlayFabClientAPI.ExecuteCloudScript(request, result =>
				{
					if (result.Error != null)
					{
						Debug.LogWarning("Cloud script " + functionName + ": " + result.Error.Message);
						onError.SafeInvoke();
					}
					else
					{
						onSuccess.SafeInvoke(JsonWrapper.AsDictionary(result.FunctionResult, true));
					}
					// Moving on only from inside the reply keeps scripts strictly serial: the next
					// request goes out once this one has answered, whether it failed or not.
					RunNext();
				}, error =>
				{
					onError.SafeInvoke();
					RunNext();
				});
			});
			if (!m_running)
			{
				RunNext();
			}
		}

		void RunNext()
		{
			// Clearing the flag when the queue runs dry lets the next QueueCloudScript call start
			// the chain again.
			m_running = m_queue.Count > 0;
			if (m_running)
			{
				m_queue.Dequeue()();
			}
		}
	}

	/// <summary>Downloads text; a file already fetched with the same checksum comes from memory.</summary>
	public class WebRequestService : Service
	{
		readonly Dictionary<string, string> m_cache = new Dictionary<string, string>();

		public void RequestText(string url, string checksum, Action<string> onSuccess, Action onError)
		{
			// The checksum is part of the key, so a new checksum for the same URL misses the cache
			// and downloads afresh; with no checksum the lookup is skipped and every call
			// downloads, though the text is still stored.
			string key = url + "#" + checksum;
			if (!string.IsNullOrEmpty(checksum) && m_cache.TryGetValue(key, out string cached))
			{
				onSuccess.SafeInvoke(cached);
				return;
			}
			UnityWebRequest request = UnityWebRequest.Get(url);
			request.SendWebRequest().completed += (AsyncOperation operation) =>
			{
				if (request.result == UnityWebRequest.Result.Success)
				{
					m_cache[key] = request.downloadHandler.text;
					onSuccess.SafeInvoke(request.downloadHandler.text);
				}
				else
				{
					Debug.LogWarning("Download failed: " + url + " " + request.error);
					onError.SafeInvoke();
				}
				// The text has already gone to the cache and the callback before the request is
				// disposed.
				request.Dispose();
			};
		}
	}

	/// <summary>
	/// Fetches the files that a manifest lists ({"Manifests": [{"URL": ..., "Checksum": ...}]}) into
	/// the web request cache.
	/// </summary>
	public class ResourceDownloaderService : Service
	{
		const string k_keyManifests = "Manifests";
		const string k_keyURL = "URL";
		const string k_keyChecksum = "Checksum";

		public void Initialise(Action onDone)
		{
			onDone.SafeInvoke();
		}

		public void LoadManifest(Dictionary<string, object> data, Action onDone)
		{
			List<object> entries = JsonWrapper.AsList<object>(JsonWrapper.GetValue(data, k_keyManifests));
			// Counts down once per finished download, success or failure alike, and calls onDone
			// on reaching zero; three entries start at 3 and the third callback brings it to 0.
			int remaining = entries.Count;
			Action next = () =>
			{
				if (--remaining <= 0)
				{
					onDone.SafeInvoke();
				}
			};
			// An empty list never reaches a download callback, so onDone is called here; the count
			// drops to -1, which still passes the check.
			if (remaining == 0)
			{
				next();
			}
			foreach (object entry in entries)
			{
				Dictionary<string, object> file = JsonWrapper.AsDictionary(entry, true);
				// A failed download counts the same as a success, so onDone comes once every entry
				// has answered either way.
				GlobalDirector.Service<WebRequestService>().RequestText(JsonWrapper.AsString(JsonWrapper.GetValue(file, k_keyURL)),
					JsonWrapper.AsString(JsonWrapper.GetValue(file, k_keyChecksum)), text => next(), next);
			}
		}
	}

	/// <summary>
	/// Compares this build with the server's title data "Version" {"Latest", "Minimum", "StoreURL"};
	/// the current terms version is in the title data "Legal" {"TermsVersion"}.
	/// </summary>
	public class VersionControlService : Service
	{
		const string k_keyVersion = "Version";
		const string k_keyLatest = "Latest";
		const string k_keyMinimum = "Minimum";
		const string k_keyStoreURL = "StoreURL";
		const string k_keyLegal = "Legal";
		const string k_keyTermsVersion = "TermsVersion";

		public string m_storeURL { get; private set; } = string.Empty;

		public void CheckVersion(Action<VersionCheckResult> callback)
		{
			// A failed title data fetch also reports NoVersionFound, the same as data lacking
			// "Latest".
			GlobalDirector.Service<ServerDataService>().RetrieveTitleData(k_keyVersion, (Dictionary<string, object> data) =>
			{
				// Without a "Latest" value nothing is compared and the store URL keeps its
				// previous value.
				if (!data.ContainsKey(k_keyLatest))
				{
					callback.SafeInvoke(VersionCheckResult.NoVersionFound);
					return;
				}
				m_storeURL = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(data, k_keyStoreURL, string.Empty));
				Version current = GameSettings.Instance().GetCurrentVersion();
				// A missing minimum reads as "0.0", so only the latest version can then ask for an
				// update.
				Version minimum = new Version(JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(data, k_keyMinimum, "0.0")));
				Version latest = new Version(JsonWrapper.AsString(data[k_keyLatest]));
				// Minimum is checked first, so a build below both is UpdateNeeded. With minimum
				// 1.0 and latest 1.3: current 0.9 gives UpdateNeeded, 1.2 gives UpdateSuggested,
				// 1.3 gives NoUpdateAvailable.
				callback.SafeInvoke(current < minimum ? VersionCheckResult.UpdateNeeded : current < latest ? VersionCheckResult.UpdateSuggested : VersionCheckResult.NoUpdateAvailable);
			}, () => callback.SafeInvoke(VersionCheckResult.NoVersionFound));
		}

		/// <summary>The server's terms version, 0 when it has none.</summary>
		public void CheckLegalVersion(Action<int> callback)
		{
			GlobalDirector.Service<ServerDataService>().RetrieveTitleData(k_keyLegal, (Dictionary<string, object> data) =>
			{
				// A missing key and a failed fetch both give 0.
				callback.SafeInvoke(JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(data, k_keyTermsVersion, 0)));
			}, () => callback.SafeInvoke(0));
		}
	}
}
