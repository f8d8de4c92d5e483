using System;
using UnityEngine;

public class LookFromAcceleratorControl : MonoBehaviour
{
	private bool isTiltControl = false;

	public MouseLookiPhone verticalRotation { get; private set; }
	public bool allowHorizontalTilting { get; private set; }
	public bool allowVerticalTilting { get; private set; }
	public float horizRotSpeed = 1;
	public float vertRotSpeed = .5f;
	
	private MouseLookiPhone horizontalRotation;

	private Vector3 lastMousePosition;
	public float kEditorSensitivity = 10f;

	private Vector3 rollingAcceleration;
	private const float kFilteringFactor = 0.6f;

	private Vector2 rollingDrag;

	private float slowDownFactor = 0.4f;
	public float SlowDownFactor
	{
		set { slowDownFactor = value; }
	}

	private bool isStartingPosition = true;
	public bool IsStartingPosition
	{
		get { return isStartingPosition; }
		set { isStartingPosition = value; }
	}

	void Awake()
	{
		// initialize the two rotations
		horizontalRotation = GetComponent<MouseLookiPhone>();
		horizontalRotation.axes = MouseLookiPhone.RotationAxes.MouseX;

		Transform cameraTransform = transform.Find("Camera");
		if(cameraTransform == null)
		{
			// if there's no camera transform then must be controlling GlowBo - use the Vertical Camera Transform
			cameraTransform = transform.Find("ShoulderCameraPivotVertical");
		}
		verticalRotation = cameraTransform.GetComponent<MouseLookiPhone>();
		verticalRotation.axes = MouseLookiPhone.RotationAxes.MouseY;

		// make sure neither rotation is applying at the moment. only the looking gesture will turn one on
		if (horizontalRotation)
			horizontalRotation.enabled = false;
		if(verticalRotation)
			verticalRotation.enabled = false;

		SetAsOriginalView();

		ConfigurationManager.Instance.OnConfigurationChanged += OnConfigurationChanged;
		OnConfigurationChanged();
	}

	public void CenterViewForMenu(Action onComplete)
	{
		verticalRotation.CenterViewForMenu(onComplete);
	}

	void OnDestroy()
	{
		ConfigurationManager.Instance.OnConfigurationChanged -= OnConfigurationChanged;
	}

	private void OnConfigurationChanged()
	{
		isTiltControl = ConfigurationManager.Instance.isTiltControl;
	}

	public void ResetDrag()
	{
		rollingDrag = Vector2.zero;
	}

	public void RestoreViewAfterMenu(Action onComplete)
	{
		verticalRotation.RestoreViewAfterMenu(onComplete);
	}

	public void ReturnToOriginalView(Action onComplete = null, bool withAnimation = true)
	{
		isStartingPosition = true;
		bool horizFinished = horizontalRotation == null;
		bool vertFinished = verticalRotation == null;
		if (horizontalRotation != null)
			horizontalRotation.ReturnToOriginalView(() => { horizFinished = true; if (vertFinished && onComplete != null) onComplete(); }, withAnimation);
		if (verticalRotation != null)
			verticalRotation.ReturnToOriginalView(() => { vertFinished = true; if (horizFinished && onComplete != null) onComplete(); }, withAnimation);
	}

	public void RotateCameraFromDrag(Vector2 rot)
	{
		rollingDrag = Vector2.Lerp(rollingDrag, rot, .5f);

		if (horizontalRotation != null && allowHorizontalTilting)
		{
			horizontalRotation.SetInput(rollingDrag);
			horizontalRotation.CustomUpdate();
		}
		if (verticalRotation != null && allowVerticalTilting)
		{
			verticalRotation.SetInput(rollingDrag);
			verticalRotation.CustomUpdate();
		}
	}

	public void SetAsOriginalView()
	{
		isStartingPosition = true;
		if (horizontalRotation)
			horizontalRotation.SetAsOriginalView();
		if (verticalRotation)
			verticalRotation.SetAsOriginalView();
	}

	public void SetTiltControl(bool allowHorizontalTilting, bool allowVerticalTilting, float minHorizAngle = -360, float maxHorizAngle = 360, float minVertAngle = -90, float maxVertAngle = 90)
	{
		this.allowHorizontalTilting = allowHorizontalTilting;
		this.allowVerticalTilting = allowVerticalTilting;
		horizontalRotation.minimumX = minHorizAngle;
		horizontalRotation.maximumX = maxHorizAngle;
		verticalRotation.minimumY = allowVerticalTilting ? minVertAngle : -90;
		verticalRotation.maximumY = allowVerticalTilting ? maxVertAngle : 90;
	}

	// Update is called once per frame
	void Update()
	{
		// only do this stuff if tilt control is on
		if(isTiltControl == false)
			return;

		if (!IsStartingPosition || Singletons.guiManager.areControlsFrozen)
		{
			lastMousePosition = Input.mousePosition;
			return;
		}
			

		Vector2 delta = Vector2.zero;

		float dt = Mathf.Min(.02f, Time.deltaTime);

		if (Singletons.guiManager.useEditorControls)
		{
			if (Input.GetMouseButton(2))
				delta = kEditorSensitivity * Mathf.Min(.004f, dt) * (Input.mousePosition - lastMousePosition);
			else if (Input.GetKey(KeyCode.LeftShift))
				delta = new Vector2(.5f * Input.GetAxis("Horizontal"), .5f * Input.GetAxis("Vertical"));
			lastMousePosition = Input.mousePosition;
		}
		else
		{
			// rolling gravity ... or rather, acceleration - shouldn't need zeroing out - it'll be calibrated as static anyway
			Vector3 acceleration = Input.acceleration;
			rollingAcceleration = Vector3.Lerp(rollingAcceleration, acceleration, kFilteringFactor);

			// work out which is the more sensitive direction - across the board or in or out of the phone face - and use that
			float accX = ConfigurationManager.Instance.zeroAngleY;
			float accZ = ConfigurationManager.Instance.zeroAngleZ;
			bool isUsingZForRotationBasis = Mathf.Abs(accZ) < Mathf.Abs(accX);
			float acc0 = isUsingZForRotationBasis ? accZ : -accX;

			// transform the rolling accelleration to a coordinates where horizontal is balanced so X is in, Y is left/right, Z is up/down
			Vector3 localAccelerations = rollingAcceleration;
			if(accZ > 0) localAccelerations.x = -localAccelerations.x;
			localAccelerations.y = (isUsingZForRotationBasis ? localAccelerations.z : -localAccelerations.y) - acc0;

			float sensitivityMod = ConfigurationManager.Instance.isLowSensitivity ? 1.5f : 2.5f;
			int horizMod = ConfigurationManager.Instance.isHorizTiltReversed ? -1 : 1;
			int vertMod = ConfigurationManager.Instance.isVertTiltReversed ? -1 : 1;

			// Slow Down as the movement angle range shrinks.
			// Under 400 degree movement angle, somewhat lerp towards full slowDown effect with a minimum slowdown factor when crossing 40 degree angle
			float horizMovementAngle = horizontalRotation.minimumX + horizontalRotation.maximumX;
			float speedDecrease = slowDownFactor * Mathf.InverseLerp(400f, 40f, horizMovementAngle);

			delta = 60f * dt * speedDecrease * sensitivityMod * new Vector2(horizMod * localAccelerations.x * horizRotSpeed, vertMod * localAccelerations.y * vertRotSpeed);
		}

		if (horizontalRotation != null && allowHorizontalTilting)
		{
			horizontalRotation.SetInput(delta);
			horizontalRotation.CustomUpdate();
		}
		if (verticalRotation != null && allowVerticalTilting)
		{
			verticalRotation.SetInput(delta);
			verticalRotation.CustomUpdate();
		}
	}
}
