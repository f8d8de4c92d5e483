/*
 * Controls menu with a tilt/finger toggle; sensitivity and reversal toggles and a calibrate
 * command appear only when tilt control is on, and a back command closes the list.
 * UpdateViewControls picks the closing command and hides the menu.
 */
using UnityEngine;

public class ViewControlsMenu : Menu
{
    private void Awake()
    {
        MenuAwake();
		
        gameObject.name = "View Controls Menu";

        AddStaticMenuBoard(IconType.None, "ViewControls", Size.Small);
		
		AddOnOffMenuBoard("isTiltControl", IconType.None, IconType.None,  "tiltControl",  "fingerControl");
        // The board list is built only here, from the setting as it stands at Awake.
        if (ConfigurationManager.Instance.isTiltControl)
        {
			// advanced configs
			AddOnOffMenuBoard("isLowSensitivity", IconType.TiltSlow, IconType.TiltFast, "sensitivityLow", "sensitivityHigh");
			AddOnOffMenuBoard("isHorizTiltReversed", IconType.HorizTilt, IconType.HorizTilt, "horizTiltReversed", "horizTiltNotReversed");
			AddOnOffMenuBoard("isVertTiltReversed", IconType.VertTilt, IconType.VertTilt, "vertTiltReversed", "vertTiltNotReversed");

			AddCommandMenuBoard(IconType.Controls, Command.CalibrateMenu);
        }

		AddCommandMenuBoard(IconType.Restart, Command.Back);
    }

    private void FixedUpdate()
    {
        MenuFixedUpdate();
    }

    private void Update()
    {
        MenuUpdate();
    }

    public void UpdateViewControls()
    {
        // Finger control with its tutorial never shown sends the tutorial command instead of Back.
        bool willReturnBackToLevelSelect = !ConfigurationManager.Instance.hasShownFingerControlTutorial &&
											!ConfigurationManager.Instance.isTiltControl;
        if (willReturnBackToLevelSelect)
        {
            chosenCommand = Command.ShowFingerControlTutorial1;
        }
        else
        {
            chosenCommand = Command.Back;
        }

        Hide();
    }
}
