/*
 * Mirrors the player's global bank on the server. Each time a connection is made it pulls balances
 * into BankService, and it pushes each later balance change as an alterGlobalCurrency cloud script
 * delta. It also converts the global AP currency into local credits through a cloud script.
 * m_updateServer decides whether a change is pushed, so balances written by this service itself
 * are not echoed back.
 */
using UnityEngine;

using System.Collections.Generic;

using CoreFramework;
using CoreFramework.Json;

namespace FrameworkOverlay {
	public sealed class GlobalBankService : ServerBankService {
		private CloudScriptService m_cloudScriptService;

		/// <summary>
		/// False until the first bank retrieval finishes; while false, changes are not pushed.
		/// </summary>
		private bool m_updateServer;

		public GlobalBankService() {
		}

		public override void OnCompleteInitialisation() {
			m_cloudScriptService = GlobalDirector.Service<CloudScriptService>();
			base.OnCompleteInitialisation();
		}

		/// <summary>
		/// Converts the global currency to the local one.
		/// </summary>
		/// <param name="globalCurrency">Global currency.</param>
		/// <param name="amount">Amount.</param>
		/// <param name="amountConverted">Amount converted.</param>
		/// <param name="callback">Callback.</param>
		public void ConvertGlobalToLocalCurrency(string globalCurrency, int amount, int amountConverted, System.Action<bool> callback) {
			m_cloudScriptService.QueueCloudScript("convertGlobalToLocalCurrency", new JsonDictionary {
				   { "globalCurrency", globalCurrency },
				   { "amount", amount },
				   { "amountConverted", amountConverted }
			   },
			   delegate (Dictionary<string, object> resultData) {
					// A reply without a success key counts as success; the local deposit and
					// withdrawal happen only after the server has accepted the conversion.
					bool success = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(resultData, "success", true));

					if (success) {
						m_bankService.Deposit("credits",amountConverted);
						m_metricsService.LogSourceCreditsEvent(amountConverted, MetricsIdentifiers.k_typeConversion, "AP");
						// The AP withdrawal is wrapped in m_updateServer = false so that
						// OnCurrencyAmountChanged does not push it separately, since the
						// conversion script already covers it.
						m_updateServer = false;
						m_bankService.Withdraw("AP", amount);
						m_metricsService.LogSinkAPEvent(amount, MetricsIdentifiers.k_typeConversion, "credits");
						m_updateServer = true;
				   }
					callback.SafeInvoke(success);
			   },
				delegate {
					callback.SafeInvoke(false);
				});
		}

		/// <summary>
		/// Reports 0 when offline, when the Conversion title data has no entry for the currency, or
		/// when retrieval fails, so 0 means no usable rate.
		/// </summary>
		public void RetrieveConversionRate(string globalCurrency, System.Action<float> callback) {
			if (m_connectionService.m_isOnline) {
				m_serverDataService.RetrieveTitleData("Conversion", delegate (Dictionary<string, object> dictionary) {
					if (dictionary.ContainsKey(globalCurrency)) {
						callback.SafeInvoke(JsonWrapper.AsFloat(dictionary[globalCurrency]));
					} else {
						callback.SafeInvoke(0);
					}
				},
				delegate {
					callback.SafeInvoke(0);
				});
			} else {
				callback.SafeInvoke(0);
			}
		}
		protected override void RetrieveBank() {
			m_serverDataService.RetrievePlayerGlobalBank(delegate (Dictionary<string, object> dictionary) {
				// Server balances are applied with pushing off so they are not sent back as
				// changes.
				m_updateServer = false;
				if (dictionary != null) {
					foreach (KeyValuePair<string, object> entry in dictionary) {
						m_bankService.SetBalance(entry.Key, JsonWrapper.AsInt(entry.Value));
					}
				}
				m_updateServer = true;
			});
		}

		protected override void OnCurrencyAmountChanged(string currencyID, BankService.Balance balance) {
			if (m_updateServer) {
				// Sends the difference, not the balance: going from 50 to 30 sends -20, and an
				// unchanged balance sends nothing.
				int change = balance.m_current - balance.m_previous;

				if(change != 0) {
					AlterCurrency(currencyID, change, delegate (bool result) {
						if (!result) {
							Debug.LogError("Could not send the currency change to the server");
						}
					});
				}
			}
		}

		private void AlterCurrency(string currencyID, int amount, System.Action<bool> callback = null) {
			m_cloudScriptService.QueueCloudScript("alterGlobalCurrency", new JsonDictionary {
				   { "currencyID", currencyID },
				   { "amount", amount }
			   },
			   delegate (Dictionary<string, object> result) {
					bool success = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(result, "success", true));
					callback.SafeInvoke(success);
			   },
				delegate {
					callback.SafeInvoke(false);
				});
		}
	}
}
