/*
 * Shows a medium board whose text is replaced by the translated calibration-reset message, then a
 * single Ok board; update callbacks go to the Menu base.
 */
using UnityEngine;

public class CalibrationResetConfirmMenu : Menu
{
	private void Awake()
	{
		MenuAwake();
		gameObject.name = "Calibration Reset Confirm Menu";

		StaticMenuBoard staticMenuBoard = AddStaticMenuBoard(IconType.None, "Title", Size.Medium);
		staticMenuBoard.SetText(TranslationManager.Instance.GetText("CalibrationResetConfirmed"), TextAlignment.Left);

		AddCommandMenuBoard(IconType.Ok, Command.Ok);
	}
	
	void FixedUpdate()
	{
		MenuFixedUpdate();
	}
	
	void Update()
	{
		MenuUpdate();
	}
}
