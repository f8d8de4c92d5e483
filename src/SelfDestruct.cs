/*
 * Destroys its object when the DestroyInSeconds countdown runs out. The clock stops while paused,
 * and a time of zero or less never fires.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour {
	// Fields
	private float timeToDestruction;

	// Methods
	public void DestroyInSeconds(float timeToDestruction) {
		this.timeToDestruction = timeToDestruction;
	}

	void Destruct() {
		Destroy(gameObject);
	}

	void Update() {
		if(Singletons.gameManager.isPaused)
			return;

		if(timeToDestruction > 0) {
			timeToDestruction -= Time.deltaTime;

			if (timeToDestruction <= 0)
				Destruct();
		}
	}
}
