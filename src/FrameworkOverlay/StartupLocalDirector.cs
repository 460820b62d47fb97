namespace FrameworkOverlay
{
using System;
using UnityEngine;
using CoreFramework;

/// <summary>
/// Startup scene director: loads text and settings, connects, and turns ads off for players who
/// have made a purchase.
/// </summary>
public class StartupLocalDirector : LocalDirector
{
    event Action OnConnected;
    bool m_connected;

    protected LocalisationService m_localisationService;
    protected ConnectionService m_connectionService;
    protected SettingsService m_settingsService;
    protected BankService m_bankService;
    protected AttributionService m_attributionService;
    protected AdService m_adService;
    
    [SerializeField]
    GameObject m_loadingObject = null;
		
    protected override void StartInitialisedState()
    {
        string gameID = GameSettings.Instance().m_gameID;

        // Only logged; startup goes on with the empty game ID.
        if (gameID == string.Empty)
        {
            Debug.LogError("No Game ID is specified. Please create a GameSettings asset in the Resources folder.");
        }
        
        // Setup
        SetLoadingVisible(true);

        // Banking
        m_bankService = GlobalDirector.Service<BankService>();

        // Attribution
        m_attributionService = GlobalDirector.Service<AttributionService>();

        // Localisation
        m_localisationService = GlobalDirector.Service<LocalisationService>();
        if(!m_localisationService.m_loaded)
        {
            // Subscribed only if text is not yet loaded; otherwise the handler runs now so
            // attribution still starts.
            m_localisationService.OnLanguageChanged += OnLanguageLoaded;
        }
        else
        {
            OnLanguageLoaded();
        }

        // Ads
        m_adService = GlobalDirector.Service<AdService>();

        // Settings
        m_settingsService = GlobalDirector.Service<SettingsService>();
        if (m_settingsService != null)
        {
            // The same wait-or-run-now pattern as text, so settings are applied exactly once.
            if(!m_settingsService.m_loaded)
            {
                m_settingsService.OnSettingsLoaded += OnSettingsLoaded;
            }
            else
            {
                OnSettingsLoaded();
            }
        }
        else
        {
            // Try to disable ads if settings service exists or not, based on data retrieved from a local save.
            UpdateAdsDisplay();
        }
        
        // Connection
        m_connectionService = GlobalDirector.Service<ConnectionService>();

        if (!m_connectionService.m_initialised)
        {
            // If this page is the starting page, connect manually.
            m_connectionService.Initialise(gameID);
        }
        else
        {
            // We need to re-connect here maybe, if restart was called.
            m_connectionService.Restart();
        }

        m_connectionService.CallWhenConnected(OnSuccessfullyConnected);
    } // End of StartInitialisedState().

    //! Calls a method when connected.
    public void CallWhenConnected(Action callback)
    {
        // Late callers run at once; earlier ones are queued and run once on connect.
        if (m_connected)
        {
            callback.SafeInvoke();
        }
        else
        {
            OnConnected += callback;
        }
    } // End of CallWhenConnected().

    //! Called when the connection fully succeeds.
    protected virtual void OnSuccessfullyConnected()
    {
        // Unsubscribed again in case the text never loaded before the connection.
        m_localisationService.OnLanguageChanged -= OnLanguageLoaded;

        // On initial connection, leave all this sluggish stuff to the overlay.
        SetLoadingVisible(false);

        m_connected = true;
        // The event is cleared after firing so queued callbacks never run twice.
        OnConnected.SafeInvoke();
        OnConnected = null;
    } // End of OnSuccessfullyConnected().

    //! Called when the language is loaded.
    protected virtual void OnLanguageLoaded()
    {
        m_localisationService.OnLanguageChanged -= OnLanguageLoaded;
        m_attributionService.Initialise();
    } // End of OnLanguageLoaded().

    //! Called when the settings are loaded.
    protected virtual void OnSettingsLoaded()
    {
        m_settingsService.OnSettingsLoaded -= OnSettingsLoaded;
        AdService adService = GlobalDirector.Service<AdService>();

        if (adService != null)
        {
            adService.SetAdSpacing(m_settingsService.m_videoAdSpacing);

            PlayerProgressionService playerProgression = GlobalDirector.Service<PlayerProgressionService>();

            // Ads are turned off for paying players only when the settings ask for it.
            if (m_settingsService.m_disableAdsAfterPurchase)
            {
                playerProgression.CallWhenConnected(UpdateAdsDisplay);
            }
        }        
    } // End of OnSettingsLoaded().

	//! Sets the loading object visible status.
	private void SetLoadingVisible(bool visible)
    {
        if (m_loadingObject != null)
        {
            m_loadingObject.SetActive(visible);
        }
    } // End of SetLoadingVisible().

    //! Attempts to disable video when the player has already made a purchase.
    private void UpdateAdsDisplay()
    {
        if (m_adService != null)
        {
            PlayerProgressionService playerProgression = GlobalDirector.Service<PlayerProgressionService>();
            if (playerProgression != null)
            {
                if (playerProgression.PurchaseMade)
                {
                    m_adService.DisableAds();
                }
            }
        }        
    } // End of UpdateAdsDisplay().
} // End of StartupLocalDirector().
}
