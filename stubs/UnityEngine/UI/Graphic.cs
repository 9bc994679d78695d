// Stands in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text): they hold what is set on them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		private static Material s_DefaultGraphicMaterial;

		private Color m_Color = Color.white;
		private bool m_RaycastTarget = true;
		private Material m_Material;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		// With no material of its own a graphic draws with the shared UI material.
		public virtual Material material
		{
			get
			{
				if (m_Material != null)
				{
					return m_Material;
				}
				if (s_DefaultGraphicMaterial == null)
				{
					s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
				}
				return s_DefaultGraphicMaterial;
			}
			set { m_Material = value; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		private Sprite m_OverrideSprite;
		private float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		private string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			// A null is kept as null here, whereas Unity's Text stores an empty string instead.
			set { m_Text = value; }
		}
	}
}
