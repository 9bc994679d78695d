/*
 * Manages CRI Atom sound playback: pools of sound sources for one-shot effects, looping effects,
 * one-shot voices and looping voices, plus one looping BGM source. Each pool is filled in Awake
 * from the children of its root object and used round-robin, so a new play takes the next slot
 * even if that slot is still sounding. Cue sheets are loaded asynchronously through AddCueSheet
 * and tracked until loading ends. Lookups by SoundId search the sheets held by the CriAtom set
 * through SetAtomMaster, which must be called before any play or sheet method. A per-frame list
 * keeps the same SoundId from starting twice in one frame.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class CriAudioManager : EngineSingleton<CriAudioManager>
{
    [SerializeField]
    public GameObject SERoot;
    /// <summary>
    /// Filled in Awake from every CriAtomSource under SERoot; seIndex points at the slot the next
    /// one-shot will use.
    /// </summary>
    CriAtomSource[] SESource;
    public GameObject SELoopRoot;
    CriAtomSource[] SELoopSource;

    public GameObject VoiceRoot;
    CriAtomSource[] VoiceSource;
    public GameObject VoiceLoopRoot;
    CriAtomSource[] VoiceLoopSource;

    public CriAtomSource BGMSource;
    CriAtomSource BGMSourceAsync;

    public CriAtomCueSheet[] GetLoadedCueSheets()
    {
        // Reads atomMaster, so it fails until SetAtomMaster has been called; IsReady tells callers
        // whether that has happened.
        return atomMaster.cueSheets;
    }

    public bool IsReady {
        get {
            return (atomMaster != null);
        }
    }

    public void SetAtomMaster(CriAtom atom)
    {
        atomMaster = atom;
    }

    public bool IsLoadingCueSheets {
        get {
            // True while any handle from AddCueSheet has not yet finished loading; Update removes
            // finished handles.
            return loadingSheets.Count > 0;
        }
    }

    private CriAtom atomMaster;

    public SoundId LastPlayedBGM { get; private set; }

    List<CriAtomCueSheet> SESheetListAsync = new List<CriAtomCueSheet>();
    List<CriAtomSource> SESourceListAsync = new List<CriAtomSource>();

    int seCount
    {
        get { return SESource.Length; }
    }
    int seIndex;

    int seLoopCount{
        get { return SELoopSource.Length; }
    }
    int seLoopIndex;

    int voiceCount
    {
        get { return VoiceSource.Length; }
    }
    int voiceIndex;

    int voiceLoopCount{
        get { return VoiceLoopSource.Length; }
    }
    int voiceLoopIndex;

    /// <summary>
    /// Holds every SoundId started this frame by PlaySound or PlayVoice, shared by both, and is
    /// cleared at the start of each Update.
    /// </summary>
    List<SoundId> playedList = new List<SoundId>();
    List<CriAtomCueSheet> loadingSheets = new List<CriAtomCueSheet>(); 

    void Awake()
    {
        // Each root must have at least one child source, because the play methods index slot 0 and
        // wrap the index with a modulo of the pool size.
        SESource = SERoot.GetComponentsInChildren<CriAtomSource>();
        seIndex = 0;

        SELoopSource = SELoopRoot.GetComponentsInChildren<CriAtomSource>();
        seLoopIndex = 0;

        // Voice pools are optional: with VoiceRoot unset both voice arrays stay null, PlayVoice
        // cannot be used, and UpdateVolumes skips them. When VoiceRoot is set, VoiceLoopRoot must
        // be set too.
        if(VoiceRoot != null)
        {
            VoiceSource = VoiceRoot.GetComponentsInChildren<CriAtomSource>();
            voiceIndex = 0;

            VoiceLoopSource = VoiceLoopRoot.GetComponentsInChildren<CriAtomSource>();
            voiceLoopIndex = 0;
        }

        SESheetListAsync.Clear();
        SESourceListAsync.Clear();
        BGMSourceAsync = null;

        // Runs last because it writes a volume to every source gathered above.
        UpdateVolumes();
    }

    public void LoadCharaAudio(ulong charaId)
    {
        // An id of 0 loads nothing; any other id becomes a sheet name, e.g. 12 gives "Chara12".
        if(charaId == 0)
            return ;

        string name = "Chara" + charaId;
        AddCueSheet(name);
    }

    public void MatchCueSheets(List<string> cueSheets)
    {
        // 不必要なシートを解放
        for (int i = atomMaster.cueSheets.Length - 1; i >= 0; i--)
        {
            // Runs from the last index down so that, if removing a sheet shortens the list, the
            // entries not yet checked keep their positions.
            if (!cueSheets.Contains(atomMaster.cueSheets[i].name))
            {
                CriAtom.RemoveCueSheet(atomMaster.cueSheets[i].name);
            }
        }

        // Second pass: every requested name with no loaded sheet is started loading, so after both
        // passes the loaded set moves toward exactly the given list.
        for (int i = 0; i < cueSheets.Count; i++)
        {
            if (CriAtom.GetCueSheet(cueSheets[i]) == null)
            {
                AddCueSheet(cueSheets[i]);
            }
        }
    }

    // Always Async
    public void AddCueSheet(string name)
    {
        // The sheet's data is loaded as a TextAsset under the same name; if none is found the call
        // quietly does nothing and nothing is tracked.
        TextAsset acbFileAsset = ResourceManager.LoadAsset<TextAsset>(name, false);
        if(acbFileAsset == null)
        {
            return ;
        }
        else
        {
            // The returned handle is kept in loadingSheets so IsLoadingCueSheets stays true until
            // Update sees loading end.
            loadingSheets.Add( CriAtom.AddCueSheetAsync(name, acbFileAsset.bytes, string.Empty, null, false) );
        }

    }

    void Update()
    {
        // Clearing here makes the once-per-frame duplicate guard in PlaySound and PlayVoice reset
        // each frame.
        playedList.Clear();

        // 読み込みが完了したシートを配列から削除（Releaseされるまで読み込みは永続化される。）
        for (int i = loadingSheets.Count - 1; i >= 0; i--)
        {
            // Walks backwards so RemoveAt does not skip the next handle.
            if(loadingSheets[i].IsLoading == false)
            {
                loadingSheets.RemoveAt(i);
            }
        }

    }

    /// <summary>
    /// True only if a loaded sheet with exactly this name holds a cue whose name equals
    /// se.ToString().
    /// </summary>
    bool SoundIsInCue(string cuesheet, SoundId se)
    {
        for(int i = 0 ; i < atomMaster.cueSheets.Length ; i++)
        {
            if(atomMaster.cueSheets[i].name != cuesheet)
                continue ;

            CriAtomCueSheet sheet = atomMaster.cueSheets[i];
            foreach(CriAtomEx.CueInfo cueInfo in sheet.acb.GetCueInfoList())
            {
                if(cueInfo.name == se.ToString())
                {
                    return true;
                }
            }
        }

        return false;
    }

	public int PlaySound(SoundId se, bool loop = false)
    {
        // Sheets are searched in load order and the first sheet holding the cue wins, even if a
        // later sheet has the same name.
        for(int i = 0 ; i < atomMaster.cueSheets.Length ; i++)
        {
            CriAtomCueSheet sheet = atomMaster.cueSheets[i];
            foreach(CriAtomEx.CueInfo cueInfo in sheet.acb.GetCueInfoList())
            {
                if(cueInfo.name == se.ToString())
                {
                    return PlaySound(sheet.name, se, loop);
                }
            }
        }

        // -1 means no loaded sheet has the cue, the same value returned when the play is refused.
        return -1;
    }

	public int PlayVoice(SoundId se, bool loop = false)
    {
        for(int i = 0 ; i < atomMaster.cueSheets.Length ; i++)
        {
            CriAtomCueSheet sheet = atomMaster.cueSheets[i];
            foreach(CriAtomEx.CueInfo cueInfo in sheet.acb.GetCueInfoList())
            {
                if(cueInfo.name == se.ToString())
                {
                    return PlayVoice(sheet.name, se, loop);
                }
            }
        }

        return -1;
    }

	public void PlayBGM(SoundId bgm)
    {
        // If no sheet holds the cue, nothing happens and LastPlayedBGM keeps its old value.
        for(int i = 0 ; i < atomMaster.cueSheets.Length ; i++)
        {
            CriAtomCueSheet sheet = atomMaster.cueSheets[i];
            foreach(CriAtomEx.CueInfo cueInfo in sheet.acb.GetCueInfoList())
            {
                if(cueInfo.name == bgm.ToString())
                {
                    PlayBGM(sheet.name, bgm);
                    return ;
                }
            }
        }
    }
	public int PlaySound(string cueSheet, SoundId se, bool loop){
		// A second request for the same SoundId in one frame returns -1 and plays nothing, whether
		// the first came from PlaySound or PlayVoice.
		if(playedList.Contains(se))
			return -1;

        if(SoundIsInCue(cueSheet, se) == false)
            return -1 ;

        string cue = se.ToString();

        int playIndex = -1;
		if(loop){
			SELoopSource[seLoopIndex].cueSheet = cueSheet;
            SELoopSource[seLoopIndex].cueName = cue;
			SELoopSource[seLoopIndex].loop = loop;
			SELoopSource[seLoopIndex].Play();
            playIndex = seLoopIndex;
			// Round-robin: with 3 loop slots the indices go 0, 1, 2, 0, so a fourth loop restarts
			// slot 0 with the new cue.
			seLoopIndex = (seLoopIndex + 1) % seLoopCount;
		}else{
			SESource[seIndex].cueSheet = cueSheet;
            SESource[seIndex].cueName = cue;
			SESource[seIndex].loop = false;
			SESource[seIndex].Play();
            playIndex = seIndex;
			seIndex = (seIndex + 1) % seCount;
		}
		playedList.Add(se);

		// The index identifies the slot in the pool chosen by loop; pass it to the matching
		// IsPlaying, Stop or StopLoop method.
		return playIndex;
	}

	/// <summary>
	/// Scans both effect pools; a slot counts as playing while its status is Playing or Prep and
	/// its cueName matches.
	/// </summary>
	public bool IsPlayingSound(SoundId se){
        for(int i = 0 ; i < SESource.Length ; i++)
        {
            if(SESource[i].cueName != se.ToString())
                continue ;

            if( SESource[i].status == CriAtomSource.Status.Playing ||  SESource[i].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }

        for(int i = 0 ; i < SELoopSource.Length ; i++)
        {
            if(SELoopSource[i].cueName != se.ToString())
                continue ;

            if( SELoopSource[i].status == CriAtomSource.Status.Playing ||  SELoopSource[i].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }
        return false;
    }

	public bool IsPlayingSound(int soundIndex, SoundId se){
        // Checks only the one-shot pool. Comparing cueName as well as status means a slot reused
        // by another cue reports false.
        if(soundIndex < 0 || soundIndex >= SESource.Length)
            return false ;

        if(soundIndex < SESource.Length && SESource[soundIndex].cueName == se.ToString())
        {
            if( SESource[soundIndex].status == CriAtomSource.Status.Playing ||  SESource[soundIndex].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }
        return false;
    }

	public bool IsPlayingLoopSound(int soundIndex, SoundId se){
        if(soundIndex < 0 || soundIndex >= SELoopSource.Length)
            return false ;
        if(SELoopSource[soundIndex].cueName == se.ToString())
        {
            if( SELoopSource[soundIndex].status == CriAtomSource.Status.Playing ||  SELoopSource[soundIndex].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }
        return false;
    }

	public void StopSound(int soundIndex, SoundId se){
        // The check through IsPlayingSound keeps a reused slot now playing a different cue from
        // being stopped.
        if(IsPlayingSound(soundIndex, se) == false)
            return ;

        SESource[soundIndex].Stop();
    }

	public void StopLoopSound(int index){

        // Unlike StopSound there is no cue check: whatever the slot plays is stopped, and
        // out-of-range indices are ignored.
        if(index < 0 || index >= SELoopSource.Length)
            return ;

        SELoopSource[index].Stop();
    }

	public void StopAllLoops(){
        for(int i = 0 ; i < SELoopSource.Length ; i++)
        {
		    StopLoopSound(i);
        }
    }

	public int PlayVoice(string cueSheet, SoundId se, bool loop){
		// Same guards and return values as the effect overload, but uses the voice pools, which
		// exist only when VoiceRoot was set.
		if(playedList.Contains(se))
			return -1;

        if(SoundIsInCue(cueSheet, se) == false)
            return -1 ;

        string cue = se.ToString();

        int playIndex = -1;
		if(loop){
			VoiceLoopSource[voiceLoopIndex].cueSheet = cueSheet;
            VoiceLoopSource[voiceLoopIndex].cueName = cue ;
			VoiceLoopSource[voiceLoopIndex].loop = loop;
			VoiceLoopSource[voiceLoopIndex].Play();
            playIndex = voiceLoopIndex;
			voiceLoopIndex = (voiceLoopIndex + 1) % voiceLoopCount;
		}else{
			VoiceSource[voiceIndex].cueSheet = cueSheet;
            VoiceSource[voiceIndex].cueName = cue;
			VoiceSource[voiceIndex].loop = false;
			VoiceSource[voiceIndex].Play();
            playIndex = voiceIndex;
			voiceIndex = (voiceIndex + 1) % voiceCount;
		}
		playedList.Add(se);

		return playIndex;
	}

	/// <summary>
	/// Same rule as IsPlayingSound, applied to both voice pools.
	/// </summary>
	public bool IsPlayingVoice(SoundId se){
        for(int i = 0 ; i < VoiceSource.Length ; i++)
        {
            if(VoiceSource[i].cueName != se.ToString())
                continue ;

            if( VoiceSource[i].status == CriAtomSource.Status.Playing ||  VoiceSource[i].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }

        for(int i = 0 ; i < VoiceLoopSource.Length ; i++)
        {
            if(VoiceLoopSource[i].cueName != se.ToString())
                continue ;

            if( VoiceLoopSource[i].status == CriAtomSource.Status.Playing ||  VoiceLoopSource[i].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }
        return false;
	}

	public bool IsPlayingVoice(int soundIndex, SoundId se){
        if(soundIndex < 0 || soundIndex >= VoiceSource.Length)
            return false ;

        if(soundIndex < VoiceSource.Length && VoiceSource[soundIndex].cueName == se.ToString())
        {
            if( VoiceSource[soundIndex].status == CriAtomSource.Status.Playing ||  VoiceSource[soundIndex].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }
        return false;
    }

	public bool IsPlayingLoopVoice(int soundIndex, SoundId se){
        if(soundIndex < 0 || soundIndex >= VoiceLoopSource.Length)
            return false ;
        if(VoiceLoopSource[soundIndex].cueName == se.ToString())
        {
            if( VoiceLoopSource[soundIndex].status == CriAtomSource.Status.Playing ||  VoiceLoopSource[soundIndex].status == CriAtomSource.Status.Prep) 
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Stops only if the slot still plays this cue, so a slot reused by another voice is left
	/// alone.
	/// </summary>
	public void StopVoice(int soundIndex, SoundId se){
        if(IsPlayingVoice(soundIndex, se) == false)
            return ;

        VoiceSource[soundIndex].Stop();
    }

	public void StopLoopVoice(int index){

        if(index < 0 || index >= VoiceLoopSource.Length)
            return ;

        VoiceLoopSource[index].Stop();
    }

	public void StopAllVoiceLoops(){
        for(int i = 0 ; i < VoiceLoopSource.Length ; i++)
        {
		    StopLoopVoice(i);
        }
    }

	/// <summary>
	/// BGM uses one source, so a new call replaces the current track. It is always looped and needs
	/// no sheet check.
	/// </summary>
	public void PlayBGM(string cueSheet, SoundId bgm)
    {
        string cue = bgm.ToString();
		LastPlayedBGM = bgm;

		BGMSource.cueSheet = cueSheet;
		BGMSource.cueName = cue;
        BGMSource.loop = true;
        BGMSource.player.SetVoicePriority(50);
		BGMSource.Play();
	}

	public void SetBGMVolumeRate(float rate, float fadeDuration)
	{
		StartCoroutine(AdjustBGMVolumeRate(rate, fadeDuration));
	}

	/// <summary>
	/// Fades BGM to the options' BGM volume times rate over fadeDuration seconds of game time. A
	/// duration of zero or less skips the loop and sets the volume at once.
	/// </summary>
	IEnumerator AdjustBGMVolumeRate(float rate, float fadeDuration)
	{
		float duration = fadeDuration;
		float timer = duration;
		while (timer > 0f) {
            // The target is re-read each frame, so a change to the BGM option during the fade is
            // followed.
            float target = AppClient.AppOptions.Volume [0] * rate;
            // Lerps from the current volume with t growing from 0 toward 1; with duration 2, after
            // 1 second t is 0.5. Starting each step from the already-moved volume makes the
            // approach faster than linear.
            float current = Mathf.Lerp (BGMSource.volume, target, 1f - timer / duration);
			BGMSource.volume = current;

			timer -= Engine.GameDeltaTime;

			yield return null;
		}

		// Sets the exact target, since the last loop step usually stops short of it.
		BGMSource.volume = AppClient.AppOptions.Volume[0] * rate;
	}

    /// <summary>
    /// Volume slot 0 goes to BGM, 1 to both effect pools and 2 to both voice pools. Any rate
    /// applied through SetBGMVolumeRate is replaced here.
    /// </summary>
    public void UpdateVolumes()
    {
		BGMSource.volume = AppClient.AppOptions.Volume[0];
        for (int i = 0; i < SESource.Length; i++)
        {
			SESource[i].volume = AppClient.AppOptions.Volume[1];
        }
        for (int i = 0; i < SELoopSource.Length; i++)
        {
            SELoopSource[i].volume = AppClient.AppOptions.Volume[1];
        }
        // The null check keeps this working when the voice pools were never filled.
        for (int i = 0; VoiceSource != null && i < VoiceSource.Length; i++)
        {
            VoiceSource[i].volume = AppClient.AppOptions.Volume[2];
        }
        for (int i = 0; VoiceLoopSource != null && i < VoiceLoopSource.Length; i++)
        {
            VoiceLoopSource[i].volume = AppClient.AppOptions.Volume[2];
        }
    }

	public void StopBGM(){
		BGMSource.Stop();
	}
}
