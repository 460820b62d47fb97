/*
 * Stores powerups as bank currencies keyed by their enum names and relays bank balance changes as
 * typed events. TryGainPowerup shows a question popup. With ads enabled it offers a rewarded
 * video, which needs a connection and deposits k_rewardAmount units on success. Otherwise it sends
 * the player to the shop. OnCompleteInitialisation must run before any other member, because it
 * resolves every service used here.
 */
using System;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class PowerupService : Service
    {
        /// <summary>
        /// Units deposited for each successful rewarded ad, for example a balance of 0 becomes 3.
        /// </summary>
        private const int k_rewardAmount = 3;

        public event Action<PowerupType> OnPowerupAmountChanged;

        private AdService m_adService;
        private BankService m_bankService;
        private MetricsService m_metricsService;
        private PopupService m_popupService;
        private SceneService m_sceneService;
        private ConnectionService m_connectionService;

        public override void OnCompleteInitialisation()
        {
            m_adService = GlobalDirector.Service<AdService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();
            m_popupService = GlobalDirector.Service<PopupService>();
            m_sceneService = GlobalDirector.Service<SceneService>();
            m_connectionService = GlobalDirector.Service<ConnectionService>();
            m_bankService = GlobalDirector.Service<BankService>();

            // One listener is registered for each enum name. This matches GetPowerupID, so every
            // powerup balance change reaches OnPowerupBalanceChanged.
            string[] powerupTypes = Enum.GetNames(typeof(PowerupType));
            foreach (string type in powerupTypes)
            {
                m_bankService.AddCurrencyListener(type, OnPowerupBalanceChanged);
            }
        }

        public int GetQuantity(PowerupType type)
        {
            return m_bankService.GetBalance(GetPowerupID(type));
        }

        public void SpendPowerup(PowerupType type)
        {
            m_bankService.Withdraw(GetPowerupID(type), 1);
        }

        public void TryGainPowerup(PowerupType type, Action<bool> callback)
        {
            PopupYesNoView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion, true) as PopupYesNoView;
            popup.SetLocalisedHeaderText("OutOfPowerupHeader");
            popup.SetLocalisedCancelButtonText("CancelPowerupButton");

            if (GameSettings.Instance().AdsEnabled)
            {
                popup.SetLocalisedBodyText("WatchPowerupVideoBody");
                popup.SetLocalisedConfirmButtonText("WatchButton");

                popup.OnPopupDecided += (confirmed) =>
                {
                    if (confirmed)
                    {
                        GainPowerUpWithAd(type, callback);
                    }
                    else
                    {
                        callback.SafeInvoke(false);
                    }
                };
            }
            else
            {
                popup.SetLocalisedBodyText("PurchasePowerupBody");
                popup.SetLocalisedConfirmButtonText("PurchasePowerupButton");

                // In the purchase branch the callback always receives false. A confirm only opens
                // the shop, with static flags set first so the shop knows where to snap.
                popup.OnPopupDecided += (confirmed) =>
                {
                    if (confirmed)
                    {
                        ShopLocalDirector.s_exitSceneID = string.Empty;
                        ShopLocalDirector.s_snapToPowerups = true;
                        m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_shop, null);
                    }

                    callback.SafeInvoke(false);
                };
            }
        }

        public string GetPowerupID(PowerupType type)
        {
            return type.ToString();
        }

        private void RewardPowerup(PowerupType type)
        {
            m_bankService.Deposit(GetPowerupID(type), k_rewardAmount);
        }

        private void OnPowerupBalanceChanged(string currencyID, BankService.Balance balance)
        {
            // Converts the currency ID back to the enum. This works because the IDs are produced
            // by GetPowerupID from enum names.
            OnPowerupAmountChanged.SafeInvoke(CoreFramework.Json.JsonWrapper.AsEnum<PowerupType>(currencyID));
        }

        /// <summary>
        /// First waits for the connection request to finish, then shows the rewarded ad only if
        /// online. It deposits and logs metrics only when the ad reports success, and otherwise
        /// passes the result on.
        /// </summary>
        private void GainPowerUpWithAd(PowerupType type, Action<bool> callback)
        {
            // Request a connection.
            m_connectionService.RequestConnect(() =>
            {
                if (m_connectionService.m_isOnline)
                {
                    m_adService.ShowRewardedAd((success) =>
                    {
                        if (success)
                        {
                            RewardPowerup(type);
                            m_metricsService.LogSourceEvent(GetPowerupID(type), k_rewardAmount, MetricsIdentifiers.k_typeReward, MetricsIdentifiers.k_video);
                        }

                        callback.SafeInvoke(success);
                    });
                }
                else
                {
                    callback.Invoke(false);
                }
            });
        }
    }
}
