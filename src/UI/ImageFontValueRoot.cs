/*
 * Shows an integer as a row of digit images, counting up or down to a new value over time.
 * SetValue clamps the value to what the digit slots can show, then either applies it at once or
 * starts a coroutine that steps currentValue toward targetValue and redraws each step. UpdateValue
 * fills slots from the lowest digit up, puts a minus or plus sign in the first slot above the
 * number, hides the rest and can recenter them. A second coroutine moves the row toward a location
 * while fading it out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public class ImageFontValueRoot : EngineBehaviour
	{
		public ImageFontValueDigit[] DigitList;

		public bool ShowsPlusSign
		{
			get;
			set;
		}

		private int currentValue;
		private int targetValue;
		private int maxValue;
		private int minValue;
		private float transferTime;
		public Vector3 BaseLocation;
		public bool HideOnZero;

		public bool CenterAlignment;
		public float DigitSpace;

		private Vector3 animTargetLoc;
		private float animTime;
		private float elapsedTime;

		private RectTransform rectTransform;

		private int soundId;
		private bool hasStarted;

		private void Awake()
		{
			// Each non-null slot multiplies both bounds by ten; with three slots the range ends as
			// -99 to 999, one slot being kept for the minus sign. With no slots both bounds end at
			// zero.
			minValue = -1;
			maxValue = 1;
			for (int i = 0; i < this.DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					minValue *= 10;
					maxValue *= 10;
				}
			}
			if (minValue < -1)
			{
				minValue /= 10;
			}
			minValue++;
			maxValue--;
			rectTransform = gameObject.GetComponent<RectTransform>();
		}

		private void Start()
		{
			hasStarted = true;
			SetValue(targetValue, transferTime);
		}

		public int GetValue()
		{
			return targetValue;
		}

		public void SetValue(int value, float time)
		{
			transferTime = time;
			// Before Start only the target is stored; Start calls SetValue again with the stored
			// value and time.
			if (!hasStarted)
			{
				targetValue = value;
				return;
			}
			value = Mathf.Clamp(value, minValue, maxValue);
			targetValue = value;
			if (transferTime <= 0)
			{
				// A coroutine started by name is stopped by passing the same name.
				StopCoroutine("UpdateValuesRoutine");
				currentValue = targetValue;
			}
			else if (gameObject.activeInHierarchy == true)
			{
				// Coroutines can't run on an inactive object; OnEnable starts the count once the
				// object becomes active.
				StopCoroutine("UpdateValuesRoutine");
				StartCoroutine("UpdateValuesRoutine", transferTime);
			}

			this.UpdateValue();
		}

		private IEnumerator UpdateValuesRoutine(float time)
		{
			float elapsTime = 1f / 30f;
			int diff = Mathf.Abs(targetValue - currentValue);
			// The step aims to finish in about time seconds at 30 frames per second but is at
			// least 1: a difference of 300 over 1 second steps by 10 per frame.
			int rate = (int)(diff * (elapsTime / time));
			rate = Mathf.Clamp(rate, 1, diff);

			while (currentValue != targetValue)
			{
				int oldValue = currentValue;
				if (currentValue < targetValue)
				{
					// The clamp keeps the last step from passing the target.
					currentValue = Mathf.Clamp(currentValue + rate, currentValue, targetValue);
				}
				else
				{
					currentValue = Mathf.Clamp(currentValue - rate, targetValue, currentValue);
				}

				this.UpdateValue();

				yield return null;
			}
		}

		private void UpdateValue()
		{
			if (DigitList == null || DigitList.Length == 0)
			{
				return;
			}

			// 0のとき
			if (currentValue == 0)
			{
				// Zero shows a single 0 in the lowest slot, or nothing when HideOnZero is set.
				DigitList[0].gameObject.SetActive(!HideOnZero);
				DigitList[0].SetValue(0);

				for (int i = 1; i < DigitList.Length; i++)
				{
					if (DigitList[i] != null)
					{
						DigitList[i].gameObject.SetActive(false);
					}
				}
				return;
			}

			// Slot 0 is the ones digit and each later slot is ten times higher; threshold is
			// advanced before the check below, so threshold / BitVal is the current slot's place
			// value.
			int threshold = 1;
			int BitVal = 10;
			bool isMinus = (currentValue < 0);
			bool isPlus = (currentValue > 0 && ShowsPlusSign == true);
			for (int i = 0; i < DigitList.Length; i++)
			{
				int digitVal = Mathf.Abs(currentValue / threshold) % BitVal;
				threshold *= BitVal;

				if (DigitList[i] == null)
				{
					continue;
				}

				// A slot whose place value exceeds the magnitude takes the sign if one is still
				// pending, else it is hidden; -42 in four slots shows 2, 4, a minus, then nothing.
				if (threshold / BitVal > Mathf.Abs(currentValue))
				{
					if (isMinus)
					{
						DigitList[i].gameObject.SetActive(true);
						DigitList[i].SetMinus();
						isMinus = false;
					}
					else if (isPlus)
					{
						DigitList[i].gameObject.SetActive(true);
						DigitList[i].SetPlus();
						isPlus = false;
					}
					else
					{
						DigitList[i].gameObject.SetActive(false);
					}
				}
				else
				{
					DigitList[i].gameObject.SetActive(true);
					DigitList[i].SetValue(digitVal);
				}
			}


			if (CenterAlignment)
			{
				this.UpdateAlignement();
			}
		}

		private void UpdateAlignement()
		{
			int length = 0;
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] == null)
				{
					continue;
				}

				if (DigitList[i].gameObject.activeSelf == true)
				{
					length++;
				}
			}

			float defaultPos = 0;

			if (length > 1)
			{
				if (length % 2 == 0)
				{
					// Positions start at defaultPos and drop by DigitSpace for each shown slot,
					// lowest digit first, centering the row on zero: three slots with spacing 20
					// sit at 20, 0 and -20, two at 10 and -10.
					defaultPos = (length / 2) * DigitSpace - (DigitSpace / 2); 
				}
				else
				{
					defaultPos = (length / 2) * DigitSpace; 
				}
			}

			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] == null)
				{
					continue;
				}

				if(DigitList[i].gameObject.activeSelf == false)
				{
					continue;
				}
				Vector3 loc = DigitList[i].transform.localPosition;
				loc.x = defaultPos;
				DigitList[i].transform.localPosition = loc;
				defaultPos -= DigitSpace;
			}
		}

		public void SetColor(EFontValueColor color)
		{
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					DigitList[i].SetColor(color);
				}
			}
		}

		public void SetSpriteList(string name)
		{
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					DigitList[i].SetBaseSpriteList(name);
				}
			}
		}

		private void OnEnable()
		{
			if (currentValue != targetValue)
			{
				// Resumes a count left pending while the object was inactive.
				StartCoroutine("UpdateValuesRoutine", transferTime);
			}
		}

		public void PlayScaleAnim(float scale, float time, float delay = 0)
		{
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					DigitList[i].PlayScaleAnim(scale, time, delay);
				}
			}
		}

		public void PlayWaveScaleAnim(float scale, float time, float delay, float waveDelay)
		{
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					//順番にアニメーション
					float targetDelay = delay + (waveDelay * i);
					DigitList[i].PlayScaleAnim(scale, time, targetDelay);
				}
			}
		}

		public void SetPosition(Vector3 position)
		{
			if (rectTransform == null)
			{
				rectTransform = gameObject.GetComponent<RectTransform>();
			}
			rectTransform.localPosition = position;
			// Setting a position directly cancels any running move.
			StopCoroutine("UpdateTransAnim");
		}

		public void SetTransAnim(Vector3 newLocation, float time)
		{
			animTargetLoc = newLocation;
			animTime = time;
			elapsedTime = 0;
			StopCoroutine("UpdateTransAnim");
			StartCoroutine("UpdateTransAnim");
		}

		private IEnumerator UpdateTransAnim()
		{
			while (elapsedTime < animTime)
			{
				// 文字の座標更新
				Vector3 loc = rectTransform.localPosition;
				float rate = elapsedTime / animTime;
				// Lerps from the current position each frame, so the row slows as it nears the
				// target.
				loc = Vector3.Lerp(loc, animTargetLoc, rate);

				// 4割以降は消えて行く
				if (rate >= 0.4f)
				{
					// After 40% of the time alpha is 1 − (0.75 × rate + 0.4): 0.3 at rate 0.4,
					// reaching 0 at rate 0.8.
					rate *= 0.75f;
					SetAlpha(1f - (rate + 0.4f));
				}
				else
				{
					SetAlpha(1f);
				}

				// Advances by the engine's game delta time, not Time.deltaTime.
				elapsedTime += Engine.GameDeltaTime;
				rectTransform.localPosition = loc;
				yield return null;
			}
			rectTransform.localPosition = animTargetLoc;
			SetAlpha(0.0f);
		}

		public void SetAlpha(float target)
		{
			target = Mathf.Clamp(target, 0, 1);
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					DigitList[i].SetAlpha(target);
				}
			}
		}

		public bool IsAnimationDone()
		{
			// Also true before any move has been set, since both times start at zero.
			return elapsedTime >= animTime;
		}

		public override void BatchUpdate()
		{
			for (int i = 0; i < DigitList.Length; i++)
			{
				if (DigitList[i] != null)
				{
					DigitList[i].BatchUpdate();
				}
			}
		}

	}
}
