// Stand-in for Unity's Animator (with its controller and clips), AudioSource and CanvasGroup. Nothing
// animates or sounds: an animator has no clips, so every animation lasts 0 s.

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get { return 0f; } }
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}

	public class Animator : Behaviour
	{
		RuntimeAnimatorController m_controller;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get
			{
				if (m_controller == null)
				{
					m_controller = new RuntimeAnimatorController();
				}
				return m_controller;
			}
		}

		public void Play(string stateName)
		{
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}
