/*
 * Checks boot and the engine singletons. Each test starts from Harness.Boot or Harness.Reset and
 * runs frames with Harness.RunUntil. RunUntil fails the test once its time limit passes, so a bare
 * wait, such as the last line of the first test, is itself an assertion.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootReachesTitleStateMachine()
	{
		Harness.Boot();
		Harness.RunUntil(() => Engine.SceneBase is TitleScene && Engine.SceneBase.HasStarted);

		Assert.True(Engine.HasSetup);
		Assert.True(EngineSingleton<AppClient>.IsInstanced);
		Assert.True(EngineSingleton<WebApiManager>.IsInstanced);
		Assert.Equal("Title", Engine.SceneBase.SceneName);
		StateMachine sm = Engine.SceneBase.GetComponent<StateMachine>();
		Harness.RunUntil(() => sm.CurrentStateId == (int)TitleScene.State.Setup);
	}

	[Fact]
	public void SingletonSurvivesSceneLoad()
	{
		Harness.Boot();
		Harness.RunUntil(() => Engine.HasSetup);
		AppClient client = EngineSingleton<AppClient>.Instance;
		SceneBase title = Engine.SceneBase;

		SceneManager.LoadScene("TitleScene");
		Harness.RunUntil(() => Engine.SceneBase != title && Engine.SceneBase != null);

		// UnityEngine.Object's == treats a destroyed object as null; Assert.Null, a plain
		// reference check, would not see it.
		Assert.True(title == null);
		Assert.True(client != null);
		Assert.Same(client, EngineSingleton<AppClient>.Instance);
	}

	[Fact]
	public void SecondCreateInstanceKeepsTheFirst()
	{
		Harness.Reset();
		EngineSingleton<ScreenManager>.CreateInstance();
		ScreenManager first = EngineSingleton<ScreenManager>.Instance;
		EngineSingleton<ScreenManager>.CreateInstance();

		Assert.Same(first, EngineSingleton<ScreenManager>.Instance);
		// Counting the components checks that the second call built no second ScreenManager, not
		// only that Instance kept the first.
		Assert.Single(Object.FindObjectsOfType<ScreenManager>());
	}

	[Fact]
	public void UiPrefabGoesUnderSceneUiRoot()
	{
		Harness.Reset();
		GameObject prefab = new GameObject("Window");

		GameObject window = EngineBehaviour.InstantiateUiPrefab(prefab, true);

		Assert.Same(EngineSingleton<UIManager>.Instance.SceneUI.transform, window.transform.parent);
		SceneManager.LoadScene("TitleScene");
		PlayerHost.Step();
		Assert.True(window == null);
	}
}
