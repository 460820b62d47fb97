namespace CoreFramework
{
	/// <summary>Registers itself with its scene's director, which ticks it and disposes of it.</summary>
	public class Controller
	{
		protected LocalDirector m_localDirector;

		public Controller(LocalDirector localDirector)
		{
			m_localDirector = localDirector;
			localDirector.AddController(this);
		}

		public virtual void Update()
		{
		}

		public virtual void OnDispose()
		{
		}
	}
}
