/*
 * Every frame, turns the object to face along the main camera's view direction, using the camera's
 * up axis.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {

	Transform ownTransform;
	
	void Awake() {
		ownTransform = transform;
		}
	
	void Update () {
		Transform cameraTransform = Camera.main.transform;
		ownTransform.LookAt(ownTransform.position - cameraTransform.forward, cameraTransform.up );
		}
}
