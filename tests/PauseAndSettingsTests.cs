using System.Linq;
using UnityEngine;
using Xunit;

// The pause menu, its settings and its view controls through the host's scene (taps on the points
// Host.Screen() gives; "II" is the in-game menu's pause button), then the rules beneath: the pause
// events, the tilt look.
public class PauseAndSettingsTests
{
	static ConfigurationManager Config => ConfigurationManager.Instance;

	static Animal Standing() => Object.FindObjectsOfType<Animal>().First(a => a.currentHitPoints > 0);

	// A tap on an on/off board, until it has turned to the other text.
	static void Flip(string text, string turned)
	{
		Tap(text);
		Host.Wait(0.2f);
		Assert.True(Shown(turned));
	}

	static void Pause()
	{
		Until(() => Shown("II"));
		Host.Wait(1);   // slid in
		Assert.True(Host.TapText("II"));
		Up(T("Resume"));
	}

	// The pause button pauses the level into the pause menu; Resume brings the in-game menu
	// back and the level goes on, and the player shoots again.
	[Fact]
	public void PauseButtonOpensThePauseMenuAndResumeGoesOn()
	{
		Play.NewGame();
		Pause();
		string[] boards = { "Paused", "Settings", "View controls", "Main menu", "Quit", "Resume" };
		Assert.Equal(boards, Texts().Where(boards.Contains));
		Assert.True(Singletons.gameManager.isPaused);
		Assert.True(Singletons.guiManager.areControlsFrozen);
		Assert.False(Singletons.gameManager.opponent.enabled);
		Transform board = Standing().transform;
		Vector3 at = board.position;
		Host.Wait(1);
		Assert.Equal(at, board.position);

		Tap(T("Resume"));
		Until(() => Shown("II") && !Singletons.gameManager.isPaused);
		Assert.False(Singletons.guiManager.areControlsFrozen);
		Assert.True(Singletons.gameManager.opponent.enabled);
		Host.Wait(0.5f);
		Assert.NotEqual(at, board.position);
		var (_, arrow) = Play.Aim(Standing());
		Host.Touch((1, TouchPhase.Ended, arrow.x, arrow.y));
		Assert.Equal(ArrowControls.EState.Flying, ArcherPlayer.instance.shotArrowControls.State);
		NoExceptions();

		ArcherPosition position = ArcherPlayer.instance.archerPosition;   // out of the player's view, as at a stage end
		position.ExitPlayerPerspective();
		int restored = 0;
		position.RestoreViewAfterMenu(() => restored++);
		Host.Wait(1);
		Assert.Equal(1, restored);
	}

	// Each board flips its setting, which is saved and heard by the sounds, the music and the
	// bow; a tap while a board turns is ignored; Back, then Main menu leaves the level.
	[Fact]
	public void SettingsBoardsFlipSaveAndTellTheListenersThenMainMenuLeavesTheLevel()
	{
		Play.NewGame();
		Pause();
		Tap(T("Settings"));
		Up(T("Back"));
		Assert.Equal(new[] { "Settings", "Vibration on", "Sound on", "Music on", "Right-handed", "Back" }, Texts());

		Flip("Sound on", "Sound off");
		Assert.False(Config.sound);
		Assert.False(GameObject.Find("GameManager/WindSound").GetComponent<AudioSource>().enabled);
		Assert.True(MusicManager.instance.transform.Find("Source 1").gameObject.activeSelf);

		Flip("Music on", "Music off");
		Assert.False(MusicManager.instance.transform.Find("Source 1").gameObject.activeSelf);
		Flip("Right-handed", "Left-handed");
		Transform bow = ArcherPlayer.instance.bowGO.transform;
		Assert.True(bow.Find("BowLeft").gameObject.activeSelf && !bow.Find("Bow").gameObject.activeSelf);
		Flip("Vibration on", "Vibration off");
		Assert.Equal(0, Logged("Handheld.Vibrate"));
		ScreenText vibration = Host.Screen().First(t => t.Text == "Vibration off");
		Host.Touch((0, TouchPhase.Began, vibration.X, vibration.Y));
		Host.Touch((0, TouchPhase.Ended, vibration.X, vibration.Y));
		Host.Touch((0, TouchPhase.Began, vibration.X, vibration.Y));   // still turning: ignored
		Host.Touch((0, TouchPhase.Ended, vibration.X, vibration.Y));
		Host.Wait(0.6f);
		Assert.True(Shown("Vibration on") && Config.vibrate);
		Assert.True(Logged("Handheld.Vibrate") > 0);

		Tap(T("Back"));
		Tap(T("MainMenu"));
		Until(() => Shown(T("NewGame")) || Shown(T("Continue")));
		Assert.Null(GameObject.Find("Target_Boar System"));
		NoExceptions();

		Game.Start(Application.persistentDataPath);   // the next launch reads the saved settings
		Assert.False(Config.sound || Config.music || Config.isRightHanded);
		Assert.True(Config.vibrate);
	}

	// Calibrate stores the tilt at the tap as the zero angles, confirms and goes back to the
	// level; Reset restores the defaults and confirms.
	[Fact]
	public void CalibrateStoresTheTiltAndResetRestoresTheDefaults()
	{
		Play.NewGame();
		Pause();
		Tap(T("ViewControls"));
		Tap(T("CalibrateMenu"));
		Up(T("CalibratePosition"));
		Host.Tilt(0.1f, -0.5f, -0.85f);
		Tap(T("CalibratePosition"));
		Host.Tilt(0, 0, -1);   // the tilt at the tap counts
		Up(T("CalibrationConfirmed"));
		Assert.Equal(new[] { 0.1f, -0.5f, -0.85f }, new[] { Config.zeroAngleX, Config.zeroAngleY, Config.zeroAngleZ });
		Tap("OK");
		Until(() => Shown("II") && !Singletons.gameManager.isPaused);

		Pause();
		Tap(T("ViewControls"));
		Tap(T("CalibrateMenu"));
		Tap(T("ResetCalibration"));
		Up(T("CalibrationResetConfirmed"));
		Assert.Equal(new[] { -0.724487f, -0.724487f, -0.706375f }, new[] { Config.zeroAngleX, Config.zeroAngleY, Config.zeroAngleZ });
		NoExceptions();
	}

	// The view controls' boards: each flips the setting it is named for; finger control the first
	// time shows the two-step tutorial, then the view controls again, with only the control board;
	// after that a switch goes straight back to the pause menu.
	[Fact]
	public void ViewControlBoardsFlipTheirSettingsAndFingerControlShowsItsTutorialOnce()
	{
		Play.NewGame();
		Pause();
		Tap(T("ViewControls"));
		Up(T("Back"));
		Assert.Equal(new[] { "View controls", "Tilt control", "Sensitivity: low", "Left/right normal", "Up/down normal", "Calibrate", "Back" }, Texts());
		Flip("Sensitivity: low", "Sensitivity: high");
		Flip("Left/right normal", "Left/right reversed");
		Flip("Up/down normal", "Up/down reversed");
		Assert.False(Config.isLowSensitivity);
		Assert.True(Config.isHorizTiltReversed && Config.isVertTiltReversed && Config.isTiltControl);

		Flip("Tilt control", "Finger control");
		Assert.False(Config.isTiltControl);
		Tap(T("ShowFingerControlTutorial2"));
		Assert.Contains(T("FingerControlTutorial1"), Texts());
		Tap(T("UpdateViewControls"));
		Assert.Contains(T("FingerControlTutorial2"), Texts());
		Assert.True(Config.hasShownFingerControlTutorial);
		Up(T("Back"));
		Assert.Equal(new[] { "View controls", "Finger control", "Back" }, Texts());

		Flip("Finger control", "Tilt control");
		Up(T("Resume"));
		Assert.True(Config.isTiltControl);
		NoExceptions();
	}

	// The game manager's pause and unpause reach the opponent, the boards, the catapult and a flying
	// arrow: each stands still while paused and goes on after.
	[Fact]
	public void PauseStopsTheOpponentBoardsCatapultAndArrowUntilUnpaused()
	{
		Play.Bjorn();
		Until(() => Singletons.gameManager.isStageActive);
		Transform arm = Object.FindObjectOfType<Catapult>().transform.Find("Catapult_Arm");
		Quaternion rest = arm.localRotation;
		Until(() => arm.localRotation != rest);   // cocking
		Host.Touch((0, TouchPhase.Began, 360, 700));
		Host.Touch((1, TouchPhase.Began, 360, 550));
		Host.Wait(0.3f);
		Host.Touch((1, TouchPhase.Ended, 360, 550));
		Transform arrow = ArcherPlayer.instance.shotArrowControls.transform;
		Transform board = Standing().transform;
		GameManager game = Singletons.gameManager;
		System.Func<object[]> state = () => new object[] { arm.localRotation, arrow.position, board.position, game.opponent.enabled };

		game.Pause();
		Host.Frame();   // the clips sample the frame that ran
		object[] paused = state();
		Assert.False(game.opponent.enabled);
		Host.Wait(1);
		Assert.Equal(paused, state());
		game.Unpause();
		Host.Wait(0.1f);
		object[] going = state();
		Assert.All(Enumerable.Range(0, 4), i => Assert.NotEqual(paused[i], going[i]));
		NoExceptions();
	}

	// The view's turn (degrees right and up) in 0.2 s at that acceleration, to 0.01 degree.
	static (float yaw, float pitch) Turn(Transform view, Vector3 acceleration)
	{
		Engine.SetAcceleration(acceleration);
		Engine.Run(0.2f);   // the rolling filter settles
		float yaw = view.localEulerAngles.y, pitch = view.Find("Camera").localEulerAngles.x;
		Engine.Run(0.2f);
		float Round(float a) => Mathf.Round(a * 100) / 100 + 0f;
		return (Round(Mathf.DeltaAngle(yaw, view.localEulerAngles.y)), Round(Mathf.DeltaAngle(view.Find("Camera").localEulerAngles.x, pitch)));
	}

	// The tilt turns the view from the calibrated zero, faster at high sensitivity, each axis
	// reversed by its setting; frozen controls or finger control leave it still.
	[Fact]
	public void TiltLookUsesCalibrationSensitivityAndReversals()
	{
		TestWorld.Fresh();
		TestWorld.Place<GUIManager>("GUIManager");
		Transform view = TestWorld.Place<MouseLookiPhone>("ArcherViewPoint").transform;
		TestWorld.Place<MouseLookiPhone>("Camera").transform.parent = view;
		view.gameObject.AddComponent<LookFromAcceleratorControl>().SetTiltControl(true, true);
		Vector3 upright = new Vector3(0, -0.8f, -0.6f), flat = new Vector3(0, -0.6f, -0.8f), tilted = new Vector3(0.2f, -0.5f, -0.85f);

		Assert.NotEqual(0, Turn(view, flat).pitch);   // the default zero is another hold
		foreach (Vector3 held in new[] { upright, flat })   // up/down read along z, then along y
		{
			Config.zeroAngleY = held.y;
			Config.zeroAngleZ = held.z;
			Assert.Equal((0f, 0f), Turn(view, held));
		}
		var low = Turn(view, tilted);
		Assert.True(low.yaw > 0.5f && low.pitch < -0.3f, low.ToString());   // right, and down
		Config.isLowSensitivity = false;
		var high = Turn(view, tilted);
		Assert.Equal(2.5 / 1.5, high.yaw / low.yaw, 0.03);
		Assert.Equal(2.5 / 1.5, high.pitch / low.pitch, 0.03);
		Config.isHorizTiltReversed = true;
		Assert.Equal((-high.yaw, high.pitch), Turn(view, tilted));
		Config.isVertTiltReversed = true;
		Assert.Equal((-high.yaw, -high.pitch), Turn(view, tilted));

		Singletons.guiManager.FreezeControls();
		Assert.Equal((0f, 0f), Turn(view, tilted));
		Singletons.guiManager.UnfreezeControls();
		Config.isTiltControl = false;
		Config.SendOnConfigurationChangedEvent();
		Assert.Equal((0f, 0f), Turn(view, tilted));
	}
}
