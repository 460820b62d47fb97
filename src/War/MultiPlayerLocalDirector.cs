/*
 * Sets up the multiplayer level scene. It registers the card, powerup and level factories and
 * shows a loading object; once the connection service reports a connection, it builds the
 * multiplayer controller, optionally attaches an AI opponent, starts the game and hides the
 * loading object.
 */
using UnityEngine;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class MultiPlayerLocalDirector : CoreFramework.LocalDirector
    {
        /// <summary>
        /// Cleared as soon as it is read below, so setting it affects only the next multiplayer
        /// start.
        /// </summary>
        public static bool s_playAgainstAI = false;

        [SerializeField] private MultiPlayerView m_levelView = null;
        [SerializeField] private GameObject m_loadingObject = null;
        [SerializeField] private MultiPlayerPeer m_multiPlayerPeer = null;

        private LevelFactory m_levelFactory = null;
        private MultiPlayerController m_multiPlayerController = null;

        protected override void OnRegisteringLocalServices()
        {
            m_factorySupplier.RegisterFactory<CardFactory>();
            m_factorySupplier.RegisterFactory<PowerupFactory>();
            m_levelFactory = m_factorySupplier.RegisterFactory<LevelFactory>();

            m_loadingObject.SafeSetActive(true);
        }

        protected override void StartInitialisedState()
        {
            var connectionService = CoreFramework.GlobalDirector.Service<ConnectionService>();
            // The level is not built until a connection exists, so the loading object stays
            // visible until then.
            connectionService.CallWhenConnected(() =>
                {
                    m_multiPlayerController = m_levelFactory.CreateMultiplayerLevel(m_levelView, m_multiPlayerPeer);
                    if (s_playAgainstAI)
                    {
                        s_playAgainstAI = false;
                        new AIController(this, m_multiPlayerPeer, m_multiPlayerController);
                    }
                    m_multiPlayerController.StartGame();
                    m_loadingObject.SafeSetActive(false);
                });
        }
    }
}
