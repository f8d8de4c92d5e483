using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

// Playing a stage to its end through the host's main scene and the level scenes: a launch on a
// prepared save, the level's targets killed by one archer through the game's damage path, the
// stage-end menus read from the screen and answered with taps.
public static class StagePlay
{
	public static string T(string key) => TranslationManager.Instance.GetText(key);

	public static bool Shown(string text) => Host.Screen().Any(s => s.Text.Contains(text));

	// Runs frames until the condition holds (at most the given game time), looking every 0.1 s.
	public static void Until(Func<bool> condition, float seconds = 20)
	{
		for (int i = 0; i < seconds / 0.1f && !condition(); i++)
			Host.Wait(0.1f);
		Assert.True(condition(), "still waiting at " + Time.time + " s; screen: " + string.Join(" | ", Host.Screen()));
	}

	// A second launch on a save with the tutorial and the first-time menus done, changed by
	// prepare; paid: the final three bought, the purchase handed to the game by this test code.
	public static string Launch(Action<ConfigurationManager> prepare = null, bool paid = false)
	{
		string dir = Path.Combine(Path.GetTempPath(), "archery-tests", Guid.NewGuid().ToString("N"));
		Game.Start(dir);
		ConfigurationManager cm = ConfigurationManager.Instance;
		cm.hasShownTutorial = cm.askedHandedness = cm.hasShownKeepTargetUpTip = cm.hasShownFingerControlTip = true;
		if (paid)
		{
			string id = StoreManager.Instance.GetIPAKey(StoreManager.BMProduct.FinalThree);
			var product = new Product(new ProductDefinition(id, ProductType.NonConsumable), new ProductMetadata("$1.99", "Final three"));
			StoreManager.Instance.ProcessPurchase(new PurchaseEventArgs(product));
		}
		prepare?.Invoke(cm);
		Game.Start(dir);
		return dir;
	}

	// Taps the board with the text, once it is up.
	public static void Tap(string text)
	{
		Until(() => Shown(text));
		Assert.True(Host.TapText(text));
	}

	// Taps the OK board once its menu has slid in.
	public static void Ok()
	{
		Until(() => Shown("OK"));
		Host.Wait(1.5f);
		Assert.True(Host.TapText("OK"));
	}

	// Once the stage runs, the scorer's hits kill every target (none scores when scorer is null:
	// the targets escape) until the stage ends; then its menu's Ok board comes up.
	public static void PlayStage(Func<Archer> scorer)
	{
		GameManager game = Singletons.gameManager;
		Until(() =>
		{
			if (Shown("OK"))   // a first-time tip
			{
				Host.Wait(1.5f);
				Host.TapText("OK");
			}
			return game.isStageActive && !game.isPaused;
		}, 60);
		Until(() =>
		{
			foreach (ArrowTarget target in game.GetTargets().ToArray())
				if (scorer == null)
					target.Escape();
				else if (target.IsReady())
					target.OnDirectArrowHit(new RaycastHit { point = target.transform.position }, 1000, Vector3.forward, scorer(), out int _);
			return !game.isStageActive;
		}, 150);
		Until(() => Shown("OK"));
		NoExceptions();
	}

	public static void NoExceptions() =>
		Assert.False(Engine.LogHistory.Any(l => l.StartsWith("Exception")), string.Join("\n", Engine.LogHistory.Where(l => l.StartsWith("Exception"))));

	public static Archer Player() => ArcherPlayer.instance;
	public static Archer Opponent() => Singletons.gameManager.opponent;
}

// Job 8: the end of a stage, its menus, what is saved, and what Ok loads.
public class StageEndTests
{
	const LevelsManager.Level Wilbur = LevelsManager.Level.Wilbur, Bjorn = LevelsManager.Level.Bjorn, Fitzroy = LevelsManager.Level.Fitzroy;
	const LevelsManager.Stage One = LevelsManager.Stage.One, Two = LevelsManager.Stage.Two;

	[Fact]
	public void WonFirstStageShowsTheNextStageMenuSavesHighscoreAndUnlockAndOkLoadsStageTwoWithAnAd()
	{
		string dir = StagePlay.Launch();
		StagePlay.Tap(StagePlay.T("NewGame"));
		StagePlay.PlayStage(StagePlay.Player);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(score > 0);
		Assert.True(StagePlay.Shown(string.Format(StagePlay.T("YouWonThisRound"), score, 0) + "\n\n" + StagePlay.T("NewHighScore")));

		int ads = Advertisement.ShowCount;
		StagePlay.Tap("OK");
		StagePlay.Until(() => StagePlay.Shown(StagePlay.T("WilburTheNovice")));
		Assert.Equal(ads + 1, Advertisement.ShowCount);
		Assert.Equal((Wilbur, Two), (LevelsManager.instance.level, LevelsManager.instance.stage));
		StagePlay.Until(() => Singletons.gameManager.playerArcherPosition != null);

		Game.Start(dir);   // what the next launch finds
		ConfigurationManager cm = ConfigurationManager.Instance;
		Assert.Equal(score, cm.GetHighScore(Wilbur));
		Assert.True(cm.GetIsBeaten(Wilbur, One) && cm.GetIsUnlocked(Wilbur, Two));
		Assert.False(cm.GetIsBeaten(Wilbur, Two) || cm.GetIsUnlocked(Bjorn, One));
	}

	[Fact]
	public void LostStageShowsTheStageLostMenuKeepsTheHighscoreAndOkReplaysTheStage()
	{
		StagePlay.Launch(cm => cm.SetHighScore(Wilbur, 7));
		StagePlay.Tap(StagePlay.T("NewGame"));
		StagePlay.PlayStage(StagePlay.Opponent);
		int score = Singletons.gameManager.opponent.stageScore;
		Assert.True(score > 0);
		Assert.True(StagePlay.Shown(string.Format(StagePlay.T("YourOpponentBeatYou"), 0, score) + "\n\n" + string.Format(StagePlay.T("HighScore"), 7)));

		StagePlay.Tap("OK");
		StagePlay.Until(() => StagePlay.Shown(StagePlay.T("WilburTheNovice")));
		Assert.Equal((Wilbur, One), (LevelsManager.instance.level, LevelsManager.instance.stage));
		ConfigurationManager cm = ConfigurationManager.Instance;
		Assert.False(cm.GetIsBeaten(Wilbur, One) || cm.GetIsUnlocked(Wilbur, Two));
		Assert.Equal(7, cm.GetHighScore(Wilbur));
	}

	// A first start on an empty save that never shows the main menu: the tutorial, then Wilbur's and
	// Bjorn's stages won one after another (the first-time tips answered on the way).
	[Fact]
	public void WonSecondStageShowsTheEndResultAdvancesToTheNextOpponentAndOffersAnUnpaidPlayerTheFinalThree()
	{
		Game.Start(Path.Combine(Path.GetTempPath(), "archery-tests", Guid.NewGuid().ToString("N")));
		StagePlay.Tap(StagePlay.T("RightHanded"));
		StagePlay.Ok();   // the how-to-shoot video
		foreach (string name in new[] { "Target_Deer_A", "Target_Boar", "Target_Goat" })
		{
			StagePlay.Ok();
			StagePlay.Until(() => !Singletons.gameManager.isPaused && !Singletons.guiManager.areControlsFrozen);
			ArrowTarget target = UnityEngine.Object.FindObjectsOfType<ArrowTarget>().First(t => t.name == name);
			target.OnDirectArrowHit(new RaycastHit { point = target.transform.position }, 1000, Vector3.forward, ArcherPlayer.instance, out int _);
			Host.Wait(1.2f);
			ArcherPlayer.instance.OnArrowCameraReturned();
		}
		StagePlay.Ok();
		for (int stage = 0; stage < 3; stage++)
		{
			StagePlay.PlayStage(StagePlay.Player);
			StagePlay.Tap("OK");
		}
		StagePlay.PlayStage(StagePlay.Player);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(StagePlay.Shown(string.Format(StagePlay.T("YourAreVictorious"), score, 0)));
		Assert.Equal((Fitzroy, One), (LevelsManager.instance.level, LevelsManager.instance.stage));
		Assert.True(ConfigurationManager.Instance.GetIsBeaten(Bjorn, Two) && ConfigurationManager.Instance.GetIsUnlocked(Fitzroy, One));

		int ads = Advertisement.ShowCount;
		StagePlay.Tap("OK");
		StagePlay.Until(() => StagePlay.Shown(string.Format(StagePlay.T("Price:"), "")));
		Assert.Equal(ads, Advertisement.ShowCount);
		Assert.Null(GameObject.Find("ManagerObjects/Menus/LoadingMenuPortrait"));
		StagePlay.NoExceptions();
	}

	[Fact]
	public void DrawEndsInTheStageLostMenuAndBeatsNothing()
	{
		StagePlay.Launch();
		StagePlay.Tap(StagePlay.T("NewGame"));
		StagePlay.PlayStage(null);
		Assert.True(StagePlay.Shown(string.Format(StagePlay.T("YourOpponentBeatYou"), 0, 0)));
		Assert.Equal(One, LevelsManager.instance.stage);
		Assert.False(ConfigurationManager.Instance.GetIsBeaten(Wilbur, One));
	}

	[Fact]
	public void OnStageWonBeatsTheStageAndUnlocksTheNextStageOrOpponentOnlyTheFirstTime()
	{
		TestWorld.Fresh();
		var go = new GameObject("LevelsManager");
		go.SetActive(false);
		LevelsManager levels = go.AddComponent<LevelsManager>();
		ConfigurationManager cm = ConfigurationManager.Instance;

		levels.level = Bjorn;
		levels.OnStageWon(One);
		Assert.True(cm.GetIsBeaten(Bjorn, One) && cm.GetIsUnlocked(Bjorn, Two));
		levels.OnStageWon(Two);
		Assert.True(cm.GetIsBeaten(Bjorn, Two) && cm.GetIsUnlocked(Fitzroy, One));
		Assert.False(cm.GetIsUnlocked(Fitzroy, Two));

		levels.level = LevelsManager.Level.Leonard;   // the last: no level after it
		levels.OnStageWon(Two);
		Assert.True(cm.GetIsBeaten(LevelsManager.Level.Leonard, Two));
		Assert.False(cm.GetIsUnlocked(LevelsManager.Level.Tutorial, One));

		levels.level = Wilbur;   // already beaten: nothing more is unlocked
		cm.SetIsBeaten(Wilbur, One, true);
		levels.OnStageWon(One);
		Assert.False(cm.GetIsUnlocked(Wilbur, Two));
	}
}

// Job 18: after Leonard's second stage, the last-opponent and total-score menus, then the credits
// and back to the main menu.
public class CreditsTests
{
	[Fact]
	public void BeatingLeonardLeadsThroughTheTotalScoreAndTheCreditsBackToTheMainMenu()
	{
		const LevelsManager.Level Leonard = LevelsManager.Level.Leonard;
		string dir = StagePlay.Launch(cm =>
		{
			cm.SetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two, true);
			foreach (LevelsManager.Level level in new[] { LevelsManager.Level.Bjorn, LevelsManager.Level.Fitzroy, Leonard })
				cm.SetIsUnlocked(level, LevelsManager.Stage.One, true);
			cm.SetIsBeaten(Leonard, LevelsManager.Stage.One, true);
			cm.SetIsUnlocked(Leonard, LevelsManager.Stage.Two, true);
			cm.SetHighScore(LevelsManager.Level.Wilbur, 100);
			cm.SetHighScore(LevelsManager.Level.Albert, 20);
		}, paid: true);
		StagePlay.Tap(StagePlay.T("Continue"));
		StagePlay.Tap(StagePlay.T("LeonardTheAble"));
		StagePlay.PlayStage(StagePlay.Player);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(StagePlay.Shown(string.Format(StagePlay.T("YouHaveBeatenTheLastOpponent"), score, 0)));

		StagePlay.Tap("OK");
		StagePlay.Until(() => StagePlay.Shown(string.Format(StagePlay.T("YouBeatTheMerryFive"), score + 120) + "\n" + StagePlay.T("NewHighScore")));
		StagePlay.Tap("OK");

		Renderer background = LevelsManager.instance.transform.Find("BackgroundPlane/Plane").GetComponent<Renderer>();
		StagePlay.Until(() => background.material.mainTexture.name == "CG_parchment");
		StagePlay.Until(() => MusicManager.instance.GetComponentsInChildren<AudioSource>().Any(s => s.clip != null && s.clip.name == "Credits" && s.volume == 1));
		foreach (var (key, portrait) in new[] { ("SamTheModeller", "Sam_credits"), ("KimTheAllrounder", "Kim_credits"), ("RobTheCoder", "Rob_credits") })
			StagePlay.Until(() => StagePlay.Shown(StagePlay.T(key))
				&& UnityEngine.Object.FindObjectsOfType<Renderer>().Any(r => r.material.mainTexture != null && r.material.mainTexture.name == portrait));
		StagePlay.Until(() => StagePlay.Shown(StagePlay.T("Credits")));
		float y = Host.Screen().First(s => s.Text == StagePlay.T("Credits")).Y;
		Host.Wait(1);
		Assert.True(Host.Screen().First(s => s.Text == StagePlay.T("Credits")).Y > y);
		StagePlay.Until(() => StagePlay.Shown(StagePlay.T("Continue")), 40);
		Assert.Equal("Background", background.material.mainTexture.name);
		StagePlay.NoExceptions();

		Game.Start(dir);
		Assert.Equal(score + 120, ConfigurationManager.Instance.GetTotalHighscore());
	}
}
