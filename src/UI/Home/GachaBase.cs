/*
 * Base gacha page whose busy flag and confirm and detail hooks do nothing unless overridden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class GachaBase : PageBase
	{
		public virtual bool IsBusy
		{
			get
			{
				return false;
			}
		}

		public Sprite[] priceIcon;

		public virtual void OpenConfirm(GachaInfo Info, GachaKindInfo kind) { }
		public virtual void OpenDetail(GachaInfo Info) { }
	}
}
