/*
 * Runs the game's startup connection sequence as a state machine: manifest setup, login, manifest
 * download, version check, loading cached data, initialising server data, fetching account info,
 * legal screens, then Done. Each state has a bound Start method that begins async work on another
 * service. That work's callback fires Continue, Retry or Skip on the FSM, and popups let the
 * player retry, log out of Facebook or carry on offline. OnCompleteInitialisation must run before
 * Initialise, which starts the FSM once, and ServiceUpdate forwards each tick to it. Login success
 * and server time connectivity together set m_isOnline, and callbacks queued by CallWhenOnline run
 * once when Done is reached while online.
 */
using CoreFramework;
using CoreFramework.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FrameworkOverlay
{
    public sealed class ConnectionService : ConnectedService
    {
        /// <summary>
        /// When false, a NoConnection login result or an offline RequestConnect shows a popup whose
        /// only button retries. When true, login skips ahead to LoadingData and RequestConnect
        /// offers retry or cancel.
        /// </summary>
        public bool m_allowOffline = true;
        /// <summary>
        /// When true, StartLoggingIn skips straight to LoadingData without calling the login
        /// service. OnRetryDecided clears it when the player picks retry.
        /// </summary>
        public bool m_forceOffline = false;
        /// <summary>
        /// Raised on every entry into Done, whether or not the sequence ended online.
        /// </summary>
        public event Action OnConnectionEstablished;
        public bool m_initialised { get; private set; }
        /// <summary>
        /// True only while both m_loggedIn and the last server time connection state are true. It
        /// is recomputed in OnConnectionChanged and StartDone, not when StartLoggingIn clears
        /// m_loggedIn.
        /// </summary>
        public bool m_isOnline { get; private set; }
        public bool m_loggedIn { get; private set; }
        /// <summary>
        /// Queue of CallWhenOnline callbacks, flushed and cleared in StartDone only when online.
        /// </summary>
        private event Action OnLoggedIn;

        /// <summary>
        /// Transition table. Continue walks the states in order, and Retry re-enters the current
        /// state except from Done, where it goes back to LoggingIn. Skip lands on LoadingData, and
        /// Restart is registered only from Done. InitialisingManifest, LoadingData and ShowLegal
        /// have no Skip transition.
        /// </summary>
        private class ConnectionFSM : FSMData
        {
            public enum State
            {
                InitialisingManifest,
                LoggingIn,
                DownloadingManifests,
                VersionChecking,
                LoadingData,
                InitialisingData,
                RetrievingData,
                ShowLegal,
                Done,
            }

            public enum Action
            {
                Continue,
                Retry,
                Skip,
                Restart,
            }


            public ConnectionFSM()
            {
                AddTransitionInfo<Action, State>(Action.Continue, State.InitialisingManifest, State.LoggingIn);
                AddTransitionInfo<Action, State>(Action.Continue, State.LoggingIn, State.DownloadingManifests);
                AddTransitionInfo<Action, State>(Action.Continue, State.DownloadingManifests, State.VersionChecking);
                AddTransitionInfo<Action, State>(Action.Continue, State.VersionChecking, State.LoadingData);
                AddTransitionInfo<Action, State>(Action.Continue, State.LoadingData, State.InitialisingData);
                AddTransitionInfo<Action, State>(Action.Continue, State.InitialisingData, State.RetrievingData);
                AddTransitionInfo<Action, State>(Action.Continue, State.RetrievingData, State.ShowLegal);
                AddTransitionInfo<Action, State>(Action.Continue, State.ShowLegal, State.Done);
                AddTransitionInfo<Action, State>(Action.Continue, State.Done, State.Done);

                AddTransitionInfo<Action, State>(Action.Retry, State.InitialisingManifest, State.InitialisingManifest);
                AddTransitionInfo<Action, State>(Action.Retry, State.LoggingIn, State.LoggingIn);
                AddTransitionInfo<Action, State>(Action.Retry, State.DownloadingManifests, State.DownloadingManifests);
                AddTransitionInfo<Action, State>(Action.Retry, State.VersionChecking, State.VersionChecking);
                AddTransitionInfo<Action, State>(Action.Retry, State.LoadingData, State.LoadingData);
                AddTransitionInfo<Action, State>(Action.Retry, State.InitialisingData, State.InitialisingData);
                AddTransitionInfo<Action, State>(Action.Retry, State.RetrievingData, State.RetrievingData);
                AddTransitionInfo<Action, State>(Action.Retry, State.ShowLegal, State.ShowLegal);
                // Retry after startup reruns login rather than Done, so an offline retry from
                // RequestConnect walks the whole sequence again from LoggingIn.
                AddTransitionInfo<Action, State>(Action.Retry, State.Done, State.LoggingIn);

                // Skip from a login-side state bypasses the manifest download and version check.
                // Skip from InitialisingData or RetrievingData goes back to LoadingData, so cached
                // data is loaded again.
                AddTransitionInfo<Action, State>(Action.Skip, State.LoggingIn, State.LoadingData);
                AddTransitionInfo<Action, State>(Action.Skip, State.DownloadingManifests, State.LoadingData);
                // Same target as Continue from VersionChecking, so a skipped version check behaves
                // like a passed one.
                AddTransitionInfo<Action, State>(Action.Skip, State.VersionChecking, State.LoadingData);
                AddTransitionInfo<Action, State>(Action.Skip, State.InitialisingData, State.LoadingData);
                AddTransitionInfo<Action, State>(Action.Skip, State.RetrievingData, State.LoadingData);
                AddTransitionInfo<Action, State>(Action.Skip, State.Done, State.Done);

                // Restart() only has an effect once the sequence has reached Done.
                AddTransitionInfo<Action, State>(Action.Restart, State.Done, State.LoggingIn);
            }
        }

        private const string k_keyMasterManifest = "MasterManifest";
        private const string k_keyGameManifest = "GameManifest";
        /// <summary>
        /// PlayerPrefs key set after a successful InitialisePolicy call, so later launches do not
        /// call it again. PlayerPrefs.DeleteAll in ResolveAccountClash removes it.
        /// </summary>
        private const string k_keyPolicySet = "PolicySet";
        /// <summary>
        /// Consecutive FacebookFailed results allowed before a forced Facebook logout. For example,
        /// failures one and two show a retry or logout question, and the third logs out, shows a
        /// retry-only popup and resets the counter.
        /// </summary>
        private const int k_facebookAttempts = 3;

        private FSM<ConnectionFSM> m_fsm = null;
        private LoginService m_loginService;
        private SaveService m_saveService;
        private ProfileService m_profileService;
        private LocalisationService m_localisationService;
        private ResourceDownloaderService m_resourceDownloaderService;
        private PopupService m_popupService;
        private ServerDataService m_serverDataService;
        private ServerTimeService m_serverTimeService;
        private VersionControlService m_versionControlService;
        private MessageService m_messageService;
        private LegalService m_legalService;
        /// <summary>
        /// Reset to 0 on a successful login, on a forced logout, or when the player chooses to log
        /// out of Facebook.
        /// </summary>
        private int m_facebookAttempts = 0;
        /// <summary>
        /// Last value reported by the server time service. It is cached so StartDone can combine it
        /// with m_loggedIn.
        /// </summary>
        private bool m_serverTimeOnline;

        /// <summary>
        /// Resolves every dependent service, subscribes to legal completion and server time
        /// connection changes, then builds the FSM and binds each state to its Start method. It
        /// does not start the FSM; Initialise does.
        /// </summary>
        public override void OnCompleteInitialisation()
        {
            m_initialised = false;
            m_isOnline = false;
            m_loggedIn = false;

            m_resourceDownloaderService = GlobalDirector.Service<ResourceDownloaderService>();
            m_loginService = GlobalDirector.Service<LoginService>();
            m_saveService = GlobalDirector.Service<SaveService>();
            m_profileService = GlobalDirector.Service<ProfileService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_popupService = GlobalDirector.Service<PopupService>();
            m_serverDataService = GlobalDirector.Service<ServerDataService>();
            m_versionControlService = GlobalDirector.Service<VersionControlService>();
            m_messageService = GlobalDirector.Service<MessageService>();
            m_legalService = GlobalDirector.Service<LegalService>();
            // ShowLegal leaves only when LegalService raises this event. The lambda reads m_fsm
            // when it runs, so assigning the field further down is enough as long as the event is
            // not raised before then.
            m_legalService.OnCompleteLegal += () =>
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
            };
            m_serverTimeService = GlobalDirector.Service<ServerTimeService>();
            // Server time events arrive only after StartListening is called on a successful login.
            m_serverTimeService.OnConnectionChanged += OnConnectionChanged;

            m_fsm = new FSM<ConnectionFSM>();
            m_fsm.AddStateBinding(ConnectionFSM.State.InitialisingManifest, StartInitialisingManifests);
            m_fsm.AddStateBinding(ConnectionFSM.State.LoggingIn, StartLoggingIn);
            m_fsm.AddStateBinding(ConnectionFSM.State.DownloadingManifests, StartDownloadingManifests);
            m_fsm.AddStateBinding(ConnectionFSM.State.VersionChecking, StartVersionChecking);
            m_fsm.AddStateBinding(ConnectionFSM.State.LoadingData, StartLoadingData);
            m_fsm.AddStateBinding(ConnectionFSM.State.InitialisingData, StartInitialisingData);
            m_fsm.AddStateBinding(ConnectionFSM.State.RetrievingData, StartRetrievingData);
            m_fsm.AddStateBinding(ConnectionFSM.State.ShowLegal, StartShowLegal);
            m_fsm.AddStateBinding(ConnectionFSM.State.Done, StartDone);
        }

        public override void ServiceUpdate()
        {
            m_fsm.Update();
        }

        /// <summary>
        /// Guarded by m_initialised, so later calls are ignored. The game ID is given to the login
        /// service before the FSM starts, so it is in place by the time LoggingIn runs.
        /// </summary>
        public void Initialise(string gameID)
        {
            if (!m_initialised)
            {
                m_initialised = true;
                m_loginService.SetGameID(gameID);
                m_fsm.Start(ConnectionFSM.State.InitialisingManifest);
            }
        }

        /// <summary>
        /// Runs the callback at once only if both flags hold. m_isOnline can be stale after
        /// StartLoggingIn clears m_loggedIn, hence the second check. Otherwise the callback waits
        /// for the next Done reached while online.
        /// </summary>
        public void CallWhenOnline(Action callback)
        {
            if (m_isOnline && m_loggedIn)
            {
                callback.SafeInvoke();
                return;
            }
            OnLoggedIn += callback;
        }

        /// <summary>
        /// Does nothing before Initialise. It clears the base class m_connected flag before asking
        /// the FSM to go from Done back to LoggingIn.
        /// </summary>
        public void Restart()
        {
            if (m_initialised)
            {
                m_connected = false;
                m_fsm.ExecuteAction(ConnectionFSM.Action.Restart);
            }
        }

        /// <summary>
        /// Shows a popup only when offline. In every case the callback is handed to the base class
        /// CallWhenConnected.
        /// </summary>
        public void RequestConnect(Action callback = null)
        {
            if (!m_isOnline)
            {
                m_connected = false;
                // With offline disallowed, dismissing the popup can only retry. With it allowed,
                // OnRetryDecided maps yes to Retry and no to Skip.
                if (!m_allowOffline)
                {
                    PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                    popupView.SetHeaderText(m_localisationService.GetFrameworkText("OfflineHeader"));
                    popupView.SetBodyText(m_localisationService.GetFrameworkText("OfflineBody"));
                    popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("Retry"));
                    popupView.OnPopupDismissed += OnRetry;
                }
                else
                {
                    PopupYesNoView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion) as PopupYesNoView;
                    popupView.SetHeaderText(m_localisationService.GetFrameworkText("OfflineHeader"));
                    popupView.SetBodyText(m_localisationService.GetFrameworkText("OfflineBodyRetry"));
                    popupView.SetCancelButtonText(m_localisationService.GetFrameworkText("OfflineCancel"));
                    popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("Retry"));
                    popupView.OnPopupDecided += OnRetryDecided;
                }
            }
            CallWhenConnected(callback);
        }

        public void OnAccountClash(Action callback)
        {
            ResolveAccountClash(callback);
        }

        private void StartInitialisingManifests()
        {
            m_resourceDownloaderService.Initialise(() =>
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
            });
        }

        /// <summary>
        /// Fetches the title manifest and then the publisher manifest. A failure in either retries
        /// the whole state, so the title manifest is fetched again even after it succeeded.
        /// </summary>
        private void StartDownloadingManifests()
        {
            RetrieveTitleManifest(() =>
            {
                RetrievePublisherManifest(() =>
                {
                    m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
                }, () =>
                {
                    m_fsm.ExecuteAction(ConnectionFSM.Action.Retry);
                });
            }, () =>
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Retry);
            });
        }

        /// <summary>
        /// An empty key means no title manifest is configured, so the callback runs at once.
        /// Otherwise the title cache is marked dirty before the fetch.
        /// </summary>
        private void RetrieveTitleManifest(Action callback, Action callbackError)
        {
            string key = GameSettings.Instance().GetTitleManifestKey();
            if (key != string.Empty)
            {
                Debug.LogWarning("Get Title Manifest: " + key);
                m_serverDataService.SetTitleCacheDirty();
                DownloadManifest(   key,
                                    m_serverDataService.RetrieveTitleData,
                                    () => { callback.SafeInvoke(); },
                                    () => { callbackError.SafeInvoke(); });
            }
            else
            {
                callback.SafeInvoke();
            }
        }

        /// <summary>
        /// Same flow as RetrieveTitleManifest but for the publisher key and the publisher data
        /// cache.
        /// </summary>
        private void RetrievePublisherManifest(Action callback, Action callbackError)
        {
            string key = GameSettings.Instance().GetPublisherManifestKey();
            if (key != string.Empty)
            {
                Debug.LogWarning("Get Publisher Manifest: " + key);
                m_serverDataService.SetPublisherCacheDirty();
                DownloadManifest(   key,
                                    m_serverDataService.RetrievePublisherData,
                                    () => { callback.SafeInvoke(); },
                                    () => { callbackError.SafeInvoke(); });
            }
            else
            {
                callback.SafeInvoke();
            }
        }

        /// <summary>
        /// The retrieve function takes the key, a success callback with the data, and an error
        /// callback. Null data, or data without a "Manifests" entry, still counts as success and
        /// skips LoadManifest. Only the retrieve error path reaches callbackError.
        /// </summary>
        private void DownloadManifest(string key, Action<string, Action<Dictionary<string, object>>, Action> functionRetrieveData, Action callback, Action callbackError)
        {
            functionRetrieveData.SafeInvoke(key, (Dictionary<string, object> data) =>
            {
                if (data != null && data.ContainsKey("Manifests"))
                {
                    m_resourceDownloaderService.LoadManifest(data, () =>
                    {
                        callback.SafeInvoke();
                    });
                }
                else
                {
                    callback.SafeInvoke();
                }
            },
            () =>
            {
                callbackError.SafeInvoke();
            });
        }

        /// <summary>
        /// Clears m_loggedIn first, so a Retry or Restart that reruns login cannot leave a stale
        /// logged-in flag. Each login result either moves the FSM or shows a popup whose button
        /// later does.
        /// </summary>
        private void StartLoggingIn()
        {
            m_loggedIn = false;
            if (m_forceOffline)
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Skip);
                return;
            }
            m_loginService.Login((LoginAccountResult result) =>
            {
                switch (result)
                {
                    case LoginAccountResult.NewAccount:
                    case LoginAccountResult.ExistingAccount:
                        {
                            m_loggedIn = true;
                            // A successful login resets the Facebook failure count and starts the
                            // server time events that feed m_serverTimeOnline.
                            m_facebookAttempts = 0;
                            m_serverTimeService.StartListening();
                            m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
                            break;
                        }
                    case LoginAccountResult.FacebookFailed:
                        {
                            Debug.LogError("result = " + result);
                            m_facebookAttempts++;

                            // The count reaches the limit only after k_facebookAttempts failures
                            // in a row.
                            if (m_facebookAttempts >= k_facebookAttempts)
                            {
                                m_facebookAttempts = 0;
                                m_loginService.LogoutFacebook();

                                PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                                popupView.SetHeaderText(m_localisationService.GetFrameworkText("FBLogin"));
                                popupView.SetBodyText(m_localisationService.GetFrameworkText("FBDisconnected"));
                                popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("Retry"));
                                popupView.OnPopupDismissed += OnRetry;
                            }
                            else
                            {
                                PopupYesNoView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion) as PopupYesNoView;
                                popupView.SetHeaderText(m_localisationService.GetFrameworkText("FBLogin"));
                                popupView.SetBodyText(m_localisationService.GetFrameworkText("FBFailed"));
                                popupView.SetCancelButtonText(m_localisationService.GetFrameworkText("FBLogoutButton"));
                                popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("Retry"));
                                // Cancel means log out of Facebook and reset the count. Either
                                // choice then retries login.
                                popupView.OnPopupDecided += (bool confirmed) =>
                                {
                                    if (!confirmed)
                                    {
                                        m_facebookAttempts = 0;
                                        m_loginService.LogoutFacebook();
                                    }
                                    OnRetry(popupView);
                                };
                            }
                            break;
                        }
                    case LoginAccountResult.NoConnection:
                        {
                            // When offline play is allowed, Skip jumps to LoadingData with
                            // m_loggedIn still false, so Done is reached with m_isOnline false.
                            if (!m_allowOffline)
                            {
                                PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                                popupView.SetHeaderText("Offline");
                                popupView.SetBodyText("You need an Internet connection the first time you launch this game. Please connect and retry.");
                                popupView.SetConfirmButtonText("Retry");
                                popupView.OnPopupDismissed += OnRetry;
                            }
                            else
                            {
                                m_fsm.ExecuteAction(ConnectionFSM.Action.Skip);
                            }
                            break;
                        }
                    // The callback that retries login runs only if the player keeps the current
                    // account or the clash data fails to load. Choosing the other account posts a
                    // local wipe instead.
                    case LoginAccountResult.DifferentAccount:
                        {
                            OnAccountClash(() =>
                            {
                                m_fsm.ExecuteAction(ConnectionFSM.Action.Retry);
                            });
                            break;
                        }
                    // The popup's only action retries login with the same game ID.
                    case LoginAccountResult.WrongGameID:
                        {
                            PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                            popupView.SetHeaderText(m_localisationService.GetFrameworkText("ErrorHeader"));
                            popupView.SetBodyText(m_localisationService.GetFrameworkText("ErrorBody"));
                            popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("Retry"));
                            popupView.OnPopupDismissed += OnRetry;
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Recomputes m_isOnline so it also drops when server time goes offline after login.
        /// </summary>
        private void OnConnectionChanged(bool online)
        {
            m_serverTimeOnline = online;
            m_isOnline = m_loggedIn && m_serverTimeOnline;
        }

        /// <summary>
        /// Yes clears m_forceOffline and retries the current state. No skips, which from Done stays
        /// in Done and elsewhere goes to LoadingData.
        /// </summary>
        private void OnRetryDecided(bool retry)
        {
            if (retry)
            {
                m_forceOffline = false;
                m_fsm.ExecuteAction(ConnectionFSM.Action.Retry);
            }
            else
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Skip);
            }
        }

        /// <summary>
        /// The popup argument is unused. The signature only matches OnPopupDismissed.
        /// </summary>
        private void OnRetry(PopupView popupView)
        {
            m_fsm.ExecuteAction(ConnectionFSM.Action.Retry);
        }

        /// <summary>
        /// Without a version control service the check is skipped, which leads to LoadingData just
        /// like a passed check.
        /// </summary>
        private void StartVersionChecking()
        {
            if (m_versionControlService == null)
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Skip);
                return;
            }

            m_versionControlService.CheckVersion((VersionCheckResult result) =>
            {
                switch (result)
                {
                    case VersionCheckResult.NoVersionFound:
                    case VersionCheckResult.NoUpdateAvailable:
                        m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
                        break;
                    // Accepting opens the store and reruns the version check, and declining
                    // continues to LoadingData.
                    case VersionCheckResult.UpdateSuggested:
                        {

                            PopupYesNoView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion) as PopupYesNoView;
                            popupView.SetHeaderText(m_localisationService.GetFrameworkText("UpdateHeader"));
                            popupView.SetBodyText(m_localisationService.GetFrameworkText("UpdateBody"));
                            popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("UpdateConfirm"));
                            popupView.SetCancelButtonText(m_localisationService.GetFrameworkText("UpdateCancel"));
                            popupView.OnPopupDecided += (bool confirmed) =>
                            {
                                if (confirmed)
                                {
                                    OnDownloadNewVersion(null);
                                }
                                else
                                {
                                    m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
                                }
                            };
                            break;
                        }
                    // The only button opens the store and reruns the check. The sequence cannot
                    // pass this state while the check keeps returning UpdateNeeded.
                    case VersionCheckResult.UpdateNeeded:
                        {
                            PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                            popupView.SetHeaderText(m_localisationService.GetFrameworkText("UpdateHeader"));
                            popupView.SetBodyText(m_localisationService.GetFrameworkText("UpdateForcedBody"));
                            popupView.SetConfirmButtonText(m_localisationService.GetFrameworkText("UpdateConfirm"));
                            popupView.OnPopupDismissed += OnDownloadNewVersion;
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Called with null from the suggested-update path, which is fine because the popup is not
        /// used. After the store URL opens, Retry reruns the version check.
        /// </summary>
        private void OnDownloadNewVersion(PopupView popupView)
        {
            Application.OpenURL(m_versionControlService.m_storeURL);
            m_fsm.ExecuteAction(ConnectionFSM.Action.Retry);
        }

        /// <summary>
        /// Synchronous, so it continues to InitialisingData at once.
        /// </summary>
        private void StartLoadingData()
        {
            m_saveService.LoadCachedData();

            m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
        }

        /// <summary>
        /// A failed fetch of player global data still continues. A successful one may start policy
        /// initialisation and may add a game entry before continuing.
        /// </summary>
        private void StartInitialisingData()
        {
            m_serverDataService.RetrievePlayerGlobalData((Dictionary<string, object> dictionary) =>
            {
                // Policy initialisation is not awaited. The FSM continues whether or not
                // InitialisePolicy has finished, and the key is written only on success.
                if (!PlayerPrefs.HasKey(k_keyPolicySet))
                {
                    m_serverDataService.InitialisePolicy((bool success) =>
                    {
                        if (success)
                        {
                            PlayerPrefs.SetString(k_keyPolicySet, "done");
                        }
                    });
                }

                string gameID = GameSettings.Instance().m_gameID;
                // Only a logged-in player with no entry under this game ID gets a default
                // GameDetailData uploaded. The FSM continues whether the upload succeeds or fails.
                if (m_loggedIn && !dictionary.ContainsKey(gameID))
                {
                    GameDetailData gameDetailData = new GameDetailData();
                    Dictionary<string, object> data = JsonWrapper.AsDictionary(gameDetailData.Serialize(), true);
                    m_serverDataService.UpdateGlobalData(gameID, data, (bool success) =>
                    {
                        m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
                    });
                }
                else
                {
                    m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
                }
            }, () =>
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
            });
        }

        /// <summary>
        /// Continues once account info comes back, whatever it contains.
        /// </summary>
        private void StartRetrievingData()
        {
            m_profileService.RetrieveAccountInfo((ProfileData profileData) =>
            {
                m_fsm.ExecuteAction(ConnectionFSM.Action.Continue);
            }, false);
        }

        /// <summary>
        /// Does not advance the FSM itself. The OnCompleteLegal handler set up in
        /// OnCompleteInitialisation does that.
        /// </summary>
        private void StartShowLegal()
        {
            m_legalService.BeginLegal();
        }

        /// <summary>
        /// Recomputes m_isOnline because login may have been skipped or redone since the last
        /// connection event. It then raises OnConnectionEstablished and calls the base OnConnected
        /// in that order, before flushing the online queue.
        /// </summary>
        private void StartDone()
        {
            m_isOnline = m_loggedIn && m_serverTimeOnline;

            OnConnectionEstablished.SafeInvoke();

            OnConnected();

            // When offline, queued callbacks are kept for a later Done reached online.
            if (m_isOnline)
            {
                OnLoggedIn.SafeInvoke();
                // Cleared so the same callbacks do not run again when a Retry or Restart reaches
                // Done later.
                OnLoggedIn = null;
            }
        }

        /// <summary>
        /// Fetches both accounts and shows a clash popup whose two buttons carry the same text.
        /// Choosing the other account wipes local state and posts LocalWipe without calling the
        /// callback. Keeping the current one links Facebook and calls the callback whatever the
        /// link result. If the fetch fails, an error popup calls the callback on dismissal.
        /// </summary>
        private void ResolveAccountClash(Action callback)
        {
            m_serverDataService.RequestClashingAccountsData((AccountClashData currentAccount, AccountClashData otherAccount) =>
            {
                string confirmText = LocalisationExtension.LocaliseFramework("AccountClashChooseButton");

                PopupAccountClashView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupAccountClash) as PopupAccountClashView;
                popupView.SetConfirmButtonText(confirmText);
                popupView.SetCancelButtonText(confirmText);
                popupView.Initialise(currentAccount, otherAccount);
                popupView.OnPopupDecided += (bool otherAccountChosen) =>
                {
                    if (otherAccountChosen)
                    {
                        // This wipes every PlayerPrefs key, including k_keyPolicySet, so policy
                        // initialisation runs again the next time StartInitialisingData runs.
                        PlayerPrefs.DeleteAll();
                        PlayerPrefs.Save();
                        m_serverDataService.ClearCachedData();
                        m_loginService.ResetPlayFabID();
                        // The login type is set to Facebook before LocalWipe is posted.
                        m_loginService.SetLoginType(LoginType.Facebook);
                        m_messageService.PostMessage(FrameworkMessage.LocalWipe);
                    }
                    else
                    {
                        // The callback runs for any link result, success or failure.
                        m_loginService.LinkFacebookAccount((FacebookLinkAccountResult result) =>
                        {
                            callback.SafeInvoke();
                        }, true);
                    }
                };
            }, () =>
            {
                PopupView popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupInfo);
                popupView.SetHeaderText(m_localisationService.GetFrameworkText("ErrorHeader"));
                popupView.SetBodyText(m_localisationService.GetFrameworkText("ErrorBody"));
                popupView.OnPopupDismissed += (PopupView popup) =>
                {
                    callback.SafeInvoke();
                };
            });
        }
    }
}
