// Stands in for CRI ADX2's CriAtomSource (a sound emitter): it keeps the cue, volume and loop it plays; a cue that does not loop plays for one second.
using UnityEngine;

public class CriAtomSource : MonoBehaviour
{
	public enum Status
	{
		Stop,
		Prep,
		Playing,
		PlayEnd,
		Error
	}

	private const float CueLength = 1f;

	private CriAtomExPlayer atomPlayer;
	private bool playing;
	private bool played;
	private float playedTime;

	public string cueSheet { get; set; } = string.Empty;
	public string cueName { get; set; } = string.Empty;
	/// <summary>
	/// Only stored here; nothing is played, so volume changes no sound.
	/// </summary>
	public float volume { get; set; } = 1f;
	public bool loop { get; set; }

	public CriAtomExPlayer player
	{
		get
		{
			if (atomPlayer == null)
			{
				atomPlayer = new CriAtomExPlayer();
			}
			return atomPlayer;
		}
	}

	public Status status
	{
		get
		{
			if (!playing)
			{
				return played ? Status.PlayEnd : Status.Stop;
			}
			if (!loop && Time.unscaledTime - playedTime >= CueLength)
			{
				return Status.PlayEnd;
			}
			return Status.Playing;
		}
	}

	public CriAtomExPlayback Play()
	{
		playing = true;
		played = true;
		playedTime = Time.unscaledTime;
		return new CriAtomExPlayback();
	}

	public void Stop()
	{
		playing = false;
		played = false;
	}
}
