using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared test start: a fresh Unity host, the game server on 127.0.0.1:18080 and the boot the Player does.
/// </summary>
public static class Harness
{
	static GameServer.Server server;
	static string resources;

	public static GameServer.Server Server { get { return server; } }

	/// <summary>Empties the Unity host, gives it a fresh data folder and starts the server once.</summary>
	public static void Reset()
	{
		PlayerHost.Reset();
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		PlayerHost.DataPath = dir;
		if (server == null)
		{
			// a free port of this machine, so that a running Player's server doesn't clash
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = GameServer.Server.Start(port);
			resources = Path.Combine(Path.GetTempPath(), "game-tests", "resources-" + port);
			Directory.CreateDirectory(resources);
			foreach (string file in Directory.GetFiles(PlayerHost.ResourcesPath))
			{
				File.Copy(file, Path.Combine(resources, Path.GetFileName(file)), true);
			}
			File.WriteAllText(Path.Combine(resources, "apiserver.json"), "{\"url\":\"http://127.0.0.1:" + port + "/\"}");
		}
		PlayerHost.ResourcesPath = resources;
		// a fresh install against a fresh server: no player, no session, no date sync from an earlier test
		server.Reset();
		WebApiManager.Logout();
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.None;
		AppClient.ReqWebApiInterval = 0;
		WebApiManager.IsInPuzzle = false;
		typeof(SceneBase).GetProperty("PrevSceneName").SetValue(null, null);
	}

	/// <summary>Boots the game as the Player does: loads the first scene.</summary>
	public static void Boot()
	{
		Reset();
		SceneManager.LoadScene("TitleScene");
	}

	/// <summary>Runs frames until cond holds; fails after the given real time (the server answers in real time).</summary>
	public static void RunUntil(Func<bool> cond, double seconds = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!cond())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "condition not reached in " + seconds + " s");
			PlayerHost.Step();
			Thread.Sleep(1);
		}
	}

	/// <summary>Sets the server's unit skill tickets to one ticket (id 1) of the given number, for the next reply that carries them.</summary>
	public static void ServeUnitSkillTickets(int num)
	{
		server.State.Data["u_unit_skill_ticket"] = new Newtonsoft.Json.Linq.JArray(new Newtonsoft.Json.Linq.JObject { ["unit_skill_ticket_id"] = 1, ["unit_skill_ticket_num"] = num });
	}

	/// <summary>The unit skill ticket count (id 1) the client holds.</summary>
	public static int UnitSkillTickets()
	{
		return AppClient.AppSettings.player.FindTicket(1UL)?.num ?? 0;
	}

	/// <summary>The HTTP status of a page, as a browser or web view would fetch it.</summary>
	public static int Status(string url)
	{
		using (var http = new System.Net.Http.HttpClient())
		{
			return (int)http.GetAsync(url).Result.StatusCode;
		}
	}
}
