/*
 * Maps string keys to text, filled from JSON, from a pair array, or left empty. Setup rebuilds the
 * dictionary and keeps the first value of a repeated key, while Merge adds to the existing one and
 * lets later values overwrite. Lookups return null for a null or missing key.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// キーと文字データのペアを管理して、キーを指定して文字列を取得する。
/// </summary>
public class TextTable
{

	[Serializable]
	public class TextPair
	{
		public string key;
		public string value;
	};

	public TextTable()
	{
		// Starts with an empty dictionary, so GetText and Merge work before any data is loaded.
		Setup(null);
	}

	public TextTable(string json)
	{
		TextPair[] textPairs = JsonMapper.ToObject<TextPair[]>(json);
		Setup(textPairs);
	}

	public TextTable(TextPair[] textPairs)
	{
		Setup(textPairs);
	}


	/// <summary>
	/// キーと文字列のペアの配列から初期化
	/// </summary>
	public void Setup(TextPair[] textPairs)
	{
		// Replaces any earlier contents rather than adding to them.
		this.textDictionary = new Dictionary<string, string>();

		if (textPairs != null)
		{
			for (int index = 0; index < textPairs.Length; index++)
			{
				TextPair pair = textPairs[index];
				// For pairs ("a","x") and then ("a","y"), "x" is kept.
				if (!this.textDictionary.ContainsKey(pair.key))
				{
					this.textDictionary.Add(pair.key, pair.value);
				}
				else
				{

				}
			}
		}
	}

	public void Merge(TextPair[] textPairs)
	{
		if (this.textDictionary == null)
		{
			this.textDictionary = new Dictionary<string, string>();
		}

		if (textPairs != null)
		{
			for (int index = 0; index < textPairs.Length; index++)
			{
				TextPair pair = textPairs[index];
				if (!this.textDictionary.ContainsKey(pair.key))
				{
					this.textDictionary.Add(pair.key, pair.value);
				}
				else
				{
					// Unlike Setup, a repeated key takes the newer value: merging ("a","y") into
					// ("a","x") leaves "y".
					this.textDictionary[pair.key] = pair.value;
				}
			}
		}
	}

	/// <summary>
	/// 指定のキーの文字列を取得
	/// </summary>
	public string GetText(string key)
	{
		string text = null;
		if (key == null || !this.textDictionary.TryGetValue(key, out text))
		{
			text = null;
		}
		return text;
	}

	/// <summary>
	/// 書式化文字列を取得
	/// </summary>
	public string GetFormatText(string key, params object[] args)
	{
		string format = this.GetText(key);
		// A missing key returns null instead of being formatted.
		if (format == null)
			return null;

		string text = string.Format(format, args);
		return text;
	}

	// キーと文字列のペアを管理するディクショナリ
	private Dictionary<string, string> textDictionary;
}
