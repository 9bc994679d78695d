// Stands in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TMP_InputField): text components that hold their text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		private string m_text = string.Empty;
		private Material m_fontMaterial;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public void SetText(string text)
		{
			this.text = text;
		}

		// Unity hands out an instance of the shared font material the first time it is asked for.
		public virtual Material fontMaterial
		{
			get
			{
				if (m_fontMaterial == null)
				{
					m_fontMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
				}
				return m_fontMaterial;
			}
			set { m_fontMaterial = value; }
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
