/*
 * Factories are built and kept by a FactorySupplier. RegisterFactory constructs one, gives it the
 * supplier's director and stores it in registration order. The supplier's CompleteInitialisation
 * later runs each factory's OnCompleteInitialisation hook.
 */
using System.Collections.Generic;
using System.Linq;

namespace CoreFramework
{
	public class Factory
	{
		protected LocalDirector m_ownerDirector;

		internal void SetOwner(LocalDirector owner)
		{
			m_ownerDirector = owner;
		}

		internal void CompleteInitialisation()
		{
			OnCompleteInitialisation();
		}

		protected virtual void OnCompleteInitialisation()
		{
		}
	}

	public sealed class FactorySupplier
	{
		readonly LocalDirector m_owner;
		readonly List<Factory> m_factories = new List<Factory>();

		public FactorySupplier(LocalDirector owner)
		{
			m_owner = owner;
		}

		public T RegisterFactory<T>() where T : Factory, new()
		{
			T factory = new T();
			factory.SetOwner(m_owner);
			m_factories.Add(factory);
			return factory;
		}

		public T GetFactory<T>() where T : Factory
		{
			// Returns the first factory, in registration order, that is a T or derives from it, or
			// null if there is none.
			return m_factories.OfType<T>().FirstOrDefault();
		}

		internal void CompleteInitialisation()
		{
			// Loops over a snapshot, so a factory that registers another while completing does not
			// break the loop, but the new one is not completed in this pass.
			foreach (Factory factory in m_factories.ToArray())
			{
				factory.CompleteInitialisation();
			}
		}
	}
}
