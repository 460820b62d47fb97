using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace CoreFramework.UI
{
	/// <summary>Marks the namespace that scripts import for UI parts.</summary>
	internal static class UINamespace
	{
	}
}

namespace CoreFramework
{
	/// <summary>Switches a view between named visual states, e.g. "cover" and "front".</summary>
	public class StateComponent : MonoBehaviour
	{
		string m_currentState = string.Empty;

		public void SetState(string state)
		{
			m_currentState = state;
		}

		public string GetCurrentState()
		{
			return m_currentState;
		}
	}

	/// <summary>
	/// Snaps the scroll rect on its object to one child of the content: the snap ends on the next
	/// frame (OnSnapped, then the callback). The snapped child and its neighbours are the visible
	/// ones; OnChildVisible and OnChildInvisible report changes to that set.
	/// </summary>
	public class ScrollSnap : MonoBehaviour
	{
		public bool m_allowDrag = true;

		public event Action<RectTransform> OnSnapped;
		public event Action<RectTransform> OnChildVisible;
		public event Action<RectTransform> OnChildInvisible;

		int m_currentIndex;
		int m_requestedIndex = -1;
		Action m_requestCallback;
		readonly List<RectTransform> m_visible = new List<RectTransform>();

		/// <summary>An index equal to the child count snaps to the far end.</summary>
		public void RequestSnap(int index, Action callback = null)
		{
			m_requestedIndex = Math.Max(0, index);
			m_requestCallback = callback;
		}

		public void RequestSnap(string childName)
		{
			int index = Children().FindIndex(child => child.name == childName);
			if (index >= 0)
			{
				RequestSnap(index);
			}
		}

		List<RectTransform> Children()
		{
			RectTransform content = GetComponent<ScrollRect>().content;
			return content == null ? new List<RectTransform>() : content.Cast<Transform>().OfType<RectTransform>().ToList();
		}

		void Update()
		{
			List<RectTransform> children = Children();
			if (m_requestedIndex >= 0)
			{
				int index = Math.Min(m_requestedIndex, children.Count - 1);
				Action callback = m_requestCallback;
				m_requestedIndex = -1;
				m_requestCallback = null;
				if (index >= 0)
				{
					m_currentIndex = index;
					GetComponent<ScrollRect>().horizontalNormalizedPosition = children.Count > 1 ? (float)index / (children.Count - 1) : 0f;
					UpdateVisibility(children);
					OnSnapped.SafeInvoke(children[index]);
				}
				callback.SafeInvoke();
			}
			UpdateVisibility(children);
		}

		void UpdateVisibility(List<RectTransform> children)
		{
			List<RectTransform> visible = children.Where((child, i) => Math.Abs(i - m_currentIndex) <= 1).ToList();
			foreach (RectTransform child in m_visible.Except(visible).ToList())
			{
				m_visible.Remove(child);
				OnChildInvisible.SafeInvoke(child);
			}
			foreach (RectTransform child in visible.Except(m_visible).ToList())
			{
				m_visible.Add(child);
				OnChildVisible.SafeInvoke(child);
			}
		}
	}

	/// <summary>A scroll rect inside another one.</summary>
	public class ScrollRectNested : ScrollRect
	{
	}

	/// <summary>A button that shows its localised info texts in an info popup.</summary>
	public class InfoButtonComponent : MonoBehaviour
	{
		public List<string> m_infoBodies = new List<string>();

		public void OnInfoTapped()
		{
			PopupView popup = GlobalDirector.Service<PopupService>().QueuePopup(PopupIdentifiers.k_popupInfo);
			popup.SetBodyText(string.Join("\n", m_infoBodies.Select(key => key.Localise())));
		}
	}
}
