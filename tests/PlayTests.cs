using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Playing a level through the host's main scene and level scenes: launches on a prepared save, the
// fingers (or the mouse) on the screen, and what the screen and the game then show.
public static class Play
{
	// New Game from the main menu, until the stage runs.
	public static void NewGame(bool editor = false)
	{
		Launch(editor: editor);
		Up(T("NewGame"));
		ScreenText newGame = Host.Screen().First(t => t.Text == T("NewGame"));
		if (editor)
		{
			Host.Mouse(newGame.X, newGame.Y, true);
			Host.Mouse(newGame.X, newGame.Y, false);
		}
		else
			Host.Tap(newGame.X, newGame.Y);
		Until(() => Singletons.gameManager.isStageActive);
	}

	// Bjorn stage One from the resume menu (Continue, Bjorn's board), on a save that has him unlocked.
	public static void Bjorn(bool firstTime = false)
	{
		Launch(cm =>
		{
			cm.SetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two, true);
			cm.SetIsUnlocked(LevelsManager.Level.Bjorn, LevelsManager.Stage.One, true);
		}, firstTime);
		Tap(T("Continue"));
		Tap(T("BjornTheMighty"));
	}

	public static Animal Target(string name) => UnityEngine.Object.FindObjectsOfType<Animal>().First(a => a.name == name);

	public static Vector2 OnScreen(Vector3 world) => CameraManager.Instance.MainCamera.WorldToScreenPoint(world);

	// Holds the bow with one finger and draws with a second `draw` pixels below it, moving both until
	// the loaded arrow points at the target (as a player lines it up); returns the fingers' points.
	public static (Vector2 bow, Vector2 arrow) Aim(Animal target, float draw = 150)
	{
		Vector2 bow = OnScreen(target.GetTargetPoint()) - new Vector2(125, 110), arrow = bow - new Vector2(0, draw);
		Host.Touch((0, TouchPhase.Began, bow.x, bow.y));
		Host.Touch((1, TouchPhase.Began, arrow.x, arrow.y));
		for (int i = 0; i < 12; i++)
		{
			Host.Wait(0.1f);
			Transform loaded = ArcherPlayer.instance.loadedArrowTransform;
			Vector3 at = target.GetTargetPoint();
			Vector2 miss = OnScreen(at) - OnScreen(loaded.position + loaded.forward * Vector3.Distance(loaded.position, at));
			bow += miss;
			arrow += miss;
			Host.Touch((0, TouchPhase.Moved, bow.x, bow.y), (1, TouchPhase.Moved, arrow.x, arrow.y));
		}
		return (bow, arrow);
	}

	public static T Field<T>(object o, string name) =>
		(T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
}

// A level loads behind its loading menu with the first-time menus, and the player shoots.
public class PlayTests
{
	[Fact]
	public void LevelLoadsBehindItsLoadingMenuShowsTheFirstTimeMenusInOrderThenTheStageStartMessage()
	{
		Play.Bjorn(firstTime: true);
		Until(() => Shown(T("BjornTheMighty")));
		Until(() => Host.Darkness > 0.9f);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<AnimalFlipBoardTarget>().Length);

		Until(() => Shown(T("RightHanded")));
		Assert.True(Host.TapText(T("RightHanded")));
		Until(() => Shown(T("KeepTargetUp")));
		Host.Wait(2);
		Assert.True(Host.TapText("OK"));
		Until(() => Shown(T("FingerControlAlternative")));
		Host.Wait(2);
		Assert.True(Host.TapText("OK"));
		Until(() => Shown(T("Message_YourChallengeBegins")));
		Until(() => Shown(T("You") + ":") && Shown("Bjorn:") && Singletons.gameManager.isStageActive);
		Assert.Equal(MusicManager.Song.Bjorn, Play.Field<MusicManager.Song>(MusicManager.instance, "activeSong"));
		NoExceptions();

		Play.Bjorn();   // asked once: the next launch goes straight to the stage
		Until(() => Singletons.gameManager.isStageActive);
		Assert.False(Shown("OK") || Shown(T("Message_YourChallengeBegins")));
	}

	[Fact]
	public void TouchShotFliesWithTheArrowCameraHitsTheBoarAndScoresIntoTheIngameMenu()
	{
		Play.NewGame();
		Camera scenery = CameraManager.Instance.MainCamera;
		Animal boar = Play.Target("Target_Boar");
		var (bow, arrow) = Play.Aim(boar);
		Host.Touch((1, TouchPhase.Ended, arrow.x, arrow.y));
		ArrowControls shot = ArcherPlayer.instance.shotArrowControls;
		Assert.Equal(ArrowControls.EState.Flying, shot.State);
		Assert.Same(shot.arrowFollowCamera._camera, CameraManager.Instance.MainCamera);
		Until(() => boar.currentHitPoints == 0, 1);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(score > 48);   // 40 + kill bonus 8, with the bonuses of a moving board
		Assert.True(Shown("KO! 48"));

		Host.Touch((0, TouchPhase.Ended, bow.x, bow.y));
		Until(() => CameraManager.Instance.MainCamera == scenery && ArcherPlayer.instance.IsStartingPosition(), 5);
		Until(() => Shown(score.ToString()), 5);   // the texts rose into the in-game menu
		Assert.DoesNotContain(Singletons.gameManager.GetTargets(), t => t == boar);
		NoExceptions();
	}

	[Fact]
	public void TooShortADrawShootsNothingAndAShotIntoTheGroundScoresNothing()
	{
		Play.NewGame();
		Animal fox = Play.Target("Target_Fox");
		var (bow, arrow) = Play.Aim(fox, draw: 80);
		Host.Touch((1, TouchPhase.Ended, arrow.x, arrow.y));
		Assert.Null(ArcherPlayer.instance.shotArrowControls);

		Host.Touch((1, TouchPhase.Began, bow.x, bow.y - 150));   // the arrow drawn again, the bow lowered
		Host.Touch((0, TouchPhase.Moved, bow.x, bow.y - 400), (1, TouchPhase.Moved, bow.x, bow.y - 550));
		Host.Wait(0.3f);
		Host.Touch((1, TouchPhase.Ended, bow.x, bow.y - 550));
		ArrowControls shot = ArcherPlayer.instance.shotArrowControls;
		Until(() => shot.State == ArrowControls.EState.Stuck, 2);
		Assert.Equal("Terrain", shot.transform.parent.name);
		Assert.Equal(0, ArcherPlayer.instance.stageScore);
		Until(() => shot == null, 2);
	}

	[Fact]
	public void EditorClickOnATargetShootsAtIt()
	{
		Play.NewGame(editor: true);
		Host.SetEditorControls(true);
		Animal goat = Play.Target("Target_Goat");
		Host.Wait(0.5f);   // the boards show once they run
		Vector2 at = Play.OnScreen(goat.GetTargetPoint());
		Host.Mouse(at.x, at.y, true);
		Host.Mouse(at.x, at.y, false);
		Assert.NotNull(ArcherPlayer.instance.shotArrowControls);
		Until(() => goat.currentHitPoints < 40, 3);
		Assert.True(ArcherPlayer.instance.stageScore > 0);
	}
}

// Damage, kill bonus, multiplier and the distance and speed bonuses; the score texts.
public class ScoringTests
{
	static RaycastHit At(Animal a) => new RaycastHit { point = a.GetTargetPoint() };

	// No distance or speed bonus: every bonus radius and speed out of reach.
	static void NoBonuses()
	{
		ArcherPosition position = ArcherPlayer.instance.archerPosition;
		position.nearRadius = position.midRadius = position.farRadius = 1000;
		Singletons.gameManager.kSpeedForBonusMoving = Singletons.gameManager.kSpeedForBonusFast = Singletons.gameManager.kSpeedForBonusVeryFast = 1000;
	}

	[Fact]
	public void DamageScoresTheLostHealthTheKillBonusOnTheKillingHitTimesTheAnimalsMultiplier()
	{
		Play.NewGame();
		Host.Wait(0.5f);
		NoBonuses();
		Archer player = ArcherPlayer.instance;
		Animal goat = Play.Target("Target_Goat"), fox = Play.Target("Target_Fox");   // 40 and 30 health, x1.5 and x4 in Wilbur

		Assert.False(goat.OnDirectArrowHit(At(goat), 30, Vector3.forward, player, out int first));
		Assert.Equal(45, first);   // 30 x 1.5
		Assert.Equal(10, goat.currentHitPoints);
		Assert.True(goat.OnDirectArrowHit(At(goat), 30, Vector3.forward, player, out int kill));
		Assert.Equal(27, kill);   // (10 left + ceil(0.2 x 40)) x 1.5
		Assert.True(fox.OnDirectArrowHit(At(fox), 100, Vector3.forward, player, out int foxKill));
		Assert.Equal(144, foxKill);   // (30 + 6) x 4
		Assert.Equal(45 + 27 + 144, player.stageScore);

		Assert.False(goat.OnDirectArrowHit(At(goat), 30, Vector3.forward, player, out int dying));   // no longer alive
		Assert.Equal(0, dying);
		Until(() => !Singletons.gameManager.GetTargets().Contains(goat), 2);   // flipped over, then dead
		Assert.NotEqual(Quaternion.Euler(90, 0, 0), goat.transform.localRotation);
		Assert.Equal(45 + 27 + 144, player.stageScore);
	}

	[Fact]
	public void DistanceAndSpeedBonusesGrowWithTheRadiusPassedAndTheTargetsSpeed()
	{
		Play.NewGame();
		Host.Wait(0.5f);
		NoBonuses();
		Archer player = ArcherPlayer.instance;
		ArcherPosition position = player.archerPosition;
		GameManager game = Singletons.gameManager;
		Animal boar = Play.Target("Target_Boar");   // 18 m away, running at 0.5 m/s
		boar.SetHitPoints(1000);
		int Gain()
		{
			int before = player.stageScore;
			Assert.False(boar.OnDirectArrowHit(At(boar), 3, Vector3.forward, player, out int score));
			Assert.Equal(3, score);
			return player.stageScore - before;
		}

		Assert.Equal(3, Gain());
		position.farRadius = 15;   // factor 4: 4 x 3 x 3 / 3
		Assert.Equal(3 + 12, Gain());
		position.midRadius = 15; position.farRadius = 20;   // factor 3
		Assert.Equal(3 + 8, Gain());
		position.nearRadius = 15; position.midRadius = 20;   // factor 2
		Assert.Equal(3 + 4, Gain());
		position.nearRadius = 20;
		game.kSpeedForBonusVeryFast = 0.3f;   // factor 4: 3 x 3 / 3
		Assert.Equal(3 + 3, Gain());
		game.kSpeedForBonusFast = 0.3f; game.kSpeedForBonusVeryFast = 1;   // factor 3
		Assert.Equal(3 + 2, Gain());
		game.kSpeedForBonusMoving = 0.3f; game.kSpeedForBonusFast = 1;   // factor 2
		Assert.Equal(3 + 1, Gain());
		Assert.Equal(0, boar.ComputeDistanceBonusScore(0, 30));
		Assert.Equal(0, boar.ComputeSpeedBonusScore(0, 30));
		Time.timeScale = 3;   // longer frames, then a frame with no time: the same speed, the same bonus
		Host.Wait(0.1f);
		Assert.Equal(3 + 1, Gain());
		Time.timeScale = 0;
		Host.Frame();
		Assert.Equal(3 + 1, Gain());
	}

	[Fact]
	public void ScoreTextsRiseAndAreSentIntoTheIngameMenusScores()
	{
		Play.NewGame();
		Host.Wait(0.5f);
		Animal deer = Play.Target("Target_Deer_A");
		deer.OnDirectArrowHit(At(deer), 50, Vector3.forward, ArcherPlayer.instance, out int score);
		int total = ArcherPlayer.instance.stageScore;
		Assert.True(total > score);   // 25 m away and running: both bonuses
		Until(() => Shown(string.Format(T("SpeedBonus"), total - score - (score * 4 / 3))), 1);
		Assert.True(Shown(score.ToString()) && Shown(string.Format(T("DistanceBonus"), score * 4 / 3)));
		Host.Wait(3);   // the player's texts wait for the arrow camera
		Assert.DoesNotContain(total.ToString(), Texts());

		bool sent = false;
		Singletons.scoreTextManager.SendAllScoreTextsToIngameMenu(() => sent = true);
		Until(() => sent, 3);
		Assert.True(Shown(total.ToString()));
		Assert.DoesNotContain(score.ToString(), Texts());
		sent = false;
		Singletons.scoreTextManager.SendAllScoreTextsToIngameMenu(() => sent = true);   // none left: at once
		Assert.True(sent);
	}

	// A text returned to its pool halfway through its fade-in fades in fully when it is used again;
	// while no text can show (paused), the whole score, bonuses too, goes into the in-game menu.
	[Fact]
	public void AReusedScoreTextShowsFullyAndAScoreWithNoTextsGoesWholeIntoTheIngameMenu()
	{
		Play.NewGame();
		Host.Wait(0.5f);
		Animal deer = Play.Target("Target_Deer_A");
		deer.SetHitPoints(1000);
		deer.OnDirectArrowHit(At(deer), 3, Vector3.forward, ArcherPlayer.instance, out _);
		Host.Wait(0.1f);
		Singletons.scoreTextManager.ClearAllScoreTextsImmediately();
		deer.OnDirectArrowHit(At(deer), 3, Vector3.forward, ArcherPlayer.instance, out _);
		Host.Wait(1);
		Assert.All(Object.FindObjectsOfType<ScoreText>(), t => Assert.Equal(1, t.transform.Find("TextMesh").GetComponent<Renderer>().material.color.a));

		Singletons.scoreTextManager.ClearAllScoreTextsImmediately();
		int shown = ArcherPlayer.instance.stageScore;
		Until(() => Shown(shown.ToString()), 1);
		Singletons.gameManager.Pause();
		deer.OnDirectArrowHit(At(deer), 50, Vector3.forward, ArcherPlayer.instance, out int score);
		Singletons.gameManager.Unpause();
		Assert.True(ArcherPlayer.instance.stageScore > shown + score);   // with the bonuses
		Until(() => Shown(ArcherPlayer.instance.stageScore.ToString()), 1);
	}

	// A board with no clip on it or above it falls and dies as well.
	[Fact]
	public void ABoardWithoutAnAnimationFallsAndDies()
	{
		Play.NewGame();
		GameObject system = Play.Target("Target_Fox").transform.parent.gameObject;
		system.SetActive(false);
		GameObject copy = Object.Instantiate(system);
		system.SetActive(true);
		Object.Destroy(copy.GetComponent<Animation>());
		Host.Frame();
		copy.SetActive(true);
		Animal still = copy.GetComponentInChildren<Animal>();
		Host.Wait(0.5f);
		still.Reset();   // as a stage start does
		Assert.True(still.OnDirectArrowHit(At(still), 100, Vector3.forward, ArcherPlayer.instance, out _));
		Until(() => !Singletons.gameManager.GetTargets().Contains(still), 2);
		Host.Wait(0.5f);
		NoExceptions();
	}
}

// The computer opponent; the catapult's ducks.
public class OpponentTests
{
	static ArrowTarget Choose(ComputerArcher opponent, out bool shootable)
	{
		object[] args = { false };
		var target = (ArrowTarget)typeof(ComputerArcher).GetMethod("ChooseTarget", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(opponent, args);
		shootable = (bool)args[0];
		return target;
	}

	[Fact]
	public void OpponentPicksATargetDrawsShootsScoresIntoTheIngameMenuAndShowsItsFaces()
	{
		Play.NewGame();
		ComputerArcher opponent = Singletons.gameManager.opponent;
		OpponentWidget widget = IngameMenu.instance.opponentWidget;
		var faces = new System.Collections.Generic.HashSet<OpponentWidget.FaceExpression>();
		bool watched = false;
		Until(() =>
		{
			faces.Add(Play.Field<OpponentWidget.FaceExpression>(widget, "faceExpression"));
			watched |= Play.Field<Material>(widget, "mat").mainTexture is RenderTexture;   // its arrow camera in the widget
			return opponent.stageScore > 0;
		}, 90);
		Assert.Contains(OpponentWidget.FaceExpression.DRAWING_BOW, faces);
		Assert.True(faces.Contains(OpponentWidget.FaceExpression.SEARCHING_LEFT) || faces.Contains(OpponentWidget.FaceExpression.SEARCHING_RIGHT));
		Assert.True(watched);
		Until(() => Shown(opponent.stageScore.ToString()) && Play.Field<OpponentWidget.FaceExpression>(widget, "faceExpression") == OpponentWidget.FaceExpression.OWN_HIT_EASY, 5);
		Assert.Equal(0, ArcherPlayer.instance.stageScore);
		NoExceptions();
	}

	[Fact]
	public void OpponentChoosesOnlyTargetsWithAClearLineAndTheFoxOnlyWhenNoOtherIsLeft()
	{
		Play.NewGame();
		Host.Wait(0.5f);
		ComputerArcher opponent = Singletons.gameManager.opponent;
		Animal fox = Play.Target("Target_Fox");
		for (int i = 0; i < 10; i++)
		{
			ArrowTarget any = Choose(opponent, out bool shootable);
			Assert.True(shootable);
			Assert.NotSame(fox, any);
		}
		GameObject left = new GameObject("Wall"), right = new GameObject("Wall");   // across the lines to all but the fox
		left.AddComponent<BoxCollider>().size = new Vector3(2.8f, 4, 0.2f);
		left.transform.position = new Vector3(0.4f, 1, 10);
		right.AddComponent<BoxCollider>().size = new Vector3(3.8f, 4, 0.2f);
		right.transform.position = new Vector3(5.1f, 1, 10);
		Host.Frame();
		Assert.Same(fox, Choose(opponent, out _));
		left.transform.position = new Vector3(2, 1, 10);
		left.GetComponent<BoxCollider>().size = new Vector3(10, 4, 0.2f);
		Host.Frame();
		Assert.Null(Choose(opponent, out bool anyShootable));
		Assert.False(anyShootable);
	}

	[Fact]
	public void CatapultCocksLoadsAndFlingsADuckThatEscapesOnLandingThenWaitsForTheNext()
	{
		Play.Bjorn();
		Until(() => Singletons.gameManager.isStageActive);
		Catapult catapult = UnityEngine.Object.FindObjectOfType<Catapult>();
		CatapultDuck duck = null;
		Until(() => (duck = UnityEngine.Object.FindObjectOfType<CatapultDuck>()) != null, 15);
		Assert.Equal(4, Play.Field<int>(catapult, "duckAmmo"));
		Assert.False(duck.IsReady());   // on the arm
		Until(() => duck.IsReady() && Singletons.gameManager.GetTargets().Contains(duck), 5);
		Vector3 released = duck.transform.position;
		Host.Wait(1);
		Assert.True(duck.transform.position.x > released.x + 5);   // flying across
		Assert.True(((ITargetSpawner)catapult).HasMoreTargetsToSpawn());
		Until(() => duck == null, 15);   // landed on the ground
		Assert.DoesNotContain(Singletons.gameManager.GetTargets(), t => t is CatapultDuck);
		Until(() => UnityEngine.Object.FindObjectOfType<CatapultDuck>() != null, 15);
		Assert.Equal(3, Play.Field<int>(catapult, "duckAmmo"));
		NoExceptions();
	}
}
