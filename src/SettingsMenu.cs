/*
 * Lists on/off boards, each tied by name to a ConfigurationManager bool property, followed by a
 * Back board.
 */
using UnityEngine;

public class SettingsMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Settings Menu";

        AddStaticMenuBoard(IconType.None, "Settings", Size.Small);

        // The vibration board is added only where the device reports vibration support.
        if (SystemInfo.supportsVibration) {
            AddOnOffMenuBoard("vibrate", IconType.VibrationOn, IconType.VibrationOff, "VibrationOn", "VibrationOff");
        }
        AddOnOffMenuBoard("sound", IconType.SoundOn, IconType.SoundOff, "SoundOn", "SoundOff");
        AddOnOffMenuBoard("music", IconType.MusicOn, IconType.MusicOff, "MusicOn", "MusicOff");
        // These names are looked up by reflection, so they must match the property names exactly.
        AddOnOffMenuBoard("isRightHanded", IconType.RightHanded, IconType.LeftHanded, "RightHanded", "LeftHanded");
        AddCommandMenuBoard(IconType.Restart, Command.Back);

    }

    private void FixedUpdate() {
        MenuFixedUpdate();
    }

    private void Update() {
        MenuUpdate();
    }

}
