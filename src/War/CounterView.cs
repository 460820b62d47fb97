using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using CoreFramework;

namespace War
{
	/// <summary>
	/// Manages a display for a counter.
	/// </summary>
	public class CounterView : MonoBehaviour
	{
		private const string k_nameFormat = "Counter_{0}";

		[SerializeField]
		private RectTransform m_counterHolder = null;
		[SerializeField]
		private GameObject m_prefab = null;

		private int m_amount = 0;
		private List<Image> m_counters = new List<Image>();

		private void OnDestroy()
		{
		}

		/// <summary>
		/// Initialise the display with the given amount.
		/// </summary>
		/// <param name="amount">The amount to display.</param>
		public void Initialise(int amount)
		{
			// Starts over from no counters, so initialising again shows exactly the amount.
			m_counterHolder.DestroyChildren();
			m_amount = 0;
			m_counters.Clear();

			for (int i = 0; i < amount; i++)
			{
				AddCounter(null);
			}
		}

		/// <summary>
		/// Sets the prefabricated object to be instantiated for each counter.
		/// </summary>
		/// <param name="prefab">The prefab.</param>
		public void SetPrefab(GameObject prefab)
		{
			m_prefab = prefab;
		}

		/// <summary>
		/// Returns the amount displayed by the counter.
		/// </summary>
		/// <returns>The displayed amount.</returns>
		public int GetCounterAmount()
		{
			return m_amount;
		}
		
		/// <summary>
		/// Add a counter to the display.
		/// </summary>
		/// <param name="callback">A callback when done.</param>
		public void AddCounter(Action callback = null)
		{
			// Counters already created but not yet shown are animated back on, and the amount goes
			// up only when the animation ends. Past the created counters, a new one is made and
			// counted at once.
			if (m_amount >= 0 &&
				m_amount < m_counters.Count)
			{
				Image counterImage = m_counters[m_amount];
				AnimateAddCounter(counterImage, () =>
				{
					m_amount++;

					callback.SafeInvoke();
				});
			}
			else
			{
				AddNewCounter();

				callback.SafeInvoke();
			}
		}

		/// <summary>
		/// Remove a counter from the display.
		/// </summary>
		/// <param name="callback">A callback when done.</param>
		public void RemoveCounter(Action callback)
		{
			// At zero nothing is removed and the callback still runs, so callers can always chain
			// on it.
			if (m_amount > 0)
			{
				// The top shown counter is removed; its image stays in the list for a later add to
				// reuse.
				Image counterImage = m_counters[m_amount - 1];
				AnimateRemoveCounter(counterImage, () =>
				{
					m_amount--;

					callback.SafeInvoke();
				});
			}
			else
			{
				callback.SafeInvoke();
			}
		}

		/// <summary>
		/// Animate the adding of a counter
		/// </summary>
		/// <param name="callback">A callback when done.</param>
		protected virtual void AnimateAddCounter(Image counterImage, Action callback)
		{
			callback.SafeInvoke();
		}

		/// <summary>
		/// Animate the removal of a counter.
		/// </summary>
		/// <param name="callback">A callback when done.</param>
		protected virtual void AnimateRemoveCounter(Image counterImage, Action callback)
		{
			callback.SafeInvoke();
		}

		protected virtual Image GetImage(GameObject counterObject)
		{
			return counterObject.GetComponentInChildren<Image>();
		}

		protected virtual void OnNewCounterAdded(GameObject newCounter, int index)
		{

		}
		
		/// <summary>
		/// Add a new counter to the display.
		/// </summary>
		private void AddNewCounter()
		{
			GameObject newCounter = Instantiate(m_prefab);
			// The name uses the child count before parenting, so the first counter is "Counter_0".
			newCounter.name = string.Format(k_nameFormat, m_counterHolder.childCount);
			newCounter.transform.SetParent(m_counterHolder, false);

			Image image = GetImage(newCounter);
			m_counters.Add(image);

			/*
			 * Keep this incrementecount for the amount we want to show and animate.
			 * as opposed to the amount that is currently added.
			 */
			m_amount++;

			// The index is the child count after parenting, one higher than in the name above.
			OnNewCounterAdded(newCounter, m_counterHolder.childCount);
		}
	}
}
