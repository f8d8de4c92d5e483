/*
 * Builds the pause menu boards and handles the return from child menus. Some child commands open a
 * new child menu from a Resources prefab. SkipMenusAndContinue makes this menu finish too, and any
 * other command shows this menu again.
 */
using UnityEngine;

public class PauseMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Pause Menu";

        AddStaticMenuBoard(IconType.None, "Pause", Size.Small);
        AddCommandMenuBoard(IconType.Cog, Command.Settings);
        AddCommandMenuBoard(IconType.View, Command.ViewControls);
        AddCommandMenuBoard(IconType.MainMenu, Command.MainMenu);

        // Editor doesn't handle well an attempt to quit (Application.Quit),doesn't exit and clears the scene. Show it only in devices.
        if (Application.platform == RuntimePlatform.Android) {
            AddCommandMenuBoard(IconType.Quit, Command.Quit);
        }

        AddCommandMenuBoard(IconType.Play, Command.Resume);
    }

    private void FixedUpdate() {
        MenuFixedUpdate();
    }


    /// <summary>
    /// A child created here is destroyed, and its flag cleared, before the returned command is
    /// acted on.
    /// </summary>
    public override void OnChildMenuFinished(Command chosenCommand) {
        if (destroyChildMenuOnFinish) {
            Destroy(childMenu.gameObject);
            childMenu = null;
            destroyChildMenuOnFinish = false;
        }
        // The skip command is stored as this menu's own choice before Finish, so it stays the
        // choice at this level.
        if (chosenCommand == Command.SkipMenusAndContinue) {
            this.chosenCommand = chosenCommand;
            Finish();
        }
        else if (chosenCommand == Command.UpdateViewControls) {
            GameObject menuPrefab = Resources.Load("Menus/" + "ViewControlsMenu") as GameObject;
            // Each child is created 300 units below the origin, linked back through menuParent and
            // flagged, so the next call here destroys it.
            childMenu = (Instantiate(menuPrefab, -300f * Vector3.up, Quaternion.identity) as GameObject).GetComponent<ViewControlsMenu>();
            childMenu.menuParent = this;
            childMenu.Show();
            destroyChildMenuOnFinish = true;
        }
        else if (chosenCommand == Command.ShowFingerControlTutorial1) {
            GameObject menuPrefab = Resources.Load("Menus/" + "FingerControlTutorialMenu") as GameObject;
            childMenu = (Instantiate(menuPrefab, -300f * Vector3.up, Quaternion.identity) as GameObject).GetComponent<FingerControlTutorialMenu>();
            (childMenu as FingerControlTutorialMenu).SetStage(1);
            childMenu.menuParent = this;
            childMenu.Show();
            destroyChildMenuOnFinish = true;
        }
        else if (chosenCommand == Command.ShowFingerControlTutorial2) {
            GameObject menuPrefab = Resources.Load("Menus/" + "FingerControlTutorialMenu") as GameObject;
            childMenu = (Instantiate(menuPrefab, -300f * Vector3.up, Quaternion.identity) as GameObject).GetComponent<FingerControlTutorialMenu>();
            (childMenu as FingerControlTutorialMenu).SetStage(2);
            childMenu.menuParent = this;
            childMenu.Show();
            destroyChildMenuOnFinish = true;
        }
        else Show();
    }

    private void Update() {
        MenuUpdate();
    }
}
