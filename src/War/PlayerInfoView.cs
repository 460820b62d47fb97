/*
 * This panel shows a player's name and picture and a counter of cards drawn with a cover prefab.
 * Counter calls pass straight to CounterView, so SetCoverPrefab should come before
 * SetCounterAmount if the counter is to use the player's cover. Active and idle are animator
 * states, while Enable and Disable only change the canvas group's alpha, so input is not blocked
 * by Disable.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
    /// <summary>
    /// A player's panel in a match: name, picture, and a counter of the cards left in hand drawn
    /// with the player's cover. The active player's panel is enabled.
    /// </summary>
    public sealed class PlayerInfoView : MonoBehaviour
    {
        private const string k_idleAnimation = "Idle";
        private const string k_activeAnimation = "Active";
        private const float k_disabledAlpha = 0.5f;

        [SerializeField] private TextMeshProUGUI m_nameText = null;
        [SerializeField] private Image m_picture = null;
        [SerializeField] private CounterView m_counterView = null;
        [SerializeField] private Animator m_animator = null;
        [SerializeField] private CanvasGroup m_canvasGroup = null;

        private string m_playerID = string.Empty;

        public void SetName(string playerName)
        {
            m_nameText.SafeText(playerName);
        }

        public string GetName()
        {
            // This reads the label back instead of keeping its own copy, so it returns whatever
            // text the label currently holds.
            return m_nameText.text;
        }

        public void SetPicture(Sprite picture)
        {
            m_picture.sprite = picture;
        }

        public void SetPictureID(string pictureID)
        {
            // A temporary ProfileData carrying only the picture ID is built here. SetPicture is
            // passed as the callback that receives the sprite.
            new ProfileData { m_pictureID = pictureID }.RetrieveProfilePicture(SetPicture);
        }

        public void SetPlayerID(string playerID)
        {
            m_playerID = playerID;
        }

        /// <summary>The counter is drawn with the cover's prefab; an unknown cover keeps the current one.</summary>
        public void SetCoverPrefab(string coverID)
        {
            CoverData coverData = GlobalDirector.Service<MetadataService>().GetLoader<CoverData>().GetItem(coverID);
            if (coverData != null)
            {
                m_counterView.SetPrefab(Resources.Load<GameObject>(coverData.m_coverPath));
            }
        }

        public void SetCounterAmount(int amount)
        {
            m_counterView.Initialise(amount);
        }

        public int GetCounterAmount()
        {
            return m_counterView.GetCounterAmount();
        }

        public void AddCounter()
        {
            m_counterView.AddCounter();
        }

        public void RemoveCounter(Action callback)
        {
            m_counterView.RemoveCounter(callback);
        }

        public void PlayIdle()
        {
            m_animator.PlayAnimation(k_idleAnimation);
        }

        public void PlayActive()
        {
            m_animator.PlayAnimation(k_activeAnimation);
        }

        public void Enable()
        {
            m_canvasGroup.alpha = 1f;
        }

        public void Disable()
        {
            // With k_disabledAlpha at 0.5, a disabled panel is drawn at half opacity. The canvas
            // group's interactable and blocksRaycasts are left untouched.
            m_canvasGroup.alpha = k_disabledAlpha;
        }
    }
}
