using System;
using UnityEngine;
using TMPro;

using CoreFramework;

namespace War
{
	/// <summary>
	/// Manage the display for a single cover.
	/// </summary>
	public sealed class CoverView : MonoBehaviour
	{
		private const string k_coverName = "Cover";
		private const string k_stateLocked = "locked";
		private const string k_stateUnlocked = "unlocked";

		public event Action<CoverView> OnCoverTapped;

		[SerializeField]
		private TextMeshProUGUI m_cost = null;
		[SerializeField]
		private RectTransform m_coverHolder = null; 
		[SerializeField]
		private StateComponent m_stateComponent = null;
		
		private string m_coverPath = string.Empty;
		private bool m_unlocked;

		/// <summary>
		/// Set the path for the cover for this view.
		/// </summary>
		/// <param name="coverPath">The cover path.</param>
		public void SetCoverPath(string coverPath)
		{
			// Setting the same path again does nothing, so the cover object is not rebuilt.
			if (m_coverPath != coverPath)
			{
				m_coverPath = coverPath;

				CreateCover();
			}
		}

		/// <summary>
		/// Set the text for the cost of this cover.
		/// </summary>
		/// <param name="costText">The cost text.</param>
		public void SetCost(string costText)
		{
			m_cost.SafeText(costText);
		}

		/// <summary>
		/// Set the locked or unlocked state of this cover.
		/// </summary>
		/// <param name="unlocked">Whether the cover is unlocked.</param>
		public void SetUnlocked(bool unlocked)
		{
			// The unlocked flag is stored even when there is no state component to show it.
			m_unlocked = unlocked;

			if (m_stateComponent != null)
			{
				if (unlocked)
				{
					m_stateComponent.SetState(k_stateUnlocked);
				}
				else
				{
					m_stateComponent.SetState(k_stateLocked);
				}
			}
		}

		/// <summary>
		/// Returns whether this cover is unlocked.
		/// </summary>
		/// <returns>Returns whether the cover is unlocked.</returns>
		public bool IsUnlocked()
		{
			return m_unlocked;
		}

		public void OnTapped()
		{
			OnCoverTapped.SafeInvoke(this);
		}

		/// <summary>
		/// With no holder assigned the path is kept but nothing is created.
		/// </summary>
		private void CreateCover()
		{
			if (m_coverHolder != null)
			{
				// Clears the old cover before instantiating the new one, so the holder has one
				// cover.
				m_coverHolder.DestroyChildren();

				ResourceUtils.LoadAndInstantiateGameObject(m_coverPath, m_coverHolder, k_coverName);
			}
		}
	}
}
