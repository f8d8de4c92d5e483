/*
 * Builds one ToggleButton for each listed object from the ToggleButton resource prefab and lays
 * the buttons out in two screen columns.
 */
using UnityEngine;

public class Toggler : MonoBehaviour {

	public GameObject[] objectsToToggle;

	private void Start () {
		GameObject toggleButtonPrefab = Resources.Load("ToggleButton") as GameObject;
    var y = 0.1f;
    var i = 0;
		foreach (var objectToToggle in objectsToToggle) {
      var toggleButtonInstance = Instantiate(
        toggleButtonPrefab,
        new Vector3(i % 2 == 0 ? 0.05f : 0.6f, y, 0),
        Quaternion.identity) as GameObject;
      i++;
      // The row moves up 0.08 after every second button, so objects 0 and 1 sit at y 0.1 and
      // objects 2 and 3 at 0.18.
      if (i % 2 == 0) {
        y += 0.08f;
      }
			ToggleButton toggleButton = toggleButtonInstance.GetComponent<ToggleButton>();
			toggleButton.objectToToggle = objectToToggle;
			toggleButton.transform.parent = transform;
		}
	}
}
