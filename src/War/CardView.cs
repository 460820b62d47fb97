using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
	/// <summary>
	/// Manage display of a card and its states.
	/// </summary>
	public class CardView : MonoBehaviour
	{
		public const string k_stateCover = "cover";
		public const string k_stateFront = "front";
		private const string k_placeName = "Place_{0}";
		private const string k_coverName = "Cover_{0}";
		private const string k_animationAddToHand = "AddToHand";
		private const string k_animationAppear = "Appear";
		private const string k_animationDetach = "Detach";
		private const string k_animationDetachOpponent = "DetachOpponent";
		private const string k_animationHidden = "Hidden";
		private const string k_animationSaved = "Saved";
		private const string k_animationWellPlaced = "WellPlaced";
		private const string k_animationWronglyPlaced = "WronglyPlaced";
		private const string k_animationTeaseValue = "TeaseValue";
		private const string k_animationRevealValue = "RevealValue";
		private const string k_animationIdle = "Idle";
		private const string k_animationDragIdle = "DragIdle";
		private const string k_failIcon = "<sprite=\"Game\" name=\"Fail\">";
		private const float k_flipCardTime = 0.5f;

		public event Action<CardView> OnCardTapped;
		public event Action<CardView> OnStartMoving;
		public event Action<CardView> OnMoving;
		public event Action<CardView> OnEndMoving;

		public GameObject GraphicsHolder
		{
			get
			{
				return m_graphicsHolder;
			}
		}

		[SerializeField]
		private GameObject m_graphicsHolder = null;
		[SerializeField]
		private CoverView m_coverView = null;
		[SerializeField]
		private Image m_placeImage = null;
		[SerializeField]
		private DragHandler m_dragHandler = null;
		[SerializeField]
		private TextMeshProUGUI m_name = null;
		[SerializeField]
		private TextMeshProUGUI m_value = null;
		[SerializeField]
		private Animator m_animator = null;
		[SerializeField]
		private StateComponent m_stateComponent = null;

		protected AudioService m_audioService;
		protected string m_cardID = string.Empty;
		protected CardData m_cardData = null;

		private Sequence m_flipSequence;
		private string m_placePath = string.Empty;
		private Coroutine m_animationCoroutine;
		private bool m_placeLoaded;

		private void Awake()
		{
			if (m_dragHandler != null)
			{
				m_dragHandler.OnStartMoving += OnDragStarted;
				m_dragHandler.OnMoving += OnDragged;
				m_dragHandler.OnEndMoving += OnDragEnded;
			}
		}

		/// <summary>
		/// Stops the running animation and flip so neither calls back into a destroyed view, then
		/// unhooks the drag events hooked in Awake.
		/// </summary>
		protected virtual void OnDestroy()
		{
			m_animationCoroutine.Stop();
			TweenUtils.Stop(m_flipSequence, false);

			if (m_dragHandler != null)
			{
				m_dragHandler.OnStartMoving -= OnDragStarted;
				m_dragHandler.OnMoving -= OnDragged;
				m_dragHandler.OnEndMoving -= OnDragEnded;
			}
		}

		/// <summary>
		/// Initialise with no reference to card data.
		/// </summary>
		public virtual void Initialise()
		{
			// The audio service is only fetched here, so the sound-playing methods expect this
			// overload to have run first.
			m_audioService = GlobalDirector.Service<AudioService>();

			m_value.SafeText(string.Empty);
			AllowDrag(false);
		}

		/// <summary>
		/// Initialise using pool data.
		/// </summary>
		/// <param name="cardData">The card associated with this view.</param>
		/// <param name="displayName">The name to display on the card.</param>
		public void Initialise(CardData cardData, string displayName)
		{
			m_cardData = cardData;
			// The card identifier is kept separate from the displayed name.
			m_cardID = m_cardData.m_id;
			m_name.SafeText(displayName);
		}

		/// <summary>
		/// Show the game object.
		/// </summary>
		public void Show()
		{
			m_graphicsHolder.SafeSetActive(true);
		}

		/// <summary>
		/// Hide the game object.
		/// </summary>
		public void Hide()
		{
			m_graphicsHolder.SafeSetActive(false);
		}

		/// <summary>
		/// Set the path to the place image.
		/// </summary>
		/// <param name="placePath">The path to the place image.</param>
		public void SetPlacePath(string placePath)
		{
			m_placePath = placePath;
		}

		/// <summary>
		/// Sets the path for the cover.
		/// </summary>
		/// <param name="coverPath">The cover path.</param>
		public void SetCoverPath(string coverPath)
		{
			if (m_coverView != null)
			{
				m_coverView.SetCoverPath(coverPath);
			}
		}

		/// <summary>
		/// Returns true if the card has not been shown with the defensive cover and has been shown with the card image instead.
		/// </summary>
		/// <returns>Returns true if revealed.</returns>
		public bool IsRevealed()
		{
			// Any state other than the cover counts as revealed, including states that are neither
			// cover nor front.
			return m_stateComponent.GetCurrentState() != k_stateCover;
		}

		/// <summary>
		/// Show the card front (card image and place).
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void ShowFront(Action callback = null)
		{
			LoadPlaceImage();
			FlipCard(k_stateFront, callback);
		}

		/// <summary>
		/// Show the card front (card image and place) immediately.
		/// </summary>
		public void ShowFrontImmediate()
		{
			LoadPlaceImage();
			ShowState(k_stateFront);
		}

		/// <summary>
		/// Show the defensive cover.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void ShowCover(Action callback = null)
		{
			FlipCard(k_stateCover, callback);
		}

		/// <summary>
		/// Show the defensive card immediately.
		/// </summary>
		public void ShowCoverImmediate()
		{
			ShowState(k_stateCover);
		}

		/// <summary>
		/// Play card appear animation.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlayAppear(Action callback)
		{
			PlayAnimation(k_animationAppear, callback);
		}

		/// <summary>
		/// Play off screen idle.
		/// </summary>
		public void PlayHidden()
		{
			PlayAnimation(k_animationHidden, null);
		}
		
		/// <summary>
		/// Play card add card animation.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlayAddToHand(Action callback)
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardDraw);
			PlayAnimation(k_animationAddToHand, callback);
		}

		/// <summary>
		/// Play card was placed successfully animation.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlayWellPlaced(Action callback)
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardPlayedSuccess);
			PlayAnimation(k_animationWellPlaced, callback);
		}
		
		/// <summary>
		/// Play win animation.
		/// </summary>
		/// <param name="index">Index of the card played.</param>
		public void PlayWin(int index)
		{
			m_audioService.PlaySFX(string.Format(AudioIdentifiers.k_cardWinFormat, index));
			PlayAnimation(k_animationWellPlaced, null);
		}

		/// <summary>
		/// Play card was placed unsuccessfully animation.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlayWronglyPlaced(Action callback)
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardPlayedFail);
			// Shows the fail sprite from the "Game" sprite asset in the value label.
			SetValue(k_failIcon);
			PlayAnimation(k_animationWronglyPlaced, callback);
		}

		/// <summary>
		/// Play card detached animation.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlayDetach(Action callback)
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardDitch);
			PlayAnimation(k_animationDetach, callback);
		}

		/// <summary>
		/// Play detached animation from the opponent.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlayDetachOpponent(Action callback)
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardDitch);
			PlayAnimation(k_animationDetachOpponent, callback);
		}

		/// <summary>
		/// Play card saved animation.
		/// </summary>
		/// <param name="callback">A callback when the animation ends.</param>
		public void PlaySaved(Action callback = null)
		{
			// Clears any fail icon or value before the saved animation.
			SetValue(string.Empty);
			m_audioService.PlaySFX(AudioIdentifiers.k_cardSave);
			PlayAnimation(k_animationSaved, callback);
		}

		/// <summary>
		/// Play placed idle animation.
		/// </summary>
		public void PlayIdle()
		{
			PlayAnimation(k_animationIdle, null);
		}

		/// <summary>
		/// Play drag idle animation.
		/// </summary>
		public void PlayDragIdle()
		{
			PlayAnimation(k_animationDragIdle, null);
		}

		/// <summary>
		/// Allow the card to be dragged.
		/// </summary>
		/// <param name="draggable">Whether the card can be dragged.</param>
		public void AllowDrag(bool draggable)
		{
			if (m_dragHandler != null)
			{
				m_dragHandler.enabled = draggable;
			}
		}

		/// <summary>
		/// Tease the value of a card with a question marks before revealing it.
		/// </summary>
		public void TeaseValue(Action callback = null)
		{
			SetValue("???");
			m_audioService.PlaySFX(AudioIdentifiers.k_cardTease);
			PlayAnimation(k_animationTeaseValue, callback);
		}

		/// <summary>
		/// Reveal the value of a card.
		/// </summary>
		public void RevealValue(string valueText, Action callback = null)
		{
			SetValue(valueText);
			PlayAnimation(k_animationRevealValue, callback);
		}

		/// <summary>
		/// Set the value for the card.
		/// </summary>
		/// <param name="valueText">The text to set.</param>
		public void SetValue(string valueText)
		{
			m_value.SafeText(valueText);
		}

		public void OnTapped()
		{
			OnCardTapped.SafeInvoke(this);
		}

		/// <summary>
		/// Only a revealed card plays the reveal sound.
		/// </summary>
		public void OnSFXStamped()
		{
			if (IsRevealed())
			{
				m_audioService.PlaySFX(AudioIdentifiers.k_cardReveal);
			}
		}
		
		public void RefreshScale()
		{
		}

		/// <summary>
		/// Play the animatior animation for this card.
		/// </summary>
		private void PlayAnimation(string animationName, Action callback)
		{
			// Starting a new animation stops the previous one, so its callback will not fire.
			m_animationCoroutine.Stop();
			m_animationCoroutine = m_animator.PlayAnimation(animationName, callback);
		}

		/// <summary>
		/// Sets the state for this card.
		/// </summary>
		/// <param name="state">The state to show.</param>
		private void ShowState(string state)
		{
			if (m_stateComponent != null)
			{
				m_stateComponent.SetState(state);
			}
		}

		/// <summary>
		/// Flips only while the cover is showing: it squashes the X scale to 0, swaps state at the
		/// edge-on midpoint, then scales back to 1. A card already revealed skips the tween and
		/// calls back at once.
		/// </summary>
		private void FlipCard(string state, Action callback = null)
		{
			if (!IsRevealed())
			{
				m_audioService.PlaySFX(AudioIdentifiers.k_cardFlips);
				// Stops any earlier flip first so two sequences never fight over the scale.
				TweenUtils.Stop(m_flipSequence, false);
				m_flipSequence = DOTween.Sequence();
				m_flipSequence.Append(transform.DOScaleX(0, k_flipCardTime).SetEase(Ease.InCirc));
				m_flipSequence.AppendCallback(() =>
				{
					ShowState(state);
				});
				m_flipSequence.Append(transform.DOScaleX(1, k_flipCardTime).SetEase(Ease.OutBounce));
				m_flipSequence.AppendCallback(() =>
				{
					// The callback runs only after the card is back at full width, about one
					// second in total.
					callback.SafeInvoke();
				});
				m_flipSequence.Play();
			}
			else
			{
				callback.SafeInvoke();
			}
		}

		/// <summary>
		/// The place sprite is loaded once per view; later calls, or a new path set after the first
		/// load, change nothing.
		/// </summary>
		private void LoadPlaceImage()
		{
			if (!m_placeLoaded)
			{
				// An empty path marks the place as loaded without touching the current sprite.
				if (m_placePath != string.Empty)
				{
					m_placeImage.sprite = Resources.Load<Sprite>(m_placePath);
				}
				m_placeLoaded = true;
			}
		}

		private void OnDragStarted()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardGrab);
			OnStartMoving.SafeInvoke(this);
		}

		private void OnDragged()
		{
			OnMoving.SafeInvoke(this);
		}

		private void OnDragEnded()
		{
			m_audioService.PlaySFX(AudioIdentifiers.k_cardDrop);
			OnEndMoving.SafeInvoke(this);
		}
	}
}
