/*
 * Logs the body's center of mass, then moves it ten units down locally.
 */
using UnityEngine;

public class SetCenterOfMass : MonoBehaviour {
	// Methods
	void Start() {
		Rigidbody rb = GetComponent<Rigidbody>();
		Debug.Log("center of mass: " + rb.centerOfMass);
		rb.centerOfMass = new Vector3( 0, -10, 0 );
	}
}
