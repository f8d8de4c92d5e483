/*
 * Turns the character's head toward an arrow target through the Animator's look-at IK, and passes
 * named animation events on to callbacks. Setting arrowTarget tweens weight to 1 or 0 with GoKit,
 * and OnAnimatorIK eases the look point toward the target on each IK pass. SetCallbacks must run
 * before any event fires, because the relay methods call their callbacks without a check.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorWrapper : MonoBehaviour {
	private const float kHeadTurnSpeed = 20f;
	private const float kWeightChangeDuration = 0.1f;

	private ArrowTarget _arrowTarget = null;
	private GoTween weightTween = null;
	private Animator animator;
	private Vector3 oldTargetPos;
	private Vector3 currentLookPoint;
	private Action onGrabbedArrow;
	private Action onPulledUpArrow;
	private Action onArrowLoaded;
	private Action onShowMenu;
	private Action onPlaySoundbite;

	public float weight { get; set; }
	public ArrowTarget arrowTarget {
		get { return _arrowTarget; }
		set {
			if ( _arrowTarget == null ) {
				// When there was no target before, the look point starts one unit straight ahead,
				// so the head turns from forward rather than from an old point.
				currentLookPoint = transform.position + transform.forward;
			}
			_arrowTarget = value;
			// Stopping the running tween keeps two tweens from driving weight at once.
			if ( weightTween != null ) weightTween.destroy();
			var to = _arrowTarget == null ? 0 : 1;
			weightTween = Go.to( this, kWeightChangeDuration,
				new GoTweenConfig()
					.floatProp( "weight", to, false )
					.onComplete( ( t ) => { weightTween = null; } ) );
		}
	}

	void Awake() {
		animator = GetComponent<Animator>();
	}

	void OnAnimatorIK() {
		if ( weight != 0 ) {
			animator.SetLookAtWeight( weight, 0.2f, 1.0f );
			if ( arrowTarget != null ) {
				// After the target is cleared, oldTargetPos keeps the last point, so the head
				// eases out while still facing it.
				oldTargetPos = arrowTarget.GetTargetPoint();
			}
			currentLookPoint = Vector3.Lerp( currentLookPoint, oldTargetPos, Time.deltaTime * kHeadTurnSpeed );
			animator.SetLookAtPosition( currentLookPoint );
		} else {
			animator.SetLookAtWeight( 0 );
		}
	}

	void OnArrowLoaded() { onArrowLoaded(); }
	void OnGrabArrowFromQuiver() { onGrabbedArrow(); }
	void OnPulledUpArrow() { onPulledUpArrow(); }
	void PlaySoundbite() { onPlaySoundbite(); }

	public void SetCallbacks( Action onGrabbedArrow, Action onPulledUpArrow, Action onArrowLoaded, Action onShowMenu, Action onPlaySoundBite ) {
		this.onGrabbedArrow = onGrabbedArrow;
		this.onPulledUpArrow = onPulledUpArrow;
		this.onArrowLoaded = onArrowLoaded;
		this.onShowMenu = onShowMenu;
		onPlaySoundbite = onPlaySoundBite;
	}

	void ShowMenu() { onShowMenu(); }
}
