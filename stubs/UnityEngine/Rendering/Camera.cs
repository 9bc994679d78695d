// Stands in for Unity's cameras and scene rendering parts (Camera, Light, RenderSettings, GUILayer, FlareLayer, AudioListener, Canvas, CanvasGroup, RectTransformUtility); a camera maps screen points to the same world points.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		private Matrix4x4 m_ProjectionMatrix = Matrix4x4.identity;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Matrix4x4 projectionMatrix
		{
			get { return m_ProjectionMatrix; }
			set { m_ProjectionMatrix = value; }
		}

		public void ResetProjectionMatrix()
		{
			m_ProjectionMatrix = Matrix4x4.identity;
		}

		// Enabled cameras on active objects.
		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>(); }
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			float w = Screen.width * rect.width;
			float h = Screen.height * rect.height;
			return new Vector3((position.x - Screen.width * rect.x) / w, (position.y - Screen.height * rect.y) / h, position.z);
		}

		/// <summary>
		/// Unity projects the point through the camera's view and projection; here screen and world
		/// points are the same, so WorldToScreenPoint and RectTransformUtility pass points through
		/// unchanged.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position;
		}
	}

	public sealed class Light : Behaviour
	{
	}

	public sealed class GUILayer : Behaviour
	{
	}

	public sealed class FlareLayer : Behaviour
	{
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingLayerID { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public RenderMode renderMode { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
			return true;
		}
	}
}
