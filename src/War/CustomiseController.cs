/*
 * Controls the cover-customise screen through a two-state FSM. In Initialising it builds a card
 * view for each unlocked cover, ordered by index. It marks the cover the player saved, copies the
 * mute states into the view, and then fires Idle. In Idling it listens to the view's events. Those
 * handlers switch the active cover and save it through GameProgressService, flip the music and SFX
 * mutes, open the About popup, or open a support mailto link. Leaving Idling removes every handler
 * that entering it added.
 */
using CoreFramework;
using System;
using System.Collections.Generic;
using FrameworkOverlay;
using UnityEngine;

namespace War
{
    public sealed class CustomiseController : SceneController
    {
        /// <summary>
        /// The FSM has a single transition, from Initialising to Idling on Idle. No action leads
        /// back, so initialisation runs once per controller.
        /// </summary>
        private sealed class CustomiseControllerFSM : FSMData
        {
            public enum Action
            {
                Idle,
            }

            public enum State
            {
                Initialising,
                Idling,
            }

            public CustomiseControllerFSM()
            {
                AddTransitionInfo(Action.Idle, State.Initialising, State.Idling);
            }
        }

		private const string k_popupAbout = "PopupAbout";

		const string k_supportEmail = "gamesupport@studio.example";
		const string k_supportURLFormat = "mailto:{0}?subject={1}&body={2}";
		const string k_supportSubjectFormat = "{0} Support - Version: {1} - UserID: {2}";

		private CoreFramework.FSM<CustomiseControllerFSM> m_fsm;
		private CustomiseView m_customiseView;
        private PopupService m_popupService;
        private CardInventoryService m_cardInventoryService;
        private GameProgressService m_gameProgressService;
        private CardFactory m_cardFactory;

        private CardView m_activeCover;
        /// <summary>
        /// These are kept in sorted cover order so that `OnCoverSelected` can visit every cover and
        /// flip all but the chosen one.
        /// </summary>
        private List<CardView> m_coverViews = new List<CardView>();

        public CustomiseController(LocalDirector localDirector, CustomiseView view) : base(localDirector, view, SceneIdentifiers.k_mainMenu)
        {
			m_customiseView = view;
            m_cardFactory = localDirector.GetFactory<CardFactory>();
            m_popupService = GlobalDirector.Service<PopupService>();
            m_cardInventoryService = GlobalDirector.Service<CardInventoryService>();
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();

            m_fsm = new CoreFramework.FSM<CustomiseControllerFSM>();
			// The bindings are added before `Start`, so the initial state already has its handler
			// when the FSM starts.
			m_fsm.AddStateBinding(CustomiseControllerFSM.State.Initialising, StartInitialisingState);
			m_fsm.AddStateBinding(CustomiseControllerFSM.State.Idling, StartIdlingState, null, EndIdlingState);
			m_fsm.Start(CustomiseControllerFSM.State.Initialising);
		}

        public override void Update()
        {
            m_fsm.Update();
        }

        private void StartInitialisingState()
        {
            List<CoverData> covers = m_cardInventoryService.GetUnlockedCovers();
            // Sorts the unlocked covers ascending by `m_index`, so the views are added in index
            // order. For example, indexes 3, 1, 2 are added as 1, 2, 3.
            covers.Sort(delegate (CoverData cover1, CoverData cover2)
            {
                return cover1.m_index.CompareTo(cover2.m_index);
            });

            foreach(CoverData cover in covers)
            {
                var view = m_cardFactory.CreateCustomiseCover(cover);
                m_coverViews.Add(view);
                m_customiseView.AddCover(view);

                // The saved cover is found by comparing the view's name with the stored cover id,
                // so both must be the same string. If none matches, `m_activeCover` stays null and
                // every cover keeps its default face.
                if(view.name == m_gameProgressService.CardCover)
                {
                    m_activeCover = view;
                    view.ShowCoverImmediate();
                }
            }

			m_customiseView.SetMusicMuted(m_audioService.MusicMuted);
			m_customiseView.SetSFXMuted(m_audioService.SFXMuted);

            // Switches to Idling only after every view exists, so the Idling handlers see the
            // complete cover list.
            m_fsm.ExecuteAction(CustomiseControllerFSM.Action.Idle);
		}

		private void StartIdlingState()
		{
			// setupButtons
			RegisterBackButton();

			m_customiseView.OnMusicToggled += OnMusicToggled;
			m_customiseView.OnSFXToggled += OnSFXToggled;
			m_customiseView.OnSupportPressed += OnSupportSelected;
			m_customiseView.OnAboutPressed += OnAboutSelected;

            m_customiseView.OnCoverSelected += OnCoverSelected;

            // This guard covers the case where no created cover matched the saved id.
            if (m_activeCover != null)
                m_customiseView.RequestFocus(m_activeCover);
		}

		private void OnAboutSelected()
		{            
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
            m_popupService.QueuePopup(k_popupAbout, true);
		}

		private void OnSupportSelected()
		{            
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			var loginService = GlobalDirector.Service<LoginService>();
			// The player's PlayFab id is placed in the email subject.
			var savedPlayFabID = loginService.m_playFabID;

			var gameData = GameSettings.Instance().GetGameData();
			var gameName = gameData.m_name;

			// The subject is built as "name Support - Version: x - UserID: y" and then run through
			// `FormatURL`, before it is inserted into the `mailto:` pattern.
			string subject = string.Format(k_supportSubjectFormat, gameName, Application.version, savedPlayFabID).FormatURL();
			string body = string.Empty.FormatURL();

			var supportURL = string.Format(k_supportURLFormat, k_supportEmail, subject, body);
			Application.OpenURL(supportURL);
		}

        private void OnCoverSelected(CardView selectedView)
        {
            // Every cover is visited. The selected one shows its cover face and is saved as
            // active, and all the others are turned to their front. Tapping the already active
            // cover still plays the click. `SetActiveCover` only requests a save when the id
            // changes.
            foreach(CardView cover in m_coverViews)
            {
                if (cover == selectedView)
                {
                    m_activeCover = selectedView;
                    m_customiseView.RequestFocus(selectedView);

                    cover.ShowCoverImmediate();
                    m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

                    m_gameProgressService.SetActiveCover(cover.name);
                }
                else
                {
                    cover.ShowFrontImmediate();
                }
            }
        }

		private void OnMusicToggled()
		{		
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			// The new state is the opposite of the service's current one. Writing it to both the
			// service and the view keeps the toggle image in step with the actual mute.
			var muted = !m_audioService.MusicMuted;
			m_audioService.SetMusicMuted(muted);
			m_customiseView.SetMusicMuted(muted);
		}

		private void OnSFXToggled()
		{
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);
			var muted = !m_audioService.SFXMuted;
			m_audioService.SetSFXMuted(muted);
			m_customiseView.SetSFXMuted(muted);
		}

		private void EndIdlingState()
		{			
            // Mirrors `StartIdlingState`. Each subscription there must be removed here, so the
            // view stops calling this controller once Idling ends.
            UnregisterBackButton();
			m_customiseView.OnMusicToggled -= OnMusicToggled;
			m_customiseView.OnSFXToggled -= OnSFXToggled;
			m_customiseView.OnAboutPressed -= OnAboutSelected;
			m_customiseView.OnSupportPressed -= OnSupportSelected;
			m_customiseView.OnCoverSelected -= OnCoverSelected;
		}
	}
}
