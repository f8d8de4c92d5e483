/*
 * Works as an on-screen text button that shows and hides one scene object. A touch inside its
 * GUIText, or a mouse click under editor controls, flips the object's active state and relabels
 * the button with + or -.
 */
using UnityEngine;

public class ToggleButton : MonoBehaviour {

	public GameObject objectToToggle;

  private GUIManager guiManager;
	private bool isToggleEnabled = true;

	private void Awake () {
	  guiManager = Singletons.guiManager;
	}

	private void OnTouchBegan(int _fingerId, Vector2 position) {
		if (GetComponent<GUIText>().HitTest(position)) {	
			isToggleEnabled = !isToggleEnabled;
			objectToToggle.SetActive(isToggleEnabled);
			UpdateText();
			// Fog is tied to the object named FogRings and works the other way round, so hiding
			// the rings turns fog on.
			if (objectToToggle.name == "FogRings") {
				RenderSettings.fog = !isToggleEnabled;
			}
		}
	}

	private void Start () {
		UpdateText();
	}

	private void Update () {
    if (guiManager.useEditorControls) {
			if (Input.GetMouseButtonDown(0)) {
        OnTouchBegan(0, Input.mousePosition);
      }
      return;
    }

    var touchCount = Input.touchCount;
    for (var i = 0; i < touchCount; i++) {
      var t = Input.GetTouch(i);
      if (t.phase == TouchPhase.Began) {
        OnTouchBegan(t.fingerId, t.position);
      }
    }
  }

	private void UpdateText() {
		GetComponent<GUIText>().text = (isToggleEnabled ? "+\t" : "-\t") + objectToToggle.name;
	}
}
