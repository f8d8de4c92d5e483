/*
 * Reduced in-game menu that hides the score frame and activates the pause-button pole mesh.
 */
using UnityEngine;

public class IngameMiniMenu : IngameMenu
{
	protected override void Initialize()
	{
		base.Initialize();
		
		var displayParent = this.menuSliderTransform.Find("InGameMenuDisplay");
		
		var mainFrame = displayParent.Find("MainFrame");
		mainFrame.gameObject.SetActive(false);
		
		var leftPole = MiscUtilities.FindInChildren(this.gameObject, "LeftPoleMesh PauseButton");
		leftPole.SetActive(true);
	}
	
	protected override void OnSlidIn()
	{
		// With no score texts, both score screen positions are taken at the pause button.
		this.playerScoreScreenPosition = this.menuCamera.WorldToScreenPoint(this.pauseButtonTransform.position);
		this.opponentScoreScreenPosition = this.menuCamera.WorldToScreenPoint(this.pauseButtonTransform.position);
		
		base.OnSlidIn();
	}	
}
