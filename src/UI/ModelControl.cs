/*
 * Runs a battle character's model on the puzzle stage: sets the animation speed of its animator,
 * shakes it on request and scales its aura and stand circle. The current speed and scales are kept
 * in properties for reading back. A shake moves the model by a random offset each frame for
 * ShakeTime, timed with Engine.GameDeltaTime, and then puts it back where it started.
 */
using UnityEngine;

namespace UI
{
	/// <summary>
	/// A battle character's model on the puzzle stage: its animation speed, shake, aura and stand circle
	/// </summary>
	public class ModelControl : MonoBehaviour
	{
		public CharaController BaseModel;
		public GameObject Aura;
		public GameObject Stand;
		public float ShakeTime = 0.3f;
		public float ShakeSize = 10f;

		public bool IsAuraVisible { get { return Aura != null && Aura.activeSelf; } }
		public float AuraSize { get; private set; } = 1f;
		public float StandScale { get; private set; } = 1f;
		public float AnimSpeed { get; private set; } = 1f;

		private float shakeTimer;
		private Vector3 basePos;

		public void SetCharaAnimSpeed(float speed)
		{
			AnimSpeed = speed;
			if (BaseModel != null)
			{
				var anim = BaseModel.GetAnimator();
				if (anim != null)
					anim.speed = speed;
			}
		}

		public void PlayShake()
		{
			// The rest position is stored only when not already shaking, so a shake during a shake
			// restarts the timer and still ends at the first position.
			if (shakeTimer <= 0)
				basePos = transform.localPosition;
			shakeTimer = ShakeTime;
		}

		public bool IsShaking { get { return shakeTimer > 0; } }

		public void ShowAura()
		{
			if (Aura != null)
				Aura.SetActive(true);
		}

		public void HideAura()
		{
			if (Aura != null)
				Aura.SetActive(false);
			AuraSize = 1f;
			StandScale = 1f;
		}

		public void SetAuraSize(float size)
		{
			AuraSize = size;
			if (Aura != null)
				Aura.transform.localScale = new Vector3(size, size, size);
		}

		public void SetStandScale(float scale)
		{
			StandScale = scale;
			if (Stand != null)
				Stand.transform.localScale = new Vector3(scale, scale, scale);
		}

		private void Update()
		{
			if (shakeTimer <= 0)
				return;
			// The timer runs on Engine.GameDeltaTime, not Time.deltaTime.
			shakeTimer -= Engine.GameDeltaTime;
			// The last step restores the rest position; the other steps pick a new offset of up to
			// ShakeSize on x and y around it.
			if (shakeTimer <= 0)
				transform.localPosition = basePos;
			else
				transform.localPosition = basePos + new Vector3(Random.Range(-ShakeSize, ShakeSize), Random.Range(-ShakeSize, ShakeSize), 0);
		}
	}
}
