/*
 * Drives one pre-battle boost toggle. Setup stores the item's id and price, and records which
 * boost ticket the player owns. Each click turns the item on or off. Turning it on either reserves
 * a ticket (only the label changes) or deducts coins or diamonds at once, and turning it off
 * refunds them. BattlePrepare.OnClickedItem can refuse the toggle, and then the charge is rolled
 * back. ConsumeStat records how the active item is paid, and Use later spends a reserved ticket.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Home
{
	public class BattlePrepareItem : MonoBehaviour
	{
		/// <summary>
		/// These values match the numbers OnClicked writes to ConsumeStat (1 coin, 2 ticket, 3
		/// diamond), so Use can cast ConsumeStat to this enum.
		/// </summary>
		private enum ConsumeType
		{
			None = 0,
			Coin,
			Ticket,
			Dia
		}

		private bool isReady;
		private BattlePrepare battlePrepare;
		private int id;
		private int price;
		/// <summary>
		/// Stays 0 when no ticket is owned; otherwise it is id + 1, which selects the BoostTicket
		/// counter that Use decrements.
		/// </summary>
		private int ticket;
		public Text text;
		public Image icon;
		public Animator anim;
		public Color consumeColor;

		private Color orgColor;

		/// <summary>
		/// Amount already deducted while the item is on, kept so that turning it off or a refused
		/// toggle refunds exactly that amount.
		/// </summary>
		private int consumeCoin;
		private int consumeDia;

		public bool HasTicket
		{
			get { return this.ticket > 0; }
		}

		public bool IsOn
		{
			get;
			private set;
		}

		public int ConsumeStat
		{
			get;
			private set;
		}

		private UITutorial tutorial;

		// Use this for initialization
		void Start()
		{
			// While a tutorial is running, the button is disabled and gets no listener, so the
			// item changes only through direct calls to OnClicked.
			tutorial = HomeScene.Instance.Tutorial;
			Button btn = this.GetComponentInChildren<Button>();
			if (btn != null)
			{
				if (tutorial == null)
				{
					btn.onClick.AddListener(() =>
					{
						this.OnClicked(false);
					});
				}
				else
				{
					btn.enabled = false;
				}
			}
			this.setAnim();
			// Lets OnEnable skip setAnim until Start has run.
			this.isReady = true;
		}

		public void Setup(
			BattlePrepare battlePrepare,
			int id,
			int price,
			Sprite spr
		)
		{
			this.battlePrepare = battlePrepare;
			this.id = id;
			this.price = price;

			PlayerData data = ResourceManager.PlayerData;
			// For example, id 2 with BoostTicket3 above 0 sets ticket to 3; without that ticket,
			// ticket keeps its previous value.
			switch (id)
			{
				case 0:
					if (data.BoostTicket1 > 0) this.ticket = 1;
					break;

				case 1:
					if (data.BoostTicket2 > 0) this.ticket = 2;
					break;

				case 2:
					if (data.BoostTicket3 > 0) this.ticket = 3;
					break;

				case 3:
					if (data.BoostTicket4 > 0) this.ticket = 4;
					break;

				default:
					this.ticket = 0;
					break;
			}

			this.Set(price, spr);
			orgColor = text.color;
		}

		public void Set(int price, Sprite spr)
		{
			this.price = price;

			text.text = price.ToString();
			icon.sprite = spr;

			// If the item is already on, the forced click turns it off and refunds whatever was
			// charged, even after the battle has started.
			if (IsOn)
			{
				OnClicked(true);
			}
		}

		public void Reset()
		{
			IsOn = false;
			this.setAnim();
		}

		void OnEnable()
		{
			if (!this.isReady)
			{
				return;
			}

			this.setAnim();
		}

		private void setAnim()
		{
			if (IsOn)
			{
				anim.Play("ON");
			}
			else
			{
				anim.Play("OFF");
			}
		}

		public void OnClicked(bool force)
		{
			// Once the battle has started, only forced calls from Set can change the state.
			if (battlePrepare.IsBattleStarted && !force)
			{
				return;
			}

			PlayerData data = ResourceManager.PlayerData;

			bool enable = true;
			bool redirect = false;
			int prevCoin = consumeCoin;
			int prevDia = consumeDia;

			// Turning on with a ticket spends nothing yet and only shows price - 1 in
			// consumeColor; otherwise IsCoinDia picks coins or diamonds, deducted now.
			if (!IsOn)
			{
				if (ticket > 0)
				{
					// チケット消費
					text.text = (price - 1).ToString();
					text.color = consumeColor;
				}
				else if (!battlePrepare.IsCoinDia)
				{
					// コイン消費
					if (data.Coins >= price)
					{
						consumeCoin = price;
						data.AddCoins(-consumeCoin);
					}
					else
					{
						enable = false;
					}
				}
				else
				{
					// ダイヤ消費
					if (data.TotalDiamonds >= price)
					{
						consumeDia = price;
						data.AddDiamonds(-consumeDia);
					}
					else
					{
						enable = false;
						// A diamond shortfall opens the purchase window instead of the buzzer.
						redirect = true;
					}
				}
			}
			else
			{
				if (ticket > 0)
				{
					// チケット返却
					text.text = price.ToString();
					text.color = orgColor;
				}
				else
				{
					if (consumeCoin > 0)
					{
						data.AddCoins(consumeCoin);
						consumeCoin = 0;
					}
					if (consumeDia > 0)
					{
						data.AddDiamonds(consumeDia);
						consumeDia = 0;
					}
				}
			}
			if (enable)
			{
				bool next = !IsOn;

				// If BattlePrepare refuses, the coin or diamond change made above is undone; e.g.
				// prevCoin 0 and consumeCoin 100 refunds 100, while a refused turn-off (prevCoin
				// 100, consumeCoin 0) charges 100 again.
				if (battlePrepare.OnClickedItem(id, next))
				{
					IsOn = next;
					this.setAnim();

					if (IsOn)
					{
						if (ticket > 0) ConsumeStat = 2;
						else ConsumeStat = battlePrepare.IsCoinDia ? 3 : 1;
					}
					else
					{
						ConsumeStat = 0;
					}

					battlePrepare.UpdateBoost(id);
				}
				else
				{
					if (consumeCoin != prevCoin)
					{
						data.AddCoins(consumeCoin - prevCoin);
						consumeCoin = prevCoin;
					}
					if (consumeDia != prevDia)
					{
						data.AddDiamonds(consumeDia - prevDia);
						consumeDia = prevDia;
					}
				}
			}
			else if (redirect)
			{
				// Only opens the purchase window for price and waits for it to close; the toggle
				// is not retried.
				StartCoroutine(this.lessDia());
			}
			else
			{
				HomeScene.PlaySound(SoundId.SE_0040_Buzzer);
			}
		}

		private IEnumerator lessDia()
		{
			yield return HomeScene.Instance.OpenPurchaseWindow(price);

			yield return new WaitUntil(() =>
			{
				return !HomeScene.Instance.IsOpenPurchaseWindow;
			});
		}

		/// <summary>
		/// Only the ticket case spends anything here, since coins and diamonds were deducted on the
		/// click. Returns true while the item is on.
		/// </summary>
		public bool Use()
		{
			PlayerData data = ResourceManager.PlayerData;

			switch ((ConsumeType)ConsumeStat)
			{
				case ConsumeType.Ticket:
					switch (ticket)
					{
						case 1:
							data.AddBoostTicket1(-1);
							break;

						case 2:
							data.AddBoostTicket2(-1);
							break;

						case 3:
							data.AddBoostTicket3(-1);
							break;

						case 4:
							data.AddBoostTicket4(-1);
							break;
					}
					break;

				default:
					break;
			}
			return ConsumeStat > 0;
		}
	}
}
