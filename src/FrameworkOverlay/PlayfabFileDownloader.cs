using PlayFab;
using PlayFab.EntityModels;

using UnityEngine;

using CoreFramework;
using CoreFramework.Json;

using System;
using System.Collections.Generic;

namespace FrameworkOverlay
{
    /// <summary>
    /// CLASS: PlayFab file downloader.
    /// </summary>
    public sealed class PlayfabFileDownloader
    {
		private string m_fileName = string.Empty;
		private EntityKey m_entityKey;
		private Action<Dictionary<string, object>> m_downloadSuccessCallback;
		private Action m_downloadErrorCallback;
		private WebRequestService m_webRequestService;

		public PlayfabFileDownloader(string entityID, EntityTypes entityType, string filename = "")
		{
			m_webRequestService = GlobalDirector.Service<WebRequestService>();

			m_fileName = filename;
			m_entityKey = new EntityKey
			{
				Id = entityID,
				Type = entityType
			};
		}

        /// <summary>
        /// Downloads the file data.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="callbackError">Callback error.</param>
		public void DownloadData(Action<Dictionary<string, object>> callback, Action callbackError)
		{
			m_downloadSuccessCallback = callback;
			m_downloadErrorCallback = callbackError;

			// Without an entity key the error callback runs at once, with no request made.
			if(m_entityKey != null)
			{
				PlayFabEntityAPI.GetFiles(new GetFilesRequest { Entity = m_entityKey }, OnGetFileMeta, (PlayFabError error) => 
				{ 
					Debug.LogError(error.ErrorMessage);
					m_downloadErrorCallback.SafeInvoke();
				});
			}
            else
            {
                m_downloadErrorCallback.SafeInvoke();
            }
		}

        #region Private

        /// <summary>
        /// Raises the get file meta event.
        /// </summary>
        /// <param name="result">Result.</param>
		private void OnGetFileMeta(GetFilesResponse result)
		{
			bool fileFound = false;
			// Only the first file in the metadata is downloaded. Any others are ignored.
			foreach (var eachFilePair in result.Metadata)
			{
				fileFound = true;
				GetActualFile(eachFilePair.Value);
				break;
			}

			if(!fileFound)
			{
				// An entity with no files counts as success with an empty dictionary, not as an
				// error.
				m_downloadSuccessCallback.SafeInvoke(new JsonDictionary());
			}
		}

        /// <summary>
        /// Gets the actual file.
        /// </summary>
        /// <param name="fileData">File data.</param>
		private void GetActualFile(GetFileMetadata fileData)
		{
			// The checksum is passed with its quote characters stripped.
			m_webRequestService.RequestText(fileData.DownloadUrl, fileData.Checksum.Replace("\"", string.Empty),
			(string stringData) => {
				// Parse failures are caught and sent to the error callback, so a bad file does not
				// throw out of the request callback; the success callback runs outside the catch.
				Dictionary<string, object> data;
				try
				{
					data = JsonWrapper.AsDictionary(JsonWrapper.Deserialize(stringData), true);
				}
				catch(Exception e)
				{
					Debug.LogError(e.Message);
					m_downloadErrorCallback.SafeInvoke();
					return;
				}
				m_downloadSuccessCallback.SafeInvoke(data);
			},
			() => { 
				Debug.LogError("GetActualFile - RequestText didn't work - " + m_fileName);
				m_downloadErrorCallback.SafeInvoke();
			}); 
		}

        #endregion
    }
}
