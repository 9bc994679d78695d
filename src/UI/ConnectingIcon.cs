/*
 * Keeps a connecting indicator visible by reference count. Each SetActive(true) adds one and shows
 * the object, and each SetActive(false) subtracts one, never going below zero, and hides the
 * object only when the count reaches zero.
 */
using UnityEngine;

namespace UI
{
	public class ConnectingIcon : MonoBehaviour
	{
		int refcnt = 0;

		public bool IsActive
		{
			get
			{
				return this.gameObject.activeSelf;
			}
		}

		public void SetActive(bool active)
		{
			if (active)
			{
				++this.refcnt;
			}
			else
			{
				--this.refcnt;
				if (this.refcnt < 0)
				{
					this.refcnt = 0;
				}
			}

			if (active)
			{
				if (!this.IsActive)
				{
					this.gameObject.SetActive(active);
				}
			}
			else
			{
				if (this.refcnt == 0)
				{
					if (this.IsActive)
					{
						this.gameObject.SetActive(active);
					}
				}
			}
		}
	}
}
