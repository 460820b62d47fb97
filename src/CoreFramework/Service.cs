using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreFramework
{
	public class Service
	{
		/// <summary>Runs once, after every service is registered, in registration order.</summary>
		public virtual void OnCompleteInitialisation()
		{
		}

		public virtual void ServiceUpdate()
		{
		}

		/// <summary>The type that Service&lt;T&gt;() also finds this service under.</summary>
		public virtual Type GetBaseType()
		{
			return GetType();
		}
	}

	/// <summary>A service that callers wait on until it reports a connection.</summary>
	public class ConnectedService : Service
	{
		protected bool m_connected;
		event Action OnConnectedCallbacks;

		public void CallWhenConnected(Action callback)
		{
			if (m_connected)
			{
				callback.SafeInvoke();
			}
			else
			{
				OnConnectedCallbacks += callback;
			}
		}

		/// <summary>Runs the queued callbacks once; later callers run at once until m_connected is cleared.</summary>
		protected void OnConnected()
		{
			m_connected = true;
			Action callbacks = OnConnectedCallbacks;
			OnConnectedCallbacks = null;
			callbacks.SafeInvoke();
		}
	}

	public sealed class ServiceSupplier
	{
		readonly List<Service> m_services = new List<Service>();

		public T RegisterService<T>() where T : Service, new()
		{
			T service = new T();
			m_services.Add(service);
			return service;
		}

		public T GetService<T>() where T : Service
		{
			return (m_services.FirstOrDefault(s => s.GetType() == typeof(T))
				?? m_services.FirstOrDefault(s => s.GetBaseType() == typeof(T))) as T;
		}

		internal void CompleteInitialisation()
		{
			foreach (Service service in m_services.ToArray())
			{
				service.OnCompleteInitialisation();
			}
		}

		internal void Update()
		{
			foreach (Service service in m_services.ToArray())
			{
				service.ServiceUpdate();
			}
		}
	}
}
