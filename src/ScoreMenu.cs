/*
 * Shows an opponent picture board, a score text board and an Ok board, with setters for the first
 * two. The setters use references stored in Awake, so they need Awake to have run.
 */
using UnityEngine;

public class ScoreMenu : Menu {
	
    // Display elements.
    private StaticMenuImageBoard opponentImageBoard;
    private StaticMenuBoard scoreBoard;
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "Score Menu";

        opponentImageBoard = AddStaticImageMenuBoard(null);
        scoreBoard = AddStaticMenuBoard(IconType.None, "Score", Size.Medium);
        AddCommandMenuBoard(IconType.Ok, Command.Ok);
    }

    private void FixedUpdate() {
        MenuFixedUpdate();
    }
    
    // Interface.
    
    public void SetOpponentPicture(Texture2D image) {
        opponentImageBoard.SetImage(image);
    }
		
	public void SetTexts(string text, TextAlignment alignment=TextAlignment.Left) {
		scoreBoard.SetText(text, alignment);
	}
	
    private void Update() {
        MenuUpdate();
    }
}
