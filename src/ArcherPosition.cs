/*
 * Places an archer at this spot and drives its camera view. On Awake it puts the first child
 * Archer 1.4 units below this transform, with the same rotation, and deploys it here. The state
 * field tracks whether the player view is zoomed in, and isViewCentered tracks whether the menu
 * has centered the view, so centering and restoring move the camera only when needed. A computer
 * archer is switched off when the player takes control.
 */
using UnityEngine;

public class ArcherPosition : MonoBehaviour
{
	public float maximumRadius = 96.6f;
	public float farRadius = 76.64f;
	public float midRadius = 58.85f;
	public float nearRadius = 23.29f;

	private Transform ownTransform;
	private Transform viewPointTransform;
	private bool isViewCentered = false;
	private EState state;

	public Archer archer { get; set; }
	public ViewControls viewControls { get; private set; }

	public void ActivatePlayerControls()
	{
		var cArcher = archer as ComputerArcher;
		if ( cArcher != null )
		{
			cArcher.Deactivate();
		}
		state = EState.ZoomedIn;
		viewControls.ActivatePlayerControl();
		isViewCentered = false;
	}
	
	private void Awake()
	{
		// Returns early if setup has already run, so a repeated call does not deploy the archer
		// again.
		if ( ownTransform != null ) return;
		
		ownTransform = transform;
		viewPointTransform = transform.Find( "ArcherViewPoint" );
		if ( viewPointTransform != null ) viewControls = viewPointTransform.GetComponent<ViewControls>();
		
		var firstArcher = GetComponentInChildren<Archer>();
		var archerObj = firstArcher.gameObject;
		var positionTransform = GetComponent<Transform>();
		
		// Position the model to the floor
		var offset = new Vector3( 0, -1.4f, 0 );
		archerObj.transform.position = positionTransform.position + offset;
		archerObj.transform.rotation = positionTransform.rotation;
		
		// Update the active state
		firstArcher.gameObject.SetActive( true );
		
		// The archer is responsible for loading itself to this position
		firstArcher.DeployAt( this );
	}
	
	public void CenterViewForMenu( System.Action onComplete )
	{
		// If the view is already centered, only the callback runs and the camera does not move
		// again.
		if ( isViewCentered ) 
		{
			if ( onComplete != null ) onComplete();
		} 
		else
		{
			isViewCentered = true;
			viewControls.CenterViewForMenu( onComplete );
		}
	}

	public void ExitPlayerPerspective()
	{
		if ( state == EState.ZoomedIn )
		{
			viewControls.DeactivatePlayerControl();
		}
		isViewCentered = false;
		state = EState.Idle;
		ReturnToStartPosition( null, false );
	}

	public void ReturnToStartPosition( System.Action onComplete = null, bool withAnimation = true )
	{
		isViewCentered = false;
		viewControls.ReturnToOriginalView( onComplete, withAnimation );
	}
	
	public void RestoreViewAfterMenu( System.Action onComplete )
	{
		if ( state != EState.ZoomedIn && onComplete != null ) {
			onComplete();
			onComplete = null;
		}
		if ( isViewCentered )
		{
			isViewCentered = false;
			viewControls.RestoreViewAfterMenu( onComplete );
		}
		else if ( onComplete != null )
		{
			onComplete();
		}
	}
	
	/// <summary>
	/// Snaps the view back without animation, stops a computer archer and removes its arrow. It
	/// then runs onComplete at once and returns a duration of 0.
	/// </summary>
	public float ZoomIn( System.Action onComplete = null, float duration = -1 )
	{
		ReturnToStartPosition( null, false );
		
		var cArcher = archer as ComputerArcher;
		if ( cArcher != null )
		{
			cArcher.enabled = false;
			cArcher.UnloadArrow();
		}
		
		if ( onComplete != null ) onComplete();
		
		state = EState.ZoomedIn;
		
		return 0;
	}

	public enum EState
	{
		Idle,
		ZoomingIn,
		ZoomedIn,
		ZoomingOut,
	}
}
