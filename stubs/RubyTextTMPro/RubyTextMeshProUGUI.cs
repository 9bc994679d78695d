// Stands in for the RubyTextMeshPro plugin: a component beside a TextMeshPro text that keeps the text (with its ruby) given to it and shows it in that text.
using TMPro;
using UnityEngine;

public class RubyTextMeshProUGUI : MonoBehaviour
{
	public string uneditedText { get; private set; }

	public void SetText(string text)
	{
		uneditedText = text;
		var target = GetComponent<TMP_Text>();
		if (target != null)
		{
			target.text = text;
		}
	}
}

namespace RubyTextTMPro
{
	public enum RubyShowType
	{
		BASE_ALIGNMENT,
		RUBY_ALIGNMENT
	}
}
