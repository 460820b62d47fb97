// Stand-in only: the PlayFab title behind PlayFabClientAPI and PlayFabEntityAPI. Accounts by custom ID with their
// three data stores and friends, title data seeded from Resources "Server/TitleData", the two global bank cloud scripts and
// entity files. Like a real server it outlives a start: it is read at its first call from k_fileName in the
// device's data folder (entity files beside it) and written there at each change. Calls answer on the next
// frame; EngineLoop.Reset forgets what was read, so a new data folder is a new, empty server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.EntityModels;

namespace PlayFab
{
	internal static class PlayFabTitle
	{
		internal sealed class Account
		{
			public string m_customId;
			public string m_playFabId;
			public string m_entityId;
			public string m_displayName;
			public Dictionary<string, string> m_userData = new Dictionary<string, string>();
			public Dictionary<string, string> m_publisherData = new Dictionary<string, string>();
			public Dictionary<string, string> m_publisherReadOnlyData = new Dictionary<string, string>();
			/// <summary>The friends' display names by PlayFab ID.</summary>
			public Dictionary<string, string> m_friends = new Dictionary<string, string>();
		}

		/// <summary>What the title holds, as its file keeps it (field names without their m_).</summary>
		sealed class Saved
		{
			public Dictionary<string, Account> m_accountsByCustomId = new Dictionary<string, Account>();
			public Dictionary<string, string> m_titleData;
			public Dictionary<string, string> m_publisherData = new Dictionary<string, string>();
			public Dictionary<string, Dictionary<string, GetFileMetadata>> m_files = new Dictionary<string, Dictionary<string, GetFileMetadata>>();
		}

		sealed class FieldNames : JsonNamingPolicy
		{
			public override string ConvertName(string name)
			{
				return JsonNamingPolicy.CamelCase.ConvertName(name.StartsWith("m_") ? name.Substring(2) : name);
			}
		}

		/// <summary>Thrown inside a call's handler to answer through onError.</summary>
		sealed class RequestFailed : Exception
		{
			internal readonly PlayFabErrorCode m_code;

			internal RequestFailed(PlayFabErrorCode code, string message) : base(message)
			{
				m_code = code;
			}
		}

		const string k_noConnection = "Cannot connect to destination host";
		const string k_titleDataAsset = "Server/TitleData";
		const string k_keyGlobalBank = "GlobalBank";
		const string k_fileName = "playfab-title.json";
		const string k_filesFolder = "playfab-files";
		static readonly JsonSerializerOptions k_fileOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, PropertyNamingPolicy = new FieldNames(), Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly DateTime k_startTime = new DateTime(2018, 6, 1, 0, 0, 0, DateTimeKind.Utc);

		static Saved s_saved;
		static string s_loadedFrom;
		static Account s_current;
		static bool s_offline;

		static PlayFabTitle()
		{
			s_offline = OfflineFromEnvironment();
			UnityEngine.EngineLoop.AddResetHandler(Reset);
		}

		internal static bool Offline
		{
			get { return s_offline; }
			set { s_offline = value; }
		}

		internal static bool IsLoggedIn
		{
			get { return s_current != null; }
		}

		internal static Account Current
		{
			get { return s_current; }
		}

		internal static int AccountCount
		{
			get { return Title.m_accountsByCustomId.Count; }
		}

		internal static DateTime ServerTime
		{
			get { return k_startTime.AddSeconds(UnityEngine.Time.time); }
		}

		internal static Dictionary<string, string> TitleData
		{
			get
			{
				if (Title.m_titleData == null)
				{
					Title.m_titleData = SeedTitleData();
				}
				return Title.m_titleData;
			}
		}

		internal static Dictionary<string, string> PublisherData
		{
			get { return Title.m_publisherData; }
		}

		/// <summary>The title of the current data folder, read from its file the first time.</summary>
		static Saved Title
		{
			get
			{
				string file = Path.Combine(UnityEngine.Application.persistentDataPath, k_fileName);
				if (s_saved == null || s_loadedFrom != file)
				{
					s_saved = File.Exists(file) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(file), k_fileOptions) : new Saved();
					s_loadedFrom = file;
				}
				return s_saved;
			}
		}

		/// <summary>Writes the title to its file, after a change.</summary>
		internal static void Save()
		{
			string json = JsonSerializer.Serialize(Title, k_fileOptions);
			File.WriteAllText(s_loadedFrom, json);
		}

		internal static Account FindById(string playFabId)
		{
			return Title.m_accountsByCustomId.Values.FirstOrDefault(a => a.m_playFabId == playFabId);
		}

		#region Calls

		/// <summary>Answers the call on the next frame: offline, not logged in, or what serve returns or fails with.</summary>
		internal static void Call<TResult>(bool needsLogin, Func<TResult> serve, Action<TResult> onSuccess, Action<PlayFabError> onError)
		{
			UnityEngine.EngineLoop.Post(() => Answer(needsLogin, serve, onSuccess, onError));
		}

		static void Answer<TResult>(bool needsLogin, Func<TResult> serve, Action<TResult> onSuccess, Action<PlayFabError> onError)
		{
			TResult result = default(TResult);
			PlayFabError error = null;
			if (s_offline)
			{
				error = MakeError(PlayFabErrorCode.ConnectionError, k_noConnection);
			}
			else if (needsLogin && s_current == null)
			{
				error = MakeError(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
			}
			else
			{
				try
				{
					result = serve();
				}
				catch (RequestFailed failure)
				{
					error = MakeError(failure.m_code, failure.Message);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
					error = MakeError(PlayFabErrorCode.ServiceUnavailable, "Internal server error");
				}
			}
			try
			{
				if (error == null)
				{
					onSuccess?.Invoke(result);
				}
				else
				{
					onError?.Invoke(error);
				}
			}
			catch (Exception e)
			{
				// As in Unity, an exception in a callback is logged and the frame goes on.
				UnityEngine.Debug.LogException(e);
			}
		}

		static PlayFabError MakeError(PlayFabErrorCode code, string message)
		{
			return new PlayFabError { Error = code, ErrorMessage = message };
		}

		internal static Exception Fail(PlayFabErrorCode code, string message)
		{
			return new RequestFailed(code, message);
		}

		#endregion

		#region Accounts and data

		internal static LoginResult Login(string customId, bool create)
		{
			if (string.IsNullOrEmpty(customId))
			{
				throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
			}
			bool created = false;
			if (!Title.m_accountsByCustomId.TryGetValue(customId, out Account account))
			{
				if (!create)
				{
					throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
				}
				account = new Account
				{
					m_customId = customId,
					m_playFabId = NewId("account:" + customId),
					m_entityId = NewId("title_player_account:" + customId)
				};
				Title.m_accountsByCustomId[customId] = account;
				created = true;
				Save();
			}
			s_current = account;
			return new LoginResult
			{
				PlayFabId = account.m_playFabId,
				NewlyCreated = created,
				EntityToken = new EntityTokenResponse
				{
					Entity = new EntityKey { Id = account.m_entityId, Type = EntityTypes.title_player_account }
				}
			};
		}

		/// <summary>16 upper-case hex digits taken from the seed's MD5, distinct from every account's.</summary>
		static string NewId(string seed)
		{
			for (int attempt = 0; ; attempt++)
			{
				byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(attempt == 0 ? seed : seed + "#" + attempt));
				string id = Convert.ToHexString(hash, 0, 8);
				if (FindById(id) == null)
				{
					return id;
				}
			}
		}

		/// <summary>A copy of the store, or of its entries for the keys (all of them when keys is null or empty).</summary>
		internal static Dictionary<string, string> Select(Dictionary<string, string> store, List<string> keys)
		{
			if (keys == null || keys.Count == 0)
			{
				return new Dictionary<string, string>(store);
			}
			var selected = new Dictionary<string, string>();
			foreach (string key in keys)
			{
				if (key != null && store.TryGetValue(key, out string value))
				{
					selected[key] = value;
				}
			}
			return selected;
		}

		/// <summary>Writes each change into the store; a null value removes its key.</summary>
		internal static void Merge(Dictionary<string, string> store, Dictionary<string, string> changes)
		{
			foreach (KeyValuePair<string, string> pair in changes)
			{
				if (pair.Value == null)
				{
					store.Remove(pair.Key);
				}
				else
				{
					store[pair.Key] = pair.Value;
				}
			}
		}

		internal static string Lookup(string playFabId, Func<Account, Dictionary<string, string>> store, string key)
		{
			Account account = playFabId == null || key == null ? null : FindById(playFabId);
			if (account == null)
			{
				return null;
			}
			return store(account).TryGetValue(key, out string value) ? value : null;
		}

		internal static void SetTitleData(string key, string value)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}
			Merge(TitleData, new Dictionary<string, string> { { key, value } });
			Save();
		}

		/// <summary>The title data from Resources: a JSON object whose string values are kept and other values stored as JSON text.</summary>
		static Dictionary<string, string> SeedTitleData()
		{
			var data = new Dictionary<string, string>();
			UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(k_titleDataAsset);
			if (asset == null || string.IsNullOrWhiteSpace(asset.text))
			{
				return data;
			}
			try
			{
				var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
				using (JsonDocument document = JsonDocument.Parse(asset.text, options))
				{
					if (document.RootElement.ValueKind != JsonValueKind.Object)
					{
						UnityEngine.Debug.LogError("PlayFab stand-in: " + k_titleDataAsset + " is not a JSON object");
						return data;
					}
					foreach (JsonProperty property in document.RootElement.EnumerateObject())
					{
						data[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
					}
				}
			}
			catch (JsonException e)
			{
				UnityEngine.Debug.LogError("PlayFab stand-in: " + k_titleDataAsset + " is not valid JSON: " + e.Message);
			}
			return data;
		}

		#endregion

		#region Cloud scripts

		internal static ExecuteCloudScriptResult RunCloudScript(string functionName, Dictionary<string, object> args)
		{
			bool success;
			switch (functionName)
			{
				case "alterGlobalCurrency":
					success = AlterGlobalCurrency(args);
					break;
				case "convertGlobalToLocalCurrency":
					success = ConvertGlobalToLocalCurrency(args);
					break;
				default:
					return new ExecuteCloudScriptResult
					{
						FunctionName = functionName,
						Error = new ScriptExecutionError
						{
							Error = PlayFabErrorCode.CloudScriptNotFound.ToString(),
							Message = "No function named " + functionName + " was found to execute"
						}
					};
			}
			return new ExecuteCloudScriptResult
			{
				FunctionName = functionName,
				FunctionResult = new Dictionary<string, object> { { "success", success } }
			};
		}

		/// <summary>{currencyID, amount}: adds amount to the player's global balance, unless that would go below 0.</summary>
		static bool AlterGlobalCurrency(Dictionary<string, object> args)
		{
			string currencyID = ArgString(args, "currencyID");
			if (string.IsNullOrEmpty(currencyID) || !ArgNumber(args, "amount", out long amount))
			{
				return false;
			}
			return ChangeGlobalBalance(currencyID, amount);
		}

		/// <summary>{globalCurrency, amount, amountConverted}: withdraws amount from the global bank; the client deposits the local currency.</summary>
		static bool ConvertGlobalToLocalCurrency(Dictionary<string, object> args)
		{
			string currencyID = ArgString(args, "globalCurrency");
			if (string.IsNullOrEmpty(currencyID) || !ArgNumber(args, "amount", out long amount) || amount < 0)
			{
				return false;
			}
			return ChangeGlobalBalance(currencyID, -amount);
		}

		static bool ChangeGlobalBalance(string currencyID, long change)
		{
			Dictionary<string, string> store = s_current.m_publisherReadOnlyData;
			JsonObject bank = null;
			if (store.TryGetValue(k_keyGlobalBank, out string json) && !string.IsNullOrEmpty(json))
			{
				try
				{
					bank = JsonNode.Parse(json) as JsonObject;
				}
				catch (JsonException)
				{
					bank = null;
				}
			}
			if (bank == null)
			{
				bank = new JsonObject();
			}
			long balance = 0;
			if (bank[currencyID] is JsonValue value)
			{
				if (value.TryGetValue(out long whole))
				{
					balance = whole;
				}
				else if (value.TryGetValue(out double real))
				{
					balance = (long)Math.Round(real);
				}
			}
			long next = balance + change;
			if (next < 0)
			{
				return false;
			}
			bank[currencyID] = next;
			store[k_keyGlobalBank] = bank.ToJsonString();
			Save();
			return true;
		}

		static string ArgString(Dictionary<string, object> args, string key)
		{
			return args.TryGetValue(key, out object value) ? value as string : null;
		}

		static bool ArgNumber(Dictionary<string, object> args, string key, out long number)
		{
			number = 0;
			if (!args.TryGetValue(key, out object value) || !(value is int || value is long))
			{
				return false;
			}
			number = Convert.ToInt64(value);
			return true;
		}

		#endregion

		#region Entity files

		internal static Dictionary<string, GetFileMetadata> GetFiles(string entityId)
		{
			var metadata = new Dictionary<string, GetFileMetadata>();
			if (Title.m_files.TryGetValue(entityId, out Dictionary<string, GetFileMetadata> files))
			{
				foreach (KeyValuePair<string, GetFileMetadata> pair in files)
				{
					GetFileMetadata file = pair.Value;
					metadata[pair.Key] = new GetFileMetadata { FileName = file.FileName, DownloadUrl = file.DownloadUrl, Checksum = file.Checksum, Size = file.Size };
				}
			}
			return metadata;
		}

		/// <summary>Writes a copy of the contents beside the title's file and records its file:// URL and quoted MD5.</summary>
		internal static void SetEntityFile(string entityId, string fileName, string contents)
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(contents ?? string.Empty);
			string folder = Path.Combine(UnityEngine.Application.persistentDataPath, k_filesFolder, entityId);
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, fileName);
			File.WriteAllBytes(path, bytes);

			if (!Title.m_files.TryGetValue(entityId, out Dictionary<string, GetFileMetadata> files))
			{
				files = new Dictionary<string, GetFileMetadata>();
				Title.m_files[entityId] = files;
			}
			files[fileName] = new GetFileMetadata
			{
				FileName = fileName,
				DownloadUrl = new Uri(path).AbsoluteUri,
				Checksum = "\"" + Convert.ToHexStringLower(MD5.HashData(bytes)) + "\"",
				Size = bytes.Length
			};
			Save();
		}

		#endregion

		static bool OfflineFromEnvironment()
		{
			return Environment.GetEnvironmentVariable("WAR_OFFLINE") == "1";
		}

		static void Reset()
		{
			s_current = null;
			s_offline = OfflineFromEnvironment();
			s_saved = null;
			s_loadedFrom = null;
		}
	}
}
