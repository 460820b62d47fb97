/*
 * This is the base view for level scenes. Controllers drive it by calling the play and show
 * methods with a callback, which is passed straight to the animator extension for that state. Card
 * taps reach OnCardSelected only for cards hooked through AddCardListener. Screen taps reach
 * OnScreenTapped only between EnableScreenTap and DisableScreenTap. The feedback text is the one
 * piece that keeps state across calls: its show and hide animations share m_coroutineText, and
 * each new one replaces the tracked coroutine.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;

namespace War
{
    /// <summary>
    /// The level screen shared by single and multiplayer: the question, the placed row and the hand,
    /// the feedback text, the end ceremonies and the power-ups bar. A tap on the screen is reported
    /// only while enabled.
    /// </summary>
    public abstract class LevelView : SceneView
    {
        /// <summary>
        /// These are protected so derived views can play the same states on their own animators. In
        /// this class they drive the feedback text and the power-ups bar.
        /// </summary>
        protected const string k_showTextAnimation = "ShowText";
        protected const string k_hideTextAnimation = "HideText";
        protected const string k_appearAnimation = "Appear";
        protected const string k_disappearAnimation = "Disappear";

        private const string k_questionFormat = "Question_{0}";
        private const string k_introAnimation = "Intro";
        private const string k_startAnimation = "Start";
        private const string k_winningAnimation = "Winning";
        private const string k_perfectAnimation = "Perfect";
        private const string k_losingAnimation = "Losing";
        private const string k_drawAnimation = "Draw";

        /// <summary>
        /// These are public so controllers and derived views can reach the placed row and the hand
        /// directly.
        /// </summary>
        public PlacedCardsView m_placedCardsView = null;
        public PlayerHandView m_playerHandView = null;

        [SerializeField] private TextMeshProUGUI m_questionText = null;
        [SerializeField] private TextMeshProUGUI m_feedbackText = null;
        [SerializeField] private Animator m_feedbackAnimator = null;
        [SerializeField] private Animator m_levelAnimator = null;
        [SerializeField] private Animator m_powerupsAnimator = null;
        [SerializeField] private RectTransform m_powerupsHolder = null;
        [SerializeField] private GameObject m_goBackButton = null;

        /// <summary>
        /// This field is null until the first ShowFeedbackText or HideFeedbackText, and it is
        /// protected so derived views can share the same tracked coroutine.
        /// </summary>
        protected Coroutine m_coroutineText;
        /// <summary>
        /// This defaults to false, so screen taps are ignored until EnableScreenTap is called.
        /// </summary>
        private bool m_screenTapEnabled;

        public event Action<CardView> OnCardSelected;
        public event Action OnScreenTapped;

        /// <summary>
        /// The question text is "Question_{stat}" from the Game text; with a reference card its name
        /// fills the text's {0}.
        /// </summary>
        public void SetQuestion(SortDataType questionType)
        {
            m_questionText.SafeText(string.Format(k_questionFormat, questionType).LocaliseGame());
        }

        /// <summary>
        /// The localised format is filled with referenceName by SafeText. For SortDataType X, the
        /// key is "Question_X".
        /// </summary>
        public void SetQuestion(SortDataType questionType, string referenceName)
        {
            m_questionText.SafeText(string.Format(k_questionFormat, questionType).LocaliseGame(), referenceName);
        }

        public void AddCardListener(CardView cardView)
        {
            // Each call adds one more handler, so hooking the same card twice makes one tap raise
            // OnCardSelected twice.
            cardView.OnCardTapped += OnCardTapped;
        }

        private void OnCardTapped(CardView cardView)
        {
            OnCardSelected.SafeInvoke(cardView);
        }

        public void EnableScreenTap()
        {
            m_screenTapEnabled = true;
        }

        public void DisableScreenTap()
        {
            m_screenTapEnabled = false;
        }

        /// <summary>
        /// This is public so it can be called from outside the class. The flag is checked on every
        /// call, so a tap that arrives while disabled is simply dropped.
        /// </summary>
        public void OnScreenTap()
        {
            if (m_screenTapEnabled)
            {
                OnScreenTapped.SafeInvoke();
            }
        }

        public void PlayIntro(Action callback)
        {
            m_levelAnimator.PlayAnimation(k_introAnimation, callback);
        }

        public void PlayStart(Action callback)
        {
            m_levelAnimator.PlayAnimation(k_startAnimation, callback);
        }

        public void ShowFeedbackText(string text, Action callback)
        {
            m_feedbackText.SafeText(text);
            // Stop is called on the previous feedback coroutine before the new one is stored. On
            // the first show this is reached while the field is still null.
            m_coroutineText.Stop();
            m_coroutineText = m_feedbackAnimator.PlayAnimation(k_showTextAnimation, callback);
        }

        public void HideFeedbackText(Action callback = null)
        {
            m_coroutineText.Stop();
            // Hiding uses the same stop-and-replace step, so a hide started during a show takes
            // over the tracked coroutine.
            m_coroutineText = m_feedbackAnimator.PlayAnimation(k_hideTextAnimation, callback);
        }

        public void ShowWinning(Action callback)
        {
            m_levelAnimator.PlayAnimation(k_winningAnimation, callback);
        }

        public void ShowPerfect(Action callback)
        {
            m_levelAnimator.PlayAnimation(k_perfectAnimation, callback);
        }

        public void ShowLosing(Action callback)
        {
            m_levelAnimator.PlayAnimation(k_losingAnimation, callback);
        }

        public void ShowDraw(Action callback)
        {
            m_levelAnimator.PlayAnimation(k_drawAnimation, callback);
        }

        public void ShowGoBackButton()
        {
            m_goBackButton.SetActive(true);
        }

        public void ShowPowerups(Action callback)
        {
            m_powerupsAnimator.PlayAnimation(k_appearAnimation, callback);
        }

        public void HidePowerups()
        {
            // Unlike ShowPowerups, this takes no callback, so callers cannot wait for the bar to
            // finish leaving.
            m_powerupsAnimator.PlayAnimation(k_disappearAnimation);
        }

        public void AttachPowerup(PowerupView powerupView)
        {
            // Passing false keeps the power-up's local position, rotation and scale, so it is laid
            // out relative to the holder instead of staying where it was in world space.
            powerupView.transform.SetParent(m_powerupsHolder, false);
        }
    }
}
