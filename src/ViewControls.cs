/*
 * Gives the player the camera and bow at an archer position. ActivatePlayerControl turns on the
 * camera, the accelerator look control and the bow controls, and moves the archer's bow under this
 * object. DeactivatePlayerControl undoes all of that and puts the bow back under its saved parent
 * at its saved scale. Awake stores the child Camera, its starting rotation and the parent
 * ArcherPosition, and Start deactivates control so every position begins inactive. The other
 * public methods pass their calls on to LookFromAcceleratorControl.
 */
using System;
using UnityEngine;

public delegate void OnJointsDisabledCallback(PhysicsToggler physicsToggler);
public delegate void OnJointsEnabledCallback(PhysicsToggler physicsToggler);
public delegate void OnRigidbodiesDisabledCallback(PhysicsToggler physicsToggler);
public delegate void OnRigidbodiesEnabledCallback(PhysicsToggler physicsToggler);

public class ViewControls : MonoBehaviour {
	const float kFadeDuration = 1.5f;

	public GameObject cameraObject { get; set; }
	public bool isActive { get; private set; }

	private GameObject archerBowGO;
	private BowControls bowControls;
	private LookFromAcceleratorControl lookFromAcceleratorControl;
	private Transform originalArcherBowParent;
	private Vector3 originalArcherBowScale;
	private ArcherPosition archerPosition;
	private Quaternion originalCameraLocalRotation;

	public void ActivatePlayerControl() {
		cameraObject.SetActive(true);
    // The tutorial and Wilbur's level start the camera tilted down by 20 degrees, and every
    // other level starts it level.
    float angle = LevelsManager.instance.level == LevelsManager.Level.Tutorial || LevelsManager.instance.level == LevelsManager.Level.Wilbur ? 20 : 0;
    cameraObject.transform.localEulerAngles = new Vector3(angle, 0, 0);
		lookFromAcceleratorControl = gameObject.GetComponent<LookFromAcceleratorControl>();
		lookFromAcceleratorControl.enabled = true;
		lookFromAcceleratorControl.SetAsOriginalView();
		if (archerPosition.archer != null) {
			archerBowGO = (archerPosition.archer as ArcherPlayer).bowGO;

			// The parent and scale are saved so that DeactivatePlayerControl can put the bow back;
			// while active, the bow has unit scale under this object.
			originalArcherBowParent = archerBowGO.transform.parent;
			originalArcherBowScale = archerBowGO.transform.localScale;
			archerBowGO.transform.parent = transform;
			archerBowGO.transform.localScale = Vector3.one;
			bowControls = archerBowGO.GetComponent<BowControls>();
		} else {
			Debug.LogError("no archer at this position!");
		}
		if (bowControls != null) {
			bowControls.enabled = true;
			bowControls.Activate();
		}
		isActive = true;
	}

	void Awake () {
		lookFromAcceleratorControl = gameObject.GetComponent<LookFromAcceleratorControl>();
		// Awake needs a child named Camera and a parent that carries ArcherPosition, and it throws
		// if Find returns null.
		cameraObject = transform.Find("Camera").gameObject;
		originalCameraLocalRotation = cameraObject.transform.localRotation;
		archerPosition = transform.parent.GetComponent<ArcherPosition>();
		lookFromAcceleratorControl.enabled = false;
	}

	public void CenterViewForMenu(Action onComplete) {
		lookFromAcceleratorControl.CenterViewForMenu(onComplete);
	}

	public void DeactivatePlayerControl() {
		cameraObject.SetActive(false);
		// Restores the rotation saved in Awake, which undoes the tilt set on activation.
		cameraObject.transform.localRotation = originalCameraLocalRotation;
		lookFromAcceleratorControl.ReturnToOriginalView(null, false);
		// bowControls stays null until the first activation, so the first deactivation, called
		// from Start, skips shutting down the bow.
		if (bowControls != null) {
			bowControls.Deactivate(false);
			bowControls.enabled = false;
			lookFromAcceleratorControl.enabled = false;
		}
		if (archerPosition.archer != null && archerBowGO != null) {
			archerBowGO.transform.parent = originalArcherBowParent;
			archerBowGO.transform.localScale = originalArcherBowScale;
			bowControls.ShowBow();
		}
		isActive = false;
	}

	public bool IsStartingPosition() {
		return lookFromAcceleratorControl.IsStartingPosition;
	}

	public void ReturnToOriginalView(Action onComplete, bool withAnimation = true) {
		lookFromAcceleratorControl.ReturnToOriginalView(onComplete, withAnimation);
	}

	public void RestoreViewAfterMenu(Action onComplete) {
		lookFromAcceleratorControl.RestoreViewAfterMenu(onComplete);
	}

	public void SetTiltControl(bool allowHorizontalTilting, bool allowVerticalTilting,
		float minHorizAngle = -360, float maxHorizAngle = 360, float minVertAngle = -90, float maxVertAngle = 90) {
		lookFromAcceleratorControl.SetTiltControl(allowHorizontalTilting, allowVerticalTilting, minHorizAngle, maxHorizAngle, minVertAngle, maxVertAngle);
	}

	void Start () {
		DeactivatePlayerControl();
	}
}
