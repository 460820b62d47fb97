/*
 * Saves local bank balances to player user data under LocalBank. Any change only sets a flag, and
 * the next ServiceUpdate uploads every registered currency together, so three changes in one tick
 * give one write.
 */
using UnityEngine;

using CoreFramework;
using CoreFramework.Json;

using System.Collections.Generic;

namespace FrameworkOverlay {
	public sealed class UserBankService : ServerBankService {
		private const string k_keyLocalBank = "LocalBank";

		private bool m_updateRequested;

		public UserBankService() {
		}

		public override void ServiceUpdate() {
			if (m_updateRequested) {
				m_updateRequested = false;
				UpdateBank();
			}
		}

		protected override void RetrieveBank() {
			m_serverDataService.RetrievePlayerUserData(k_keyLocalBank, delegate(Dictionary<string, object> dictionary) {
				if (dictionary != null) {
					foreach (KeyValuePair<string, object> entry in dictionary) {
						m_bankService.SetBalance(entry.Key, JsonWrapper.AsInt(entry.Value));
					}
					// Clearing the flag after applying the loaded balances drops upload requests
					// raised while loading, so freshly loaded values are not written straight
					// back.
					m_updateRequested = false;
				}
			});
		}

		protected override void OnCurrencyAmountChanged(string currencyID, BankService.Balance balance) {
			m_updateRequested = true;
		}

		private void UpdateBank() {
			JsonDictionary dictionary = new JsonDictionary();

			foreach (string currency in m_currencies) {
				dictionary.Add(currency, m_bankService.GetBalance(currency));
			}

			m_serverDataService.UpdateUserData(k_keyLocalBank, dictionary);
		}
	}
}
