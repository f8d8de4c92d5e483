/*
 * Menu with an opponent picture board, a score text board and an Ok command, all built in Awake.
 * The setters fill the two boards afterwards, so they rely on Awake having run.
 */
using UnityEngine;

public class LastOpponentBeatenMenu : Menu
{
	StaticMenuImageBoard opponentImageBoard;
	StaticMenuBoard scoreBoard;

	void Awake()
	{
		MenuAwake();
		this.gameObject.name = "Last Opponent Beaten Menu";
		this.opponentImageBoard = AddStaticImageMenuBoard(null);
		this.scoreBoard = AddStaticMenuBoard(Menu.IconType.None, "Score", Menu.Size.Medium);
		// Ok is the only command, so finishing always reports Ok.
		AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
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
	
	public void SetOpponentPicture(Texture2D image)
	{
		this.opponentImageBoard.SetImage(image);
	}
	
	public void SetTexts(string text, TextAlignment alignment = TextAlignment.Left)
	{
		this.scoreBoard.SetText(text, alignment);
	}
}
