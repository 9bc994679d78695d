/*
 * Shows the player's coins in the header, counting up or down to each new amount. The counter is
 * built only once master data is ready, and until then Update and SetDirect do nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	/// <summary>Coin counter of the header.</summary>
	public class UICoin : MonoBehaviour
	{
		public Text text;
		UIDigits digits;

		IEnumerator Start()
		{
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);

			digits = new UIDigits(text, ResourceManager.PlayerData.Coins, "N0");
		}

		void Update()
		{
			if (digits != null)
			{
				// Any change in coins is counted over half a second.
				digits.Update(ResourceManager.PlayerData.Coins, 0.5f);
			}
		}

		public void SetDirect(int val)
		{
			if (digits != null)
			{
				digits.SetDirect(val);
			}
		}
	}
}
