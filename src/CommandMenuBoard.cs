/*
 * A touchable menu board mounted on a hinge that flaps in and out by tweening its angle.
 * Initialize spawns a shared hinge prefab, places the board under the prefab's panel pivot and
 * finds the menu sounds; DoLayout then sets the hinge on the left or right pole by index and snaps
 * the board hidden. Show and Hide tween the angle with the Go library and use a four-value state,
 * so repeated calls don't restart a running tween. A touch, or Escape on Back and Resume boards,
 * flaps the board out, and once that tween ends the parent menu receives the board's command.
 */
using UnityEngine;

public class CommandMenuBoard : MenuBoard
{
	private const float kFlapInDuration = 1.5f;
	private const float kFlapOutDuration = 0.2f;
	private const float kIconScale = 0.8f;

	private enum State { Hidden, Shown, FlappingIn, FlappingOut };
	/// <summary>
	/// Starting as Shown keeps the Hidden guard in Hide from skipping the immediate hide that
	/// DoLayout performs.
	/// </summary>
	private State state = State.Shown;

	private float hingeHiddenAngle = 105;
	private float _angle = 0;
	private bool isLeftHinge;
	
	private GameObject hingeSystemGO;
	private Transform panelHingeTransform;
	private float hingeShownAngle;
	
	private Menu.Command eCommand;
	
	private SoundSource hitSound;
	private SoundSource flapInSound;
	private SoundSource flapOutSound;
	
	private static GameObject sHingeSystemPrefab = null;

	public float angle
	{
		get
		{
			return _angle;
		}

		set
		{
			_angle = value;
			// The Go tweens drive this setter by its name through floatProp("angle"), so renaming
			// the property would break Show and Hide.
			panelHingeTransform.localRotation = Quaternion.Euler(0, angle, 0);
		}
	}

	private void Activate()
	{
		Go.killAllTweensWithTarget(this);
		// Interaction on the parent menu is switched off before the flap-out; the command reaches
		// the menu only when OnFlappedOut runs.
		parentMenu.isInteractionAllowed = false;
		Hide(false);
		hitSound.Play();
	}

	public void DestroyBoard()
	{
		Destroy(hingeSystemGO);
	}
	
	public override void DoLayout(int index, ref float y)
	{
		// The board is laid out under the slider, where the hinge system also sits, so its
		// localPosition.y can be copied to the hinge; afterwards it goes back under the panel
		// hinge.
		transform.parent = parentMenu.menuSliderTransform;		
		base.DoLayout(index, ref y);
		
		// Even indexes (0, 2, …) use the left pole and a hinge turned 180° about Z; odd indexes
		// use the right pole without that turn.
		isLeftHinge = index % 2 == 0;
		if (isLeftHinge)
		{
			hingeSystemGO.transform.localRotation = Quaternion.Euler(0, 0, 180);
		}
		
		Transform pole = isLeftHinge ? parentMenu.leftPoleTransform : parentMenu.rightPoleTransform;
		hingeSystemGO.transform.localPosition = new Vector3(pole.localPosition.x, transform.localPosition.y, pole.localPosition.z);
		transform.parent = panelHingeTransform;
		
		Hide(immediately: true);
	}

	public void Hide(bool immediately)
	{
		if (state == State.Hidden)
			return;
		
		if (immediately)
		{
			angle = hingeHiddenAngle;
			state = State.Hidden;
		}
		else
		{
			// A flap-out already in progress is left running, so a second Hide does not replay the
			// sound or restart the 0.2 s tween.
			if (state != State.FlappingOut)
			{
				flapOutSound.Play();
			
				Go.killAllTweensWithTarget(this);
				Go.to(this, kFlapOutDuration, new GoTweenConfig()
					.floatProp("angle", hingeHiddenAngle)
					.onComplete(delegate(AbstractGoTween t)
					{
						OnFlappedOut();
					})
				);
			
				state = State.FlappingOut;
			}
		}
	}
	
	public void Initialize(Menu parentMenu, GameObject iconPrefab, Menu.Command eCommand)
	{
		// The base overload receives the command's enum name, for example "Ok" for Command.Ok.
		Initialize(parentMenu, iconPrefab, eCommand.ToString());
	
		if (icon)
		{
			// This would throw off existing layouts if it weren't after Initialize
			icon.transform.localScale *= kIconScale;
		}
		
		this.eCommand = eCommand;
		
		// The hinge prefab is loaded once into a static field and shared by every board.
		boardGO = transform.Find("Panel").gameObject;

		// Set up hinge system
		
		if (sHingeSystemPrefab == null)
		{
			sHingeSystemPrefab = Resources.Load("Menus/HingeSystem") as GameObject;
		}
		
		hingeSystemGO = Instantiate(sHingeSystemPrefab, position:transform.position, rotation:transform.rotation) as GameObject;
		panelHingeTransform = hingeSystemGO.transform.Find("PoleHinge/PanelHinge");

		hingeSystemGO.transform.parent = parentMenu.menuSliderTransform;
		transform.parent = panelHingeTransform;
		
		// Init sounds
		
		Transform menuSounds = parentMenu.menuSliderTransform.Find("MenuSounds");
		hitSound = menuSounds.Find("HitBoard").GetComponent<SoundSource>();
		flapInSound = menuSounds.Find("FlapIn").GetComponent<SoundSource>();
		flapOutSound = menuSounds.Find("FlapOut").GetComponent<SoundSource>();
	}
	
	private void OnFlappedIn()
	{
		parentMenu.OnCommandBoardFlappedIn(this);
		state = State.Shown;
	}
	
	private void OnFlappedOut()
	{
		state = State.Hidden;
		parentMenu.OnOptionChosen(eCommand);
	}
	
	public override bool ProcessTouchBegan(int _fingerId, Vector3 hitPosition, GameObject touchedObject)
	{
		// A board that is still flapping in can be activated; Activate kills its flap-in tween
		// before starting the flap-out.
		if (state == State.Shown || state == State.FlappingIn)
		{
			Activate();
			
			return true;
		}
		
		return false;
	}
	
	public void Show(float delay, bool immediately = false)
	{
		if (state == State.Shown)
			return;
	
		if (immediately)
		{
			angle = hingeShownAngle;
			state = State.Shown;
		}
		else
		{
			if (state != State.FlappingIn)
			{
				Go.killAllTweensWithTarget(this);
				// The flap-in lasts 1.5 s with cubic easing and begins after the delay, while its
				// sound plays at once.
				Go.to(this, kFlapInDuration, new GoTweenConfig()
					.floatProp("angle", hingeShownAngle)
					.setEaseType(GoEaseType.CubicInOut)
					.setDelay(delay)
					.onComplete(delegate(AbstractGoTween t)
					{
						OnFlappedIn();
					})
				);
			
				flapInSound.Play();
				
				state = State.FlappingIn;
			}
		}
	}
	
	private void Update()
	{
		// GetKey stays true on every frame the key is held, but the state check lets Activate run
		// only once, since it moves the board to FlappingOut.
		if (Application.isEditor || Application.platform == RuntimePlatform.Android)
		{
			if (Input.GetKey(KeyCode.Escape))
			{
				if (state == State.Shown || state == State.FlappingIn)
				{
					if (eCommand == Menu.Command.Back || eCommand == Menu.Command.Resume)
					{
						Activate();
					}
				}
			}
		}
	}
}
