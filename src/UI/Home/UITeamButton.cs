/*
 * Shows the leader and sub character icons of the player's team on a button. Start runs a setup
 * coroutine that waits for the home scene and master data, then builds both icons from the
 * player's saved leader and sub IDs. After setup, SetTeamLeader and SetTeamSub only record the
 * wanted ID in cur_id. OnEnable rebuilds an icon only when that ID differs from org_id, the ID
 * last shown. coSetup keeps the setup enumerator so that a disable in the middle of setup, which
 * stops its coroutines, can be resumed from OnEnable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class UITeamButton : MonoBehaviour
	{
		public enum Team
		{
			Leader, Sub
		}
		public Transform[] iconRoot;
		/// <summary>
		/// Icon prefab fetched from the home scene; it is cloned once per team slot.
		/// </summary>
		GameObject iconObj = null;
		CharacterIcon[] teamIcon = null;
		ulong[] org_id;
		ulong[] cur_id;
		bool ready = false;

		IEnumerator coSetup = null;

		private void Start()
		{
			coSetup = setup();
			StartCoroutine(coSetup);
		}
		IEnumerator setup()
		{
			yield return new WaitUntil(() => HomeScene.Instance != null && HomeScene.Instance.IsReady);
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);
			iconObj = HomeScene.Instance.GetCharacterIconObj("CharacterIconS");
			teamIcon = new CharacterIcon[2];
			org_id = new ulong[2];
			cur_id = new ulong[] { ResourceManager.PlayerData.LeaderCharaID, ResourceManager.PlayerData.SubCharaID };
			SetTeamIcon(Team.Leader, cur_id[0]);
			SetTeamIcon(Team.Sub, cur_id[1]);
			ready = true;
			coSetup = null;
		}

		/// <summary>
		/// リーダー/サブユニットのアイコン表示
		/// </summary>
		public void SetTeamIcon(Team team, ulong unit_id)
		{
			StartCoroutine(setupTeamIcon(team, unit_id));
		}
		IEnumerator setupTeamIcon(Team team, ulong unit_id)
		{
			// The Team value is the slot index: Leader is 0 and Sub is 1, in teamIcon, org_id and
			// iconRoot alike.
			int n = (int)team;
			// The previous icon in this slot is destroyed before the new one is made, so each root
			// holds one icon.
			if (teamIcon[n] != null)
			{
				Destroy(teamIcon[n].gameObject, 0);
			}
			GameObject obj = Instantiate(iconObj, iconRoot[n], false);
			CharacterIcon icon = obj.GetComponent<CharacterIcon>();
			// org_id is written only after the icon's Setup finishes, so a rebuild cut short still
			// differs from cur_id and is retried on the next OnEnable.
			yield return icon.Setup(unit_id);
			icon.ActivateLevelText(false);
			Image img = obj.GetComponentInChildren<Image>();
			// The icon image does not take raycasts, so it does not catch pointer events aimed at
			// the button underneath.
			img.raycastTarget = false;
			org_id[n] = unit_id;
			teamIcon[n] = icon;
		}

		public void SetTeamLeader(ulong unit_id)
		{
			// Calls made before setup finishes are ignored, because cur_id does not exist yet.
			if (ready) { cur_id[0] = unit_id; }
		}
		public void SetTeamSub(ulong unit_id)
		{
			if (ready) { cur_id[1] = unit_id; }
		}
		private void OnEnable()
		{
			if (coSetup != null)
			{
				StartCoroutine(coSetup);
			}
			if (!ready) { return; }
			// Example: the leader was shown as 5 and SetTeamLeader(8) was called while hidden; on
			// enable, 8 != 5, so the leader icon is rebuilt and org_id[0] becomes 8.
			if (cur_id[0] != org_id[0]) { SetTeamIcon(Team.Leader, cur_id[0]); }
			if (cur_id[1] != org_id[1]) { SetTeamIcon(Team.Sub, cur_id[1]); }
		}
	}
}
