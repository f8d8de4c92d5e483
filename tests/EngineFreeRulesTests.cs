using UnityEngine;
using Xunit;

// The game's own rules that need no scene: ballistics and the saved progress.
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
