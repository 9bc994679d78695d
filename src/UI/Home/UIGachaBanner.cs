/*
 * Shows one gacha banner. Setup stores the gacha and its info, then Reset chooses up to two
 * payment options, fills the buy buttons, writes the end date and starts loadBanner. loadBanner
 * downloads the banner image and caches it by URL in a dictionary shared by all banner instances.
 * The announce, detail and movie handlers drop clicks while a dialog is open or the gacha is busy.
 * During the tutorial, Start hides the title, detail and info children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

namespace UI.Home
{
	public class UIGachaBanner : MonoBehaviour
	{
		public Button btnAnnounce;
		public Button btnContents;
		public Button btnMovie;
		public UIGachaButton[] btnBuy;
		public TextMeshProUGUI dateText;
		public RawImage bannerImage;
		GachaBase gacha;
		GachaInfo info;

		/// <summary>
		/// Static, so a texture fetched by one banner is reused by every other banner with the same
		/// URL; the first Awake creates it.
		/// </summary>
		static Dictionary<string, Texture> bannerTextures;

		private void Awake()
		{
			if (bannerTextures == null)
			{
				bannerTextures = new Dictionary<string, Texture>();
			}
		}

		// Use this for initialization
		void Start()
		{
			if (btnAnnounce != null)
			{
				btnAnnounce.onClick.AddListener(() => { onClickedAnnounce(); });
			}
			if (btnContents != null)
			{
				btnContents.onClick.AddListener(() => { onClickedContents(); });
			}

			// Only checks that a tutorial object exists, and requires HomeScene.Instance to be
			// non-null when Start runs.
			if (HomeScene.Instance.Tutorial != null)
			{
				Transform t = transform.Find("GachaTitle");
				if (t != null)
				{
					t.gameObject.SetActive(false);
				}
				t = transform.Find("GasyaDetail");
				if (t != null)
				{
					t.gameObject.SetActive(false);
				}
				t = transform.Find("Info");
				if (t != null)
				{
					t.gameObject.SetActive(false);
				}
				t = transform.Find("InfoBG");
				if (t != null)
				{
					t.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Must run before Reset or any click handler, since they all read info and gacha.
		/// </summary>
		public void Setup(GachaBase gacha, GachaInfo info)
		{
			this.gacha = gacha;
			this.info = info;
			if ((btnMovie != null) && (!string.IsNullOrEmpty(info.MovieUrl)))
			{
				btnMovie.gameObject.SetActive(true);
				btnMovie.onClick.AddListener(() => { onClickedMovie(); });
			}
			Reset();
		}

		public void Reset ()
		{
            // Every buy button starts hidden; only the slots chosen below are shown again.
            for (int i = 0; i < btnBuy.Length; i++)
            {
                btnBuy[i].SetActive(false);
            }

            // ステップアップガチャなら回数を更新する
            if (info.Type == GachaType.StepUp)
            {
                ResourceManager.GachaDatabase.UpdateStepUp(info);
            }

            // 使用チケット決定
            List<AppSettings.TicketList.Ticket> tickets = new List<AppSettings.TicketList.Ticket>();
            AppSettings.TicketList.Ticket ticket;
            // Ticket2 is tried first and Ticket1 only when none of Ticket2 is held, so the list
            // holds at most one ticket.
            ticket = AppClient.GetPlayerTicket(info.Ticket2.Id);
            if ((ticket != null) && (ticket.num > 0))
            {
                tickets.Add(ticket);
            }
            else
            {
                ticket = AppClient.GetPlayerTicket(info.Ticket1.Id);
                if ((ticket != null) && (ticket.num > 0))
                {
                    tickets.Add(ticket);
                }
            }
            var useTickets = tickets.Count > 0 ? tickets.ToArray() : null;

			// チケットで引ける数
			List<GachaKindInfo> kinds = new List<GachaKindInfo>();
			if ((useTickets != null) && (useTickets[0].num > 0))
			{
				var ticket2 = useTickets[0];
                // Costs come from the slot whose id matches the held ticket. Example: holding 12
                // with Num10 = 10 and Num = 1 adds Ticket10 then Ticket; holding 5 adds only
                // Ticket.
                if (ticket2.id == info.Ticket2.Id)
                {
                    if ((info.Ticket2.Num10 > 0) && (ticket2.num >= info.Ticket2.Num10))
                    {
                        kinds.Add(new GachaKindInfo(GachaKind.Ticket10, info.Ticket2.Num10, ticket2.id));
                    }
                    if ((info.Ticket2.Num > 0) && (ticket2.num >= info.Ticket2.Num))
                    {
                        kinds.Add(new GachaKindInfo(GachaKind.Ticket, info.Ticket2.Num, ticket2.id));
                    }
                }
                else
                {
                    if ((info.Ticket1.Num10 > 0) && (ticket2.num >= info.Ticket1.Num10))
                    {
                        kinds.Add(new GachaKindInfo(GachaKind.Ticket10, info.Ticket1.Num10, ticket2.id));
                    }
                    if ((info.Ticket1.Num > 0) && (ticket2.num >= info.Ticket1.Num))
                    {
                        kinds.Add(new GachaKindInfo(GachaKind.Ticket, info.Ticket1.Num, ticket2.id));
                    }
                }
            }

			// チケットで引けない場合
			if (kinds.Count == 0)
			{
				// 有償ダイヤ10連→有償ダイヤ1回→ダイヤ10連→ダイヤ1回→コイン10連→コイン1回
				if (info.PaidDia10 > 0)
				{
					// With no usable ticket, every price above zero is added in the order of the
					// comment above, and later only the first two are shown.
					kinds.Add(new GachaKindInfo(GachaKind.PaidDia10, info.PaidDia10));
				}
				if (info.PaidDia > 0)
				{
					kinds.Add(new GachaKindInfo(GachaKind.PaidDia, info.PaidDia));
				}
				if (info.Dia10 > 0)
				{
					kinds.Add(new GachaKindInfo(GachaKind.Dia10, info.Dia10));
				}
				if (info.Dia > 0)
				{
					kinds.Add(new GachaKindInfo(GachaKind.Dia, info.Dia));
				}
				if (info.Coin10 > 0)
				{
					kinds.Add(new GachaKindInfo(GachaKind.Coin10, info.Coin10));
				}
				if (info.Coin > 0)
				{
					kinds.Add(new GachaKindInfo(GachaKind.Coin, info.Coin));
				}
			}
			else if (kinds.Count == 1)
			{
				// With exactly one ticket option, at most one paid-diamond option is added as the
				// second choice. The 10-pull is preferred, and an option is added only when
				// PaidDiamonds is strictly greater than its price.
				var pd = ResourceManager.PlayerData;
				if ((info.PaidDia10 > 0) && (pd.PaidDiamonds > info.PaidDia10))
				{
					kinds.Add(new GachaKindInfo(GachaKind.PaidDia10, info.PaidDia10));
				}
				else if ((info.PaidDia > 0) && (pd.PaidDiamonds > info.PaidDia))
				{
					kinds.Add(new GachaKindInfo(GachaKind.PaidDia, info.PaidDia));
				}
			}

			int kindCount = kinds.Count;
			// A single option, or a banner with only one buy button, goes in slot 0 with the first
			// option. With no options, no button is shown.
			if ((kinds.Count == 1) || ((btnBuy.Length == 1) && (kinds.Count > 0)))
			{
				// 1
				int idx = 0;
				btnBuy[idx].SetActive(true);
				btnBuy[idx].Setup(gacha, info, kinds[idx]);
			}
			else if (1 < kinds.Count)
			{
				// 3、表示は2つまで
				if (kindCount > 2)
				{
					kindCount = 2;
				}
				for (int i = 0; i < kindCount; i++)
				{
                    // Several options go in slots 1 and 2, and slot 0 stays hidden. Example: three
                    // options and three buttons show the first two options in btnBuy[1] and
                    // btnBuy[2].
                    int idx = i + 1;
					if (idx < btnBuy.Length)
					{
						btnBuy[idx].SetActive(true);
						btnBuy[idx].Setup(gacha, info, kinds[i]);
					}
				}
			}

			// StartTime and EndTime are seconds added to AppClient.BaseUnixTime; only the end date
			// is shown, using the text database's GachaDateFormat.
			DateTime startDate = AppClient.BaseUnixTime + TimeSpan.FromSeconds(info.StartTime);
			DateTime endDate = AppClient.BaseUnixTime + TimeSpan.FromSeconds(info.EndTime);
            string format = ResourceManager.TextDatabase.GetCommonText("GachaDateFormat");
            if (dateText != null)
            {
                dateText.text = endDate.ToString(format);
            }

            // Cleared first, so a banner whose BannerFile is null ends up showing a null texture
            // instead of an older one.
            info.BannerTexture = null;
            StartCoroutine(loadBanner());
        }

        IEnumerator loadBanner()
        {
            if (info.BannerFile != null)
            {
                // Hidden while loading and shown again at the end with whatever texture was set.
                bannerImage.gameObject.SetActive(false);

                string url = info.BannerFile;
                Texture texture;
                if (!bannerTextures.TryGetValue(url, out texture))
                {
                    // リトライ
                    while (true)
                    {
                        // A failed request is disposed and a new one is sent at once, with no
                        // limit on attempts. The coroutine only moves past this loop after a
                        // download succeeds.
                        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
                        {
                            yield return www.SendWebRequest();

                            if (!www.isNetworkError && !www.isHttpError)
                            {
                                texture = DownloadHandlerTexture.GetContent(www);
                                bannerTextures.Add(url, texture);
                                break;
                            }
                        }
                    }
                }

                info.BannerTexture = texture;
            }

            bannerImage.texture = info.BannerTexture;
            bannerImage.gameObject.SetActive(true);
		}

		/// <summary>
		/// Passes the flag to every buy button, hidden ones included.
		/// </summary>
		public void EnableButton(bool enable)
		{
			for (int i = 0; i < btnBuy.Length; i++)
			{
				btnBuy[i].EnableButton(enable);
			}
		}

		void onClickedAnnounce()
		{
            // The three click handlers share this guard: while a dialog is open or gacha.IsBusy,
            // the click is dropped without a sound.
            if (EngineSingleton<AppClient>.Instance.IsDialogActive || gacha.IsBusy)
            {
                return;
            }
            HomeScene.PlaySound(SoundId.SE_0010_OK, false);

			if (!string.IsNullOrEmpty(info.NewsUrl))
			{
				HomeScene.Instance.OpenWebViewNews(info.NewsUrl, ResourceManager.TextDatabase.GetCommonText("MenuButtonAnnounce"));
			}
		}

		void onClickedContents()
		{
            if (EngineSingleton<AppClient>.Instance.IsDialogActive || gacha.IsBusy)
            {
                return;
            }
            HomeScene.PlaySound(SoundId.SE_0010_OK, false);

            gacha.OpenDetail(info);
		}

        /// <summary>
        /// The movie button is only made visible by Setup when MovieUrl is not empty.
        /// </summary>
        void onClickedMovie()
        {
            if (EngineSingleton<AppClient>.Instance.IsDialogActive || gacha.IsBusy)
            {
                return;
            }
            HomeScene.PlaySound(SoundId.SE_0010_OK, false);

            if (!string.IsNullOrEmpty(info.MovieUrl))
            {
                Application.OpenURL(info.MovieURL);
            }
        }
    }
}
