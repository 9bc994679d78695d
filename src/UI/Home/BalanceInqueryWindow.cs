#pragma warning disable 219
#pragma warning disable 414
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class BalanceInqueryWindow : CopyrightWindow
	{
		protected override void Start()
		{
			base.Start();

			var t1 = transform.Find("Root/Window/BG");
			if (t1 != null)
			{
				var player_data = ResourceManager.PlayerData;
				int diominds = player_data.Diamonds;
				int paid_diominds = player_data.PaidDiamonds;
				t1.Find("Compensation/Num").GetComponent<TextMeshProUGUI>().text = paid_diominds.ToString();
				t1.Find("FreeOfCharge/Num").GetComponent<TextMeshProUGUI>().text = diominds.ToString();
				// The total is the sum of both counts, e.g. 120 paid and 30 free diamonds show
				// 150.
				t1.Find("Total/Num").GetComponent<TextMeshProUGUI>().text = (paid_diominds + diominds).ToString();
			}
		}
	}
}
