/*
 * Shows the player's ShoppingPoint through UIDigits. setup waits for master data before creating
 * it, then Update passes the current value each frame. If the object is disabled mid-wait,
 * OnEnable resumes the same coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class UIPoint : MonoBehaviour
	{
		public Text text;
		UIDigits digits;
		IEnumerator coSetup;

		// Use this for initialization
		void Start()
		{
			coSetup = setup();
			StartCoroutine(coSetup);
		}

		private void OnEnable()
		{
			if (coSetup != null)
			{
				StartCoroutine(coSetup);
			}
		}

		IEnumerator setup()
		{
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);

			digits = new UIDigits(text, ResourceManager.PlayerData.ShoppingPoint, "N0");

			coSetup = null;
		}

		// Update is called once per frame
		void Update()
		{
			// coSetup becomes null only when setup has finished, so Update does nothing before
			// then.
			if ((coSetup == null) && (digits != null))
			{
				digits.Update(ResourceManager.PlayerData.ShoppingPoint, 0.5f);
			}
		}

		public void SetDirect(int val)
		{
			// Requires setup to have finished, since digits is null until then.
			digits.SetDirect(val);
		}
	}
}
