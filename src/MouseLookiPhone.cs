/*
 * Rotates this object from outside 2D input, always relative to a stored base rotation, and tweens
 * the view to a level menu pose and back. SetInput stores scaled input, and CustomUpdate, which
 * must be called from outside each frame, adds it to rotationX/rotationY, clamps them and applies
 * base times yaw times pitch. SetAsOriginalView captures the base in Start, and
 * ReturnToOriginalView tweens back to it and captures it again. CenterViewForMenu and
 * RestoreViewAfterMenu share isCentered and localEulerBeforeCentering, so a restore only acts
 * after a center.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLookiPhone : MonoBehaviour
{

    public enum RotationAxes
    {
        MouseXAndY = 0,
        MouseX = 1,
        MouseY = 2
    }
    public RotationAxes axes = RotationAxes.MouseXAndY;
    public float sensitivityX = 15F;
    public float sensitivityY = 15F;

    public float minimumX = -360F;
    public float maximumX = 360F;

    public float minimumY = -60F;
    public float maximumY = 60F;

    public bool yLimitIsAbsolute = false;       // if true min and max Y positions are introduced as an absolute rotation, otherwise relative to actual rotation

    float rotationX = 0F;
    float rotationY = 0F;

    float inputX, inputY;

	/// <summary>
	/// Cached in Awake and hides the inherited transform property.
	/// </summary>
	new private Transform transform;

	Quaternion originalLocalRotation;
	
	private Vector3 localEulerBeforeCentering;

	private bool isCentered = false;

    void Awake()
    {
		transform = gameObject.transform;
    }

	public void CenterViewForMenu(float duration, System.Action onComplete = null)
	{
		if (isCentered)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		localEulerBeforeCentering = transform.localEulerAngles;
		Vector3 origEuler = originalLocalRotation.eulerAngles;
		// Keeps the base yaw and roll but zeroes the pitch, so a base euler of (20, 90, 0) centers
		// to (0, 90, 0).
		Quaternion lookWithoutYTilt = Quaternion.Euler(0, origEuler.y, origEuler.z);
		
		// Set before tweening, so a second call completes at once even while the tween still runs.
		isCentered = true;
		Go.killAllTweensWithTarget(transform);
		Go.to(transform, duration, new GoTweenConfig().localRotation(lookWithoutYTilt).onComplete(t => {
			if (onComplete != null)
			{
				onComplete();
			}
		}).setEaseType(GoEaseType.QuadOut));
	}
	
	public void CenterViewForMenu(System.Action onComplete)
	{
        // A normalized pitch of 45 degrees gives 0.1 + 45/90 = 0.6 s.
        float duration = 0.1f + Mathf.Abs(MiscUtilities.NormalizeDegAngle(transform.localRotation.eulerAngles.x)) / 90;
        CenterViewForMenu(duration, onComplete);
    }
	
	
	
	public void CustomUpdate()
	{
		if (axes == RotationAxes.MouseXAndY)
		{
			rotationX += inputX * sensitivityX;
			rotationY += inputY * sensitivityY;
			
			rotationX = ClampAngle(rotationX, minimumX, maximumX);
			rotationY = ClampAngle(rotationY, minimumY, maximumY);
			
			Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
			Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
			
			// Pitch is about Vector3.left, so a positive rotationY equals a negative Euler x,
			// which is why SetAsOriginalView uses -euler.x.
			transform.localRotation = originalLocalRotation * xQuaternion * yQuaternion;
		}
		else if (axes == RotationAxes.MouseX)
		{
			rotationX += inputX * sensitivityX;
			rotationX = ClampAngle(rotationX, minimumX, maximumX);
			
			Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
			transform.localRotation = originalLocalRotation * xQuaternion;
		}
		else
		{
			rotationY += inputY * sensitivityY;
			rotationY = ClampAngle(MiscUtilities.NormalizeDegAngle(rotationY), minimumY, maximumY);
			
			Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
			transform.localRotation = originalLocalRotation * yQuaternion;
		}
		
	}

    /// <summary>
    /// Wraps by 360 at most once, then clamps, so 370 in -360..360 becomes 10, while 800 becomes
    /// 440 and clamps to 360.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360f)
            angle += 360f;
        if (angle > 360f)
            angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }

	public void SetAsOriginalView()
	{
		isCentered = false;
		rotationX = 0;
		
		// In absolute mode the base loses its pitch and rotationY takes it over, so an euler x of
		// 10 gives rotationY -10 and the Y limits act on pitch from level.
		if (yLimitIsAbsolute)
		{
			Vector3 euler = gameObject.transform.localRotation.eulerAngles;
			rotationY = -euler.x;
			originalLocalRotation = Quaternion.Euler(0, euler.y, euler.z);
		}
		else
		{
			rotationY = 0;
			originalLocalRotation = gameObject.transform.localRotation;
		}
	}

    public void ReturnToOriginalView(System.Action onComplete = null, bool withAnimation = true)
    {
		isCentered = false;
		
		if (withAnimation)
		{
            float xDurationMultiplier = Mathf.Abs(MiscUtilities.NormalizeDegAngle(originalLocalRotation.eulerAngles.x)) / 90;
            float yDurationMultiplier = Mathf.Abs(MiscUtilities.NormalizeDegAngle(originalLocalRotation.eulerAngles.y)) / 90;
            // A base yaw of 45 and pitch of 0 give 0.3 + 0.5 = 0.8 s.
            float duration = 0.3f + Mathf.Max(xDurationMultiplier, yDurationMultiplier);
			
			Go.killAllTweensWithTarget(transform);
			Go.to(transform, duration, new GoTweenConfig().localRotation(originalLocalRotation).onComplete(t => {
				// Capturing again resets rotationX and rotationY, so later input starts from the
				// base.
				SetAsOriginalView();
				isCentered = false;
				if (onComplete != null)
				{
					onComplete();
				}
			}).setEaseType(GoEaseType.QuadOut));
		}
		else
		{
			transform.localRotation = originalLocalRotation;
			SetAsOriginalView();
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
	
	public void RestoreViewAfterMenu(System.Action onComplete)
	{
		if (!isCentered)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		isCentered = false;

		// A null callback snaps at once; only a callback gets an animated return.
		if (onComplete == null)
		{
			transform.localEulerAngles = localEulerBeforeCentering;
		}
		else
		{
			Go.killAllTweensWithTarget(transform);
			
			Vector3 euler = localEulerBeforeCentering;
            float duration = 0.3f + Mathf.Abs(MiscUtilities.NormalizeDegAngle(euler.x)) / 90;

			Go.to(transform, duration, new GoTweenConfig().localRotation(euler).onComplete(t => {
				onComplete();
			}).setEaseType(GoEaseType.QuadOut));
		}
	}

    public void SetInput(Vector2 input)
    {
        // Held until the next SetInput, so each CustomUpdate call keeps adding it: input.x 2 with
        // sensitivityX 15 adds 3 degrees of yaw per call.
        inputX = input.x * 0.1f;
        inputY = input.y * 0.1f;
    }

    // Use this for initialization
    void Start()
    {
        SetAsOriginalView();
    }
}
