/*
 * Keeps the state of the on-screen GUI: whether the GUI elements under this object are shown,
 * whether the player's controls are frozen (raising an event for listeners), and shows
 * notification messages that fade in, stay, fade out and then report completion. StoreState and
 * RestoreState keep that state around a pause.
 */
using System.Collections;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
	public enum GUIManagerEvent
	{
		FreezeControls,
		UnfreezeControls
	}

	public enum NotificationMode
	{
		FadeInOut
	}

	/// <summary>
	/// Raised on every FreezeControls or UnfreezeControls call, even when the frozen state does not
	/// change, and again by RestoreState, which goes through those same methods.
	/// </summary>
	public event System.Action<GUIManagerEvent> onGuiManagerEvent;

	/// <summary>
	/// Seconds each notification fade takes, in and out alike; ScreenFader's FadeFromBlack and
	/// FadeToBlack use it as their duration too.
	/// </summary>
	public float kFadeDuration = 0.5f;
	public bool useEditorControls = false;
	public bool useFOVChange = true;

	public bool areControlsFrozen { get; private set; }
	public bool isGUIShown { get; private set; }

	private bool storedIsGUIShown;
	private bool storedAreControlsFrozen;

	public void FreezeControls()
	{
		areControlsFrozen = true;

		if (onGuiManagerEvent != null)
			onGuiManagerEvent(GUIManagerEvent.FreezeControls);
	}

	public void UnfreezeControls()
	{
		areControlsFrozen = false;

		if (onGuiManagerEvent != null)
			onGuiManagerEvent(GUIManagerEvent.UnfreezeControls);
	}

	public void ShowGUI()
	{
		SetGUIShown(true);
	}

	public void HideGUI()
	{
		SetGUIShown(false);
	}

	/// <summary>
	/// Only direct children are switched; deeper objects follow because an inactive parent hides
	/// everything below it.
	/// </summary>
	private void SetGUIShown(bool isShown)
	{
		isGUIShown = isShown;

		foreach (Transform child in transform)
			child.gameObject.SetActive(isShown);
	}

	public void StoreState()
	{
		storedIsGUIShown = isGUIShown;
		storedAreControlsFrozen = areControlsFrozen;
	}

	/// <summary>
	/// Without an earlier StoreState both stored flags are still false, so this hides the GUI and
	/// unfreezes the controls.
	/// </summary>
	public void RestoreState()
	{
		SetGUIShown(storedIsGUIShown);

		if (storedAreControlsFrozen)
			FreezeControls();
		else
			UnfreezeControls();
	}

	public void ShowMessage(string text, float duration, float delay, NotificationMode mode, Layers.Layer layer, System.Action onComplete)
	{
		StartCoroutine(ShowNotification(text, duration, delay, layer, onComplete));
	}

	private IEnumerator ShowNotification(string text, float duration, float delay, Layers.Layer layer, System.Action onComplete)
	{
		// WaitForSeconds and Time.deltaTime follow Time.timeScale, so TimeManager's timeWarp
		// stretches the message too. With delay 1, duration 2 and kFadeDuration 0.5, onComplete
		// runs about 4 seconds after the call.
		yield return new WaitForSeconds(delay);

		GameObject notification = new GameObject("Notification");
		notification.layer = (int)layer;
		// GUIText positions are viewport coordinates, so (0.5, 0.5) is the centre of the screen.
		notification.transform.position = new Vector3(0.5f, 0.5f, 0);
		GUIText guiText = notification.AddComponent<GUIText>();
		guiText.text = text;

		yield return StartCoroutine(Fade(guiText, 0, 1));
		yield return new WaitForSeconds(duration);
		yield return StartCoroutine(Fade(guiText, 1, 0));

		Destroy(notification);

		if (onComplete != null)
			onComplete();
	}

	private IEnumerator Fade(GUIText guiText, float from, float to)
	{
		for (float t = 0; t < kFadeDuration; t += Time.deltaTime)
		{
			SetAlpha(guiText, Mathf.Lerp(from, to, t / kFadeDuration));
			yield return null;
		}

		// The loop stops before t reaches kFadeDuration, so this sets the exact end alpha; with
		// kFadeDuration 0 the loop never runs and the alpha jumps straight to the target.
		SetAlpha(guiText, to);
	}

	private static void SetAlpha(GUIText guiText, float alpha)
	{
		Color color = guiText.material.color;
		color.a = alpha;
		guiText.material.color = color;
	}
}
