/*
 * Holds a Rigidbody's mass, drag, angular drag and kinematic flag so a removed body can be
 * rebuilt. Restore adds a new one and leaves its other settings at their defaults.
 */
using UnityEngine;

public class RigidbodyData {
	// Fields
	private float mass;
	private float drag;
	private float angularDrag;
	private bool isKinematic;

	// Methods
	public Rigidbody Restore(GameObject gameObject) {
		Rigidbody _rigidbody = gameObject.AddComponent<Rigidbody>();
		_rigidbody.mass = mass;
		_rigidbody.drag = drag;
		_rigidbody.angularDrag = angularDrag;
		_rigidbody.isKinematic = isKinematic;

		return _rigidbody;
	}

	public void Save(Rigidbody _rigidbody) {
		mass = _rigidbody.mass;
		drag = _rigidbody.drag;
		angularDrag = _rigidbody.angularDrag;
		isKinematic = _rigidbody.isKinematic;
	}
}
