/*
 * Ties one powerup type to its on-screen view and keeps a cached count that follows the quantity
 * held by PowerupService. The constructor reads the starting quantity and subscribes to taps and
 * to the service's amount-changed event. TryUsePowerup spends a unit, offers a way to get more, or
 * fails, and answers through its callback. OnDispose removes the service subscription.
 */
using System;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class PowerupController : Controller
    {
        public event Action OnPowerupSelected;

        public PowerupView PowerupView
        {
            get
            {
                return m_powerupView;
            }
        }

        private PowerupView m_powerupView;
        private PowerupService m_powerupService;
        private PowerupType m_type;
        private int m_amount;
        /// <summary>
        /// When false, TryUsePowerup with zero stock fails at once and shows no get-more popup.
        /// DisableGetMore is the only place that changes it.
        /// </summary>
        private bool m_canGetMore = true;

        public PowerupController(LocalDirector localDirector, PowerupView powerupView, PowerupType type) : base(localDirector)
        {
            m_type = type;
            m_powerupView = powerupView;
            m_powerupView.OnSelected += OnTapped;

            m_powerupService = GlobalDirector.Service<PowerupService>();
            m_powerupService.OnPowerupAmountChanged += OnPowerupAmountChanged;

            m_amount = m_powerupService.GetQuantity(m_type);
            m_powerupView.SetAmount(m_amount);
        }

        public override void OnDispose()
        {
            m_powerupService.OnPowerupAmountChanged -= OnPowerupAmountChanged;
        }

        public void DisableGetMore()
        {
            m_canGetMore = false;
        }

        public int GetAmount()
        {
            return m_amount;
        }

        public void ShowPowerup()
        {
            m_powerupView.Show();
        }

        public void HidePowerup()
        {
            m_powerupView.Hide();
        }

        public void HidePowerupImmediate()
        {
            m_powerupView.HideImmediate();
        }

        /// <summary>
        /// With stock, the count drops and the view animates before the service withdraws the unit,
        /// so true arrives only after the animation. With no stock, the callback always gets false,
        /// even after a successful gain.
        /// </summary>
        public void TryUsePowerup(Action<bool> callback)
        {
            if (m_amount > 0)
            {
                DecreaseAmount(() =>
                {
                    m_powerupService.SpendPowerup(m_type);
                    callback.SafeInvoke(true);
                });
            }
            else if (m_canGetMore)
            {
                m_powerupService.TryGainPowerup(m_type, success =>
                {
                    callback.SafeInvoke(false);
                });
            }
            else
            {
                callback.SafeInvoke(false);
            }
        }

        private void OnTapped()
        {
            OnPowerupSelected.SafeInvoke();
        }

        private void IncreaseAmount(Action callback = null)
        {
            m_amount++;
            m_powerupView.ChangeAmount(m_amount, () => callback.SafeInvoke());
        }

        private void DecreaseAmount(Action callback)
        {
            // Until the animation finishes and SpendPowerup runs, the cached count is one below
            // the service's quantity.
            m_amount--;
            m_powerupView.ChangeAmount(m_amount, () => callback.SafeInvoke());
        }

        private void OnPowerupAmountChanged(PowerupType type)
        {
            // Events for other powerup types are ignored. A match overwrites the cached count with
            // the service value and sets it without animation.
            if (m_type == type)
            {
                m_amount = m_powerupService.GetQuantity(m_type);
                m_powerupView.SetAmount(m_amount);
            }
        }
    }
}
