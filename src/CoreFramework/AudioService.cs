using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// Music and effects by clip key (Resources "Audio/{key}"). The mute flags are kept in PlayerPrefs;
	/// asking for the music that already plays does not restart it.
	/// </summary>
	public class AudioService : Service
	{
		const string k_clipPathFormat = "Audio/{0}";
		const string k_keyMusicMuted = "MusicMuted";
		const string k_keySFXMuted = "SFXMuted";

		GameObject m_audioObject;
		AudioSource m_musicSource;
		string m_currentMusic;

		public bool MusicMuted { get { return PlayerPrefs.GetInt(k_keyMusicMuted, 0) == 1; } }
		public bool SFXMuted { get { return PlayerPrefs.GetInt(k_keySFXMuted, 0) == 1; } }

		public void PlayMusic(string id)
		{
			PlayMusic(id, true);
		}

		public void PlayMusic(string id, bool loop)
		{
			if (m_currentMusic == id && MusicSource().isPlaying)
			{
				return;
			}
			m_currentMusic = id;
			AudioSource source = MusicSource();
			source.clip = LoadClip(id);
			source.loop = loop;
			source.mute = MusicMuted;
			source.Play();
		}

		public void PlaySFX(string id)
		{
			AudioSource source = CreateSource();
			source.mute = SFXMuted;
			source.PlayOneShot(LoadClip(id));
			Object.Destroy(source);
		}

		/// <summary>The looping source is the caller's to stop.</summary>
		public AudioSource PlaySFXLooped(string id)
		{
			AudioSource source = CreateSource();
			source.clip = LoadClip(id);
			source.loop = true;
			source.mute = SFXMuted;
			source.Play();
			return source;
		}

		public void SetMusicMuted(bool muted)
		{
			PlayerPrefs.SetInt(k_keyMusicMuted, muted ? 1 : 0);
			MusicSource().mute = muted;
		}

		public void SetSFXMuted(bool muted)
		{
			PlayerPrefs.SetInt(k_keySFXMuted, muted ? 1 : 0);
		}

		static AudioClip LoadClip(string id)
		{
			return Resources.Load<AudioClip>(string.Format(k_clipPathFormat, id));
		}

		AudioSource MusicSource()
		{
			if (m_musicSource == null)
			{
				m_musicSource = CreateSource();
			}
			return m_musicSource;
		}

		AudioSource CreateSource()
		{
			if (m_audioObject == null)
			{
				m_audioObject = new GameObject("AudioService");
				Object.DontDestroyOnLoad(m_audioObject);
			}
			return m_audioObject.AddComponent<AudioSource>();
		}
	}
}
