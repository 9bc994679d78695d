/*
 * Shows a rate from 0 to 1 as a gauge. XScale and YScale scale this RectTransform on one axis, and
 * Radial sets the Image fillAmount. SetGaugeRate clamps the rate, stores it in CurrentRate and
 * fetches the transform or image it needs only on first use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class CommonGauge : EngineBehaviour
	{
		public enum EGaugeType
		{
			XScale,
			YScale,
			Radial,
		}

		public EGaugeType GaugeType = EGaugeType.XScale;

		public float CurrentRate { get; private set; }

		private RectTransform trans;

		private Image fillImage;

		void Awake()
		{
		}

		private void GetTrans()
		{
			if (this.trans == null)
			{
				this.trans = this.transform as RectTransform;
			}
		}

		private void GetImage()
		{
			if (this.fillImage == null)
			{
				this.fillImage = this.GetComponent<Image>();
			}
		}

		public void SetGaugeRate(float rate)
		{
			// For example, 1.3 becomes 1 and -0.2 becomes 0 before it is stored or shown.
			rate = Mathf.Clamp(rate, 0.0f, 1.0f);

			this.CurrentRate = rate;

			switch (this.GaugeType)
			{
				case EGaugeType.XScale:
					{
						this.GetTrans();
						// The other axes keep their current scale, so only the gauge axis changes.
						this.trans.localScale = new Vector3(rate, this.trans.localScale.y, this.trans.localScale.z);
					}
					break;
				case EGaugeType.YScale:
					{
						this.GetTrans();
						this.trans.localScale = new Vector3(this.trans.localScale.x, rate, this.trans.localScale.z);
					}
					break;
				case EGaugeType.Radial:
					{
						this.GetImage();
						this.fillImage.fillAmount = rate;
					}
					break;
			}
		}
	}
}
