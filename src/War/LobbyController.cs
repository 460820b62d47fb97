/*
 * Drives the multiplayer lobby through a four-state machine: idle, connecting to the online
 * service, searching for a match over the Photon connection, and playing. While idle it listens
 * for the view's friend and random challenge buttons and for incoming friend challenges; each of
 * these sets m_connectWithFriend and asks to connect. A successful connection moves on to
 * searching, which picks friend or random matchmaking from that flag. Photon events then lead
 * either to playing, which loads the multiplayer level after a short delay, or back to idle
 * through an error or not-found popup or a cancel. Each state's end binding removes the handlers
 * its start binding added, and the lobby scene becoming active again ends play.
 */
using System;
using UnityEngine;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class LobbyController : SceneController
    {
        /// <summary>
        /// Holds the current lobby state. The constructor binds start and end callbacks for each
        /// state, and the transition table lives in LobbyControllerFSM.
        /// </summary>
        private FSM<LobbyControllerFSM> m_fsm;

        private ConnectionService m_connectionService;
        private LocalisationService m_localisationService;
        private MultiplayerService m_multiplayerService;
        private PopupService m_popupService;
        private MetricsService m_metricsService;

        private PhotonConnection m_photonConnection;
        private LobbyView m_lobbyView;

        private Coroutine m_coroutine;

        /// <summary>
        /// Set by the idle-state challenge handlers and read later in the searching and playing
        /// states to choose the matchmaking mode, the search text and the metric logged.
        /// </summary>
        private bool m_connectWithFriend;

        public LobbyController (LocalDirector localDirector, LobbyView lobbyView, PhotonConnection photonConnection) : base(localDirector, lobbyView, SceneIdentifiers.k_mainMenu)
        {
            m_photonConnection = photonConnection;

            m_lobbyView = lobbyView;
            // The searching panel starts hidden; ShowSearching brings it back once the search
            // state begins.
            m_lobbyView.HideSearching();

            m_connectionService = GlobalDirector.Service<ConnectionService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_popupService = GlobalDirector.Service<PopupService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();
            m_multiplayerService = GlobalDirector.Service<MultiplayerService>();

            m_audioService.PlayMusic(AudioIdentifiers.k_musicLobby, true);

            m_fsm = new FSM<LobbyControllerFSM>();
            m_fsm.AddStateBinding(LobbyControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);
            m_fsm.AddStateBinding(LobbyControllerFSM.State.Connecting, StartConnectingState, null, null);
            m_fsm.AddStateBinding(LobbyControllerFSM.State.Searching, StartSearchingState, null, EndSearchingState);
            m_fsm.AddStateBinding(LobbyControllerFSM.State.Playing, StartPlayingState, null, EndPlayingState);
            // Starting in Idling is what subscribes the challenge handlers, through
            // StartIdlingState.
            m_fsm.Start(LobbyControllerFSM.State.Idling);
        }

        public override void Update()
        {
            // No per-state update callbacks are bound (the middle argument of each binding is
            // null), so this call is only forwarded.
            m_fsm.Update();
        }

        public override void OnDispose()
        {
            // Stops the delayed scene load, removes the idle-state subscriptions and drops any
            // pending Photon connection before the base class disposes.
            m_coroutine.Stop();

            m_lobbyView.OnChallengeFriend -= OnChallengeFriend;
            m_lobbyView.OnChallengeRandom -= OnChallengeRandom;
            m_multiplayerService.OnFriendChallenged -= OnFriendChallenged;

            m_photonConnection.CancelConnection();

            base.OnDispose();
        }

        private void StartIdlingState ()
        {
            // The back button and challenge handlers are active only while idle. EndIdlingState
            // undoes both, so a second button press during a search cannot trigger another
            // connect.
            RegisterBackButton();

            m_lobbyView.OnChallengeFriend += OnChallengeFriend;
            m_lobbyView.OnChallengeRandom += OnChallengeRandom;
            m_multiplayerService.OnFriendChallenged += OnFriendChallenged;
        }

        private void OnChallengeRandom ()
        {
            m_connectWithFriend = false;
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            m_fsm.ExecuteAction(LobbyControllerFSM.Action.Connect);
        }

        private void OnChallengeFriend ()
        {
            m_connectWithFriend = true;
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            m_fsm.ExecuteAction(LobbyControllerFSM.Action.Connect);
        }

        /// <summary>
        /// An incoming friend challenge is handled the same way as pressing the friend button; the
        /// friend ID is not used here.
        /// </summary>
        private void OnFriendChallenged (string friendID)
        {
            OnChallengeFriend();
        }

        private void EndIdlingState ()
        {
            UnregisterBackButton();

            m_lobbyView.OnChallengeFriend -= OnChallengeFriend;
            m_lobbyView.OnChallengeRandom -= OnChallengeRandom;
            m_multiplayerService.OnFriendChallenged -= OnFriendChallenged;
        }

        private void StartConnectingState ()
        {
            // RequestConnect reports back through this callback. Being online leads to Searching;
            // otherwise the machine returns to Idling and the buttons are live again.
            m_connectionService.RequestConnect
            (
                delegate
                {
                    if (m_connectionService.m_isOnline)
                    {
                        m_fsm.ExecuteAction(LobbyControllerFSM.Action.Search);
                    }
                    else
                    {
                        m_fsm.ExecuteAction(LobbyControllerFSM.Action.Idle);
                    }
                }
            );
        }

        private void StartSearchingState ()
        {
            // Picks the search text: FriendSearch or LobbySearch by the flag. When the multiplayer
            // service reports a friend challenge, it is replaced by ChallengeSearch formatted with
            // the opponent's display name.
            string localisedKey = m_connectWithFriend ? "FriendSearch" : "LobbySearch";
            string searchText = m_localisationService.GetGameText(localisedKey);

            if (m_multiplayerService.IsFriendChallenge())
            {
                localisedKey = "ChallengeSearch";
                searchText = m_localisationService.GetGameText(localisedKey);
                searchText = string.Format(searchText, m_multiplayerService.GetOpponentProfile().GetDisplayName());
            }

            m_lobbyView.ShowSearching(searchText);

            m_lobbyView.OnCancelChallenge += OnCancelled;

            // Photon events are subscribed before connecting. EndSearchingState removes all four,
            // including ones this branch did not add, which C# allows.
            m_photonConnection.OnConnectedToRoom += StartGame;
            m_photonConnection.OnFailToConnect += OnFailed;

            // The not-found event matters only to friend matchmaking and the AI fallback only to
            // random matchmaking, so each is subscribed on its own branch.
            if (m_connectWithFriend)
            {
                m_photonConnection.OnFriendChallengeNotFound += OnFriendChallengeNotFound;
                m_photonConnection.ConnectWithFriend();
            }
            else
            {
                m_photonConnection.OnConnectedToAI += StartGameAgainstAI;
                m_photonConnection.ConnectWithRandom();
            }
        }

        private void StartGame ()
        {
            m_fsm.ExecuteAction(LobbyControllerFSM.Action.Play);
        }

        private void StartGameAgainstAI ()
        {
            // The static flag is set before the transition so StartPlayingState already sees it
            // when choosing the AI metric.
            MultiPlayerLocalDirector.s_playAgainstAI = true;
            m_fsm.ExecuteAction(LobbyControllerFSM.Action.Play);
        }

        private void OnCancelled ()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            // Cancels the Photon attempt before returning to Idling; leaving Searching then runs
            // EndSearchingState, which hides the panel and drops the Photon handlers.
            m_photonConnection.CancelConnection();
            m_fsm.ExecuteAction(LobbyControllerFSM.Action.Idle);
        }

        private void OnFailed ()
        {
            PopupView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo, true);
            popup.SetLocalisedHeaderText("ErrorHeader");
            popup.SetLocalisedBodyText("ErrorBody");
            // The machine stays in Searching until the error popup is dismissed; only then does it
            // go back to Idling.
            popup.OnPopupDismissed += delegate(PopupView view)
            {
                m_fsm.ExecuteAction(LobbyControllerFSM.Action.Idle);
            };
        }

        private void OnFriendChallengeNotFound ()
        {
            PopupYesNoView popup = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion, true) as PopupYesNoView;
            popup.SetLocalisedHeaderText("NoChallengeHeader");
            popup.SetLocalisedBodyText("NoChallengeBody");
            // Either answer returns to Idling; a yes also opens the friends overlay first.
            popup.OnPopupDecided += delegate (bool confirmed)
            {
                if (confirmed)
                {
                    OverlayLocalDirector.ShowOverlay(PageType.Friends, null);
                }

                m_fsm.ExecuteAction(LobbyControllerFSM.Action.Idle);
            };
        }

        private void EndSearchingState ()
        {
            m_lobbyView.HideSearching();

            m_lobbyView.OnCancelChallenge -= OnCancelled;

            m_photonConnection.OnConnectedToRoom -= StartGame;
            m_photonConnection.OnConnectedToAI -= StartGameAgainstAI;
            m_photonConnection.OnFriendChallengeNotFound -= OnFriendChallengeNotFound;
            m_photonConnection.OnFailToConnect -= OnFailed;
        }

        private void StartPlayingState ()
        {
            // The default text is LobbyFound. For a friend match with a known opponent profile it
            // becomes FriendFound formatted with their display name; a missing profile keeps the
            // default.
            string foundText = m_localisationService.GetGameText("LobbyFound");

            if (m_connectWithFriend)
            {
                ProfileData data = m_multiplayerService.GetOpponentProfile();
                if (data != null)
                {
                    foundText = string.Format(m_localisationService.GetGameText("FriendFound"), data.GetDisplayName());
                }

                // The metric label is chosen with friend first, then the AI flag, then Random.
                m_metricsService.LogEvent("Multiplayer", "Start", "Friend");
            }
            else if (MultiPlayerLocalDirector.s_playAgainstAI)
            {
                m_metricsService.LogEvent("Multiplayer", "Start", "AI");
            }
            else
            {
                m_metricsService.LogEvent("Multiplayer", "Start", "Random");
            }

            m_lobbyView.ShowFound(foundText);
            // Cancel is hidden here because OnCancelled was unsubscribed when Searching ended.
            m_lobbyView.HideCancel();
            
            // After a 2 second pause showing the found text, the multiplayer level is loaded
            // additively. The handle is kept so OnDispose can stop the wait.
            m_coroutine = GlobalDirector.WaitFor(2f, delegate
            {
                // OnSceneActive is subscribed before the load so the later return to the lobby
                // scene is seen; EndPlayingState removes the handler.
                m_sceneService.OnSceneActive += OnSceneChanged;
                m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_levelMP, delegate
                {
                    m_lobbyView.HideSearching();
                });
            });
        }

        private void OnSceneChanged (string sceneName)
        {
            // Only the lobby scene becoming active again ends play. The friend challenge is reset
            // so the next search does not reuse it, then the machine returns to Idling.
            if (sceneName == SceneIdentifiers.k_lobby)
            {
                m_multiplayerService.ResetFriendChallenge();
                m_fsm.ExecuteAction(LobbyControllerFSM.Action.Idle);
            }
        }

        private void EndPlayingState ()
        {
            m_sceneService.OnSceneActive -= OnSceneChanged;
        }

        private sealed class LobbyControllerFSM : FSMData
        {
            public enum State
            {
                Idling,
                Connecting,
                Searching,
                Playing
            }

            public enum Action
            {
                Idle,
                Connect,
                Search,
                Play
            }

            public LobbyControllerFSM ()
            {
                // Idle is accepted from every state except Idling. The forward path is Idling,
                // Connecting, Searching, Playing, with one action per step.
                AddTransitionInfo(Action.Idle, State.Connecting, State.Idling);
                AddTransitionInfo(Action.Idle, State.Searching, State.Idling);
                AddTransitionInfo(Action.Idle, State.Playing, State.Idling);

                AddTransitionInfo(Action.Connect, State.Idling, State.Connecting);
                AddTransitionInfo(Action.Search, State.Connecting, State.Searching);
                AddTransitionInfo(Action.Play, State.Searching, State.Playing);
            }
        }
    }
}
