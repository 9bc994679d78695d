/*
 * Shows a dialog built from a DialogInfo. SetInfo fills the title and description, wires either
 * the two-button or the one-button layout to onClicked, adds an optional character icon and plays
 * the IN animation. A click plays a sound, stores the button index in result and starts close,
 * which plays OUT and waits for it to end before deactivating the object. In two-button dialogs
 * the back input acts as button 0.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UI.Home;
using Mansion3d;

namespace UI
{
	public class CommonDialog : MonoBehaviour
	{
		public Animator anim;

		public TextMeshProUGUI titleText;
		public TextMeshProUGUI descText;
		public Transform[] buttonRoot;
		public UnityEngine.UI.Button[] button;
		public TextMeshProUGUI[] buttonText;
		public Animator[] buttonAnim;

		public Transform iconRoot;

		private bool active;
		private string[] animNames;
		private DialogInfo info;

		/// <summary>
		/// Set to -1 in Awake and stays -1 until a button is clicked. In the two-button layout, 0
		/// is the close button and 1 is the OK button.
		/// </summary>
		public int result { get; private set; }

		public bool IsActive
		{
			get
			{
				return this.gameObject.activeSelf;
			}
		}

		void Awake()
		{
			this.result = -1;
		}

		void Start()
		{
			UnityEngine.Canvas canvas = this.GetComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;

			// Applies any active flag set by an earlier SetActive call. The open sound plays only
			// when the dialog starts active.
			this.SetActive(this.active);
			if (this.active)
			{
				this.PlaySound(SoundId.SE_0050_Open);
			}
		}
		void Update()
		{
			// One-button dialogs ignore the back input.
			if (this.info.ButtonCount == 2 && AppClient.IsBackButton())
			{
				this.onClicked(0);
			}
		}

		public void SetAnimationUnscaled()
		{
			Animator[] anims = this.GetComponentsInChildren<Animator>(true);
			if (anims == null)
			{
				return;
			}
			for (int i = 0; i < anims.Length; ++i)
			{
				anims[i].updateMode = AnimatorUpdateMode.UnscaledTime;
			}
		}

		void onClicked(int id, SoundId[] se = null)
		{
			if (this.anim != null)
			{
				// Clicks during OUT are ignored, so result is not overwritten and close does not
				// start twice.
				if (this.anim.GetCurrentAnimatorStateInfo(0).IsName("OUT"))
				{
					return;
				}
			}
			if (se != null)
			{
				// se is indexed by button id, so it needs at least id + 1 entries.
				this.PlaySound(se[id]);
			}
			else if (this.info.ButtonCount == 2)
			{
				// In a two-button dialog, id 1 plays the OK sound and id 0 plays the cancel sound.
				this.PlaySound((id == 1) ? SoundId.SE_0010_OK : SoundId.SE_0030_Cancel);
			}
			else
			{
				this.PlaySound(SoundId.SE_0010_OK);
			}
			this.result = id;
			this.StartCoroutine(this.close());
		}

		IEnumerator close()
		{
			if (this.anim != null)
			{
				this.PlaySound(SoundId.SE_0060_Close);
				this.anim.Play("OUT");
				// Waiting one frame lets the state info report OUT rather than the previous state,
				// whose normalizedTime could already be 1 or more.
				yield return null;
				yield return new WaitUntil(() => {
					return (this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
				});
			}
			this.gameObject.SetActive(false);
		}

		public IEnumerator SetInfo(DialogInfo info)
		{
			this.info = info;

			if (this.titleText != null)
			{
				this.titleText.text = info.GetTitleText();
			}
			if (this.descText != null)
			{
				this.descText.text = info.GetDescText();
			}

			//コールバックイベントをリセット.
			for (int i = 0; i < this.button.Length; ++i)
			{
				// Clearing the listeners stops a reused dialog from stacking handlers from earlier
				// SetInfo calls.
				this.button[i].onClick.RemoveAllListeners();
			}

			// Slots 0 and 1 serve the two-button layout and slot 2 the one-button layout. A null
			// slot means a plain button with no replayed animation.
			this.animNames = new string[3];
			if (info.ButtonCount == 2)
			{
				this.buttonRoot[0].gameObject.SetActive(true);
				this.buttonRoot[1].gameObject.SetActive(false);

				// A null label shows the plain button at index 0, 1 or 2. A label shows the
				// labelled button at index 3, 4 or 5 through its parent, sets the text and plays
				// the yellow or orange animation chosen by the highlight flag.
				if (info.GetButtonText(0) == null)
				{
					this.button[0].transform.gameObject.SetActive(true);
					this.button[3].transform.parent.gameObject.SetActive(false);
					this.button[0].onClick.AddListener(() =>
					{
						this.onClicked(0);
					}); //Close
				}
				else
				{
					this.button[0].transform.gameObject.SetActive(false);
					this.button[3].transform.parent.gameObject.SetActive(true);
					this.button[3].onClick.AddListener(() =>
					{
						this.onClicked(0);
					}); //Close
					this.buttonText[0].text = info.GetButtonText(0);
					this.animNames[0] = info.GetButtonAnim(0);
					this.buttonAnim[0].Play(this.animNames[0]);
				}

				if (info.GetButtonText(1) == null)
				{
					this.button[1].transform.gameObject.SetActive(true);
					this.button[4].transform.parent.gameObject.SetActive(false);
					this.button[1].onClick.AddListener(() =>
					{
						this.onClicked(1);
					}); //OK
				}
				else
				{
					this.button[1].transform.gameObject.SetActive(false);
					this.button[4].transform.parent.gameObject.SetActive(true);
					this.button[4].onClick.AddListener(() =>
					{
						this.onClicked(1);
					}); //OK
					this.buttonText[1].text = info.GetButtonText(1);
					this.animNames[1] = info.GetButtonAnim(1);
					this.buttonAnim[1].Play(this.animNames[1]);
				}
			}
			else
			{
				this.buttonRoot[0].gameObject.SetActive(false);
				this.buttonRoot[1].gameObject.SetActive(true);

				if (info.GetButtonText(0) == null)
				{
					this.button[2].transform.gameObject.SetActive(true);
					this.button[5].transform.parent.gameObject.SetActive(false);
					this.button[2].onClick.AddListener(() =>
					{
						this.onClicked(0);
					});
				}
				else
				{
					this.button[2].transform.gameObject.SetActive(false);
					this.button[5].transform.parent.gameObject.SetActive(true);
					this.button[5].onClick.AddListener(() =>
					{
						this.onClicked(0);
					});
					this.buttonText[2].text = info.GetButtonText(0);
					this.animNames[2] = info.GetButtonAnim(0);
					this.buttonAnim[2].Play(this.animNames[2]);
				}
			}

			// Zero means no icon. Otherwise a fresh icon is created under iconRoot and iconRoot's
			// parent is shown.
			if (info.UnitIconId > 0)
			{
				GameObject iconPrefab = HomeScene.Instance.GetCharacterIconObj("CharacterIconM");
				GameObject iconObj = Object.Instantiate<GameObject>(iconPrefab, this.iconRoot, false);
				this.iconRoot.parent.gameObject.SetActive(true);
				CharacterIcon icon = iconObj.GetComponent<CharacterIcon>();
				this.StartCoroutine(icon.Setup(info.UnitIconId, false, 0, (CharacterRoom[])null, (MansionRoom) null, (PremiumRoom)null, (PremiumRoomInfo)null));
				icon.ActivateLevelText(false);
			}

			if (this.anim != null)
			{
				this.anim.Play("IN");
			}

			// Ends at once. The icon setup runs as its own coroutine.
			yield break;
		}

		public void SetActive(bool activate)
		{
			this.gameObject.SetActive(activate);
			this.active = activate;
			if (this.active)
			{
				// Replays the stored button animations so the labelled buttons show their colour
				// again after reactivation.
				if (this.animNames != null)
				{
					for (int i = 0; i < 3; ++i)
					{
						if (this.animNames[i] != null)
						{
							this.buttonAnim[i].Play(this.animNames[i]);
						}
					}
				}
			}
		}

		public void PlaySound(SoundId se)
		{
			// Sounds are skipped while the audio manager is not ready.
			if (EngineSingleton<CriAudioManager>.Instance.IsReady)
			{
				EngineSingleton<CriAudioManager>.Instance.PlaySound(se, false);
			}
		}
	}
}
