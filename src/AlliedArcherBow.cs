/*
 * Bends the bow and draws its string to follow the arrow hand. Initialize picks the right- or
 * left-handed bow. Every LateUpdate samples the bend clip at a time set by the hand's distance and
 * then sets the three string points. Draw, Shoot, OnUndrawn and Reset only switch isDrawingBow and
 * play sounds. SetArrowHandTransform must be called before drawing, because the pose reads that
 * hand.
 */
using UnityEngine;

public class AlliedArcherBow : MonoBehaviour
{
	public float kBowBendFactor = 0.2f;

	private BowEndData bowEndData;
	private LineRenderer stringRenderer;
	private SoundSource drawSound;
	private SoundSource releaseSound;
	private Animation bowBendAnimation;
	private AnimationState bowBendAnimationState;
	private Transform arrowHandTransform;
	private bool isDrawingBow = false;

	private void Awake()
	{
		bowEndData = gameObject.GetComponent<BowEndData>();
		stringRenderer = GetComponent<LineRenderer>();
		drawSound = transform.Find("DrawSound").GetComponent<SoundSource>();
		releaseSound = transform.Find("ReleaseSound").GetComponent<SoundSource>();
	}
	
	public void Draw()
	{
		isDrawingBow = true;
		
		drawSound.Play();
	}
	
	public void Initialize( bool isRightHanded )
	{
		var bowToInit = transform.Find( isRightHanded ? "Bow" : "BowLeft" ).gameObject;
		var bowToDispose = transform.Find( isRightHanded ? "BowLeft" : "Bow" ).gameObject;

		bowToInit.SetActive( true );
		bowToDispose.SetActive( false );

		bowBendAnimation = bowToInit.GetComponent<Animation>();
		bowBendAnimation.wrapMode = WrapMode.Loop;
		
		bowBendAnimationState = bowBendAnimation["Take 001"];
		bowBendAnimationState.wrapMode = WrapMode.Loop;
		// The state stays disabled so the clip never plays on its own; UpdateBow poses the bow by
		// sampling it.
		bowBendAnimationState.enabled = false;
		
		bowEndData.InitializeWithBow( bowToInit );
	}
	
	void LateUpdate()
	{
		// Nothing runs until Initialize has chosen a bow.
		if ( bowBendAnimation != null )
		{
			UpdateBow();
			UpdateBowString();
		}
	}
	
	public void OnUndrawn()
	{
		isDrawingBow = false;
	}
	
	public void Reset()
	{
		isDrawingBow = false;
	}
	
	public void SetArrowHandTransform( Transform arrowHandAttach )
	{
		arrowHandTransform = arrowHandAttach;
	}
	
	public void Shoot()
	{
		isDrawingBow = false;
		
		releaseSound.Play();
	}
	
	private void UpdateBow()
	{
		if ( isDrawingBow )
		{
			// With the default factor of 0.2, a hand 2.5 units from the bow gives a time of 0.5.
			// From 4.95 units on, the time stays at 0.99, just short of 1, where the looping clip
			// would wrap back to its start.
			float distArrowHandToBow = ( arrowHandTransform.position - transform.position ).magnitude;
			
			// Use normalized time to sample the correct keyframe in the animation for this archer to draw
			bowBendAnimationState.normalizedTime = Mathf.Min( 0.99f, kBowBendFactor * distArrowHandToBow );
		}
		else
		{
			// When the bow is unloaded set the normalized time to 0 to reset the bow to unloaded pose
			bowBendAnimationState.normalizedTime = 0;
		}
		
		// Sample the animation to update the bow
		bowBendAnimationState.enabled = true;
		bowBendAnimation.Sample();
		bowBendAnimationState.enabled = false;
	}
	
	private void UpdateBowString()
	{
		// The line renderer uses three points: the left tip, the middle and the right tip. When
		// the bow is not drawn, the middle point sits halfway between the tips.
		stringRenderer.SetPosition( 0, bowEndData.stringLeftAttach.position );
		
		if ( isDrawingBow )
			stringRenderer.SetPosition( 1, arrowHandTransform.position );
		else
			stringRenderer.SetPosition( 1, 0.5f * ( bowEndData.stringLeftAttach.position + bowEndData.stringRightAttach.position ) );
		
		stringRenderer.SetPosition( 2, bowEndData.stringRightAttach.position );
	}
}
