// Stands in for CRI ADX2's CriAtom (the sound library's master component): it keeps the cue sheets added to it; a sheet loads over one frame.
using System.Collections.Generic;
using UnityEngine;

public class CriAtom : MonoBehaviour
{
	private static CriAtom instance;

	// The master component in the scene.
	private static CriAtom Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<CriAtom>();
			}
			return instance;
		}
	}

	public CriAtomCueSheet[] cueSheets = new CriAtomCueSheet[0];

	// Sheets added during a frame have finished loading by the next one.
	private void Update()
	{
		foreach (var sheet in cueSheets)
		{
			sheet.loading = false;
		}
	}

	// The ACB data is the cue sheet's table of cues; awbFile and the rest are for streamed data, which the stand-in does not have.
	public static CriAtomCueSheet AddCueSheetAsync(string name, byte[] acbData, string awbFile, GameObject dummy = null, bool loadAwbOnMemory = false)
	{
		if (Instance == null)
		{
			return null;
		}
		var sheet = new CriAtomCueSheet();
		sheet.name = name;
		sheet.acb = new CriAtomExAcb(acbData);
		sheet.loading = true;
		var list = new List<CriAtomCueSheet>(Instance.cueSheets);
		list.RemoveAll(s => s.name == name);
		list.Add(sheet);
		Instance.cueSheets = list.ToArray();
		return sheet;
	}

	public static CriAtomCueSheet GetCueSheet(string name)
	{
		if (Instance == null)
		{
			return null;
		}
		foreach (var sheet in Instance.cueSheets)
		{
			if (sheet.name == name)
			{
				return sheet;
			}
		}
		return null;
	}

	public static void RemoveCueSheet(string name)
	{
		if (Instance == null)
		{
			return;
		}
		var list = new List<CriAtomCueSheet>(Instance.cueSheets);
		list.RemoveAll(s => s.name == name);
		Instance.cueSheets = list.ToArray();
	}
}

[System.Serializable]
public class CriAtomCueSheet
{
	public string name = string.Empty;
	public CriAtomExAcb acb;
	internal bool loading;

	public bool IsLoading
	{
		get { return loading; }
	}
}
