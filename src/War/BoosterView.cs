/*
 * Shop tile for a booster that shows its name, description and price, opens an info popup on
 * request and switches to a completed state once every card in the booster's pool is unlocked.
 * Initialise must run before OnInfoTapped or UpdateProgress, because it stores the data and
 * fetches the services both of them use.
 */
using UnityEngine;
using UnityEngine.Purchasing.Security;
using UnityEngine.UI;
using TMPro;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class BoosterView : PurchasableView
    {
        private const string k_stateCompleted = "completed";

        [SerializeField]
        private TextMeshProUGUI m_descriptionText;
        [SerializeField]
        private StateComponent m_stateComponent;

        private PopupService m_popupService;
        private CardInventoryService m_cardInventoryService;

        private BoosterData m_boosterData;
        private string m_description = string.Empty;

		public BoosterView()
		{
        }

        public void Initialise(BoosterData boosterData, string name, string description, string costDisplay)
        {
            m_boosterData = boosterData;
            m_description = description;
            m_popupService = GlobalDirector.Service<PopupService>();
            m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
            m_descriptionText.SafeText(description);
            SetName(name);
            SetCost(costDisplay);
        }

        public void OnInfoTapped()
        {
            // Queues the generic info popup and fills it with the description stored by
            // Initialise.
            PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
            popup.SetLocalisedHeaderText("BoosterInfoHeader");
            popup.SetBodyText(m_description);

            GlobalDirector.Service<AudioService>().PlaySFX(AudioIdentifiers.k_buttonPressed);
        }

        public void UpdateProgress()
        {
            int unlockedCards = 0;
            int cardCount = 0;
            foreach (string card in m_boosterData.m_cards)
            {
                if (m_cardInventoryService.IsCardUnlocked(card))
                {
                    unlockedCards ++;
                }

                cardCount ++;
            }

            // An empty card pool also counts as completed, since both counters stay at zero. The
            // state is only ever set to completed here and is never cleared.
            if (unlockedCards == cardCount)
            {
                m_stateComponent.SetState(k_stateCompleted);
            }
        }

    }
}
