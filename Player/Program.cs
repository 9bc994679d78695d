using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The player: chooses the data folder, loads the first scene and runs frames.
/// Usage: Player [--data DIR] [--seconds N]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "game-player-data");
		double seconds = 0;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--data") dataPath = args[++i];
			else if (args[i] == "--seconds") seconds = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
		}
		Directory.CreateDirectory(dataPath);
		PlayerHost.DataPath = dataPath;
		UnityEngine.Debug.Log("Player: data " + dataPath);

		// The game's scripts, where the scenes' components are.
		System.Reflection.Assembly.Load("Assembly-CSharp");
		UnityEngine.Debug.Log("Player: load scene TitleScene");
		SceneManager.LoadScene("TitleScene");
		Stopwatch clock = Stopwatch.StartNew();
		long frames = 0;
		while (!PlayerHost.QuitRequested && (seconds <= 0 || clock.Elapsed.TotalSeconds < seconds))
		{
			PlayerHost.Step();
			frames++;
			int wait = (int)(frames * PlayerHost.FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (wait > 0) Thread.Sleep(wait);
		}
		UnityEngine.Debug.Log("Player: stopped after " + frames + " frames");
		return 0;
	}
}
