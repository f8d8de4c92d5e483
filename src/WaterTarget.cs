/*
 * A water target. Arrows that hit it score nothing and are not shown stuck. It reports no
 * movement, so base velocity tracking stays at zero. The camera watches the arrow tip for one
 * second, zooming out at speed 4.
 */
using UnityEngine;

public class WaterTarget : ArrowTarget {

	public override float GetStartViewDistance() {
		return 0.4f;
	}

	public override float GetEndViewDistance() {
		return 10f;
	}

	public override HitSoundType GetMaterialType()
	{
		return ArrowTarget.HitSoundType.Water;
	}

	public override Vector3 GetViewTargetPoint (Vector3 arrowTop)
	{
		return arrowTop;
	}

	public override float GetZoomOutSpeed() {
		return 4f;
	}

	/// <summary>
	/// Being ground makes the base class skip velocity sampling and report zero velocity.
	/// </summary>
	public override bool IsGround() {
		return true;
	}

    public override bool IsMoving()
	{
		return false;
	}

	public override bool IsTargetForScoring()
	{
		return false;
	}

	public override bool KeepWatching(float timeSinceHit) {
		return timeSinceHit < 1f;
	}

	public override bool OnDirectArrowHit(RaycastHit raycastHit, float arrowSpeed, Vector3 arrowDirection, Archer archer, out int score) {
		score = 0;
        return false;
	}

	public override bool ShouldShowStuck() {
		return false;
    }
}
