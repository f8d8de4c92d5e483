/*
 * Shows a shooting video board above a text board and an Ok board.
 */
using UnityEngine;

public class ShowHowToShootMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Show how to shoot Menu";


        // Clip names depend on handedness: right-handed gives Shooting3, Shooting2, Shooting1 in
        // that order, and left-handed gives ShootingL1, ShootingL2, ShootingL3.
        AddVideoMenuBoard(ConfigurationManager.Instance.isRightHanded ? "Shooting3" : "ShootingL1", ConfigurationManager.Instance.isRightHanded ? "Shooting2" : "ShootingL2", ConfigurationManager.Instance.isRightHanded ? "Shooting1" : "ShootingL3", null);

        AddStaticMenuBoard(IconType.None, "HowToShoot", Size.Medium);
        AddCommandMenuBoard(IconType.None, Command.Ok);
    }


    private void FixedUpdate() {
        MenuFixedUpdate();
    }

    private void Update() {
        MenuUpdate();
    }
}
