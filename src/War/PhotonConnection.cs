/*
 * Runs Photon matchmaking for one lobby search at a time, for either a random opponent or a
 * friend, and reports the outcome through events. Connect sets up the network and connects. Photon
 * callbacks then either join or create a random two-player room, or join the lobby and look for a
 * friend room by player ID. Update polls the joined room and raises the room or AI event at most
 * once per attempt, guarded by m_triggeredEvent. CancelConnection leaves any room, disconnects and
 * switches to offline mode, and Connect switches it back online.
 */
using UnityEngine;
using CoreFramework;
using FrameworkOverlay;
using System.Linq;
using System;
using System.Collections.Generic;

namespace War
{
    public sealed class PhotonConnection : Photon.PunBehaviour
    {
        /// <summary>
        /// Friend room names put the creator's ID first, so a room made by player B for player A
        /// reads BvsA.
        /// </summary>
        private const string k_friendRoomFormat = "{0}vs{1}";
        /// <summary>
        /// Seconds a random-match player waits alone in a room before falling back to an AI game.
        /// </summary>
        private const float k_timeBeforeFailure = 10f;

        private LoginService m_loginService;
        private MultiplayerService m_multiplayerService;

        private bool m_friendChallenge;
        private bool m_joinedRoom;
        private bool m_triggeredEvent;
        private float m_waitTime;

        public event Action OnConnectedToRoom;
        public event Action OnConnectedToAI;
        public event Action OnFriendChallengeNotFound;
        public event Action OnFailToConnect;
        public event Action OnOpponentDisconnected;

        private void Update ()
        {
            // Nothing happens until a room is joined, and an event is raised only once per
            // connection attempt.
            if (!m_triggeredEvent && m_joinedRoom)
            {
                if (PhotonNetwork.room.PlayerCount > 1)
                {
                    m_triggeredEvent = true;
                    OnConnectedToRoom.SafeInvoke();
                }
                else if (!m_friendChallenge)
                {
                    m_waitTime += Time.deltaTime;
                    if (m_waitTime >= k_timeBeforeFailure)
                    {
                        m_triggeredEvent = true;
                        CancelConnection();
                        OnConnectedToAI.SafeInvoke();
                    }
                }
            }
        }

        public override void OnConnectedToMaster ()
        {
            if (m_friendChallenge)
            {
                // Friend matchmaking needs the lobby's room list (auto join is off), while random
                // matchmaking goes straight to any open room.
                PhotonNetwork.JoinLobby();
            }
            else
            {
                PhotonNetwork.JoinRandomRoom();
            }
        }

        public override void OnJoinedLobby ()
        {
            //NOTE: This is only called when we are using friend matchmaking.
        }

        public void OnPhotonRandomJoinFailed ()
        {
            if (!m_friendChallenge)
            {
                // When no random room was open, an unnamed two-player room is created and this
                // client waits in it for an opponent or the timeout.
                RoomOptions options = new RoomOptions();
                options.MaxPlayers = 2;
                PhotonNetwork.CreateRoom(null, options, null);
            }
        }

        public override void OnFailedToConnectToPhoton (DisconnectCause cause)
        {
            Debug.LogError("Cause: " + cause);

            m_triggeredEvent = true;
            CancelConnection();

            // A random search that cannot reach Photon still starts an AI game, while a friend
            // search reports failure.
            if (!m_friendChallenge)
            {
                OnConnectedToAI.SafeInvoke();
            }
            else
            {
                OnFailToConnect.SafeInvoke();
            }
        }

        public override void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
        {
            OnOpponentDisconnected.SafeInvoke();
        }

        public override void OnReceivedRoomListUpdate()
        {
            if (m_friendChallenge)
            {
                // The room list is inspected only for friend matches.
                JoinFriendRoom();
            }
        }

        public override void OnJoinedRoom ()
        {
            m_joinedRoom = true;
            // Resets the timer so the AI timeout counts from joining the room.
            m_waitTime = 0f;
        }

        public void ConnectWithRandom ()
        {
            m_friendChallenge = false;
            Connect();
        }

        public void ConnectWithFriend ()
        {
            m_friendChallenge = true;
            Connect();
        }

        public void CancelConnection ()
        {
            // The room and lobby are left only when a room was joined; the disconnect and offline
            // mode apply in every case.
            if (m_joinedRoom)
            {
                m_joinedRoom = false;

                PhotonNetwork.LeaveRoom(true);
                PhotonNetwork.LeaveLobby();
            }

            m_waitTime = 0f;
            PhotonNetwork.Disconnect();
            PhotonNetwork.offlineMode = true;
        }

        private void Connect ()
        {
            m_loginService = GlobalDirector.Service<LoginService>();
            m_multiplayerService = GlobalDirector.Service<MultiplayerService>();

            // Clears the per-attempt flags so Update can raise an event again for this attempt.
            m_triggeredEvent = false;
            m_joinedRoom = false;

            // Auto join is off so OnConnectedToMaster chooses between lobby and random room. The
            // player name is the login ID, which friend room names are built from.
            PhotonNetwork.autoJoinLobby = false;
            PhotonNetwork.offlineMode = false;
            PhotonNetwork.playerName = m_loginService.m_playFabID;
            //NOTE: Current version is used so that we only matchmake with clients on the same version.
            PhotonNetwork.ConnectUsingSettings(GameSettings.Instance().GetCurrentVersion().ToString());
        }

        private void JoinFriendRoom ()
        {
            List<RoomInfo> rooms = PhotonNetwork.GetRoomList().ToList();

            // By default this client searches for any room whose name contains its own ID, which
            // finds a room a friend created for it.
            string roomName = m_loginService.m_playFabID;

            //NOTE: If this is a challenge from push we look for the room name FriendID vs MyID.
            if (m_multiplayerService.IsFriendChallenge())
            {
                // When answering a challenge, the exact room FriendIDvsMyID is looked for instead;
                // with friend A and this player B, that is AvsB.
                string id = m_multiplayerService.GetFriendChallengeID();
                roomName = string.Format(k_friendRoomFormat, id, m_loginService.m_playFabID);
            }

            //NOTE: Try to find a room that matches us.
            RoomInfo foundRoom = rooms.FirstOrDefault(r =>
            {
                // Contains rather than equality, so the own-ID search matches whichever side of vs
                // the ID is on. The first match in list order is joined.
                return r.Name.Contains(roomName);
            });

            if (foundRoom != null)
            {
                PhotonNetwork.JoinRoom(foundRoom.Name);
            }
            else
            {
                if (m_multiplayerService.IsFriendChallenge())
                {
                    //NOTE: This is a challenge but we didn't find the room so we create one.
                    //The room will appear as: MyID vs FriendID.
                    string id = m_multiplayerService.GetFriendChallengeID();
                    string name = string.Format(k_friendRoomFormat, m_loginService.m_playFabID, id);
                    // Reserves a slot for the friend's ID as an expected user, in the default
                    // lobby. For example, B answering A's challenge with no AvsB room creates
                    // BvsA, which A then finds by searching for its own ID.
                    PhotonNetwork.CreateRoom(name, new RoomOptions() { MaxPlayers = 2 }, TypedLobby.Default, new string[] { id });
                }
                else
                {
                    // A plain friend search with no matching room ends the attempt, and the
                    // controller's handler then offers the friends overlay.
                    CancelConnection();
                    OnFriendChallengeNotFound.SafeInvoke();
                }
            }
        }
    }
}
