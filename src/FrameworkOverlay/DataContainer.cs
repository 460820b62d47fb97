using CoreFramework;
using CoreFramework.Json;
using System;
using System.Collections.Generic;

namespace FrameworkOverlay
{
    /// <summary>
    /// CLASS: Data container used for the server updates.
    /// </summary>
    public sealed class DataContainer
    {
        /// <summary>
        /// The data updated event.
        /// </summary>
        public event Action<bool> OnDataUpdated;

        /// <summary>
        /// The data updated success event.
        /// </summary>
        public event Action<Dictionary<string, object>> OnDataUpdatedSuccess;

        /// <summary>
        /// The data updated error event.
        /// </summary>
        public event Action OnDataUpdatedError;

        /// <summary>
        /// The upload data function.
        /// </summary>
        public Action<Action<bool>> UploadData;

        /// <summary>
        /// The retrieve data function.
        /// </summary>
        public Action<string, Action<Dictionary<string, object>>, Action> RetrieveData;

        /// <summary>
        /// The save data function.
        /// </summary>
        public Action SaveData;

        /// <summary>
        /// Flags for the sync state machine: m_updatingData guards the retrieve/upload pass,
        /// m_cachingData guards a cache refresh, m_cacheDirty asks for one, and m_requestedData is
        /// only reset here.
        /// </summary>
        public bool m_updatingData;
        public bool m_cachingData;
        public bool m_cacheDirty;
        public bool m_requestedData;

        /// <summary>
        /// Time between tries (cachingData and dirty cache).
        /// </summary>
        private readonly TimeSpan k_tryInterval = TimeSpan.FromSeconds(1f);

        /// <summary>
        /// The cached data.
        /// </summary>
        public Dictionary<string, object> m_cachedData = new Dictionary<string, object>();

        /// <summary>
        /// The cached updates.
        /// </summary>
        public Dictionary<string, object> m_pendingUpdates = new Dictionary<string, object>();

        /// <summary>
        /// The updates ready to go to the server.
        /// </summary>
        public Dictionary<string, object> m_serverUpdates = new Dictionary<string, object>();

        /// <summary>
        /// The last try date.
        /// </summary>
        public DateTime m_lastTry = DateTime.MinValue;

        /// <summary>
        /// The PlayFab player identifier.
        /// </summary>
        public string m_playerID = string.Empty;

        /// <summary>
        /// The file name identifiers.
        /// </summary>
        public string m_fileName = string.Empty;

        /// <summary>
        /// Update this instance.
        /// </summary>
        public void Update()
        {
            // Only one kind of work runs per tick: moving pending updates into the server queue,
            // or reconciling the queue with the server. A cache refresh runs only when no pending
            // batch was moved this tick.
            bool updatedData = false;
            // Pending updates take priority, so a reconcile never starts while local changes are
            // still unmerged.
            if ((UploadData != null) && (m_pendingUpdates.Count > 0) && (!m_updatingData))
            {
                updatedData = true;
                RequestServerUpdate();
            }
            else if ((UploadData != null) && (m_serverUpdates.Count > 0) && (!m_updatingData))
            {
                // Runs on the tick after pending updates were merged, because this branch is only
                // reached when the pending map is empty.
                UpdateData();
            }

            if (!updatedData)
            {
                // Retries are throttled: m_lastTry is set on error, so a failed refresh waits at
                // least k_tryInterval (1s) before the next. MinValue means a refresh can start at
                // once.
                if ((m_playerID != null) && (m_cacheDirty) && (!m_cachingData) && (m_lastTry + k_tryInterval < DateTime.Now))
                {
                    // Set before the call so the next Update does not start a second retrieve
                    // while this one is in flight.
                    m_cachingData = true;
                    RetrieveData.SafeInvoke(m_playerID, delegate (Dictionary<string, object> dictionary)
                    {
                        //Success
                        m_cachingData = false;
                        // CacheData resets m_lastTry and fires the one-shot success listeners
                        // before the save runs.
                        CacheData(dictionary);
                        SaveData.SafeInvoke();
                    }, delegate ()
                    {
                        //Error
                        m_cachingData = false;
                        TriggerError();
                    });
                }
            }
        }

        /// <summary>
        /// Adds the pending updates - typically before a save.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public void AddPendingUpdates(string key, Dictionary<string, object> value)
        {
            // A second update to the same key replaces the first before it is sent.
            m_pendingUpdates.AddOrUpdate(key, value);
            if (!m_updatingData)
            {
                // Merges at once when idle. During an upload the entry stays pending and Update
                // merges it once m_updatingData clears.
                RequestServerUpdate();
            }
        }

        /// <summary>
        /// Raises the validate event.
        /// </summary>
        public void Validate()
        {
            // Guards against null maps, which can come from loading saved state, before they are
            // used.
            if (m_cachedData == null)
            {
                m_cachedData = new Dictionary<string, object>();
            }

            if (m_serverUpdates == null)
            {
                m_serverUpdates = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Caches the data.
        /// </summary>
        /// <param name="dictionary">Dictionary.</param>
        public void CacheData(Dictionary<string, object> dictionary)
        {
            // Copied so later local merges do not change the caller's dictionary.
            m_cachedData = new Dictionary<string, object>(dictionary);
            m_lastTry = DateTime.MinValue;
            TriggerSuccess();
        }

        /// <summary>
        /// Triggers the success.
        /// </summary>
        public void TriggerSuccess()
        {
            m_cacheDirty = false;
            m_requestedData = false;

            // Success and error listeners are one-shot and mutually exclusive: the opposite list
            // is dropped, this list is cleared before it is invoked, so handlers that subscribe
            // again during the callback wait for the next result.
            OnDataUpdatedError = null;
            if (OnDataUpdatedSuccess != null)
            {
                Action<Dictionary<string, object>> callback = OnDataUpdatedSuccess.Invoke;
                OnDataUpdatedSuccess = null;
                callback(m_cachedData);
            }
        }

        /// <summary>
        /// Triggers the error.
        /// </summary>
        public void TriggerError()
        {
            m_requestedData = false;
            // Starts the retry delay checked in Update.
            m_lastTry = DateTime.Now;

            OnDataUpdatedSuccess = null;
            if (OnDataUpdatedError != null)
            {
                Action callback = OnDataUpdatedError.Invoke;
                OnDataUpdatedError = null;
                callback();
            }
        }

        /// <summary>
        /// Raises the clear event.
        /// </summary>
        public void Clear()
        {
            // The events are cleared too, so callers waiting on a retrieve are never called back
            // after a clear.
            m_cachedData.Clear();
            m_pendingUpdates.Clear();
            m_serverUpdates.Clear();

            m_lastTry = DateTime.MinValue;
            m_cacheDirty = false;
            m_cachingData = false;
            m_updatingData = false;
            m_requestedData = false;
            m_playerID = string.Empty;

            OnDataUpdatedSuccess = null;
            OnDataUpdatedError = null;
        }

        #region Private

        /// <summary>
        /// Requests the server update.
        /// </summary>
        private void RequestServerUpdate()
        {
            // Pending changes go into both the local cache, so reads see them at once, and the
            // server queue. The queue is kept until an upload succeeds.
            m_cachedData.AddOrUpdate(m_pendingUpdates);
            m_serverUpdates.AddOrUpdate(m_pendingUpdates);
            m_pendingUpdates.Clear();
            SaveData.SafeInvoke();
        }

        /// <summary>
        /// Updates the player data - server version can be incorrect due to an offline save.
        /// </summary>
        private void UpdateData()
        {
            // Held until OnDataUploaded, which blocks both new merges into the queue and new
            // reconcile passes.
            m_updatingData = true;
            RetrieveData.SafeInvoke(m_playerID, delegate (Dictionary<string, object> dictionary)
            {
                //Success
                RequestServerUpdate();
                // The server copy becomes the base, then local queued updates are layered on top,
                // so local changes win key by key.
                m_cachedData = new Dictionary<string, object>(dictionary);

                //Add our local updates along our cached data
                m_cachedData.AddOrUpdate(m_serverUpdates);

                //Check if our updates converts to the same server data or we should force an upload
                string cachedData = JsonWrapper.Serialize(m_cachedData);
                // Comparing serialised JSON skips the upload when the server already holds every
                // queued change. The comparison depends on key order in the serialiser's output.
                string recvData = JsonWrapper.Serialize(dictionary);
                if (cachedData != recvData)
                {
                    UploadData.SafeInvoke(delegate (bool success)
                    {
                        OnDataUploaded(success, true);
                    });
                }
                else
                {
                    // Nothing differs, so this is treated as an upload that succeeded and the
                    // queue is dropped.
                    OnDataUploaded(true, true);
                }
            }, delegate
            {
                //Error
                OnDataUploaded(false, false);
            });
        }

        /// <summary>
        /// Raises the data uploaded event.
        /// </summary>
        private void OnDataUploaded(bool success, bool clearUpdates)
        {
            m_updatingData = false;
            if (success)
            {
                // The queue is only dropped on success. On failure it is kept and retried on a
                // later Update.
                m_serverUpdates.Clear();
                SaveData.SafeInvoke();
            }

            OnDataUpdated.SafeInvoke(success);
            // OnDataUpdated is one-shot; listeners must subscribe again for each upload.
            OnDataUpdated = null;
        }

        #endregion
    }
}
