// Stand-in for Unity's ParticleSystem with its main module (duration, loop, playOnAwake). No particles are made:
// Play starts the system, which then plays for its duration (or until stopped, when looping); Play and Stop reach
// the child systems too unless told not to. A system starts on activation when playOnAwake is set and stops when
// its object is deactivated.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float m_duration = 5f;
		[SerializeField] bool m_loop = true, m_playOnAwake = true;
		[NonSerialized] float m_time;
		[NonSerialized] bool m_playing;

		// Like Unity's, a handle onto the system's settings: changes made through a copy reach the system.
		public struct MainModule
		{
			readonly ParticleSystem m_system;
			internal MainModule(ParticleSystem system) { m_system = system; }

			public float duration { get { return m_system.m_duration; } set { m_system.m_duration = Math.Max(0.05f, value); } }
			public bool loop { get { return m_system.m_loop; } set { m_system.m_loop = value; } }
			public bool playOnAwake { get { return m_system.m_playOnAwake; } set { m_system.m_playOnAwake = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }

		public bool isPlaying { get { return m_playing; } }
		public bool isStopped { get { return !m_playing; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				if (!ps.gameObject.activeInHierarchy || ps.m_playing) continue;
				ps.m_playing = true;
				ps.m_time = 0f;
			}
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (var ps in Systems(withChildren)) ps.m_playing = false;
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		internal override void EngineOnEnable()
		{
			if (m_playOnAwake) { m_playing = true; m_time = 0f; }
		}

		internal override void EngineOnDisable() { m_playing = false; }

		internal override void EngineUpdate(float dt)
		{
			if (!m_playing) return;
			m_time += dt;
			if (m_time < m_duration) return;
			if (m_loop) m_time %= m_duration;
			else m_playing = false;
		}
	}
}
