/*
 * Asks whether to quit, offering a Quit board and a Back board; the Escape key also acts as Back.
 */
using UnityEngine;

public class QuitYesNoMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Quit yes/no Menu";


        AddStaticMenuBoard(IconType.Question, "Quit?", Size.Medium);

        AddCommandMenuBoard(IconType.Quit, Command.Quit);
        AddCommandMenuBoard(IconType.Restart, Command.Back);


    }

    private void FixedUpdate() {
        MenuFixedUpdate();
    }


    // Events and actions.
    protected override void CheckEscapeKey() {
        // Only a shown menu reacts, and only in the editor or on Android; holding Escape chooses
        // Back and hides the menu.
        if (state == State.Shown) {
            if (Application.isEditor || Application.platform == RuntimePlatform.Android) {
                if (Input.GetKey(KeyCode.Escape)) {
                    chosenCommand = Command.Back;
                    Hide();
                }
            }
        }
    }

    private void Update() {
        MenuUpdate();
    }
}
