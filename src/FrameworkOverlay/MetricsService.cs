using System.Collections.Generic;

using CoreFramework;

namespace FrameworkOverlay
{
    /// <summary>
    /// CLASS: Service that records metrics - This one is for GameAnalytics SDK.
    /// </summary>
    public sealed class MetricsService : Service
    {
        private LoginService m_loginService;
        private FacebookService m_facebookService;
        private ConnectionService m_connectionService;

        /// <summary>
        /// If initialised it cannot register currencies, item types and acquisition types anymore.
        /// </summary>
        private bool m_initialised = false;

        /// <summary>
        /// These defaults are pushed into the GameAnalytics settings by DefineCustomData. Register*
        /// calls only count if made before that runs.
        /// </summary>
        private List<string> m_registeredCurrencies = new List<string>()
        {
            "credits",
            "AP"
        };

        private List<string> m_registeredItems = new List<string>()
        {
            MetricsIdentifiers.k_typeAchievement,
            MetricsIdentifiers.k_typeConversion,
            MetricsIdentifiers.k_typeGameplay,
            MetricsIdentifiers.k_typePurchase,
            MetricsIdentifiers.k_typeReward
        };

        private List<string> m_registeredAcquisition = new List<string>()
        {
            MetricsIdentifiers.k_acquisitionAdWords,
            MetricsIdentifiers.k_acquisitionAppLike,
            MetricsIdentifiers.k_acquisitionFacebook
        };

        /// <summary>
        /// Sets the references and subscribes to necessary events (if any).
        /// </summary>
        public override void OnCompleteInitialisation ()
        {
            // Must run before Initialize in the connected callback, since the SDK reads these
            // settings lists when it starts.
            DefineCustomData();

            m_facebookService = GlobalDirector.Service<FacebookService>();
            m_facebookService.CallWhenConnected(delegate ()
            {
                GameAnalyticsSDK.GameAnalytics.SetFacebookId(m_facebookService.m_facebookID);
            });

            LegalService legalService = GlobalDirector.Service<LegalService>();
            m_loginService = GlobalDirector.Service<LoginService>();
            m_connectionService = GlobalDirector.Service<ConnectionService>();
            m_connectionService.CallWhenConnected(delegate ()
            {
                string userID = m_loginService.m_playFabID;
                // The PlayFab ID is only sent as the custom user ID when personalised ads were
                // accepted; otherwise it is sent empty.
                if (!legalService.PersonalisedAdsEnabled)
                {
                    userID = string.Empty;
                }
                GameAnalyticsSDK.GameAnalytics.RefreshCustomData();
                GameAnalyticsSDK.GameAnalytics.SetCustomId(userID);
                GameAnalyticsSDK.GameAnalytics.Initialize();
                m_initialised = true;
            });
        }

        /// <summary>
        /// Registers the currency.
        /// </summary>
        /// <param name="currency">Currency.</param>
        public void RegisterCurrency(string currency)
        {
            // The item is still added after initialisation but never reaches the SDK, because
            // DefineCustomData has already run.
            m_registeredCurrencies.Add(currency);
            if (m_initialised)
            {
                UnityEngine.Debug.LogWarning("GameAnalytics is already initialised. The currency won't be added: " + currency);
            }
        }

        /// <summary>
        /// Registers the type of the item.
        /// </summary>
        /// <param name="itemType">Item type.</param>
        public void RegisterItemType(string itemType)
        {
            m_registeredItems.Add(itemType);
            if (m_initialised)
            {
                UnityEngine.Debug.LogWarning("GameAnalytics is already initialised. The item won't be added: " + itemType);
            }
        }

        /// <summary>
        /// Registers the type of the acquisition.
        /// </summary>
        /// <param name="acquisitionType">Acquisition type.</param>
        public void RegisterAcquisitionType(string acquisitionType)
        {
            m_registeredAcquisition.Add(acquisitionType);
            if (m_initialised)
            {
                UnityEngine.Debug.LogWarning("GameAnalytics is already initialised. The acquisition type won't be added: " + acquisitionType);
            }
        }

        /// <summary>
        /// Sets the type of the acquisition - should set it once only.
        /// </summary>
        /// <param name="acquisitionType">Acquisition type.</param>
        public void SetAcquisitionType(string acquisitionType)
        {
            if (!string.IsNullOrEmpty(acquisitionType))
            {
                GameAnalyticsSDK.GameAnalytics.SetCustomDimension01(acquisitionType);
            }
        }

        /// <summary>
        /// Logs the event.
        /// </summary>
        /// <param name="eventID">Event identifier.</param>
        public void LogEvent(string eventID)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventID);
        }

        /// <summary>
        /// Logs the event with sub events (max 3 params).
        /// </summary>
        /// <param name="eventID">Event identifier.</param>
        /// <param name="subEvents">Sub events.</param>
        public void LogEvent(string eventID, params string[] subEvents)
        {
            // Too many params only trigger a warning. Every param is still joined, e.g.
            // ("a","b","c") becomes "eventID:a:b:c".
            if (subEvents.Length > 3)
            {
                UnityEngine.Debug.LogWarning("There are too many params for this event. Please send 3 params max.");
            }
            for (int i = 0; i < subEvents.Length; ++i)
            {
                eventID = string.Format("{0}:{1}", eventID, subEvents[i]);
            }
            LogEvent(eventID);
        }

        /// <summary>
        /// Logs the sink type event - For spending.
        /// </summary>
        /// <param name="currencyID">Currency ID.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Category.</param>
        /// <param name="itemID">Item ID.</param>
        public void LogSinkEvent(string currencyID, int amount, string itemType, string itemID)
        {
            LogResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, currencyID, amount, itemType, itemID);
        }

        /// <summary>
        /// Logs sink event for credits.
        /// </summary>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Category.</param>
        /// <param name="itemID">Item ID.</param>
        public void LogSinkCreditsEvent(int amount, string itemType, string itemID)
        {
            LogSinkEvent("credits", amount, itemType, itemID);
        }

        /// <summary>
        /// Logs sink event for AP.
        /// </summary>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Category.</param>
        /// <param name="itemID">Item ID.</param>
        public void LogSinkAPEvent(int amount, string itemType, string itemID)
        {
            LogSinkEvent("AP", amount, itemType, itemID);
        }

        /// <summary>
        /// Logs the source type event - For earnings.
        /// </summary>
        /// <param name="currencyID">Currency ID.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Category.</param>
        /// <param name="itemID">Item ID.</param>
        public void LogSourceEvent(string currencyID, int amount, string itemType, string itemID)
        {
            LogResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, currencyID, amount, itemType, itemID);
        }
        /// <summary>
        /// Logs source event for credits.
        /// </summary>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Category.</param>
        /// <param name="itemID">Item ID.</param>
        public void LogSourceCreditsEvent(int amount, string itemType, string itemID)
        {
            LogSourceEvent("credits", amount, itemType, itemID);
        }

        /// <summary>
        /// Logs source event for AP.
        /// </summary>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Category.</param>
        /// <param name="itemID">Item ID.</param>
        public void LogSourceAPEvent(int amount, string itemType, string itemID)
        {
            LogSourceEvent("AP", amount, itemType, itemID);
        }

        /// <summary>
        /// Logs event progress start.
        /// </summary>
        /// <param name="progress">Progress.</param>
        public void LogProgressStartEvent(params string[] progress)
        {
            LogProgressEvent(GameAnalyticsSDK.GAProgressionStatus.Start, progress);
        }

        /// <summary>
        /// Logs event progress complete.
        /// </summary>
        /// <param name="progress">Progress.</param>
        public void LogProgressCompleteEvent(params string[] progress)
        {
            LogProgressEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, progress);
        }

        /// <summary>
        /// Logs event progress fail.
        /// </summary>
        /// <param name="progress">Progress.</param>
        public void LogProgressFailEvent(params string[] progress)
        {
            LogProgressEvent(GameAnalyticsSDK.GAProgressionStatus.Fail, progress);
        }

        /// <summary>
        /// Logs the purchase event. receipt and signature only for android.
        /// </summary>
        /// <param name="currency">Currency.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Item type.</param>
        /// <param name="itemID">Item ID.</param>
        /// <param name="where">Where.</param>
        /// <param name="receipt">Receipt.</param>
        /// <param name="signature">Signature.</param>
        public void LogPurchaseEvent(string currency, int amount, string itemType, string itemID, string where, string receipt = "", string signature = "")
        {
            // A non-empty receipt and signature select the Google Play business event. Null is not
            // equal to string.Empty, so a null argument also takes this path.
            if (receipt != string.Empty && signature != string.Empty)
            {
                GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(currency, amount, itemType, itemID, where, receipt, signature);
            }
            else
            {
                GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(currency, amount, itemType, itemID, where);
            }

        }

        #region Private

        /// <summary>
        /// Defines the custom metrics data.
        /// </summary>
        private void DefineCustomData()
        {
            foreach (string item in m_registeredCurrencies)
            {
                GameAnalyticsSDK.GameAnalytics.SettingsGA.ResourceCurrencies.AddUnique(item);
            }

            foreach (string item in m_registeredItems)
            {
                GameAnalyticsSDK.GameAnalytics.SettingsGA.ResourceItemTypes.AddUnique(item);
            }

            foreach (string item in m_registeredAcquisition)
            {
                GameAnalyticsSDK.GameAnalytics.SettingsGA.CustomDimensions01.AddUnique(item);
            }
        }

        /// <summary>
        /// Logs the resource event.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="currencyID">Currency ID.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="itemType">Item type.</param>
        /// <param name="itemID">Item identifier.</param>
        private void LogResourceEvent(GameAnalyticsSDK.GAResourceFlowType type, string currencyID, int amount, string itemType, string itemID)
        {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(type, currencyID, amount, itemType, itemID);
        }

        /// <summary>
        /// Logs event progress.
        /// </summary>
        /// <param name="status">Status.</param>
        /// <param name="progress">Progress.</param>
        private void LogProgressEvent(GameAnalyticsSDK.GAProgressionStatus status, params string[] progress)
        {
            // A warning only. Entries after the third are ignored, because the loop fills exactly
            // four slots and only the first three are sent.
            if (progress.Length > 3)
            {
                UnityEngine.Debug.LogWarning("There are too many params for this event. Please send 3 params max.");
            }

            // A single-item progress is never sent. Two or more are needed, and a last item that
            // parses as an int is taken as the score.
            if (progress.Length > 1)
            {
                int score = 0;
                bool send = false;
                List<string> progressList = new List<string>();
                // Pads to fixed slots: ("w1","lvl2","150") gives ["w1","lvl2","",""] with score
                // 150. ("w1","lvl2") gives ["w1","lvl2","",""] and no score.
                for (int i = 0; i <= 3; ++i)
                {
                    if (i == (progress.Length-1))
                    {
                        if (int.TryParse(progress[i], out score))
                        {
                            send = true; //progress has a score now
                        }
                        else
                        {
                            progressList.Add(progress[i]); //is not a number - send to array and check it later
                        }
                    }
                    else if (i < progress.Length - 1)
                    {
                        progressList.Add(progress[i]);
                    }
                    else
                    {
                        progressList.Add(string.Empty); //complete progress list
                    }
                }

                if (send)
                {
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(status, progressList[0], progressList[1], progressList[2], score);
                }
                else
                {
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(status, progressList[0], progressList[1], progressList[2]);
                }
            }
        }

        #endregion
    }
}
