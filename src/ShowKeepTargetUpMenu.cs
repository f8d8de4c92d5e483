/*
 * Shows a diagram image, a text tip and an Ok board.
 */
using UnityEngine;

public class ShowKeepTargetUpMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Show keep target up Menu";


        AddImageMenuBoard("ArrowDrawBackDiagram");
        AddStaticMenuBoard(IconType.None, "KeepTargetUp", Size.Medium);
        AddCommandMenuBoard(IconType.None, Command.Ok);
    }


	/// <summary>
	/// Finishing records that this tip was shown and raises the configuration changed event, then
	/// runs the base Finish.
	/// </summary>
	protected override void Finish() {
		ConfigurationManager.Instance.hasShownKeepTargetUpTip = true;
		ConfigurationManager.Instance.SendOnConfigurationChangedEvent();
		
		base.Finish();
	}

    private void FixedUpdate() {
        MenuFixedUpdate();
    }

    private void Update() {
        MenuUpdate();
    }
}
