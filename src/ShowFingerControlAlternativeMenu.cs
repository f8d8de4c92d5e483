/*
 * Shows a one-time tip on a text board with an Ok board under it.
 */
using UnityEngine;

public class ShowFingerControlAlternativeMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Show finger control alternativeMenu";


        AddStaticMenuBoard(IconType.None, "FingerControlAlternative", Size.Medium);
        AddCommandMenuBoard(IconType.None, Command.Ok);
    }


	/// <summary>
	/// Marks the tip as shown and raises the configuration changed event before the base Finish
	/// runs.
	/// </summary>
	protected override void Finish() {
		ConfigurationManager.Instance.hasShownFingerControlTip = true;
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
