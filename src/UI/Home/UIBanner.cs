/*
 * Rotates the home banner image, showing each banner for five seconds. The banner list and a
 * version counter are static, so every instance shares them; UpdateBanners and ResetBanners
 * replace the list and bump the version, and each instance restarts its rotation when it sees a
 * new version. A banner with no texture is skipped, and the image is hidden when none has one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	/// <summary>Home banner strip: shows the banners of the interval API in turn.</summary>
	public class UIBanner : MonoBehaviour
	{
		const float DISPLAY_TIME = 5f;

		static WebApiManager.M_Banner[] banners = new WebApiManager.M_Banner[0];
		static int version;

		public RawImage image;

		int shownVersion = -1;
		int index;
		float remain;

		public static void UpdateBanners(WebApiManager.M_Banner[] m_banner)
		{
			banners = m_banner ?? new WebApiManager.M_Banner[0];
			version++;
		}

		public static void ResetBanners()
		{
			banners = new WebApiManager.M_Banner[0];
			version++;
		}

		void Update()
		{
			if (shownVersion != version)
			{
				shownVersion = version;
				// An index of -1 with nothing left on the timer makes the first banner appear on
				// this frame.
				index = -1;
				remain = 0f;
			}
			remain -= Time.deltaTime;
			if (remain > 0f)
			{
				return;
			}
			remain = DISPLAY_TIME;
			Texture tex = null;
			// Tries each banner at most once: with three banners and the last index at 0, it tries
			// 1, then 2, then 0, and stops at the first with a texture.
			for (int i = 0; i < banners.Length && tex == null; i++)
			{
				index = (index + 1) % banners.Length;
				tex = EngineSingleton<AppClient>.Instance.GetHomeBanner(banners[index].banner_id);
			}
			if (image != null)
			{
				image.texture = tex;
				image.gameObject.SetActive(tex != null);
			}
		}
	}
}
