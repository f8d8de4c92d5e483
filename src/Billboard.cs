using UnityEngine;

public class Billboard : MonoBehaviour {

	Transform ownTransform;
	
	void Awake() {
		ownTransform = transform;
		}
	
	void Update () {
		Transform tt = Camera.main.transform;
		ownTransform.LookAt(ownTransform.position - tt.forward, tt.up );
		}
}
