/*
 * Collects the home screen footer's buttons and exposes calls that enable, show or hide them. Most
 * calls act on a serialized GameObject in one of three ways: they toggle its Button component,
 * toggle its children, or set the object itself active. Team and guest calls are passed on to
 * their own components. The bene helper is added in Start, so ActivateBeneButton needs Start to
 * have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home {
	public class UIFooter : MonoBehaviour {
		public UITeamButton team;
		public UIGuestButton guest;
		public UIButton makeoverButton;

		public Animator charaChangeButtonAnim;

		public GameObject backButton;
		public GameObject battleButton;
		public GameObject battleStartButton;
		public GameObject transactionButton;
		public GameObject charachangeButton;
		public GameObject favoriteButton;
		public GameObject profileButton;
		public GameObject beneObject;
		UIBene bene;

		public TextMeshProUGUI textFriendNum;
		public TextMeshProUGUI[] textUnitNum;
		public TextMeshProUGUI textSortButton;

		void Start() {
			bene = beneObject.AddComponent<UIBene>();
		}

		public void SetTeamLeader( ulong unit_id ) {
			if ( team != null ) {
				team.SetTeamLeader( unit_id );
			}
		}

		public void SetTeamSub( ulong unit_id ) {
			if ( team != null ) {
				team.SetTeamSub( unit_id );
			}
		}

		public void EnableMakeoverButton( bool enable ) {
			makeoverButton.SetEnabled( enable );
		}

		/// <summary>
		/// With visible true, the Button follows enable. The children always follow visible, so
		/// visible false hides them and leaves the Button's enabled state unchanged.
		/// </summary>
		public void EnableBackButton( bool enable, bool visible = true ) {
			if ( backButton != null ) {
				if ( visible ) {
					var btn = backButton.GetComponent<Button>();
					if ( btn != null ) {
						btn.enabled = enable;
					}
				}
				var tf = backButton.transform;
				for ( int i = 0; i < tf.childCount; i++ ) {
					tf.GetChild( i ).gameObject.SetActive( visible );
				}
			}
		}

		public void EnableBattleButton( bool enable ) {
			if ( battleButton != null ) {
				var btn = battleButton.GetComponent<Button>();
				if ( btn != null ) {
					btn.enabled = enable;
				}
			}
		}

		public void EnableBattleStartButton( bool enable ) {
			if ( battleStartButton != null ) {
				// The Button is looked up among the children, while the Animator on the root is
				// paused or resumed along with it.
				var btn = battleStartButton.GetComponentInChildren<Button>();
				if ( btn != null ) {
					btn.enabled = enable;
				}
				var anim = battleStartButton.GetComponent<Animator>();
				if ( anim != null ) {
					anim.enabled = enable;
				}
			}
		}

		public void EnableTransactionButton( bool enable, bool visible = true ) {
			if ( transactionButton != null ) {
				// Unlike EnableBackButton, this only hides the children. Visible true changes just
				// the Button and never shows hidden children again.
				if ( visible ) {
					var btn = transactionButton.GetComponent<Button>();
					if ( btn != null ) {
						btn.enabled = enable;
					}
				} else {
					var tf = transactionButton.transform;
					for ( int i = 0; i < tf.childCount; i++ ) {
						tf.GetChild( i ).gameObject.SetActive( false );
					}
				}
			}
		}

		public void EnableCharaChangeButton( bool enable ) {
			charachangeButton.SetActive( enable );
		}

		public void EnableFavoriteButton( bool enable ) {
			favoriteButton.SetActive( enable );
		}

		public void ActivateProfileButton( bool active ) {
			var tf = profileButton.transform;
			for ( int i = 0; i < tf.childCount; i++ ) {
				var go = tf.GetChild( i ).gameObject;
				go.SetActive( active );
			}
		}

		public void ActivateBeneButton( bool active ) {
			bene.Activate( active );
		}

		public bool IsActivateGuestButton { get { return guest.IsActive; } }
		public void ActivateGuestButton( ulong unit_id ) {
			// The icon is set only when the guest object itself is active.
			if ( guest.gameObject.activeSelf ) {
				guest.SetIcon( unit_id );
			}
		}
	}
}
