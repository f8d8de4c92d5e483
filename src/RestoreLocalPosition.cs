/*
 * Resets local position to its Awake value every frame, leaving rotation free.
 */
using UnityEngine;

public class RestoreLocalPosition : MonoBehaviour {
	// Fields
	Vector3 originalPosition;

	// Methods
	void Awake () {
		originalPosition = transform.localPosition;
	}

	void Update () {
		transform.localPosition = originalPosition;
	}
}
