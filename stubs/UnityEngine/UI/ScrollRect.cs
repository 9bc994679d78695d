// Stands in for UnityEngine.UI layout pieces (ScrollRect, CanvasScaler, Mask, Shadow): a scroll position that reports its changes, and holders.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
		private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			// The stub fires onValueChanged at once from the setter, with no content or viewport;
			// Unity's ScrollRect reports the change from its LateUpdate.
			set
			{
				if (m_NormalizedPosition.y == value)
				{
					return;
				}
				m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
				m_OnValueChanged.Invoke(m_NormalizedPosition);
			}
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public float matchWidthOrHeight { get; set; }
	}

	public class Mask : UIBehaviour
	{
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
	}

	public class Shadow : BaseMeshEffect
	{
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
	}
}
