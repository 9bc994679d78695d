/*
 * Shows the purchase confirmation for one or several furniture items and records whether the
 * player confirmed. Open waits for Start to wire the buttons, then fills in the names, icon and
 * costs. A button or the back key plays the OUT animation and deactivates the object; callers
 * watch this through IsActive before reading Result.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

namespace UI.Home
{
	public class FurnitureShopDetail : MonoBehaviour
	{
		public Animator anim;
		public TextMeshProUGUI groupText;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI cateText;
        public TextMeshProUGUI sideText;
        public TextMeshProUGUI expText;
        public GameObject sideObj;
		public Transform iconRoot;
		public Image pointIcon;
		public Image ticketIcon;
		public TextMeshProUGUI[] pointText;
		public TextMeshProUGUI[] ticketText;
		public Sprite[] iconSprite;
		public Button[] buttons;

		void Start ()
		{
			for (int i = 0; i < buttons.Length; ++i) {
				// Copying i gives each listener its own index: button 0 confirms and button 1
				// cancels.
				int id = i;
				buttons [i].onClick.AddListener (() => onClicked (id));
			}
			isReady = true;
		}
		bool isReady;

		void Update ()
		{
			// The back key counts as cancel.
			if (AppClient.IsBackButton ())
				onClicked (1); 
		}

		public bool IsActive { get { return gameObject.activeSelf; } }

		public bool Result { get; private set; }

		public void Open (int[] items, int gold, int silver, int point)
		{
			StartCoroutine ( open (items, gold, silver, point));
		}

		IEnumerator open (int[] items, int gold, int silver, int point)
		{
			yield return new WaitUntil (() => isReady);

			// A single item shows its icon and details; several items show only a count text.
			if (items.Length == 1) {
				GameObject iconObj = HomeScene.Instance.GetCharacterIconObj ("FurnitureIcon");
				GameObject obj = Instantiate (iconObj, iconRoot, false);
				var itemIcon = obj.GetComponent<ItemIcon>();
				yield return itemIcon.Setup (items [0]);

                var itemInfo = ResourceManager.ItemDatabase.GetInfo(items[0]);
				groupText.text = itemInfo.SeriesText;
				nameText.text = itemInfo.Name;
				cateText.text = itemInfo.CategoryText;
                sideText.text = itemInfo.PlaceSideText;
                expText.text = itemInfo.MansionExp.ToString();
                // The side row is shown only for non-premium items that have placement text.
                sideObj.SetActive(!itemInfo.IsPremium && sideText.text.Length > 0);
            }
            else
            {
                nameText.text = string.Format(ResourceManager.TextDatabase.GetCommonText ("DecoMultiBuy"), items.Length);
				sideObj.SetActive (false);
            }

			var player = ResourceManager.PlayerData;
			pointText[0].text = player.ShoppingPoint.ToString ();
			// Costs are shown negated, as amounts subtracted from the balance shown beside them.
			pointText[1].text = (-point).ToString ();
			// The ticket row shows gold if any gold is due, otherwise silver. With neither, the
			// row's parent is hidden.
			if (gold > 0) {
				ticketIcon.sprite = iconSprite[0];
				ticketText[0].text = player.GoldTicket.ToString ();
				ticketText[1].text = (-gold).ToString ();
			} else if (silver > 0) {
				ticketIcon.sprite = iconSprite[1];
				ticketText[0].text = player.SilverTicket.ToString ();
				ticketText[1].text = (-silver).ToString ();	
			} else {
				ticketText[0].text = ticketText[1].text = 0.ToString ();
				ticketText[0].transform.parent.gameObject.SetActive (false);
			}
		}

		void onClicked (int id)
		{
			switch (id) {
			case 0:
				HomeScene.PlaySound (SoundId.SE_0010_OK);
				Result = true;
				break;
			case 1:
				HomeScene.PlaySound (SoundId.SE_0030_Cancel);
				Result = false;
				break;
			}
			StartCoroutine (close ());
		}

		IEnumerator close ()
		{
			anim.Play ("OUT");
			// The extra frame lets the animator enter OUT before normalizedTime is checked, so the
			// wait does not end on the previous state's finished time.
			yield return null;
			yield return new WaitUntil (() => anim.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1.0f);
			gameObject.SetActive (false);
		}
	}
}
