/*
 * Checks the game's rules that need only a fresh test world: the bow's aim at a still target, with
 * and without wind, and the saved stage and score progress. The ballistic tests rebuild the flight
 * by hand from the returned direction and the level's gravity and require that point to land on
 * the target.
 */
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
		// Straight travel at the launch velocity plus the gravity drop of one half g t squared
		// gives the arrow's point at the computed flight time.
		Vector3 reached = own + direction * speed * time + 0.5f * time * time * levelsManager.Gravity() * Vector3.down;

		Assert.True(Vector3.Distance(reached, target) < 0.01f, reached.ToString());
		// At speed 20 no angle reaches 1000 units away, so a zero vector comes back instead of a
		// direction.
		Assert.Equal(Vector3.zero, Ballistics.ComputeDirectionForStaticTarget(own, new Vector3(0, 0, 1000), 20));
	}

	// The arrow drifts with the wind for its whole flight (as ArrowControls moves it), so the aim
	// turns against the wind; a target out of reach gives zero, with or without wind.
	[Fact]
	public void BallisticsWithWindAimsAgainstItAndOutOfRangeGivesZero()
	{
		TestWorld.Fresh();
		LevelsManager levelsManager = TestWorld.Place<LevelsManager>("LevelsManager");
		Vector3 own = Vector3.zero, target = new Vector3(5, 2, 40), wind = new Vector3(3, 0, 0);
		float speed = 60;

		Vector3 direction = Ballistics.ComputeDirectionForMovingTargetWithWind(own, target, target, speed, 1, wind);
		// The forward speed is direction.z × 60, so the arrow reaches z = 40 at 40 / (direction.z
		// × 60).
		float time = target.z / (direction.z * speed);   // when it passes the target's distance
		Vector3 reached = own + direction * speed * time + 0.5f * time * time * levelsManager.Gravity() * Vector3.down + wind * time;

		Assert.True(Vector3.Distance(reached, target) < 0.1f, reached.ToString());
		Vector3 far = new Vector3(0, 0, 1000);
		Assert.Equal(Vector3.zero, Ballistics.ComputeDirectionForMovingTargetWithWind(own, far, far, 20, 1, wind));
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
		// With stages One and Two both beaten, the first non-beaten stage goes back to One.
		Assert.Equal(LevelsManager.Stage.One, config.GetFirstNonBeatenStage(LevelsManager.Level.Bjorn));

		config.SetHighScore(LevelsManager.Level.Tutorial, 1000);
		config.SetHighScore(LevelsManager.Level.Wilbur, 300);
		config.SetHighScore(LevelsManager.Level.Leonard, 200);
		// The Tutorial's 1000 is left out of the total: only Wilbur's 300 and Leonard's 200 make
		// 500.
		Assert.Equal(500, config.GetTotalScore());
		config.SetTotalScore();
		Assert.Equal(500, config.GetTotalHighscore());
	}
}
