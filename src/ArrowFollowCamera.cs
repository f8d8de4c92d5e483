/*
 * Drives a pooled camera rig that trails an arrow in flight and, once the arrow hits, either
 * orbits the impact point or pulls back from the struck target. Follow binds the rig to an
 * ArrowControls, subscribes to its events, picks screen or shared render-texture output and starts
 * a two-stage field-of-view tween. LateUpdate then runs the motion for the current state each
 * frame, with the time step capped at 0.02 s. OnArrowEvent captures the hit point and view
 * direction that Orbit and Pivot later read. StopWatching unsubscribes, stops tweens and returns
 * the rig to its pool.
 */
using UnityEngine;
public class ArrowFollowCamera : MonoBehaviour
{
	public float pivotZoomOutPosSmooth = 5f;
	public float pivotRotationSmooth = 4f;
	public float cameraOrbitSpeed = 0.25f;
	public float pivotZoomOutDuration = 6f;
	public float kHitAnimDuration = 0.5f;
	public float kHitAnimFraction = 0.3f;
	public bool kUseInertiaPivot = true;
	public bool kUseParentPivot = false;
	public float kPositionShake = 1f;
	public float kShakeDecay = 2f;
	public float mobShakeIntensity = 0f;
	public float kFovChangeDuration1 = 1f;
	public float kFovChangeDuration2 = 1f;
	public float kFlightFov = 75f;
	/// <summary>
	/// Wind strength interpolates each Min/Max pair below in LateUpdate; the turbulence pair runs
	/// from 3.99 down to 1.13, so stronger wind gives a slower sway.
	/// </summary>
	const float kFlightShakePositionFactorMin = 0.0048f;
	const float kFlightShakeRotationFactorMin = 1.1f;
	const float kFlightTurbulenceMin = 3.99f;
	const float kFlightShakePositionFactorMax = 0.022f;
	const float kFlightShakeRotationFactorMax = 3.18f;
	const float kFlightTurbulenceMax = 1.13f;
	/// <summary>
	/// Orbit clamps its accumulated yaw to this many degrees.
	/// </summary>
	const float kMaxAngle = 70f;
	const float kTerrainViewDistance = 3f;
	const float kVertOffset = 0.01611528f;
	private float _fov = 0f;
	private float _animatedCameraDist = 0f;
	private float originalFov = 0f;
	/// <summary>
	/// Subtracted from kHorizOffset in Move; Follow sets it to 0 and LateUpdate only lowers it and
	/// clamps it at 0.
	/// </summary>
	private float followHorizontalBuffer;
	const float kFollowBufferHorizChangeSpeed = 40f;
	const float kFollowBufferVertChangeSpeed = 2.2950816f;
	const float kInitialHorizontalBuffer = 0f;
	const float kInitialVerticalBuffer = 0f;
	const float kHorizOffset = 0.4f;
	const float kRotationSmooth = 2f;
	const float kRotationSaturationDuration = 1.25f;
	const float kZoomOutSpeed = 0.4f;
	const float kCameraRotationAngle = 8.59f;
	bool kJerkFromMobs = true;
	bool kOrbitMobs = false;
	private Vector3 rotationAxis;
	private Vector3 hitPoint;
	private ArrowControls targetArrowControls;
	private ArrowTarget arrowTarget;
	private Transform targetTransform;
	private Transform _transform;
	private Transform cameraTransform;
	private PoolableObject poolableObject;
	private float hitShakeIntensity;
	private float lastBowAmplitudeSign = 0f;
	private bool isInitialized;
	private bool cameraRotateLeft;
	private float stateTime;
	private Vector3 cameraPositionWhenHit;
	private Vector3 originalViewDirection;
	private Vector3 origViewDirNotNormalized;
	private float pivotPositionSaturation = 1f;
	/// <summary>
	/// Starts at 1 and falls at kFollowBufferVertChangeSpeed per second while the arrow flies,
	/// reaching 0 after about 0.44 s; Move adds a tenth of it to the height, so the camera begins
	/// 0.1 higher and settles down.
	/// </summary>
	private float followVerticalBuffer = 1f;
	private Vector3 flightShakeVector;
	/// <summary>
	/// Static, so one texture is shared by every rig instance; it is assigned only when Follow is
	/// not full screen.
	/// </summary>
	private static RenderTexture sRenderTexture;
	private State state;
	public float positionSaturationDuration {
		get;
		set;
	}
	public float positionSmooth {
		get;
		set;
	}
	public Camera _camera {
		get;
		private set;
	}
	/// <summary>
	/// The setter pushes the value to the camera; the Go tweens in Follow and OnFovChangeComplete
	/// address this property by the string "fov", so renaming it breaks them.
	/// </summary>
	public float fov {
		get {
			return _fov;
		}
		set {
			_fov = value;
			_camera.fieldOfView = _fov;
		}
	}
	/// <summary>
	/// The setter rebuilds cameraPositionWhenHit from hitPoint and originalViewDirection, so those
	/// must be set first. The hit tween animates this by name, sliding the pivot start along the
	/// view line; a start distance of 0.25 with kHitAnimFraction 0.3 springs to 0.075 over
	/// kHitAnimDuration.
	/// </summary>
	public float animatedCameraDist {
		get {
			return _animatedCameraDist;
		}
		set {
			_animatedCameraDist = value;
			cameraPositionWhenHit = hitPoint - originalViewDirection * _animatedCameraDist;
		}
	}
	private enum State {
		Inactive,
		Launching,
		Following,
		WatchingStationaryTarget,
		WatchingMovingTarget,
		WatchingGround
	}

	void Awake()
	{
		Initialize();
		ResetValues();
		if (sRenderTexture == null) {
			sRenderTexture = new RenderTexture(400, 400, 24);
		}
	}

	/// <summary>
	/// Zeroing stateTime restarts every time-based ramp: sway amplitude, position and rotation
	/// saturation, orbit angle and zoom.
	/// </summary>
	void ChangeToState(State newState)
	{
		state = newState;
		stateTime = 0;
	}

	public void Follow(ArrowControls arrowControls, float fieldOfView, bool isFullScreen)
	{
		Initialize();
		targetArrowControls = arrowControls;
		targetTransform = arrowControls.transform;
		// Random 2D direction (z is 0) for the flight sway; cameraRotateLeft fixes the orbit
		// direction for the whole shot.
		flightShakeVector = Random.insideUnitCircle;
		followHorizontalBuffer = 0;
		cameraRotateLeft = Random.value < 0.5f;
		arrowControls.OnArrowEvent += OnArrowEvent;
		rotationAxis = new Vector3(0, 0.8f, 0.2f).normalized;
		ChangeToState(State.Launching);
		if (!isFullScreen) {
			_camera.targetTexture = sRenderTexture;
			IngameMenu.instance.SetArrowCameraTexture(sRenderTexture);
		} else {
			_camera.targetTexture = null;
		}
		// Only the full-screen camera's listener is enabled.
		GetComponentInChildren<AudioListener>().enabled = isFullScreen;
		fov = fieldOfView;
		// Widens to kFlightFov over kFovChangeDuration1, then OnFovChangeComplete tweens back to
		// originalFov.
		Go.to(this, kFovChangeDuration1, new GoTweenConfig().floatProp("fov", kFlightFov).onComplete(t => OnFovChangeComplete()).setEaseType(GoEaseType.Linear));
		ChangeToState(State.Following);
	}

	void HitShake(float deltaTime)
	{
		// The offset is set, not accumulated, so it replaces the sway offset on frames where both
		// run; intensity falls linearly, e.g. 1.2 at decay 2 ends after 0.6 s.
		cameraTransform.localPosition = Random.insideUnitSphere * hitShakeIntensity * kPositionShake * 0.01f;
		hitShakeIntensity = Mathf.Max(0f, hitShakeIntensity - kShakeDecay * deltaTime);
	}

	void Initialize()
	{
		// ReturnToPool clears isInitialized, so the next Follow runs this again and resets the
		// field of view to 60.
		if (isInitialized) {
			return;
		}
		_transform = transform;
		cameraTransform = _transform.Find("Camera");
		_camera = cameraTransform.GetComponent<Camera>();
		fov = originalFov = _camera.fieldOfView = 60f;
		poolableObject = GetComponent<PoolableObject>();
		isInitialized = true;
	}

	void LateUpdate()
	{
		// StopWatching nulls the target, which halts all motion here.
		if (targetArrowControls == null) {
			return;
		}
		// Every Lerp and Slerp factor here scales with the step, so capping it keeps a long frame
		// from overshooting.
		float deltaTime = Mathf.Min(0.02f, Time.deltaTime);
		stateTime += deltaTime;
		switch (state) {
			case State.WatchingMovingTarget:
				WatchMovingTarget(deltaTime);
				break;
			case State.Following:
				Move();
				// Buffers shrink only while the arrow is Flying; in any other arrow state they
				// drop to 0 at once.
				if (targetArrowControls.State == ArrowControls.EState.Flying) {
					followHorizontalBuffer -= kFollowBufferHorizChangeSpeed * deltaTime;
					followVerticalBuffer -= kFollowBufferVertChangeSpeed * deltaTime;
					if (followHorizontalBuffer < 0f) {
						followHorizontalBuffer = 0f;
					}
					if (followVerticalBuffer < 0f) {
						followVerticalBuffer = 0f;
					}
				} else {
					followHorizontalBuffer = 0f;
					followVerticalBuffer = 0f;
				}
				float windStrength = Singletons.gameManager.GetRelativeWindStrength();
				float flightTurbulence = Mathf.Lerp(kFlightTurbulenceMin, kFlightTurbulenceMax, windStrength);
				float shakePositionFactor = Mathf.Lerp(kFlightShakePositionFactorMin, kFlightShakePositionFactorMax, windStrength);
				float shakeRotationFactor = Mathf.Lerp(kFlightShakeRotationFactorMin, kFlightShakeRotationFactorMax, windStrength);
				// Sway is a sine of frequency 6 × turbulence rad/s whose amplitude ramps linearly
				// to full over the first 0.4 s of the state.
				float bowAmplitude = Mathf.Min(1.0f, stateTime * 2.5f) * Mathf.Sin(6 * stateTime * flightTurbulence);
				float bowAmplitudeSign = Mathf.Sign(bowAmplitude);
				// On each rising zero crossing there is a 40% chance to yaw the sway direction by
				// up to ±15°, so the pattern drifts instead of repeating.
				if (bowAmplitudeSign != lastBowAmplitudeSign && bowAmplitudeSign == 1) {
					if (Random.value < 0.4f) {
						flightShakeVector = Quaternion.Euler(0, (0.5f - Random.value) * 30, 0) * flightShakeVector;
					}
				}
				cameraTransform.localPosition = shakePositionFactor * bowAmplitude * flightShakeVector;
				// Roll follows the same sway, weighted by the sideways part of the shake vector.
				cameraTransform.localEulerAngles = new Vector3(0, 0, shakeRotationFactor * bowAmplitude * flightShakeVector.x);
				lastBowAmplitudeSign = bowAmplitudeSign;
				break;
			case State.WatchingStationaryTarget:
				// Stationary targets supply their own zoom-out speed; ground hits use fixed
				// values.
				Orbit(cameraPositionWhenHit, hitPoint, 0.025f, targetArrowControls.GetTarget().GetZoomOutSpeed(), 10f);
				break;
			case State.WatchingGround:
				Orbit(cameraPositionWhenHit, hitPoint, 0.1f, 2f, 2f);
				break;
			case State.Launching:
				ChangeToState(State.Following);
				break;
		}
		// Runs after the state branch so the hit shake overrides that frame's local offset.
		if (hitShakeIntensity > 0f) {
			HitShake(deltaTime);
		}
	}

	void Move()
	{
		float deltaTime = Mathf.Min(0.02f, Time.deltaTime);
		// Goal point sits behind the arrow along its forward flattened to horizontal, and slightly
		// above it.
		Vector3 targetPos = targetTransform.position + (kHorizOffset - followHorizontalBuffer) * MiscUtilities.GetHorizontalComponent(-targetTransform.forward).normalized + (kVertOffset + followVerticalBuffer / 10) * Vector3.up;
		// Position catch-up ramps as stateTime^4.5 over positionSaturationDuration, e.g. duration
		// 1 and stateTime 0.5 give about 0.044; a duration of 0 means full speed at once.
		float positionSat = positionSaturationDuration == 0 ? 1 : Mathf.Min(1, Mathf.Pow(stateTime, 4.5f) / positionSaturationDuration);
		// The camera moves only when the goal is closer to the arrow than the camera is, so it
		// closes in but is never pushed back.
		if (Vector3.Distance(targetPos, targetTransform.position) < Vector3.Distance(_transform.position, targetTransform.position)) {
			_transform.position = Vector3.Lerp(_transform.position, targetPos, positionSat * positionSmooth * deltaTime);
		}
		Vector3 targetForward = (targetArrowControls.ArrowTop - _transform.position).normalized;
		Quaternion rot = Quaternion.LookRotation(targetForward);
		// Turn rate reaches full after 0.8 s, the inverse of kRotationSaturationDuration.
		float rotationFactor = Mathf.Lerp(0f, 1f, stateTime * kRotationSaturationDuration);
		_transform.rotation = Quaternion.Slerp(_transform.rotation, rot, rotationFactor * kRotationSmooth * deltaTime);
	}

	void OnArrowEvent(ArrowControls sender, ArrowControls.ArrowEvent _event)
	{
		if (sender == targetArrowControls) {
			switch (_event.Type) {
				case ArrowControls.ArrowEvent.EType.StopWatching:
					StopWatching();
					break;
				case ArrowControls.ArrowEvent.EType.KilledTarget:
				case ArrowControls.ArrowEvent.EType.InjuredTarget:
				case ArrowControls.ArrowEvent.EType.HitScenery:
				case ArrowControls.ArrowEvent.EType.HitFruitTarget:
					// Updates the pose once more so the view direction captured below matches the
					// final approach.
					Move();
					// Stops the fov tweens so they cannot fight the hit framing.
					Go.killAllTweensWithTarget(this);
					_camera.nearClipPlane = 0.01f;
					hitPoint = targetArrowControls.ArrowTop;
					origViewDirNotNormalized = hitPoint - _transform.position;
					originalViewDirection = origViewDirNotNormalized.normalized;
					arrowTarget = targetArrowControls.GetTarget();
					float startViewDist = arrowTarget ? arrowTarget.GetStartViewDistance() : 0.25f;
					if (arrowTarget && !kJerkFromMobs) {
						startViewDist = 0.01f;
					}
					animatedCameraDist = startViewDist;
					// Scenery hits and hits with no target orbit the impact point without shake;
					// other hits follow the struck target.
					if (_event.Type == ArrowControls.ArrowEvent.EType.HitScenery || arrowTarget == null) {
						ChangeToState(State.WatchingGround);
						hitShakeIntensity = 0;
					} else {
						ChangeToState(State.WatchingMovingTarget);
						if (kUseParentPivot) {
							cameraPositionWhenHit = _transform.position;
							_transform.parent = arrowTarget.transform;
							// With parent pivot, the hit position and view vectors are stored in
							// the target's local space so they move with it.
							cameraPositionWhenHit = _transform.parent.InverseTransformPoint(cameraPositionWhenHit);
							originalViewDirection = _transform.parent.InverseTransformDirection(originalViewDirection);
							origViewDirNotNormalized = _transform.parent.InverseTransformDirection(origViewDirNotNormalized);
						} else if (kJerkFromMobs) {
							Go.to(this, kHitAnimDuration, new GoTweenConfig().floatProp("animatedCameraDist", animatedCameraDist * kHitAnimFraction).setEaseType(GoEaseType.ElasticOut));
						}
						// Shake scales with impact speed up to a factor of 1.2, e.g. a hitSpeed of
						// 45 gives 0.5 × mobShakeIntensity.
						hitShakeIntensity = mobShakeIntensity * Mathf.Min(1.2f, sender.hitSpeed / 90f);
					}
					stateTime = 0;
					break;
			}
		}
	}

	void OnFovChangeComplete()
	{
		Go.to(this, kFovChangeDuration2, new GoTweenConfig().floatProp("fov", originalFov).setEaseType(GoEaseType.Linear));
	}

	void Orbit(Vector3 startTarget, Vector3 viewTarget, float height, float zoomOutSpeedFactor, float rotationSpeedFactor)
	{
		float deltaTime = Mathf.Min(0.02f, Time.deltaTime);
		float camAngle = kOrbitMobs ? 30f : kCameraRotationAngle;
		// Angle grows at camAngle degrees per second; at 8.59 it reaches the 70° clamp after about
		// 8.1 s.
		float angle = stateTime * (cameraRotateLeft ? -camAngle : camAngle);
		if (Mathf.Abs(angle) > kMaxAngle) {
			angle = cameraRotateLeft ? -kMaxAngle : kMaxAngle;
		}
		// The ideal pose is rebuilt from scratch each frame, backing off along the unnormalized
		// view vector so zoom speed scales with the camera's distance at impact; the total angle
		// is then applied around hitPoint.
		Vector3 zoomTarget = startTarget - origViewDirNotNormalized * stateTime * zoomOutSpeedFactor;
		Vector3 oldPos = _transform.position;
		Quaternion oldRot = _transform.rotation;
		_transform.position = zoomTarget;
		_transform.RotateAround(hitPoint, rotationAxis, angle);
		Vector3 heightTarget = _transform.position + height * Vector3.up;
		// With cameraOrbitSpeed 0.25 and a 0.02 s step, the camera covers 10% of the gap per
		// frame.
		_transform.position = Vector3.Lerp(oldPos, heightTarget, 20 * cameraOrbitSpeed * deltaTime);
		Quaternion lookRot = Quaternion.LookRotation(viewTarget - _transform.position);
		float rotationFactor = kOrbitMobs ? 1f : Mathf.Lerp(0f, 1f, stateTime * kRotationSaturationDuration);
		_transform.rotation = Quaternion.Slerp(oldRot, lookRot, deltaTime * rotationFactor * rotationSpeedFactor);
	}

	void Pivot(float deltaTime, Vector3 viewTarget, float targetDistance, float height, float zoomOutSpeed, float rotationSpeed)
	{
		// Inertia mode backs away from cameraPositionWhenHit along the original view direction and
		// ignores the target's later motion; the other mode keeps the current bearing around
		// viewTarget, rescales it to targetDistance and sets the height to height ×
		// targetDistance.
		if (kUseInertiaPivot) {
			Vector3 pivotPos = cameraPositionWhenHit - originalViewDirection * targetDistance + height * Vector3.up;
			// Overrides the falloff set in WatchMovingTarget, keeping full follow speed.
			if (kJerkFromMobs) {
				pivotPositionSaturation = 1f;
			}
			_transform.position = Vector3.Lerp(_transform.position, pivotPos, deltaTime * zoomOutSpeed * pivotPositionSaturation);
		} else {
			Vector3 dif = _transform.position - viewTarget;
			float dist = dif.magnitude;
			Vector3 pivotPos = viewTarget + targetDistance / dist * dif;
			pivotPos = new Vector3(pivotPos.x, viewTarget.y + height * targetDistance, pivotPos.z);
			_transform.position = Vector3.Lerp(_transform.position, pivotPos, deltaTime * zoomOutSpeed);
		}
		Quaternion lookRot = Quaternion.LookRotation(viewTarget - _transform.position);
		_transform.rotation = Quaternion.Slerp(_transform.rotation, lookRot, deltaTime * rotationSpeed);
	}

	void ResetValues()
	{
		pivotPositionSaturation = 1;
		followVerticalBuffer = 1;
		stateTime = 0;
	}

	public void ReturnToPool()
	{
		// Cleared so the next Follow re-runs Initialize.
		isInitialized = false;
		if (_camera != null) {
			_camera.fieldOfView = originalFov;
		}
		_fov = originalFov;
		if (poolableObject != null && poolableObject.objectPool != null) {
			poolableObject.objectPool.Return(gameObject);
		}
		ChangeToState(State.Inactive);
		ResetValues();
	}

	public void StopWatching()
	{
		// Unsubscribing and nulling the target before pooling makes LateUpdate stop at its guard.
		targetArrowControls.OnArrowEvent -= OnArrowEvent;
		targetArrowControls = null;
		Go.killAllTweensWithTarget(this);
		ReturnToPool();
		// Clears the menu texture only when this rig was rendering to it.
		if (_camera != null && _camera.targetTexture != null) {
			IngameMenu.instance.SetArrowCameraTexture(null);
		}
	}

	void WatchMovingTarget(float deltaTime)
	{
		ArrowTarget arrowTarget = targetArrowControls.GetTarget();
		// Falls from 1 at the hit to 0.1 at 4 s, as 0.1 + 0.9 × (1 − 0.25t) clamped.
		pivotPositionSaturation = Mathf.Lerp(0.1f, 1f, 1 - 0.25f * stateTime);
		if (kOrbitMobs) {
			Orbit(hitPoint, arrowTarget.GetViewTargetPoint(targetArrowControls.ArrowTop), 0.025f, 6f, 20f);
		} else if (kUseParentPivot) {
			// Pull-back distance ramps from 0 to the target's end view distance over
			// pivotZoomOutDuration, then holds.
			float targetDistance = Mathf.Lerp(0f, arrowTarget.GetEndViewDistance(), stateTime / pivotZoomOutDuration);
			Vector3 dif = cameraPositionWhenHit - origViewDirNotNormalized * targetDistance + 0.01f * Vector3.up;
			_transform.localPosition = Vector3.Lerp(_transform.localPosition, dif, deltaTime * 5f * pivotZoomOutPosSmooth);
		} else if (kUseInertiaPivot) {
			Pivot(deltaTime, arrowTarget.GetViewTargetPoint(targetArrowControls.ArrowTop), Mathf.Lerp(0f, arrowTarget.GetEndViewDistance(), stateTime / pivotZoomOutDuration), 0.01f, pivotZoomOutPosSmooth, pivotRotationSmooth);
		} else {
			Pivot(deltaTime, arrowTarget.GetViewTargetPoint(targetArrowControls.ArrowTop), arrowTarget.GetEndViewDistance(), 0.1f, pivotZoomOutPosSmooth, 1f);
		}
	}
}
