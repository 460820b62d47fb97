/*
 * Sets up the card details scene: it registers the card factory and creates the details controller
 * from static fields that act as parameters set before the scene opens.
 */
using UnityEngine;

using CoreFramework;

namespace War
{
    public sealed class CardDetailsLocalDirector : LocalDirector
    {
        public static string s_cardID = string.Empty;
        public static bool s_showStats = true;
        public static SortDataType s_triviaSortData = SortDataType.Unspecified;

        [SerializeField]
        private CardDetailsView m_cardDetailsView;

        [SerializeField]
        private string m_defaultCard = "Austin";

        protected override void OnRegisteringLocalServices()
        {
            m_factorySupplier.RegisterFactory<CardFactory>();
        }

		protected override void StartInitialisedState()
		{
            // An empty card id falls back to the card set on the component.
            if (s_cardID == string.Empty)
            {
                s_cardID = m_defaultCard;
            }
            
            new CardDetailsController(this, m_cardDetailsView, s_cardID, s_showStats, s_triviaSortData);

            // Resets the parameters to their defaults so the next opening does not reuse this
            // card's settings.
            s_cardID = string.Empty;
            s_showStats = true;
            s_triviaSortData = SortDataType.Unspecified;
        }

    }
}
