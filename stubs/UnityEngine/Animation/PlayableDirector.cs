// Stands in for UnityEngine.Playables (PlayableAsset, PlayableDirector): once played, the director's time runs with the stand-in's time up to the asset's duration and holds there.
namespace UnityEngine.Playables
{
	public class PlayableAsset : ScriptableObject
	{
		public virtual double duration { get; set; } = 1d;
	}

	public class PlayableDirector : Behaviour
	{
		private double m_Time;
		private bool m_Playing;
		private float m_Since;

		public PlayableAsset playableAsset { get; set; }

		public double duration
		{
			get { return playableAsset != null ? playableAsset.duration : 0d; }
		}

		public double time
		{
			get
			{
				if (!m_Playing)
				{
					return m_Time;
				}
				double t = m_Time + (Time.time - m_Since);
				return t < duration ? t : duration;
			}
			set
			{
				m_Time = value;
				m_Since = Time.time;
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_Since = Time.time;
		}
	}
}
