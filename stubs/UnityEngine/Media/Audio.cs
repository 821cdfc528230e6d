// Stand-in for Unity's AudioClip and AudioSource. No sound is made, but playback time is real: a source plays for
// the clip's length divided by |pitch| in real (unscaled) time, a looping clip repeats until stopped, one-shots
// count while they last, and a source stops when it is disabled and starts again on enable with playOnAwake.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }

	public sealed class AudioClip : Object
	{
		AudioClip() { }

		int samples, frequency;

		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		// lengthSamples is per channel, as in Unity; the clip holds no sample data.
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] float m_volume = 1f, m_spatialBlend;
		[SerializeField] int m_priority = 128;
		[NonSerialized] float m_time;
		[NonSerialized] bool m_playing;
		// Remaining clip seconds of each one-shot still sounding.
		[NonSerialized] List<float> m_oneShots = new List<float>();

		[field: SerializeField] public AudioClip clip { get; set; }
		[field: SerializeField] public bool loop { get; set; }
		[field: SerializeField] public bool playOnAwake { get; set; } = true;
		[field: SerializeField] public float pitch { get; set; } = 1f;
		[field: SerializeField] public float dopplerLevel { get; set; } = 1f;
		[field: SerializeField] public float spread { get; set; }
		[field: SerializeField] public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		[field: SerializeField] public float minDistance { get; set; } = 1f;
		[field: SerializeField] public float maxDistance { get; set; } = 500f;
		public float volume { get { return m_volume; } set { m_volume = Math.Max(0f, Math.Min(1f, value)); } }
		public float spatialBlend { get { return m_spatialBlend; } set { m_spatialBlend = Math.Max(0f, Math.Min(1f, value)); } }
		public int priority { get { return m_priority; } set { m_priority = Math.Max(0, Math.Min(256, value)); } }

		public bool isPlaying { get { return m_playing || m_oneShots.Count > 0; } }

		// Starts the clip from the beginning; a source that is not active and enabled does not play.
		public void Play()
		{
			if (clip == null || !isActiveAndEnabled) return;
			m_time = 0f;
			m_playing = clip.length > 0f;
		}

		public void Stop()
		{
			m_playing = false;
			m_time = 0f;
			m_oneShots = new List<float>();
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null || clip.length <= 0f || !isActiveAndEnabled) return;
			m_oneShots.Add(clip.length);
		}

		// Plays a clip from a new object at the position; the object is destroyed when the clip has finished.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			float length = clip != null ? clip.length : 0f;
			Object.Destroy(go, length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}

		internal override void EngineAwake()
		{
			// Play state is the object's own, also for one copied from another.
			m_playing = false;
			m_time = 0f;
			m_oneShots = new List<float>();
		}

		internal override void EngineOnEnable()
		{
			if (playOnAwake) Play();
		}

		internal override void EngineOnDisable() { Stop(); }

		internal override void EngineUpdate(float dt)
		{
			// Audio runs on real time, whatever Time.timeScale is.
			float step = Time.unscaledDeltaTime * Math.Abs(pitch);
			if (m_oneShots.Count > 0)
			{
				var left = new List<float>();
				foreach (float remaining in m_oneShots)
					if (remaining - step > 0f) left.Add(remaining - step);
				m_oneShots = left;
			}
			if (!m_playing) return;
			float length = clip != null ? clip.length : 0f;
			if (length <= 0f) { m_playing = false; m_time = 0f; return; }
			m_time += step;
			if (m_time < length) return;
			if (loop) m_time %= length;
			else { m_playing = false; m_time = 0f; }
		}
	}
}
