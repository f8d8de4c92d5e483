/*
 * Follows its parent without staying under it: Start puts an empty GhostChild at its pose under
 * the parent and detaches the object, then LateUpdate copies the ghost's world pose each frame.
 */
using UnityEngine;

public class PseudoChild : MonoBehaviour {
	// Fields
	Transform originalParent;
	Transform ghostChildTransform;

	// Methods
	public Transform GetOriginalParent() {
		return originalParent;
	}

	void LateUpdate () {
		transform.position = ghostChildTransform.position;
		transform.rotation = ghostChildTransform.rotation;
	}

	void Start() {
		GameObject ghostChild = new GameObject("GhostChild");
		ghostChildTransform = ghostChild.transform;

		ghostChildTransform.parent = transform.parent;
		ghostChildTransform.position = transform.position;
		ghostChildTransform.rotation = transform.rotation;

		originalParent = transform.parent;
		transform.parent = null;
	}
}
