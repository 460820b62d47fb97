/*
 * Button that plays a rewarded ad and credits a fixed reward. Awake resolves the services and
 * shows the localised reward text formatted with m_amount. OnWatchAd starts an ad only when none
 * is pending, and OnWatched clears that guard. On success, OnWatched deposits the reward into the
 * bank, logs a metrics source event and queues a popup showing the reward.
 */
using UnityEngine;
using TMPro;
using FrameworkOverlay;
using CoreFramework;

namespace War
{
    public sealed class WatchForRewardView : MonoBehaviour
    {
        [SerializeField]
        private string m_rewardID = "credits";

        [SerializeField]
        private int m_amount = 1;

        [SerializeField]
        private TextMeshProUGUI m_rewardDisplay;

        /// <summary>
        /// Localisation key whose format placeholder receives m_amount, used both for the label and
        /// for the success popup body.
        /// </summary>
        [SerializeField]
        private string m_rewardDisplayID = "CreditDisplay";

        private AdService m_adService;
        private AudioService m_audioService;
        private BankService m_bankService;
        private PopupService m_popupService;
        private MetricsService m_metricsService;

        private bool m_watching;

        private void Awake()
        {
            m_adService = GlobalDirector.Service<AdService>();
            m_audioService = GlobalDirector.Service<AudioService>();
            m_bankService = GlobalDirector.Service<BankService>();
            m_popupService = GlobalDirector.Service<PopupService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();

            string rewardString = string.Format(m_rewardDisplayID.Localise(), m_amount);
            m_rewardDisplay.SafeText(rewardString);
        }

        public void OnWatchAd()
        {
            // Taps are ignored while an ad is already pending, so one ad cannot be started twice.
            if (!m_watching)
            {
                m_watching = true;
                m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
                m_adService.ShowRewardedAd(OnWatched);
            }
        }

        private void OnWatched(bool success)
        {
            // Cleared before checking success, so a failed or skipped ad still lets the player try
            // again.
            m_watching = false;

            if (success)
            {
                // Deposits m_amount of m_rewardID only on success; nothing is credited otherwise.
                m_bankService.Deposit(m_rewardID, m_amount);

                m_metricsService.LogSourceEvent(m_rewardID, m_amount, MetricsIdentifiers.k_typeReward,
                    MetricsIdentifiers.k_shopAd);

                string rewardString = string.Format(m_rewardDisplayID.Localise(), m_amount);
                PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                popup.SetLocalisedHeaderText("VideoRewardHeader");
                popup.SetLocalisedBodyText("VideoRewardBodyFormat", rewardString);
            }
        }
    }
}
