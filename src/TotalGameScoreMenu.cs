/*
 * Score menu that builds an image board, a score text board and an Ok board in Awake, in that
 * order, and forwards update callbacks to the Menu base.
 */
using UnityEngine;

public class TotalGameScoreMenu : Menu
{
	private StaticMenuBoard scoreBoard;
	private StaticMenuImageBoard opponentsImageBoard;
	
	private void Awake()
    {
        MenuAwake();
		
        gameObject.name = "Total Game Score Menu";

		opponentsImageBoard = AddStaticImageMenuBoard(Resources.Load("Menus/Textures/GroupShot") as Texture2D);
		scoreBoard = AddStaticMenuBoard(IconType.None, "Score", Size.Medium);
		AddCommandMenuBoard(IconType.Ok, Command.Ok);
    }

    private void FixedUpdate()
    {
        MenuFixedUpdate();
    }

    /// <summary>
    /// Needs Awake to have run, since scoreBoard is created there.
    /// </summary>
    public void SetTexts(string text, TextAlignment alignment = TextAlignment.Left)
    {
		scoreBoard.SetText(text, alignment);
    }

    private void Update()
    {
        MenuUpdate();
    }
}
