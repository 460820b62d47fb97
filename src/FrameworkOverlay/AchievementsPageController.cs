/*
 * Drives the achievements page: it passes the view's achievement presses and conversion requests
 * on, and keeps the view's list and point balance in step with the achievement and bank services.
 * Initialisation waits until the achievement service has run its first refresh. A page refresh
 * fetches progress from the server again before redrawing. While idling, unlock notices from the
 * service and finished conversions only set a flag, and the next idle update redraws the list and
 * balance once. The "AP" balance listener is added on entering the idling state and removed on
 * leaving it.
 */
using CoreFramework;

using System.Collections.Generic;

namespace FrameworkOverlay
{
  public sealed class AchievementsPageController : PageController
  {
    private AchievementsPageView m_achievementsPageView;

    private AchievementService m_achievementService;
    private BankService m_bankService;
    private GlobalBankService m_globalBankService;

    /// <summary>
    /// Whether there is currently a pending request to update all views.
    /// </summary>
    private bool m_refreshRequest = false;

    public AchievementsPageController(LocalDirector localDirector, PageView pageView) : base(localDirector, pageView)
    {
      m_achievementsPageView = pageView as AchievementsPageView;
      m_achievementsPageView.OnAchievementPressed += OnAchievementSelected;
      m_achievementsPageView.OnPointsConverted += OnAchievementPointsConverted;

      m_achievementService = GlobalDirector.Service<AchievementService>();
      // The service raises this after logged events unlock achievements. The handler only sets
      // m_refreshRequest, so the redraw waits for the idling state.
      m_achievementService.OnAchievementsChanged += OnAchievementsChanged;

      m_bankService = GlobalDirector.Service<BankService>();
      m_globalBankService = GlobalDirector.Service<GlobalBankService>();
    }

    protected override void InitialiseInternal(System.Action callback)
    {
      // The service sets this flag after a successful refresh of player data. Otherwise
      // OnAchievementsUpdated comes from its refresh on connection, which calls back on both
      // success and failure, so the page still initialises if that request fails.
      if (m_achievementService.m_achievementsUpdated)
      {
        m_achievementsPageView.Initialise(callback);
      }
      else
      {
        // The handler removes itself, so a later refresh does not initialise the page again.
        System.Action onAchievementsUpdated = null;
        onAchievementsUpdated = () =>
        {
          m_achievementService.OnAchievementsUpdated -= onAchievementsUpdated;
          m_achievementsPageView.Initialise(callback);
        };
        m_achievementService.OnAchievementsUpdated += onAchievementsUpdated;
      }
    }

    protected override void RefreshInternal(System.Action callback)
    {
      // The service calls back whether or not the player data request succeeds, so the view
      // redraws from whatever models it holds. The page callback is passed on to RefreshCurrency,
      // which runs it once any conversion rate lookup has returned.
      m_achievementService.RefreshAchievements(() =>
      {
        List<AchievementModel> achievements = m_achievementService.GetAchievements();
        m_achievementsPageView.RefreshAchievements(achievements);

        int points = m_bankService.GetBalance("AP");
        m_achievementsPageView.RefreshCurrency(points, callback);
      });
    }

    protected override void StartIdlingState()
    {
      base.StartIdlingState();

      // Every change to the "AP" balance goes straight to the view's currency display, with no
      // need to wait for the refresh flag.
      m_bankService.AddCurrencyListener("AP", OnAchievementPointsChanged);
    }

    protected override void UpdateIdlingState()
    {
      base.UpdateIdlingState();

      // If there has been a pending refresh request, update all views.
      if (m_refreshRequest)
      {
        List<AchievementModel> achievements = m_achievementService.GetAchievements();
        m_achievementsPageView.RefreshAchievements(achievements);

        int achievementPoints = m_bankService.GetBalance("AP");
        m_achievementsPageView.RefreshCurrency(achievementPoints);

        // Clearing the flag after the redraw means several requests made before this update cause
        // only one redraw.
        m_refreshRequest = false;
      }
    }

    protected override void EndIdlingState()
    {
      base.EndIdlingState();

      // Removing the same method group that StartIdlingState added detaches that listener, so
      // balance changes stop updating the view outside idling.
      m_bankService.RemoveCurrencyListener("AP", OnAchievementPointsChanged);
    }

    private void OnAchievementSelected(AchievementModel achievementModel)
    {
      m_overlayDirector.RequestPageChange(PageType.AchievementDetail, achievementModel);
    }

    /// <summary>
    /// Nothing happens if the local "AP" balance can't cover the amount. Once the loading indicator
    /// is shown, each branch below hides it: a zero rate, a declined popup, and the end of the
    /// conversion whether it worked or not.
    /// </summary>
    private void OnAchievementPointsConverted(int amount)
    {
      if (m_bankService.CanAfford("AP", amount))
      {
        m_overlayDirector.ShowLoading(this, true);

        m_globalBankService.RetrieveConversionRate("AP", (float conversionRate) =>
        {
          // A rate of 0 is taken to mean no rate is available; the flow stops with no popup.
          if (conversionRate != 0f)
          {
            // Rounded down: 130 points at a rate of 0.25 give 32.5, so 32 are offered.
            int amountConverted = UnityEngine.Mathf.FloorToInt(amount * conversionRate);
            string header = "ConversionConfirmHeader".LocaliseFramework();

            string body = "ConversionConfirmBodyFormat".LocaliseFramework();
            body = string.Format(body, amount, amountConverted);

            PopupYesNoView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion, true) as PopupYesNoView;
            popupView.SetHeaderText(header);
            popupView.SetBodyText(body);

            popupView.OnPopupDecided += (bool confirmed) =>
            {
              if (confirmed)
              {
                m_globalBankService.ConvertGlobalToLocalCurrency("AP", amount, amountConverted, (bool success) =>
                {
                  // The flag is set on failure as well as success, so the next idle update reloads
                  // the list and balance either way. The success branch reuses the captured header
                  // and body variables for the new text.
                  m_refreshRequest = true;

                  if (success)
                  {
                    header = "ConversionSuccessHeader".LocaliseFramework();

                    body = "ConversionSuccessBodyFormat".LocaliseFramework();
                    body = string.Format(body, amount, amountConverted);

                    PopupView infoPopupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
                    infoPopupView.SetHeaderText(header);
                    infoPopupView.SetBodyText(body);
                  }
                  else
                  {
                    PopupView errorPopupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
                    errorPopupView.SetHeaderText("ErrorHeader".LocaliseFramework());
                    errorPopupView.SetBodyText("ErrorBody".LocaliseFramework());
                  }

                  m_overlayDirector.HideLoading(this, true);
                });
              }
              else
              {
                m_overlayDirector.HideLoading(this, true);
              }
            };
          }
          else
          {
            m_overlayDirector.HideLoading(this, true);
          }
        });
      }
    }

    private void OnAchievementPointsChanged(string currencyID, BankService.Balance balance)
    {
      // RefreshCurrency fetches the conversion rate again when conversion is enabled, so each
      // balance change also updates the conversion layout.
      m_achievementsPageView.RefreshCurrency(balance.m_current);
    }

    private void OnAchievementsChanged(List<AchievementModel> achievements)
    {
      // Only the flag is set here. The redraw happens in UpdateIdlingState, so changes made while
      // the page is not idling show up once it idles again.
      m_refreshRequest = true;
    }
  }
}
