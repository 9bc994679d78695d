// Stands in for UnityEngine.UI selectables (Selectable, Button, Slider, Scrollbar): pointer events reach them, a click runs onClick, a new value runs onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Pointer events choose a selection state by IsInteractable and hand it to DoStateTransition.
	/// </summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}

		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable()
		{
			return interactable;
		}

		/// <summary>
		/// Empty here, unlike Unity, which applies the tint, sprite swap or animation.
		/// </summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			DoStateTransition(IsInteractable() ? SelectionState.Pressed : SelectionState.Disabled, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			DoStateTransition(IsInteractable() ? SelectionState.Highlighted : SelectionState.Disabled, false);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			DoStateTransition(IsInteractable() ? SelectionState.Highlighted : SelectionState.Disabled, false);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			DoStateTransition(IsInteractable() ? SelectionState.Normal : SelectionState.Disabled, false);
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		/// <summary>
		/// Ignores which pointer button clicked, unlike Unity, which clicks only on the left one.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_OnClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float m_Value;
		private SliderEvent m_OnValueChanged = new SliderEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v)
				{
					return;
				}
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}
	}

	public class Scrollbar : Selectable
	{
		private float m_Value;
		private float m_Size = 0.2f;

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp01(value); }
		}

		public float size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}
	}
}
