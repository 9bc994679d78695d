// Stands in for Unity's legacy Animation component: it keeps its clips by name and the one queued to play.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public sealed class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
	}

	public sealed class Animation : Behaviour
	{
		private Dictionary<string, AnimationClip> m_Clips;

		public AnimationClip GetClip(string name)
		{
			AnimationClip clip;
			return m_Clips != null && m_Clips.TryGetValue(name, out clip) ? clip : null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (m_Clips == null)
			{
				m_Clips = new Dictionary<string, AnimationClip>();
			}
			m_Clips[newName] = clip;
		}

		public void RemoveClip(string clipName)
		{
			if (m_Clips != null)
			{
				m_Clips.Remove(clipName);
			}
		}

		/// <summary>
		/// Ignores queue and plays nothing, only returning a state for a known clip; Unity queues
		/// the clip.
		/// </summary>
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			var clip = GetClip(animation);
			if (clip == null)
			{
				return null;
			}
			return new AnimationState { clip = clip, name = animation };
		}
	}
}
