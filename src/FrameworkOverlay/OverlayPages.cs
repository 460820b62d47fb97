/*
 * Defines the overlay's page types, a navigation bar that turns taps into page changes, and a
 * controller base that each page controller extends. A shown page is initialised once, then
 * refreshed, then idles with per-frame updates, through the hooks InitialiseInternal,
 * RefreshInternal and the three idling methods; the first two must call their callback to move on.
 * Hiding ends idling and clears ready, and the flags checked in those callbacks keep late work
 * from reviving a hidden page. The friends and achievement detail controllers fill their views in
 * RefreshInternal; the rest keep the defaults.
 */
namespace FrameworkOverlay
{
using System;
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

public enum PageType
{
    Undefined,
    Profile,
    Games,
    GameDetail,
    Friends,
    FriendProfile,
    Achievements,
    AchievementDetail,
    Leaderboard
}

/// <summary>A page of the overlay; its controller shows and hides it.</summary>
public class PageView : MonoBehaviour
{
}

/// <summary>
/// The overlay's page icons: selecting one raises OnPageChanged with the page's data. Hidden
/// icons and a bar that is not interactable ignore taps.
/// </summary>
public class NavigationBar : MonoBehaviour
{
    readonly HashSet<PageType> m_hiddenPages = new HashSet<PageType>();
    bool m_interactable = true;

    public event Action<PageType, object> OnPageChanged;

    public void SetSelected(PageType page, object data)
    {
        // Raises the change at once, without the hidden and interactable checks that OnPageTapped
        // applies, so code can still open a hidden page.
        OnPageChanged.SafeInvoke(page, data);
    }

    public void SetHidden(PageType page, bool hidden)
    {
        if (hidden)
        {
            m_hiddenPages.Add(page);
        }
        else
        {
            m_hiddenPages.Remove(page);
        }
    }

    public void SetInteractable(bool interactable)
    {
        m_interactable = interactable;
    }

    /// <summary>The player's tap on a page icon.</summary>
    public void OnPageTapped(PageType page)
    {
        if (m_interactable && !m_hiddenPages.Contains(page))
        {
            SetSelected(page, null);
        }
    }
}

/// <summary>
/// Drives one overlay page: shown, it is initialised once, refreshed, reported ready and then
/// idles until hidden. Work that ends after the page was hidden leaves it hidden.
/// </summary>
public class PageController : Controller
{
    protected OverlayLocalDirector m_overlayDirector;
    protected PopupService m_popupService;
    protected object m_pageData;

    readonly PageView m_pageView;
    bool m_initialised;
    bool m_shown;
    /// <summary>
    /// Set only between StartIdlingState and EndIdlingState, so each start is paired with one end.
    /// </summary>
    bool m_idling;

    /// <summary>
    /// True from OnPageReady until the next hide.
    /// </summary>
    public bool m_ready;
    public event Action<PageController> OnPageReady;

    public PageController(LocalDirector localDirector, PageView pageView) : base(localDirector)
    {
        // Null when the director is not an OverlayLocalDirector.
        m_overlayDirector = localDirector as OverlayLocalDirector;
        m_popupService = GlobalDirector.Service<PopupService>();
        m_pageView = pageView;
    }

    public void SetPageData(object data)
    {
        m_pageData = data;
    }

    public void RequestShow()
    {
        // Hiding first ends any idling and clears ready, so showing a page that is already shown
        // runs a fresh refresh and a fresh ready.
        RequestHide();
        m_shown = true;
        m_pageView.gameObject.SetActive(true);
        if (m_initialised)
        {
            Refresh();
        }
        else
        {
            // Initialisation may finish later; if the page was hidden meanwhile, m_initialised is
            // still set but no refresh runs until the next show.
            InitialiseInternal(() =>
            {
                m_initialised = true;
                if (m_shown)
                {
                    Refresh();
                }
            });
        }
    }

    public void RequestHide()
    {
        if (m_idling)
        {
            m_idling = false;
            EndIdlingState();
        }
        m_shown = false;
        m_ready = false;
        m_pageView.gameObject.SetActive(false);
    }

    void Refresh()
    {
        RefreshInternal(() =>
        {
            // A refresh answering after a hide finds m_shown false and does nothing. If two
            // refreshes overlap, as when a page is shown twice in a row, the first to answer makes
            // it ready and the second sees m_idling and is dropped.
            if (m_shown && !m_idling)
            {
                m_ready = true;
                OnPageReady.SafeInvoke(this);
                // Set after OnPageReady and before StartIdlingState, so Update starts calling
                // UpdateIdlingState from the next frame.
                m_idling = true;
                StartIdlingState();
            }
        });
    }

    public override void Update()
    {
        if (m_idling)
        {
            UpdateIdlingState();
        }
    }

    /// <summary>
    /// The defaults call back at once, so a page without overrides becomes ready inside
    /// RequestShow.
    /// </summary>
    protected virtual void InitialiseInternal(Action callback)
    {
        callback.SafeInvoke();
    }

    protected virtual void RefreshInternal(Action callback)
    {
        callback.SafeInvoke();
    }

    protected virtual void StartIdlingState()
    {
    }

    protected virtual void UpdateIdlingState()
    {
    }

    protected virtual void EndIdlingState()
    {
    }
} // End of class PageController.

public sealed class ProfilePageController : PageController
{
    public ProfilePageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView) { }
}

public sealed class GamesPageController : PageController
{
    public GamesPageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView) { }
}

public sealed class GameDetailPageController : PageController
{
    public GameDetailPageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView) { }
}

public sealed class FriendsPageController : PageController
{
    readonly FriendsPageView m_friendsPageView;

    public FriendsPageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView)
    {
        m_friendsPageView = pageView as FriendsPageView;
        // The view's tap event reaches this controller for its whole lifetime; nothing here
        // unsubscribes it.
        m_friendsPageView.OnFriendPressed += OnFriendSelected;
    }

    protected override void RefreshInternal(Action callback)
    {
        // The page reports ready only once the friends list comes back; a failed request yields an
        // empty list, which still refreshes the page and makes it ready.
        GlobalDirector.Service<FriendsService>().RetrieveFriends(friends =>
        {
            m_friendsPageView.RefreshFriends(friends);
            callback.SafeInvoke();
        });
    }

    // The overlay closes on the challenge, and the lobby under it searches for the friend's room.
    void OnFriendSelected(string friendID, ProfileData profile)
    {
        GlobalDirector.Service<MultiplayerService>().ChallengeFriend(friendID, profile);
        // The challenge is issued before the overlay closes.
        m_overlayDirector.OnExitOverlay();
    }
}

public sealed class FriendProfilePageController : PageController
{
    public FriendProfilePageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView) { }
}

public sealed class AchievementDetailPageController : PageController
{
    readonly AchievementDetailPageView m_achievementDetailPageView;

    public AchievementDetailPageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView)
    {
        m_achievementDetailPageView = pageView as AchievementDetailPageView;
    }

    // The page data is the achievement tapped on the achievements page.
    protected override void RefreshInternal(Action callback)
    {
        // Uses whatever page data was set before showing; anything that is not an AchievementModel
        // arrives here as null.
        m_achievementDetailPageView.ShowAchievement(m_pageData as AchievementModel);
        callback.SafeInvoke();
    }
}

public sealed class LeaderboardPageController : PageController
{
    public LeaderboardPageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView) { }
}
}
