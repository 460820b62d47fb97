/*
 * Scene-level director for the lobby: once initialised, it builds the LobbyController from the
 * serialised view and Photon connection, and it registers no local services.
 */
using UnityEngine;
using CoreFramework;

namespace War
{
    public sealed class LobbyLocalDirector : LocalDirector
    {
        [SerializeField]
        private LobbyView m_lobbyView = null;
        [SerializeField]
        private PhotonConnection m_photonConnection = null;

        protected override void OnRegisteringLocalServices ()
        {
            //Nothing particular to add here.
        }

        protected override void StartInitialisedState ()
        {
            new LobbyController(this, m_lobbyView, m_photonConnection);
        }
    }
}
