/*
 * Slides a panel with a pause button in and out with Go tweens and handles touches on that button.
 * Pressing pause makes the pause menu the child, slides the panel out and pauses the game. When
 * the slide-out ends, OnSlidOut shows the child with this menu as its parent. When the child
 * finishes, Show slides the panel back in, and OnSlidIn unpauses. Initialize runs in Awake and
 * caches the slider, camera, sounds and menus that every other method uses.
 */
using UnityEngine;

public class IngameMenu : MonoBehaviour, IMenuParent
{
	enum State
	{
		SlidingIn,
		SlidingOut,
		Shown,
		Hidden
	}
	
	public static IngameMenu instance;
	
	/// <summary>
	/// Durations are in seconds. kShownOffset is the distance along the slider's up axis between
	/// the hidden and the shown position.
	/// </summary>
	public float kSlideInDuration = 1f;
	public float kSlideOutDuration = 0.5f;
	public float kShownOffset = 2f;
	public float kButtonAnimDuration = 0.2f;
	public float kPressedOffset = 7.5f;
	public float kMovementSpeed = 1f;
	
	public OpponentWidget opponentWidget {get; protected set;}
	
	/// <summary>
	/// True while the object is active and either shown or sliding in. Subclasses check it before
	/// playing scoring sounds.
	/// </summary>
	public bool isShown
	{
		get
		{
			return this.gameObject.activeSelf && (this.state == State.Shown || this.state == State.SlidingIn);
		}
	}
	
	public Vector3 playerScoreScreenPosition {get; protected set;}
	public Vector3 opponentScoreScreenPosition {get; protected set;}
	
	protected Transform menuSliderTransform;
	
	protected Camera menuCamera;
	
	/// <summary>
	/// A touch is accepted only while this is -1; Disable sets it back to -1.
	/// </summary>
	int fingerId = -1;
	
	protected bool playAudio;
	
	protected Transform pauseButtonTransform;
	Vector3 originalPauseButtonPos;
	
	State state = State.Hidden;
	bool isPaused;
	
	/// <summary>
	/// Hides the inherited transform property with a value cached in Initialize.
	/// </summary>
	Transform transform;
	
	Menu childMenu;
	PauseMenu pauseMenu;
	QuitYesNoMenu quitMenu;
	
	/// <summary>
	/// Slider local position captured in Initialize; the shown position is this plus kShownOffset
	/// along the slider's up axis.
	/// </summary>
	Vector3 hiddenPosition;
	
	SoundSource buttonPressSound;
	SoundSource slideInSound;
	SoundSource slideOutSound;
	
	void Awake()
	{
		this.Initialize();
	}
	
	public virtual void AddToAllyScore(int score)
	{
	}
	
	public virtual void AddToOpponentScore(int score)
	{
	}
	
	/// <summary>
	/// Stops the slider tweens and snaps it to the shown position (the default) or the hidden one,
	/// then deactivates.
	/// </summary>
	public void Disable(bool setPositionToShown = true)
	{
		Go.killAllTweensWithTarget(this.menuSliderTransform);
		this.menuSliderTransform.localPosition = setPositionToShown ? this.hiddenPosition + this.kShownOffset * this.menuSliderTransform.up : this.hiddenPosition;
		this.gameObject.SetActive(false);
		this.fingerId = -1;
	}
	
	public void Enable()
	{
		Go.killAllTweensWithTarget(this.menuSliderTransform);
		this.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Does nothing when already hidden or sliding out. An immediate hide kills the tweens and runs
	/// the slid-out steps at once, which also opens any pending child menu.
	/// </summary>
	public void Hide(bool immediately)
	{
		if (this.state == State.Hidden || this.state == State.SlidingOut)
		{
			return;
		}
		
		if (immediately)
		{
			Go.killAllTweensWithTarget(this.menuSliderTransform);
			OnSlidOut();
		}
		else
		{
			SlideOut();
		}
	}
	
	protected virtual void Initialize()
	{
		this.transform = this.gameObject.transform;
		
		this.menuSliderTransform = this.transform.Find("MenuSlider");
		var displayParent = this.menuSliderTransform.Find("InGameMenuDisplay");
		
		this.menuCamera = this.transform.Find("CameraPivot/Camera").GetComponent<Camera>();
		
		this.hiddenPosition = this.menuSliderTransform.localPosition;
		
		this.pauseMenu = Singletons.pauseMenu;
		this.pauseMenu.gameObject.SetActive(false);
		
		this.quitMenu = Singletons.quitYesNoMenu;
		this.quitMenu.gameObject.SetActive(false);
		
		this.opponentWidget = this.GetComponentInChildren<OpponentWidget>();
		
		this.pauseButtonTransform = displayParent.Find("PauseButton");
		this.originalPauseButtonPos = this.pauseButtonTransform.localPosition;
		
		UnityEngine.Transform menuSoundsParent = this.menuSliderTransform.Find("MenuSounds");
		this.buttonPressSound = menuSoundsParent.Find("ButtonPress").GetComponent<SoundSource>();
		this.slideInSound = menuSoundsParent.Find("SlideIn").GetComponent<SoundSource>();
		this.slideOutSound = menuSoundsParent.Find("SlideOut").GetComponent<SoundSource>();

		// Subscribing and then calling the handler once sets playAudio now and keeps it current
		// after later configuration changes.
		ConfigurationManager.Instance.OnConfigurationChanged += OnConfigurationChanged;
		OnConfigurationChanged();
	}

	/// <summary>
	/// When the child finishes, the link is cleared both ways and the panel slides back in. When
	/// the child quits, the link is cleared and the panel is not shown again.
	/// </summary>
	public void OnChildMenuFinished(Menu.Command chosenCommand)
	{
		this.childMenu.menuParent = null;
		this.childMenu = null;
		
		this.Show();
	}
	
	public void OnChildMenuQuit()
	{
		this.childMenu.menuParent = null;
		this.childMenu = null;
	}

	void OnConfigurationChanged()
	{
		this.playAudio = ConfigurationManager.Instance.sound;
	}
	
	void OnPauseButtonPressed()
	{
		this.buttonPressSound.Play(0f);
						
		this.childMenu = this.pauseMenu;
		this.pauseMenu.gameObject.SetActive(true);

		// kPressedOffset is scaled by 0.01, so 7.5 moves the button 0.075 units along -z.
		var newPosition = this.originalPauseButtonPos + new Vector3(0f, 0f, 0.01f * -this.kPressedOffset);
		Go.killAllTweensWithTarget(this.pauseButtonTransform);
		Go.to(this.pauseButtonTransform, this.kButtonAnimDuration, new GoTweenConfig().localPosition(newPosition));

		this.Hide(false);
		
		this.Pause();
	}
	
	/// <summary>
	/// Controls are unfrozen and the game unpaused only when the slide-in tween completes.
	/// </summary>
	protected virtual void OnSlidIn()
	{
		this.state = State.Shown;
		
		Singletons.guiManager.UnfreezeControls();
		
		if (this.isPaused)
		{
			this.Unpause();
		}
	}
	
	void OnSlidOut()
	{
		this.Disable(false);
		this.state = State.Hidden;
		Go.killAllTweensWithTarget(this.pauseButtonTransform);
		this.pauseButtonTransform.localPosition = this.originalPauseButtonPos;
		
		// The child set by the pause button is shown only after the panel has slid out and been
		// deactivated.
		if (this.childMenu != null)
		{
			this.childMenu.menuParent = this;
			this.childMenu.Show();
		}
	}
	
	/// <summary>
	/// The isPaused guard means the game manager is told only once per pause.
	/// </summary>
	void Pause()
	{
		if (isPaused)
		{
			return;
		}

		Singletons.gameManager.OnIngameMenuPaused();
		
		this.isPaused = true;
	}
	
	/// <summary>
	/// The GUI is hidden on every touch, even one rejected because a finger is already tracked. A
	/// hit on any Menu-layer collider within 20 units consumes the touch and returns true, even
	/// when it is not the pause button.
	/// </summary>
	public bool ProcessTouchBegan(int fingerId, Vector2 touchPosition)
	{
		if (Singletons.guiManager == null)
		{
			Debug.LogError("IngameMenu.ProcessTouchBegan: Singletons.guiManager is null");
		}
		Singletons.guiManager.HideGUI();

		if (this.fingerId != -1)
		{
			return false;
		}
		
		if (this.menuCamera == null)
		{
			Debug.LogError("IngameMenu.ProcessTouchBegan: menuCamera is null");
		}
		
		var ray = this.menuCamera.ScreenPointToRay(new Vector3(touchPosition.x, touchPosition.y));
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 20, Layers.Mask(Layers.Layer.Menu)))
		{
			if (hit.collider.transform == this.pauseButtonTransform)
			{
				this.OnPauseButtonPressed();
			}
			else
			{
				Debug.LogError("Unknown component pressed in ingame menu: " + hit.collider.name);
			}
			
			return true;
		}
		
		return false;
	}
	
	public virtual void ResetScores(string opponentName)
	{
		// Override if needed
	}
	
	public virtual void SetArrowCameraTexture(Texture texture)
	{
		// Override if needed
	}
	
	public void Show(bool restoreToStartPosition = false, System.Action onShown = null)
	{
		if (restoreToStartPosition)
		{
			// With restoreToStartPosition the archer first returns to its start position;
			// otherwise the view is restored. In both cases the slide-in starts from the callback.
			Singletons.gameManager.playerArcherPosition.ReturnToStartPosition(() => this.SlideIn(onShown), true);
		}
		else
		{
			Singletons.gameManager.playerArcherPosition.RestoreViewAfterMenu(() => this.SlideIn(onShown));
		}
	}
	
	void SlideIn(System.Action onComplete = null)
	{
		// Snapping to the hidden position before enabling makes every slide-in start from the same
		// place, wherever Disable left the slider.
		this.menuSliderTransform.localPosition = this.hiddenPosition;

		this.Enable();
		
		Go.killAllTweensWithTarget(this.menuSliderTransform);
		// onComplete runs before OnSlidIn, so inside that callback the state is still SlidingIn
		// and the game is still paused.
		Go.to(this.menuSliderTransform, this.kSlideInDuration, new GoTweenConfig().localPosition(this.hiddenPosition + this.kShownOffset  * this.menuSliderTransform.up).setEaseType(GoEaseType.SineOut).onComplete(t => {if (onComplete != null) {onComplete();} OnSlidIn();}));
		this.state = State.SlidingIn;
		
		this.slideInSound.Play(0);
	}
	
	void SlideOut()
	{
		Go.killAllTweensWithTarget(this.menuSliderTransform);
		Go.to(this.menuSliderTransform, this.kSlideOutDuration, new GoTweenConfig().localPosition(this.hiddenPosition).setEaseType(GoEaseType.SineIn).onComplete(t => OnSlidOut()));

		this.state = State.SlidingOut;
		
		this.slideOutSound.Play(0);
	}
	
	void Unpause()
	{
		Singletons.gameManager.OnIngameMenuUnpaused();
		
		this.isPaused = false;
	}
}
