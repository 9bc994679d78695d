// Stands in for Unity's ParticleSystem: once playing (on its own at first, like play-on-awake) it emits for 1 s and its particles live 1 s more, then it is dead and stopped.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public sealed class ParticleSystem : Component
	{
		private const float Duration = 1f;
		private const float Lifetime = 1f;

		public struct MinMaxGradient
		{
			public Color color;

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient { color = color };
			}
		}

		public struct MainModule
		{
			internal ParticleSystem m_ParticleSystem;

			public MinMaxGradient startColor
			{
				get { return m_ParticleSystem.m_StartColor; }
				set { m_ParticleSystem.m_StartColor = value; }
			}
		}

		private MinMaxGradient m_StartColor = Color.white;
		private bool m_Woken;
		private bool m_Emitting;
		private bool m_Paused;
		// Time.time when emission started, and when the last particle dies
		private float m_EmitStart;
		private float m_DeadAt;
		private float m_PausedAt;

		public MainModule main
		{
			get { return new MainModule { m_ParticleSystem = this }; }
		}

		public bool isPlaying
		{
			get { Refresh(); return m_Emitting && !m_Paused; }
		}

		public bool isPaused
		{
			get { Refresh(); return m_Paused; }
		}

		public bool isStopped
		{
			get { Refresh(); return !m_Emitting && !m_Paused && Time.time >= m_DeadAt; }
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			// withChildren is ignored in this stub, unlike Unity, which also counts child particle
			// systems when it is true.
			Refresh();
			return m_Paused || m_Emitting || Time.time < m_DeadAt;
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			// withChildren is ignored here too, so child systems are neither played nor resumed,
			// unlike Unity.
			m_Woken = true;
			if (m_Paused)
			{
				float paused = Time.time - m_PausedAt;
				m_EmitStart += paused;
				m_DeadAt += paused;
				m_Paused = false;
				return;
			}
			if (m_Emitting)
			{
				return;
			}
			m_Emitting = true;
			m_EmitStart = Time.time;
			m_DeadAt = m_EmitStart + Duration + Lifetime;
		}

		public void Pause(bool withChildren)
		{
			Refresh();
			if (!m_Paused && IsAlive(true))
			{
				m_Paused = true;
				m_PausedAt = Time.time;
			}
		}

		public void Stop()
		{
			Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren)
		{
			Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			m_Woken = true;
			if (m_Emitting || m_Paused)
			{
				m_DeadAt = Mathf.Min(m_DeadAt, Time.time + Lifetime);
			}
			m_Emitting = false;
			m_Paused = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
			{
				m_DeadAt = Time.time;
			}
		}

		private void Refresh()
		{
			if (!m_Woken)
			{
				Play(true);
			}
			if (m_Emitting && !m_Paused && Time.time >= m_EmitStart + Duration)
			{
				m_Emitting = false;
			}
		}
	}
}
