/*
 * Shifts the object's position against the device's tilt to make a parallax layer. Update reads a
 * target tilt from the gyroscope each frame, eases a smoothed tilt toward it, and offsets the
 * resting position by the smoothed tilt times depth. Nothing moves while the gyroscope is off, and
 * Activate switches it for the whole app.
 */
using UnityEngine;

public class LayerParallax : MonoBehaviour
{
	private static bool initialized = false;

	/// <summary>
	/// Index 0 is the smoothed tilt actually applied, index 1 the latest target read from the
	/// gyroscope.
	/// </summary>
	private Vector2[] tilt = null;
	/// <summary>
	/// Index 0 is the resting position captured in Start, index 1 the shifted position written each
	/// frame.
	/// </summary>
	private Vector3[] pos = null;

	private const float speed = 10f;
	private const float depth = 80f;

	
	public static void Activate(bool active)
	{
		if (SystemInfo.supportsGyroscope)
		{
			if (active)
			{
				if (!Input.gyro.enabled)
				{
					Input.gyro.enabled = true;
				}
			}
			else
			{
				if (Input.gyro.enabled)
				{
					Input.gyro.enabled = false;
				}
			}
		}
	}

	private void Awake()
	{
		// 起動時の設定を反映しておく
		LayerParallax.Activate(AppClient.AppOptions.ParallaxEffect);
	}

	private void Start()
	{
		if (tilt == null)
		{
			tilt = new Vector2[2];
			tilt[0] = tilt[1] = getTilt();
		}

		if (pos == null)
		{
			pos = new Vector3[]{ transform.position, transform.position };
		}
	}

	private void Update()
	{
		if (Input.gyro.enabled && tilt != null)
		{
			tilt[1] = getTilt();

			// Each axis moves toward the target by speed times frame time and snaps to it on
			// overshoot; at 60 fps that is about 0.17 per frame.
			if (tilt[1].x > tilt[0].x)
			{
				tilt[0].x += speed * Time.deltaTime;
				if (tilt[0].x > tilt[1].x)
				{
					tilt[0].x = tilt[1].x;
				}
			}
			else if (tilt[1].x < tilt[0].x)
			{
				tilt[0].x -= speed * Time.deltaTime;
				if (tilt[0].x < tilt[1].x)
				{
					tilt[0].x = tilt[1].x;
				}
			}

			if (tilt[1].y > tilt[0].y)
			{
				tilt[0].y += speed * Time.deltaTime;
				if (tilt[0].y > tilt[1].y)
				{
					tilt[0].y = tilt[1].y;
				}
			}
			else if (tilt[1].y < tilt[0].y)
			{
				tilt[0].y -= speed * Time.deltaTime;
				if (tilt[0].y < tilt[1].y)
				{
					tilt[0].y = tilt[1].y;
				}
			}

			// The offset is opposite to the tilt: a smoothed x tilt of 0.1 puts the object 8 units
			// left of its resting x.
			pos[1].x = pos[0].x + -tilt[0].x * depth;
			pos[1].y = pos[0].y + -tilt[0].y * depth;
			transform.position = pos[1];
		}
	}

	private Vector2 getTilt()
	{
		if (Input.gyro.enabled)
		{
			float q1 = Input.gyro.attitude.x;
			float q3 = Input.gyro.attitude.y;
			float q4 = Input.gyro.attitude.z;
			float q2 = Input.gyro.attitude.w;
			// x is an arcsine over pi, so it starts in [-0.5, 0.5]; y is atan2 over pi in [-1, 1],
			// and the next line shifts it by one across zero, so -0.2 becomes 0.8 and 0.3 becomes
			// -0.7.
			float x = Mathf.Asin (2*q2*q3 - 2*q1*q4) / Mathf.PI;
			float y = Mathf.Atan2( 2*q3*q4 + 2*q2*q1 , -q2*q2+q1*q1+q3*q3-q4*q4) / Mathf.PI;
			y += (y < 0f) ? 1 : -1;

			// 垂直じゃないときは補正かける
			float dick = 1f + (1f - Mathf.Abs(Input.gyro.gravity.z));
			// The factor runs from 1 when gravity lies fully on z to 2 when z gravity is zero, so
			// x ends between half and double its raw value before the clamp.
			x = x * dick * dick * 0.5f;

			if (x > 1f)
			{
				x = 1f;
			}
			else if (x < -1f)
			{
				x = -1f;
			}
			return new Vector2(x, y);
		}

		return Vector2.zero;
	}


}
