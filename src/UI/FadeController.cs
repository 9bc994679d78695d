/*
 * Runs a screen fade as a state machine over one animator and an optional loading window.
 * StartState picks the state and plays its animation; Update waits for the animation to end and
 * then moves FadeOut to Black and FadeIn to None. While a loading window is held, a fade out shows
 * it and fades back in, and a later fade-in request first fades out again, hides the window and
 * then fades in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
	public class FadeController : EngineBehaviour
	{
		public enum EState
		{
			None,
			FadeOut,
			Black,
			FadeIn,
			FadeOutAndLoading,
			BlackAndLoading,
		}

		/// <summary>Old name of the states; IDLE is None.</summary>
		public static class FadeState
		{
			public const EState IDLE = EState.None;
		}

		public EState CurrentState { get; private set; }
		public Animator FadeAnim;
		/// <summary>
		/// Animation state names indexed by the integer value of EState, so their order must match
		/// the enum.
		/// </summary>
		public string[] AnimNames;

		private LoadingWindow loadingWindow;
		private const float DEFAULT_SPEED = 1f; // フェード速度にかける倍率

		private void Start()
		{
		}

		private void Update()
		{
			switch (CurrentState)
			{
				case EState.FadeOut:
				{
					// A fade counts as finished once layer 0 is no longer in the state named for
					// the current fade.
					if (!FadeAnim.GetCurrentAnimatorStateInfo(0).IsName(AnimNames[(int)CurrentState]))
					{
						CurrentState = EState.Black;

						if (loadingWindow != null)
						{
							if (!loadingWindow.IsActive)
							{
								loadingWindow.SetActive(true);
								CurrentState = EState.FadeIn;
								FadeAnim.Play(AnimNames[(int)CurrentState]);
								FadeAnim.speed = DEFAULT_SPEED;
							}
							else
							{
								// ローディング終了
								loadingWindow.SetActive(false);
								loadingWindow = null;

								// loadingWindow is cleared first, so StartState takes its plain
								// FadeIn path.
								StartState(EState.FadeIn);
							}
						}
					}
				}
				break;
				case EState.FadeIn:
				{
					if (!FadeAnim.GetCurrentAnimatorStateInfo(0).IsName(AnimNames[(int)CurrentState]))
					{
						CurrentState = EState.None;
						if (loadingWindow != null && loadingWindow.IsActive)
						{
							// A loading window that is still visible keeps the screen in Black
							// instead of None.
							CurrentState = EState.Black;
						}
					}
				}
				break;
			}

		}

		public void StartState(EState state, bool forceReset = false, float speed = DEFAULT_SPEED)
		{
			switch (state)
			{
			case EState.FadeOutAndLoading:
				{
					CurrentState = EState.FadeOut;
					loadingWindow = UIManager.LoadingWindow;
				}
				break;
			case EState.BlackAndLoading:
				{
					CurrentState = EState.Black;
					loadingWindow = UIManager.LoadingWindow;
					loadingWindow.SetActive(true);
					CurrentState = EState.FadeIn;
					FadeAnim.Play(AnimNames[(int)CurrentState]);
					FadeAnim.speed = DEFAULT_SPEED;
					// Returns early, so forceReset and the speed argument don't apply to this
					// case.
					return;
				}
			case EState.Black:
				{
					// 真っ黒設定中なのに中途半端に更新かからないように
					if (loadingWindow != null)
					{
						return;
					}
					CurrentState = state;
				}
				break;
			case EState.None:
				{
					// 真っ黒設定中なのに中途半端に更新かからないように
					if (loadingWindow != null)
					{						
						return;
					}
					CurrentState = state;
				}
				break;
			case EState.FadeIn:
			{
					if (loadingWindow != null)
					{
						// While a loading window is held, a fade-in request becomes a fade out,
						// which Update completes by hiding the window and fading in.
						CurrentState = EState.FadeOut;
						FadeAnim.Play(AnimNames[(int)CurrentState]);
						FadeAnim.speed = DEFAULT_SPEED;
					}
					else
					{
						CurrentState = state;
					}
				}
				break;
			default:
				{
					CurrentState = state;
				}
				break;

			}

			FadeAnim.Play(AnimNames[(int)CurrentState]);
			if (forceReset)
			{
				// Evaluates the animator at zero time so the new state's first frame shows at
				// once.
				FadeAnim.Update(0f);
			}

			FadeAnim.speed = speed;
		}
	}
}
