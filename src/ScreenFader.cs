/*
 * Draws a full-screen black texture whose opacity GoKit tweens between 0 and 1 over the given
 * duration (guiManager.kFadeDuration by default). Fading from black disables the component when
 * done, so drawing stops, while fading to black leaves the overlay on screen.
 */
using UnityEngine;

public class ScreenFader : MonoBehaviour
{
	public static ScreenFader instance;

	public float alpha { get; set; }
	private Texture2D blackTexture;

	private void Awake()
	{
		instance = this;
        blackTexture = Resources.Load("Black_16x16") as Texture2D;
	}

	public void FadeFromBlack(System.Action onComplete)
	{
		FadeIn(Singletons.guiManager.kFadeDuration, onComplete);
	}

	public void FadeIn(float duration, System.Action onComplete)
	{
        enabled = true;
		alpha = 1f;

		// GoKit reaches alpha by its property name. Killing earlier tweens keeps two fades from
		// fighting over that value.
		Go.killAllTweensWithTarget(this);
		Go.to(this, duration, new GoTweenConfig().
			floatProp("alpha", 0).
			onComplete(t =>
            {
                enabled = false;
                if (onComplete != null) onComplete();
            }));
	}

	public void FadeToBlack(System.Action onComplete)
	{
		FadeOut(Singletons.guiManager.kFadeDuration, onComplete);
	}

	public void FadeOut(float duration, System.Action onComplete)
	{
        enabled = true;
		alpha = 0;
		
		Go.killAllTweensWithTarget(this);
		Go.to(this, duration, new GoTweenConfig().
			floatProp("alpha", 1).
			onComplete(t => onComplete()));
	}

	public void SetToDark()
	{
		Go.killAllTweensWithTarget(this);
		enabled = true;
		alpha = 1f;
	}

	private void OnGUI()
	{
        GUI.depth = -9999999;
		GUI.color = new Color(0, 0, 0, alpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture); 
	}
}
