/*
 * Tutorial message menu: for the given state, SetState adds a heading board, a message board and
 * an Ok board, while Awake and the update callbacks defer to the Menu base.
 */
using UnityEngine;

public class TutorialMenu : Menu
{
    private void Awake()
    {
        MenuAwake();
		
        gameObject.name = "Tutorial Menu";
    }

    private void FixedUpdate()
    {
        MenuFixedUpdate();
    }
	
	/// <summary>
	/// Each call appends boards rather than replacing them, and a state with no case, such as
	/// ShootingDeer, adds nothing and leaves an empty menu. TutorialProcess.ShowMenu calls this
	/// once on each menu it creates, with the state it has just set.
	/// </summary>
	public void SetState(TutorialProcess.State tutorialState)
	{
		switch (tutorialState)
		{
		case TutorialProcess.State.ShowingHitTheDeer:
			AddStaticMenuBoard(Menu.IconType.None, "ShootTheDeer", Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "TryToHitTheDeerTarget", Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;

		case TutorialProcess.State.DeerInjured:
			AddStaticMenuBoard(Menu.IconType.None, "YouHitIt!", Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "KeepShootingTheDeerUntilItFlapsBack", Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
			
		case TutorialProcess.State.DeerKilled:
			AddStaticMenuBoard(Menu.IconType.None, "WellDone!", Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "YouTookDownTheFirstTarget", Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
			
		case TutorialProcess.State.BoarKilled:
			AddStaticMenuBoard(Menu.IconType.None, "Excellent!", Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "TiltTheDeviceUpAndToTheRight", Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
			
		case TutorialProcess.State.GoatKilled:
			AddStaticMenuBoard(Menu.IconType.None, "Congrats!", Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "YouHaveCompletedTheTutorial", Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		}
	}

    private void Update()
    {
        MenuUpdate();
    }
	
}
