using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>The device back key goes to the listener added last, so a scene on top handles it.</summary>
	public class InputService : Service
	{
		readonly List<Action> m_backButtonListeners = new List<Action>();

		public void AddBackButtonListener(Action listener)
		{
			m_backButtonListeners.Add(listener);
		}

		public void RemoveBackButtonListener(Action listener)
		{
			int index = m_backButtonListeners.LastIndexOf(listener);
			if (index >= 0)
			{
				m_backButtonListeners.RemoveAt(index);
			}
		}

		public override void ServiceUpdate()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && m_backButtonListeners.Count > 0)
			{
				m_backButtonListeners[m_backButtonListeners.Count - 1].SafeInvoke();
			}
		}
	}
}
