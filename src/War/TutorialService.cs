/*
 * Shows tutorial popups once per encounter ID. Each Show method maps to an ID, and a popup is
 * queued only if FirstEncounterService has not recorded that ID; the ID is recorded when the popup
 * is dismissed. Callers get their callback after dismissal, or at once if the ID was already seen.
 * OnCompleteInitialisation resolves the service fields, so it has to run before any Show call.
 */
using FrameworkOverlay;
using UnityEngine;
using CoreFramework;

namespace War
{
	public sealed class TutorialService : Service
	{
		private FirstEncounterService m_firstEncounterService;
		private PopupService m_popupService;
		private SceneService m_sceneService;
		private GameProgressService m_gameProgressService;

		// -------------------------------------------------------

		public TutorialService()
		{
		}
		
		// -------------------------------------------------------

		public override void OnCompleteInitialisation()
		{
			m_firstEncounterService = GlobalDirector.Service<FirstEncounterService>();
			m_popupService = GlobalDirector.Service<PopupService>();
			m_sceneService = GlobalDirector.Service<SceneService>();
			m_gameProgressService = GlobalDirector.Service<GameProgressService>();
		}

		public bool IsTutorialComplete()
		{
			return m_gameProgressService.TutorialDone;
		}

		public void ShowLevelSelectionOpened(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_levelSelectionOpened, callback);
		}
		
		public void ShowGameStarted(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_gameStarted, callback);
		}
		
		public void ShowWellPlaced(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_wellPlacedCard, callback);
		}
		
		public void ShowWronglyPlaced(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_wronglyPlacedCard, callback);
		}

		public void ShowPractice(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_practiceOpened, callback);
		}
		
		public void ShowGameFinished(System.Action callback)
		{
			// Uses the bool overload. The callback runs first, then only a first-time finish marks
			// the tutorial done and switches to the gallery.
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_gameFinished, (showed) =>
			{
				callback.SafeInvoke();
				if (showed)
				{
					m_gameProgressService.SetTutorialCompleted();
					m_sceneService.SwitchToScene(SceneIdentifiers.k_gallery, null);
				}
			});
		}
		
		public void ShowLoseLife(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_loseLife, callback);
		}
		
		public void ShowShopOpened(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_shopOpened, callback);
		}
		
		public void ShowGalleryOpened(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_galleryOpened, callback);
		}
		
		public void ShowCardDetailsOpened(System.Action callback)
		{
			ShowFirstEncounterPopup(FirstEncountersIdentifiers.k_cardDetailsOpened, callback);
		}
		
		public void ShowTutorialPopup(string eventID, System.Action callback = null)
		{
			// The event ID doubles as the popup identifier, and the callback runs on dismissal.
			PopupView popup = m_popupService.QueuePopup(eventID, true);
			popup.OnPopupDismissed += (view) =>
			{
				callback.SafeInvoke();
			};
		}

		private void ShowFirstEncounterPopup(string eventID, System.Action<bool> callback)
		{
			if (!m_firstEncounterService.IsEncountered(eventID))
			{
				ShowTutorialPopup(eventID, () =>
				{
					// Recorded only on dismissal, so an undismissed popup shows again on the next
					// call.
					m_firstEncounterService.SetEncountered(eventID);
					callback.SafeInvoke(true);
				});
			}
			else
			{
				callback.SafeInvoke(false);
			}
		}
		
		/// <summary>
		/// Same gating without reporting whether a popup appeared; System.Action arguments resolve
		/// to this overload.
		/// </summary>
		private void ShowFirstEncounterPopup(string eventID, System.Action callback)
		{
			if (!m_firstEncounterService.IsEncountered(eventID))
			{
				ShowTutorialPopup(eventID, () =>
				{
					m_firstEncounterService.SetEncountered(eventID);
					callback.SafeInvoke();
				});
			}
			else
			{
				callback.SafeInvoke();
			}
		}
	}
}
