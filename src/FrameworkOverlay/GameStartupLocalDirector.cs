/*
 * Runs the startup scene after initialisation. It shows the ad banner when an ad service exists,
 * then plays the intro animation. Only when the intro finishes does it queue the connecting popup
 * and continue the base startup. Once a connection is reported, it dismisses the popup and loads
 * the main menu scene. When the language loads, it schedules retention notifications and fills in
 * the popup's localised text.
 */
using UnityEngine;
using CoreFramework;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using UnityEngine.UI;
using CoreFramework.Json;

namespace FrameworkOverlay
{
    public class GameStartupLocalDirector : StartupLocalDirector
    {
        const string k_animationIntro = "Intro";        

		[SerializeField]
        private Animator m_animator;

		private LocalNotificationService m_localNotificationService;
		private PopupService m_popupService;
		private PopupConnecting m_popupConnecting;
        
        protected override void StartInitialisedState()
        {
			m_popupService = GlobalDirector.Service<PopupService>();
			m_localNotificationService = GlobalDirector.Service<LocalNotificationService>();

            var adService = GlobalDirector.Service<AdService>();
            // The null-conditional call skips the banner when no AdService is registered.
            adService?.ShowBanner();
            
            m_animator.PlayAnimation(k_animationIntro, () =>
            {
				// The popup is queued before `base.StartInitialisedState()`. `CallWhenConnected`
				// and `OnLanguageLoaded` both use `m_popupConnecting`.
				m_popupConnecting = m_popupService.QueuePopup(CoreFramework.PopupIdentifiers.k_popupConnecting, true) as PopupConnecting;                
                
                base.StartInitialisedState();

				CallWhenConnected(() =>
				{
					m_popupConnecting.RequestDismiss();
					TransitionToMainMenu();
				});
            });
        }

        protected override void OnLanguageLoaded()
        {
            base.OnLanguageLoaded();

			m_localNotificationService.ScheduleAppRetention();
			// This reads `m_popupConnecting`, which is only set inside the intro animation
			// callback. The popup must have been queued by then.
			m_popupConnecting.SetBodyText(m_localisationService.GetFrameworkText("PopupConnecting"));
		}

        private void TransitionToMainMenu()
        {
            SceneManager.LoadScene(SceneIdentifiers.k_mainMenu);
        }
    }
}
