using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The client's connection jobs against the server stand-in on 127.0.0.1, through the client's own classes.
/// Where the title screen waits for a tap, the test makes the calls its handler makes, in the same order.
/// </summary>
public class ServerFlowTests
{
	const ulong Jonathan = 10010000;

	// Boot, handshake, then what the title's Start button does up to the master data.
	static void BootToMaster(bool registered)
	{
		Harness.Boot();
		// The server is reset after Boot, so its call list and player state hold only this test's
		// run.
		Harness.Server.Reset();
		// a fresh process: no session and no date sync from an earlier run
		WebApiManager.Logout();
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.None;
		WebApiManager.HomeBanners = null;
		Harness.RunUntil(() => Harness.Server.Calls.Contains("base/start") && AppClient.IsApiStartDone);
		if (registered)
		{
			GameServer.PlayerState state = Harness.Server.State;
			state.Registered = true;
			// The client's own uuid, so auth finds this registered player.
			state.Uuid = AppClient.AppOptions.Uuid;
			state.PublicId = 123456789;
			state.Player["player_name"] = "Jotaro";
		}
		// The title's Start handler: lets the master setup go on once it waits for that.
		Harness.RunUntil(() =>
		{
			ResourceManager.IsReadyToSetupMaster = true;
			return ResourceManager.IsMasterDataReady;
		});
	}

	static void SetupPlayer()
	{
		ResourceManager.Instance.StartCoroutine(ResourceManager.Instance.CoSetupPlayerData());
		Harness.RunUntil(() => ResourceManager.IsPlayerDataReady);
	}

	// What DownloadScene and its DownloadWindow do: fetch every bundle, reload the texts, then go home.
	static void DownloadToHome()
	{
		Harness.RunUntil(() => AssetBundleManager.Initialized);
		bool done = false;
		string error = null;
		// The callback reports both errors and completion. The wait below ends on either.
		AssetBundleManager.DownloadAssetBundle(AssetBundleManager.GetAllAssetBundleNames(), (progress, index, complete, e) => { error = e; done = complete; });
		Harness.RunUntil(() => done || error != null, 30);
		Assert.Null(error);
		bool texts = false;
		// Then marks the end of the text reload, which the coroutine itself does not report.
		ResourceManager.Instance.StartCoroutine(Then(ResourceManager.Instance.CoUpdateTextTable(), () => texts = true));
		Harness.RunUntil(() => texts);
		Engine.SceneBase.LoadLevel("HomeScene");
		Harness.RunUntil(() => SceneManager.GetActiveScene().name == "HomeScene");
	}

	static IEnumerator Then(IEnumerator co, Action done)
	{
		// Yielding the inner coroutine runs it to its end before done is called.
		yield return co;
		done();
	}

	static WebApiManager.ApiBase Wait(WebApiManager.ApiBase api)
	{
		Harness.RunUntil(() => api.IsDone);
		return api;
	}

	[Fact]
	public void BootReachesStartApi()
	{
		Harness.Boot();
		Harness.Server.Reset();

		Harness.RunUntil(() => Harness.Server.Calls.Contains("base/start") && AppClient.IsApiStartDone);

		// Set from the start response, so it is no longer the default.
		Assert.NotEqual(default(System.DateTime), WebApiManager.LastServerTime);
	}

	[Fact]
	public void MasterFillsDatabasesAndAuthLoadsPlayer()
	{
		BootToMaster(true);

		Assert.NotNull(ResourceManager.CharacterDatabase.GetUnitData(Jonathan));
		Assert.Equal("DIO", ResourceManager.CharacterDatabase.GetEnemyData(30350000).Name);
		Assert.True(ResourceManager.GlobalDatabase.GetGlobalSettings().StaminaRecoveryTime > 0);

		SetupPlayer();

		Assert.True(WebApiManager.IsAuthorized);
		Assert.Equal(123456789, WebApiManager.PublicId);
		Assert.Equal("Jotaro", ResourceManager.PlayerData.Name);
		Assert.Contains(Jonathan, AppClient.GetPlayerUnitAll());
	}

	[Fact]
	public void RegisterSavesNameOnBothSides()
	{
		BootToMaster(false);
		SetupPlayer();
		Assert.False(WebApiManager.IsAuthorized);

		AppClient.SavePlayerName("");
		// Loaded after saving, so regist sends the name just set.
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Assert.NotEqual(WebApiStatus.OK, Wait(WebApiManager.StartApiRegist()).StatusCode);
		Assert.False(Harness.Server.State.Registered);

		AppClient.SavePlayerName("Joseph");
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Assert.Equal(WebApiStatus.OK, Wait(WebApiManager.StartApiRegist()).StatusCode);
		Assert.Equal(WebApiStatus.OK, Wait(WebApiManager.StartApiAuth()).StatusCode);
		var player = (WebApiManager.ApiPlayer)Wait(WebApiManager.StartApiPlayer());
		// The player response goes into the user data first. The player data is then reloaded from
		// it.
		AppClient.LoadUserData(player.ResponseData);
		AppClient.LoadPlayerData(ResourceManager.PlayerData);

		Assert.Equal("Joseph", Harness.Server.State.Name);
		Assert.Equal("Joseph", ResourceManager.PlayerData.Name);
		Assert.True(WebApiManager.IsAuthorized);
	}

	[Fact]
	public void DownloadKeepsBundlesByVersionThenHome()
	{
		BootToMaster(true);
		SetupPlayer();
		Assert.True(AssetBundleManager.DownloadSize > 0);

		DownloadToHome();

		Assert.Equal(0, AssetBundleManager.DownloadSize);
		// The path holds the server's bundle version, so each version keeps its own folder.
		string kept = System.IO.Path.Combine(Application.persistentDataPath, "AssetBundles", "AssetBundles", GameServer.Server.AssetBundleVersion, "Android", "chara_icon");
		Assert.True(System.IO.File.Exists(kept));
		// the talk tables came with the text bundle
		Assert.NotNull(ResourceManager.CharacterDatabase.GetCharacterBattleTalk(30350000, EBattleTalkType.EnemyStart));
		Assert.NotNull(ResourceManager.CharacterDatabase.GetCharacterBondsTalkById(Jonathan));
		// every page of the download screen shows its character
		var units = (ulong[])typeof(UI.DownloadWindow).GetField("units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.GetValue(new GameObject().AddComponent<UI.DownloadWindow>());
		Assert.All(units, u =>
		{
			Assert.NotEmpty(ResourceManager.CharacterDatabase.GetCharacterRubyName(u));
			Assert.NotEmpty(ResourceManager.CharacterDatabase.GetCharacterDesc(u));
		});
	}

	[Fact]
	public void DateAndIntervalSyncThenVersionErrorRestarts()
	{
		BootToMaster(true);
		SetupPlayer();
		DownloadToHome();

		Harness.RunUntil(() => AppClient.ReqWebApiDate == AppClient.ReqWebApiDateState.Done && WebApiManager.HomeBanners != null);
		Assert.Equal(1, WebApiManager.LoginDaysCount);
		Assert.Single(WebApiManager.HomeBanners);

		// Above the app's version, so the next date sync asks for a restart and drops the session
		// (694).
		Harness.Server.MinAppVersion = "9.0.0";
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.Start;
		Harness.RunUntil(() => AppClient.IsRestart);
		Assert.False(WebApiManager.IsAuthorized);
	}

	[Fact]
	public void PlayerLoadBringsStaminaUpToDate()
	{
		BootToMaster(true);
		// 2 stamina stored 2000 s ago, the next point then 1800 s away: one point has come since, the next in 1600 s
		Harness.Server.State.Player["stamina"] = 2;
		// Written in local time with no zone, the same as DateTime.Now.
		Harness.Server.State.Player["stamina_recovery_date"] = DateTime.Now.AddSeconds(-2000).ToString("yyyy-MM-dd HH:mm:ss");
		Harness.Server.State.Player["stamina_next_recovery_time"] = 1800;

		SetupPlayer();
		Assert.Equal(3, ResourceManager.PlayerData.Stamina);
		Assert.Equal(3, (int)Harness.Server.State.Player["stamina"]);

		// leaving the game schedules the stamina-full notice: the next point, then one more
		Application.Quit();
		// 1600 s to the next point plus 1800 s for one more gives 3400. The lower bound allows for
		// the seconds the test itself takes.
		Assert.InRange(LocalNotification.Scheduled[(int)AppClient.LocalNotifyId.StaminaMax].Seconds, 3390, 3400);
	}
}
