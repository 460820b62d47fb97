/*
 * Base for services that keep registered BankService currencies in step with a server. Subclasses
 * define how the bank is loaded, which runs on every established connection, and how a currency
 * change is handled.
 */
using UnityEngine;

using CoreFramework;
using CoreFramework.Json;

using System.Collections.Generic;


namespace FrameworkOverlay {
	public abstract class ServerBankService : Service {
		protected BankService m_bankService;
		protected MetricsService m_metricsService;
			
		protected ConnectionService m_connectionService;
		protected ServerDataService m_serverDataService;

		protected List<string> m_currencies = new List<string>();

		private bool m_initialised;

		public override void OnCompleteInitialisation() {
			m_bankService = GlobalDirector.Service<BankService>();
			foreach (string currencyID in m_currencies) {
				m_bankService.AddCurrencyListener(currencyID, OnCurrencyAmountChanged);
			}
			m_metricsService = GlobalDirector.Service<MetricsService>();
			m_serverDataService = GlobalDirector.Service<ServerDataService>();
			m_connectionService = GlobalDirector.Service<ConnectionService>();

			m_connectionService.OnConnectionEstablished += RetrieveBank;

			m_initialised = true;
		}

		/// <summary>
		/// Before initialisation the currency is only stored, and its listener is attached in
		/// OnCompleteInitialisation; afterwards the listener is attached at once.
		/// </summary>
		public void RegisterCurrency(string currencyID) {
			List.AddUnique(m_currencies, currencyID);

			if (m_initialised) {
				m_bankService.AddCurrencyListener(currencyID, OnCurrencyAmountChanged);
			}
		}

		protected abstract void RetrieveBank();

		protected abstract void OnCurrencyAmountChanged(string currencyID, BankService.Balance balance);
	}
}
