/*
 * Runs a 3D slide-in menu: the Add*MenuBoard methods build boards, and SlideIn lays them out once,
 * reparents the player camera under the menu camera and tweens menuPosition up so MenuFixedUpdate
 * carries the slider rigidbody into view. Touches are raycast onto boards, and a chosen command
 * goes through OnOptionChosen and Hide. Hide centres the parallax view, SlideOut tweens
 * menuPosition back to zero, and Finish then restores the camera and acts on the command. Finish
 * may open a child menu, load a level or hand the command to menuParent. Subclasses must call
 * MenuAwake, MenuUpdate and MenuFixedUpdate from their own Unity callbacks.
 */
using UnityEngine;
using Prime31;
using System.Collections;
using System.Collections.Generic;

public class Menu : MonoBehaviour, IMenuParent {
	/// <summary>
	/// Finish switches on these values; any value without its own case there is passed to
	/// menuParent.OnChildMenuFinished.
	/// </summary>
	public enum Command {
		None,
		Restart,
		PlayAgain,
		NewGame,
		MainMenu,
		Ok,
		Resume,
		Continue,
		LeftHanded,
		RightHanded,
		Back,
		ShowQuitYesNo,
		Quit,
		ViewControls,
		UpdateViewControls,
		CalibrateMenu,
		CalibratePosition,
		ResetCalibration,
		Cancel,
		Settings,
        Buy,
		BuyFinalThree,
		RestorePurchases,
		Later,
		Never,
		SkipMenusAndContinue,
        About,
        Scores,
		ShowFingerControlTutorial1,
		ShowFingerControlTutorial2,
        Tutorial,
        WilburTheNovice,
        BjornTheMighty,
        FitzroyTheSwift,
        AlbertTheAccurate,
        LeonardTheAble,
	    Bowmaster2,
        BowmasterTargetRange
	}
	/// <summary>
	/// GetIconPrefab builds each resource path from the value's name, so renaming a member changes
	/// which prefab is loaded.
	/// </summary>
	public enum IconType {
		None,
		VibrationOn,
		VibrationOff,
		Question,
		Exclamation,
		SoundOn,
		SoundOff,MusicOn,
		MusicOff,
		TiltFast,
		TiltSlow,
		VertTilt,
		HorizTilt,
		RightHanded,
		LeftHanded,
		Menu,
		Cog,
		Ok,
		Play,
		Restart,
		Quit,
		Controls,
		Calibrate,
		View,
		MainMenu
	}                                            
	public delegate void MenuSlidingHandler(float menuPosition, bool isSlidingIn);

	/// <summary>
	/// The usual cycle is Hidden, RotatingCamera (while the view centres), SlidingIn, Shown, then
	/// RotatingCamera, SlidingOut and back to Hidden.
	/// </summary>
	protected enum State {
		RotatingCamera,
		SlidingIn,
		SlidingOut,
		Shown,
		Hidden
	}

	protected enum Size {
		Small,
		Medium,
		Large
	}

	/// <summary>
	/// Last known screen position of one touch, keyed by its finger id in fingers.
	/// </summary>
	protected struct Finger {
		public int fingerId;
		public Vector2 pos;
		public Finger(int _fingerId, Vector2 _pos) {
			this.fingerId = _fingerId;
			this.pos = _pos;
		}
	}

    /// <summary>
    /// Vertical gap DoLayout adds after every board, and once more after the static image and
    /// static groups when they are not empty.
    /// </summary>
    const float kYSpacing = 0.075f;
	/// <summary>
	/// First command board starts flapping in this many seconds after SlideIn; each later one
	/// starts kCommandBoardShowtimeDifference later, jittered by up to half of
	/// kCommandBoardShowtimeRandom either way.
	/// </summary>
	const float kCommandBoardFirstDelay = 0.575f;
	const float kCommandBoardShowtimeRandom = 0.2f;
	const float kCommandBoardShowtimeDifference = 0.1f;

	public float kSlideInDuration = 1f;
	public float kSlideOutDuration = 0.5f;

	public float menuCameraFov = 60;
	public float mainCameraFov = 60;
	public float cameraOffset = 3.441124f;
    /// <summary>
    /// When true, DoLayout moves and stretches the middle pole to span the on/off and spinning
    /// boards.
    /// </summary>
    protected bool autoAdjustMiddlePole = true;
	/// <summary>
	/// Every touch currently down, whether or not it hit a board.
	/// </summary>
	protected Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();

	private readonly List<StaticMenuBoard> staticBoards = new List<StaticMenuBoard>();
	private readonly List<StaticMenuImageBoard> staticImageBoards = new List<StaticMenuImageBoard>();
	private readonly List<VideoMenuBoard> videoBoards = new List<VideoMenuBoard>();
	private readonly List<ImageMenuBoard> imageBoards = new List<ImageMenuBoard>();
	private readonly List<CommandMenuBoard> commandBoards = new List<CommandMenuBoard>();
	private readonly List<OnOffMenuBoard> onOffBoards = new List<OnOffMenuBoard>();
	private readonly List<SpinningMenuBoard> spinningBoards = new List<SpinningMenuBoard>();
	/// <summary>
	/// Command boards still flapping in; the menu only becomes Shown once this list is empty.
	/// </summary>
	private readonly List<CommandMenuBoard> pendingCommandBoards = new List<CommandMenuBoard>();
	
	protected State state = State.Hidden;
	private readonly Dictionary<IconType, GameObject> iconPrefabs = new Dictionary<IconType, GameObject>();
	/// <summary>
	/// Id of the one finger that has captured touchedBoard, or -1 when none has.
	/// </summary>
	private float fingerId = -1;

	private bool _isInteractionAllowed;
	/// <summary>
	/// Setting this, either way, drops any captured finger, so a touch held across the change stops
	/// driving its board.
	/// </summary>
	public bool isInteractionAllowed {
		get {
			return _isInteractionAllowed;
		}
		set {
			this._isInteractionAllowed = value;
			this.fingerId = -1;
		}
	}

	private float _menuPosition;
	public float menuPosition {
		get {
			return _menuPosition;
		}
		// Written every frame by the slide tweens. During slide-in, maxSliderOffset tracks the
		// highest value so far; the first drop below it means the BackOut ease has overshot. That
		// drop plays the hit-top sound once and enables interaction. Example: 3.9, 4.6, 4.5 sets
		// the max to 4.6, and the sound plays at 4.5.
		set {
			_menuPosition = value;
			if (_menuPosition < maxSliderOffset && !hasPlayedHitTopSound) {
				hitTopSound.Play();
				hasPlayedHitTopSound = true;
				isInteractionAllowed = true;
			} else {
	            maxSliderOffset = Mathf.Max(maxSliderOffset, _menuPosition);
			}
        }
	}

    private Transform cameraOriginalParent;
    public IMenuParent menuParent { get; set; }
    public Transform cameraTransform { get; set; }
    public Transform leftPoleTransform { get; private set; }
    public Transform rightPoleTransform { get; private set; }
    public Transform menuSliderTransform { get; private set; }
    public Transform middlePoleTransform { get; private set; }

    protected float shownOffset; // menu slider offset when slid in fully

	protected Command chosenCommand;

	/// <summary>
	/// Menu opened by Finish; when destroyChildMenuOnFinish is set, OnChildMenuFinished or
	/// OnChildMenuQuit destroys it.
	/// </summary>
	protected Menu childMenu;
	protected bool destroyChildMenuOnFinish;

    private bool hasPlayedHitTopSound;
    private Vector3 accelerationAtLastMenuTouch;

    private CenteredLookController parallaxController;
	private Transform transform;

	/// <summary>
	/// Slider's local position from MenuAwake; menuPosition is added along world up to this in the
	/// slider parent's space.
	/// </summary>
	private Vector3 hiddenPosition;
	private float maxSliderOffset;

	private bool needsLayout;

	private Camera menuCamera;

	private static GameObject sMenuPrefab;
	private static GameObject sCommandBoardPrefab;
	private static GameObject sOnOffBoardPrefab;
	private static GameObject sStaticBoardSmallPrefab;
	private static GameObject sStaticBoardMediumPrefab;
	private static GameObject sStaticBoardLargePrefab;
	private static GameObject sStaticImageBoardPrefab;
	private static GameObject sVideoBoardPrefab;
	private static GameObject sImageBoardPrefab;
	private static GameObject sSpinningBoardPrefab;

	private MenuBoard touchedBoard;

	private Rigidbody menuRigidbody;

	private SoundSource slideInSound;
	private SoundSource slideOutSound;
	private SoundSource hitTopSound;
	
    /// <summary>
    /// Each Add* method spawns its board one unit below the slider and only flags needsLayout.
    /// DoLayout runs only inside SlideIn, so boards added while the menu is shown are not placed
    /// until it next slides in.
    /// </summary>
    protected CommandMenuBoard AddCommandMenuBoard(IconType iconType, Command eCommand) {
        CommandMenuBoard commandBoard = ((GameObject) Instantiate(sCommandBoardPrefab,
                menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<CommandMenuBoard>();

		commandBoard.Initialize(this, GetIconPrefab(iconType), eCommand);
		commandBoards.Add(commandBoard);
		
		needsLayout = true;

        return commandBoard;
    }

    protected ImageMenuBoard AddImageMenuBoard(string imageName) {
        ImageMenuBoard imageBoard = ((GameObject)Instantiate(sImageBoardPrefab,
                menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<ImageMenuBoard>();

        imageBoard.Initialize(this, imageName);
        imageBoards.Add(imageBoard);

        needsLayout = true;

        return imageBoard;
    }

    protected void AddOnOffMenuBoard(string settingName, IconType onIconType, IconType offIconType, string onText, string offText) {
		OnOffMenuBoard onOffBoard = ((GameObject) Instantiate(sOnOffBoardPrefab,
                menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<OnOffMenuBoard>();

		onOffBoard.Initialize(settingName, this, GetIconPrefab(onIconType), GetIconPrefab(offIconType), onText, offText);
		onOffBoards.Add(onOffBoard);
		
		needsLayout = true;
	}

	/// <summary>
	/// The spinning board prefab is loaded lazily here instead of in MenuAwake, and then cached in
	/// the static field for every menu.
	/// </summary>
	protected SpinningMenuBoard AddSpinningMenuBoard(string text, IconType iconType = IconType.None) {
		if (sSpinningBoardPrefab == null) {
			sSpinningBoardPrefab = Resources.Load("Menus/SpinningBoard") as GameObject;
		}
		SpinningMenuBoard spinningBoard = ((GameObject) Instantiate(sSpinningBoardPrefab,
                menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<SpinningMenuBoard>();

        spinningBoard.Initialize(this, GetIconPrefab(iconType), text);
		spinningBoards.Add(spinningBoard);

		needsLayout = true;

        return spinningBoard;
    }

    protected StaticMenuImageBoard AddStaticImageMenuBoard(Texture2D image) {
        StaticMenuImageBoard staticImageBoard = ((GameObject) Instantiate(sStaticImageBoardPrefab,
                menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<StaticMenuImageBoard>();

        staticImageBoard.Initialize(this, image);
        staticImageBoards.Add(staticImageBoard);
        
        needsLayout = true;

        return staticImageBoard;
    }

    /// <summary>
    /// Static boards come in three prefabs; Size picks which is instantiated, with Small as the
    /// default.
    /// </summary>
    protected StaticMenuBoard AddStaticMenuBoard(IconType iconType = IconType.None, string text = null, 
        Size size = Size.Small) {
        GameObject prefab = null;
        switch (size) {
            case Size.Small:
                prefab = sStaticBoardSmallPrefab;
                break;
            case Size.Medium:
                prefab = sStaticBoardMediumPrefab;
                break;
            case Size.Large:
                prefab = sStaticBoardLargePrefab;
                break;
        }

        StaticMenuBoard staticBoard = ((GameObject) Instantiate(prefab, 
                menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<StaticMenuBoard>();

        staticBoard.Initialize(this, GetIconPrefab(iconType), text);
        staticBoards.Add(staticBoard);

		needsLayout = true;

        return staticBoard;
    }
    
    protected VideoMenuBoard AddVideoMenuBoard(string video1Name, string video2Name, string video3Name, string video4Name) {
        VideoMenuBoard videoBoard = ((GameObject) Instantiate(sVideoBoardPrefab,
                 menuSliderTransform.position - menuSliderTransform.up, menuSliderTransform.rotation)).GetComponent<VideoMenuBoard>();

        videoBoard.Initialize(this, video1Name, video2Name, video3Name, video4Name);
        videoBoards.Add(videoBoard);
        
        needsLayout = true;

        return videoBoard;
    }

    protected virtual void CheckEscapeKey() {
	}
	
	/// <summary>
	/// Stacks boards downward by a running offset that each board's DoLayout advances through its
	/// ref argument. The order is video, image, static image, static, on/off, spinning, then
	/// command boards. index restarts at zero for each group, so it is a position within the group,
	/// not within the whole menu.
	/// </summary>
	private void DoLayout() {
		if (!needsLayout) {
			return;
		}

		float offset = 0;
		int index = 0;
		
		foreach (VideoMenuBoard videoBoard in videoBoards) {
			videoBoard.DoLayout(index, ref offset);
			offset += kYSpacing;
			index++;
		}
		
		index = 0;
		foreach (ImageMenuBoard imageBoard in imageBoards) {
			imageBoard.DoLayout(index, ref offset);
			offset += kYSpacing;
			index++;
		}

        index = 0;
        foreach (StaticMenuImageBoard staticImageBoard in staticImageBoards) {
            staticImageBoard.DoLayout(index, ref offset);
            offset += kYSpacing;
            index++;
        }
        if (staticImageBoards.Count > 0) {
            offset += kYSpacing;
        }

		index = 0;
        foreach (StaticMenuBoard staticBoard in staticBoards) {
            staticBoard.DoLayout(index, ref offset);
            offset += kYSpacing;
            index++;
        }
        if (staticBoards.Count > 0) {
            offset += kYSpacing;
        }

		index = 0;
        float middlePoleStartOffset = offset;
		// Only the final on/off board is told it is last, and only when no spinning boards follow
		// it.
		for (int i = 0; i < onOffBoards.Count; i++) {
			onOffBoards[i].DoLayout(index, ref offset, i == onOffBoards.Count - 1 && spinningBoards.Count == 0);
			offset += kYSpacing;
			index++;
		}
		
		index = 0;
		for (int i = 0; i < spinningBoards.Count; i++) {
			spinningBoards[i].DoLayout(index, ref offset, i == spinningBoards.Count - 1);
			offset += kYSpacing;
			index++;
		}

        // The middle pole sits halfway between the offsets where the on/off group starts and the
        // spinning group ends, lifted by the first board's height. Its y scale is multiplied by
        // that span. Example: start 0.5, end 1.1 and first height 0.2 give local y -0.6 and a y
        // scale of 0.6 times the current one.
        if (onOffBoards.Count > 0 || spinningBoards.Count > 0) {
            middlePoleTransform.gameObject.SetActive(true);
            if (autoAdjustMiddlePole) {
                float middlePoleEndOffset = offset;
                
                float firstMenuBoardHeight;
                if (onOffBoards.Count > 0) {
                    firstMenuBoardHeight = onOffBoards[0].GetHeight();
                }
                else {
                    firstMenuBoardHeight = spinningBoards[0].GetHeight();
                }

                // Uses the left pole's depth so the middle pole lines up with it; without a left
                // pole, the middle pole keeps its own z.
                Transform leftPoleTransform = this.leftPoleTransform ?? middlePoleTransform;
                middlePoleTransform.localPosition = new Vector3(0, 
                    -0.5f * (middlePoleStartOffset + middlePoleEndOffset) + firstMenuBoardHeight, 
                    leftPoleTransform.localPosition.z);

                Vector3 localScale = middlePoleTransform.localScale;
                float heightDifference = Mathf.Abs(middlePoleEndOffset - middlePoleStartOffset);
                middlePoleTransform.localScale = new Vector3(localScale.x, heightDifference * localScale.y,
                    localScale.z);
            }
        }
        else if (middlePoleTransform) {
            middlePoleTransform.gameObject.SetActive(false);
        }

		index = 0;
		foreach (CommandMenuBoard commandBoard in commandBoards) {
			commandBoard.DoLayout(index, ref offset);
			offset += kYSpacing;
			index++;
		}

		needsLayout = false;
	}

	/// <summary>
	/// A raycast can hit a child collider of a board, so this walks up the parents until it finds a
	/// MenuBoard, or returns null at the root.
	/// </summary>
	private MenuBoard FindMenuBoardParent(GameObject go) {
		MenuBoard result = go.GetComponent<MenuBoard>();
		
		if (result) {
			return result;
		}
		
		if (go.transform.parent) {
			return FindMenuBoardParent(go.transform.parent.gameObject);
		}
		
		return null;
	}
	
	/// <summary>
	/// Runs one frame after the slide-out ends. It restores the camera's original parent before
	/// acting on chosenCommand. Commands that open a child menu spawn it far below the scene, make
	/// this menu its parent and flag it for destruction. OnChildMenuFinished then re-shows this
	/// menu.
	/// </summary>
	protected virtual void Finish() {
		Go.killAllTweensWithTarget(this);

		state = State.Hidden;
		cameraTransform.parent = cameraOriginalParent;

		switch (chosenCommand) {
		case Command.About:
            string path;
	        // The About page comes from the app's bundled Android assets, with a separate page
	        // when the game language is German.
	        if (TranslationManager.Instance.usedLanguage == SystemLanguage.German) {
	            path = "German.html";
	        } else {
                path = "index.html";
	        }
            string uri = "file:///android_asset/About/" + path;
            EtceteraAndroid.showWebView(uri);
            LevelsManager.instance.FadeToMainMenu();
            break;
		case Command.Settings:
			GameObject settingsMenuPrefab = Resources.Load("Menus/SettingsMenu") as GameObject;
			childMenu = ((GameObject) Instantiate(settingsMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<SettingsMenu>();
			childMenu.menuParent = this;
			childMenu.Show();
			destroyChildMenuOnFinish = true;
			break;
		case Command.CalibrateMenu:
			GameObject calibrateMenuPrefab = Resources.Load("Menus/CalibrateMenu") as GameObject;
			childMenu = ((GameObject) Instantiate(calibrateMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<CalibrateMenu>();
			childMenu.menuParent = this;
			childMenu.Show();
			destroyChildMenuOnFinish = true;
			break;
		case Command.CalibratePosition:
			// Calibrates with the accelerometer reading taken when the confirming touch began, not
			// the one at finish time.
			ConfigurationManager.Instance.zeroAngleX = accelerationAtLastMenuTouch.x;
			ConfigurationManager.Instance.zeroAngleY = accelerationAtLastMenuTouch.y;
			ConfigurationManager.Instance.zeroAngleZ = accelerationAtLastMenuTouch.z;
			GameObject calibrationConfirmMenuPrefab = Resources.Load("Menus/CalibrationConfirmMenu") as GameObject;
			childMenu = ((GameObject) Instantiate(calibrationConfirmMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<CalibrationConfirmMenu>();
			childMenu.menuParent = this;
			childMenu.Show();
			destroyChildMenuOnFinish = true;
			break;
		case Command.ViewControls:
			GameObject viewControlsMenuPrefab = Resources.Load("Menus/ViewControlsMenu") as GameObject;
			childMenu = ((GameObject) Instantiate(viewControlsMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<ViewControlsMenu>();
			childMenu.menuParent = this;
			childMenu.Show();
			destroyChildMenuOnFinish = true;
			break;
        case Command.Tutorial:
	            LevelsManager.instance.LoadLevel(LevelsManager.Level.Tutorial, LevelsManager.Stage.One);
            break;
        case Command.WilburTheNovice:
            LevelsManager.instance.LoadLevel(LevelsManager.Level.Wilbur,
                ConfigurationManager.Instance.GetFirstNonBeatenStage(LevelsManager.Level.Wilbur));
            break;
        case Command.BjornTheMighty:
            LevelsManager.instance.LoadLevel(LevelsManager.Level.Bjorn,
                    ConfigurationManager.Instance.GetFirstNonBeatenStage(LevelsManager.Level.Bjorn));
            break;
        case Command.FitzroyTheSwift:
            LevelsManager.instance.LoadLevel(LevelsManager.Level.Fitzroy,
                ConfigurationManager.Instance.GetFirstNonBeatenStage(LevelsManager.Level.Fitzroy));
            break;
        case Command.AlbertTheAccurate:
            LevelsManager.instance.LoadLevel(LevelsManager.Level.Albert,
                ConfigurationManager.Instance.GetFirstNonBeatenStage(LevelsManager.Level.Albert));
            break;
        case Command.LeonardTheAble:
            LevelsManager.instance.LoadLevel(LevelsManager.Level.Leonard,
                ConfigurationManager.Instance.GetFirstNonBeatenStage(LevelsManager.Level.Leonard));
            break;
        case Command.NewGame:
			LevelsManager.instance.StartNewGame();
			break;
		case Command.Continue:
			ShowResumeMenu();
			break;
		case Command.ResetCalibration:
			// Writes a fixed set of default zero angles, then shows a confirmation menu.
			ConfigurationManager.Instance.zeroAngleX = -0.724487f;
			ConfigurationManager.Instance.zeroAngleY = -0.724487f;
			ConfigurationManager.Instance.zeroAngleZ = -0.706375f;
			GameObject calibrationResetConfirmMenuPrefab = Resources.Load("Menus/CalibrationResetConfirmMenu") as GameObject;
			childMenu = ((GameObject) Instantiate(calibrationResetConfirmMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<CalibrationResetConfirmMenu>();
			childMenu.menuParent = this;
			childMenu.Show();
			destroyChildMenuOnFinish = true;
			break;
		case Command.MainMenu:
			LevelsManager.instance.FadeToMainMenu();
			if (this.menuParent != null) {
				this.menuParent.OnChildMenuQuit();
			}
			break;
		case Command.Restart:
		case Command.PlayAgain:
			if (this.menuParent != null) {
				this.menuParent.OnChildMenuFinished(chosenCommand);
			}
			break;
		case Command.Quit:
			Application.Quit();
			break;
		case Command.ShowQuitYesNo:
			GameObject quitYesNoMenuPrefab = Resources.Load("Menus/QuitYesNoMenu") as GameObject;
			childMenu = ((GameObject) Instantiate(quitYesNoMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<QuitYesNoMenu>();
			childMenu.menuParent = this;
			childMenu.Show();
			destroyChildMenuOnFinish = true;
			break;
        case Command.Scores:
                // The leaderboard is shown after an authentication attempt whatever its result.
                if (!Social.localUser.authenticated) {
                    Social.localUser.Authenticate((bool success) => {
                            Social.ShowLeaderboardUI();
                        });
                }
                else {
                Social.ShowLeaderboardUI();
            }
                break;
		case Command.BuyFinalThree:
			IAPProcess iapProc = FindObjectOfType<IAPProcess>();
			// The resume menu is shown after the purchase flow, whether it succeeds or fails.
			iapProc.StartCoroutine(iapProc.StartIAP(StoreManager.BMProduct.FinalThree, ShowResumeMenu, ShowResumeMenu));
			break;
		case Command.Bowmaster2:
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.belnonex.Bowmaster2");
			LevelsManager.instance.FadeToMainMenu();
			break;
		case Command.BowmasterTargetRange:
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.belnonex.BowmasterTargetRange");
			LevelsManager.instance.FadeToMainMenu();
			break;
		default:
			if (this.menuParent != null) {
				this.menuParent.OnChildMenuFinished(chosenCommand);
			}
			break;
		}
	}
	
	/// <summary>
	/// Waiting one frame before Finish lets the slide-out's last tween and physics step settle. The
	/// object is deactivated before onComplete runs.
	/// </summary>
	private IEnumerator FinishNextFrame(System.Action onComplete = null) {
		yield return null;

		Finish();
		this.gameObject.SetActive(false);

	    if (onComplete != null) {
	        onComplete();
	    }
	}
	
	/// <summary>
	/// Closes the menu from outside as if Ok had been chosen, going through the normal centring and
	/// slide-out.
	/// </summary>
	public void ForceFinish() {
		chosenCommand = Command.Ok;
		Hide();
	}

	private void HideAllChildren() {
		menuRigidbody.gameObject.SetActive(false);
	}

    /// <summary>
    /// Must run from FixedUpdate: MovePosition moves the slider through physics to the point
    /// menuPosition units above hiddenPosition.
    /// </summary>
    protected void MenuFixedUpdate() {
        Vector3 pos = menuSliderTransform.parent.TransformPoint(hiddenPosition + menuPosition * Vector3.up);
        menuRigidbody.MovePosition(pos);
    }

    /// <summary>
    /// Caches each loaded icon prefab by type. A failed load is cached as null and never retried.
    /// Example: IconType.Cog loads "Menus/Icons/CogIcon".
    /// </summary>
    private GameObject GetIconPrefab(IconType iconType) {
		if (iconType == IconType.None) {
			return null;
		}
		if (!iconPrefabs.ContainsKey(iconType)) {
			//try to load the prefab
			return iconPrefabs[iconType] = Resources.Load("Menus/Icons/" + iconType + "Icon") as GameObject;
		} else {
			//return the prefab
			return iconPrefabs[iconType];
		}
	}

	/// <summary>
	/// Ignored while already hidden or sliding out. It disables interaction and stops any running
	/// slide tween. The slide-out starts only after the parallax view has re-centred, through
	/// OnParallaxCentered.
	/// </summary>
	protected virtual void Hide() {
		if (state == State.Hidden || state == State.SlidingOut) {
			return;
		}
		
		Go.killAllTweensWithTarget(this);

		isInteractionAllowed = false;
	    this.state = State.RotatingCamera;
        parallaxController.CenterViewForMenu(OnParallaxCentered);
	}

    /// <summary>
    /// Expects children named MenuSlider (with MenuSounds and LeftPole, RightPole and MiddlePole
    /// under it) and CameraPivot/Camera. The slider starts inactive until SlideIn.
    /// </summary>
    protected void MenuAwake() {
        transform = base.transform;
		
		menuSliderTransform = transform.Find("MenuSlider");
		menuRigidbody = transform.Find("MenuSlider").GetComponent<Rigidbody>();
		hiddenPosition = menuSliderTransform.localPosition;
		shownOffset = 4.4f;
		
		Transform soundsTransform = menuSliderTransform.Find("MenuSounds");
		slideInSound = soundsTransform.Find("SlideIn").GetComponent<SoundSource>();
		slideOutSound = soundsTransform.Find("SlideOut").GetComponent<SoundSource>();
		hitTopSound = soundsTransform.Find("HitTop").GetComponent<SoundSource>();

		leftPoleTransform = menuSliderTransform.Find("LeftPole");
		rightPoleTransform = menuSliderTransform.Find("RightPole");
        middlePoleTransform = menuSliderTransform.Find("MiddlePole");

        menuCamera = transform.Find("CameraPivot/Camera").GetComponent<Camera>();
		
		parallaxController = transform.Find("CameraPivot").GetComponent<CenteredLookController>();
		
		if (sMenuPrefab == null) {
			sMenuPrefab = Resources.Load("Menus/Menu") as GameObject;
		}
		// The three static board sizes are loaded together, so only the Small field is checked.
		if (sStaticBoardSmallPrefab == null) {
			sStaticBoardSmallPrefab = Resources.Load("Menus/StaticBoard_Small") as GameObject;
			sStaticBoardMediumPrefab = Resources.Load("Menus/StaticBoard_Medium") as GameObject;
			sStaticBoardLargePrefab = Resources.Load("Menus/StaticBoard_Large") as GameObject;
		}
		if (sStaticImageBoardPrefab == null) {
			sStaticImageBoardPrefab = Resources.Load("Menus/StaticImageBoard") as GameObject;
		}
		if (sVideoBoardPrefab == null) {
			sVideoBoardPrefab = Resources.Load("Menus/VideoBoard") as GameObject;
		}
		if (sImageBoardPrefab == null) {
			sImageBoardPrefab = Resources.Load("Menus/ImageBoard") as GameObject;
		}
		if (sOnOffBoardPrefab == null) {
			sOnOffBoardPrefab = Resources.Load("Menus/OnOffBoard") as GameObject;
		}
		if (sCommandBoardPrefab == null) {
			sCommandBoardPrefab = Resources.Load("Menus/CommandBoard") as GameObject;
		}

	    menuCamera.fieldOfView = menuCameraFov;
	    menuCamera.transform.localPosition = new Vector3(menuCamera.transform.localPosition.x,
            menuCamera.transform.localPosition.y, cameraOffset);
        
        HideAllChildren();
	}

    /// <summary>
    /// Touches are processed during the slide as well, once interaction has been enabled. The
    /// parallax and escape key only run when fully Shown.
    /// </summary>
    protected void MenuUpdate() {
        if (!isInteractionAllowed) {
            return;
        }
        
        ProcessTouches();      

        if (state == State.Shown) {
            parallaxController.CustomUpdate();
            CheckEscapeKey();
		}
	}

    /// <summary>
    /// Destroys a child this menu created. SkipMenusAndContinue skips re-showing this menu: it
    /// adopts the command and finishes again, passing it on to its own parent. Any other command
    /// slides this menu back in.
    /// </summary>
    public virtual void OnChildMenuFinished(Command chosenCommand) {
        if (destroyChildMenuOnFinish) {
            Destroy(childMenu.gameObject);
            childMenu = null;
            destroyChildMenuOnFinish = false;
        }
        if (chosenCommand == Command.SkipMenusAndContinue) {
            this.chosenCommand = chosenCommand;
            Finish();
        } else {
            Show();
        }
    }

    /// <summary>
    /// Destroys the child without re-showing this menu, because the child has already started the
    /// fade to the main menu.
    /// </summary>
    public virtual void OnChildMenuQuit() {
        if (destroyChildMenuOnFinish) {
            Destroy(childMenu.gameObject);
            childMenu = null;
            destroyChildMenuOnFinish = false;
        }
    }

    public void OnCommandBoardFlappedIn(CommandMenuBoard commandBoard) {
	    pendingCommandBoards.Remove(commandBoard);
		if (pendingCommandBoards.Count == 0) {
			OnMenuReady();
		}
	}

	/// <summary>
	/// Only promotes SlidingIn to Shown, so a late board flap-in during hiding changes nothing.
	/// </summary>
	protected virtual void OnMenuReady() {
		if (state == State.SlidingIn) {
			state = State.Shown;
		}
	}

    public void OnOptionChosen(Command eCommand) {
        chosenCommand = eCommand;
        Hide();
    }

    private void OnParallaxCentered() {
        StartCoroutine(SlideOut());
    }

    /// <summary>
    /// Plays the hit-top sound here if the overshoot check in menuPosition never fired. The menu
    /// becomes Shown now when no command board is still flapping in; otherwise the last flap-in
    /// does it.
    /// </summary>
    private void OnSlidIn() {
		if (!hasPlayedHitTopSound) {
			hitTopSound.Play();
			hasPlayedHitTopSound = true;
			isInteractionAllowed = true;
		}
        
		if (pendingCommandBoards.Count == 0)
		{
			OnMenuReady();
		}
	}

    private void OnSlidOut(System.Action onComplete = null) {
        HideAllChildren();
        StartCoroutine(FinishNextFrame(onComplete));
    }

    /// <summary>
    /// Every touch is recorded, but only one finger may hold a board; later fingers are ignored
    /// while one is captured. The acceleration is saved for CalibratePosition. A hit the board
    /// declines, or a menu-layer hit with no board, goes to ProcessNonMenuBoardTouchBegan instead.
    /// </summary>
    private void OnTouchBegan(int _fingerId, Vector2 position) {
		fingers[_fingerId] = new Finger(_fingerId, position);

		if (fingerId != -1) {
			return;
		}

        accelerationAtLastMenuTouch = Input.acceleration;

        Ray ray = menuCamera.ScreenPointToRay(new Vector3(position.x, position.y));
        
        RaycastHit hit = new RaycastHit();
        // Only colliders on the Menu layer within 20 units of the menu camera count.
        if (Physics.Raycast(ray, out hit, 20, Layers.Mask(Layers.Layer.Menu))) {
            MenuBoard menuBoard = FindMenuBoardParent(hit.collider.gameObject);
            if (menuBoard && menuBoard.ProcessTouchBegan(_fingerId, hit.point, hit.collider.gameObject)) {
        		this.fingerId = _fingerId;
        		this.touchedBoard = menuBoard;
            }
            else {
                ProcessNonMenuBoardTouchBegan(_fingerId, hit.point, hit.collider.gameObject);
            }
        }
    }

    /// <summary>
    /// Only the capturing finger releases the board; ending any other finger just forgets its
    /// position.
    /// </summary>
    private void OnTouchEnded(int _fingerId, Vector2 pos) {
		if (fingers.ContainsKey(_fingerId)) {
			fingers.Remove(_fingerId);
		}

		if (_fingerId == fingerId && touchedBoard) {
			touchedBoard.ProcessTouchEnded(_fingerId);
			this.fingerId = -1;
			this.touchedBoard = null;
		}
    }

    /// <summary>
    /// Moves reach the captured board only while the ray still hits that same board, so dragging
    /// off it pauses updates without releasing it.
    /// </summary>
    private void OnTouchMoved(int _fingerId, Vector2 position) {
		if (fingers.ContainsKey(_fingerId)) {
			fingers[_fingerId] = new Finger(_fingerId, position);
		}

        if (_fingerId == fingerId && touchedBoard) {
            Ray ray = menuCamera.ScreenPointToRay(new Vector3(position.x, position.y));
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, 20, Layers.Mask(Layers.Layer.Menu))) {
                MenuBoard menuBoard = FindMenuBoardParent(hit.collider.gameObject);
                if (menuBoard == touchedBoard) {
                    touchedBoard.ProcessTouchMoved(_fingerId, hit.point, hit.collider.gameObject);
                }
            }
        }
    }

    protected virtual void ProcessNonMenuBoardTouchBegan(int _fingerId, Vector3 hitPosition, GameObject touchedObject) {

    }
    
    /// <summary>
    /// In editor mode the mouse acts as finger 0, and a move is sent every frame while it holds a
    /// board. On touch devices, stationary touches produce no call.
    /// </summary>
    private void ProcessTouches() {
		if (Singletons.guiManager.useEditorControls) {
			if (Input.GetMouseButtonDown(0)) {
				OnTouchBegan(0, (Vector2)Input.mousePosition);
			}
			
			if (Input.GetMouseButtonUp(0)) {
				OnTouchEnded(0, (Vector2)Input.mousePosition);
			}
			
			if (fingerId != -1) {
				OnTouchMoved(0, (Vector2)Input.mousePosition);
			}
		} else {
			int numTouches = Input.touchCount;
			for (int i = 0; i < numTouches; ++i) {
				Touch touch = Input.GetTouch(i);
				
				if (touch.phase == TouchPhase.Began) {
					OnTouchBegan(touch.fingerId, touch.position);
				} else if (touch.phase == TouchPhase.Moved) {
					OnTouchMoved(touch.fingerId, touch.position);
				} else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
					OnTouchEnded(touch.fingerId, touch.position);
				}
			}
		}
	}

    /// <summary>
    /// The new board takes the old board's slot, so its layout position is kept. Returns null and
    /// creates nothing if oldBoard is not in the list.
    /// </summary>
    protected CommandMenuBoard ReplaceCommandMenuBoard(CommandMenuBoard oldBoard, IconType iconType, Command eCommand) {
        for (int i = 0; i < commandBoards.Count; i++) {
            if (commandBoards[i] == oldBoard) {
                CommandMenuBoard commandBoard = ((GameObject) Instantiate(sCommandBoardPrefab,
                        menuSliderTransform.position - menuSliderTransform.up,
                        menuSliderTransform.rotation)).GetComponent<CommandMenuBoard>();

                commandBoard.Initialize(this, GetIconPrefab(iconType), eCommand);
                commandBoards[i] = commandBoard;

                needsLayout = true;
                oldBoard.DestroyBoard();
                return commandBoard;
            }
        }

        return null;
    }
	
	/// <summary>
	/// While already showing or centring, it only runs onComplete at once. A menu that is sliding
	/// out can be shown again.
	/// </summary>
	public virtual void Show(float delay = 0, System.Action onComplete = null) {
		if (state == State.Shown || state == State.SlidingIn || state == State.RotatingCamera) {
		    if (onComplete != null) {
		        onComplete();
		    }
		    return;
	    }

		if (delay > 0) {
			StartCoroutine(ShowDelayed(delay, onComplete));
		} else {
			ShowNow(onComplete);
		}
	}

	private void ShowAllChildren() {
        menuRigidbody.gameObject.SetActive(true);
	}

    private IEnumerator ShowDelayed(float delay, System.Action onComplete = null) {
        yield return new WaitForSeconds(delay);
        
        ShowNow(onComplete);
    }

    /// <summary>
    /// Binds to the player's current camera. When a player archer position exists, the view is
    /// centred first and the menu stays in RotatingCamera until that finishes.
    /// </summary>
    private void ShowNow(System.Action onComplete = null) {
        Go.killAllTweensWithTarget(this);

        Camera playerCamera = ArcherPlayer.instance.archerPosition.viewControls.cameraObject.GetComponent<Camera>();
        this.cameraTransform = playerCamera.transform;
        playerCamera.fieldOfView = mainCameraFov;

		if (Singletons.gameManager.playerArcherPosition != null) {
			Singletons.gameManager.playerArcherPosition.CenterViewForMenu(delegate {
				this.SlideIn(true, onComplete);
			});
			this.state = State.RotatingCamera;
		} else {
			this.SlideIn(true, onComplete);
		}
    }

    private void ShowResumeMenu() {
        GameObject resumeMenuPrefab = Resources.Load("Menus/ResumeMenu") as GameObject;
        childMenu = ((GameObject) Instantiate(resumeMenuPrefab, -300 * Vector3.up, Quaternion.identity)).GetComponent<ResumeMenu>();
        childMenu.menuParent = this;
        childMenu.Show();
        destroyChildMenuOnFinish = true;
    }

    /// <summary>
    /// Snaps the menu to the camera's pose and parents the camera under the menu camera, so the
    /// view follows the menu; Finish restores the parent. It then resets the hit-top tracking and
    /// chosenCommand, lays out if needed, staggers the command boards and tweens menuPosition up to
    /// shownOffset.
    /// </summary>
    protected virtual void SlideIn(bool playSlideInSound = true, System.Action onComplete = null) {
        gameObject.SetActive(true);
		ShowAllChildren();

		Transform cameraTransform = this.cameraTransform;

        transform.position = cameraTransform.position;
        transform.rotation = cameraTransform.rotation;

        cameraOriginalParent = cameraTransform.parent;
        cameraTransform.parent = menuCamera.transform;
        menuCamera.enabled = true;

	    if (playSlideInSound) {
            slideInSound.Play();
	    }

		hasPlayedHitTopSound = false;
		
		maxSliderOffset = float.NegativeInfinity;
        
		if (needsLayout) {
			DoLayout();
		}
        
		chosenCommand = Command.None;
		
		pendingCommandBoards.Clear();
		
		// Flap in the command boards
		float boardDisplayTime = kCommandBoardFirstDelay;

		// Example with three boards: start times near 0.575, 0.675 and 0.775 seconds, each shifted
		// by a random amount between -0.1 and 0.1.
		foreach (CommandMenuBoard commandBoard in commandBoards) {
			commandBoard.Hide(true);
			pendingCommandBoards.Add(commandBoard);
			commandBoard.Show(boardDisplayTime + (Random.value - 0.5f) * kCommandBoardShowtimeRandom, false);

			boardDisplayTime += kCommandBoardShowtimeDifference;
		}
		
		foreach (OnOffMenuBoard onOffBoard in onOffBoards) {
			onOffBoard.SetStateAndRotation();
		}

		Go.killAllTweensWithTarget(this);

	    Go.to(this, kSlideInDuration, new GoTweenConfig().floatProp("menuPosition", shownOffset)
				.setEaseType(GoEaseType.BackOut)
				.onComplete(delegate {
		            OnSlidIn();
		            if (onComplete != null) {
		                onComplete();
		            }
		        }));

        state = State.SlidingIn;
    }

	/// <summary>
	/// Tweens menuPosition down to zero. On completion it waits a frame through the levels manager,
	/// then hides the slider and schedules Finish for one more frame later. The state is set right
	/// after the tween starts.
	/// </summary>
	public virtual IEnumerator SlideOut(float delay = 0, System.Action onComplete = null) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		
        slideOutSound.Play();

		Go.to(this, kSlideOutDuration, new GoTweenConfig().floatProp("menuPosition", 0f).setEaseType(GoEaseType.QuadIn).
				onComplete(delegate {
                    StartCoroutine(Singletons.levelsManager.CallNextFrame(delegate {
	    				OnSlidOut(onComplete);
	    			}));
                }));

		state = State.SlidingOut;

		yield return null;
	}
}
