/*
 * Drives the rewards screen through three states. Initialising builds the reward views, grants the
 * rewards, then plays the intro. Each Idling pass clears the flipped rewards and staggers in as
 * many pending items as the view has holders. It then waits for a skip, or shows confirm once no
 * items are left. Confirm leads to Exiting, which may show an interstitial ad before leaving.
 * Tapping a reward opens card details additively.
 */
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using FrameworkOverlay;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace War
{
    public sealed class RewardsController : Controller
    {
        private FSM<RewardsControllerFSM> m_fsm;

        private RewardsView m_rewardsView;
        private RewardsContainer m_rewards;
        private AudioService m_audioService;
        private SceneService m_sceneService;
        private LocalisationService m_localisationService;
        private TransactionService m_transactionService;
        private AdService m_adService;
        private RewardItemFactory m_rewardFactory;

        private Coroutine m_startCoroutine;

        private string m_exitSceneID = string.Empty;
        private List<RewardItemView> m_rewardItems = new List<RewardItemView>();
        private bool m_showAd;

        public RewardsController(LocalDirector localDirector, RewardsView view, RewardsContainer rewards, string exitSceneID, bool showAd)
            : base(localDirector)
        {
            m_rewardsView = view;
            // Confirm stays hidden until no reward items remain to place, which StartIdlingState
            // checks.
            m_rewardsView.HideConfirmButton();
            m_exitSceneID = exitSceneID;
            m_showAd = showAd;
            m_rewards = rewards;
            m_rewardFactory = localDirector.GetFactory<RewardItemFactory>();
            m_adService = GlobalDirector.Service<AdService>();
            m_audioService = GlobalDirector.Service<AudioService>();
            m_sceneService = GlobalDirector.Service<SceneService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_transactionService = GlobalDirector.Service<TransactionService>();

            m_fsm = new FSM<RewardsControllerFSM>();
            m_fsm.AddStateBinding(RewardsControllerFSM.State.Initialising, StartInitialisingState);
            m_fsm.AddStateBinding(RewardsControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);
            m_fsm.AddStateBinding(RewardsControllerFSM.State.Exiting, StartExitingState);
            m_fsm.Start(RewardsControllerFSM.State.Initialising);
        }

        public override void Update()
        {
            m_fsm.Update();
        }

        public override void OnDispose()
        {
            m_startCoroutine.Stop();
        }

        private void StartInitialisingState()
        {
            m_rewardItems = m_rewardFactory.CreateRewardItems(m_rewards);
            m_rewardsView.Initialise(m_rewardItems.Count);
            // Rewards are granted as the screen starts, before the player has flipped any of them.
            m_transactionService.Reward(m_rewards);
            // Idle is accepted from Initialising, so the end of the intro starts the first batch.
            m_rewardsView.PlayReveal(() =>
            {
                m_fsm.ExecuteAction(RewardsControllerFSM.Action.Idle);
            });
        }

        private void StartIdlingState()
        {
            m_rewardsView.OnRewardItemTapped += OnRewardItemTapped;
            m_rewardsView.HideConfirmButton();
            // m_rewardItems holds only items not yet placed. With 7 items and 3 holders, passes
            // place 3, then 3, then 1, and a fourth pass finds none and shows confirm.
            if (m_rewardItems.Count > 0)
            {
                m_rewardsView.ClearRewards(() =>
                {
                    m_startCoroutine = GlobalDirector.ExecuteCoroutine(StaggerRewardsReveal(() =>
                    {
                        // Skip is listened to only after the whole batch is placed, so a skip
                        // cannot start the next pass mid-stagger.
                        m_rewardsView.OnSkipRequested += OnNextRequested;
                    }));
                });
            }
            else
            {
                ShowConfirmButton();
            }
        }

        private IEnumerator StaggerRewardsReveal(System.Action callback)
        {
            // The loop iterates over a copy because placed items are removed from m_rewardItems
            // inside it.
            var displayRewards = new List<RewardItemView>(m_rewardItems);
            foreach (var rewardItem in displayRewards)
            {
                // A full set of holders ends the batch, and the unplaced items wait for the next
                // pass.
                if (!m_rewardsView.TryAddReward(rewardItem, null))
                {
                    break;
                }

                m_rewardItems.Remove(rewardItem);
                yield return new WaitForSeconds(0.15f);
            }
            callback.SafeInvoke();
        }

        private void ShowConfirmButton()
        {
            var confirmText = m_localisationService.GetGameText("ConfirmButton");
            m_rewardsView.OnConfirmed += OnExitRequested;
            m_rewardsView.ShowConfirmButton(confirmText);
        }

        /// <summary>
        /// Idle from Idling re-runs the idling pass, which shows the next batch or the confirm
        /// button.
        /// </summary>
        private void OnNextRequested()
        {
            m_fsm.ExecuteAction(RewardsControllerFSM.Action.Idle);
        }

        private void OnExitRequested()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            m_fsm.ExecuteAction(RewardsControllerFSM.Action.Exit);
        }

        private void OnRewardItemTapped(RewardItemView rewardItem)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            // Tapping is disarmed while card details load, so repeated taps do not load that scene
            // twice; OnSceneActive re-arms it.
            m_rewardsView.OnRewardItemTapped -= OnRewardItemTapped;

            // The card is passed to the details scene through a static field, using the tapped
            // view's GameObject name as the id.
            CardDetailsLocalDirector.s_cardID = rewardItem.name;
            m_sceneService.OnSceneActive += OnSceneActive;
            m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_cardDetails);
        }

        private void OnSceneActive(string sceneName)
        {
            // Tapping is restored, and this listener removed, only when the rewards scene becomes
            // active again.
            if (sceneName == SceneIdentifiers.k_rewards)
            {
                m_sceneService.OnSceneActive -= OnSceneActive;
                m_rewardsView.OnRewardItemTapped += OnRewardItemTapped;
            }
        }

        private void EndIdlingState()
        {
            m_rewardsView.HideConfirmButton();
            m_rewardsView.OnSkipRequested -= OnNextRequested;
            m_rewardsView.OnConfirmed -= OnExitRequested;
            m_rewardsView.OnRewardItemTapped -= OnRewardItemTapped;
        }

        private void StartExitingState()
        {
            // ExitRewards runs from the ad service's callback instead of immediately.
            if (m_showAd)
            {
                m_adService.ShowInterstitial(() =>
                {
                    ExitRewards();
                });
            }
            else
            {
                ExitRewards();
            }
        }

        private void ExitRewards()
        {
            m_rewardsView.ClearRewards(() =>
            {
                // An empty exit id unloads only the rewards scene. Otherwise
                // SceneManager.LoadScene, in its default single mode, replaces all loaded scenes
                // with the named one.
                if (m_exitSceneID == string.Empty)
                {
                    m_sceneService.UnloadScene(SceneIdentifiers.k_rewards);
                }
                else
                {
                    SceneManager.LoadScene(m_exitSceneID);
                }
            });
        }

        private sealed class RewardsControllerFSM : FSMData
        {
            public enum State
            {
                Initialising,
                Idling,
                Exiting
            }

            public enum Action
            {
                Idle,
                Exit
            }

            /// <summary>
            /// No transition leaves Exiting, and Exit is accepted only from Idling.
            /// </summary>
            public RewardsControllerFSM()
            {
                AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
                AddTransitionInfo(Action.Idle, State.Idling, State.Idling);
                AddTransitionInfo(Action.Exit, State.Idling, State.Exiting);
            }
        }
    }
}
