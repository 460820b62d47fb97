/*
 * Lobby screen view that turns button presses into events and toggles the searching panel, the
 * cancel button and the status text. ShowSearching and ShowFound differ only in whether the text
 * component is left active. HideSearching hides the whole panel, while HideCancel hides just the
 * cancel button.
 */
using System;
using UnityEngine;
using CoreFramework;

namespace War
{
    public sealed class LobbyView : SceneView
    {
        [SerializeField]
        private GameObject m_searchObject = null;
        [SerializeField]
        private GameObject m_cancelButton = null;
        [SerializeField]
        private UpdateTextComponent m_searchText = null;

        public event Action OnChallengeFriend;
        public event Action OnChallengeRandom;
        public event Action OnCancelChallenge;

        public void OnFriendsPressed ()
        {
            // The controller subscribes to the two challenge events only while it is idle.
            OnChallengeFriend.SafeInvoke();
        }

        public void OnRandomPressed ()
        {
            OnChallengeRandom.SafeInvoke();
        }

        public void OnCancelPressed ()
        {
            OnCancelChallenge.SafeInvoke();
        }

        public void ShowSearching (string text)
        {
            m_cancelButton.SafeSetActive(true);

            m_searchObject.SafeSetActive(true);
            m_searchText.SafeText(text);
            m_searchText.SetActive(true);
        }

        public void ShowFound (string text)
        {
            m_cancelButton.SafeSetActive(true);

            m_searchObject.SafeSetActive(true);
            m_searchText.SafeText(text);
            m_searchText.SetActive(false);
        }

        public void HideSearching ()
        {
            m_searchObject.SafeSetActive(false);
        }

        public void HideCancel ()
        {
            m_cancelButton.SafeSetActive(false);
        }
    }
}
