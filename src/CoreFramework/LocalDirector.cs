using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// One per scene: once the global services exist it registers the scene's factories, then starts
	/// the scene. It ticks the controllers that register with it and disposes of them with the scene.
	/// </summary>
	public class LocalDirector : MonoBehaviour
	{
		protected FactorySupplier m_factorySupplier;

		readonly List<Controller> m_controllers = new List<Controller>();
		bool m_disposed;

		void Start()
		{
			GlobalDirector.CallWhenReady(Initialise);
		}

		void Initialise()
		{
			if (m_disposed)
			{
				return;
			}
			m_factorySupplier = new FactorySupplier(this);
			OnRegisteringLocalServices();
			m_factorySupplier.CompleteInitialisation();
			StartInitialisedState();
		}

		void Update()
		{
			foreach (Controller controller in m_controllers.ToArray())
			{
				controller.Update();
			}
		}

		void OnDestroy()
		{
			m_disposed = true;
			foreach (Controller controller in m_controllers.ToArray())
			{
				controller.OnDispose();
			}
			m_controllers.Clear();
			OnDirectorDispose();
		}

		internal void AddController(Controller controller)
		{
			m_controllers.Add(controller);
		}

		public T GetFactory<T>() where T : Factory
		{
			return m_factorySupplier.GetFactory<T>();
		}

		protected virtual void OnRegisteringLocalServices()
		{
		}

		protected virtual void StartInitialisedState()
		{
		}

		protected virtual void OnDirectorDispose()
		{
		}
	}
}
