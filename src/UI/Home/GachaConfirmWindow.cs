/*
 * Shows a confirmation popup before a gacha draw, with the banner, a description and the balance
 * before and after the draw for the currency it costs. The animator stays frozen at speed 0 from
 * Start until the open coroutine fills the labels, plays IN and sets the speed back to 1. A click
 * on button 0 or 1, or OnClickedBack, sets Result, plays a sound, removes the button listeners and
 * runs close. close plays OUT and deactivates the object once that state has finished, so callers
 * can poll IsActive and then read Result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UI.Home
{
	public class GachaConfirmWindow : MonoBehaviour
	{
		public Transform root;
		public Animator anim;

		public TextMeshProUGUI desc;
		public RawImage bannerImage;
		/// <summary>
		/// Index 0 shows the current balance and index 1 the balance after the draw; priceIcon
		/// pairs with them in the same way.
		/// </summary>
		public Text[] priceText;
		public Image[] priceIcon;

		public Sprite iconCoin;
		public Sprite iconDia;
		public Sprite iconTicket;
		public Button[] btn;
		public Button btnMovie;

		public TextMeshProUGUI stepText;

		private GachaInfo info = null;

		//========================================
		private int GetButtonId(string[] names, string name)
		{
			int len = names.Length;
			for(int i=0; i<len; i++) {
				if(names[i] == name) {
					return i;
				}
			}
			return -1;
		}


		public bool IsActive {
			get {
				return gameObject.activeSelf;
			} 
		}

		/// <summary>
		/// True after the confirm button (id 0), false after cancel or back; it is set before the
		/// close animation starts.
		/// </summary>
		public bool Result { get; private set; }

		//========================================
		private void Start()
		{
			for(int i=0; i<btn.Length; i++) {
				if(btn[i] != null) {
					// Copies the loop index so each lambda captures its own value; the shared loop
					// variable would equal btn.Length by the time a click arrives.
					int j = i;
					btn[i].onClick.AddListener(()=> { onClicked(j); });
				}
			}

			anim.speed = 0.0f;
		}

		private void onClicked(int id)
		{
			// Any id other than 0 or 1 leaves Result unchanged and plays no sound, but still
			// closes the window.
			switch(id) {
			case 0:
				Result = true;
				HomeScene.PlaySound(SoundId.SE_0010_OK);
				break;
			case 1:
				Result = false;
				HomeScene.PlaySound(SoundId.SE_0030_Cancel);
				break;
			}
			StartCoroutine(close());
			// Removing the listeners after the first click stops a second tap from starting
			// another close coroutine while OUT is playing.
			for(int i=0; i<btn.Length; i++) {
				if(btn[i] != null) {
					btn[i].onClick.RemoveAllListeners();
				}
			}
		}

		private void onClickedMovie()
		{
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			if(!string.IsNullOrEmpty(info.MovieUrl)) {
				Application.OpenURL(info.MovieURL);
			}
		}
		//========================================
		public void OnClickedBack()
		{
			// Back is handled as cancel, so Result becomes false.
			onClicked(1);
		}
		//========================================
		public void Open(GachaInfo info, GachaKindInfo kind)
		{
			this.info = info;

			StartCoroutine(open(info, kind));
		}

		IEnumerator open(GachaInfo info, GachaKindInfo kind)
		{
			yield return new WaitUntil(()=> anim != null);

			bannerImage.texture = info.BannerTexture;

			var textDatabase = ResourceManager.TextDatabase;
			var playerData = ResourceManager.PlayerData;

			// The step label is shown only for step-up gachas that carry user gacha data, and its
			// parent is switched on along with it.
			if(info.Type == GachaType.StepUp && stepText != null && info.u_gasha != null)
			{
				stepText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("StepUpGashaCurrent"), info.u_gasha.step);
				stepText.transform.parent.gameObject.SetActive(true);
			}

			switch(kind.kind) {
			case GachaKind.Ticket:
			case GachaKind.Ticket10:
				TicketInfo ticketInfo = ResourceManager.ItemDatabase.GetTicket(kind.id);
				desc.text = string.Format(textDatabase.GetCommonText("GachaConfirmTicket"), ticketInfo.Name);
				priceIcon[0].sprite = priceIcon[1].sprite = HomeScene.Instance.GetGachaTicketIcon(ticketInfo);
				var playerTicket = AppClient.GetPlayerTicket(kind.id);
				if(playerTicket != null) {
					int numPlayerTicket = playerTicket.num;
					priceText[0].text = numPlayerTicket.ToString();
					// With 12 tickets owned and kind.num 10, the labels read 12 and 2.
					priceText[1].text = (numPlayerTicket - kind.num).ToString();
				}
				else {
					// With no ticket record, both labels read 0.
					priceText[0].text = priceText[1].text = 0.ToString();
				}
				break;
			case GachaKind.Coin:
			case GachaKind.Coin10:
				desc.text = string.Format(textDatabase.GetCommonText("GachaConfirmCoins"), kind.num);
				priceIcon[0].sprite = priceIcon[1].sprite = iconCoin;
				priceText[0].text = playerData.Coins.ToString();
				priceText[1].text = (playerData.Coins - kind.num).ToString();
				break;
			case GachaKind.Dia:
			case GachaKind.Dia10:
				desc.text = string.Format(textDatabase.GetCommonText("GachaConfirmDiamonds"), kind.num);
				priceIcon[0].sprite = priceIcon[1].sprite = iconDia;
				// Free and paid diamonds count as one balance: 300 free plus 200 paid, at a cost
				// of 150, shows 500 and then 350.
				priceText[0].text = (playerData.Diamonds + playerData.PaidDiamonds).ToString();
				priceText[1].text = (playerData.Diamonds + playerData.PaidDiamonds - kind.num).ToString();
				break;
			case GachaKind.PaidDia:
			case GachaKind.PaidDia10:
				desc.text = string.Format(textDatabase.GetCommonText("GachaConfirmDiamonds"), kind.num);
				priceIcon[0].sprite = priceIcon[1].sprite = iconDia;
				// Paid-only draws count only the paid diamonds.
				priceText[0].text = playerData.PaidDiamonds.ToString();
				priceText[1].text = (playerData.PaidDiamonds - kind.num).ToString();
				break;
			// An unlisted kind shows the coin balance unchanged in both labels, with an empty
			// description, and the icons keep their previous sprites.
			default:
				desc.text = string.Empty;
				priceText[0].text = playerData.Coins.ToString();
				priceText[1].text = playerData.Coins.ToString();
				break;
			}

			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.Play("IN");
			anim.speed = 1.0f;

		}

		IEnumerator close()
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");
			while(true)
			{
				yield return null;

				var state = anim.GetCurrentAnimatorStateInfo(0);
				// The check comes after a one-frame yield so the animator has switched to OUT; a
				// normalizedTime of 1 or more means the clip has played through once.
				if(state.normalizedTime >= 1.0f)
				{
					break;
				}
			}

			gameObject.SetActive(false);
		}
	}
}
