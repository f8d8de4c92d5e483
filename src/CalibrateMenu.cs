/*
 * Shows calibration instructions with Calibrate Position, Reset Calibration and Cancel boards, and
 * passes any child menu's result to the Menu base as SkipMenusAndContinue.
 */
using UnityEngine;

public class CalibrateMenu : Menu
{
	private void Awake()
	{
		MenuAwake();
		gameObject.name = "Calibrate Menu";

		AddStaticMenuBoard(IconType.None, "CalibrateInstructions", Size.Medium);

		AddCommandMenuBoard(IconType.Controls, Command.CalibratePosition);
		AddCommandMenuBoard(IconType.Restart, Command.ResetCalibration);
		AddCommandMenuBoard(IconType.Quit, Command.Cancel);
	}
	
	void FixedUpdate()
	{
		MenuFixedUpdate();
	}

	public override void OnChildMenuFinished(Menu.Command chosenCommand)
	{
		base.OnChildMenuFinished (Menu.Command.SkipMenusAndContinue);
	}

	void Update()
	{
		MenuUpdate();
	}
}
