using System;
using System.Collections.Generic;

using UnityEngine;

using CoreFramework;
using CoreFramework.Json;
using PlayFab;
using PlayFab.ClientModels;

namespace FrameworkOverlay
{
    /// <summary>
    /// CLASS: Service in charge of saving player progression.
    /// </summary>
    public abstract class PlayerProgressionService : ConnectedService
    {
        /// <summary>
        /// The progression key.
        /// </summary>
        private const string k_keyProgression = "Progression";

        /// <summary>
        /// The progression initialised key.
        /// </summary>
        private const string k_keyInitialised = "Init";

        /// <summary>
        /// The tutorial key.
        /// </summary>
        private const string k_keyTutorial = "TutoDone";

        /// <summary>
        /// The purchase made key.
        /// </summary>
        private const string k_keyPurchaseMade = "PurchaseMade";

        /// <summary>
        /// The claimed rewards key.
        /// </summary>
        private const string k_keyLinkRewards = "LinkRewards";

        /// <summary>
        /// Gets a value indicating whether this instance is initialised.
        /// </summary>
        public bool InitialisedPlayer { get { return m_initialisedPlayer; } }

        /// <summary>
        /// Gets a value indicating whether the tutorial is complete.
        /// </summary>
        public bool TutorialDone { get { return m_tutorialDone; } }

        /// <summary>
        /// Gets a value indicating whether a purchase has been made.
        /// </summary>
        public bool PurchaseMade { get { return m_purchaseMade; } }

        /// <summary>
        /// Gets the claimed rewards.
        /// </summary>
        public List<string> ClaimedRewards { get { return m_claimedRewards; } }

        /// <summary>
        /// The achievement service.
        /// </summary>
        protected AchievementService m_achievementService;

        /// <summary>
        /// The connection service.
        /// </summary>
        protected ConnectionService m_connectionService;

        /// <summary>
        /// The bank service.
        /// </summary>
        protected BankService m_bankService;

        /// <summary>
        /// The server data service.
        /// </summary>
        protected ServerDataService m_serverDataService;

        /// <summary>
        /// The start currencies.
        /// </summary>
        private Dictionary<string, int> m_startCurrencies = new Dictionary<string, int>();

        /// <summary>
        /// The attribution service.
        /// </summary>
        protected AttributionService m_attributionService;

        /// <summary>
        /// The metrics service.
        /// </summary>
        protected MetricsService m_metricsService;

        /// <summary>
        /// The settings service.
        /// </summary>
        protected SettingsService m_settingsService;

        /// <summary>
        /// The ad service.
        /// </summary>
        protected AdService m_adService;

        /// <summary>
        /// The I AP service.
        /// </summary>
        protected IAPService m_iapService;

        /// <summary>
        /// The player initialised flag.
        /// </summary>
        private bool m_initialisedPlayer = false;

        /// <summary>
        /// The tutorial completed.
        /// </summary>
        private bool m_tutorialDone = false;

        /// <summary>
        /// The purchase made.
        /// </summary>
        private bool m_purchaseMade = false;

        /// <summary>
        /// The claimed rewards.
        /// </summary>
        private List<string> m_claimedRewards = new List<string>();

        /// <summary>
        /// The request save.
        /// </summary>
        protected bool m_requestSave = false;

        /// <summary>
        /// Sets the references and subscribes to necessary events (if any).
        /// </summary>
        public override void OnCompleteInitialisation ()
        {
            m_achievementService = GlobalDirector.Service<AchievementService>();
            m_serverDataService = GlobalDirector.Service<ServerDataService>();
            m_attributionService = GlobalDirector.Service<AttributionService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();
            m_bankService = GlobalDirector.Service<BankService>();
            m_settingsService = GlobalDirector.Service<SettingsService>();
            m_adService = GlobalDirector.Service<AdService>();
            m_iapService = GlobalDirector.Service<IAPService>();

            // Handled only on the first purchase. Later purchases neither save again nor call
            // DisableAds again.
            m_iapService.OnPurchaseMade += delegate ()
            {
                if (!m_purchaseMade)
                {
                    m_purchaseMade = true;
                    RequestSave();
                    if (m_settingsService.m_disableAdsAfterPurchase)
                    {
                        m_adService?.DisableAds();
                    }
                }
            };

            m_connectionService = GlobalDirector.Service<ConnectionService>();
            // Progress is loaded only once connected. OnConnected is only raised after a
            // successful retrieve and initialisation.
            m_connectionService.CallWhenConnected(RetrieveProgress);
        }

        /// <summary>
        /// Raises the update event.
        /// </summary>
        public override void ServiceUpdate()
        {
            // Saves are batched: any number of RequestSave calls in a frame cause one upload on
            // the next ServiceUpdate.
            if (m_requestSave)
            {
                m_requestSave = false;
                UpdateProgress();
            }
        }

        /// <summary>
        /// The its base class type.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(PlayerProgressionService);
        }

        /// <summary>
        /// Requests the save.
        /// </summary>
        public void RequestSave()
        {
            m_requestSave = true;
        }

        /// <summary>
        /// Sets the tutorial as completed.
        /// </summary>
        public void SetTutorialCompleted()
        {
            // Guards against logging the tutorial analytics and attribution events more than once.
            if (!m_tutorialDone)
            {
                m_attributionService.LogCompleteTutorialEvent();
                m_metricsService.LogEvent(MetricsIdentifiers.k_finishedTutorial);
                m_tutorialDone = true;
                RequestSave();
            }
        }

        /// <summary>
        /// Adds a currency before initialising the player - Only if the player is not initialised yet.
        /// </summary>
        public void AddStartCurrency(string currencyID, int amount)
        {
            // Ignored once the player is initialised, so start currencies are granted only once.
            // Adding the same currency again replaces the amount.
            if (!m_initialisedPlayer)
            {
                m_startCurrencies.AddOrUpdate(currencyID, amount);
            }
        }

        /// <summary>
        /// Only do this once.
        /// </summary>
        public void InitialisePlayer()
        {
            // Deposits start currencies only when the loaded data had no Init flag, so a returning
            // player is not paid again.
            if (!m_initialisedPlayer)
            {
                foreach (KeyValuePair<string, int> pair in m_startCurrencies)
                {
                    m_bankService.Deposit(pair.Key, pair.Value);
                }
                m_initialisedPlayer = true;
                RequestSave();
            }
        }

        /// <summary>
        /// Adds the claimed reward.
        /// </summary>
        /// <param name="claimedReward">Claimed reward.</param>
        public void AddClaimedReward(string claimedReward)
        {
            m_claimedRewards.AddUnique(claimedReward);
            RequestSave();
        }

        /// <summary>
        /// Raises the clear event.
        /// </summary>
        public void Clear()
        {
            // m_purchaseMade and claimed rewards are not reset here. They stay set and are saved
            // again.
            m_tutorialDone = false;
            m_initialisedPlayer = false;
            ClearInternal();
            RequestSave();
        }

        /// <summary>
        /// Retrieves the progress.
        /// </summary>
        protected virtual void RetrieveProgress()
        {
            m_serverDataService.RetrievePlayerUserData(k_keyProgression, delegate (Dictionary<string, object> dictionary)
            {
                Deserialize(dictionary);
                // Must run after Deserialize, so the Init flag loaded from the server decides
                // whether start currencies are deposited.
                InitialisePlayer();
                OnConnected();
            }, null);
        }

        #region Private

        /// <summary>
        /// Updates the progress.
        /// </summary>
        private void UpdateProgress()
        {
            m_serverDataService.UpdateUserData(k_keyProgression, Serialize(), null);
        }

        /// <summary>
        /// Serialize all progression data.
        /// </summary>
        /// <returns>The serialize.</returns>
        private Dictionary<string, object> Serialize()
        {
            // Base keys are written after the subclass data, so they replace any subclass entry
            // with the same key.
            Dictionary<string, object> jsonDictionary = SerializeInternal();
            jsonDictionary.AddOrUpdate(k_keyInitialised, m_initialisedPlayer);
            jsonDictionary.AddOrUpdate(k_keyTutorial, m_tutorialDone);
            jsonDictionary.AddOrUpdate(k_keyPurchaseMade, m_purchaseMade);

            //Save only if there is something inside
            if (m_claimedRewards.Count > 0)
            {
                jsonDictionary.AddOrUpdate(k_keyLinkRewards, JsonWrapper.SerializeListOfTypes(m_claimedRewards));
            }
            return jsonDictionary;
        }

        /// <summary>
        /// Deserialize all data.
        /// </summary>
        /// <param name="jsonData">Json data.</param>
        private void Deserialize(Dictionary<string, object> jsonData)
        {
            m_initialisedPlayer = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(jsonData, k_keyInitialised, false));
            m_tutorialDone = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(jsonData, k_keyTutorial, false));
            m_purchaseMade = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(jsonData, k_keyPurchaseMade, false));
            // When the key is missing, the reward list keeps whatever it already held. Serialize
            // leaves the key out when the list is empty.
            if (jsonData.ContainsKey(k_keyLinkRewards))
            {
                m_claimedRewards = JsonWrapper.AsList<string>(JsonWrapper.GetValue(jsonData, k_keyLinkRewards));
            }

            DeserializeInternal(jsonData);
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Serializes the internal.
        /// </summary>
        /// <returns>The internal.</returns>
        protected abstract Dictionary<string, object> SerializeInternal();

        /// <summary>
        /// Deserializes the internal.
        /// </summary>
        /// <param name="jsonData">Json dictionary.</param>
        protected abstract void DeserializeInternal(Dictionary<string, object> jsonData);

        /// <summary>
        /// Clears the internal.
        /// </summary>
        protected abstract void ClearInternal();

        #endregion
    }
}
