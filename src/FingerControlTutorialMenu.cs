/*
 * Shows a finger-control title board; SetStage then adds the page for stage 1 with an Ok command
 * that leads to the second page, or for any other value adds the second page and records in
 * configuration that the tutorial was shown.
 */
using UnityEngine;

public class FingerControlTutorialMenu : Menu
{
	private void Awake()
	{
		MenuAwake();
		gameObject.name = "Finger Control Tutorial Menu";
		
		AddStaticMenuBoard(IconType.None, "FingerControlTitle", Size.Small);
	}
	
	private void FixedUpdate()
	{
		MenuFixedUpdate();
	}
	
	public void SetStage(int stage)
	{
		if (stage == 1)
		{
			AddStaticMenuBoard(IconType.None, "FingerControlTutorial1", Size.Medium);
			AddCommandMenuBoard(IconType.Ok, Command.ShowFingerControlTutorial2);
		}
		else
		{
			AddStaticMenuBoard(IconType.None, "FingerControlTutorial2", Size.Medium);
			AddCommandMenuBoard(IconType.Ok, Command.UpdateViewControls);
			
			ConfigurationManager.Instance.hasShownFingerControlTutorial = true;
		}
	}
	
	private void Update()
	{
		MenuUpdate();
	}
}
