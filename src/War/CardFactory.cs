/*
 * Creates card and cover views from prefabs under Prefabs/Cards and, for game and gallery cards,
 * wraps them in controllers. The card paths load CardData through the card loader, instantiate a
 * prefab named after the card id, call the view's Initialise and then let a controller bind the
 * data. The public methods differ in prefab and in which extras they switch on, such as the
 * player's chosen cover, the card number, the new marker or hidden stats. Services are looked up
 * in OnCompleteInitialisation, so no card can be built before that step.
 */
using UnityEngine;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class CardFactory : Factory
    {
        private const string k_emptyCardPrefabPath = "Prefabs/Cards/CardEmpty";
        private const string k_gameCardPrefabPath = "Prefabs/Cards/CardItem";
        private const string k_galleryCardPrefabPath = "Prefabs/Cards/CardGallery";
        private const string k_galleryDetailsCardPrefabPath = "Prefabs/Cards/CardGalleryDetails";
        private const string k_coverCardPrefabPath = "Prefabs/Cards/CardCover";
        private const string k_coverCustomisePrefabPath = "Prefabs/Cards/CardCoverCustomise";
        private const string k_coverShopPrefabPath = "Prefabs/Cards/CardCoverShop";

        private GameProgressService m_gameProgressService;
        private CardDataLoader m_cardDataLoader;

		public CardFactory()
		{
		}

        protected override void OnCompleteInitialisation()
        {
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();
            m_cardDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;
        }

        public CardView CreateEmptyCard(string cardID)
        {
            // The empty card is a bare view that shows only the card number, with no controller
            // attached.
            var data = m_cardDataLoader.GetItem(cardID);
            var cardView = CreateCardView<CardView>(k_emptyCardPrefabPath, data);
            cardView.SetValue(data.m_number);
            return cardView;
        }

        public CardController CreateGameCard(CardData cardData)
        {
            var cardController = CreateCard(k_gameCardPrefabPath, cardData);
            // Game cards show the cover the player currently has selected in game progress.
            cardController.ShowCover(m_gameProgressService.CardCover);
            return cardController;
        }

        public CardGalleryController CreateGalleryCard(string cardID)
        {
            var cardController = CreateGalleryCard(k_galleryCardPrefabPath, cardID);
            // Grid gallery cards never show stats, so DisableStats leaves only the front state and
            // hides the arrows.
            cardController.DisableStats();
            cardController.ShowCover(m_gameProgressService.CardCover);
            cardController.ShowCardID();
            return cardController;
        }

        public CardGalleryController CreateGalleryDetailsCard(string cardID)
        {
            var cardController = CreateGalleryCard(k_galleryDetailsCardPrefabPath, cardID);
            // Detail cards keep the stats page, show the card number and flag the card as new if
            // the inventory says so.
            cardController.ShowCardID();
            cardController.RefreshNew();

            // Ensure card starts facing front
            cardController.m_cardView.ShowFrontImmediate();

            return cardController;
        }

        public CardView CreateCustomiseCover(CoverData coverData)
        {
            var go = ResourceUtils.LoadAndInstantiateGameObject(k_coverCustomisePrefabPath);
            go.name = coverData.m_id;
            CardView coverCard = go.GetComponentInChildren<CardView>();

            coverCard.Initialise();
            coverCard.ShowFrontImmediate();
            // The cover graphic is instantiated as a child of the card's graphics holder rather
            // than being set as an image path.
            ResourceUtils.LoadAndInstantiateGameObject(coverData.m_coverPath, coverCard.GraphicsHolder.transform);
            return coverCard;
        }

        public CoverView CreateShopCover(CoverData coverData)
        {
            return CreateCover(k_coverShopPrefabPath, coverData);
        }

        private CardController CreateCard(string prefabPath, string cardID)
        {
            var data = m_cardDataLoader.GetItem(cardID);
            return CreateCard(prefabPath, data);
        }

        private CardController CreateCard(string prefabPath, CardData cardData)
        {
            var cardView = CreateCardView<CardView>(prefabPath, cardData);
            var cardController = new CardController(m_ownerDirector, cardView);
            cardController.Initialise(cardData);
            return cardController;
        }

        private CardGalleryController CreateGalleryCard(string prefabPath, string cardID)
        {
            var data = m_cardDataLoader.GetItem(cardID);
            return CreateGalleryCard(prefabPath, data);
        }

        private CardGalleryController CreateGalleryCard(string prefabPath, CardData cardData)
        {
            var cardView = CreateCardView<CardGalleryView>(prefabPath, cardData);
            var cardController = new CardGalleryController(m_ownerDirector, cardView);
            cardController.Initialise(cardData);
            return cardController;
        }

        private TView CreateCardView<TView>(string prefabPath, CardData cardData) where TView : CardView
        {
            var go = ResourceUtils.LoadAndInstantiateGameObject(prefabPath);
            go.name = cardData.m_id;
            // GetComponent looks only on the prefab root, so card prefabs must carry the view
            // there. Cover prefabs, by contrast, are searched with GetComponentInChildren.
            TView view = go.GetComponent<TView>();

            // The view is initialised here without data, and the controller's Initialise passes
            // the CardData afterwards.
            view.Initialise();
            return view;
        }

        private CardView CreateRewardCover(string prefabPath, CoverData coverData)
        {
            var go = ResourceUtils.LoadAndInstantiateGameObject(prefabPath);
            go.name = coverData.m_id;
            CardView coverCard = go.GetComponentInChildren<CardView>();

            coverCard.Initialise();
            // Reward covers show the cover image through the card's place image path.
            coverCard.SetPlacePath(coverData.m_coverPath);
            return coverCard;
        }

        private CoverView CreateCover(string prefabPath, CoverData coverData)
        {
            var go = ResourceUtils.LoadAndInstantiateGameObject(prefabPath);
            go.name = coverData.m_id;
            CoverView coverView = go.GetComponentInChildren<CoverView>();

            coverView.SetCoverPath(coverData.m_coverPath);
            string creditString = LocalisationExtension.LocaliseGame("CreditDisplay");
            // The price is the cover's credits cost, formatted into the localised CreditDisplay
            // template.
            coverView.SetCost(string.Format(creditString, coverData.m_costs.GetCostAmount("credits")));
            return coverView;
        }


    }
}
