/*
 * Shows the multiplayer turn state on top of the shared level view: a countdown timer, and a turn
 * banner whose localized message, player or opponent highlight and show or hide animation change
 * with each game event. Every banner method stops the text coroutine inherited from LevelView
 * before starting a new animation, so only the latest message animates. Methods that take a
 * callback pass it on to PlayAnimation.
 */
using CoreFramework;
using FrameworkOverlay;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
    public sealed class MultiPlayerView : LevelView
    {
        /// <summary>
        /// The timer shows whole seconds; the warning form wraps them in a TextMeshPro rich-text
        /// red color tag.
        /// </summary>
        private const string k_timer = "{0}";
        private const string k_timerWarning = "<color=red>{0}</color>";

        [SerializeField] private PlayerInfoView m_playerInfoView = null;
        [SerializeField] private PlayerInfoView m_opponentInfoView = null;
        [SerializeField] private TextMeshProUGUI m_turnText = null;
        [SerializeField] private Animator m_turnTextAnimator = null;
        [SerializeField] private TextMeshProUGUI m_timerText = null;

        public PlayerInfoView PlayerInfoView
        {
            get { return m_playerInfoView; }
        }

        public PlayerInfoView OpponentInfoView
        {
            get { return m_opponentInfoView; }
        }

        public void SetTimer(TimeSpan time)
        {
            var timerFormat = k_timer;
            // Rounds up and clamps at zero: 4.2 seconds shows 5 in red, 9.5 shows 10 in red, 10.5
            // shows 11 in normal style, and a negative span shows 0 in red.
            var seconds = Mathf.Max(Mathf.CeilToInt((float)time.TotalSeconds), 0);
            if (seconds <= 5 || seconds == 10)
            {
                timerFormat = k_timerWarning;
                // Warning values are also scaled to 110 percent; the else branch resets the scale
                // so it does not stick.
                m_timerText.rectTransform.localScale = Vector3.one * 1.1f;
            }
            else
            {
                m_timerText.rectTransform.localScale = Vector3.one;
            }
            m_timerText.SafeText(timerFormat, seconds);
        }

        public void HideTimer()
        {
            m_timerText.SafeText(string.Empty);
        }

        public void ShowWaiting()
        {
            // The localized string is used as a format string, with the opponent's name as its
            // argument.
            m_turnText.SafeText("MPWaitFor".LocaliseGame(), OpponentInfoView.GetName());
            PlayerInfoView.Disable();
            OpponentInfoView.Enable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText.Stop();
            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation);
        }

        public void ShowWaitingLastChance()
        {
            // Runs the normal waiting setup first and then overwrites only the banner text, so
            // these two lines must stay in this order.
            ShowWaiting();
            m_turnText.SafeText("MPLastChanceOpponent".LocaliseGame(), OpponentInfoView.GetName());
        }

        public void ShowPlaying()
        {
            m_turnText.SafeText("MPYourTurn".LocaliseGame());
            PlayerInfoView.Enable();
            OpponentInfoView.Disable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText.Stop();
            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation);
        }

        public void ShowLastChance()
        {
            // Same pattern as the waiting variant: the full turn setup runs first, then only the
            // text is replaced.
            ShowPlaying();
            m_turnText.SafeText("MPLastChance".LocaliseGame());
        }

        public void ShowTimeOut(Action callback = null)
        {
            m_turnText.SafeText("MPTimeOut".LocaliseGame());
            PlayerInfoView.Disable();
            OpponentInfoView.Disable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText.Stop();
            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation, callback);
        }

        public void ShowDisconnected(Action callback = null)
        {
            m_turnText.SafeText("MPDisconnected".LocaliseGame());
            PlayerInfoView.Disable();
            OpponentInfoView.Disable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText.Stop();
            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation, callback);
        }

        public void ShowOpponentDisconnected(Action callback = null)
        {
            m_turnText.SafeText("MPOpponentDisconnected".LocaliseGame(), OpponentInfoView.GetName());
            PlayerInfoView.Disable();
            OpponentInfoView.Disable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText.Stop();
            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation, callback);
        }

        public void ShowLastCardPlayed(Action callback)
        {
            m_coroutineText.Stop();
            m_turnText.SafeText("LastCardPlaced".LocaliseGame());
            PlayerInfoView.Disable();
            OpponentInfoView.Disable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation, callback);
        }

        public void ShowLastOpponentCardPlayed(Action callback)
        {
            m_coroutineText.Stop();
            m_turnText.SafeText("LastOpponentCardPlaced".LocaliseGame(), OpponentInfoView.GetName());
            PlayerInfoView.Disable();
            OpponentInfoView.Disable();
            m_turnTextAnimator.gameObject.SetActive(true);

            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_showTextAnimation, callback);
        }

        /// <summary>
        /// Only plays the hide animation; the animator object stays active and the text keeps its
        /// last value.
        /// </summary>
        public void HideTurnText(Action callback = null)
        {
            m_coroutineText.Stop();
            m_coroutineText = m_turnTextAnimator.PlayAnimation(k_hideTextAnimation, callback);
        }
    }
}
