/*
 * Yaws its own transform toward an angle set by device tilt or, with editor controls, a
 * middle-mouse drag, and tweens itself and its Camera child back to their starting rotations for
 * menus. CustomUpdate must be called by its owner each frame; Awake records the starting rotations
 * that centring and restoring return to. CenterViewForMenu runs its stored callback when the yaw
 * tween finishes, while RestoreViewAfterMenu only brings back the camera's original angles.
 */
using UnityEngine;

public class CenteredLookController : MonoBehaviour
{
	public float sensitivityExponent = 1.5f;

	private Vector3 originalCameraLocalEuler;

	private Quaternion originalOwnLocalRotation;

	/// <summary>
	/// Hides the inherited transform property with a reference cached in Awake.
	/// </summary>
	private Transform transform;
	private Transform cameraTransform;

	private Vector3 mousePositionWhenButtonDown;

	public float maximumAngle = 10.0f;

	public float angleSmoothness = 5.0f;

	public float kEditorSensitivity = 10.0f;

	private System.Action onComplete;

	void Awake()
	{
		transform = base.transform;

		originalOwnLocalRotation = transform.localRotation;

		cameraTransform = transform.Find("Camera");
		originalCameraLocalEuler = cameraTransform.localEulerAngles;
	}

	public void CenterViewForMenu(float duration, System.Action onComplete = null)
	{
		this.onComplete = onComplete;
		// Killing running tweens first stops an earlier centring or restore from fighting the new
		// one.
		Go.killAllTweensWithTarget(cameraTransform);
		Go.to(cameraTransform, duration, new GoTweenConfig()
			.localRotation(Quaternion.Euler(0, originalCameraLocalEuler.y, originalCameraLocalEuler.z), false)
			.setEaseType(GoEaseType.SineInOut)
		);

		Go.killAllTweensWithTarget(transform);
		Go.to(transform, duration, new GoTweenConfig()
			.localRotation(originalOwnLocalRotation, false)
			.onComplete(t =>
			{
				OnCentered();
			})
			.setEaseType(GoEaseType.SineInOut)
		);
	}

	public void CenterViewForMenu(System.Action onComplete)
	{
		// Duration grows with the offset, 0.1 seconds plus one second per 90 degrees: a 45-degree
		// pitch gives 0.6 and a 9-degree yaw 0.2, so 0.6 is used.
		float pitchDuration = 0.1f + Mathf.Abs(MiscUtilities.NormalizeDegAngle(cameraTransform.localRotation.eulerAngles.x)) / 90.0f;
		float yawDuration = 0.1f +  Mathf.Abs(MiscUtilities.NormalizeDegAngle(transform.localRotation.eulerAngles.y - originalOwnLocalRotation.eulerAngles.y)) / 90.0f;

		float duration = Mathf.Max(pitchDuration, yawDuration);
		CenterViewForMenu(duration, onComplete);
	}

	public static float ClampAngle (float angle, float min, float max){
		
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}
		
	public void CustomUpdate()
	{
		float axis = 0.0f;

		if (Singletons.guiManager.useEditorControls)
		{
			if (Input.GetMouseButtonDown(2))
			{
				mousePositionWhenButtonDown = Input.mousePosition;
			}
			else if (Input.GetMouseButton(2))
			{
				// With sensitivity 10 each pixel of drag adds 0.1 to the axis, which is full at 10
				// pixels.
				float diffX = (Input.mousePosition - mousePositionWhenButtonDown).x;
				axis = Mathf.Clamp(0.01f * kEditorSensitivity * diffX, -1.0f, 1.0f);
			}
		}
		else
		{
			axis = Input.acceleration.x;
		}

		int multiplier = ConfigurationManager.Instance.isHorizTiltReversed ? -1 : 1;

		axis = multiplier * Mathf.Clamp(axis, -1.0f, 1.0f);

		float currentRotationY = transform.localEulerAngles.y;
		// The exponent curve gives a larger angle for small tilts than a straight line would: axis
		// 0.5 with exponent 1.5 gives 1 - 0.354, about 0.65, or 6.5 degrees out of a 10-degree
		// maximum.
		float targetRotationY = originalOwnLocalRotation.eulerAngles.y + (axis < 0 ? -1 : 1) * maximumAngle * (1 - Mathf.Pow(1 - Mathf.Abs(axis), sensitivityExponent));

		// Capping the step at 0.01 means that at smoothness 5 each frame moves at most 5% of the
		// way toward the target.
		float deltaTime = Mathf.Min(0.01f, Time.deltaTime);

		transform.localRotation = Quaternion.Euler(0.0f, Mathf.LerpAngle(currentRotationY, targetRotationY, deltaTime * angleSmoothness), 0.0f);
	}

	private void OnCentered()
	{
		if (onComplete != null)
		{
			onComplete();
		}
	}

	public void RestoreViewAfterMenu(System.Action onComplete)
	{
		// With a callback the camera tweens back over a duration scaled by its pitch; without one
		// it snaps back at once.
		if (onComplete != null)
		{
			float duration = 0.3f + Mathf.Abs(MiscUtilities.NormalizeDegAngle(originalCameraLocalEuler.x)) / 90.0f;

			Go.killAllTweensWithTarget(cameraTransform);
			Go.to(cameraTransform, duration, new GoTweenConfig()
				.localRotation(originalCameraLocalEuler, false)
				.onComplete(t =>
				{
					onComplete();
				})
				.setEaseType(GoEaseType.SineInOut)
			);
		}
		else
		{
			cameraTransform.localEulerAngles = originalCameraLocalEuler;
		}
	}
}
