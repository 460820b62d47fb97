/*
 * Drives one card slot in a row: it parents a card view into itself, animates its own width by
 * tweening an AspectRatioFitter between a thin empty ratio and a card-sized full ratio, and fades
 * a hint CanvasGroup in and out. Expand and Collapse share two busy flags. A request that repeats
 * the one already running returns its callback at once, while an opposite request restarts the
 * tween from the current ratio. The slot's GameObject name follows its content, and Awake starts
 * every slot collapsing.
 */
using System;
using CoreFramework;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
    public sealed class CardSlotHolder : MonoBehaviour
    {
        private const string k_slotName = "CardSlot";
        private const string k_slotFilledName = "CardSlot_{0}";
        /// <summary>
        /// Aspect ratio is width over height, so an empty slot is a sliver (0.05) and a full one is
        /// about two thirds as wide as it is tall (0.67).
        /// </summary>
        private const float k_ratioEmpty = 0.05f;
		private const float k_ratioFull = 0.67f;
		private const float k_tweenTime = 0.45f;
		/// <summary>
		/// OutBack overshoots before settling, so the ratio briefly passes 0.67 when expanding and
		/// goes below 0.05 when collapsing.
		/// </summary>
		private const Ease k_tweenEase = Ease.OutBack;

        [SerializeField] private AspectRatioFitter m_aspectRatioFitter = null;
        [SerializeField] private CanvasGroup m_canvasGroup = null;

		private CardView m_cardView = null;

		private Tweener m_aspectRatioTween = null;
		private Tweener m_alphaTween = null;
		/// <summary>
		/// At most one of these is true; each is cleared when its own tween completes or when an
		/// immediate setter jumps straight to a ratio.
		/// </summary>
		private bool m_expanding = false;
		private bool m_collapsing = false;

        public CardView CardView
        {
            get { return m_cardView; }
        }

        /// <summary>
        /// Awake begins a collapse tween, so a new slot animates from whatever ratio the fitter was
        /// authored with down to the empty ratio.
        /// </summary>
        private void Awake()
        {
            gameObject.name = k_slotName;
            Collapse();
        }

        private void OnDestroy()
        {
	        m_aspectRatioTween.Stop();
	        m_alphaTween.Stop();
        }

        /// <summary>
        /// Reparents the view with worldPositionStays false so it keeps its local layout values,
        /// zeroes offsets and position so it sits exactly on its anchors inside the slot, then lets
        /// the card rescale for its new parent.
        /// </summary>
        public void Attach(CardView cardView)
        {
            m_cardView = cardView;
            var rectTransform = (RectTransform)cardView.transform;
            rectTransform.SetParent(transform, false);

            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.anchoredPosition = Vector2.zero;
            m_cardView.RefreshScale();

            // A card view named Ace makes the slot CardSlot_Ace; Detach restores the plain name.
            gameObject.name = string.Format(k_slotFilledName, cardView.name);
        }

        /// <summary>
        /// Does nothing on an empty slot. Without destroyObject the view is only forgotten, not
        /// reparented, so the caller must move it elsewhere.
        /// </summary>
        public void Detach(bool destroyObject)
        {
            if ( m_cardView != null)
            {
                if (destroyObject)
                {
                    Destroy(m_cardView.gameObject);
	            }
				
                m_cardView = null;
                gameObject.name = k_slotName;
			}
        }

        /// <summary>
        /// A second Expand while one is running does not wait: its callback fires immediately,
        /// before the full ratio is reached. On an already expanded slot it runs a new 0.45 second
        /// tween to the same value before the callback.
        /// </summary>
        public void Expand(Action callback = null)
	    {
		    if (!m_expanding)
		    {
			    m_expanding = true;
			    m_collapsing = false;
			    TweenAspectRatio(k_ratioFull, () =>
			    {
				    m_expanding = false;
					callback.SafeInvoke();
                });
            }
            else
		    {
			    callback.SafeInvoke();
		    }
	    }

	    /// <summary>
	    /// Stops the ratio tween so it cannot keep writing the ratio after the jump, and clears
	    /// both flags so the next Expand or Collapse starts a fresh tween.
	    /// </summary>
	    public void ExpandImmediate()
	    {
		    m_expanding = false;
		    m_collapsing = false;
		    m_aspectRatioTween.Stop();
		    SetAspectRatio(k_ratioFull);
        }

	    public void Collapse(Action callback = null)
        {
		    if (!m_collapsing)
		    {
			    m_collapsing = true;
			    m_expanding = false;
			    TweenAspectRatio(k_ratioEmpty, () =>
			    {
				    m_collapsing = false;
					callback.SafeInvoke();
                });
            }
            else
		    {
			    callback.SafeInvoke();
		    }
	    }

	    public void CollapseImmediate()
	    {
		    m_expanding = false;
		    m_collapsing = false;
		    m_aspectRatioTween.Stop();
		    SetAspectRatio(k_ratioEmpty);
        }

	    /// <summary>
	    /// Hints fade the CanvasGroup alpha over the same 0.45 seconds, separately from the width
	    /// tween.
	    /// </summary>
	    public void ShowHint()
        {
            TweenAlpha(1.0f);
        }

	    public void HideHint()
        {
            TweenAlpha(0.0f);
        }

        private float GetAspectRatio()
        {
            return m_aspectRatioFitter.aspectRatio;
        }

        private void SetAspectRatio(float ratio)
		{
			m_aspectRatioFitter.aspectRatio = ratio;
		}

        private void TweenAspectRatio(float endValue, Action callback = null)
        {
            // The previous tween is stopped first so two tweens never fight over the fitter; the
            // new one starts from the current ratio read through GetAspectRatio.
            m_aspectRatioTween.Stop();
            m_aspectRatioTween = DOTween.To(GetAspectRatio, SetAspectRatio, endValue, k_tweenTime)
                .SetEase(k_tweenEase)
                .OnComplete(() =>
                {
                    callback.SafeInvoke();
                });
	    }

	    private void TweenAlpha(float endValue)
	    {
		    m_alphaTween.Stop();
		    m_alphaTween = m_canvasGroup.DOFade(endValue, k_tweenTime);
	    }
    }
}
