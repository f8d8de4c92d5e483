/*
 * Plays stages to their end through the host's scene, then checks the end menu's text, what the
 * save keeps and what the Ok board loads next. StagePlay.PlayStage first waits for the stage to
 * run, answering first-time tips on the way. It then gives every ready target a hit at speed 1000,
 * credited to the chosen archer, or makes each target escape, until the stage ends and an OK board
 * shows. Some tests then call Game.Start again on the same save folder to read what was written.
 * The last StageEndTests test calls LevelsManager.OnStageWon directly.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Playing a stage to its end through the host's main scene and the level scenes: the level's
// targets killed by one archer through the game's damage path.
public static class StagePlay
{
	// Once the stage runs, the scorer's hits kill every target (none scores when scorer is null:
	// the targets escape) until the stage ends; then its menu's Ok board comes up.
	public static void PlayStage(Func<Archer> scorer)
	{
		GameManager game = Singletons.gameManager;
		// Waits at most 60 s of game time. Before tapping a tip's OK, it allows the same 1.5 s
		// that Up allows a board to flap in.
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
			// The target list is copied first, so a kill or escape that changes the game's targets
			// cannot disturb the loop. A target that is not ready yet is tried again on the next
			// frame, for up to 150 s.
			foreach (ArrowTarget target in game.GetTargets().ToArray())
				if (scorer == null)
					target.Escape();
				else if (target.IsReady())
					target.OnDirectArrowHit(new RaycastHit { point = target.transform.position }, 1000, Vector3.forward, scorer(), out int _);
			return !game.isStageActive;
		}, 150);
		// Waits up to the default 20 s for the end menu's OK board, then fails the test on any
		// logged exception.
		Until(() => Shown("OK"));
		NoExceptions();
	}

	/// <summary>
	/// Player and Opponent are passed as method groups, so the archer is read when each hit is made
	/// rather than when the stage starts.
	/// </summary>
	public static Archer Player() => ArcherPlayer.instance;
	public static Archer Opponent() => Singletons.gameManager.opponent;
}

// The end of a stage, its menus, what is saved, and what Ok loads.
public class StageEndTests
{
	/// <summary>
	/// These short local names stand for the level and stage values that the tests below assert on.
	/// </summary>
	const LevelsManager.Level Wilbur = LevelsManager.Level.Wilbur, Bjorn = LevelsManager.Level.Bjorn, Fitzroy = LevelsManager.Level.Fitzroy;
	const LevelsManager.Stage One = LevelsManager.Stage.One, Two = LevelsManager.Stage.Two;

	[Fact]
	public void WonFirstStageShowsTheNextStageMenuSavesHighscoreAndUnlockAndOkLoadsStageTwoWithAnAd()
	{
		string dir = Launch();
		Tap(T("NewGame"));
		StagePlay.PlayStage(StagePlay.Player);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(score > 0);
		// The second score is 0 because the opponent never hit anything. On a fresh save, any
		// positive score also shows the new-high-score line.
		Assert.True(Shown(string.Format(T("YouWonThisRound"), score, 0) + "\n\n" + T("NewHighScore")));

		// The ad count is read before Ok so the test can tell that loading stage Two shows exactly
		// one ad.
		int ads = Advertisement.ShowCount;
		Tap("OK");
		Until(() => Shown(T("WilburTheNovice")));
		Assert.Equal(ads + 1, Advertisement.ShowCount);
		Assert.Equal((Wilbur, Two), (LevelsManager.instance.level, LevelsManager.instance.stage));
		// Waits until stage Two has placed the player before the restart below reads the save.
		Until(() => Singletons.gameManager.playerArcherPosition != null);

		Game.Start(dir);   // what the next launch finds
		ConfigurationManager cm = ConfigurationManager.Instance;
		Assert.Equal(score, cm.GetHighScore(Wilbur));
		Assert.True(cm.GetIsBeaten(Wilbur, One) && cm.GetIsUnlocked(Wilbur, Two));
		// Only the stage that was won is beaten, and only the stage right after it is unlocked.
		Assert.False(cm.GetIsBeaten(Wilbur, Two) || cm.GetIsUnlocked(Bjorn, One));
	}

	[Fact]
	public void LostStageShowsTheStageLostMenuKeepsTheHighscoreAndOkReplaysTheStage()
	{
		// Presets a high score of 7, which the lost stage must leave as it is.
		Launch(cm => cm.SetHighScore(Wilbur, 7));
		Tap(T("NewGame"));
		StagePlay.PlayStage(StagePlay.Opponent);
		int score = Singletons.gameManager.opponent.stageScore;
		Assert.True(score > 0);
		// This time the player's score is 0 and the opponent's is the stage score. The high-score
		// line shows the kept 7.
		Assert.True(Shown(string.Format(T("YourOpponentBeatYou"), 0, score) + "\n\n" + string.Format(T("HighScore"), 7)));

		Tap("OK");
		Until(() => Shown(T("WilburTheNovice")));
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
		// Uses a fresh save with Game.Start rather than Launch, so the handedness question and the
		// tutorial come first.
		Game.Start(Fresh());
		Tap(T("RightHanded"));
		Tap("OK");   // the how-to-shoot video
		foreach (string name in new[] { "Target_Deer_A", "Target_Boar", "Target_Goat" })
		{
			Tap("OK");
			Until(() => !Singletons.gameManager.isPaused && !Singletons.guiManager.areControlsFrozen);
			Host.Wait(0.1f);
			ArrowTarget target = UnityEngine.Object.FindObjectsOfType<ArrowTarget>().First(t => t.name == name);
			target.OnDirectArrowHit(new RaycastHit { point = target.transform.position }, 1000, Vector3.forward, ArcherPlayer.instance, out int _);
			// Waits 1.2 s after the kill, then reports the arrow camera's return by hand before
			// the next step's OK.
			Host.Wait(1.2f);
			ArcherPlayer.instance.OnArrowCameraReturned();
		}
		Tap("OK");
		// These three runs are Wilbur One, Wilbur Two and Bjorn One, and each Ok loads the next
		// stage. The run after the loop is Bjorn Two.
		for (int stage = 0; stage < 3; stage++)
		{
			StagePlay.PlayStage(StagePlay.Player);
			Tap("OK");
		}
		StagePlay.PlayStage(StagePlay.Player);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(Shown(string.Format(T("YourAreVictorious"), score, 0)));
		// The level has already moved on to Fitzroy One before Ok is tapped.
		Assert.Equal((Fitzroy, One), (LevelsManager.instance.level, LevelsManager.instance.stage));
		Assert.True(ConfigurationManager.Instance.GetIsBeaten(Bjorn, Two) && ConfigurationManager.Instance.GetIsUnlocked(Fitzroy, One));

		int ads = Advertisement.ShowCount;
		Tap("OK");
		// The price label formatted with an empty price matches whatever price follows it, so the
		// test only checks that a buy offer is shown. Ok shows no ad here, and no loading menu
		// comes up.
		Until(() => Shown(string.Format(T("Price:"), "")));
		Assert.Equal(ads, Advertisement.ShowCount);
		Assert.Null(GameObject.Find("ManagerObjects/Menus/LoadingMenuPortrait"));
		NoExceptions();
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
		// Winning stage Two unlocks only the first stage of the next level.
		levels.OnStageWon(Two);
		Assert.True(cm.GetIsBeaten(Bjorn, Two) && cm.GetIsUnlocked(Fitzroy, One));
		Assert.False(cm.GetIsUnlocked(Fitzroy, Two));

		levels.level = LevelsManager.Level.Leonard;   // the last: no level after it
		levels.OnStageWon(Two);
		Assert.True(cm.GetIsBeaten(LevelsManager.Level.Leonard, Two));
		// There is no level after Leonard, so nothing wraps round to unlock the Tutorial.
		Assert.False(cm.GetIsUnlocked(LevelsManager.Level.Tutorial, One));

		levels.level = Wilbur;   // already beaten: nothing more is unlocked
		cm.SetIsBeaten(Wilbur, One, true);
		levels.OnStageWon(One);
		Assert.False(cm.GetIsUnlocked(Wilbur, Two));
	}
}

// After Leonard's second stage, the last-opponent and total-score menus, then the credits
// and back to the main menu.
public class CreditsTests
{
	[Fact]
	public void BeatingLeonardLeadsThroughTheTotalScoreAndTheCreditsBackToTheMainMenu()
	{
		const LevelsManager.Level Leonard = LevelsManager.Level.Leonard;
		// Every opponent is reached up to Leonard's stage Two, and the final three are paid for.
		// The saved high scores of 100 and 20 make 120 for the total.
		string dir = Launch(cm =>
		{
			cm.SetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two, true);
			foreach (LevelsManager.Level level in new[] { LevelsManager.Level.Bjorn, LevelsManager.Level.Fitzroy, Leonard })
				cm.SetIsUnlocked(level, LevelsManager.Stage.One, true);
			cm.SetIsBeaten(Leonard, LevelsManager.Stage.One, true);
			cm.SetIsUnlocked(Leonard, LevelsManager.Stage.Two, true);
			cm.SetHighScore(LevelsManager.Level.Wilbur, 100);
			cm.SetHighScore(LevelsManager.Level.Albert, 20);
			cm.areFinalThreePurchased = true;
		});
		Tap(T("Continue"));
		Tap(T("LeonardTheAble"));
		StagePlay.PlayStage(StagePlay.Player);
		int score = ArcherPlayer.instance.stageScore;
		Assert.True(Shown(string.Format(T("YouHaveBeatenTheLastOpponent"), score, 0)));

		Tap("OK");
		// The total adds this stage to the saved 120: a score of 50 would show 170, which is a new
		// high score.
		Until(() => Shown(string.Format(T("YouBeatTheMerryFive"), score + 120) + "\n" + T("NewHighScore")));
		Tap("OK");

		// The credits swap the background plane's texture to parchment. The check at the end
		// confirms that the plain background comes back.
		Renderer background = LevelsManager.instance.transform.Find("BackgroundPlane/Plane").GetComponent<Renderer>();
		Until(() => background.material.mainTexture.name == "CG_parchment");
		Until(() => MusicManager.instance.GetComponentsInChildren<AudioSource>().Any(s => s.clip != null && s.clip.name == "Credits" && s.volume == 1));
		// Each credit's name must be shown together with its portrait texture.
		foreach (var (key, portrait) in new[] { ("SamTheModeller", "Sam_credits"), ("KimTheAllrounder", "Kim_credits"), ("RobTheCoder", "Rob_credits") })
			Until(() => Shown(T(key))
				&& UnityEngine.Object.FindObjectsOfType<Renderer>().Any(r => r.material.mainTexture != null && r.material.mainTexture.name == portrait));
		Until(() => Shown(T("Credits")));
		// The Credits text must be higher on screen one second later than it was, showing that it
		// scrolls.
		float y = Host.Screen().First(s => s.Text == T("Credits")).Y;
		Host.Wait(1);
		Assert.True(Host.Screen().First(s => s.Text == T("Credits")).Y > y);
		// Allows up to 40 s for the credits to finish and the main menu's Continue board to
		// return.
		Until(() => Shown(T("Continue")), 40);
		Assert.Equal("Background", background.material.mainTexture.name);
		NoExceptions();

		Game.Start(dir);
		Assert.Equal(score + 120, ConfigurationManager.Instance.GetTotalHighscore());
	}
}
