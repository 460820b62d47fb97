using CoreFramework;

using UnityEngine;

using System;

namespace FrameworkOverlay
{
    /// <summary>
    /// CLASS: Service that runs the legal procedure (TOS + optional opt-in for ads) - Checks terms version against server value.
    /// </summary>
    public sealed class LegalService : Service
    {
        /// <summary>
        /// The current terms accepted key.
        /// </summary>
        private const string k_keyCurrentTermsAgreed = "CurrentTermsAgreed";

        /// <summary>
        /// The ad opt in key.
        /// </summary>
        private const string k_keyAdOptIn = "AdOptIn";

        /// <summary>
        /// The undefined terms version.
        /// </summary>
        private const int k_undefinedVersion = -1;

        /// <summary>
        /// Gets a value indicating whether this instance allows personalised ads.
        /// </summary>
        public bool PersonalisedAdsEnabled { get { return m_personalisedAds; } }

        /// <summary>
        /// The legal procedure completed event.
        /// </summary>
        public event Action OnCompleteLegal;

        /// <summary>
        /// The popup service.
        /// </summary>
        private PopupService m_popupService;

        /// <summary>
        /// The localisation service.
        /// </summary>
        private LocalisationService m_localisationService;

        /// <summary>
        /// The version control service.
        /// </summary>
        private VersionControlService m_versionControlService;

        /// <summary>
        /// The terms version.
        /// </summary>
        private int m_termsVersion = 0;

        /// <summary>
        /// The personalised ads.
        /// </summary>
        private bool m_personalisedAds = false;

        /// <summary>
        /// Sets the reference and subscribes to necessary events (if any).
        /// </summary>
        public override void OnCompleteInitialisation()
        {
            // References are resolved here and not in a constructor, so every service already
            // exists.
            m_popupService = GlobalDirector.Service<PopupService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_versionControlService = GlobalDirector.Service<VersionControlService>();

            // Without a saved choice, personalised ads stay off until the opt-in popup is
            // answered.
            if (PlayerPrefs.HasKey(k_keyAdOptIn))
            {
                int optIn = PlayerPrefs.GetInt(k_keyAdOptIn);
                if (optIn == 1) //Enabled
                {
                    m_personalisedAds = true;
                }
            }
        }

        /// <summary>
        /// Runs the legal procedure.
        /// </summary>
        public void BeginLegal()
        {
            // Terms always come before the ad opt-in, and OnCompleteLegal fires only after both
            // are done.
            CheckTerms(delegate ()
            {
                CheckAdOptIn(delegate ()
                {
                    OnCompleteLegal.SafeInvoke();
                });
            });
        }

        /// <summary>
        /// Checks if the user has accepted the legal terms.
        /// </summary>
        /// <param name="callback">Callback.</param>
        private void CheckTerms(Action callback)
        {
            m_versionControlService.CheckLegalVersion(delegate (int result)
            {
                m_termsVersion = result;
                // A missing key counts as -1, so any server version of 0 or more shows the popup.
                // A saved version equal to or above the server one skips it.
                int savedTermsVersion = PlayerPrefs.HasKey(k_keyCurrentTermsAgreed) ? PlayerPrefs.GetInt(k_keyCurrentTermsAgreed) : k_undefinedVersion;
                if (savedTermsVersion < m_termsVersion)
                {
                    // The "updated" wording is used only when some older version was accepted
                    // before.
                    SpawnTermsPopup(callback, PlayerPrefs.HasKey(k_keyCurrentTermsAgreed));
                }
                else
                {
                    callback.SafeInvoke();
                }
            });
        }

        /// <summary>
        /// Checks if the user has accepted the opt in for ads.
        /// </summary>
        /// <param name="callback">Callback.</param>
        private void CheckAdOptIn(Action callback)
        {
            // The opt-in is asked once. Any saved answer, yes or no, skips it, and it is never
            // asked when ads are off.
            if (!GameSettings.Instance().AdsEnabled || PlayerPrefs.HasKey(k_keyAdOptIn))
            {
                callback.SafeInvoke();
            }
            else
            {
                SpawnOptInPopup(callback);
            }
        }

        /// <summary>
        /// Spawns the terms popup.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="termsUpdated">false if is the first time seeing the terms - Otherwise 'updated' terms.</param>
        private void SpawnTermsPopup(Action callback, bool termsUpdated = false)
        {
            PopupPrivacyNoticeView popupTOS = m_popupService.QueuePopup(PopupIdentifiers.k_popupPrivacyNotice, true) as PopupPrivacyNoticeView;
            popupTOS.SetHeaderText(m_localisationService.GetFrameworkText(termsUpdated ? "TermsHeaderUpdate" : "TermsHeader"));
            popupTOS.SetBodyText(m_localisationService.GetFrameworkText(termsUpdated ? "TermsBodyUpdate" : "TermsBody"));
            popupTOS.SetConfirmButtonText(m_localisationService.GetFrameworkText("AcceptTermsButton"));
            popupTOS.OnPopupDismissed += delegate (PopupView pView)
            {
                // The agreed version is stored on dismiss; this popup has no decline path.
                PlayerPrefs.SetInt(k_keyCurrentTermsAgreed, m_termsVersion); //Save agreed terms version
                callback.SafeInvoke();
            };
        }

        /// <summary>
        /// Spawns the opt in popup for personalised ads.
        /// </summary>
        /// <param name="callback">Callback.</param>
        private void SpawnOptInPopup(Action callback)
        {
            PopupYesNoView popupQuestion = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion, true) as PopupYesNoView;
            // The back button is disabled so the player must make an explicit yes/no choice.
            popupQuestion.DisableBackButton();
            popupQuestion.SetHeaderText(m_localisationService.GetFrameworkText("OptInHeader"));
            popupQuestion.SetBodyText(m_localisationService.GetFrameworkText("OptInBody"));
            popupQuestion.SetConfirmButtonText(m_localisationService.GetFrameworkText("OptInButton"));
            popupQuestion.SetCancelButtonText(m_localisationService.GetFrameworkText("OptOutButton"));
            popupQuestion.OnPopupDecided += delegate (bool accepted)
            {
                if (accepted)
                {
                    m_personalisedAds = true;
                    PlayerPrefs.SetInt(k_keyAdOptIn, 1);
                }
                else
                { 
                    m_personalisedAds = false;
                    // A refusal is saved too, so HasKey makes CheckAdOptIn skip the popup later.
                    PlayerPrefs.SetInt(k_keyAdOptIn, 0);
                }
                callback.SafeInvoke();
            };
        }
    }
}
