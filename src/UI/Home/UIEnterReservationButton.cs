/*
 * Shows how many reservation slots are filled and plays the button's ON or OFF animation.
 * UpdateCount tallies the non-zero entries of a reserved array into a pending count. While the
 * button is active, Update copies that count to the shown count and rebuilds the text once master
 * data is ready.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home {
	public class UIEnterReservationButton : MonoBehaviour {

		public Animator anim;
		public Button button;
		public TextMeshProUGUI text;

		public bool IsActive { get { return button.gameObject.activeInHierarchy; } }
		public bool IsEnable { get; private set; }

		//--------------------------------------------------
		//--------------------------------------------------
		public void SetActive( bool active ) {
			button.gameObject.SetActive( active );
		}

		public void SetEnable( bool enable ) {
			anim.Play( enable ? "ON" : "OFF" );
			IsEnable = enable;
		}

		int[] reservedCount;

		//--------------------------------------------------
		void Awake() {
			// Index 0 is the shown count and index 1 the latest tally. Starting at -1 forces one
			// text refresh even when the first tally is 0.
			reservedCount = new int[] { -1, 0 };
		}
		void Start() {
			SetEnable( false );
		}
		void Update() {
			if ( IsActive ) {
				if ( reservedCount[0] != reservedCount[1] ) {
					reservedCount[0] = reservedCount[1];
					StartCoroutine( setupText() );
				}
			}
		}

		public int UpdateCount( ulong[] reserved ) {
			var count = 0;
			for ( int len = reserved.Length, i = 0; i < len; i++ ) {
				if ( reserved[i] > 0ul ) {
					count++;
				}
			}
			if ( reservedCount[1] != count ) {
				reservedCount[1] = count;
			}
			return count;
		}
		IEnumerator setupText() {
			yield return new WaitUntil( () => ResourceManager.IsMasterDataReady );

			text.text = string.Format( ResourceManager.TextDatabase.GetCommonText( "EnterReservationNum" ), reservedCount[0], 6 );
		}
	}
}
