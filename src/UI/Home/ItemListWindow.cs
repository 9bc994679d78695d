/*
 * Builds a scrollable list of the player's held items and closes it with an animation when the
 * first button is pressed. Open runs the coroutine that creates one banner per item type with a
 * positive count: seven fixed ticket kinds first, then each gacha ticket that has not yet expired,
 * newest StartTime first. setupBanner is the single place that instantiates banners and records
 * them in bannerList. Close plays the OUT animation and destroys the window once it has finished.
 */
namespace UI.Home
{
	public class ItemListWindow : UnityEngine.MonoBehaviour
	{
		public UnityEngine.Transform bannerRoot;
		public UnityEngine.UI.Button[] buttons;
		public UnityEngine.Animator anim;
		public UnityEngine.GameObject bannerPrefab;
		/// <summary>
		/// Recreated on every open, so it only holds the banners built by the latest call to open.
		/// </summary>
		private System.Collections.Generic.List<ItemListBanner> bannerList;
		public void Open()
		{
			base.StartCoroutine(open());
		}

		private void Start()
		{

        }


		/// <summary>
		/// Runs entirely in its first step and ends with yield break; it is a coroutine only so
		/// that Open can start it.
		/// </summary>
		private System.Collections.IEnumerator open()
		{
			HomeScene.PlaySound(SoundId.SE_0050_Open, false);
			bannerList = new System.Collections.Generic.List<ItemListBanner>();
			setupBanner(RewardTypeId.SilverTicket, 0ul, ResourceManager.PlayerData.SilverTicket);
			setupBanner(RewardTypeId.LevelTicket, 0ul, ResourceManager.PlayerData.LevelTicket);
			setupBanner(RewardTypeId.SkillTicket, 0ul, ResourceManager.PlayerData.SkillTicket);
			setupBanner(RewardTypeId.BoostTicket1, 0ul, ResourceManager.PlayerData.BoostTicket1);
			setupBanner(RewardTypeId.BoostTicket2, 0ul, ResourceManager.PlayerData.BoostTicket2);
			setupBanner(RewardTypeId.BoostTicket3, 0ul, ResourceManager.PlayerData.BoostTicket3);
			setupBanner(RewardTypeId.BoostTicket4, 0ul, ResourceManager.PlayerData.BoostTicket4);
			// Expired gacha tickets are dropped here. A ticket whose EndTime equals the current
			// time is kept, because only a strictly later current time skips it.
			var array = AppClient.GetPlayerTicketAll();
			var unitList = new System.Collections.Generic.List<TicketSort>();
			for (int i = 0; i < array.Length; i++)
			{
				var info = ResourceManager.ItemDatabase.GetTicket(array[i].id);
				if (AppClient.CurrentDateTime.Ticks > info.EndTime.Ticks) continue;

				var tmp = new TicketSort();
				tmp.id = array[i].id;
				tmp.num = array[i].num;
				tmp.StartTime = info.StartTime;
				unitList.Add(tmp);

			}


			// The comparison is reversed (b against a), so the newest StartTime comes first. For
			// example, start times in March, January and May end up ordered May, March, January.
			unitList.Sort((a, b) => b.StartTime.CompareTo(a.StartTime));

			var count = unitList.Count;
			for (int i = 0; i < count; i++)
			{
				setupBanner(RewardTypeId.GachaTicket, (ulong)unitList[i].id, unitList[i].num);
			}

			for (int i = 0; i < buttons.Length; ++i)
			{
				// Copies the loop index so each listener keeps its own button index; capturing i
				// directly would give every button the final value of i.
				int id = i;
				buttons[i].onClick.AddListener(() =>
				{
					onClicked(id);
				});
			}

			yield break;
		}

		/// <summary>
		/// Carries a gacha ticket's id, held count and start time so the list can be sorted by
		/// StartTime before its banners are built.
		/// </summary>
		public class TicketSort { 

			public int id;
			public int num;

			public System.DateTime StartTime;

		}

		private void setupBanner(RewardTypeId type, ulong misc_id, int num)
		{
			// A count of zero or less creates no banner, so item types the player does not hold
			// never appear.
			if (0 < num)
			{
				var obj = UnityEngine.Object.Instantiate(bannerPrefab, bannerRoot, false);
				var banner = obj.GetComponent<ItemListBanner>();
				banner.Setup(type, misc_id, num);
				bannerList.Add(banner);
			}
		}

		private void Close()
		{
			base.StartCoroutine(close());
		}

		private System.Collections.IEnumerator close()
		{
			anim.Play("OUT");
			// Waits one frame so the Animator reports the OUT state rather than the previous one,
			// whose normalizedTime may already be 1 or more.
			yield return null;
			yield return new UnityEngine.WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
			UnityEngine.Object.Destroy(gameObject);
		}


		private void onClicked(int id)
		{
			// Only button index 0 is handled; clicks on any other button do nothing.
			switch (id)
			{
				case 0:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel, false);
					Close();
					break;
			}
		}
	}
}
