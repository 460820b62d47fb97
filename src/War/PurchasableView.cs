/*
 * Displays one purchasable. Initialise looks up the localised name by the item's id, formats the
 * credits cost into the localised CreditDisplay template, and shows the first currency reward as a
 * plus-prefixed amount. The setters can also be called directly, and tapping raises OnSelected
 * with this view.
 */
using System;
using CoreFramework;
using FrameworkOverlay;
using TMPro;
using UnityEngine;

namespace War
{
    public class PurchasableView : MonoBehaviour
    {
        private const string k_amountFormat = "+{0}";

        [SerializeField]
        private TextMeshProUGUI m_cost;
        [SerializeField]
        private TextMeshProUGUI m_name;
        [SerializeField]
        private TextMeshProUGUI m_amount;

        public event Action<PurchasableView> OnSelected;

        public void Initialise(PurchasableData data)
        {
            var localisationService = GlobalDirector.Service<LocalisationService>();
            SetName(localisationService.GetGameText(data.m_id));
            
            var cost = data.m_costs.GetCostAmount("credits");
            var costText = string.Format(localisationService.GetGameText("CreditDisplay"), cost);
            SetCost(costText);

            var amount = data.m_rewards.GetFirstCurrencyAmount();
            // A reward amount of 5 shows "+5"; an amount of zero or less leaves the label empty.
            var amountText = amount > 0 ? string.Format(k_amountFormat, amount) : string.Empty;
            SetAmount(amountText);
        }

        public void SetCost(string cost)
        {
            m_cost.SafeText(cost);
        }

        public void SetAmount(string amount)
        {
            m_amount.SafeText(amount);
        }

        public void SetName(string name)
        {
            m_name.SafeText(name);
        }

        public virtual void OnTapped()
        {
            OnSelected.SafeInvoke(this);
        }
    }
}
