/*
 * Bridges the multiplayer controller and Photon. Outgoing calls serialize data to JSON and send it
 * as RPCs, and the matching PunRPC methods on the other peer deserialize it and raise the opponent
 * events. In Photon offline mode the network hop is skipped: room data goes straight into the
 * local handler, and the AI helpers raise the opponent events directly, so an AI opponent reaches
 * listeners the same way a remote one does. The player-side events fire locally for ending a turn,
 * ending the game and losing the connection.
 */
using CoreFramework;
using Photon;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace War
{
    public sealed class MultiPlayerPeer : PunBehaviour
    {
        public event Action<ServerRoomData> OnRoomInitialised = null;
        public event Action<ServerPlayerInfo> OnOpponentInitialised = null;
        public event Action<ServerCardPlacement> OnOpponentPlacedCard = null;
        public event Action OnOpponentEndedTurn = null;
        public event Action OnOpponentDisconnected = null;
        public event Action OnOpponentEndedGame = null;

        public event Action OnPlayerEndedTurn = null;
        public event Action OnPlayerDisconnected = null;
        public event Action OnPlayerEndedGame = null;

// Photon callbacks.

        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            // Any other player leaving the room is reported as the opponent disconnecting.
            OnOpponentDisconnected.SafeInvoke();
        }

        public override void OnDisconnectedFromPhoton()
        {
            OnPlayerDisconnected.SafeInvoke();
        }

// Callable by Controllers.

        public void SendPlayerData(string playerID, string playerName, string pictureID, string coverID)
        {
            // In offline mode nothing is sent and no local event fires.
            if (!PhotonNetwork.offlineMode)
            {
                ServerPlayerInfo playerInfo = new ServerPlayerInfo
                {
                    m_playerID = playerID,
                    m_playerName = playerName,
                    m_playerPicture = pictureID,
                    m_coverID = coverID
                };

                string jsonData = JsonUtility.ToJson(playerInfo);
                // OthersBuffered keeps the RPC in the room buffer, so an opponent who joins after
                // this call still receives the player data.
                photonView.RPC("OnPlayerData", PhotonTargets.OthersBuffered, jsonData);
            }
        }

        public void SendAIData(string playerName, string playerPicture, string coverID)
        {
            // m_playerID stays empty for the AI.
            ServerPlayerInfo playerInfo = new ServerPlayerInfo
            {
                m_playerName = playerName,
                m_playerPicture = playerPicture,
                m_coverID = coverID
            };

            OnOpponentInitialised.SafeInvoke(playerInfo);
        }

        public void SendRoomData(SortDataType question, List<string> placedCards, List<string> excludedCards, string reference)
        {
            ServerRoomData roomData = new ServerRoomData
            {
                m_question = question,
                m_reference = reference,
                m_placedCards = placedCards,
                m_excludedCards = excludedCards
            };

            string jsonData = JsonUtility.ToJson(roomData);

            // PhotonTargets.All includes the sender, so both peers build the room from the same
            // JSON; offline, the handler is called directly with that JSON so the same path runs.
            if (!PhotonNetwork.offlineMode)
            {
                photonView.RPC("OnRoomData", PhotonTargets.All, jsonData);
            }
            else
            {
                OnRoomData(jsonData);
            }
        }

        public void TriggerPlacedCard(string cardID, int placementIndex, bool wellPlaced)
        {
            // Only the opponent is told: no local event fires, and in offline mode the call does
            // nothing.
            if (!PhotonNetwork.offlineMode)
            {
                ServerCardPlacement placement = new ServerCardPlacement
                {
                    m_cardID = cardID,
                    m_placementIndex = placementIndex,
                    m_wellPlaced = wellPlaced
                };

                string jsonData = JsonUtility.ToJson(placement);
                photonView.RPC("OnPlacedCard", PhotonTargets.Others, jsonData);
            }
        }

        public void TriggerAIPlacedCard(string cardID, int placementIndex, bool wellPlaced)
        {
            ServerCardPlacement placement = new ServerCardPlacement
            {
                m_cardID = cardID,
                m_placementIndex = placementIndex,
                m_wellPlaced = wellPlaced
            };

            // Raises the opponent placement event directly, with no JSON round trip.
            OnOpponentPlacedCard.SafeInvoke(placement);
        }

        public void TriggerEndTurn()
        {
            if (!PhotonNetwork.offlineMode)
            {
                // The payload is an empty string; the handler ignores it and only the call
                // matters. OnPlayerEndedTurn fires locally both online and offline.
                photonView.RPC("OnEndedTurn", PhotonTargets.Others, string.Empty);
            }

            OnPlayerEndedTurn.SafeInvoke();
        }

        public void TriggerAIEndTurn()
        {
            // Goes through the RPC handler, so the AI's end of turn raises OnOpponentEndedTurn
            // exactly as a remote one does.
            OnEndedTurn(string.Empty);
        }

        public void TriggerEndGame()
        {
            if (!PhotonNetwork.offlineMode)
            {
                photonView.RPC("OnEndedGame", PhotonTargets.Others, string.Empty);
            }

            OnPlayerEndedGame.SafeInvoke();
        }

// Callable by Opponent through RPCs

        [PunRPC]
        private void OnPlayerData(string jsonData)
        {
            // RPCs are sent by method name, so the strings passed to photonView.RPC must match
            // these private method names exactly.
            ServerPlayerInfo playerInfo = JsonUtility.FromJson<ServerPlayerInfo>(jsonData);
            OnOpponentInitialised.SafeInvoke(playerInfo);
        }

        [PunRPC]
        private void OnRoomData(string jsonData)
        {
            ServerRoomData roomData = JsonUtility.FromJson<ServerRoomData>(jsonData);
            OnRoomInitialised.SafeInvoke(roomData);
        }

        [PunRPC]
        private void OnPlacedCard(string jsonData)
        {
            ServerCardPlacement placement = JsonUtility.FromJson<ServerCardPlacement>(jsonData);
            OnOpponentPlacedCard.SafeInvoke( placement );
        }

        [PunRPC]
        private void OnEndedTurn(string jsonData)
        {
            OnOpponentEndedTurn.SafeInvoke();
        }

        [PunRPC]
        private void OnEndedGame(string jsonData)
        {
            OnOpponentEndedGame.SafeInvoke();
        }
    }
}
