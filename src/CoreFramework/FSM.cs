using System;
using System.Collections.Generic;

namespace CoreFramework
{
	/// <summary>A transition table: (action, from) gives the next state; from may equal to.</summary>
	public class FSMData
	{
		readonly Dictionary<(object, object), object> m_transitions = new Dictionary<(object, object), object>();

		public FSMData()
		{
		}

		protected void AddTransitionInfo<TAction, TState>(TAction action, TState from, TState to)
		{
			m_transitions[(action, from)] = to;
		}

		internal bool TryGetTransition(object action, object from, out object to)
		{
			return m_transitions.TryGetValue((action, from), out to);
		}
	}

	/// <summary>
	/// Runs bindings synchronously: a transition ends the old state and starts the new one before it
	/// returns, a start binding may itself execute the next action, and re-entering the current state
	/// runs its bindings again. An action with no transition from the current state is ignored, and
	/// nothing runs before Start.
	/// </summary>
	public class FSM<T> where T : FSMData, new()
	{
		sealed class Binding
		{
			public Action m_start;
			public Action m_update;
			public Action m_end;
		}

		readonly T m_data = new T();
		readonly Dictionary<object, Binding> m_bindings = new Dictionary<object, Binding>();
		object m_state;
		bool m_started;

		public void AddStateBinding<TState>(TState state, Action startAction, Action updateAction = null, Action endAction = null)
		{
			m_bindings[state] = new Binding { m_start = startAction, m_update = updateAction, m_end = endAction };
		}

		public void Start<TState>(TState initialState)
		{
			m_started = true;
			m_state = initialState;
			Get(initialState)?.m_start.SafeInvoke();
		}

		public void ExecuteAction<TAction>(TAction action)
		{
			if (!m_started || !m_data.TryGetTransition(action, m_state, out object next))
			{
				return;
			}
			Get(m_state)?.m_end.SafeInvoke();
			m_state = next;
			Get(next)?.m_start.SafeInvoke();
		}

		public void Update()
		{
			if (m_started)
			{
				Get(m_state)?.m_update.SafeInvoke();
			}
		}

		Binding Get(object state)
		{
			m_bindings.TryGetValue(state, out Binding binding);
			return binding;
		}
	}
}
