/*
 * Keeps a number shown in a Text and moves it in a straight line from its shown value to a new
 * target. Update has to be called every frame; SetDirect jumps at once, and SetValue is a
 * coroutine that counts for one second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	/// <summary>Number shown in a Text that counts towards its new value.</summary>
	public class UIDigits
	{
		private const float COUNT_TIME = 1f;

		private Text text;
		private string format;
		private double current;
		private double from;
		private double target;
		private float time;
		private float duration;

		public UIDigits(Text text, double value, string format = null)
		{
			this.text = text;
			this.format = format;
			SetDirect(value);
		}

		public bool IsCounting { get { return current != target; } }

		public void SetDirect(double value)
		{
			current = from = target = value;
			time = duration = 0f;
			show();
		}

		/// <summary>Counts towards value over duration seconds; call every frame.</summary>
		public void Update(double value, float duration)
		{
			if (value != target)
			{
				// A new target starts from the value shown now, so a change in the middle of a
				// count goes on from where it was.
				from = current;
				target = value;
				time = 0f;
				this.duration = duration;
			}
			if (current == target)
			{
				return;
			}
			time += Time.deltaTime;
			// From 100 to 200 over 0.5 seconds, at 0.25 seconds the value is 150; a duration of 0
			// jumps straight to the target.
			current = (time >= this.duration) ? target : from + (target - from) * (time / this.duration);
			show();
		}

		public IEnumerator SetValue(double value)
		{
			// The loop runs Update at least once, so a new target is applied even if nothing is
			// counting yet.
			do
			{
				Update(value, COUNT_TIME);
				yield return null;
			} while (IsCounting);
		}

		private void show()
		{
			if (text == null)
			{
				return;
			}
			// Rounds to the nearest whole number before formatting.
			long v = (long)System.Math.Round(current);
			text.text = string.IsNullOrEmpty(format) ? v.ToString() : v.ToString(format);
		}
	}
}
