// Stands in for Unity's Animator: the state last played runs through a clip (1 s unless the controller has a clip of that name) as the stand-in's time passes, scaled by speed.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal = 0,
		AnimatePhysics = 1,
		UnscaledTime = 2
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal int m_Path;
		internal float m_NormalizedTime;
		internal float m_Length;

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_Name || hash == m_Path;
		}

		public bool IsTag(string tag)
		{
			// Always false in this stub, whatever tag is given, unlike Unity, which returns true
			// when the current state carries that tag.
			return false;
		}

		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public int shortNameHash { get { return m_Name; } }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public class Animator : Behaviour
	{
		private const float DefaultClipLength = 1f;

		private int m_State;
		private int m_StatePath;
		private bool m_Playing;
		// normalized time at m_Since, and the clock reading then
		private float m_Base;
		private float m_Since;
		private float m_Speed = 1f;
		private AnimatorUpdateMode m_UpdateMode;
		private Dictionary<int, bool> m_Bools;
		private Dictionary<int, float> m_LayerWeights;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Rebase();
				m_Speed = value;
			}
		}

		public AnimatorUpdateMode updateMode
		{
			get { return m_UpdateMode; }
			set
			{
				Rebase();
				m_UpdateMode = value;
				m_Since = Clock();
			}
		}

		// Animator.StringToHash is the CRC-32 of the name.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
				}
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			// The layer argument is ignored here, and the path hash always assumes the state sits
			// on "Base Layer", unlike Unity, where the layer chooses which state machine plays.
			PlayHash(StringToHash(stateName), StringToHash("Base Layer." + stateName), normalizedTime);
		}

		public void Play(int stateNameHash)
		{
			Play(stateNameHash, -1, float.NegativeInfinity);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			PlayHash(stateNameHash, stateNameHash == m_State ? m_StatePath : 0, normalizedTime);
		}

		// Without a time the state goes on if it is the one playing, else starts from 0.
		private void PlayHash(int state, int path, float normalizedTime)
		{
			bool same = m_Playing && state == m_State;
			m_State = state;
			m_StatePath = path;
			m_Playing = true;
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (same)
				{
					return;
				}
				normalizedTime = 0f;
			}
			m_Base = normalizedTime;
			m_Since = Clock();
		}

		public bool HasState(int layerIndex, int stateID)
		{
			// In this stub the layer index is ignored, and a state counts as present only if a
			// controller clip's name hashes to stateID, unlike Unity, which looks the state up in
			// that layer.
			return FindClip(stateID) != null;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var info = new AnimatorStateInfo();
			if (m_Playing)
			{
				info.m_Name = m_State;
				info.m_Path = m_StatePath;
				info.m_NormalizedTime = NormalizedTime();
				info.m_Length = ClipLength();
			}
			return info;
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			var clip = m_Playing ? FindClip(m_State) : null;
			if (clip == null)
			{
				return new AnimatorClipInfo[0];
			}
			return new[] { new AnimatorClipInfo { m_Clip = clip } };
		}

		public void SetBool(int id, bool value)
		{
			if (m_Bools == null)
			{
				m_Bools = new Dictionary<int, bool>();
			}
			// The stored value drives no transition or playback in this stub, unlike Unity, where
			// animator parameters feed the controller's transitions.
			m_Bools[id] = value;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			if (m_LayerWeights == null)
			{
				m_LayerWeights = new Dictionary<int, float>();
			}
			m_LayerWeights[layerIndex] = weight;
		}

		// Steps the animation by deltaTime seconds (scaled by speed) at once.
		public void Update(float deltaTime)
		{
			if (m_Playing)
			{
				m_Base += deltaTime * m_Speed / ClipLength();
			}
		}

		private AnimationClip FindClip(int hash)
		{
			if (runtimeAnimatorController == null)
			{
				return null;
			}
			foreach (var clip in runtimeAnimatorController.animationClips)
			{
				if (clip != null && StringToHash(clip.name) == hash)
				{
					return clip;
				}
			}
			return null;
		}

		private float ClipLength()
		{
			var clip = FindClip(m_State);
			return clip != null && clip.length > 0f ? clip.length : DefaultClipLength;
		}

		private float Clock()
		{
			return m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
		}

		private float NormalizedTime()
		{
			return m_Base + (Clock() - m_Since) * m_Speed / ClipLength();
		}

		private void Rebase()
		{
			if (m_Playing)
			{
				m_Base = NormalizedTime();
			}
			m_Since = Clock();
		}
	}
}
