/*
 * Reports the intro as done once the animator's layer 0 state reaches its end.
 */
using UnityEngine;

/// <summary>
/// イントロ演出
/// </summary>
public class SkillIntro : EngineBehaviour
{
	public Animator Anim;

	public bool IsDone
	{
		get { return Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f; }
	}
}
