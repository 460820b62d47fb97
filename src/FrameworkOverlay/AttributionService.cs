/*
 * Connects the game to the Branch attribution SDK. The DeepLinkingEnabled setting gates every SDK
 * call. The session callback stores the deep link's custom metadata, records the link channel as
 * the acquisition type, and raises OnDeepLinkReceived. Once player progression is connected,
 * ListenForRewards hooks CheckForRewards to that event. CheckForRewards reads a JSON reward from
 * the link. It either hands the reward to external handlers or queues a popup that deposits it,
 * and it records the reward's From value so the same reward is not granted twice.
 */
using UnityEngine;

using CoreFramework;
using CoreFramework.Json;

using System;
using System.Collections.Generic;

using Object = System.Object;

namespace FrameworkOverlay {
	public sealed class AttributionService : Service {
		private const string k_keyReward = "Reward";
		private const string k_keyFrom = "From";
			
		private MetricsService m_metricsService;
		private PlayerProgressionService m_playerProgressionService;
		private PopupService m_popupService;
		private BankService m_bankService;

		private bool m_attributionEnabled;

		private Dictionary<string, string> m_deepLinkParameters;

		/// <summary>
		/// OnDeepLinkReceived carries the raw link parameters, while OnRewardReceived carries the
		/// parsed reward dictionary to outside handlers that take over from the default popup.
		/// </summary>
		private event Action<Dictionary<string, string>> OnDeepLinkReceived;
		private event Action<Dictionary<string, object>> OnRewardReceived;

		public AttributionService() {
			m_deepLinkParameters = new Dictionary<string, string>();
		}

		public override void OnCompleteInitialisation() {
			m_metricsService = GlobalDirector.Service<MetricsService>();
			m_playerProgressionService = GlobalDirector.Service<PlayerProgressionService>();
			m_popupService = GlobalDirector.Service<PopupService>();
			m_bankService = GlobalDirector.Service<BankService>();

			// When this is false, every Branch call made through CallIfEnabled is skipped and
			// DeepLinkReceived reports false even if parameters exist.
			m_attributionEnabled = GameSettings.Instance().DeepLinkingEnabled;
			// Rewards are checked once the claimed ones are loaded.
			m_playerProgressionService.CallWhenConnected(() => ListenForRewards());
		}

		//---Public Interface---//
			public void Initialise() {
				CallIfEnabled(() => {
					Branch.initSession(CallbackWithBranchUniversalObject);
				});
			}

			/// <summary>
			/// True only when attribution is on and the last link supplied at least one custom
			/// metadata entry.
			/// </summary>
			public bool DeepLinkReceived() {
				return m_attributionEnabled && m_deepLinkParameters.Count > 0;
			}

			public Dictionary<string, string> GetDeepLinkData() {
				return m_deepLinkParameters;
			}

			/// <summary>
			/// An absent key gives null rather than throwing.
			/// </summary>
			public Object GetDeepLinkData(string key) {
				Object returnValue = null;
				if (m_deepLinkParameters.ContainsKey(key)) {
					returnValue = m_deepLinkParameters[key];
				}
				return returnValue;
			}

			public void SetID(string userID) {
				CallIfEnabled(() => {
					Branch.setIdentity(userID);
				});
			}

			public void LogCustomEvent(string eventName) {
				CallIfEnabled(() => {
					Branch.userCompletedAction(eventName);
				});
			}

			public void LogCustomEvent(string eventName, Dictionary<string, object> dictionary) {
				CallIfEnabled(() => {
					Branch.userCompletedAction(eventName, dictionary);
				});
			}

			public void LogCompleteTutorialEvent() {
				LogBranchEvent(BranchEventType.COMPLETE_TUTORIAL);
			}

			public void LogPurchaseEvent() {
				LogBranchEvent(BranchEventType.PURCHASE);
			}

			/// <summary>
			/// If a link arrived before anyone listened, it is replayed at once so a reward from
			/// the launch link is still checked; a null callback adds nothing to OnRewardReceived.
			/// </summary>
			public void ListenForRewards(Action<Dictionary<string, object>> rewardCallback = null) {
				OnRewardReceived += rewardCallback;
				OnDeepLinkReceived += CheckForRewards;

				// If we have received a url to open the game
				if (DeepLinkReceived()) {
					OnDeepLinkReceived.SafeInvoke(m_deepLinkParameters);
				}
			}

			public void StopListeningForRewards(Action<Dictionary<string, object>> rewardCallback = null) {
				OnDeepLinkReceived -= CheckForRewards;
				OnRewardReceived -= rewardCallback;
			}

		//---Helper Function---//
			private void CallIfEnabled(Action callback) {
				if (m_attributionEnabled) {
					callback.SafeInvoke();
				}
			}
				
			/// <summary>
			/// An error is only logged and leaves the stored parameters untouched; a successful
			/// link replaces the whole parameter dictionary.
			/// </summary>
			private void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error) {
				if (error != null) {
					Debug.LogError("Error : " + error);
				} else if (universalObject != null && universalObject.metadata != null) {
					m_deepLinkParameters = universalObject.metadata.GetCustomMetadata();

					if (!string.IsNullOrEmpty(linkProperties.channel)) {
						m_metricsService.SetAcquisitionType(linkProperties.channel);
					}

					OnDeepLinkReceived.SafeInvoke(m_deepLinkParameters);
				}
			}

			private void LogBranchEvent(BranchEventType eventType) {
				CallIfEnabled(() => {
					BranchEvent branchEvent = new BranchEvent(eventType);

					Branch.sendEvent(branchEvent);
				});
			}

		//---Rewards---//
			private void CheckForRewards(Dictionary<string, string> linkData) {
				// The Reward value is itself a JSON string; its From field is the key stored in
				// ClaimedRewards, and a reward without From is ignored.
				string rewardAsString = DictionaryUtils.GetValueOrDefault(linkData, k_keyReward, string.Empty);
				if (!string.IsNullOrEmpty(rewardAsString)) {
					Dictionary<string, object> rewardData = JsonWrapper.AsDictionary(JsonWrapper.Deserialize(rewardAsString), true);

					string from = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(rewardData, k_keyFrom, string.Empty));

					// If this reward has already been claimed, ignore it
						if (!string.IsNullOrEmpty(from) && !m_playerProgressionService.ClaimedRewards.Contains(from)) {
						// When outside handlers are subscribed, they receive the reward and it is
						// marked claimed immediately, with no popup.
						if (OnRewardReceived != null && OnRewardReceived.GetInvocationList().Length > 0) {
							OnRewardReceived.SafeInvoke(rewardData);
							m_playerProgressionService.AddClaimedReward(from);
						} else {

							// Default path: the reward must have a positive value and a currency
							// ID, otherwise nothing is shown and it is not marked claimed.
							CurrencyItem reward = new CurrencyItem();
							reward.Deserialize(rewardData);

							if (reward.m_value > 0 && !string.IsNullOrEmpty(reward.m_currencyID)) {
								PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
								popup.SetLocalisedHeaderText("RewardsHeader");
								popup.SetLocalisedBodyText("RewardsBodyFormat", reward.m_value, from);
								// Deposit, claim and metrics happen only when the popup is
								// dismissed, so an undismissed popup leaves the reward unclaimed.
								popup.OnPopupDismissed += delegate(PopupView obj) {
									m_bankService.Deposit(reward);

									m_playerProgressionService.AddClaimedReward(from);

									m_metricsService.LogSourceCreditsEvent(reward.m_value, MetricsIdentifiers.k_typeReward, from);
								};
							}
						}
					}
				}
			}
	}
}
