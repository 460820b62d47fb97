/*
 * Runs the shop scene: it builds views for boosters, powerups, covers and IAP products from
 * metadata loaders and services, then reacts to the player's selections. A two-state FSM orders
 * the work. Initialising fills the ShopView and asks IAPService to add products once it is ready,
 * and the tutorial's shop-opened callback fires the Idle action. Entering Idling registers the
 * back button and subscribes to the view's selection events, and leaving Idling unsubscribes them.
 * Each created view is mapped to its data, so the handlers can look up what was tapped. Credit
 * purchases check affordability, confirm, spend, then load the rewards scene or unlock a cover,
 * and log metrics.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkOverlay;
using CoreFramework;
using UnityEngine;

namespace War
{
    public sealed class ShopController : SceneController
    {
        /// <summary>
        /// The only transition is the Idle action, which moves from Initialising to Idling; there
        /// is no path back.
        /// </summary>
        private sealed class ShopControllerFSM : FSMData
        {
            public enum State { Initialising, Idling }
            public enum Action { Idle }

            public ShopControllerFSM()
            {
                AddTransitionInfo
                (
                    Action.Idle, State.Initialising, State.Idling
                );
            }
        }

        /// <summary>
        /// An IAP prefab is loaded from this folder plus the product id, with k_defaultIAPView used
        /// when no product-specific prefab exists.
        /// </summary>
        private const string k_iapViewFolder = "Prefabs/IAPs/";
        private const string k_defaultIAPView = "IAPView";

        private FSM<ShopControllerFSM> m_fsm;

        private ShopView m_shopView;

        private CardInventoryService m_cardInventoryService;
        private PopupService m_popupService;
        private TutorialService m_tutorialService;
        private IAPService m_iapService;
        private TransactionService m_transactionService;
        private LocalisationService m_localisationService;
        private AttributionService m_attributionService;
        private MetricsService m_metricsService;

        private PurchasableDataLoader m_purchasableLoader;
        private GameProgressService m_gameProgressService;
        private PurchasableFactory m_purchasableFactory;
        private BoosterDataLoader m_boosterLoader;
        private BoosterFactory m_boosterFactory;
        private CoverDataLoader m_coverLoader;
        private CardFactory m_cardFactory;

        /// <summary>
        /// These four maps go from each created view back to its data, so the tap handlers can
        /// index them with the view they receive; a view that was never added here would make that
        /// lookup throw.
        /// </summary>
        private Dictionary<CoverView, CoverData> m_covers = new Dictionary<CoverView, CoverData>();
        private Dictionary<BoosterView, BoosterData> m_boosters = new Dictionary<BoosterView, BoosterData>();
        private Dictionary<PurchasableView, PurchasableData> m_purchasables = new Dictionary<PurchasableView, PurchasableData>();
        private Dictionary<IAPView, IAPProductData> m_iaps = new Dictionary<IAPView, IAPProductData>();

        /// <summary>
        /// Set by StartOnPowerups, then read and cleared the first time Idling starts.
        /// </summary>
        private bool m_snapToPowerups;

        /// <summary>
        /// Resolves every service, loader and factory up front and starts the menu music; the FSM
        /// is built here but does not run until Start is called.
        /// </summary>
        public ShopController(LocalDirector localDirector, ShopView view) : base(localDirector, view, string.Empty)
        {
            m_shopView = view;
            m_purchasableLoader = GlobalDirector.Service<MetadataService>().GetLoader<PurchasableData>() as PurchasableDataLoader;
            m_purchasableFactory = localDirector.GetFactory<PurchasableFactory>();

            m_audioService.PlayMusic(AudioIdentifiers.k_musicMainMenu, loop: true);

            m_boosterLoader = GlobalDirector.Service<MetadataService>().GetLoader<BoosterData>() as BoosterDataLoader;
            m_boosterFactory = localDirector.GetFactory<BoosterFactory>();

            m_coverLoader = GlobalDirector.Service<MetadataService>().GetLoader<CoverData>() as CoverDataLoader;
            m_cardFactory = localDirector.GetFactory<CardFactory>();

            m_gameProgressService = GlobalDirector.Service<GameProgressService>();

            m_iapService = GlobalDirector.Service<IAPService>();

            m_tutorialService = GlobalDirector.Service<TutorialService>();

            m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
            m_popupService = GlobalDirector.Service<PopupService>();

            m_transactionService = GlobalDirector.Service<TransactionService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            
            m_attributionService = GlobalDirector.Service<AttributionService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();

            m_fsm = new FSM<ShopControllerFSM>();
            // Initialising has only an enter action, while Idling also has an end action so that
            // its event subscriptions are undone when the state ends.
            m_fsm.AddStateBinding<ShopControllerFSM.State>(ShopControllerFSM.State.Initialising, StartInitialisingState);
            m_fsm.AddStateBinding<ShopControllerFSM.State>(ShopControllerFSM.State.Idling, StartIdlingState, endAction: EndIdlingState);
        }

        /// <summary>
        /// Forwards each frame to the FSM.
        /// </summary>
        public override void Update()
        {
            m_fsm.Update();
        }

        /// <summary>
        /// Must be called after construction; it enters Initialising, which runs
        /// StartInitialisingState.
        /// </summary>
        public void Start()
        {
            m_fsm.Start(ShopControllerFSM.State.Initialising);
        }

        public void StartOnPowerups()
        {
            m_snapToPowerups = true;
            Start();
        }

        private void StartInitialisingState()
        {
            List<BoosterData> boosters = m_boosterLoader.GetAllItems();
            // Boosters are sorted ascending by m_index, so lower indices are added to the view
            // first.
            boosters.Sort((booster1, booster2) => booster1.m_index.CompareTo(booster2.m_index));
            foreach (BoosterData boosterData in boosters)
            {
                BoosterView boosterView = m_boosterFactory.CreateShopBooster(boosterData);
                m_boosters.Add(boosterView, boosterData);
                m_shopView.AddBooster(boosterView);
            }

            List<PurchasableData> powerups = m_purchasableLoader.GetItemsWithType(PurchasableIdentifiers.k_powerups);
            foreach (PurchasableData purchasableData in powerups)
            {
                PurchasableView purchasableView = m_purchasableFactory.CreatePurchasable(purchasableData);
                m_purchasables.Add(purchasableView, purchasableData);
                m_shopView.AddPowerup(purchasableView);
            }

            // The "Default" cover is inserted at the front so that it appears before every
            // unlockable cover; each cover's locked look comes from the card inventory.
            CoverData defaultCover = m_coverLoader.GetItem("Default");
            List<CoverData> covers = m_coverLoader.GetAllUnlockables();
            covers.Insert(0, defaultCover);
            foreach (CoverData coverData in covers)
            {
                CoverView coverView = m_cardFactory.CreateShopCover(coverData);
                bool isUnlocked = m_cardInventoryService.IsCoverUnlocked(coverData.m_id);
                coverView.SetUnlocked(isUnlocked);
                m_covers.Add(coverView, coverData);
                m_shopView.AddCover(coverView);
            }

            // IAP views can therefore arrive later than the other blocks, whenever IAPService
            // reports that it is initialised.
            m_iapService.CallWhenInitialised(InitialiseIAPs);

            // The shop only becomes idle, and so only accepts taps, after the tutorial's callback
            // runs.
            m_tutorialService.ShowShopOpened(() => { m_fsm.ExecuteAction(ShopControllerFSM.Action.Idle); });
        }

        private void InitialiseIAPs()
        {
            List<IAPProductData> iaps = m_iapService.GetProducts();
            foreach (IAPProductData iapData in iaps)
            {
                // For a product id P, this tries the resource path P under k_iapViewFolder; if
                // that yields null, it instantiates the default IAPView prefab, still named P.
                GameObject obj = ResourceUtils.LoadAndInstantiateGameObject(k_iapViewFolder + iapData.m_id, name: iapData.m_id);
                if (obj == null)
                {
                    obj = ResourceUtils.LoadAndInstantiateGameObject(k_iapViewFolder + k_defaultIAPView, name: iapData.m_id);
                }

                IAPView iapView = obj.GetComponent<IAPView>();
                // Shop text comes from the product's localised title, description and price
                // string.
                iapView.m_name.SafeText(iapData.m_localisedTitle);
                iapView.m_description.SafeText(iapData.m_localisedDescription);
                iapView.m_cost.SafeText(iapData.m_localisedPriceString);

                m_iaps.Add(iapView, iapData);
                m_shopView.AddIAP(iapView);
            }
        }

        private void StartIdlingState()
        {
            RegisterBackButton();

            m_shopView.OnBoosterSelected += OnBoosterSelected;
            m_shopView.OnCoverSelected += OnCoverSelected;
            m_shopView.OnPowerupSelected += OnPowerupSelected;
            m_shopView.OnIAPSelected += OnIAPTapped;

            // Cleared before snapping so that the snap happens only once per StartOnPowerups call.
            if (m_snapToPowerups)
            {
                m_snapToPowerups = false;
                m_shopView.OnPowerupsTapped();
            }
        }

        private void OnIAPTapped(IAPView iapView)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            // The view must have been registered by InitialiseIAPs, otherwise the dictionary
            // lookup throws.
            IAPProductData iapData = m_iaps[iapView];
            // The result popup depends on status: Complete shows the success text, InvalidReceipt
            // shows the failed body, and any other status shows the failed-with-no-charge body.
            m_iapService.BuyProductID(iapData.m_id, (status) =>
            {
                PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                if (status == PurchaseStatus.Complete)
                {
                    popup.SetLocalisedHeaderText("IAPSuccessHeader");
                    popup.SetLocalisedBodyText("IAPSuccessBody");
                }
                else if (status == PurchaseStatus.InvalidReceipt)
                {
                    popup.SetLocalisedHeaderText("IAPFailedHeader");
                    popup.SetLocalisedBodyText("IAPFailedBody");
                }
                else
                {
                    popup.SetLocalisedHeaderText("IAPFailedHeader");
                    popup.SetLocalisedBodyText("IAPFailedNoCharge");
                }
            });
        }

        private void OnPowerupSelected(PurchasableView purchasableView)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            PurchasableData purchasableData = m_purchasables[purchasableView];
            // The purchasable's own m_type serves as both the localisation key for the item name
            // and the metrics purchase type.
            HandleTransaction(purchasableData.m_costs, purchasableData.m_rewards, purchasableData.m_type, (success) =>
            {
                if (success)
                {
                    // Requires at least one currency reward, because First throws on an empty
                    // collection; only that first currency and amount are logged.
                    var reward = purchasableData.m_rewards.m_currencies.First();
                    m_metricsService.LogSourceEvent(reward.Key, reward.Value, MetricsIdentifiers.k_typePurchase,
                        purchasableData.m_type);
                }
            });
        }

        private void OnBoosterSelected(BoosterView boosterView)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            BoosterData boosterData = m_boosters[boosterView];

            // Rewards are rolled before the confirm popup appears, so cancelling discards that
            // roll and a later tap rolls again.
            var rewards = ChooseRewards(boosterData);
            // No items means no card was left to give, for example when every card in the booster
            // is already unlocked, so an info popup replaces the purchase.
            if (rewards.m_items.Count > 0)
            {
                HandleTransaction(boosterData.m_costs, rewards, "Booster", success =>
                {
                    if (success)
                    {
                        // Logs one CardUnlock event for each card id in the confirmed rewards.
                        List<string> unlockedCards = rewards.GetItemIDs("Card");
                        foreach (string unlockedCard in unlockedCards)
                        {
                            m_metricsService.LogEvent("CardUnlock", "Booster",
                                unlockedCard);
                        }
                    }
                });
            }
            else
            {
                PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                popup.SetHeaderText(m_localisationService.GetGameText("NoPossibleRewardHeader"));
                popup.SetBodyText(m_localisationService.GetGameText("NoPossibleRewardBody"));
            }
        }

        /// <summary>
        /// Subscribed by HandleTransaction just before the rewards scene loads. When the shop scene
        /// becomes active again, it unsubscribes itself and refreshes the progress shown on every
        /// booster view.
        /// </summary>
        private void OnSceneActive(string sceneName)
        {
            if (sceneName == SceneIdentifiers.k_shop)
            {
                m_sceneService.OnSceneActive -= OnSceneActive;
                foreach (var booster in m_boosters)
                {
                    booster.Key.UpdateProgress();
                }
            }
        }

        private void OnCoverSelected(CoverView coverView)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            // Tapping an unlocked cover offers to equip it; a locked cover goes through the credit
            // purchase path instead.
            if (coverView.IsUnlocked())
            {
                PopupYesNoView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion) as PopupYesNoView;
                popup.SetHeaderText(m_localisationService.GetGameText("EquipCoverHeader"));
                popup.SetBodyText(m_localisationService.GetGameText("EquipCoverBody"));
                popup.OnPopupDecided += (confirmed) =>
                {
                    if (confirmed)
                    {
                        // The active cover is set from the view's GameObject name, not from
                        // CoverData.m_id.
                        m_gameProgressService.SetActiveCover(coverView.name);
                    }
                };
            }
            else
            {
                CoverData coverData = m_covers[coverView];

                // Only the credits amount is shown to the player, while CanAfford checks the whole
                // costs container.
                int cost = coverData.m_costs.GetCostAmount("credits");
                if (m_transactionService.CanAfford(coverData.m_costs))
                {
                    ShowConfirmPopup(m_localisationService.GetGameText("Cover"), cost, () =>
                    {
                        // Debit the costs
                        m_transactionService.Spend(coverData.m_costs);

                        // Log sink event.
                        m_metricsService.LogSinkCreditsEvent(cost, MetricsIdentifiers.k_typePurchase, "Cover");

                        // Unlock the cover
                        m_cardInventoryService.SetCoverUnlocked(coverData.m_id);

                        // Show success popup
                        PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                        popup.SetHeaderText(m_localisationService.GetGameText("PurchaseHeader"));
                        popup.SetBodyText(m_localisationService.GetGameText("PurchaseBody"));
                        // The cover view shows as unlocked only once the success popup is
                        // dismissed, even though the inventory was updated before that.
                        popup.OnPopupDismissed += (view) =>
                        {
                            coverView.SetUnlocked(true);
                        };
                    });
                }
                else
                {
                    // Show cannot afford popup.
                    PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                    popup.SetHeaderText(m_localisationService.GetGameText("CannotAffordHeader"));
                    // The cost is passed as the format argument of the body text.
                    popup.SetBodyText(m_localisationService.GetGameText("CannotAffordBodyFormat"), cost);
                }
            }
        }

        /// <summary>
        /// Mirrors StartIdlingState, so the view events reach this controller only while it is
        /// idle.
        /// </summary>
        private void EndIdlingState()
        {
            UnregisterBackButton();

            m_shopView.OnIAPSelected -= OnIAPTapped;
            m_shopView.OnBoosterSelected -= OnBoosterSelected;
            m_shopView.OnCoverSelected -= OnCoverSelected;
            m_shopView.OnPowerupSelected -= OnPowerupSelected;
        }

        /// <summary>
        /// Picks up to m_rewardsAmount card rewards, each with quantity 1, chosen at random from
        /// the booster's cards that are not yet unlocked. The loop ends either when enough cards
        /// are chosen or when the candidate list is empty. For example, a booster with 5 cards, 3
        /// of them unlocked, and an amount of 3 yields 2 cards.
        /// </summary>
        private RewardsContainer ChooseRewards(BoosterData boosterData)
        {
            RewardsContainer rewards = new RewardsContainer();

            // Get all unlockable card IDs
            List<string> potentialCardIDs = GetPotentialCards(boosterData);
            List<InventoryItem> cards = new List<InventoryItem>();

            while (cards.Count < boosterData.m_rewardsAmount)
            {
                if (potentialCardIDs.Count == 0)
                {
                    break;
                }

                cards.Add(new InventoryItem(potentialCardIDs.ExtractRandom(), 1));
            }

            // The "Card" entry is added only when at least one card was chosen, so otherwise
            // m_items stays empty, which is what OnBoosterSelected tests.
            if (cards.Count > 0)
            {
                rewards.m_items.Add("Card", cards);
            }

            return rewards;
        }

        private List<string> GetPotentialCards(BoosterData boosterData)
        {
            // Works on a copy, so removing unlocked ids does not change the booster's own card
            // list.
            List<string> potentialCards = new List<string>(boosterData.m_cards);
            List<string> unlockedCards = m_cardInventoryService.GetUnlockedCardIDs();

            foreach (string unlockedCard in unlockedCards)
            {
                potentialCards.RemoveIfContained(unlockedCard);
            }

            return potentialCards;
        }

        /// <summary>
        /// Queues a yes/no popup whose body is ConfirmPurchaseBody formatted with the item name and
        /// the CreditDisplay text formatted with the cost. The confirm or cancel callback runs
        /// through SafeInvoke, and the cancel callback defaults to null.
        /// </summary>
        private void ShowConfirmPopup(string itemName, int cost, System.Action callbackConfirmed, System.Action callbackCancelled = null)
        {
            PopupYesNoView confirmPopup = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion) as PopupYesNoView;
            confirmPopup.SetHeaderText(m_localisationService.GetGameText("ConfirmPurchaseHeader"));

            string creditCostString = string.Format(m_localisationService.GetGameText("CreditDisplay"), cost);
            string confirmPurchaseBody = string.Format(m_localisationService.GetGameText("ConfirmPurchaseBody"), itemName, creditCostString);

            confirmPopup.SetBodyText(confirmPurchaseBody);
            confirmPopup.OnPopupDecided += (confirmed) =>
            {
                if (confirmed)
                {
                    callbackConfirmed.SafeInvoke();
                }
                else
                {
                    callbackCancelled.SafeInvoke();
                }
            };
        }

        /// <summary>
        /// Shared credit purchase flow. If the costs are affordable, it asks for confirmation and,
        /// on yes, spends the costs, hands the rewards to the rewards scene, loads that scene
        /// additively and logs the purchase. The callback receives true only after a confirmed
        /// spend, and false on cancel or when the player cannot afford the item.
        /// </summary>
        private void HandleTransaction(CostsContainer costs, RewardsContainer rewards, string purchaseTypeID,
            System.Action<bool> callback = null)
        {
            // Determine the credit cost.
            int cost = costs.GetCostAmount("credits");

            if (m_transactionService.CanAfford(costs))
            {
                // Show confirmation popup.
                ShowConfirmPopup(m_localisationService.GetGameText(purchaseTypeID), cost, () =>
                {
                    // If confirmed,
                    // Debit the transaction.
                    m_transactionService.Spend(costs);

                    // Load Rewards Screen with boosters based on confirmed transaction.
                    RewardsLocalDirector.s_rewards = rewards;

                    // Subscribing before the load lets OnSceneActive refresh booster progress when
                    // the shop scene becomes active again.
                    m_sceneService.OnSceneActive += OnSceneActive;
                    m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_rewards);

                    // Log the event.
                    string purchaseMetricsID = string.Format(MetricsIdentifiers.k_shopBoughtFormat, purchaseTypeID);
                    // The attribution event name is k_shopBoughtFormat filled with the purchase
                    // type id.
                    m_attributionService.LogCustomEvent(purchaseMetricsID);

                    m_metricsService.LogSinkCreditsEvent(cost, MetricsIdentifiers.k_typePurchase, purchaseTypeID);

                    // Return success to the callback.
                    callback?.Invoke(true);
                },
                () =>
                {
                    // Call the callback.
                    callback?.Invoke(false);
                });
            }
            else
            {
                // If the player cannot afford the booster, show a popup to tell them so.
                PopupView cannotAffordPopup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                cannotAffordPopup.SetHeaderText(m_localisationService.GetGameText("CannotAffordHeader"));
                // This is the same cannot-afford popup as the cover path, with the credit cost as
                // its format argument.
                cannotAffordPopup.SetBodyText(m_localisationService.GetGameText("CannotAffordBodyFormat"), cost);

                // Call the callback.
                callback?.Invoke(false);
            }
        }
    }
}
