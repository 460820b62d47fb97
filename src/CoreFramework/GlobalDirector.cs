using System;
using System.Collections;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// The persistent director: registers the services and global factories once, ticks the services
	/// every frame and runs the coroutines that plain classes ask for. A second copy, from the startup
	/// scene loaded again, removes itself.
	/// </summary>
	public class GlobalDirector : MonoBehaviour
	{
		static GlobalDirector s_instance;
		static event Action s_onReady;

		protected ServiceSupplier m_serviceSupplier;
		protected FactorySupplier m_factorySupplier;

		void Awake()
		{
			if (s_instance != null)
			{
				Destroy(gameObject);
				return;
			}
			s_instance = this;
			DontDestroyOnLoad(gameObject);

			m_serviceSupplier = new ServiceSupplier();
			m_factorySupplier = new FactorySupplier(null);
			OnStartAddServicesState();
			// Every service exists before any of them resolves the others.
			m_serviceSupplier.CompleteInitialisation();
			m_factorySupplier.CompleteInitialisation();

			Action onReady = s_onReady;
			s_onReady = null;
			onReady.SafeInvoke();
		}

		void Update()
		{
			if (s_instance == this)
			{
				m_serviceSupplier.Update();
			}
		}

		void OnDestroy()
		{
			if (s_instance == this)
			{
				s_instance = null;
				s_onReady = null;
			}
		}

		protected virtual void OnStartAddServicesState()
		{
		}

		protected T GetService<T>() where T : Service
		{
			return m_serviceSupplier.GetService<T>();
		}

		/// <summary>The registered service of that type, or registered under that base type; else null.</summary>
		public static T Service<T>() where T : Service
		{
			return s_instance == null ? null : s_instance.m_serviceSupplier.GetService<T>();
		}

		/// <summary>Runs the callback at once when the services exist, otherwise once they do.</summary>
		public static void CallWhenReady(Action callback)
		{
			if (s_instance != null)
			{
				callback.SafeInvoke();
			}
			else
			{
				s_onReady += callback;
			}
		}

		public static Coroutine ExecuteCoroutine(IEnumerator routine)
		{
			return s_instance.StartCoroutine(routine);
		}

		public static Coroutine WaitFor(float seconds, Action callback)
		{
			return ExecuteCoroutine(WaitRoutine(new WaitForSeconds(seconds), callback));
		}

		public static Coroutine WaitForFrame(Action callback)
		{
			return ExecuteCoroutine(WaitRoutine(null, callback));
		}

		internal static void StopExecution(Coroutine coroutine)
		{
			if (s_instance != null && coroutine != null)
			{
				s_instance.StopCoroutine(coroutine);
			}
		}

		static IEnumerator WaitRoutine(YieldInstruction wait, Action callback)
		{
			yield return wait;
			callback.SafeInvoke();
		}
	}
}
