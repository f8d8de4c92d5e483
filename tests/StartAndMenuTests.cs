using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Start, menus, Escape and Quit, About and links, and translations through the host's main scene:
// taps on the points Host.Screen() computes, and what the screen and the engine's log then show.
public class StartAndMenuTests
{
	// The main menu is ready (its boards flapped in) that many times since the launch.
	static void MainMenuReady(int times) => Until(() => Logged("EtceteraAndroid: askForReview(") == times);

	static void Unlock(ConfigurationManager cm, LevelsManager.Level level, LevelsManager.Stage stage = LevelsManager.Stage.One) =>
		cm.SetIsUnlocked(level, stage, true);

	// The loading menu is up with the text on one of its boards.
	static bool LoadingShows(string menu, string text)
	{
		GameObject go = GameObject.Find("ManagerObjects/Menus/" + menu);
		return go != null && go.GetComponentsInChildren<TextMesh>().Any(t => t.text == text) && Shown(text);
	}

	// The first run (no save) loads the Tutorial, its loading menu reading the table.
	[Fact]
	public void FirstStartLoadsTheTutorial()
	{
		Game.Start(Fresh());
		Until(() => LoadingShows("LoadingMenuNoPortrait", "Loading..."));
		Assert.Equal(LevelsManager.Level.Tutorial, LevelsManager.instance.level);
		Assert.DoesNotContain("New game", Texts());
		NoExceptions();
	}

	// A later run slides in the main menu with its boards (Quit on Android), the menu song
	// plays, and the ready menu asks the plug-in for a review prompt.
	[Fact]
	public void LaterStartShowsTheMainMenuAndAsksForAReview()
	{
		Launch();
		MainMenuReady(1);
		Assert.Equal(new[] { "Archery", "New game", "Tutorial", "About", "Other game 1", "Other game 2", "Quit" }, Texts());
		Assert.Equal(1, Logged("askForReview(20, 200, 200, Rate this game, Enjoying the game?"));
		Assert.Contains(MusicManager.instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "MainMenuBirds");
		NoExceptions();
	}

	// New game loads Wilbur's stage One, the loading menu showing his name.
	[Fact]
	public void NewGameLoadsWilburStageOne()
	{
		Launch();
		Tap("New game");
		Until(() => LoadingShows("LoadingMenuPortrait", "Wilbur the Novice"));
		Assert.Equal((LevelsManager.Level.Wilbur, LevelsManager.Stage.One), (LevelsManager.instance.level, LevelsManager.instance.stage));
		NoExceptions();
	}

	// Continue opens the resume menu with the unlocked opponents (unpaid: a Buy board for the
	// final three); Back returns; an opponent loads at its first unbeaten stage.
	[Fact]
	public void ContinueOpensTheResumeMenuAndAnOpponentLoadsAtItsFirstUnbeatenStage()
	{
		Launch(cm =>
		{
			Unlock(cm, LevelsManager.Level.Wilbur, LevelsManager.Stage.Two);
			cm.SetIsBeaten(LevelsManager.Level.Wilbur, LevelsManager.Stage.One, true);
			Unlock(cm, LevelsManager.Level.Bjorn);
			Unlock(cm, LevelsManager.Level.Fitzroy);
		});
		Tap("Continue");
		Up("Back");
		Assert.Equal(new[] { "Resume", "Wilbur the Novice", "Bjorn the Mighty", "Unlock 3 more", "Back" }, Texts());
		Tap("Back");
		MainMenuReady(2);
		Assert.Contains("Continue", Texts());

		Tap("Continue");
		Tap("Wilbur the Novice");
		Until(() => LevelsManager.instance.stage == LevelsManager.Stage.Two && LoadingShows("LoadingMenuPortrait", "Wilbur the Novice"));
		Assert.Equal(LevelsManager.Level.Wilbur, LevelsManager.instance.level);
		NoExceptions();
	}

	// Escape chooses the shown Back board (and nothing on the main menu, which has none);
	// on Android the main menu's Quit board ends the app.
	[Fact]
	public void EscapeChoosesTheShownBackBoardAndQuitEndsTheApp()
	{
		Launch(cm => Unlock(cm, LevelsManager.Level.Wilbur, LevelsManager.Stage.Two));
		MainMenuReady(1);
		Host.Key(KeyCode.Escape);
		Host.Wait(2);
		Assert.Contains("Continue", Texts());

		Tap("Continue");
		Up("Back");
		Host.Key(KeyCode.Escape);
		MainMenuReady(2);
		Assert.DoesNotContain("Back", Texts());
		Assert.False(Host.QuitRequested);

		Tap("Quit");
		Until(() => Host.QuitRequested);
		NoExceptions();
	}

	// About opens the about page in the plug-in's web view, a link opens its store page,
	// and each time the main menu comes back. The menu slides out at once, with no stall for the
	// camera pivot's resting yaw.
	[Fact]
	public void AboutAndALinkOpenTheirPagesAndTheMainMenuReturns()
	{
		Launch();
		Tap("About");
		Until(() => Logged("showWebView") > 0, 1);
		MainMenuReady(2);
		Assert.Equal(1, Logged("EtceteraAndroid: showWebView(file:///android_asset/About/index.html)"));

		Tap("Other game 1");
		MainMenuReady(3);
		Assert.Equal(1, Logged("OpenURL: https://play.google.com/store/apps/details?id="));
		Assert.Contains("Other game 1", Texts());
		NoExceptions();
	}

	// A German system language reads the German column (and About opens the German page);
	// a key the table lacks shows as "!key" and is logged.
	[Fact]
	public void GermanSystemLanguageReadsTheGermanColumnAndAMissingKeyShowsItself()
	{
		Launch(language: SystemLanguage.German);
		MainMenuReady(1);
		Assert.Equal(new[] { "Bogenschießen", "Neues Spiel", "Tutorial", "Info", "Anderes Spiel 1", "Anderes Spiel 2", "Beenden" }, Texts());
		Tap("Info");
		Until(() => Logged("showWebView(file:///android_asset/About/German.html)") > 0);

		Assert.Equal("!NoSuchKey", TranslationManager.Instance.GetText("NoSuchKey"));
		Assert.Contains("Error: No entry for 'NoSuchKey'", Engine.LogHistory);
		NoExceptions();
	}

	// TranslationManager: the system language's column, else English (wherever it stands); line 2
	// and empty lines skipped; <br> a line break.
	[Fact]
	public void TranslationsTakeTheSystemLanguagesColumnElseEnglish()
	{
		string dir = TestWorld.Fresh();
		File.WriteAllText(Path.Combine(dir, "Translations.txt"),
			"Id\tFrench\tEnglish\tGerman\n# notes\nHi\tSalut\tHi<br>there\tHallo\n\nBye\tAdieu\tBye\tTschüss\n");
		Engine.ResourcesPath = dir;
		foreach (var (language, hi, bye) in new[] { (SystemLanguage.German, "Hallo", "Tschüss"), (SystemLanguage.French, "Salut", "Adieu"), (SystemLanguage.Japanese, "Hi\nthere", "Bye") })
		{
			typeof(TranslationManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			TranslationManager.Instance.LoadLanguage(language);
			Assert.Equal((language, hi, bye), (TranslationManager.Instance.usedLanguage, TranslationManager.Instance.GetText("Hi"), TranslationManager.Instance.GetText("Bye")));
		}
		NoExceptions();
	}

	// MainMenu: the New game board turns into Continue when Wilbur's stage Two is unlocked while the
	// menu is away, and that board opens the resume menu; off Android there is no Quit board
	// (here in the editor, with mouse clicks).
	[Fact]
	public void MainMenuSwitchesNewGameToContinueOnceWilburStageTwoIsUnlocked()
	{
		Launch(editor: true);
		Action<string> click = text =>
		{
			Up(text);
			ScreenText board = Host.Screen().First(s => s.Text == text);
			Host.Mouse(board.X, board.Y, true);
			Host.Mouse(board.X, board.Y, false);
		};
		MainMenuReady(1);
		Assert.Equal(new[] { "Archery", "New game", "Tutorial", "About", "Other game 1", "Other game 2" }, Texts());
		click("About");
		ConfigurationManager.Instance.SetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two, true);
		MainMenuReady(2);
		Assert.Equal(new[] { "Archery", "Continue", "Tutorial", "About", "Other game 1", "Other game 2" }, Texts());
		click("Continue");
		Until(() => Shown("Resume"));
		NoExceptions();
	}
}
