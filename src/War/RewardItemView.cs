/*
 * One reward tile: it sets the title, name, value and image text, plays Appear, Reveal and Remove
 * animator states with completion callbacks, and raises its events with itself as the argument.
 * Passing itself lets a single listener tell apart the many tiles built by RewardItemFactory.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
    public sealed class RewardItemView : MonoBehaviour
    {
        public event Action<RewardItemView> OnCoverSelected;
        public event Action<RewardItemView> OnRewardSelected;

        private const string k_animationAppear = "Appear";
        private const string k_animationReveal = "Reveal";
        private const string k_animationRemove = "Remove";

        [SerializeField]
        private TextMeshProUGUI m_rewardTitle;

        [SerializeField]
        private TextMeshProUGUI m_rewardName;

        [SerializeField]
        private TextMeshProUGUI m_rewardValue;

        [SerializeField]
        private Image m_rewardImage;

        [SerializeField]
        private Animator m_animator;

        private void OnDestroy()
        {
        }

        public void SetName(string name)
        {
            m_rewardName.SafeText(name);
        }

        public void SetTitle(string title)
        {
            m_rewardTitle.SafeText(title);
        }

        public void SetValue(string value)
        {
            m_rewardValue.SafeText(value);
        }

        public void SetRewardImage(string imagePath)
        {
            // If the sprite fails to load, the sprite already on the image is kept.
            Sprite sprite = Resources.Load<Sprite>(imagePath);
            if (sprite != null)
            {
                m_rewardImage.sprite = sprite;
            }
        }

        /// <summary>
        /// The callback is passed to PlayAnimation together with the Appear state name.
        /// </summary>
        public void PlayAppear(Action callback)
        {
            m_animator.PlayAnimation(k_animationAppear, callback);
        }

        public void PlayReveal(Action callback)
        {
            m_animator.PlayAnimation(k_animationReveal, callback);
        }

        public void PlayRemove(Action callback)
        {
            m_animator.PlayAnimation(k_animationRemove, callback);
        }

        /// <summary>
        /// Cover taps and reward taps raise separate events, both with this tile as the argument.
        /// </summary>
        public void OnCoverTapped()
        {
            OnCoverSelected.SafeInvoke(this);
        }

        public void OnTapped()
        {
            OnRewardSelected.SafeInvoke(this);
        }
    }
}
