// Stand-in for UnityEngine.Networking.UnityWebRequest (GET only). The request is carried out at the start
// of the next frame: a file:// URL or an absolute path reads the file, http(s) goes through HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] m_data;

		internal DownloadHandler()
		{
		}

		public byte[] data { get { return m_data; } }
		public string text { get { return m_data == null ? "" : Encoding.UTF8.GetString(m_data); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError
		}

		const string k_cannotConnect = "Cannot connect to destination host";
		/// <summary>
		/// Every request times out after 5 seconds, whereas a Unity request has no timeout unless
		/// its timeout is set.
		/// </summary>
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		UnityWebRequestAsyncOperation m_operation;

		UnityWebRequest(string uri)
		{
			url = uri;
		}

		public string url { get; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		public Result result { get; private set; } = Result.InProgress;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public bool isDone { get; private set; }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri);
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_operation != null)
			{
				throw new InvalidOperationException("UnityWebRequest has already been sent");
			}
			m_operation = new UnityWebRequestAsyncOperation(this);
			EngineLoop.Post(() =>
			{
				Perform();
				isDone = true;
				m_operation.Complete();
			});
			return m_operation;
		}

		/// <summary>Nothing is held open between frames, so there is nothing to release.</summary>
		public void Dispose()
		{
		}

		void Perform()
		{
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
				{
					ReadFile(uri.LocalPath);
				}
				else
				{
					Fail(Result.ConnectionError, k_cannotConnect);
				}
			}
			else if (url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
			{
				Download();
			}
			else if (url != null && Path.IsPathRooted(url))
			{
				ReadFile(url);
			}
			else
			{
				Fail(Result.ConnectionError, k_cannotConnect);
			}
		}

		void ReadFile(string path)
		{
			if (!File.Exists(path))
			{
				Fail(Result.ConnectionError, k_cannotConnect);
				return;
			}
			downloadHandler.m_data = File.ReadAllBytes(path);
			responseCode = 200;
			result = Result.Success;
		}

		/// <summary>
		/// Send blocks until the response arrives or the timeout fires, so the frame that runs the
		/// posted action stalls for that time; Unity downloads in the background while frames go
		/// on.
		/// </summary>
		void Download()
		{
			try
			{
				using (var request = new HttpRequestMessage(HttpMethod.Get, url))
				using (HttpResponseMessage response = s_client.Send(request))
				using (var body = new MemoryStream())
				{
					response.Content.ReadAsStream().CopyTo(body);
					downloadHandler.m_data = body.ToArray();
					responseCode = (long)response.StatusCode;
					if (responseCode >= 400)
					{
						result = Result.ProtocolError;
						error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
					}
					else
					{
						result = Result.Success;
					}
				}
			}
			catch (TaskCanceledException)
			{
				Fail(Result.ConnectionError, "Request timeout");
			}
			catch (Exception e) when (e is HttpRequestException || e is IOException || e is InvalidOperationException || e is FormatException)
			{
				Fail(Result.ConnectionError, k_cannotConnect);
			}
		}

		void Fail(Result failure, string message)
		{
			downloadHandler.m_data = new byte[0];
			result = failure;
			error = message;
		}
	}
}
