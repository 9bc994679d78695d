// Stands in for CRI ADX2's CriAtomEx types (CriAtomEx.CueInfo, CriAtomExAcb, CriAtomExPlayer, CriAtomExPlayback): an ACB here is UTF-8 text naming one cue a line.
using System;
using System.Collections.Generic;
using System.Text;

public static class CriAtomEx
{
	public struct CueInfo
	{
		public string name;
	}
}

public class CriAtomExAcb
{
	private readonly CriAtomEx.CueInfo[] cueInfos;

	public CriAtomExAcb(byte[] acbData)
	{
		var list = new List<CriAtomEx.CueInfo>();
		string text = acbData != null ? Encoding.UTF8.GetString(acbData) : string.Empty;
		foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string name = line.Trim().TrimStart('\uFEFF');
			if (name.Length > 0)
			{
				list.Add(new CriAtomEx.CueInfo { name = name });
			}
		}
		cueInfos = list.ToArray();
	}

	public CriAtomEx.CueInfo[] GetCueInfoList()
	{
		return (CriAtomEx.CueInfo[])cueInfos.Clone();
	}
}

public class CriAtomExPlayer
{
	public int VoicePriority { get; private set; }

	public void SetVoicePriority(int priority)
	{
		// Only stored here; the real library applies the priority to later playback.
		VoicePriority = priority;
	}
}

public struct CriAtomExPlayback
{
}
