using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;
using FrameworkOverlay;
using PlayFab;
using PlayFab.ClientModels;

namespace CoreFramework
{
	/// <summary>
	/// The server's data, each store behind a DataContainer cache: the player's user data, the
	/// player's global data (shared by the studio's games), the title data and the publisher data.
	/// A store is read from the server once per login and then from its cache; offline, reads come
	/// from the cache, which is saved locally with the updates not yet uploaded. Values are JSON.
	/// </summary>
	public class ServerDataService : Service, ISavable
	{
		const string k_keyGlobalBank = "GlobalBank";
		const string k_keyCached = "Cached";
		const string k_keyUpdates = "Updates";

		readonly DataContainer m_userData = new DataContainer();
		readonly DataContainer m_globalData = new DataContainer();
		readonly DataContainer m_titleData = new DataContainer();
		readonly DataContainer m_publisherData = new DataContainer();
		readonly HashSet<DataContainer> m_fetched = new HashSet<DataContainer>();

		LoginService m_loginService;

		public ServerDataService()
		{
			m_userData.RetrieveData = (id, onSuccess, onError) => PlayFabClientAPI.GetUserData(new GetUserDataRequest(), result => onSuccess(Parse(result.Data)), error => onError());
			m_userData.UploadData = callback => PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = Unparse(m_userData.m_serverUpdates) }, result => callback(true), error => callback(false));
			m_globalData.RetrieveData = (id, onSuccess, onError) => PlayFabClientAPI.GetUserPublisherData(new GetUserDataRequest(), result => onSuccess(Parse(result.Data)), error => onError());
			m_globalData.UploadData = callback => PlayFabClientAPI.UpdateUserPublisherData(new UpdateUserDataRequest { Data = Unparse(m_globalData.m_serverUpdates) }, result => callback(true), error => callback(false));
			m_titleData.RetrieveData = (id, onSuccess, onError) => PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), result => onSuccess(Parse(result.Data)), error => onError());
			m_publisherData.RetrieveData = (id, onSuccess, onError) => PlayFabClientAPI.GetPublisherData(new GetPublisherDataRequest(), result => onSuccess(Parse(result.Data)), error => onError());
			foreach (DataContainer container in Containers)
			{
				container.SaveData = this.Save;
			}
		}

		/// <summary>Each store with the name its cache is saved under.</summary>
		(string, DataContainer)[] Stores
		{
			get { return new[] { ("User", m_userData), ("Global", m_globalData), ("Title", m_titleData), ("Publisher", m_publisherData) }; }
		}

		IEnumerable<DataContainer> Containers
		{
			get { return Stores.Select(store => store.Item2); }
		}

		public override void OnCompleteInitialisation()
		{
			m_loginService = GlobalDirector.Service<LoginService>();
			m_loginService.OnLoggedIn += OnLoggedIn;
			this.RegisterCaching();
		}

		public override void ServiceUpdate()
		{
			if (PlayFabClientAPI.IsClientLoggedIn())
			{
				foreach (DataContainer container in Containers)
				{
					container.Update();
				}
			}
		}

		/// <summary>Each login reads every store from the server again.</summary>
		void OnLoggedIn()
		{
			m_fetched.Clear();
			foreach (DataContainer container in Containers)
			{
				container.m_playerID = m_loginService.m_playFabID;
			}
		}

		public void SetTitleCacheDirty()
		{
			m_fetched.Remove(m_titleData);
		}

		public void SetPublisherCacheDirty()
		{
			m_fetched.Remove(m_publisherData);
		}

		/// <summary>The value under the key; an empty dictionary when there is none.</summary>
		public void RetrievePlayerUserData(string key, Action<Dictionary<string, object>> onSuccess, Action onError = null)
		{
			Retrieve(m_userData, data => onSuccess.SafeInvoke(JsonWrapper.AsDictionary(JsonWrapper.GetValue(data, key), true)), onError);
		}

		/// <summary>Every game's entry in the player's global data, by game ID.</summary>
		public void RetrievePlayerGlobalData(Action<Dictionary<string, object>> onSuccess, Action onError)
		{
			Retrieve(m_globalData, onSuccess, onError);
		}

		public void RetrieveTitleData(string key, Action<Dictionary<string, object>> onSuccess, Action onError)
		{
			Retrieve(m_titleData, data => onSuccess.SafeInvoke(JsonWrapper.AsDictionary(JsonWrapper.GetValue(data, key), true)), onError);
		}

		public void RetrievePublisherData(string key, Action<Dictionary<string, object>> onSuccess, Action onError)
		{
			Retrieve(m_publisherData, data => onSuccess.SafeInvoke(JsonWrapper.AsDictionary(JsonWrapper.GetValue(data, key), true)), onError);
		}

		/// <summary>The player's balances of the studio's shared currencies, always read from the server.</summary>
		public void RetrievePlayerGlobalBank(Action<Dictionary<string, object>> onSuccess, Action onError = null)
		{
			var request = new GetUserDataRequest { Keys = new List<string> { k_keyGlobalBank } };
			PlayFabClientAPI.GetUserPublisherReadOnlyData(request, result =>
			{
				onSuccess.SafeInvoke(JsonWrapper.AsDictionary(JsonWrapper.GetValue(Parse(result.Data), k_keyGlobalBank), true));
			}, error => onError.SafeInvoke());
		}

		public void UpdateUserData(string key, Dictionary<string, object> data, Action<bool> callback = null)
		{
			m_userData.OnDataUpdated += callback;
			m_userData.AddPendingUpdates(key, data);
		}

		public void UpdateGlobalData(string gameID, Dictionary<string, object> data, Action<bool> callback)
		{
			m_globalData.OnDataUpdated += callback;
			m_globalData.AddPendingUpdates(gameID, data);
		}

		/// <summary>Sets up the player's account for the studio's shared data; done once logged in.</summary>
		public void InitialisePolicy(Action<bool> callback)
		{
			GlobalDirector.WaitForFrame(() => callback.SafeInvoke(PlayFabClientAPI.IsClientLoggedIn()));
		}

		/// <summary>
		/// The accounts behind a clash: this device's and the one linked to the player's Facebook
		/// account, which is known only through a Facebook session.
		/// </summary>
		public void RequestClashingAccountsData(Action<AccountClashData, AccountClashData> onSuccess, Action onError)
		{
			FacebookService facebookService = GlobalDirector.Service<FacebookService>();
			if (string.IsNullOrEmpty(facebookService.m_facebookID))
			{
				GlobalDirector.WaitForFrame(onError);
				return;
			}
			PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
			{
				var current = new AccountClashData { m_displayName = result.AccountInfo.TitleInfo?.DisplayName ?? result.AccountInfo.PlayFabId };
				var other = new AccountClashData { m_displayName = facebookService.m_facebookID };
				onSuccess.SafeInvoke(current, other);
			}, error => onError.SafeInvoke());
		}

		public void ClearCachedData()
		{
			foreach (DataContainer container in Containers)
			{
				container.Clear();
			}
			m_fetched.Clear();
			this.Save();
		}

		/// <summary>
		/// From the server once per login, unless local updates are still waiting to go up (then the
		/// cache, which holds them, is the newer copy); offline from the cache.
		/// </summary>
		void Retrieve(DataContainer container, Action<Dictionary<string, object>> onSuccess, Action onError)
		{
			if (!PlayFabClientAPI.IsClientLoggedIn() || m_fetched.Contains(container) || container.m_serverUpdates.Count > 0 || container.m_pendingUpdates.Count > 0)
			{
				GlobalDirector.WaitForFrame(() => onSuccess.SafeInvoke(container.m_cachedData));
				return;
			}
			container.OnDataUpdatedSuccess += data =>
			{
				m_fetched.Add(container);
				onSuccess.SafeInvoke(data);
			};
			container.OnDataUpdatedError += onError;
			container.m_cacheDirty = true;
		}

		static Dictionary<string, object> Parse(Dictionary<string, UserDataRecord> data)
		{
			return Parse(data?.ToDictionary(pair => pair.Key, pair => pair.Value.Value));
		}

		static Dictionary<string, object> Parse(Dictionary<string, string> data)
		{
			var parsed = new JsonDictionary();
			foreach (KeyValuePair<string, string> pair in data ?? new Dictionary<string, string>())
			{
				try
				{
					parsed[pair.Key] = JsonWrapper.Deserialize(pair.Value);
				}
				catch (Exception)
				{
					parsed[pair.Key] = pair.Value;
				}
			}
			return parsed;
		}

		static Dictionary<string, string> Unparse(Dictionary<string, object> data)
		{
			return data.ToDictionary(pair => pair.Key, pair => JsonWrapper.Serialize(pair.Value));
		}

		public object Serialize()
		{
			var data = new JsonDictionary();
			foreach (var store in Stores)
			{
				data[store.Item1] = new JsonDictionary { { k_keyCached, store.Item2.m_cachedData }, { k_keyUpdates, store.Item2.m_serverUpdates } };
			}
			return data;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data, true);
			foreach (var store in Stores)
			{
				if (m_fetched.Contains(store.Item2))
				{
					continue;
				}
				Dictionary<string, object> saved = JsonWrapper.AsDictionary(JsonWrapper.GetValue(dictionary, store.Item1), true);
				store.Item2.m_cachedData = JsonWrapper.AsDictionary(JsonWrapper.GetValue(saved, k_keyCached), true);
				store.Item2.m_serverUpdates = JsonWrapper.AsDictionary(JsonWrapper.GetValue(saved, k_keyUpdates), true);
				store.Item2.Validate();
			}
		}
	}
}
