/*
 * Shows a small board whose text is replaced by the translated calibration-confirmed message, then
 * a single Ok board; update callbacks go to the Menu base.
 */
using UnityEngine;

public class CalibrationConfirmMenu : Menu
{
	private void Awake()
	{
		MenuAwake();
		gameObject.name = "Calibration Confirm Menu";

		StaticMenuBoard staticMenuBoard = AddStaticMenuBoard(IconType.None, "Title", Size.Small);
		staticMenuBoard.SetText(TranslationManager.Instance.GetText("CalibrationConfirmed"), TextAlignment.Left);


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
