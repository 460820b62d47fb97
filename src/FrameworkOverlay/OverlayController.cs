namespace FrameworkOverlay
{
using System;
using System.Collections.Generic;

using UnityEngine;

using CoreFramework;

/// <summary>
/// Must carry [Serializable] so Unity can serialize the page map in the inspector; without it the
/// field on the overlay director is dropped.
/// </summary>
[Serializable]
public sealed class DictionaryPages : SerializableDictionary<PageType, PageView> { } // "[Serializable] <-- don't forget!

/// <summary>
/// Global director for the overlay framework: registers every service, factory, message handler and
/// metadata loader the scenes rely on.
/// </summary>
public class OverlayGlobalDirector : CoreFramework.GlobalDirector
{
    protected MetadataService m_metadataService;
    protected SceneService m_sceneService;

    // Constructor.
    // ------------
    public OverlayGlobalDirector() { }

    // Registers services and factories.
    // ---------------------------------
    protected override void OnStartAddServicesState()
    {
        // Startup-Required services
        m_sceneService = m_serviceSupplier.RegisterService<SceneService>();
        m_serviceSupplier.RegisterService<SaveService>();
        m_serviceSupplier.RegisterService<TaskSchedulerService>();
        m_serviceSupplier.RegisterService<FacebookService>();
        m_serviceSupplier.RegisterService<PopupService>();
        m_serviceSupplier.RegisterService<WebRequestService>();
        m_serviceSupplier.RegisterService<ResourceDownloaderService>();
        m_serviceSupplier.RegisterService<ServerTimeService>();
        m_serviceSupplier.RegisterService<MetadataService>();
        m_serviceSupplier.RegisterService<ServerDataService>();
        m_serviceSupplier.RegisterService<CloudScriptService>();
        m_serviceSupplier.RegisterService<VersionControlService>();
        m_serviceSupplier.RegisterService<ConnectionService>();
        m_serviceSupplier.RegisterService<LoginService>();
        m_serviceSupplier.RegisterService<ProfileService>();
        m_serviceSupplier.RegisterService<FriendsService>();
        m_serviceSupplier.RegisterService<AchievementService>();
        m_serviceSupplier.RegisterService<InputService>();
        m_serviceSupplier.RegisterService<MetricsService>();
        m_serviceSupplier.RegisterService<ProfanityCheckerService>();
        m_serviceSupplier.RegisterService<AttributionService>();
        m_serviceSupplier.RegisterService<PushService>();
        m_serviceSupplier.RegisterService<LocalNotificationService>();
        m_serviceSupplier.RegisterService<LegalService>();
        m_serviceSupplier.RegisterService<AudioService>();

        // Google Play is registered only on Android and only when the game settings enable it;
        // elsewhere lookups of it find nothing.
        if (Application.platform == RuntimePlatform.Android && GameSettings.Instance().GoogleEnabled)
        {
            m_serviceSupplier.RegisterService<GooglePlayService>();
        }

        // Optional services.
        if (GameSettings.Instance().IAPsEnabled)
        {
            m_serviceSupplier.RegisterService<IAPService>();
        }

        if (GameSettings.Instance().MultiplayerEnabled)
        {
            m_serviceSupplier.RegisterService<MultiplayerService>();
        }

        if (GameSettings.Instance().LeaderboardsEnabled)
        {
            m_serviceSupplier.RegisterService<LeaderboardService>();
        }

        if (GameSettings.Instance().AdsEnabled)
        {
            m_serviceSupplier.RegisterService<AdService>();
        }

        // Localisation
        LocalisationService localisationService = m_serviceSupplier.RegisterService<LocalisationService>();

        // Only these text categories are queued for loading, so text in any other category is not
        // loaded by this list.
        localisationService.AddCategoryToLoad("Achievements");
        localisationService.AddCategoryToLoad("Framework");
        localisationService.AddCategoryToLoad("Games");
        localisationService.AddCategoryToLoad("Game");

        // Messages
        m_factorySupplier.RegisterFactory<UserMessageFactory>();
        UserMessageService userMessageService = m_serviceSupplier.RegisterService<UserMessageService>();
        userMessageService.RegisterHandler(UserMessageIdentifiers.k_typeInvite, typeof(InviteHandler));
        userMessageService.RegisterHandler(UserMessageIdentifiers.k_typeNews, typeof(TitleNewsHandler));

        // Banking
        m_serviceSupplier.RegisterService<BankService>();
        GlobalBankService bank = m_serviceSupplier.RegisterService<GlobalBankService>();
        bank.RegisterCurrency("AP");

        // Messages
        MessageService messageService = m_serviceSupplier.RegisterService<MessageService>();
        // A GAME_RESTART message sends the game back to the startup scene.
        messageService.AddListener(Messages.GAME_RESTART, OnGameRestart);

        // Register metadata types.
        m_metadataService = m_serviceSupplier.GetService<MetadataService>();
        // Metadata loaders are set after all services are registered, so the metadata service
        // already exists when it is fetched.
        m_metadataService.SetDefaultLoader(typeof(GameData), typeof(GameDataLoader));
        m_metadataService.SetDefaultLoader(typeof(AchievementData), typeof(AchievementDataLoader));
        m_metadataService.SetDefaultLoader(typeof(LocalisedTextData), typeof(LocalisedTextLoader));
    } // OnStartAddServicesState().

    // Back to Startup.
    // ----------------
    protected virtual void OnGameRestart()
    {
        m_sceneService.SwitchToScene(SceneIdentifiers.k_startup);
    } // End of OnGameRestart().
    
    // Message handlers.
    // -----------------
    private void OnGameRestart(MessageData messageData)
    {
        OnGameRestart();
    } // End of OnGameRestart().
} // End of class OverlayGlobalDirector.

/// <summary>
/// Scene director for the overlay: builds one controller per page view, drives navigation and the
/// loading spinner, and closes the overlay.
/// </summary>
public sealed class OverlayLocalDirector : LocalDirector
{
    /// <summary>
    /// Static so the values survive from the caller's scene until the overlay scene's director
    /// starts.
    /// </summary>
    public static string s_backScene = string.Empty; // Target scene if back is requested when the overlay is closed
    public static object s_startData = null; // Start after overlay is loaded
    public static PageType s_startPage = PageType.Undefined; // Start page after overlay is loaded

    // Exit the overlay screen.
    const string k_animationOut = "OutAnimation";
    /// <summary>
    /// Callbacks queued by ShowOverlay with a callback; run once when the overlay unloads, then
    /// cleared.
    /// </summary>
    static Action OnOverlayClosed;

    [SerializeField]
    DictionaryPages m_dictionaryPageViews = new DictionaryPages();

    [SerializeField]
    NavigationBar m_navigationBar = null;
    [SerializeField]
    GameObject m_loadingObject = null;
    [SerializeField]
    PageType m_startPage = PageType.Games;
    [SerializeField]
    Animator m_animator = null;
	
    ConnectionService m_connectionService = null;
    AudioService m_audioService = null;

    Dictionary<PageType, PageController> m_dictionaryPageControllers = new Dictionary<PageType, PageController>();
    /// <summary>
    /// Each page type maps to the controller type built for it; a page view with no entry here
    /// throws when controllers are created.
    /// </summary>
    readonly Dictionary<PageType, Type> k_pageControllers = new Dictionary<PageType, Type>()
    {
        {PageType.Profile,           typeof(ProfilePageController)},
        {PageType.Games,             typeof(GamesPageController)},
        {PageType.GameDetail,        typeof(GameDetailPageController)},
        {PageType.Friends,           typeof(FriendsPageController)},
        {PageType.FriendProfile,     typeof(FriendProfilePageController)},
        {PageType.Achievements,      typeof(AchievementsPageController)},
        {PageType.AchievementDetail, typeof(AchievementDetailPageController)},
        {PageType.Leaderboard,       typeof(LeaderboardPageController)}
    };

    PageType m_currentPage = PageType.Undefined;

    /// <summary>
    /// Set on opening and cleared on close or dispose, so a second ShowOverlay reuses the open
    /// overlay and does not load another copy.
    /// </summary>
    static bool s_overlayShowing = false;

    // Constructor.
    // ------------
    public OverlayLocalDirector() { }
		
    // "Initialised" state.
    // --------------------
    protected override void StartInitialisedState()
    {
        m_connectionService = GlobalDirector.Service<ConnectionService>();
        m_audioService = GlobalDirector.Service<AudioService>();

        // Remove leaderboards if not displayed
        if (!GameSettings.Instance().LeaderboardsDisplayed)
        {
            // The view is removed before controllers are built, so no leaderboard controller
            // exists and its navigation icon is hidden.
            m_dictionaryPageViews.Remove(PageType.Leaderboard);
            SetPageHidden(PageType.Leaderboard, true);
        }
        

        // Create page controllers for the pages.
        foreach(KeyValuePair<PageType, PageView> pair in m_dictionaryPageViews)
        {
            // Controllers are built by reflection with (director, view) as constructor arguments,
            // so every mapped type needs that constructor.
            PageController controller = Activator.CreateInstance(k_pageControllers[pair.Key], new object[] { this, pair.Value }) as PageController;
            controller.OnPageReady += OnPageReady;
            // Every page starts hidden; the start page is shown only once OnConnected selects it.
            controller.RequestHide();
            m_dictionaryPageControllers.Add(pair.Key, controller);
        }
        
        // Page changes.
        m_navigationBar.OnPageChanged += OnPageChanged;

        // Setup visibility.
        SetLoadingVisible(true, true);

        // Connect.
        if (!m_connectionService.m_initialised)
        {
            // If this page is the starting page, connect manually. This will recreate the game ID, though.
            string gameID = GameSettings.Instance().m_gameID;
            // Used when the overlay is the first scene and the connection was never set up;
            // otherwise the existing connection is asked to connect.
            m_connectionService.Initialise(gameID);
            m_connectionService.CallWhenConnected(OnConnected);
        }
        else
        {
            m_connectionService.RequestConnect(OnConnected);
        }
    } // End of StartInitialisedState().

    // Dispose of controllers and their events.
    // ----------------------------------------
    protected override void OnDirectorDispose()
    {
        // Cleared here too, so a disposed overlay does not block the next ShowOverlay.
        s_overlayShowing = false;

        foreach (KeyValuePair<PageType, PageController> pair in m_dictionaryPageControllers)
        {
            pair.Value.OnPageReady -= OnPageReady;
        }
        m_navigationBar.OnPageChanged -= OnPageChanged;
    } // End of OnDirectorDispose().

    //! Requests a page change on the overlay and displays an optional parameter
    public void RequestPageChange(PageType pageType, object data = null)
    {
        m_navigationBar.SetSelected(pageType, data);    
    }

    //! Hide a navigation bar icon.
    public void SetPageHidden(PageType pageType, bool hidden)
    {
        m_navigationBar.SetHidden(pageType, hidden);
    }

    //! Sets the navigation bar interactable.
    public void SetNavigationBarInteractable(bool interactable)
    {
        m_navigationBar.SetInteractable(interactable);
    } // End of SetNavigationBarInteractable().

    //! Returns whether the loading spinner is being displayed or not.
    public bool IsLoading()
    {
        return m_loadingObject.activeSelf;
    } // End of IsLoading().

    //! Shows the loading indicator for the specified page.
    public void ShowLoading(PageController pageController, bool lockBar = false)
    {
        // Only the controller of the current page may change the spinner; requests from hidden
        // pages are ignored.
        if (k_pageControllers[m_currentPage] == pageController.GetType())
        {
            SetLoadingVisible(true, lockBar);
        }
    } // End of ShowLoading().
        
    //! Hides the loading indicator for the specified page.
    public void HideLoading(PageController pageController, bool unlockBar = false)
    {
        // The spinner also stays on until that controller reports ready.
        if (k_pageControllers[m_currentPage] == pageController.GetType() && pageController.m_ready)
        {
            SetLoadingVisible(false, unlockBar);
        }
    } // End of HideLoading().

    //! Displays the overlay when changing the specified page.
    public static void ShowOverlay(PageType pageType = PageType.Undefined, object data = null)
    {
        SceneService sceneService = GlobalDirector.Service<SceneService>();

        // Check no other overlay is open
        if (!s_overlayShowing && sceneService.GetActiveScene() != SceneIdentifiers.k_overlay)
        {
            s_overlayShowing = true;
            s_startPage = pageType;
            s_startData = data;

            // Simply load it additively over the existing scene.
            sceneService.LoadSceneAdditively(SceneIdentifiers.k_overlay);
        }
        else
        {
            // Ask directly if overlay is already open
            OverlayLocalDirector director = FindObjectOfType<OverlayLocalDirector>();
            if (director != null)
            {
                director.RequestPageChange(pageType, data);
            }
        }
    } // End of ShowOverlay().

    //! Displays the overlay when changing the specified page.
    public static void ShowOverlay(Action callback, PageType pageType = PageType.Undefined, object data = null)
    {
        ShowOverlay(pageType, data);
        // The callback is added even when the overlay was already open, so it runs on the next
        // close.
        OnOverlayClosed += callback;
    } // End of ShowOverlay().

    // Closes the overlay.
    // -------------------
    public void OnExitOverlay()
    {
        m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

        SceneService sceneService = GlobalDirector.Service<SceneService>();
        // Closing needs another scene underneath; with the overlay as the only scene the call does
        // nothing.
        if (sceneService.GetSceneCount() > 1)
        {           
            // The bar is locked so no input reaches pages during the exit animation.
            SetLoadingVisible (true, true);

            // Play exit animation
            m_animator.Play(k_animationOut);

            // Exiting animation takes time - wait for it to finish before unloading scenes.
            GlobalDirector.WaitFor(m_animator.GetAnimationLength(k_animationOut), () =>
            {
                sceneService.UnloadScene (SceneIdentifiers.k_overlay);
                s_overlayShowing = false;

                OnOverlayClosed.SafeInvoke();
                OnOverlayClosed = null;
            });
        }
    }

    // Handlers.
    // ---------
    private void OnConnected()
    {
        // Reset so the first selection always counts as a change.
        m_currentPage = PageType.Undefined;

        // Get initial page.
        PageType initialPage = m_startPage;
        // A requested start page wins over the inspector default once, then the static is cleared
        // so later opens do not reuse it.
        if (s_startPage != PageType.Undefined)
        {
            initialPage = s_startPage;
            s_startPage = PageType.Undefined;
        }

        object startParams = s_startData;
        s_startData = null;

        // Select the start page.
        m_navigationBar.SetSelected(initialPage, startParams);
    } // End of OnConnected().

    //! Sets the loading object's visible status.
    public void SetLoadingVisible(bool visible, bool lockBar = false)
    {
        // The bar is touched only when asked: while the spinner shows it is non-interactable, and
        // unlocked when it hides.
        if (lockBar)
        {
            SetNavigationBarInteractable(!visible);
        }

        m_loadingObject.SetActive(visible);
    } // End of SetLoadingVisible().

    //! Page change handler.
    private void OnPageChanged(PageType pageType, object data)
    {
        // Data is passed before RequestShow so the page builds with it.
        foreach (KeyValuePair<PageType, PageController> pair in m_dictionaryPageControllers)
        {
            if (pair.Key == pageType)
            {
                pair.Value.SetPageData(data);
                break;
            }
        }

        m_currentPage = pageType;

        // Shown without locking the bar; OnPageReady hides it for the current page.
        SetLoadingVisible(true, false);

        foreach (KeyValuePair<PageType, PageController> pair in m_dictionaryPageControllers)
        {
            if (pair.Key == pageType)
            {
                pair.Value.RequestShow();
            }
            else
            {
                pair.Value.RequestHide();
            }
        }
    } // End of OnPageChanged().

    //! Page controller ready handler.
    private void OnPageReady(PageController pageController)
    {
        // Any page becoming ready unlocks the bar, even one that is not current.
        SetNavigationBarInteractable(true);

        // Only deal with the current page's controller.            
        if (m_dictionaryPageControllers[m_currentPage] == pageController)
        {
            SetLoadingVisible(false, false);
        }            
    } // End of OnPageReady().
} // End of class OverlayLocalDirector.
}
