/*
 * Draw button of one gacha kind: Setup stores the gacha, its info and the kind, and shows the
 * price with a matching icon. A click asks the gacha to open its confirm window for this kind,
 * unless the gacha is not set yet or is busy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	/// <summary>Draw button of a gacha banner: shows the price and opens the confirm window.</summary>
	public class UIGachaButton : MonoBehaviour
	{
		public Button button;
		public Image priceIcon;
		public TextMeshProUGUI priceText;

		GachaBase gacha;
		GachaInfo info;
		GachaKindInfo kind;

		void Start()
		{
			if (button == null)
			{
				button = GetComponentInChildren<Button>(true);
			}
			if (button != null)
			{
				button.onClick.AddListener(() => { onClicked(); });
			}
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void Setup(GachaBase gacha, GachaInfo info, GachaKindInfo kind)
		{
			this.gacha = gacha;
			this.info = info;
			this.kind = kind;

			if (priceText != null)
			{
				priceText.text = kind.num.ToString("N0");
			}
			if (priceIcon != null)
			{
				// Ticket kinds show the icon of their own ticket item.
				if (kind.kind == GachaKind.Ticket || kind.kind == GachaKind.Ticket10)
				{
					// Other kinds use the gacha's icon list, indexed by the kind's value halved
					// with integer division: values 2 and 3 both use icon 1.
					priceIcon.sprite = HomeScene.Instance.GetGachaTicketIcon(ResourceManager.ItemDatabase.GetTicket(kind.id));
				}
				else if (gacha.priceIcon != null && (int)kind.kind / 2 < gacha.priceIcon.Length)
				{
					// Coin, Dia and PaidDia come in pairs (x1, x10)
					priceIcon.sprite = gacha.priceIcon[(int)kind.kind / 2];
				}
			}
		}

		public void EnableButton(bool enable)
		{
			if (button != null)
			{
				// Turns off the Button component rather than interactable, so clicks stop without
				// the greyed look.
				button.enabled = enable;
			}
		}

		void onClicked()
		{
			if (gacha == null || gacha.IsBusy)
			{
				return;
			}
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			gacha.OpenConfirm(info, kind);
		}
	}
}
