/*
 * Wraps a CardView for a single card: it binds CardData to the view, forwards the view's tap event
 * and drives the view's cover, value reveal, well-placed and win animations. Services are looked
 * up in the constructor. Initialise must be called before RevealValue or ShowCardID, because
 * m_cardData stays null until then.
 */
using UnityEngine;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public class CardController : Controller
    {
        public event System.Action<CardView> OnCardTapped;

        public CardView m_cardView { get; private set; }
        public CardData m_cardData { get; private set; }

        protected CardInventoryService m_cardInventoryService;
        protected AudioService m_audioService;

        private LocalisationService m_localisationService;
        private CoverDataLoader m_coverDataLoader;

		public CardController(LocalDirector localDirector, CardView cardView) : base(localDirector)
		{
            m_cardData = null;

            m_cardView = cardView;
            // Re-raises the view's tap so that listeners subscribe to the controller rather than
            // to the view.
            m_cardView.OnCardTapped += (view) =>
            {
                OnCardTapped.SafeInvoke(view);
            };

            m_audioService = GlobalDirector.Service<AudioService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
            m_coverDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<CoverData>() as CoverDataLoader;
            
        }

        public virtual void Initialise(CardData cardData)
        {
            m_cardData = cardData;
            // The display name comes from the Names localisation table, keyed by the card id.
            m_cardView.Initialise(cardData, m_localisationService.GetText("Names", cardData.m_id));
            m_cardView.SetPlacePath(cardData.m_frontImagePath);
        }

        public void TeaseValue(System.Action callback = null)
        {
            m_cardView.TeaseValue(callback);
        }

        public void RevealValue(SortDataType sortType, System.Action callback = null)
        {
            // GetTextValue indexes m_sortData directly, so the card must have an entry for
            // sortType.
            string value = m_cardData.GetTextValue(sortType);
            m_cardView.RevealValue(value, callback);
        }

        public void ShowCover(string coverID)
        {
            var cover = m_coverDataLoader.GetItem(coverID);
            m_cardView.SetCoverPath(cover.m_coverPath);
        }

        public void ShowCardID()
        {
            m_cardView.SetValue(m_cardData.m_number);
        }

        public void TriggerWellPlaced(System.Action callback)
        {
            m_cardView.PlayWellPlaced(callback);
        }

        public void TriggerWin(int index)
        {
            // Keeps the animation index within 0 to 14, e.g. 20 plays 14 and -3 plays 0.
            int winAnimation = Mathf.Clamp(index, 0, 14);
            m_cardView.PlayWin(winAnimation);
        }

    }
}
