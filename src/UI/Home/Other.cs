#pragma warning disable 219
#pragma warning disable 414
#pragma warning disable 168
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class Other : PageBase
	{
		public TextMeshProUGUI[] labels;

		public GameObject transferAttentionWindowPrefab;
		TransferAttentionWindow transferAttentionWindow = null;

		public GameObject transferSelectWindowPrefab;
		TransferSelectWindow transferSelectWindow = null;

		public GameObject transferCodeWindowPrefab;
		TransferCodeWindow transferCodeWindow = null;

		public GameObject copyrightWindowPrefab;
		CopyrightWindow copyrightWindow = null;

		public GameObject balanceInqueryWindowPrefab;
		BalanceInqueryWindow balanceInqueryWindow = null;

		public GameObject purchaseLimitWindowPrefab;
		PurchaseLimitWindow purchaseLimitWindow = null;

		public GameObject contactUsWindowPrefab;
		ContactUsWindow contactUsWindow = null;

		string[] buttonNames = new string[]{
			"PassingCode.Button",
			"TermsOfService.Button",
			"PrivacyPolicy.Button",
			"Copyright.Button",
			"FundSettlement.Button",
			"SpecificCommercialTransactions.Button",
			"CheckBalance.Button",
			"PurchaseLimit.Button",
			"ContactUs.Button",
		};

		string[] labelNames = new string[]{
			"OptionalMenuButtonTransferCode",
			"OptionalMenuButtonTermsOfService",
			"OptionalMenuButtonPrivacyPolicy",
			"OptionalMenuButtonCopyRight",
			"OptionalMenuButtonSettlementLaw",
			"OptionalMenuButtonSCTLaw",
			"OptionalMenuButtonConfirmResouce",
			"OptionalMenuButtonAgePurchaseLimits",
			"OptionalMenuButtonContactUs",
		};

		enum ButtonId
		{
			PassingCode,
			TermsOfService,
			PrivacyPolicy,
			Copyright,
			FundSettlement,
			SpecificCommercialTransactions,
			CheckBalance,
			PurchaseLimit,
			ContactUs,
		};

		public static Other Instance { get; private set; }

		void Start()
		{
			if (Instance == null)
				Instance = this;

			var text_db = ResourceManager.TextDatabase;
			for (int i = 0; i < labels.Length; ++i)
				labels[i].text = text_db.GetCommonText(labelNames[i]);

			var buttons = GetComponentsInChildren<Button>();
			for (int i = 0; i < buttons.Length; ++i)
			{
				if (buttons[i] != null)
				{
					var button_name = buttons[i].transform.parent.name + "." + buttons[i].name;
					ButtonId id = (ButtonId)GetButtonId( buttonNames, button_name );
					if (id >= ButtonId.PassingCode)
					{
						var text = buttons[i].GetComponentInChildren<TextMeshProUGUI>();
						buttons[i].onClick.AddListener(() => onClicked(id, text.text));
					}
				}
			}
		}

		void OnDestroy()
		{
			Instance = null;
		}

		public override void OnClicked(HomeScene.ButtonId id)
		{
			if (HomeScene.Instance.IsOpenWebView)
				return;

			switch (id)
			{
				case HomeScene.ButtonId.Back:
					if (transferCodeWindow != null)
						transferCodeWindow.Close(0);
					else if (transferSelectWindow != null)
						transferSelectWindow.Close(0);
					else if (transferAttentionWindow != null)
					{
					}
					else if (copyrightWindow != null)
						copyrightWindow.Close();
					else if (balanceInqueryWindow != null)
						balanceInqueryWindow.Close();
					else if (purchaseLimitWindow != null)
						purchaseLimitWindow.Close();
					else if (contactUsWindow != null)
					{
					}
					else
						Selected = Previous;
					break;
			}
		}

		void onClicked(ButtonId id, string text)
		{
			HomeScene.PlaySound(SoundId.SE_0010_OK);

			string url = null;
			switch (id)
			{
				case ButtonId.PassingCode:
					OpenTransferAttentionWindow();
					break;

				case ButtonId.TermsOfService:
					url = "https://legal.example/terms/nejp";
					break;
				case ButtonId.PrivacyPolicy:
					url = "https://legal.example/privacy/jp";
					break;
				case ButtonId.Copyright:
					OpenCopyrightWindow(text);
					break;

				case ButtonId.FundSettlement:
					url = PaymentServicesActURL;
					break;
				case ButtonId.SpecificCommercialTransactions:
					url = SpecifiedCommercialTransactionsActURL;
					break;
				case ButtonId.CheckBalance:
					OpenBalanceInqueryWindow(text);
					break;
				case ButtonId.PurchaseLimit:
					OpenPurchaseLimitWindow(text);
					break;
				case ButtonId.ContactUs:
					OpenContactUsWindow();
					break;
			}

			if (url != null)
				HomeScene.Instance.OpenWebViewWindow(url, text);
		}

		public static string PaymentServicesActURL { get { return AssetBundleManager.AssetBundleURL + string.Format("html/PaymentServicesAct{0}.html", suffix); } }
		public static string SpecifiedCommercialTransactionsActURL { get { return AssetBundleManager.AssetBundleURL + string.Format("html/SpecifiedCommercialTransactionsAct{0}.html", suffix); } }
		static string suffix {
			get {
#if UNITY_IOS
				return "_ios";
#else
				return "_aos";
#endif
			}
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Common_Back:
					CloseTransferAttentionWindow();
					break;
				case EButtonID.Common_Window_Ok:
				case EButtonID.Title_CopyID:
					if (contactUsWindow != null)
					{
						HomeScene.PlaySound(SoundId.SE_0010_OK);
						contactUsWindow.ButtonClicked(buttonPressed);
					}
					break;
				case EButtonID.Common_Window_Cancel:
					if (contactUsWindow != null)
					{
						HomeScene.PlaySound(SoundId.SE_0030_Cancel);
						CloseContactUsWindow();
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// 引継ぎコ0ド注意
		/// </summary>
		void OpenTransferAttentionWindow()
		{
			var obj = Instantiate(transferAttentionWindowPrefab, transform, false);
			RegisterButtons(gameObject);

			var web = obj.GetComponent<TitleWebViewWindow>();
			if (web != null)
				web.enabled = false;

			transferAttentionWindow = obj.AddComponent<TransferAttentionWindow>();
		}

		void CloseTransferAttentionWindow()
		{
			if (transferAttentionWindow == null)
				return;

			HomeScene.PlaySound(SoundId.SE_0010_OK);
			transferAttentionWindow.Close();
		}

		/// <summary>
		/// 引継ぎ・ID連携
		/// </summary>
		public void OpenTransferSelectWindow()
		{
			var obj = Instantiate(transferSelectWindowPrefab, transform, false);
			RegisterButtons(gameObject);

			var web = obj.GetComponent<TakeOverDataWindow>();
			if (web != null)
				web.enabled = false;

			transferSelectWindow = obj.AddComponent<TransferSelectWindow>();
		}

		/// <summary>
		/// 引継ぎコ0ド発行・引継ぎの開始
		/// </summary>
		public void OpenTransferCodeWindow()
		{
			var obj = Instantiate(transferCodeWindowPrefab, transform, false);

			var web = obj.GetComponent<TitleWebViewWindow>();
			if (web != null)
				web.enabled = false;

			transferCodeWindow = obj.AddComponent<TransferCodeWindow>();
		}

		void OpenCopyrightWindow(string title)
		{
			var obj = Instantiate(copyrightWindowPrefab, transform, false);
			copyrightWindow = obj.AddComponent<CopyrightWindow>();
			copyrightWindow.SetTitle( title );
		}

		void CloseCopyrightWindow()
		{
			if (copyrightWindow == null)
				return;

			copyrightWindow.Close();
		}

		void OpenBalanceInqueryWindow(string title)
		{
			var obj = Instantiate(balanceInqueryWindowPrefab, transform, false);
			balanceInqueryWindow = obj.AddComponent<BalanceInqueryWindow>();
			balanceInqueryWindow.SetTitle(title);
		}

		void CloseBalanceInqueryWindow()
		{
			if (balanceInqueryWindow == null)
				return;

			balanceInqueryWindow.Close();
		}

		void OpenPurchaseLimitWindow(string title)
		{
			var obj = Instantiate(purchaseLimitWindowPrefab, transform, false);
			purchaseLimitWindow = obj.AddComponent<PurchaseLimitWindow>();
			purchaseLimitWindow.SetTitle(title);
		}

		void ClosePurchaseLimitnWindow()
		{
			if (purchaseLimitWindow == null)
				return;
			purchaseLimitWindow.Close();
		}

		void OpenContactUsWindow()
		{
			var obj = Instantiate(contactUsWindowPrefab, transform, false);
			RegisterButtons(gameObject);
			contactUsWindow = obj.GetComponent<ContactUsWindow>();
			StartCoroutine(openContactUsWindow());
		}

		IEnumerator openContactUsWindow()
		{
			yield return new WaitUntil(() => contactUsWindow.gameObject.activeSelf == false);
			contactUsWindow.ShowWindow();
		}

		void CloseContactUsWindow()
		{
			if (contactUsWindow == null)
				return;

			StartCoroutine(contactUsWindow.CloseWindow(true));
		}
	}
}
