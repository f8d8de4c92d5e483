using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The game's own rules that need no scene: ballistics, the GUI state, the screen fader and the
// saved progress.
public class EngineFreeRulesTests
{
	[Fact]
	public void BallisticsDirectionReachesItsStaticTargetAndOutOfRangeGivesZero()
	{
		TestWorld.Fresh();
		LevelsManager levelsManager = TestWorld.Place<LevelsManager>("LevelsManager");
		Vector3 own = new Vector3(0, 1.5f, 0);
		Vector3 target = new Vector3(10, 0.5f, 40);
		float speed = 60;

		Vector3 direction = Ballistics.ComputeDirectionForStaticTarget(own, target, speed);
		float time = Ballistics.flightTimeFromTo(own, target, speed);
		Vector3 reached = own + direction * speed * time + 0.5f * time * time * levelsManager.Gravity() * Vector3.down;

		Assert.True(Vector3.Distance(reached, target) < 0.01f, reached.ToString());
		Assert.Equal(Vector3.zero, Ballistics.ComputeDirectionForStaticTarget(own, new Vector3(0, 0, 1000), 20));
	}

	[Fact]
	public void GUIManagerFreezesRaisesEventsAndRestoresItsStateAroundAPause()
	{
		TestWorld.Fresh();
		GUIManager guiManager = TestWorld.Place<GUIManager>("GUIManager");
		GameObject guiElement = new GameObject("Button");
		guiElement.transform.parent = guiManager.transform;
		var events = new List<GUIManager.GUIManagerEvent>();
		guiManager.onGuiManagerEvent += events.Add;

		guiManager.ShowGUI();
		guiManager.UnfreezeControls();
		guiManager.StoreState();
		guiManager.HideGUI();
		guiManager.FreezeControls();
		Assert.True(guiManager.areControlsFrozen);
		Assert.False(guiElement.activeSelf);

		guiManager.RestoreState();
		Assert.False(guiManager.areControlsFrozen);
		Assert.True(guiElement.activeSelf);
		Assert.Equal(new[] { GUIManager.GUIManagerEvent.UnfreezeControls, GUIManager.GUIManagerEvent.FreezeControls, GUIManager.GUIManagerEvent.UnfreezeControls }, events);
	}

	[Fact]
	public void GUIManagerMessageShowsAfterItsDelayThenCompletes()
	{
		TestWorld.Fresh();
		GUIManager guiManager = TestWorld.Place<GUIManager>("GUIManager");
		bool completed = false;

		guiManager.ShowMessage("Hello", 2, 1, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, () => completed = true);
		Engine.Run(0.5f);
		Assert.Null(GameObject.Find("Notification"));
		Engine.Run(1.5f);
		Assert.Equal("Hello", GameObject.Find("Notification").GetComponent<GUIText>().text);
		Assert.False(completed);

		Engine.Run(2 + 2 * guiManager.kFadeDuration);
		Assert.True(completed);
		Assert.Null(GameObject.Find("Notification"));
	}

	[Fact]
	public void ScreenFaderFadesEndInTheirCallbacks()
	{
		TestWorld.Fresh();
		ScreenFader fader = TestWorld.Place<ScreenFader>("ScreenFader");
		Assert.Same(fader, ScreenFader.instance);
		bool faded = false;

		fader.FadeOut(0.3f, () => faded = true);
		Engine.Run(0.2f);
		Assert.False(faded);
		Engine.Run(0.2f);
		Assert.True(faded);
		Assert.Equal(1f, fader.alpha);

		fader.FadeIn(1f, null);
		Engine.Run(1.1f);
		Assert.Equal(0f, fader.alpha);
		Assert.False(fader.enabled);

		fader.SetToDark();
		Assert.Equal(1f, fader.alpha);
		Assert.True(fader.enabled);
	}

	[Fact]
	public void ConfigurationFirstNonBeatenStageAndTotalScore()
	{
		TestWorld.Fresh();
		ConfigurationManager config = ConfigurationManager.Instance;

		Assert.Equal(LevelsManager.Stage.One, config.GetFirstNonBeatenStage(LevelsManager.Level.Bjorn));
		config.SetIsBeaten(LevelsManager.Level.Bjorn, LevelsManager.Stage.One, true);
		Assert.Equal(LevelsManager.Stage.Two, config.GetFirstNonBeatenStage(LevelsManager.Level.Bjorn));
		config.SetIsBeaten(LevelsManager.Level.Bjorn, LevelsManager.Stage.Two, true);
		Assert.Equal(LevelsManager.Stage.One, config.GetFirstNonBeatenStage(LevelsManager.Level.Bjorn));

		config.SetHighScore(LevelsManager.Level.Tutorial, 1000);
		config.SetHighScore(LevelsManager.Level.Wilbur, 300);
		config.SetHighScore(LevelsManager.Level.Leonard, 200);
		Assert.Equal(500, config.GetTotalScore());
		config.SetTotalScore();
		Assert.Equal(500, config.GetTotalHighscore());
	}
}
