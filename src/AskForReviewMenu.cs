/*
 * Builds a menu with one static message board and three command boards for Ok, Later and Never,
 * then forwards Unity's update callbacks to the Menu base.
 */
using UnityEngine;

public class AskForReviewMenu : Menu
{
	private void Awake()
	{
		MenuAwake();
		gameObject.name = "Ask for Review Menu";
		
		AddStaticMenuBoard(IconType.None, "AskForReviewMessage", Size.Medium);

		AddCommandMenuBoard(IconType.Ok, Command.Ok);
		AddCommandMenuBoard(IconType.Restart, Command.Later);
		AddCommandMenuBoard(IconType.Quit, Command.Never);
	}
	
	private void FixedUpdate()
	{
		MenuFixedUpdate();
	}
	
	private void Update()
	{
		MenuUpdate();
	}
}
