/*
 * Entry point of the shop scene. It registers the factories that ShopController fetches, then
 * creates and starts the controller once initialised. Two static fields let another scene choose
 * the exit scene and whether to open on powerups before loading the shop. Both fields return to
 * their defaults after each use, so the choice applies to one visit only.
 */
using FrameworkOverlay;
using CoreFramework;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace War
{
    public sealed class ShopLocalDirector : LocalDirector
    {
        public static string s_exitSceneID = SceneIdentifiers.k_mainMenu;
        public static bool s_snapToPowerups = false;

        [SerializeField]
        private ShopView m_shopView;

        protected override void OnRegisteringLocalServices()
        {
            m_factorySupplier.RegisterFactory<BoosterFactory>();
            m_factorySupplier.RegisterFactory<CardFactory>();
            m_factorySupplier.RegisterFactory<PurchasableFactory>();
        }

        protected override void StartInitialisedState()
        {
            ShopController controller = new ShopController(this, m_shopView);
            // The exit scene is consumed here, and the default is restored for the next shop
            // visit.
            controller.SetExitScene(s_exitSceneID);
            s_exitSceneID = SceneIdentifiers.k_mainMenu;

            // The flag is reset after use, so later visits open normally unless the flag is set
            // again.
            if (s_snapToPowerups)
            {
                controller.StartOnPowerups();
                s_snapToPowerups = false;
            }
            else
            {
                controller.Start();
            }
        }
    }
}
