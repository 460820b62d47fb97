/*
 * Unity component for the main menu screen: button handlers forward presses as events, and the
 * controller calls the Show and Set methods to toggle objects. Awake hides the shop, the gallery,
 * their markers and the debug panel so they stay hidden until the controller shows them. The intro
 * animation reports its end through a callback; the idle one takes none.
 */
namespace War
{
	using System;
	using UnityEngine;
	using CoreFramework;

	public sealed class MainMenuView : MonoBehaviour
	{
		const string k_animationIntro = "Intro";
		const string k_animationIdle = "Idle";

		[SerializeField]
		Animator m_mainMenuAnimator = null;
		[SerializeField]
		GameObject m_practiceLocked = null;
		[SerializeField]
		GameObject m_multiplayerLocked = null;
		[SerializeField]
		GameObject m_shopHolder = null;
		[SerializeField]
		GameObject m_shopNotification = null;
		[SerializeField]
		GameObject m_galleryHolder = null;
		[SerializeField]
		GameObject m_galleryNotification = null;
		[SerializeField]
		GameObject m_debugHolder = null;

		public event Action OnPracticeRequested;
		public event Action OnSinglePlayerRequested;
		public event Action OnMultiplayerRequested;
		public event Action OnGalleryRequested;
		public event Action OnCustomiseRequested;
		public event Action OnShopRequested;

		void Awake()
		{
			m_shopHolder.SafeSetActive(false);
			m_shopNotification.SafeSetActive(false);
			m_galleryHolder.SafeSetActive(false);
			m_galleryNotification.SafeSetActive(false);
			m_debugHolder.SafeSetActive(false);
		}

		public void OnPracticePressed()
		{
			OnPracticeRequested.SafeInvoke();
		}

		public void OnSinglePlayerLevelPressed()
		{
			OnSinglePlayerRequested.SafeInvoke();
		}

		public void OnMultiPlayerLevelPressed()
		{
			OnMultiplayerRequested.SafeInvoke();
		}

		public void OnGalleryPressed()
		{
			OnGalleryRequested.SafeInvoke();
		}

		public void OnCustomisePressed()
		{
			OnCustomiseRequested.SafeInvoke();
		}

		public void OnShopPressed()
		{
			OnShopRequested.SafeInvoke();
		}

		public void OnDebugPressed()
		{
			// Flips the debug panel on each press; it starts hidden from Awake.
			m_debugHolder.SafeToggleActive();
		}

		public void ShowShop(bool show)
		{
			m_shopHolder.SafeSetActive(show);
		}

		public void ShowShopNotification(bool show)
		{
			m_shopNotification.SafeSetActive(show);
		}

		public void ShowGallery(bool show)
		{
			m_galleryHolder.SafeSetActive(show);
		}

		public void ShowGalleryNotification(bool show)
		{
			m_galleryNotification.SafeSetActive(show);
		}

		public void PlayIntro(Action callback)
		{
			// The controller starts its state machine from this callback, so the menu goes on only
			// after the intro ends.
			m_mainMenuAnimator.PlayAnimation(k_animationIntro, callback);
		}

		public void PlayIdle()
		{
			m_mainMenuAnimator.PlayAnimation(k_animationIdle, null);
		}

		public void SetPracticeEnabled(bool enabled)
		{
			// Inverted: the lock overlay is visible when the mode is disabled.
			m_practiceLocked.SafeSetActive(!enabled);
		}

		public void SetMultiplayerEnabled(bool enabled)
		{
			m_multiplayerLocked.SafeSetActive(!enabled);
		}
	}
}
