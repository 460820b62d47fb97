/*
 * Presents rewards in a fixed set of holder slots and reports player input upward. Rewards placed
 * with TryAddReward play an appear animation, then wait for their cover to be tapped. After the
 * reveal they move from the shown list to the to-remove list. When no shown rewards remain, the
 * view raises OnSkipRequested itself if every reward has been flipped, and otherwise shows the
 * skip button. ClearRewards animates the flipped rewards away and frees their holders for the next
 * batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using FrameworkOverlay;
using TMPro;
using UnityEngine;

namespace War
{
    public sealed class RewardsView : MonoBehaviour
    {
        private const string k_animationIntro = "Rewards_Reveal";
        private const float k_fadeDuration = 1f;

        public event Action OnConfirmed;
        public event Action OnSkipRequested;
        public event Action<RewardItemView> OnRewardItemTapped;

        [SerializeField]
        private List<RectTransform> m_rewardHolders;
        [SerializeField]
        private GameObject m_confirmButton;
        [SerializeField]
        private TextMeshProUGUI m_confirmText;
        [SerializeField]
        private GameObject m_skipButton;
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private GameObject m_particlesPrefab;

        private AudioService m_audioService;
        private Coroutine m_coroutine;
        /// <summary>
        /// Initialise sets the total, which is compared against the running flip count to tell the
        /// last batch from earlier ones.
        /// </summary>
        private int m_totalRewards;
        private int m_removedRewards;
        /// <summary>
        /// A reward sits in the shown list until flipped, then in the to-remove list until
        /// ClearRewards empties it; together the two lists fill the holders.
        /// </summary>
        private List<RewardItemView> m_rewardsShown = new List<RewardItemView>();
        private List<RewardItemView> m_rewardsToRemove = new List<RewardItemView>();

        private void OnDestroy()
        {
            m_coroutine.Stop();
        }

        public void Initialise(int totalRewards)
        {
            m_totalRewards = totalRewards;
            m_audioService = GlobalDirector.Service<AudioService>();
            m_skipButton.SafeSetActive(false);
        }

        public void PlayReveal(Action callback)
        {
            m_coroutine = m_animator.PlayAnimation(k_animationIntro, () =>
            {
                callback.SafeInvoke();
            });
        }

        public bool TryAddReward(RewardItemView rewardView, Action callback)
        {
            var success = false;
            // Succeeds only while a free holder slot remains; flipped rewards keep their holders
            // until the batch is cleared.
            if (m_rewardsShown.Count + m_rewardsToRemove.Count < m_rewardHolders.Count)
            {
                AttachNewReward(rewardView, callback);
                success = true;
            }
            return success;
        }

        public void ClearRewards(Action callback)
        {
            // Skip is hidden while the next batch is prepared, and OnRewardSelected turns it back
            // on.
            m_skipButton.SafeSetActive(false);
            if (m_rewardsToRemove.Count > 0)
            {
                m_coroutine = GlobalDirector.ExecuteCoroutine(StaggerRemoveRewards(() => 
                {
                    // The list is cleared in the callback, after the loop over it has finished, so
                    // it is not modified while being iterated.
                    m_rewardsToRemove.Clear();
                    callback.SafeInvoke();
                }));
            }
            else
            {
                callback.SafeInvoke();
            }
        }

        public void ShowConfirmButton(string text = "")
        {
            m_confirmButton.SetActive(true);
            m_confirmText.SafeText(text);
        }

        public void HideConfirmButton()
        {
            m_confirmButton.SetActive(false);
        }

        public void OnSkipPressed()
        {
            OnSkipRequested.SafeInvoke();
        }

        public void OnConfirmPressed()
        {
            OnConfirmed.SafeInvoke();
        }

        private void AttachNewReward(RewardItemView rewardView, Action callback)
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_newReward);
            m_rewardsShown.Add(rewardView);
            // The new reward goes into the holder after the batch's shown and flipped rewards,
            // keeping its local layout.
            rewardView.transform.SetParent(m_rewardHolders[m_rewardsShown.Count + m_rewardsToRemove.Count - 1], false);

            rewardView.PlayAppear(() =>
            {
                // Tap handlers are attached only after the appear animation, so a reward cannot be
                // flipped or opened while it is still appearing.
                rewardView.OnCoverSelected += OnRewardSelected;
                rewardView.OnRewardSelected += OnRewardTapped;
                callback.SafeInvoke();
            });
        }

        private void OnRewardSelected(RewardItemView rewardItem)
        {
            // Removing the cover handler means each reward flips only once, while the reward tap
            // handler stays for opening details.
            rewardItem.OnCoverSelected -= OnRewardSelected;
            m_audioService.PlaySFX(AudioIdentifiers.k_revealReward);
            Instantiate(m_particlesPrefab, rewardItem.transform.parent);
            // This draws the reward above the particles just spawned in the same holder.
            rewardItem.transform.SetAsLastSibling();
            rewardItem.PlayReveal(() => 
            {
                m_rewardsToRemove.Add(rewardItem);
                m_rewardsShown.Remove(rewardItem);
                m_removedRewards++;
                // With 7 rewards and 3 holders, flipping the last of the first batch leaves 3 of 7
                // removed and shows skip. Flipping the final reward makes it 7 of 7 and raises
                // OnSkipRequested directly.
                if (m_rewardsShown.Count == 0)
                {
                    if (m_removedRewards == m_totalRewards)
                    {
                        OnSkipRequested.SafeInvoke();
                    }
                    else
                    {
                        m_skipButton.SafeSetActive(true);
                    }
                }
            });
        }

        private void OnRewardTapped(RewardItemView rewardItem)
        {
            OnRewardItemTapped.SafeInvoke(rewardItem);
        }

        private IEnumerator StaggerRemoveRewards(Action callback)
        {
            // Removal animations start 0.15 s apart, without waiting for each one to finish.
            foreach (var reward in m_rewardsToRemove)
            {
                reward.PlayRemove(null);
                yield return new WaitForSeconds(0.15f);
            }
            callback.SafeInvoke();
        }
    }
}
