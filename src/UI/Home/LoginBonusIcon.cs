/*
 * Shows one day of a login bonus calendar: the day number, reward count, reward icon and a "got"
 * stamp. Setup decides whether the stamp is already shown from the bonus state, and leaves the
 * newest day hidden when a popup is pending. The owner can then run Get to animate that stamp in
 * and play its sound.
 */
namespace UI.Home
{
	public class LoginBonusIcon : UnityEngine.MonoBehaviour
	{
		public UnityEngine.UI.Image itemIcon;
		public TMPro.TextMeshProUGUI itemNum;
		public TMPro.TextMeshProUGUI dayText;
		public UnityEngine.GameObject getTag;
		public UnityEngine.Animator anim;
		private LoginBonusWindow loginBonusWindow;

		private void Start()
		{
		}

		public void Setup(LoginBonusWindow loginBonusWindow, LoginBonusInfo bonus, int idx)
		{
			this.loginBonusWindow = loginBonusWindow;
			var bonusReward = bonus.rewards[idx];
			var reward = ResourceManager.RewardDatabase.GetManagementReward(bonusReward.reward_management_id1);
			dayText.text = bonusReward.days_no.ToString();
			itemNum.text = ResourceManager.TextDatabase.GetCommonText("TimesPrefix") + reward.Num.ToString();
			HomeScene.Instance.SetRewardIcon(itemIcon, reward);
			// Indexes below login_cnt are days already claimed. For example, with login_cnt 3 and
			// pop_up_flag true, days 0 and 1 are stamped at once while day 2 stays hidden for Get
			// to animate.
			if (idx < bonus.state.login_cnt)
			{
				if (bonus.state.pop_up_flag == true && idx == bonus.state.login_cnt - 1)
				{
					getTag.SetActive(false);
				}
				else
				{
					getTag.SetActive(true);
					anim.Play("normal");
				}
			}
			else
			{
				getTag.SetActive(false);
			}
		}

		public System.Collections.IEnumerator Get()
		{
			getTag.SetActive(true);
			anim.Play("in");
			// Waits one frame so the state info refers to "in" before its normalizedTime is
			// checked.
			yield return null;
			yield return new UnityEngine.WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
			HomeScene.PlaySound(SoundId.SE_0110_LogInStamp, false);
		}
	}
}
