/*
 * Computes bow aim for an arrow under the level's gravity with no drag: a closed-form launch
 * angle, a launch direction, horizontal flight time, a lead point for a moving target and a wind
 * correction. The moving-target methods chain the static ones: PredictTargetPos iterates flight
 * time against a constant-velocity extrapolation, ComputeDirectionForStaticTarget aims at the
 * result, and the wind variant then yaws that aim. An unreachable target shows up as 1000 from the
 * angle method and as Vector3.zero from the direction methods.
 */
using UnityEngine;
public class Ballistics
{
	public static float ComputeVerticalShootAngleInRad(Vector3 shooter, Vector3 target, float initialSpeed)
	{
		Vector3 dto = target - shooter;
		Vector3 horizontalVector = MiscUtilities.GetHorizontalComponent(dto);
		float dxz = horizontalVector.magnitude;
		float dy = target.y - shooter.y;
		float v0 = initialSpeed;
		float psi = Singletons.levelsManager.Gravity();
		// Discriminant of tan θ = (v² ± √(v⁴ − g(g·x² + 2y·v²))) / (g·x); a negative value means
		// the speed cannot reach the target.
		float delta = Mathf.Pow(v0, 4f) - psi * (psi * dxz * dxz + 2f * dy * v0 * v0);
		if (delta < 0f) {
			return 1000f;
		} else {
			float sqrtDelta = Mathf.Sqrt(delta);
			float res1 = Mathf.Atan((v0 * v0 + sqrtDelta) / (psi * dxz));
			float res2 = Mathf.Atan((v0 * v0 - sqrtDelta) / (psi * dxz));
			// The flatter of the two solutions wins: v0 10, psi 10, dxz 5, dy 0 give delta 7500
			// and angles of about 75° and 15°, so about 0.262 rad is returned.
			float res = Mathf.Abs(res1) < Mathf.Abs(res2) ? res1 : res2;
			return res;
		}
	}

	public static float flightTimeFromTo(Vector3 ownPosition, Vector3 targetPosition, float releaseSpeed)
	{
		Vector3 direction = ComputeDirectionForStaticTarget(ownPosition, targetPosition, releaseSpeed);
		// An unreachable target reports 0 flight time.
		if (direction == Vector3.zero) {
			return 0f;
		}
		Vector3 directionHorizontalComponent = MiscUtilities.GetHorizontalComponent(direction);
		float angle = Vector3.Angle(direction, directionHorizontalComponent);
		// Horizontal distance over horizontal speed, using the angle between the shot and its
		// flattened copy.
		float horizontalSpeed = releaseSpeed * Mathf.Cos(Mathf.Deg2Rad * angle);
		return MiscUtilities.GetHorizontalComponent(targetPosition - ownPosition).magnitude / horizontalSpeed;
	}

	public static Vector3 TargetPositionAtTime(float time, Vector3 currentTargetPosition, Vector3 targetVelocity)
	{
		return currentTargetPosition + targetVelocity * time;
	}

	public static Vector3 PredictTargetPos(Vector3 ownPosition, Vector3 currentTargetPosition, Vector3 previousTargetPosition, float releaseSpeed, float diffTime)
	{
		// Velocity from two samples diffTime apart, assumed constant.
		Vector3 targetVelocity = (1f / diffTime) * (currentTargetPosition - previousTargetPosition);
		float flightTime = 0f;
		float estFlightTime = 0f;
		Vector3 targetPosition;
		int numLoops = 0;
		// Fixed-point iteration alternates flight time and the target's position at that time
		// until two estimates agree within 0.00001 s or 100 passes run.
		do {
			flightTime = flightTimeFromTo(ownPosition, TargetPositionAtTime(estFlightTime, currentTargetPosition, targetVelocity), releaseSpeed);
			targetPosition = TargetPositionAtTime(flightTime, currentTargetPosition, targetVelocity);
			estFlightTime = flightTimeFromTo(ownPosition, targetPosition, releaseSpeed);
			numLoops++;
		} while (Mathf.Abs(flightTime - estFlightTime) > 0.00001f && numLoops < 100);
		return targetPosition;
	}

	public static Vector3 ComputeDirectionForStaticTarget(Vector3 ownPosition, Vector3 targetPos, float releaseSpeed)
	{
		float angle = ComputeVerticalShootAngleInRad(ownPosition, targetPos, releaseSpeed);
		if (angle == 1000f) {
			return Vector3.zero;
		} else {
			Vector3 horizontalVec = MiscUtilities.GetHorizontalComponent(targetPos - ownPosition);
			// Axis perpendicular to the horizontal aim; rotating the flat vector by a positive
			// angle about it tilts the shot upward.
			Vector3 axis = Vector3.Cross(horizontalVec, Vector3.up).normalized;
			return (Quaternion.AngleAxis(Mathf.Rad2Deg * angle, axis) * horizontalVec).normalized;
		}
	}

	public static Vector3 ComputeDirectionForMovingTarget(Vector3 ownPosition, Vector3 currentTargetPosition, Vector3 previousTargetPosition, float releaseSpeed, float diffTime)
	{
		return ComputeDirectionForStaticTarget(ownPosition, PredictTargetPos(ownPosition, currentTargetPosition, previousTargetPosition, releaseSpeed, diffTime), releaseSpeed);
	}

	public static float ComputeDuration(Vector3 ownPos, Vector3 targetPos, Vector3 direction, float releaseSpeed)
	{
		Vector3 h_ownPos = MiscUtilities.GetHorizontalComponent(ownPos);
		Vector3 h_targetPos = MiscUtilities.GetHorizontalComponent(targetPos);
		Vector3 h_direction = MiscUtilities.GetHorizontalComponent(direction);
		// Uses only the horizontal part of the direction, giving the same distance-over-speed time
		// as flightTimeFromTo.
		return ((h_targetPos - h_ownPos).magnitude) / (releaseSpeed * h_direction.magnitude);
	}

	public static Vector3 ComputeDirectionForMovingTargetWithWind(Vector3 ownPosition, Vector3 currentTargetPosition, Vector3 previousTargetPosition, float releaseSpeed, float diffTime, Vector3 wind)
	{
		Vector3 predictedTargetPosition = PredictTargetPos(ownPosition, currentTargetPosition, previousTargetPosition, releaseSpeed, diffTime);
		Vector3 forward = ComputeDirectionForStaticTarget(ownPosition, predictedTargetPosition, releaseSpeed);
		if (forward == Vector3.zero) {
			return forward;
		}
		float time = ComputeDuration(ownPosition, predictedTargetPosition, forward, releaseSpeed);
		// Drift the wind adds over the flight time, with wind held constant.
		Vector3 windDisplacement = time * wind;
		Vector3 viewTarget_ownPosition = predictedTargetPosition - ownPosition;
		//the next line is the arrow's h-path, taking into account tgt position & wind
		Vector3 x_path = viewTarget_ownPosition + windDisplacement;
		float a = Mathf.Abs(Vector3.Angle(viewTarget_ownPosition, x_path));
		// Vector3.Angle is unsigned, so the y of the cross product tells which side the drift
		// falls on and sets the sign.
		float signedAngle = Vector3.Cross(viewTarget_ownPosition, x_path).y < 0f ? a : -a;
		//the arrow should be turned away from that path, against the wind
		Quaternion rot = Quaternion.AngleAxis(signedAngle, Vector3.up);
		return rot * forward;
	}
}
