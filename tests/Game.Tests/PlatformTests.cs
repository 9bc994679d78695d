/*
 * Drives four platform-facing game classes through the test harness: the storage permission
 * manager against a scripted Android device delegate, the cue-based audio manager against cue
 * sheet files written to disk, Play Games auto sign-in, and the purchasing manager once master
 * data is ready. Each test begins with Harness.Reset or Harness.Boot so state from earlier tests
 * does not carry over. Harness.RunUntil then pumps frames until the asynchronous work being waited
 * on reports done. The permission test installs a delegate in AndroidJavaObject.Device and sets it
 * back to null in a finally, so later tests run with no device.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Platform jobs (issue 4): the device's permission, the sound library, Play Games sign-in and the store, each through the
/// game's class that speaks to it.
/// </summary>
public class PlatformTests
{
	[Fact]
	public void StoragePermissionIsRequestedAndAnswered()
	{
		Harness.Reset();
		// The device delegate captures this variable, so changing it at the second request changes
		// both what the plugin reports back and what checkPermission returns.
		string answer = "PERMISSION_DENIED";
		string asked = null;
		// the device: the permission plugin answers a request by a message to the manager's object, as UnitySendMessage does
		AndroidJavaObject.Device = (cls, member, args) =>
		{
			// Every Java call the manager makes must name the plugin class; a call to any other
			// class fails the test from inside the delegate.
			Assert.Equal("com.grounding.libgr.PermissionManager", cls);
			if (member == "requestPermission")
			{
				asked = (string)args[0];
				// The object named "PermissionManager" exists only after CreateInstance, so this
				// lookup depends on that call having run first.
				Component manager = GameObject.Find("PermissionManager").GetComponent<PermissionManager>();
				// The non-public callback is invoked synchronously through reflection, so the
				// result delegate given to RequestPermission has already run when
				// RequestPermission returns; that is why the asserts right after each request need
				// no frame pumping.
				manager.GetType().GetMethod("RequestCallbackInternal", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { answer });
			}
			// checkPermission gets a boxed bool, true only while the answer is PERMISSION_GRANTED;
			// every other member gets null.
			return member == "checkPermission" ? (object)(answer == "PERMISSION_GRANTED") : null;
		};
		try
		{
			PermissionManager.CreateInstance();
			// Starting at null makes the assertions on granted fail if the result delegate was
			// never called, since xUnit's nullable overloads reject null.
			bool? granted = null;

			Assert.False(PermissionManager.CheckPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE));
			PermissionManager.RequestPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE, g => granted = g);
			Assert.Equal("android.permission.WRITE_EXTERNAL_STORAGE", asked);
			Assert.False(granted);

			answer = "PERMISSION_GRANTED";
			PermissionManager.RequestPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE, g => granted = g);
			Assert.True(granted);
			Assert.True(PermissionManager.CheckPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE));
		}
		finally
		{
			// Clearing the delegate in finally keeps a failed assertion from leaving the scripted
			// device in place for other tests.
			AndroidJavaObject.Device = null;
		}
	}

	[Fact]
	public void CuesPlayAtTheOptionsVolumes()
	{
		Harness.Reset();
		string acb = Path.Combine(PlayerHost.DataPath, "acb");
		Directory.CreateDirectory(acb);
		// Each cue sheet file lists one cue name per line; only these three cues can play, which
		// is why SE_0020_OK2 later returns -1.
		File.WriteAllText(Path.Combine(acb, "BuiltIn.bytes"), "BGM_01_Title\nSE_0010_OK\n");
		File.WriteAllText(Path.Combine(acb, "Chara1.bytes"), "V_TalkWin\n");
		PlayerHost.ResourcesPath = acb;

		// the manager as its prefab brings it: source roots with their emitters, wired before it wakes
		GameObject go = new GameObject("CriAudioManager");
		// The object stays inactive until its roots are assigned, so the manager wakes with its
		// sources already in place when it is activated.
		go.SetActive(false);
		CriAudioManager audio = go.AddComponent<CriAudioManager>();
		// SERoot gets two sources and the other roots one each; the id PlaySound returns is later
		// used as an index into SERoot's sources.
		audio.SERoot = Root(go, 2);
		audio.SELoopRoot = Root(go, 1);
		audio.VoiceRoot = Root(go, 1);
		audio.VoiceLoopRoot = Root(go, 1);
		audio.BGMSource = Root(go, 1).GetComponentInChildren<CriAtomSource>(true);
		go.SetActive(true);
		audio.SetAtomMaster(new GameObject("CommonCueSheet").AddComponent<CriAtom>());
		audio.AddCueSheet("BuiltIn");
		audio.LoadCharaAudio(1);
		// Cue sheets load asynchronously; play calls made before loading finishes would find no
		// cues.
		Harness.RunUntil(() => !audio.IsLoadingCueSheets);

		audio.PlayBGM(SoundId.BGM_01_Title);
		int se = audio.PlaySound(SoundId.SE_0010_OK);
		int voice = audio.PlayVoice("Chara1", SoundId.V_TalkWin, false);
		Assert.Equal(-1, audio.PlaySound(SoundId.SE_0020_OK2));
		Assert.Equal(CriAtomSource.Status.Playing, audio.BGMSource.status);
		Assert.Equal("BGM_01_Title", audio.BGMSource.cueName);
		Assert.True(audio.IsPlayingSound(se, SoundId.SE_0010_OK));
		Assert.True(audio.IsPlayingVoice(voice, SoundId.V_TalkWin));

		// The assertions show the order of this array: index 0 goes to BGM, 1 to sound effects and
		// 2 to voices, applied to sources that are already playing.
		AppClient.AppOptions.Volume = new float[] { 0.5f, 0.25f, 0.75f };
		audio.UpdateVolumes();
		Assert.Equal(0.5f, audio.BGMSource.volume);
		Assert.Equal(0.25f, audio.SERoot.GetComponentsInChildren<CriAtomSource>()[se].volume);
		Assert.Equal(0.75f, audio.VoiceRoot.GetComponentInChildren<CriAtomSource>().volume);
		audio.StopBGM();
		Assert.NotEqual(CriAtomSource.Status.Playing, audio.BGMSource.status);
	}

	/// <summary>
	/// Adds a child named "Root" under parent and gives it the given number of child objects, each
	/// carrying one CriAtomSource; SetParent with false keeps local transforms.
	/// </summary>
	static GameObject Root(GameObject parent, int sources)
	{
		GameObject root = new GameObject("Root");
		root.transform.SetParent(parent.transform, false);
		for (int i = 0; i < sources; i++)
		{
			GameObject source = new GameObject("Source" + i);
			source.transform.SetParent(root.transform, false);
			source.AddComponent<CriAtomSource>();
		}
		return root;
	}

	[Fact]
	public void PlayGamesSignInFailsAndStopsAutoSignIn()
	{
		Harness.Reset();
		// After Reset auto sign-in is on; a failed sign-in must turn off both the platform's flag
		// and the saved option so it is not tried again.
		Assert.True(AppClient.AppOptions.AutoSignIn);

		SocialPlatform.AutoSignIn();

		Assert.False(SocialPlatform.IsSignedIn);
		Assert.False(SocialPlatform.IsBusy);
		Assert.False(SocialPlatform.IsAutoSignIn);
		Assert.False(AppClient.AppOptions.AutoSignIn);
	}

	[Fact]
	public void StoreStartsFromMasterAndAPurchaseStaysUnpaid()
	{
		Harness.Boot();
		Harness.RunUntil(() => EngineSingleton<AppClient>.IsInstanced && ResourceManager.TextDatabase != null);
		// Master setup waits for this flag before it continues.
		ResourceManager.IsReadyToSetupMaster = true;
		Harness.RunUntil(() => ResourceManager.IsMasterDataReady, 20);
		Harness.RunUntil(() => PurchasingManager.IsInitialized);

		// The first product key from the master response is bought with the token "token"; the
		// purchase ends done with an error and stores no receipt.
		var product = PurchasingManager.Purchase(WebApiManager.MasterResponse.m_product[0].product_key, "token");

		Assert.NotNull(product);
		Assert.True(PurchasingManager.IsDone);
		Assert.True(PurchasingManager.IsError);
		Assert.Null(AppSettings.tempReceipt.receipt);
	}
}
