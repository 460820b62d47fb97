/*
 * Animates life counters for CounterView: adding a life tweens its image to the on colour, and
 * removing one grows it to double scale, fades it to the off colour and shrinks it back. Counters
 * created fresh start in the on colour without animation. One shared sequence runs these tweens,
 * so each new animation stops the previous one first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using CoreFramework;

namespace War
{
	/// <summary>
	/// Manages a display for a counter.
	/// </summary>
	public sealed class LifeCounterView : CounterView
	{
		private const string k_lifeNameFormat = "Life_{0}";
		private const float k_colourDuration = 0.75f;
		private const float k_scaleDuration = 0.4f;
		private const float k_scaleMax = 2f;
		private const float k_scaleMin = 1f;

		[SerializeField]
		private Color m_lifeOnColour = Color.red;
		[SerializeField]
		private Color m_lifeOffColour = Color.black;

		private Sequence m_sequence;

		private void OnDestroy()
		{
			TweenUtils.Stop(m_sequence, false);
		}

		/// <summary>
		/// Animate the adding of a counter
		/// </summary>
		/// <param name="callback">A callback when done.</param>
		protected override void AnimateAddCounter(Image counterImage, Action callback)
		{
			// The base class increments its amount inside the callback, so the life counts as
			// added only after the colour tween completes.
			TweenUtils.Stop(m_sequence, true);
			m_sequence = DOTween.Sequence();
			m_sequence.Append(counterImage.DOColor(m_lifeOnColour, k_colourDuration).SetEase(Ease.InElastic));
			m_sequence.OnComplete(() =>
			{
				callback.SafeInvoke();
			});
			m_sequence.Play();
		}

		/// <summary>
		/// Animate the removal of a counter.
		/// </summary>
		/// <param name="callback">A callback when done.</param>
		protected override void AnimateRemoveCounter(Image counterImage, Action callback)
		{
			TweenUtils.Stop(m_sequence, true);
			m_sequence = DOTween.Sequence();
			// Removal runs 0.4 + 0.75 + 0.4 = 1.55 seconds before the callback lets the base class
			// decrement its amount.
			m_sequence.Append(counterImage.rectTransform.DOScale(k_scaleMax, k_scaleDuration).SetEase(Ease.OutBounce));
			m_sequence.Append(counterImage.DOColor(m_lifeOffColour, k_colourDuration).SetEase(Ease.InOutBounce));
			m_sequence.Append(counterImage.rectTransform.DOScale(k_scaleMin, k_scaleDuration).SetEase(Ease.OutBounce));
			m_sequence.OnComplete(() =>
			{
				callback.SafeInvoke();
			});
			m_sequence.Play();
		}

		protected override void OnNewCounterAdded(GameObject newCounter, int index)
		{
			// index is the holder's child count after the new counter is parented, so the first
			// counter becomes Life_1.
			newCounter.name = string.Format(k_lifeNameFormat, index);
			newCounter.GetComponentInChildren<Image>().color = m_lifeOnColour;
		}
	}
}
