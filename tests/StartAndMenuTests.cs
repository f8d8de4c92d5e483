using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Launches through the host's main scene, taps on the points Host.Screen() computes, and what the
// screen and the engine's log then show.
public static class MenuWalk
{
	public static string[] Texts() => Host.Screen().Select(s => s.Text).ToArray();

	public static bool Shown(string text) => Texts().Contains(text);

	public static int Count(string logged) => Engine.LogHistory.Count(l => l.Contains(logged));

	public static bool Logged(string text) => Count(text) > 0;

	// The main menu is ready (its boards flapped in) that many times since the launch.
	public static void MainMenuReady(int times) => Until(() => Count("EtceteraAndroid: askForReview(") == times);

	public static void Until(Func<bool> condition, float seconds = 20)
	{
		for (int i = 0; i < seconds / 0.1f && !condition(); i++)
			Host.Wait(0.1f);
		Assert.True(condition(), "still waiting at " + Time.time + " s; screen: " + string.Join(" | ", Host.Screen()));
	}

	// The first run on a fresh save; with prepare, a second run once the tutorial is done and
	// prepare has changed the save.
	public static string Launch(Action<ConfigurationManager> prepare = null, SystemLanguage language = SystemLanguage.English, bool editor = false)
	{
		string dir = Path.Combine(Path.GetTempPath(), "archery-tests", Guid.NewGuid().ToString("N"));
		Game.Start(dir, language, editor);
		if (prepare == null)
			return dir;
		ConfigurationManager.Instance.hasShownTutorial = true;
		prepare(ConfigurationManager.Instance);
		Game.Start(dir, language, editor);
		return dir;
	}

	// A paid purchase of the final three, handed to the game's own store manager (tests only).
	public static void BuyFinalThree()
	{
		string id = StoreManager.Instance.GetIPAKey(StoreManager.BMProduct.FinalThree);
		var product = new Product(new ProductDefinition(id, ProductType.NonConsumable), new ProductMetadata("$1", "Final three"));
		StoreManager.Instance.ProcessPurchase(new PurchaseEventArgs(product));
	}

	// Waits for the board with the text to be up, its menu taking touches.
	public static void Up(string text)
	{
		Until(() => Shown(text));
		Host.Wait(2);
	}

	public static void Tap(string text)
	{
		Up(text);
		Assert.True(Host.TapText(text));
	}

	public static void NoExceptions() => Assert.DoesNotContain(Engine.LogHistory, l => l.StartsWith("Exception"));
}

public class StartAndMenuTests
{
	static void Unlock(ConfigurationManager cm, LevelsManager.Level level, LevelsManager.Stage stage = LevelsManager.Stage.One) =>
		cm.SetIsUnlocked(level, stage, true);

	// The loading menu is up with the text on one of its boards.
	static bool LoadingShows(string menu, string text)
	{
		GameObject go = GameObject.Find("ManagerObjects/Menus/" + menu);
		return go != null && go.GetComponentsInChildren<TextMesh>().Any(t => t.text == text) && MenuWalk.Shown(text);
	}

	// Job 1: the first run (no save) loads the Tutorial, its loading menu reading the table.
	[Fact]
	public void FirstStartLoadsTheTutorial()
	{
		MenuWalk.Launch();
		MenuWalk.Until(() => LoadingShows("LoadingMenuNoPortrait", "Loading..."));
		Assert.Equal(LevelsManager.Level.Tutorial, LevelsManager.instance.level);
		Assert.DoesNotContain("New game", MenuWalk.Texts());
		MenuWalk.NoExceptions();
	}

	// Job 2: a later run slides in the main menu with its boards (Quit on Android), the menu song
	// plays, and the ready menu asks the plug-in for a review prompt.
	[Fact]
	public void LaterStartShowsTheMainMenuAndAsksForAReview()
	{
		MenuWalk.Launch(cm => { });
		MenuWalk.MainMenuReady(1);
		Assert.Equal(new[] { "Archery", "New game", "Tutorial", "About", "Other game 1", "Other game 2", "Quit" }, MenuWalk.Texts());
		Assert.True(MenuWalk.Logged("askForReview(20, 200, 200, Rate this game, Enjoying the game?"));
		Assert.Contains(MusicManager.instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "MainMenuBirds");
		MenuWalk.NoExceptions();
	}

	// Job 3: New game loads Wilbur's stage One, the loading menu showing his name.
	[Fact]
	public void NewGameLoadsWilburStageOne()
	{
		MenuWalk.Launch(cm => { });
		MenuWalk.Tap("New game");
		MenuWalk.Until(() => LoadingShows("LoadingMenuPortrait", "Wilbur the Novice"));
		Assert.Equal((LevelsManager.Level.Wilbur, LevelsManager.Stage.One), (LevelsManager.instance.level, LevelsManager.instance.stage));
		MenuWalk.NoExceptions();
	}

	// Job 3: Continue opens the resume menu with the unlocked opponents (unpaid: a Buy board for the
	// final three); Back returns; an opponent loads at its first unbeaten stage.
	[Fact]
	public void ContinueOpensTheResumeMenuAndAnOpponentLoadsAtItsFirstUnbeatenStage()
	{
		MenuWalk.Launch(cm =>
		{
			Unlock(cm, LevelsManager.Level.Wilbur, LevelsManager.Stage.Two);
			cm.SetIsBeaten(LevelsManager.Level.Wilbur, LevelsManager.Stage.One, true);
			Unlock(cm, LevelsManager.Level.Bjorn);
			Unlock(cm, LevelsManager.Level.Fitzroy);
		});
		MenuWalk.Tap("Continue");
		MenuWalk.Up("Back");
		Assert.Equal(new[] { "Resume", "Wilbur the Novice", "Bjorn the Mighty", "Unlock 3 more", "Back" }, MenuWalk.Texts());
		MenuWalk.Tap("Back");
		MenuWalk.MainMenuReady(2);
		Assert.Contains("Continue", MenuWalk.Texts());

		MenuWalk.Tap("Continue");
		MenuWalk.Tap("Wilbur the Novice");
		MenuWalk.Until(() => LevelsManager.instance.stage == LevelsManager.Stage.Two && LoadingShows("LoadingMenuPortrait", "Wilbur the Novice"));
		Assert.Equal(LevelsManager.Level.Wilbur, LevelsManager.instance.level);
		MenuWalk.NoExceptions();
	}

	// ResumeMenu: once the final three are bought, the unlocked ones of them replace the Buy board.
	[Fact]
	public void ResumeMenuListsTheUnlockedFinalThreeOnceBought()
	{
		MenuWalk.Launch(cm =>
		{
			Unlock(cm, LevelsManager.Level.Wilbur, LevelsManager.Stage.Two);
			Unlock(cm, LevelsManager.Level.Bjorn);
			Unlock(cm, LevelsManager.Level.Fitzroy);
			Unlock(cm, LevelsManager.Level.Albert);
			MenuWalk.BuyFinalThree();
		});
		MenuWalk.Tap("Continue");
		MenuWalk.Up("Back");
		Assert.Equal(new[] { "Resume", "Wilbur the Novice", "Bjorn the Mighty", "Fitzroy the Swift", "Albert the Accurate", "Back" }, MenuWalk.Texts());
		MenuWalk.NoExceptions();
	}

	// Job 12: Escape chooses the shown Back board (and nothing on the main menu, which has none);
	// on Android the main menu's Quit board ends the app.
	[Fact]
	public void EscapeChoosesTheShownBackBoardAndQuitEndsTheApp()
	{
		MenuWalk.Launch(cm => Unlock(cm, LevelsManager.Level.Wilbur, LevelsManager.Stage.Two));
		MenuWalk.MainMenuReady(1);
		Host.Key(KeyCode.Escape);
		Host.Wait(2);
		Assert.Contains("Continue", MenuWalk.Texts());

		MenuWalk.Tap("Continue");
		MenuWalk.Up("Back");
		Host.Key(KeyCode.Escape);
		MenuWalk.MainMenuReady(2);
		Assert.DoesNotContain("Back", MenuWalk.Texts());
		Assert.False(Host.QuitRequested);

		MenuWalk.Tap("Quit");
		MenuWalk.Until(() => Host.QuitRequested);
		MenuWalk.NoExceptions();
	}

	// Job 13: About opens the about page in the plug-in's web view, a link opens its store page,
	// and each time the main menu comes back.
	[Fact]
	public void AboutAndALinkOpenTheirPagesAndTheMainMenuReturns()
	{
		MenuWalk.Launch(cm => { });
		MenuWalk.Tap("About");
		MenuWalk.MainMenuReady(2);
		Assert.Equal(1, MenuWalk.Count("EtceteraAndroid: showWebView(file:///android_asset/About/index.html)"));

		MenuWalk.Tap("Other game 1");
		MenuWalk.MainMenuReady(3);
		Assert.Equal(1, MenuWalk.Count("OpenURL: https://play.google.com/store/apps/details?id="));
		Assert.Contains("Other game 1", MenuWalk.Texts());
		MenuWalk.NoExceptions();
	}

	// Job 20: a German system language reads the German column (and About opens the German page);
	// a key the table lacks shows as "!key" and is logged.
	[Fact]
	public void GermanSystemLanguageReadsTheGermanColumnAndAMissingKeyShowsItself()
	{
		MenuWalk.Launch(cm => { }, SystemLanguage.German);
		MenuWalk.MainMenuReady(1);
		Assert.Equal(new[] { "Bogenschießen", "Neues Spiel", "Tutorial", "Info", "Anderes Spiel 1", "Anderes Spiel 2", "Beenden" }, MenuWalk.Texts());
		MenuWalk.Tap("Info");
		MenuWalk.Until(() => MenuWalk.Logged("showWebView(file:///android_asset/About/German.html)"));

		Assert.Equal("!NoSuchKey", TranslationManager.Instance.GetText("NoSuchKey"));
		Assert.Contains("Error: No entry for 'NoSuchKey'", Engine.LogHistory);
		MenuWalk.NoExceptions();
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
		MenuWalk.NoExceptions();
	}

	// MainMenu: the New game board turns into Continue when Wilbur's stage Two is unlocked while the
	// menu is away, and that board opens the resume menu; off Android there is no Quit board
	// (here in the editor, with mouse clicks).
	[Fact]
	public void MainMenuSwitchesNewGameToContinueOnceWilburStageTwoIsUnlocked()
	{
		MenuWalk.Launch(cm => { }, editor: true);
		Action<string> click = text =>
		{
			MenuWalk.Up(text);
			ScreenText board = Host.Screen().First(s => s.Text == text);
			Host.Mouse(board.X, board.Y, true);
			Host.Mouse(board.X, board.Y, false);
		};
		MenuWalk.MainMenuReady(1);
		Assert.Equal(new[] { "Archery", "New game", "Tutorial", "About", "Other game 1", "Other game 2" }, MenuWalk.Texts());
		click("About");
		ConfigurationManager.Instance.SetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two, true);
		MenuWalk.MainMenuReady(2);
		Assert.Equal(new[] { "Archery", "Continue", "Tutorial", "About", "Other game 1", "Other game 2" }, MenuWalk.Texts());
		click("Continue");
		MenuWalk.Until(() => MenuWalk.Shown("Resume"));
		MenuWalk.NoExceptions();
	}

	// Menu.Finish: a child-menu command opens that menu under this one; the child's Back (here by
	// Escape) goes to its parent, which shows again; its MainMenu tells the parent it quit and fades
	// to the main menu.
	[Fact]
	public void FinishOpensAChildMenuWhoseBackReturnsAndWhoseMainMenuFadesToTheMainMenu()
	{
		MenuWalk.Launch(cm => { });
		MenuWalk.MainMenuReady(1);
		float darkest = 0;
		Func<bool> readyAgain(int times) => () => { darkest = Mathf.Max(darkest, Host.Darkness); return MenuWalk.Count("askForReview(") == times; };
		foreach (var (command, times) in new[] { (Menu.Command.Back, 2), (Menu.Command.MainMenu, 3) })
		{
			Singletons.mainMenu.OnOptionChosen(Menu.Command.ShowQuitYesNo);   // as a board does
			MenuWalk.Until(() => MenuWalk.Shown("Do you really\nwant to quit?") && MenuWalk.Shown("Back"));
			QuitYesNoMenu child = UnityEngine.Object.FindObjectOfType<QuitYesNoMenu>();
			Assert.Same(Singletons.mainMenu, child.menuParent);
			Host.Wait(2);
			darkest = 0;
			if (command == Menu.Command.Back)
				Host.Key(KeyCode.Escape);
			else
				child.OnOptionChosen(command);
			MenuWalk.Until(readyAgain(times));
			Assert.True(child == null);
			Assert.Equal(command == Menu.Command.MainMenu, darkest > 0.5f);
		}
		MenuWalk.NoExceptions();
	}
}
