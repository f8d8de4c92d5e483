/*
 * Turns touches, or the mouse when editor controls are on, into a bow held by one finger and an
 * arrow drawn by a second. Update reads input and decides whether a release shoots, drops the
 * arrow, drops the bow, or swaps the two fingers' roles; with tilt control off, a lone finger
 * instead drags the camera. LateUpdate then casts the touch points into the scene to place the
 * bow, its plane normal, the loaded arrow, the string and the bend pose. The field of view tweens
 * between three values by how many fingers are engaged. After a shot the scenery camera is
 * disabled, then tweened back to the bow when arrow watching stops; Activate must run before
 * LateUpdate, since it finds the cameras and player controls that the rest dereferences.
 */
using System;
using UnityEngine;

public class BowControls : MonoBehaviour
{
	#region Private members
	private const float accuracy = 1.0f;  // 1.0f is pretty accurate
	private const float bowStrengthEditor = 1.0f; // bow strength used when shooting from editor
	/// <summary>
	/// Field-of-view values in degrees picked by UpdateFOV: wide with no bow finger, mid with the
	/// bow held but no arrow, near while drawing.
	/// </summary>
	private const float kWideFOV = 60;
	private const float kMidFOV = 50;
	private const float kNearFOV = 40;
	/// <summary>
	/// Fixed launch speed for editor target shots; passed to the aiming helpers and used as
	/// bowStrength in Shoot in place of the extension-based value.
	/// </summary>
	private const float kAutoShootBowspeed = 60;
	/// <summary>
	/// Extension, in world units beyond the bow's zero extension, that IsValidShootingPosition
	/// requires before a release counts as a shot.
	/// </summary>
	private const float kMinExtensionForShot = 0.29f;
	private const float kFovChangeDuration = 0.2f;
	
	/// <summary>
	/// Roll of the bow in degrees around its aim axis, negated for left-handed players; it also
	/// rotates the screen offset in UpdateBowTouch and is handed to the arrow in Shoot.
	/// </summary>
	public const float kBowAngle = 30;
	private bool kOrbitMobs = false;

	private bool _bowEnabled = false; // true = bow enabled; false = bow disabled;

	// Cache last amplitude sign for amplitude shakes
	private float lastBowAmplitudeSign;
	private float lastArrowAmplitudeSign;

	float _fov = kWideFOV;

	// Variables saved from last execution
	private float extension;
	/// <summary>
	/// Raw screen positions of the bow and arrow fingers; the Modified versions add the hand offset
	/// and shake, and those are the points the rays in ComputeMiddle and ComputeArrowEnd pass
	/// through.
	/// </summary>
	private Vector2 bowTouchPoint;
	private Vector2 bowModifiedPoint; // bowTouchPoint + offsetToCenter, where offsetToCenter is a function of kBowAngle
	private Vector2 arrowTouchPoint;
	private Vector2 arrowModifiedPoint;
	/// <summary>
	/// Random directions from ShowBow, occasionally rotated in the Update*Touch methods; scaled by
	/// shakeFactor and a sine wave to wobble the modified points.
	/// </summary>
	private Vector2 shakeBowVector;
	private Vector2 shakeArrowVector;
	private Vector2 dragTouchPoint;
	private Vector2 lastDragPoint;
	private int dragTouchId = -1; // id of the touch that's currently dragging the CAMERA, not the bow

	private int bowTouchId = -1; // id of the touch that's currently dragging the bow
	private int arrowTouchId = -1; // id of the touch that's currently dragging the arrow
	
	/// <summary>
	/// Per-frame geometry: bowMiddle lies kBowRadius along the ray through bowModifiedPoint,
	/// bowPlaneCenter sits just below the camera, bowMiddleRelativeWithOffset is the unit aim
	/// direction, and bowNormal is the normal of the plane the arrow touch is projected onto.
	/// </summary>
	private Vector3 bowMiddle;
	private Vector3 bowNormal;
	private Vector3 bowPlaneCenter;
	private Vector3 bowMiddleRelativeWithOffset;

	private Vector3 initialMousePosition; // position of the mouse when we first clicked on the bow (editor only)
	private Vector3 editorTargetHitpoint; // where the mouse click hit an object in the world
	
	private bool isHidden = false; // whether the bow is hidden or not
	private bool isEditorTargetShot; // wether we pressed the left mouse button while the game was stopped (editor only)
	private bool hasMouseBeenDragged; // editor only
	private bool isActive = false;
	
	public float kCameraChangeOnFov = 0.5f;
	public float kBowRadius = 0.5f;
	private float bowPlaneOffset = 3.50377f; // offset of the plane relative to the camera, to make the string horizontal, in cm
	/// <summary>
	/// Screen offsets in pixels for a 720-pixel-wide screen; Awake rescales them, so on a
	/// 1440-pixel screen X becomes 326.48.
	/// </summary>
	private float kBowOffsetY = 33.2f;
	private float kBowOffsetX = 163.24f;
	private bool isRightHanded = true;
	private bool isTiltControl = true;
	
	/// <summary>
	/// When false, the next RotateCameraFromDrag uses a zero delta and only records lastDragPoint,
	/// so a drag never starts with a jump from a stale point.
	/// </summary>
	private bool isDragPointValid = false;
	
	private Camera sceneryCamera;
	private Camera bowCamera;
	private LookFromAcceleratorControl playerControls;
	private MouseLookiPhone verticalRotation;
	private Transform _transform;
	private Transform sceneryCameraTransform;
	private float cameraReturnDuration = 0.2f;
	
	private BowEndData bowEndData;
	private ArrowTarget editorArrowTarget;
	private LineRenderer stringRenderer;
	private Transform origParent;
	/// <summary>
	/// Multiplies both shake offsets; at zero the modified points equal the raw touch points.
	/// </summary>
	private float shakeFactor;
	private Animation bowBendAnimation;
	private AnimationState bowBendAnimationState;
	/// <summary>
	/// Disabling unequips before storing the flag, so a held bow is dropped at once.
	/// </summary>
	public bool bowEnabled { get { return _bowEnabled; } set { if (!value) UnequipBow(); _bowEnabled = value; } }
	/// <summary>
	/// Written each step by the Go tween in UpdateFOV; it pushes the value into both cameras and
	/// nudges vertical look by the change. Going 60 to 40 gives deltaAngle -20 and an input of (0,
	/// 10) at kCameraChangeOnFov 0.5. This needs verticalRotation, which Activate assigns just
	/// before its UpdateFOV call.
	/// </summary>
	public float fov { get { return _fov; } set {
			float deltaAngle = value - _fov;
			_fov = value;
			sceneryCamera.fieldOfView = _fov;
			bowCamera.fieldOfView = _fov;
			Vector2 v = new Vector2(0, -deltaAngle * kCameraChangeOnFov);
			verticalRotation.SetInput(v);
			verticalRotation.CustomUpdate();
		} }

	#endregion
	
	#region Initialization
	/// <summary>
	/// Subscribes to configuration and GUI events; Undeploy removes the same two handlers.
	/// </summary>
	public void Initialize()
	{
		ConfigurationManager.Instance.OnConfigurationChanged += OnConfigurationChanged;
		Singletons.guiManager.onGuiManagerEvent += OnGUIManagerEvent;
	}
	
	public void Undeploy()
	{
		UnequipBow(false);
		Singletons.guiManager.onGuiManagerEvent -= OnGUIManagerEvent;
		ConfigurationManager.Instance.OnConfigurationChanged -= OnConfigurationChanged;
	}
	
	/// <summary>
	/// Order matters: the cameras and player controls found here are used by HideBow, UpdateFOV,
	/// LateUpdate and every input path.
	/// </summary>
	public void Activate()
	{
		if (isActive) {
			UnityEngine.Debug.LogError("BowControls.Activate called when bow is already active");
		}
		
		gameObject.SetActive(true);
		MiscUtilities.SetLayerRecursively(gameObject, (int)Layers.Layer.PlayerBow);
		ArcherPlayer.instance.OnStopWatchingArrow += OnStopWatchingArrow;
		sceneryCamera = transform.parent.Find("Camera").GetComponent<Camera>();

		if (sceneryCamera == null) {
			Debug.LogError("no camera found: " + transform.parent.parent.name);
		}
		
		bowCamera = sceneryCamera.transform.Find("BowCamera").GetComponent<Camera>();
		// Forcing isHidden to false lets HideBow's guard pass, so bowCamera really is disabled.
		isHidden = false;
		HideBow();

		sceneryCameraTransform = sceneryCamera.transform;
		playerControls = transform.parent.GetComponent<LookFromAcceleratorControl>();
		verticalRotation = playerControls.verticalRotation;
		UpdateFOV(true);

		isActive = true;
	}

	/// <summary>
	/// Caches components and scales the bow offsets by screen width over 720.
	/// </summary>
	void Awake()
	{
		_transform = transform;
		stringRenderer = GetComponent<LineRenderer>();
		bowEndData = gameObject.GetComponent<BowEndData>();
		drawSound = _transform.Find("DrawSound").GetComponent<SoundSource>();
		releaseSound = _transform.Find("ReleaseSound").GetComponent<SoundSource>();
		equipSound = _transform.Find("EquipSound").GetComponent<SoundSource>();
		var ratio = Screen.width / 720f;
		kBowOffsetX *= ratio;
		kBowOffsetY *= ratio;
	}


	/// <summary>
	/// Applies the current configuration once, which picks the bow model for the player's hand.
	/// </summary>
	void Start ()
	{
		OnConfigurationChanged();
	}
	#endregion
	
	#region Methods
	/// <summary>
	/// A nock position counts only if it is drawn more than 0.05 beyond zero extension, is behind
	/// bowMiddle along the camera's forward, and is in front of the camera.
	/// </summary>
	private bool IsValidArrowPosition(Vector3 potentialArrowPosition)
	{
		return ComputeExtension(potentialArrowPosition) > 0.05f && Vector3.Dot(sceneryCamera.transform.forward, bowMiddle - potentialArrowPosition) > 0 && sceneryCamera.transform.InverseTransformPoint(potentialArrowPosition).z > 0;
	}

	/// <summary>
	/// offsetAngle is the yaw difference, ignoring height, between the bow camera's forward and the
	/// loaded arrow; the shot also needs the minimum draw, and must be inside the level's
	/// tolerance.
	/// </summary>
	private bool IsValidShootingPosition()
	{
		Vector3 potentialArrowPosition = ArcherPlayer.instance.loadedArrowTransform.position;
		float offsetAngle = Vector3.Angle(MiscUtilities.GetHorizontalComponent(bowCamera.transform.forward), MiscUtilities.GetHorizontalComponent(ArcherPlayer.instance.loadedArrowTransform.forward));
		
		return IsValidArrowPosition(potentialArrowPosition) && ComputeExtension(potentialArrowPosition) > kMinExtensionForShot && Mathf.Abs(offsetAngle) < LevelsManager.instance.GetShootTolerance();
	}
	
	/// <summary>
	/// Intersects the ray through arrowModifiedPoint with the bow plane: t = n·(center − origin) /
	/// n·direction, then takes the point at t.
	/// </summary>
	private Vector3 ComputeArrowEnd()
	{
		Ray pickRay = bowCamera.ScreenPointToRay(new Vector3(arrowModifiedPoint.x, arrowModifiedPoint.y));
		float distanceFromPlane = Vector3.Dot(bowNormal, bowPlaneCenter - pickRay.origin) / Vector3.Dot(bowNormal, pickRay.direction);	
		return pickRay.GetPoint(distanceFromPlane);
	}
	
	/// <summary>
	/// Straight-line distance from bowMiddle to the nock minus the bow's zero extension, floored at
	/// 0, and always 0 with no arrow finger. A distance of 0.6 with zeroExtension 0.25 gives 0.35,
	/// enough to pass kMinExtensionForShot.
	/// </summary>
	private float ComputeExtension(Vector3 potentialArrowPosition)
	{
		return arrowTouchId != -1 ? Mathf.Max(0, (bowMiddle - potentialArrowPosition).magnitude - bowEndData.zeroExtension) : 0;
	}
	
	private void ComputeMiddle()
	{
		Ray bowRay = bowCamera.ScreenPointToRay(new Vector3(bowModifiedPoint.x, bowModifiedPoint.y));
		bowMiddle = bowRay.GetPoint(kBowRadius);

		// 0.01 turns the centimetre offset into metres, so the plane centre sits about 0.035 units
		// below the camera.
		bowPlaneCenter = sceneryCameraTransform.TransformPoint(0.01f * bowPlaneOffset * Vector3.down);

		// Measured from a point 1 cm below the camera, so the aim direction tilts slightly
		// relative to the camera centre.
		bowMiddleRelativeWithOffset = (bowMiddle - (sceneryCameraTransform.position - Vector3.up * 0.01f)).normalized;
	}
	
	/// <summary>
	/// A is horizontal and perpendicular to the aim; Cross(aim, A) is the aim's local up. Rolling
	/// it by ±kBowAngle around the aim tilts the bow plane to the player's hand.
	/// </summary>
	private void ComputeNormal()
	{
		Vector3 A = Vector3.Cross(Vector3.up, bowMiddleRelativeWithOffset);
		bowNormal = Quaternion.AngleAxis(isRightHanded ? kBowAngle : -kBowAngle, bowMiddleRelativeWithOffset) * Vector3.Cross(bowMiddleRelativeWithOffset, A);
		bowNormal.Normalize();
	}
	
	/// <summary>
	/// Drops the bow, any drag and the loaded arrow, and unsubscribes from arrow watching before
	/// the object is hidden.
	/// </summary>
	public void Deactivate (bool showGUI = true)
	{
		if (!isActive) {
			UnityEngine.Debug.LogError("BowControls.Deactivate called when not active");
		}
		
		UnequipBow (showGUI);
		playerControls.ResetDrag();
		dragTouchId = -1;
		isDragPointValid = false;
		ArcherPlayer.instance.DestroyArrow();
		ArcherPlayer.instance.OnStopWatchingArrow -= OnStopWatchingArrow;
		MiscUtilities.SetLayerRecursively(gameObject, (int)Layers.Layer.Default);
		gameObject.SetActive(false);
		isActive = false;
	}
	
	private void EquipArrow(int fingerId, Vector2 pos)
	{
		drawSound.Play();
		arrowTouchId = fingerId;
		UpdateArrowTouch(pos);
		UpdateFOV(true);
	}
	
	/// <summary>
	/// Clears isEditorTargetShot, so in ProcessMouseInput only the raycast after this call can set
	/// it.
	/// </summary>
	private void EquipBow(int fingerId, Vector2 pos)
	{
		IngameMenu.instance.Disable(true);
		equipSound.Play();
		bowTouchId = fingerId;
		UpdateBowTouch(pos);
		ShowBow();
		playerControls.SlowDownFactor = 0.5f;
		UpdateFOV(true);
		isEditorTargetShot = false;
	}
	
	private void HideBow()
	{
		if (!isHidden) {
			isHidden = true;
			bowCamera.enabled = false;
		}
	}

	/// <summary>
	/// Activates the model for the current hand and hides the other; the bend animation is never
	/// played, only sampled in BendBow.
	/// </summary>
	private void InitializeBow()
	{
		// Enable and disable respective bow depending on handness
		var playerGO = transform.Find(isRightHanded ? "Bow" : "BowLeft").gameObject;
		var otherGO = transform.Find(isRightHanded ? "BowLeft" : "Bow").gameObject;
		playerGO.SetActive(true);
		otherGO.SetActive(false);


		bowBendAnimation = playerGO.GetComponent<Animation>();
		bowBendAnimation.wrapMode = WrapMode.Loop;
		bowBendAnimationState = bowBendAnimation["Take 001"];
		bowBendAnimationState.wrapMode = WrapMode.Loop;
		bowBendAnimationState.enabled = false;

		bowEndData.InitializeWithBow(playerGO);
	}

	/// <summary>
	/// Runs after Update has handled input. Geometry first, since ComputeNormal needs
	/// ComputeMiddle's direction; then the bow moves before UpdateArrow reads its string attach
	/// points, and the string is drawn after the arrow is placed.
	/// </summary>
	private void LateUpdate()
	{
		if (playerControls == null) {
			Debug.Log("playerControls is null: " + transform.parent.parent.name);
		}
		
		if (playerControls.IsStartingPosition && bowTouchId != -1) {
			// Compute useful data
			ComputeMiddle();
			ComputeNormal();
			
			// Update bow and arrow
			UpdateBow();
			UpdateArrow();
			UpdateBowString();
			
			extension = ComputeExtension(ArcherPlayer.instance.loadedArrowTransform.position);
			BendBow();
			if (arrowTouchId == -1) {
				playerControls.SlowDownFactor = 0.5f;
			} else {
				// Look slows as the draw deepens: extension 0.34 gives 0.8, 0.40 gives 0.2, and
				// anything below 0.32 clamps to 1.
				playerControls.SlowDownFactor = Mathf.Clamp((0.42f - extension) * 10, 0.2f, 1);
			}

			// The target is zero, so any shake decays: with deltaTime capped at 0.02 the lerp
			// factor is 0.2, so a previous 1 becomes 0.8 the next frame.
			float previousShakeFactor = shakeFactor;
			
			shakeFactor = 0;

			float deltaTime = Mathf.Min(0.02f, Time.deltaTime);
			shakeFactor = Mathf.Lerp(previousShakeFactor, shakeFactor, deltaTime * (shakeFactor > previousShakeFactor ? 0.1f : 10));
		} else {
			playerControls.SlowDownFactor = 1;
		}
		
		
	}
	
	/// <summary>
	/// Runs when the return tween finishes. If a finger still holds the bow it reappears, otherwise
	/// the menu and GUI come back.
	/// </summary>
	private void OnCameraReturned()
	{
		sceneryCameraTransform.parent = origParent;
		playerControls.IsStartingPosition = true;
		
		if (bowTouchId != -1) {
			ShowBow();
		} else {
			Singletons.gameManager.EnableIngameMenu();
			Singletons.guiManager.ShowGUI();
		}
		
		ArcherPlayer.instance.OnArrowCameraReturned();
	}
	
	private void OnConfigurationChanged()
	{
		isRightHanded = ConfigurationManager.Instance.isRightHanded;
		isTiltControl = ConfigurationManager.Instance.isTiltControl;
		InitializeBow();
	}
	
	/// <summary>
	/// When re-enabled while the GUI has controls frozen, look is switched off and the bow dropped;
	/// any camera drag is always cleared.
	/// </summary>
	private void OnEnable()
	{
		if (playerControls) {
			if (Singletons.guiManager.areControlsFrozen) {
				playerControls.enabled = false;
				UnequipBow(false);
			}
			
			playerControls.ResetDrag();
			dragTouchId = -1;
			isDragPointValid = false;
		}
	}
	
	private void OnFreezeControls()
	{
		if (playerControls) {
			playerControls.enabled = false;
			UnequipBow(false);
			dragTouchId = -1;
			isDragPointValid = false;
		}
	}
	
	private void OnGUIManagerEvent(GUIManager.GUIManagerEvent gmEvent)
	{
		switch (gmEvent) {
			case GUIManager.GUIManagerEvent.FreezeControls:
				OnFreezeControls();
				break;
			case GUIManager.GUIManagerEvent.UnfreezeControls:
				OnUnfreezeControls();
				break;
		}
	}

	/// <summary>
	/// Reparenting to this transform first makes the captured local rotation and position relative
	/// to the bow. The camera then jumps to the arrow camera's last world pose and tweens back to
	/// those local values, calling OnCameraReturned at the end.
	/// </summary>
	private void OnStopWatchingArrow()
	{ 
		if (ArcherPlayer.instance == null || ArcherPlayer.instance.shotArrowControls == null) {
			return;
		}
		origParent = sceneryCameraTransform.parent;
		sceneryCameraTransform.parent = transform;
		Vector3 rot = sceneryCameraTransform.localEulerAngles;
		Vector3 pos = sceneryCameraTransform.localPosition;
		sceneryCameraTransform.position = ArcherPlayer.instance.shotArrowControls.lastCameraPosition;
		sceneryCameraTransform.rotation = ArcherPlayer.instance.shotArrowControls.lastCameraRotation;
		Go.to(sceneryCameraTransform, kOrbitMobs ? cameraReturnDuration * 2 : cameraReturnDuration, new GoTweenConfig().localPosition(pos, false).localRotation(rot, false).setEaseType(GoEaseType.SineOut).onComplete(delegate(AbstractGoTween t)
		{
			OnCameraReturned();
		}));
		// Shoot disabled this camera and its listener; they are turned back on for the return
		// flight.
		CameraManager.Instance.MainCamera = sceneryCamera;
		sceneryCamera.enabled = true;
		sceneryCamera.GetComponent<AudioListener>().enabled = true;
	}
	
	private void OnUnfreezeControls()
	{
		if (playerControls) {
			playerControls.enabled = true;
		}
	}

	/// <summary>
	/// Maps extension to animation time; 0.4 gives 0.3. The cap of 0.99 keeps the looping clip from
	/// wrapping back to its first frame, reached at extension 1.32.
	/// </summary>
	private void BendBow()
	{
		if (arrowTouchId == -1) {
			bowBendAnimationState.normalizedTime = 0;
		} else {
			bowBendAnimationState.normalizedTime = Mathf.Min(0.99f, extension * 0.75f);
		}

		// Enabling, sampling and disabling applies the pose once without letting the animation
		// advance on its own.
		bowBendAnimationState.enabled = true;
		bowBendAnimation.Sample();
		bowBendAnimationState.enabled = false;
	}

	private void Update()
	{
		bool bowReleased = false;
		bool arrowReleased = false;
		// Kept because the release handling below can clear arrowTouchId before the non-tilt
		// branch needs the old id.
		int previousArrowTouchId = arrowTouchId;

		if (Singletons.guiManager.useEditorControls) {
			ProcessMouseInput(ref bowReleased, ref arrowReleased);
		} else {
			ProcessTouchInput(ref bowReleased, ref arrowReleased);
		}

		// A release with an arrow drawn shoots if the pose is valid, or always in the editor;
		// otherwise a bow release drops everything and an arrow release drops only the arrow.
		if (arrowTouchId != -1 && (bowReleased || arrowReleased)) {
			if (playerControls.IsStartingPosition && (IsValidShootingPosition() || Application.isEditor)) {
				Shoot();
			} else if (bowReleased) {
				UnequipBow();
			} else {
				UnequipArrow();
			}
		}

		// Without tilt control, lifting one of two fingers turns the remaining finger into a
		// camera drag from its last point.
		if (!isTiltControl) {
			if (arrowReleased && !bowReleased && bowTouchId != -1) {
				StartDragTouch(bowTouchId, bowTouchPoint);
				bowTouchId = -1;
				UnequipBow();
			} else if (bowReleased && !arrowReleased && previousArrowTouchId != -1) {
				StartDragTouch(previousArrowTouchId, arrowTouchPoint);
				UnequipBow();
			}
		}

		if (bowReleased && bowTouchId != -1) {
			UnequipBow();
		}

		// The lower touch always holds the bow
		if (arrowTouchId != -1 && bowTouchId != -1 && bowTouchPoint.y < arrowTouchPoint.y) {
			int previousBowTouchId = bowTouchId;
			Vector2 previousBowTouchPoint = bowTouchPoint;
			UpdateBowTouch(arrowTouchPoint);
			bowTouchId = arrowTouchId;
			UpdateArrowTouch(previousBowTouchPoint);
			arrowTouchId = previousBowTouchId;
		}

		if (!isTiltControl && playerControls.IsStartingPosition) {
			RotateCameraFromDrag();
		}
	}
	
	/// <summary>
	/// The first touch may be taken by the in-game menu; otherwise it holds the bow with tilt
	/// control or starts a drag without it. A second touch becomes the arrow, first turning an
	/// active drag finger into the bow. A further touch above both fingers drops the bow.
	/// </summary>
	private void ProcessTouchInput(ref bool bowReleased, ref bool arrowReleased)
	{
		for (int i = 0, count = Input.touchCount; i < count; i++) {
			Touch touch = Input.GetTouch(i);
			if (touch.phase == TouchPhase.Began && !Singletons.guiManager.areControlsFrozen) {
				Singletons.guiManager.HideGUI();
				if (bowTouchId == -1 && dragTouchId == -1) {
					bool isConsumed = IngameMenu.instance.ProcessTouchBegan(touch.fingerId, touch.position);
					
					if (!isConsumed) {
						if (isTiltControl) {
							EquipBow(touch.fingerId, touch.position);
						} else {
							StartDragTouch(touch.fingerId, touch.position);
						}
					}
				} else if (arrowTouchId == -1) {
					if (dragTouchId != -1) {
						EquipBow(dragTouchId, dragTouchPoint);
						playerControls.ResetDrag();
						dragTouchId = -1;
						isDragPointValid = false;
					}
					EquipArrow(touch.fingerId, touch.position);
				} else if (touch.position.y > bowTouchPoint.y) {
					if (touch.position.y > arrowTouchPoint.y) {
						UnequipBow();
					}
				}
			} else if (touch.phase == TouchPhase.Moved || shakeFactor != 0) {
				if (bowTouchId == touch.fingerId) {
					UpdateBowTouch(touch.position);
				} else if (arrowTouchId == touch.fingerId) {
					UpdateArrowTouch(touch.position);
				} else if (dragTouchId == touch.fingerId) {
					UpdateDragTouch(touch.position);
				}
			}
			
			// Cancelled touches drop their role at once; ended touches only raise a flag so Update
			// can decide whether to shoot.
			if (touch.phase == TouchPhase.Canceled) {
				if (bowTouchId == touch.fingerId) {
					UnequipBow();
				} else if (arrowTouchId == touch.fingerId) {
					UnequipArrow();
				} else if (dragTouchId == touch.fingerId) {
					playerControls.ResetDrag();
					dragTouchId = -1;
					isDragPointValid = false;
				}
			} else if (touch.phase == TouchPhase.Ended) {
				if (bowTouchId == touch.fingerId) {
					bowReleased = true;
				} else if (arrowTouchId == touch.fingerId) {
					arrowReleased = true;
				} else if (dragTouchId == touch.fingerId) {
					playerControls.ResetDrag();
					dragTouchId = -1;
					isDragPointValid = false;
				}
			}
		}
	}
	
	/// <summary>
	/// The mouse stands in for both fingers: bow as id 0 and arrow as id 1 at the same point. A
	/// raycast up to 300 units records a hit to auto-aim at, using the ArrowTarget when the
	/// collider is tagged Animal.
	/// </summary>
	private void ProcessMouseInput(ref bool bowReleased, ref bool arrowReleased)
	{
		if (!playerControls.IsStartingPosition) {
			return;
		}
		
		if (Input.GetMouseButtonDown(0) && !Singletons.guiManager.areControlsFrozen) {
			Singletons.guiManager.HideGUI();
			if (bowTouchId == -1) {
				bool isConsumed = IngameMenu.instance.ProcessTouchBegan(0, new Vector2(Input.mousePosition.x, Input.mousePosition.y));

				if (!isConsumed) {
					EquipBow (0, Input.mousePosition);
					EquipArrow (1, Input.mousePosition);
					
					hasMouseBeenDragged = false;
					initialMousePosition = Input.mousePosition;
					
					Ray ray = bowCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit	hit;
					if (Physics.Raycast(ray, out hit, 300)) {
						isEditorTargetShot = true;
						editorTargetHitpoint = hit.point;
						editorArrowTarget = null;
						if (hit.collider.CompareTag("Animal")) {
							editorArrowTarget = ArrowTarget.GetTargetOfCollider(hit.collider);
						}
					}
				}
			}
		} else if (Input.GetMouseButtonUp (0)) {
			if (bowTouchId != -1) {
				// A click without drag aims the loaded arrow from the camera at the recorded hit;
				// a click that hit nothing drops the bow.
				if (!hasMouseBeenDragged) {
					if (isEditorTargetShot) {
						Vector3 fromPoint = sceneryCameraTransform.position;
						ArcherPlayer.instance.loadedArrowTransform.position = fromPoint;
						
						Vector3 direction = Vector3.zero;
						if (editorArrowTarget) {
							direction = editorArrowTarget.ComputeShootDirection(fromPoint, kAutoShootBowspeed);
						} else {
							print ("isEditorTargetShot, but no editorArrowTarget");
						}
						if (direction == Vector3.zero) {
							direction = Ballistics.ComputeDirectionForStaticTarget(ArcherPlayer.instance.loadedArrowTransform.position, editorTargetHitpoint, kAutoShootBowspeed);
						}
						ArcherPlayer.instance.loadedArrowTransform.LookAt(ArcherPlayer.instance.loadedArrowTransform.position + direction, Vector3.up);
					} else {
						UnequipBow();
					}
				}
				
				// If UnequipBow ran above, arrowTouchId is already -1 and Update does not shoot.
				bowReleased = true;
				arrowReleased = true;
			}
		} else if (Input.GetMouseButtonDown(1) && bowTouchId != -1) {
			UnequipBow();
		}
		
		// The arrow follows the mouse; unless LeftShift is held, the bow point moves by the
		// Horizontal and Vertical axes.
		if (bowTouchId != -1) {
			UpdateArrowTouch(Input.mousePosition);
			if (!Input.GetKey(KeyCode.LeftShift)) {
				UpdateBowTouch(bowTouchPoint + new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")));
				// kBowAngle is the squared-pixel threshold here, so the mouse counts as dragged
				// once it moves more than about 5.5 pixels.
				if ((Input.mousePosition - initialMousePosition).sqrMagnitude > kBowAngle) {
					hasMouseBeenDragged = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Rotates either by the drag finger's movement since last frame or, while the bow is held, by
	/// edge scrolling. Guide sizes scale from a 640×1136 reference: on a 640-wide right-handed
	/// screen the left guide is 85, so a bow touch at x 42.5 gives deltaX 7.
	/// </summary>
	private void RotateCameraFromDrag()
	{
		float deltaX = 0, deltaY = 0;
		
		if (dragTouchId != -1) {
			if (isDragPointValid) {
				Vector2 delta = dragTouchPoint - lastDragPoint;
				deltaX = delta.x; deltaY = delta.y;
			}
			isDragPointValid = true;
			lastDragPoint = dragTouchPoint;

		} else if (bowTouchId != -1)
		{
			float bowGuideSideNear = 85 * Screen.width / 640f;
			float bowGuideSideFar = 125 * Screen.width / 640f;
			float bowGuideTop = 130 * Screen.height / 1136f;
			float bowGuideBottom = 260 * Screen.height / 1136f;

			float currentBowGuideSideLeft = isRightHanded ? bowGuideSideNear : bowGuideSideFar;
			float currentBowGuideSideRight = isRightHanded ? bowGuideSideFar : bowGuideSideNear;

			if (bowTouchPoint.x < currentBowGuideSideLeft) {
				deltaX = 14 * (currentBowGuideSideLeft - bowTouchPoint.x) / currentBowGuideSideLeft;
			} else if (bowTouchPoint.x > Screen.width - currentBowGuideSideRight) {
				deltaX = -14 * (bowTouchPoint.x - (Screen.width - currentBowGuideSideRight)) / currentBowGuideSideRight;
			}

			if (bowTouchPoint.y < bowGuideBottom) {
				deltaY = 14 * (bowGuideBottom - bowTouchPoint.y) / bowGuideBottom;
			} else if (bowTouchPoint.y > Screen.height - bowGuideTop) {
				deltaY = -14 * (bowTouchPoint.y - (Screen.height - bowGuideTop)) / bowGuideTop;
			}
		}
		
		if (!Singletons.guiManager.areControlsFrozen) {
			float deltaTime = Time.deltaTime;

			// Both sources are scaled by -1.6 × deltaTime; deltaX 7 at 0.02 s yields -0.224.
			playerControls.RotateCameraFromDrag(new Vector2(-1.6f * deltaTime * deltaX, -1.6f * deltaTime * deltaY));
		}
	}
	
	private void StartDragTouch(int fingerId, Vector2 pos)
	{
		dragTouchId = fingerId;
		lastDragPoint = dragTouchPoint = pos;
		isDragPointValid = true;
	}

	private void UnequipArrow()
	{
		arrowTouchId = -1;
		
		UpdateFOV(true);
	}
	

	private SoundSource drawSound;
	private SoundSource releaseSound;
	private SoundSource equipSound;

	/// <summary>
	/// Drops the arrow first so the FOV logic sees both ids cleared. GUI and FOV are restored only
	/// when asked and while the camera is at its starting position.
	/// </summary>
	private void UnequipBow(bool showGUI = true)
	{
		UnequipArrow();
		bowTouchId = -1;
		HideBow();
		hasMouseBeenDragged = false;
		
		if (showGUI && playerControls.IsStartingPosition) {
			Singletons.gameManager.EnableIngameMenu();
			Singletons.guiManager.ShowGUI();
			UpdateFOV(true);
		}
	}
	
	/// <summary>
	/// Uses the touch projection when valid. Otherwise the nock goes where the string line crosses
	/// the vertical plane through bowMiddle facing sideways from the camera. If that does not give
	/// exactly one hit, bowMiddle is projected onto the string through its midpoint. The arrow then
	/// faces bowMiddle with bowNormal as up.
	/// </summary>
	private void UpdateArrow()
	{
		bool needsFallbackPosition = true;
		if (arrowTouchId != -1) {
			Vector3 potentialArrowPosition = ComputeArrowEnd();
			if (IsValidArrowPosition(potentialArrowPosition)) {
				ArcherPlayer.instance.loadedArrowTransform.position = potentialArrowPosition;
				needsFallbackPosition = false;
			}
		} 
		// arrowTouchId == -1 or potential position not valid
		if (needsFallbackPosition) {
			Line middleToStringLeft = new Line(bowEndData.stringLeftAttach.position, (bowEndData.stringLeftAttach.position - bowEndData.stringRightAttach.position).normalized);
			Vector3 Z = (bowMiddle - sceneryCameraTransform.position).normalized;
			Vector3 X = Vector3.Cross(sceneryCameraTransform.up, Z);
			TKPlane cameraPlane = new TKPlane(bowMiddle, X);
			if (middleToStringLeft.Intersect(cameraPlane) && middleToStringLeft.numIntersections == 1) {
				ArcherPlayer.instance.loadedArrowTransform.position = middleToStringLeft.intersections[0];
			} else {
				Vector3 middleOfString = (bowEndData.stringLeftAttach.position + bowEndData.stringRightAttach.position) / 2;
				ArcherPlayer.instance.loadedArrowTransform.position = middleOfString + Vector3.Project(bowMiddle - middleOfString, bowEndData.stringRightAttach.position - middleOfString);
			}
		}
		ArcherPlayer.instance.loadedArrowControls.Show();
		ArcherPlayer.instance.loadedArrowTransform.LookAt(bowMiddle, bowNormal);
	}
	
	/// <summary>
	/// On each rise of a 5.2 rad/s sine through zero, there is a 40% chance of turning the shake
	/// direction by up to ±10 degrees. The offset is 0.5 × shakeFactor × sine, so it is zero while
	/// shakeFactor is zero.
	/// </summary>
	private void UpdateArrowTouch(Vector2 position)
	{
		arrowTouchPoint = position;
		arrowModifiedPoint = arrowTouchPoint;
		
		float amplitudeSignal = Mathf.Sin(5.2f * (Time.timeSinceLevelLoad + 0.5f));
		float amplitudeFactor = Mathf.Sign(amplitudeSignal);
		
		if (amplitudeFactor != lastArrowAmplitudeSign && amplitudeFactor == 1 && UnityEngine.Random.value < 0.4f) {
			Vector3 aux = Quaternion.Euler(0, (0.5f - UnityEngine.Random.value) * 20f, 0) * new Vector3(shakeArrowVector.x, 0, shakeArrowVector.y);
			shakeArrowVector = new Vector2(aux.x, aux.z);
		}
			
		lastArrowAmplitudeSign = amplitudeFactor;
		arrowModifiedPoint += 0.5f * shakeFactor * amplitudeSignal * shakeArrowVector;
	}

	/// <summary>
	/// Puts the bow at bowMiddle, facing along bowNormal with up perpendicular to both the normal
	/// and the aim.
	/// </summary>
	private void UpdateBow()
	{
		_transform.position = bowMiddle;
		
		Vector3 Z = bowMiddleRelativeWithOffset;

		Vector3 X = Vector3.Cross(bowNormal, Z);
		
		_transform.rotation = Quaternion.LookRotation(bowNormal, X);
	}
	
	/// <summary>
	/// The string has three points: left attach, then the nock while drawing or the attach midpoint
	/// otherwise, then right attach.
	/// </summary>
	private void UpdateBowString()
	{
		stringRenderer.SetPosition(0, bowEndData.stringLeftAttach.position);
		if (arrowTouchId != -1) {
			stringRenderer.SetPosition(1, ArcherPlayer.instance.loadedArrowTransform.position);
		} else {
			stringRenderer.SetPosition(1, (bowEndData.stringLeftAttach.position + bowEndData.stringRightAttach.position) / 2);
		}
		stringRenderer.SetPosition(2, bowEndData.stringRightAttach.position);
	}
	
	/// <summary>
	/// On touch screens the bow sits offset from the finger. For a right hand at 720 width,
	/// (163.24, 33.2) rotated 30 degrees gives about (124.8, 110.4). Shake works as for the arrow
	/// but at 6 rad/s, ±15 degrees and scale 2.
	/// </summary>
	private void UpdateBowTouch(Vector2 position)
	{
		bowTouchPoint = position;
		bowModifiedPoint = bowTouchPoint;
		if (!Singletons.guiManager.useEditorControls) {
			Vector3 offsetToCenter = Quaternion.Euler(0, 0, isRightHanded ? kBowAngle : -kBowAngle) * new Vector3(isRightHanded ? kBowOffsetX : -kBowOffsetX, kBowOffsetY, 0);
			bowModifiedPoint.x += offsetToCenter.x;
			bowModifiedPoint.y += offsetToCenter.y;
		}
		
		float amplitudeSignal = Mathf.Sin(6 * Time.timeSinceLevelLoad);
		float amplitudeFactor = Mathf.Sign(amplitudeSignal);
		
		if (amplitudeFactor != lastBowAmplitudeSign && amplitudeFactor == 1 && UnityEngine.Random.value < 0.4f) {
			Vector3 aux = Quaternion.Euler(0, (0.5f - UnityEngine.Random.value) * kBowAngle, 0) * new Vector3(shakeBowVector.x, 0, shakeBowVector.y);
			shakeBowVector = new Vector2(aux.x, aux.z);
		}
		
		lastBowAmplitudeSign = amplitudeFactor;
		bowModifiedPoint += 2f * shakeFactor * amplitudeSignal * shakeBowVector;
	}
	
	private void UpdateDragTouch(Vector2 pos)
	{
		dragTouchPoint = pos;
	}
	
	/// <summary>
	/// Strength grows with extension to the sixth power: 0.5 gives 0.0156 × BowStrength and 0.3
	/// gives 0.0007×. Editor target shots use the fixed speed and start the arrow one arrow length
	/// back along its direction from the camera. LateUpdate and mouse input then pause until
	/// OnCameraReturned restores IsStartingPosition.
	/// </summary>
	private void Shoot()
	{
		releaseSound.Play();
		float bowStrength = isEditorTargetShot ? kAutoShootBowspeed : Singletons.levelsManager.BowStrength() * Mathf.Pow(extension, 6);
		if (isEditorTargetShot && editorArrowTarget != null) {
			Vector3 fromPoint = sceneryCameraTransform.position;
			Vector3 dir = editorArrowTarget.ComputeShootDirection(fromPoint, kAutoShootBowspeed);
			if (dir == Vector3.zero) {
				dir = Ballistics.ComputeDirectionForStaticTarget(ArcherPlayer.instance.loadedArrowTransform.position, editorTargetHitpoint, kAutoShootBowspeed);
			}
			ArcherPlayer.instance.loadedArrowTransform.position = fromPoint - dir * ArcherPlayer.instance.loadedArrowControls.length;
			ArcherPlayer.instance.loadedArrowTransform.LookAt(ArcherPlayer.instance.loadedArrowTransform.position + dir, Vector3.up);
			
		} 
		ArcherPlayer.instance.loadedArrowControls.Shoot(bowStrength, sceneryCameraTransform.position, sceneryCameraTransform.rotation, sceneryCamera.fieldOfView, isRightHanded ? kBowAngle : -kBowAngle);
		ArcherPlayer.instance.OnShoot();
		
		arrowTouchId = -1;
		HideBow();
		sceneryCamera.enabled = false;
		sceneryCamera.GetComponent<AudioListener>().enabled = false;
		playerControls.IsStartingPosition = false;
		
		UpdateFOV(true);
	}
	
	/// <summary>
	/// Skipped when already shown or away from the starting position. Geometry is computed before
	/// bowCamera is enabled, so the first visible frame has the bow in place; shake restarts from
	/// zero with fresh directions.
	/// </summary>
	public void ShowBow()
	{
		if (!isHidden || !playerControls.IsStartingPosition) {
			return;
		}
		if (bowTouchId != -1) {
			ComputeMiddle();
			ComputeNormal();
			UpdateBow();
		}
		isHidden = false;
		bowCamera.enabled = true;
		shakeFactor = 0;
		shakeArrowVector = UnityEngine.Random.insideUnitCircle;
		shakeBowVector = UnityEngine.Random.insideUnitCircle;
		Singletons.guiManager.HideGUI();
	}
	
	/// <summary>
	/// Target depends only on which ids are set. Tweens on this object are killed first so two FOV
	/// tweens never overlap; Go drives the fov property by name, so its setter runs on every step.
	/// </summary>
	private void UpdateFOV(bool withAnimation = true)
	{
		if (!Singletons.guiManager.useFOVChange) {
			return;
		}
		float desiredFOV;
		if (bowTouchId == -1) {
			desiredFOV = kWideFOV;
		} else if (arrowTouchId == -1) {
			desiredFOV = kMidFOV;
		} else {
			desiredFOV = kNearFOV;
		}
		if (fov != desiredFOV) {
			Go.killAllTweensWithTarget(this);
			if (withAnimation) {
				Go.to(this, kFovChangeDuration, new GoTweenConfig().floatProp("fov", desiredFOV, false).setEaseType(GoEaseType.SineInOut));
			} else {
				fov = desiredFOV;
			}
		}
	}
	#endregion
}
