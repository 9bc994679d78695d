/*
 * Holds strings in an array indexed by each pair's index, built from JSON through the project's
 * JsonMapper or from a pair array. Gaps stay null, and lookups return null for a gap or an index
 * past the end.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

/// <summary>
/// 保持する文字列をインデックスと共に累計した配列を保持し、
/// 指定のインデックスの文字列を取得する
/// </summary>
public class TextList
{

	[Serializable]
	public class TextPair
	{
		public int index;
		public string value;
	};

	public TextList(string json)
	{
		TextPair[] textPairs = JsonMapper.ToObject<TextPair[]>(json);		
		Setup(textPairs);
	}


	public TextList(TextPair[] textPairs)
	{		
		Setup(textPairs);
	}

	/// <summary>
	/// 文字列インデックスペアの配列から文字データを生成
	/// 0からスタートしてない場合は、0から未設定(null)の要素を生成
	/// </summary>
	public void Setup(TextPair[] textPairs)
	{
		int maxIndex = 0;

		Dictionary<int, string> hash = new Dictionary<int, string>();

		foreach (var pair in textPairs)
		{
			// A repeated index makes Add throw, ending Setup.
			hash.Add(pair.index, pair.value);
			maxIndex = Math.Max(maxIndex, pair.index);
		}

		// Sized to the largest index plus one: indexes 0, 2 and 5 give length 6, with 1, 3 and 4
		// null. Empty input gives a single null slot.
		textList = new string[maxIndex + 1];

		/// すべてのデータを格納
		foreach (var key in hash.Keys)
		{
			textList[key] = hash[key];
		}
	}

	/// <summary>
	/// 指定のインデックスの文字列を取得する
	/// </summary>
	public string GetText(int index)
	{
		string text = null;
		// Only the upper bound is checked.
		if (index < textList.Length)
		{
			text = textList[index];
		}
		return text;
	}

	/// <summary>
	/// 書式化文字列を取得
	/// </summary>
	public string GetFormatText(int index, params object[] args)
	{
		string text = null;
		string format = GetText(index);
		if (format != null)
		{
			text = string.Format(format, args);
		}
		return text;
	}

	// インデックスで管理する文字列の配列
	private string[] textList;
}
