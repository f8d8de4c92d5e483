/*
 * Builds the title menu from command boards and keeps its first command in step with progress: it
 * reads Continue once Wilbur's stage two is unlocked, and NewGame otherwise. Show rechecks that
 * unlock every time the menu appears, including after a child menu finishes, and swaps that board
 * only when the state has changed. Once the menu is ready, it asks the Android review plugin to
 * prompt for a review.
 */
using UnityEngine;

public class MainMenu : Menu
{
	private CommandMenuBoard newGameOrContinueBoard;
	/// <summary>
	/// Records which command the board currently shows, so Show can tell when the unlock state has
	/// changed.
	/// </summary>
	private bool showingResume;

	private void Awake() {
		MenuAwake();
		gameObject.name = "MainMenu";
		AddStaticMenuBoard(IconType.None, "Bowmaster", Size.Small);
		showingResume = ConfigurationManager.Instance.GetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two);
		newGameOrContinueBoard = AddCommandMenuBoard( IconType.None, showingResume ? Command.Continue : Command.NewGame);

		AddCommandMenuBoard( IconType.None, Command.Tutorial);
		AddCommandMenuBoard( IconType.None, Command.About);

		AddCommandMenuBoard( IconType.None, Command.Bowmaster2);
		AddCommandMenuBoard( IconType.None, Command.BowmasterTargetRange);

        if (Application.platform == RuntimePlatform.Android)
        {

            AddCommandMenuBoard(IconType.None, Command.Quit);

        }

    }

	private void FixedUpdate() {
		MenuFixedUpdate();
	}

    protected override void OnMenuReady()
    {
        base.OnMenuReady();

        int xPercentage = 20;
        int leftMarginPX = 200;
        int delayMilliseconds = 200;

        string title = TranslationManager.Instance.GetText("AskForReviewTitle");
        string message = TranslationManager.Instance.GetText("AskForReviewMessage");

        Prime31.EtceteraAndroid.askForReview(xPercentage, leftMarginPX, delayMilliseconds, title, message, false);
    }

    public override void OnChildMenuFinished(Command chosenCommand)
    {
		// Only child menus flagged for destruction are destroyed, and the flag is cleared so the
		// next child starts unflagged.
		if (destroyChildMenuOnFinish) {			
			Destroy(childMenu.gameObject);
			childMenu = null;
			destroyChildMenuOnFinish = false;
		}
		Show(0, null);
	}

	public override void Show(float delay = 0, System.Action onComplete = null)
	{
		MusicManager.instance.FadeTo(MusicManager.Song.MainMenu, 2.0f);
		bool showResume = ConfigurationManager.Instance.GetIsUnlocked(LevelsManager.Level.Wilbur, LevelsManager.Stage.Two);
		if (showResume != showingResume) {
			newGameOrContinueBoard = ReplaceCommandMenuBoard(newGameOrContinueBoard, IconType.Play, showResume ? Command.Continue : Command.NewGame);
			showingResume = showResume;
		}
		base.Show(delay, onComplete);
	}

	private void Update() {
		MenuUpdate();
	}
}
