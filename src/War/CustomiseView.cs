/*
 * Draws the customise screen and turns user input into events. It parents cover card views under a
 * scroll-snap holder, keyed by their `RectTransform`. It shows or hides each cover as the scroll
 * snap reports it entering or leaving view. It snaps to a requested cover and sets the music and
 * SFX toggles to "on" or "off". Button taps and cover taps are passed on unchanged through C#
 * events for the controller to handle.
 */
using CoreFramework;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
	public sealed class CustomiseView : SceneView
    {
        private const string k_stateOn = "on";
		private const string k_stateOff = "off";

		[SerializeField]
		private RectTransform m_coversHolder;
		[SerializeField]
        private ScrollSnap m_scrollSnap;
		[SerializeField]
        private StateComponent m_musicStateComponent;
		[SerializeField]
        private StateComponent m_sfxStateComponent;
        
        /// <summary>
        /// Visibility callbacks use this to map a `RectTransform` back to its card. `RequestFocus`
        /// counts entries in enumeration order to find the snap index.
        /// </summary>
        private Dictionary<RectTransform, CardView> m_coverViews = new Dictionary<RectTransform, CardView>();

        public event Action<CardView> OnCoverSelected;
		public event Action OnMusicToggled;
        public event Action OnSFXToggled;
		public event Action OnSupportPressed;
		public event Action OnAboutPressed;

		private void Awake()
		{
            // Clears whatever children the holder already has, so it only contains covers added
            // later through `AddCover`.
            m_coversHolder.DestroyChildren();
            // These subscriptions are paired with the removals in `OnDestroy`.
            m_scrollSnap.OnChildVisible += OnCoverVisible;
            m_scrollSnap.OnChildInvisible += OnCoverInvisible;
        }

        private void OnDestroy()
        {
            m_scrollSnap.OnChildVisible -= OnCoverVisible;
            m_scrollSnap.OnChildInvisible -= OnCoverInvisible;
        }

        public void AddCover(CardView coverView)
        {
            coverView.transform.SetParent(m_coversHolder, false);
            coverView.OnCardTapped += OnCoverTapped;

            // `Dictionary.Add` throws if the same cover view is added twice.
            m_coverViews.Add((RectTransform)coverView.transform, coverView);
        }

        public void RequestFocus(CardView coverView)
        {
            int index = 0;
            // Finds the cover's position by counting entries. For example, the third cover added
            // gives snap index 2. If the view is not present, no snap is requested.
            foreach(var view in m_coverViews)
            {
                if(view.Value == coverView)
                {
                    m_scrollSnap.RequestSnap(index, null);
                    break;
                }

                ++index;
            }
        }

		public void SetMusicMuted(bool muted)
		{
			// A muted channel shows the "off" state and an unmuted one shows "on".
			m_musicStateComponent.SetState(muted ? k_stateOff : k_stateOn);
		}

        public void SetSFXMuted(bool muted)
		{
			m_sfxStateComponent.SetState(muted ? k_stateOff : k_stateOn);
		}

		public void OnMusicTapped()
		{
			OnMusicToggled.SafeInvoke();
		}

        public void OnSFXTapped()
		{
			OnSFXToggled.SafeInvoke();
		}

		public void OnSupportTapped()
		{
			OnSupportPressed.SafeInvoke();
		}

		public void OnAboutTapped()
		{
			OnAboutPressed.SafeInvoke();
		}

        private void OnCoverTapped(CardView selectedView)
        {
            OnCoverSelected.SafeInvoke(selectedView);
        }

        private void OnCoverVisible(RectTransform rectTransform)
        {
            // Transforms that were not registered through `AddCover` are ignored.
            if(m_coverViews.ContainsKey(rectTransform))
            {
                m_coverViews[rectTransform].Show();
            }
        }

        private void OnCoverInvisible(RectTransform rectTransform)
        {
            if (m_coverViews.ContainsKey(rectTransform))
            {
                m_coverViews[rectTransform].Hide();
            }
        }
	}
}
