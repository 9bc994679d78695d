/*
 * Plays a story card clear banner in front at z -100, waits for its in animation and a button
 * press, plays the out animation, then destroys itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class StoryCardClear : MonoBehaviour
	{
		public Button button;
		public Animator anim;

		bool clicked = false;

		IEnumerator Start()
		{
			var pos = transform.localPosition;
			pos.z = -100f;
			transform.localPosition = pos;

			HomeScene.PlaySound( SoundId.SE_0170_VeryHappy );
			anim.Play( "IN" );

			yield return null;

			yield return new WaitUntil( () => anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0f );

			// The listener is added only after the in animation ends.
			button.onClick.AddListener( () => { clicked = true; } );

			yield return new WaitUntil( () => clicked );

			HomeScene.PlaySound( SoundId.SE_0010_OK );
			HomeScene.PlaySound( SoundId.SE_0060_Close );
			anim.Play( "OUT" );
			yield return null;

			yield return new WaitUntil( () => anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0f );

			Destroy( gameObject );
		}
	}
}
