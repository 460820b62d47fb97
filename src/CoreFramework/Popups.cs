/*
 * Builds popups and toasts from prefabs, shows them either one at a time through a queue or over
 * the top, and tears them down when they close. PopupService creates each view with Create, which
 * links the view back to the service, and QueuePopup then shows it or holds it inactive in a
 * queue. Closing goes through PopupView.RequestDismiss. It calls the service's OnDismissed to
 * unhook the back key, destroy the object and show the next queued popup, then raises the view's
 * dismissed event. Subclasses add a yes/no decision, an account clash and an achievement toast on
 * top of that path.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// Each ID is also the prefab name, so "PopupInfo" is loaded from "Popups/PopupInfo".
	/// </summary>
	public static class PopupIdentifiers
	{
		public const string k_popupInfo = "PopupInfo";
		public const string k_popupQuestion = "PopupQuestion";
		public const string k_popupConnecting = "PopupConnecting";
		public const string k_popupPrivacyNotice = "PopupPrivacyNotice";
		public const string k_popupAccountClash = "PopupAccountClash";
		public const string k_toastAchievement = "ToastAchievement";
	}

	/// <summary>
	/// Popups built from the Resources prefabs "Popups/{id}", kept across scene changes. A queued
	/// popup waits until the queued one on screen closes; one asked for at once (and a toast) shows
	/// over whatever is open and holds nobody back. The popup on top takes the back key.
	/// </summary>
	public class PopupService : Service
	{
		const string k_prefabPathFormat = "Popups/{0}";
		const float k_toastDuration = 3f;

		/// <summary>
		/// Every popup on screen, whether queued or shown at once; HasPopupDisplayed counts both
		/// kinds.
		/// </summary>
		readonly List<PopupView> m_displayed = new List<PopupView>();
		readonly Queue<PopupView> m_queue = new Queue<PopupView>();
		/// <summary>
		/// The queued popup now on screen; popups shown at once never take this slot, so they hold
		/// back no queue.
		/// </summary>
		PopupView m_current;
		GameObject m_root;

		public PopupView QueuePopup(string popupID)
		{
			return QueuePopup(popupID, false);
		}

		public PopupView QueuePopup(string popupID, bool showImmediately)
		{
			// Create returns null when no prefab matches, and then nothing is shown or queued.
			PopupView popup = Create(popupID);
			if (popup == null)
			{
				return null;
			}
			if (showImmediately)
			{
				Display(popup);
			}
			else if (m_current == null)
			{
				m_current = popup;
				Display(popup);
			}
			else
			{
				// Built now but kept inactive until the popup ahead of it closes and OnDismissed
				// shows it.
				popup.gameObject.SetActive(false);
				m_queue.Enqueue(popup);
			}
			return popup;
		}

		/// <summary>A toast closes itself after a few seconds.</summary>
		public PopupView QueueToastPopup(string toastID)
		{
			PopupView toast = QueuePopup(toastID, true);
			if (toast != null)
			{
				// Shown at once so a toast never waits in the queue; if the player closes it
				// first, the timed RequestDismiss finds it already dismissed and does nothing.
				GlobalDirector.WaitFor(k_toastDuration, toast.RequestDismiss);
			}
			return toast;
		}

		public bool HasPopupDisplayed()
		{
			return m_displayed.Count > 0;
		}

		PopupView Create(string popupID)
		{
			if (m_root == null)
			{
				m_root = new GameObject("Popups");
				// The root outlives scene changes, so popups stay open across a Single scene load;
				// it is built again if it was destroyed.
				UnityEngine.Object.DontDestroyOnLoad(m_root);
			}
			GameObject instance = ResourceUtils.LoadAndInstantiateGameObject(string.Format(k_prefabPathFormat, popupID), m_root.transform);
			if (instance == null)
			{
				Debug.LogError("No popup prefab for " + popupID);
				return null;
			}
			PopupView popup = instance.GetComponent<PopupView>();
			// This link is what lets RequestDismiss report back to this service.
			popup.m_popupService = this;
			return popup;
		}

		void Display(PopupView popup)
		{
			popup.gameObject.SetActive(true);
			m_displayed.Add(popup);
			GlobalDirector.Service<InputService>().AddBackButtonListener(popup.OnBackPressed);
		}

		internal void OnDismissed(PopupView popup)
		{
			m_displayed.Remove(popup);
			GlobalDirector.Service<InputService>().RemoveBackButtonListener(popup.OnBackPressed);
			UnityEngine.Object.Destroy(popup.gameObject);
			// Only closing the queued popup moves the queue. With A on screen and B and C queued,
			// closing A shows B, while closing a popup that was shown at once leaves A in place.
			if (popup == m_current)
			{
				m_current = m_queue.Count > 0 ? m_queue.Dequeue() : null;
				if (m_current != null)
				{
					Display(m_current);
				}
			}
		}
	}

	/// <summary>An information popup: header, body and one button that closes it.</summary>
	public class PopupView : MonoBehaviour
	{
		[SerializeField]
		protected TextMeshProUGUI m_headerText = null;
		[SerializeField]
		protected TextMeshProUGUI m_bodyText = null;
		[SerializeField]
		protected TextMeshProUGUI m_confirmButtonText = null;

		internal PopupService m_popupService;
		bool m_dismissed;

		public event Action<PopupView> OnPopupDismissed;

		public void SetHeaderText(string text)
		{
			m_headerText.SafeText(text);
		}

		public void SetBodyText(string text, params object[] args)
		{
			m_bodyText.SafeText(text, args);
		}

		public void SetConfirmButtonText(string text)
		{
			m_confirmButtonText.SafeText(text);
		}

		public void SetLocalisedHeaderText(string key)
		{
			SetHeaderText(key.Localise());
		}

		public void SetLocalisedBodyText(string key, params object[] args)
		{
			SetBodyText(key.Localise(), args);
		}

		public void SetLocalisedConfirmButtonText(string key)
		{
			SetConfirmButtonText(key.Localise());
		}

		/// <summary>Closes the popup; the dismissed event fires once.</summary>
		public void RequestDismiss()
		{
			if (m_dismissed)
			{
				return;
			}
			m_dismissed = true;
			// A view not made by Create has no service, yet it still raises its event. Unity
			// destroys objects at the end of the frame, so the event's handlers still see the
			// view.
			m_popupService?.OnDismissed(this);
			OnPopupDismissed.SafeInvoke(this);
		}

		public virtual void OnConfirmPressed()
		{
			RequestDismiss();
		}

		public virtual void OnBackPressed()
		{
			RequestDismiss();
		}
	}

	/// <summary>A question: confirm and cancel decide, then close. Back declines unless disabled.</summary>
	public class PopupYesNoView : PopupView
	{
		[SerializeField]
		protected TextMeshProUGUI m_cancelButtonText = null;

		/// <summary>
		/// When false, back does nothing and the question stays open until a button is pressed.
		/// </summary>
		bool m_backEnabled = true;

		public event Action<bool> OnPopupDecided;

		public void SetCancelButtonText(string text)
		{
			m_cancelButtonText.SafeText(text);
		}

		public void SetLocalisedCancelButtonText(string key)
		{
			SetCancelButtonText(key.Localise());
		}

		public void DisableBackButton()
		{
			m_backEnabled = false;
		}

		public override void OnConfirmPressed()
		{
			Decide(true);
		}

		public void OnCancelPressed()
		{
			Decide(false);
		}

		public override void OnBackPressed()
		{
			if (m_backEnabled)
			{
				Decide(false);
			}
		}

		void Decide(bool confirmed)
		{
			// The decision is raised before the dismissed event, so listeners already know the
			// answer when the popup closes.
			OnPopupDecided.SafeInvoke(confirmed);
			RequestDismiss();
		}
	}

	public class PopupConnecting : PopupView
	{
	}

	public class PopupPrivacyNoticeView : PopupView
	{
	}

	/// <summary>Asks which of two accounts to keep: confirm keeps the other one.</summary>
	public class PopupAccountClashView : PopupYesNoView
	{
		[SerializeField]
		TextMeshProUGUI m_currentAccountText = null;
		[SerializeField]
		TextMeshProUGUI m_otherAccountText = null;

		public void Initialise(AccountClashData current, AccountClashData other)
		{
			m_currentAccountText.SafeText(current.m_displayName);
			m_otherAccountText.SafeText(other.m_displayName);
		}
	}

	/// <summary>Names an achievement just unlocked and its reward.</summary>
	public class ToastAchievement : PopupView
	{
		const string k_categoryAchievements = "Achievements";

		public void Initialise(AchievementData achievementData)
		{
			// The header is the Achievements localisation entry keyed by the achievement's ID.
			SetHeaderText(GlobalDirector.Service<LocalisationService>().GetText(k_categoryAchievements, achievementData.m_id));
			// A reward of 50 reads "+50".
			SetBodyText("+" + achievementData.m_rewardAmount);
		}
	}
}
