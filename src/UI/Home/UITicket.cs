/*
 * Shows the player's silver tickets, gold tickets and shopping points in three text fields. A
 * setup coroutine waits for master data, then wraps each of text[0..2] in a UIDigits with the "N0"
 * number format. Each frame, Update passes the current values to those wrappers with 0.5f. coSetup
 * lets OnEnable resume a setup stopped by a disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class UITicket : MonoBehaviour
	{
		public Text[] text;
		UIDigits[] digits;

		IEnumerator coSetup = null;

		private void Start()
		{
			coSetup = setup();
			StartCoroutine(coSetup);
		}
		private void OnEnable()
		{
			if (coSetup != null)
			{
				StartCoroutine(coSetup);
			}
		}
		IEnumerator setup()
		{
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);
			// The digits array matches text.Length, but indices 0 to 2 are filled, so text needs
			// at least three entries.
			digits = new UIDigits[text.Length];
			digits[0] = new UIDigits(text[0], ResourceManager.PlayerData.SilverTicket, "N0");
			digits[1] = new UIDigits(text[1], ResourceManager.PlayerData.GoldTicket, "N0");
			digits[2] = new UIDigits(text[2], ResourceManager.PlayerData.ShoppingPoint, "N0");
			coSetup = null;
		}

		void Update()
		{
			// Update does nothing until setup has finished and the wrappers exist.
			if ((coSetup == null) && (digits != null))
			{
				digits[0].Update(ResourceManager.PlayerData.SilverTicket, 0.5f);
				digits[1].Update(ResourceManager.PlayerData.GoldTicket, 0.5f);
				digits[2].Update(ResourceManager.PlayerData.ShoppingPoint, 0.5f);
			}
		}
	}
}
