// Stands in for Unity's input and device (Input, Touch, TouchPhase, KeyCode, Gyroscope, Screen, SystemInfo, Handheld): no touch or key unless a caller feeds touches; a 1080x1920 portrait screen.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		internal Gyroscope()
		{
		}

		public bool enabled { get; set; }

		public Quaternion attitude
		{
			get { return Quaternion.identity; }
		}

		public Vector3 gravity
		{
			get { return new Vector3(0f, -1f, 0f); }
		}
	}

	public static class Input
	{
		private static Touch[] s_Touches = new Touch[0];
		private static Vector3 s_MousePosition;
		private static readonly Gyroscope s_Gyro = new Gyroscope();

		// The touches of the current frame, as a caller (a test) sets them; an empty call lifts every finger.
		public static void FeedTouches(params Touch[] touches)
		{
			s_Touches = touches ?? new Touch[0];
			if (s_Touches.Length > 0)
			{
				s_MousePosition = s_Touches[0].position;
			}
		}

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static Gyroscope gyro
		{
			get { return s_Gyro; }
		}

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return false;
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 1080; }
		}

		public static int height
		{
			get { return 1920; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Android Device"; }
		}

		public static bool supportsGyroscope
		{
			get { return false; }
		}
	}

	public static class Handheld
	{
		public static void StopActivityIndicator()
		{
		}
	}
}
