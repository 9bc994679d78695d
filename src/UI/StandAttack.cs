/*
 * Shows a stand's aura. ShowAuraOnly activates the object, sets each aura particle system's start
 * colour from AuraColorList at the colour's numeric value, plays them, and then plays the named
 * animator state. SetSize scales the object uniformly.
 */
using UnityEngine;

namespace UI
{
	/// <summary>
	/// A character's stand aura: coloured aura particles and the stand's animation
	/// </summary>
	public class StandAttack : MonoBehaviour
	{
		public Animator Anim;
		public ParticleSystem[] AuraParticles;
		public Color[] AuraColorList;

		public EPanelColor AuraColor { get; private set; }
		public float Size { get; private set; } = 1f;

		public void SetSize(float size)
		{
			Size = size;
			transform.localScale = new Vector3(size, size, size);
		}

		public void ShowAuraOnly(EPanelColor color, string anim)
		{
			AuraColor = color;
			gameObject.SetActive(true);
			// A colour past the list's end skips tinting and playing the particles, but the
			// animation still plays.
			if (AuraParticles != null && AuraColorList != null && (int)color < AuraColorList.Length)
			{
				for (int i = 0; i < AuraParticles.Length; i++)
				{
					ParticleSystem.MainModule main = AuraParticles[i].main;
					main.startColor = AuraColorList[(int)color];
					AuraParticles[i].Play(true);
				}
			}
			if (Anim != null && !string.IsNullOrEmpty(anim))
				Anim.Play(anim);
		}
	}
}
