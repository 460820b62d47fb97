// Stand-in only: the in-memory PlayFab title behind PlayFabClientAPI and PlayFabEntityAPI. Accounts by custom
// ID with their four data stores, title data seeded from Resources "Server/TitleData", the two global bank cloud
// scripts and entity files (copies under the temp folder). Calls answer on the next frame; EngineLoop.Reset
// drops everything (but the title itself, when a test keeps it for the game's next start).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using PlayFab.ClientModels;
using PlayFab.EntityModels;

namespace PlayFab
{
	internal static class PlayFabTitle
	{
		internal sealed class Account
		{
			internal string m_customId;
			internal string m_playFabId;
			internal string m_entityId;
			internal string m_displayName;
			internal readonly Dictionary<string, string> m_userData = new Dictionary<string, string>();
			internal readonly Dictionary<string, string> m_readOnlyData = new Dictionary<string, string>();
			internal readonly Dictionary<string, string> m_publisherData = new Dictionary<string, string>();
			internal readonly Dictionary<string, string> m_publisherReadOnlyData = new Dictionary<string, string>();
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
		static readonly DateTime k_startTime = new DateTime(2018, 6, 1, 0, 0, 0, DateTimeKind.Utc);

		static readonly Dictionary<string, Account> s_accountsByCustomId = new Dictionary<string, Account>();
		static readonly Dictionary<string, Account> s_accountsById = new Dictionary<string, Account>();
		static readonly Dictionary<string, string> s_publisherData = new Dictionary<string, string>();
		static readonly Dictionary<string, Dictionary<string, GetFileMetadata>> s_files = new Dictionary<string, Dictionary<string, GetFileMetadata>>();
		static Dictionary<string, string> s_titleData;
		static Account s_current;
		static bool s_offline;
		static bool s_keepOnNextReset;
		static string s_fileFolder;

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

		internal static bool KeepOnNextReset
		{
			set { s_keepOnNextReset = value; }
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
			get { return s_accountsById.Count; }
		}

		internal static DateTime ServerTime
		{
			get { return k_startTime.AddSeconds(UnityEngine.Time.time); }
		}

		internal static Dictionary<string, string> TitleData
		{
			get
			{
				if (s_titleData == null)
				{
					s_titleData = SeedTitleData();
				}
				return s_titleData;
			}
		}

		internal static Dictionary<string, string> PublisherData
		{
			get { return s_publisherData; }
		}

		#region Calls

		/// <summary>Answers the call on the next frame: offline, not logged in, or what serve returns or fails with.</summary>
		internal static void Call<TResult>(string api, bool needsLogin, Func<TResult> serve, Action<TResult> onSuccess, Action<PlayFabError> onError)
		{
			UnityEngine.EngineLoop.Post(() => Answer(api, needsLogin, serve, onSuccess, onError));
		}

		static void Answer<TResult>(string api, bool needsLogin, Func<TResult> serve, Action<TResult> onSuccess, Action<PlayFabError> onError)
		{
			TResult result = default(TResult);
			PlayFabError error = null;
			if (s_offline)
			{
				error = MakeError(api, PlayFabErrorCode.ConnectionError, k_noConnection);
			}
			else if (needsLogin && s_current == null)
			{
				error = MakeError(api, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
			}
			else
			{
				try
				{
					result = serve();
				}
				catch (RequestFailed failure)
				{
					error = MakeError(api, failure.m_code, failure.Message);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
					error = MakeError(api, PlayFabErrorCode.ServiceUnavailable, "Internal server error");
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

		static PlayFabError MakeError(string api, PlayFabErrorCode code, string message)
		{
			return new PlayFabError { Error = code, ErrorMessage = message, m_apiEndpoint = api };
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
			if (!s_accountsByCustomId.TryGetValue(customId, out Account account))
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
				s_accountsByCustomId[customId] = account;
				s_accountsById[account.m_playFabId] = account;
				created = true;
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
				if (!s_accountsById.ContainsKey(id))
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
			if (playFabId == null || key == null || !s_accountsById.TryGetValue(playFabId, out Account account))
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

		/// <summary>The function parameter as a string-keyed dictionary (through System.Text.Json when it is not one).</summary>
		internal static Dictionary<string, object> ToDictionary(object parameter)
		{
			var result = new Dictionary<string, object>();
			if (parameter == null)
			{
				return result;
			}
			if (parameter is IDictionary<string, object> dictionary)
			{
				foreach (KeyValuePair<string, object> pair in dictionary)
				{
					result[pair.Key] = pair.Value;
				}
				return result;
			}
			JsonElement element;
			try
			{
				element = parameter is JsonElement given ? given : JsonSerializer.SerializeToElement(parameter, parameter.GetType());
			}
			catch (Exception)
			{
				return result;
			}
			if (element.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty property in element.EnumerateObject())
				{
					result[property.Name] = property.Value.Clone();
				}
			}
			return result;
		}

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
			return true;
		}

		static string ArgString(Dictionary<string, object> args, string key)
		{
			if (!args.TryGetValue(key, out object value) || value == null)
			{
				return null;
			}
			if (value is JsonElement element)
			{
				switch (element.ValueKind)
				{
					case JsonValueKind.String:
						return element.GetString();
					case JsonValueKind.Null:
					case JsonValueKind.Undefined:
						return null;
					default:
						return element.GetRawText();
				}
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		static bool ArgNumber(Dictionary<string, object> args, string key, out long number)
		{
			number = 0;
			if (!args.TryGetValue(key, out object value) || value == null)
			{
				return false;
			}
			double real;
			if (value is JsonElement element)
			{
				if (element.ValueKind == JsonValueKind.Number)
				{
					real = element.GetDouble();
				}
				else if (element.ValueKind != JsonValueKind.String || !double.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out real))
				{
					return false;
				}
			}
			else if (value is string text)
			{
				if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
				{
					return false;
				}
			}
			else if (value is IConvertible convertible)
			{
				try
				{
					real = convertible.ToDouble(CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			if (double.IsNaN(real) || double.IsInfinity(real))
			{
				return false;
			}
			number = (long)Math.Round(real);
			return true;
		}

		#endregion

		#region Entity files

		internal static Dictionary<string, GetFileMetadata> GetFiles(string entityId)
		{
			var metadata = new Dictionary<string, GetFileMetadata>();
			if (s_files.TryGetValue(entityId, out Dictionary<string, GetFileMetadata> files))
			{
				foreach (KeyValuePair<string, GetFileMetadata> pair in files)
				{
					GetFileMetadata file = pair.Value;
					metadata[pair.Key] = new GetFileMetadata { FileName = file.FileName, DownloadUrl = file.DownloadUrl, Checksum = file.Checksum, Size = file.Size };
				}
			}
			return metadata;
		}

		/// <summary>Writes a copy of the contents under the temp folder and records its file:// URL and quoted MD5.</summary>
		internal static void SetEntityFile(string entityId, string fileName, string contents)
		{
			if (string.IsNullOrEmpty(entityId))
			{
				throw new ArgumentException("An entity ID is needed", nameof(entityId));
			}
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentException("A file name is needed", nameof(fileName));
			}
			byte[] bytes = new UTF8Encoding(false).GetBytes(contents ?? string.Empty);
			string folder = Path.Combine(FileFolder, SafeName(entityId));
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, SafeName(fileName));
			File.WriteAllBytes(path, bytes);

			if (!s_files.TryGetValue(entityId, out Dictionary<string, GetFileMetadata> files))
			{
				files = new Dictionary<string, GetFileMetadata>();
				s_files[entityId] = files;
			}
			files[fileName] = new GetFileMetadata
			{
				FileName = fileName,
				DownloadUrl = new Uri(path).AbsoluteUri,
				Checksum = "\"" + Convert.ToHexStringLower(MD5.HashData(bytes)) + "\"",
				Size = bytes.Length
			};
		}

		static string FileFolder
		{
			get
			{
				if (s_fileFolder == null)
				{
					s_fileFolder = Path.Combine(Path.GetTempPath(), "war-playfab-" + Environment.ProcessId);
					AppDomain.CurrentDomain.ProcessExit += (sender, e) => DeleteFileFolder();
				}
				return s_fileFolder;
			}
		}

		static string SafeName(string name)
		{
			var safe = new StringBuilder(name.Length);
			char[] invalid = Path.GetInvalidFileNameChars();
			foreach (char c in name)
			{
				safe.Append(Array.IndexOf(invalid, c) >= 0 || c == '/' || c == '\\' ? '_' : c);
			}
			string result = safe.ToString();
			return result == "." || result == ".." ? "_" + result : result;
		}

		static void DeleteFileFolder()
		{
			try
			{
				if (s_fileFolder != null && Directory.Exists(s_fileFolder))
				{
					Directory.Delete(s_fileFolder, true);
				}
			}
			catch (Exception)
			{
				// A copy still open elsewhere stays until the next reset or the end of the process.
			}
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
			if (s_keepOnNextReset)
			{
				s_keepOnNextReset = false;
				return;
			}
			s_accountsByCustomId.Clear();
			s_accountsById.Clear();
			s_publisherData.Clear();
			s_files.Clear();
			s_titleData = null;
			DeleteFileFolder();
		}
	}
}
