/*
 * Level view that adds a life counter and a discard button, shown and hidden by appear and
 * disappear animations. Each optional callback is passed on to PlayAnimation.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using CoreFramework;

namespace War
{
	public sealed class SinglePlayerView : LevelView
	{
		[SerializeField]
		LifeCounterView m_lifeCounterView = null;

		[SerializeField]
		Animator m_discardAnimator = null;

		public LifeCounterView LifeCounterView
		{
			get
			{
				return m_lifeCounterView;
			}
		}

		public void ShowDiscardButton(Action callback = null)
		{
			m_discardAnimator.PlayAnimation(k_appearAnimation, callback);
		}

		public void HideDiscardButton(Action callback = null)
		{
			m_discardAnimator.PlayAnimation(k_disappearAnimation, callback);
		}
	}
}
