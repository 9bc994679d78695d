/*
 * Plays a child animator and all child particle systems once, then hides the object. PlayEffect
 * restarts them. While playing, LateUpdate waits until the animator's normalized time on layer 0
 * reaches 1 and no particle system is still alive. It then sets IsComplete and deactivates the
 * object. SetLockPos pins the position every frame.
 */
using UnityEngine;

namespace UI
{
	/// <summary>Effect that plays its animation and particles once and hides itself when done.</summary>
	public class OneShotEffect : MonoBehaviour
	{
		private Animator anim;
		private ParticleSystem[] particles;
		private bool lockPos;
		private Vector3 lockedPos;
		private bool playing;

		public bool IsComplete { get; private set; } = true;

		private void Awake()
		{
			anim = GetComponentInChildren<Animator>(true);
			particles = GetComponentsInChildren<ParticleSystem>(true);
		}

		public void PlayEffect(float speed = 1f)
		{
			// re-enabling restarts the animator from its entry state
			gameObject.SetActive(false);
			gameObject.SetActive(true);
			IsComplete = false;
			playing = true;
			if (anim != null)
			{
				anim.speed = speed;
			}
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i].Play(true);
			}
		}

		public void SetLockPos(bool enable, Vector3 pos)
		{
			lockPos = enable;
			lockedPos = pos;
			if (enable)
			{
				transform.position = pos;
			}
		}

		public float GetAnimRate()
		{
			if (anim == null)
			{
				return IsComplete ? 1f : 0f;
			}
			return anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}

		private void LateUpdate()
		{
			// Applied in LateUpdate, even when not playing, so it overrides any move made in
			// Update or by animation this frame.
			if (lockPos)
			{
				transform.position = lockedPos;
			}
			if (!playing)
			{
				return;
			}
			if (GetAnimRate() < 1f)
			{
				return;
			}
			for (int i = 0; i < particles.Length; i++)
			{
				if (particles[i].IsAlive(true))
				{
					return;
				}
			}
			playing = false;
			IsComplete = true;
			gameObject.SetActive(false);
		}
	}
}
