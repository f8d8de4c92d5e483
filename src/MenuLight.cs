using UnityEngine;

public class MenuLight : MonoBehaviour {
	private Transform transform;
	private Transform cameraPivotTransform;

	private void Awake() {
		transform = gameObject.transform;
		cameraPivotTransform = transform.parent.Find("CameraPivot");
	}

	private void Update() {
		//Stabilize the light on the camera so it doesn't shadow the menu.
		Vector3 cameraPivotRotation = cameraPivotTransform.localEulerAngles;
		// Compute light rotation to be independent of the level's rotation.
		// When the level is rotated, the pivot is too, so we want to compensate for this to keep the light at the back of camera.
		float lightAbsoluteRotationY = 180 - cameraPivotRotation.y;
		transform.localRotation = Quaternion.Euler(0, 180 - 3.0f * lightAbsoluteRotationY, 0);

	}
}
