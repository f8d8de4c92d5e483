/*
 * Asks whether the player is left- or right-handed with two command boards. On Finish it saves the
 * choice and the asked flag, raises the configuration change event, then runs the base finish.
 */
using UnityEngine;

public class LeftRightMenu : Menu
{
	void Awake()
	{
		MenuAwake();
		this.gameObject.name = "Left-Right Menu";
		AddStaticMenuBoard(Menu.IconType.Question, "LeftOrRight", Menu.Size.Small);
		AddCommandMenuBoard(Menu.IconType.LeftHanded, Menu.Command.LeftHanded);
		AddCommandMenuBoard(Menu.IconType.RightHanded, Menu.Command.RightHanded);
	}
	
	protected override void Finish()
	{
		// Any command other than RightHanded is saved as left-handed.
		ConfigurationManager.Instance.isRightHanded = this.chosenCommand == Menu.Command.RightHanded;
		ConfigurationManager.Instance.askedHandedness = true;
		
		ConfigurationManager.Instance.SendOnConfigurationChangedEvent();
		
		base.Finish();
	}
	
	// Update is called once per frame
	void Update()
	{
		MenuUpdate();
	}
	
	void FixedUpdate()
	{
		MenuFixedUpdate();
	}
}
