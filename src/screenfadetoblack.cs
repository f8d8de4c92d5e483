/*
 * Draws a full-screen black texture whose opacity GoKit tweens between 0 and 1 over
 * guiManager.kFadeDuration. Fading from black disables the component when done, so drawing stops,
 * while fading to black leaves the overlay on screen.
 */
using UnityEngine;

public class ScreenFadeToBlack : MonoBehaviour
{
	public float alpha { get; set; }
	private Texture2D blackTexture;

	private void Awake()
	{
        blackTexture = Resources.Load("Black_16x16") as Texture2D;
	}

	public void FadeFromBlack(System.Action onComplete)
	{
        enabled = true;
		alpha = 1f;

		// GoKit reaches alpha by its property name. Killing earlier tweens keeps two fades from
		// fighting over that value.
		Go.killAllTweensWithTarget(this);
		Go.to(this, Singletons.guiManager.kFadeDuration, new GoTweenConfig().
			floatProp("alpha", 0).
			onComplete(t =>
            {
                enabled = false;
                onComplete();
            }));
	}

	public void FadeToBlack(System.Action onComplete)
	{
        enabled = true;
		alpha = 0;
		
		Go.killAllTweensWithTarget(this);
		Go.to(this, Singletons.guiManager.kFadeDuration, new GoTweenConfig().
			floatProp("alpha", 1).
			onComplete(t => onComplete()));
	}

	private void OnGUI()
	{
        GUI.depth = -9999999;
		GUI.color = new Color(0, 0, 0, alpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture); 
	}
}
