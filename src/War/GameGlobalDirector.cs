using UnityEngine;
using UnityEngine.Networking;
using FrameworkOverlay;
using CoreFramework;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using CoreFramework.Json;

namespace War
{
    /// <summary>
    /// Extends the overlay director's service setup with this game's services. It calls the base
    /// first, then registers the game services. It sets up the credits and undo currencies and the
    /// starting amounts for new players. It queues the "Names" localisation category, cancels
    /// pending local notifications, and maps each metadata type to its loader.
    /// </summary>
    public sealed class GameGlobalDirector : OverlayGlobalDirector
    {     
		[SerializeField]
        private bool m_debugStart;

		protected override void OnStartAddServicesState()
		{
			// This runs first. `MetricsService`, `LocalisationService`, `LocalNotificationService`
			// and `m_metadataService` are fetched, not registered, below, so they must already be
			// available when it returns.
			base.OnStartAddServicesState();
            
			m_serviceSupplier.RegisterService<ResourceService>();
            m_serviceSupplier.RegisterService<FirstEncounterService>();
            m_serviceSupplier.RegisterService<TutorialService>();
			m_serviceSupplier.RegisterService<InventoryService>();
            m_serviceSupplier.RegisterService<CardInventoryService>();
			m_serviceSupplier.RegisterService<TransactionService>();
            m_serviceSupplier.RegisterService<PowerupService>();
            m_serviceSupplier.RegisterService<GameSettingsService>();
            var bankService = m_serviceSupplier.RegisterService<UserBankService>();
            // Both currencies go into the bank, but only undo is also registered with metrics.
            bankService.RegisterCurrency(OverlayBankIdentifiers.k_currencyCredits);
            bankService.RegisterCurrency(OverlayBankIdentifiers.k_currencyUndo);

            var metricsService = m_serviceSupplier.GetService<MetricsService>();
            metricsService.RegisterCurrency(OverlayBankIdentifiers.k_currencyUndo);

            var progressionService = m_serviceSupplier.RegisterService<GameProgressService>();
            // These are the starting balances: 200 credits and 10 undo.
            progressionService.AddStartCurrency(OverlayBankIdentifiers.k_currencyCredits, 200);
            progressionService.AddStartCurrency(OverlayBankIdentifiers.k_currencyUndo, 10);

            var localisationService = m_serviceSupplier.GetService<LocalisationService>();
			localisationService.AddCategoryToLoad("Names", null);

            var localNotificationService = GetService<LocalNotificationService>();
            localNotificationService.CancelAll();

            // Each data type is paired with the loader type used to read it by default.
            m_metadataService.SetDefaultLoader(typeof(CardData), typeof(CardDataLoader));
            m_metadataService.SetDefaultLoader(typeof(LevelData), typeof(LevelDataLoader));
            m_metadataService.SetDefaultLoader(typeof(CoverData), typeof(CoverDataLoader));
            m_metadataService.SetDefaultLoader(typeof(BoosterData), typeof(BoosterDataLoader));
            m_metadataService.SetDefaultLoader(typeof(PurchasableData), typeof(PurchasableDataLoader));
            m_metadataService.SetDefaultLoader(typeof(AIPlayerData), typeof(AIPlayerDataLoader));
        }        
    }
}
