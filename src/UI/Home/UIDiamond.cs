/*
 * Shows the player's total diamonds through a UIDigits helper that is built only after master data
 * is ready, and lets callers toggle the plus button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

namespace UI.Home {
	public class UIDiamond : MonoBehaviour {
		public Text text;
		public Button plusButton;

		UIDigits digits;

		IEnumerator Start() {
			yield return new WaitUntil( () => ResourceManager.IsMasterDataReady );

			digits = new UIDigits( text, ResourceManager.PlayerData.TotalDiamonds, "N0" );
		}
		void Update() {
			if ( digits != null ) digits.Update( ResourceManager.PlayerData.TotalDiamonds, 0.5f );
		}
		public void EnablePlusButton( bool enable ) {
			this.plusButton.enabled = enable;
		}
	}
}
