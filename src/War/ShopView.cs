/*
 * Holds the shop's UI containers and turns taps on item views into typed events. Each Add method
 * moves a view into its holder and subscribes to that view's tap event, and a private handler
 * re-raises the tap as the matching public event. ShopController listens to those events only
 * while it is idle. The view can also snap its scroll area to the named IAP or powerups block and
 * show or hide the covers and IAP sections.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;

namespace War
{
    public sealed class ShopView : SceneView
    {
        #region Private Properties
        private const string k_iapBlockName = "IAP";
        private const string k_powerupsBlockName = "Powerups";

        [SerializeField]
        private ScrollSnap m_scrollSnap;

        [SerializeField]
        private RectTransform m_boostersHolder;

        [SerializeField]
        private RectTransform m_coversHolder;
        [SerializeField]
        private GameObject m_coversObject;

        [SerializeField]
        private RectTransform m_powerupsHolder;

        [SerializeField]
        private RectTransform m_iapHolder;
        [SerializeField]
        private GameObject m_iapObject;

        #endregion

        #region Signals

        public event Action<BoosterView> OnBoosterSelected;
        public event Action<CoverView> OnCoverSelected;
        public event Action<PurchasableView> OnPowerupSelected;

        public event Action<IAPView> OnIAPSelected;

        #endregion Signals

        #region Public Methods
        public void AddBooster(BoosterView boosterView)
        {
            // Passing false to SetParent keeps the view's local layout values instead of
            // preserving its world position.
            boosterView.transform.SetParent(m_boostersHolder, false);

            boosterView.OnSelected += OnBoosterTapped;
        }

        public void AddCover(CoverView coverView)
        {
            coverView.transform.SetParent(m_coversHolder, false);
            coverView.OnCoverTapped += OnCoverTapped;

            // The covers section is shown as soon as any cover is added.
            ShowCovers(true);
        }

        public void AddPowerup(PurchasableView powerupView)
        {
            powerupView.transform.SetParent(m_powerupsHolder, false);
            powerupView.OnSelected += OnPowerupTapped;
        }

        public void AddIAP(IAPView iapView)
        {
            iapView.transform.SetParent(m_iapHolder, false);
            iapView.OnSelected += OnIAPTapped;
        }

        public void RemoveCover(CoverView coverView)
        {
            // Destroy takes effect at the end of the frame, so the cover being removed still
            // counts here; a count of 1 means it is the last active cover, so the section hides.
            if (m_coversHolder.ActiveChildrenCount() == 1)
            {
                ShowCovers(false);
            }
            Destroy(coverView.gameObject);
        }

        public void ShowIAPs(bool show)
        {
            m_iapObject.SafeSetActive(show);
        }

        public void ShowCovers(bool show)
        {
            m_coversObject.SafeSetActive(show);
        }

        public void OnCreditsTapped()
        {
            // The block name must match a block known to m_scrollSnap.
            m_scrollSnap.RequestSnap(k_iapBlockName);
        }

        public void OnPowerupsTapped()
        {
            m_scrollSnap.RequestSnap(k_powerupsBlockName);
        }
        #endregion Public Methods

        #region Private Methods   

        private void OnBoosterTapped(PurchasableView selectedView)
        {
            // Booster views raise a PurchasableView, which is cast back here; only booster views
            // are wired to this handler, through AddBooster.
            OnBoosterSelected?.Invoke((BoosterView)selectedView);
        }

        private void OnPowerupTapped(PurchasableView selectedView)
        {
            OnPowerupSelected?.Invoke(selectedView);
        }

        private void OnCoverTapped(CoverView selectedView)
        {
            OnCoverSelected?.Invoke(selectedView);
        }

        private void OnIAPTapped(IAPView iapView)
        {
            OnIAPSelected?.Invoke(iapView);
        }

        #endregion Private Methods
    }
}
