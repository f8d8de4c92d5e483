/*
 * Manages one archer's arrows and stage score. DeployAt parents the archer under an ArcherPosition
 * and calls Initialize. LoadArrow creates the single loaded arrow, and OnShoot moves it to
 * shotArrowControls, listens for its StopWatching event and raises OnArcherShoot. Player archers
 * reload straight after shooting; other archers leave loading to their own code.
 */
using System;
using UnityEngine;

public class Archer : MonoBehaviour
{
	public delegate void ArcherShootEventHandler( ArrowControls arrowControls );
	public delegate void ArcherStopWatchingArrowHandler( );
	public delegate void ArcherArrowCamReturnedHandler( );
	public event ArcherShootEventHandler OnArcherShoot;
	public event ArcherStopWatchingArrowHandler OnStopWatchingArrow;
	public event ArcherArrowCamReturnedHandler OnArcherArrowCameraReturned;
	
	public bool isPlayer { get; protected set; }
	public bool useSmokeTrail { get; set; }
	public bool hasArrows { get; set; }
	public ArcherPosition archerPosition { get; private set; }
	public GameObject arrowPrefab { get; protected set; }
	public int stageScore { get; protected set; }
	public ArrowControls loadedArrowControls { get; private set; }
	public Transform loadedArrowTransform { get; private set; }
	public ArrowControls shotArrowControls { get; protected set; }
	
	protected Color arrowColor = Color.white;
	
	protected virtual void Awake()
	{
	}
	
	/// <summary>
	/// Sets the parent and the two-way link before Initialize runs, so the archer already sits
	/// under the position's transform when setup begins.
	/// </summary>
	public void DeployAt( ArcherPosition archerPosition )
	{
		this.archerPosition = archerPosition;
		transform.parent = archerPosition.transform;
		archerPosition.archer = this;
		
		Initialize();
	}
	
	public void DestroyArrow()
	{
		if ( null == loadedArrowControls ) return;
		
		loadedArrowControls.OnArrowEvent -= OnArrowEvent;

		UnityEngine.Object.Destroy( loadedArrowControls.gameObject );
		
		loadedArrowControls = null;
		loadedArrowTransform = null;
	}
	
	protected virtual void Initialize()
	{
		enabled = true;
		hasArrows = true;
	}
	
	public bool IsStartingPosition()
	{
		return archerPosition.viewControls.IsStartingPosition();
	}
	
	public virtual void LoadArrow()
	{
		// Only one loaded arrow can exist; a call while an arrow is loaded does nothing.
		if ( loadedArrowControls != null ) return;
		
		var arrowObj = ( GameObject ) GameObject.Instantiate( arrowPrefab, Vector3.zero, Quaternion.identity );
		
		loadedArrowControls = arrowObj.GetComponent<ArrowControls>();
		loadedArrowControls.Init( this, arrowColor );
		loadedArrowTransform = arrowObj.transform;
		
		if ( isPlayer )
		{
			// Player arrows get their own name and the PlayerBow layer on the whole hierarchy, while other
			// arrows are named after this archer. The instance ID in each name keeps the names
			// unique.
			loadedArrowControls.name = "UserArrow " + loadedArrowControls.gameObject.GetInstanceID();
			loadedArrowControls.gameObject.SetLayerRecursively( ( int ) Layers.Layer.PlayerBow );
		}
		else
		{
			loadedArrowControls.name = "Arrow " + name + "  " + loadedArrowControls.gameObject.GetInstanceID();
		}
	}

	public void Move( Vector3 change ) {
		archerPosition.transform.position += change;
	}

	public virtual void OnArrowCameraReturned()
	{
		if ( OnArcherArrowCameraReturned != null ) OnArcherArrowCameraReturned();
	}
	
	protected virtual void OnArrowEvent( ArrowControls sender, ArrowControls.ArrowEvent _event )
	{
		if ( _event.Type == ArrowControls.ArrowEvent.EType.StopWatching )
		{
			if ( OnStopWatchingArrow != null ) OnStopWatchingArrow();
			
			// Once the camera stops watching, the archer drops the shot arrow and ignores its
			// later events.
			shotArrowControls.OnArrowEvent -= OnArrowEvent;
			shotArrowControls = null;
		}
	}
	
	public virtual void OnShoot()
	{
		// An earlier arrow still in flight is unsubscribed, so its later events no longer reach
		// this archer.
		if ( shotArrowControls )
		{
			shotArrowControls.OnArrowEvent -= OnArrowEvent;
		}
		
		shotArrowControls = loadedArrowControls;
		shotArrowControls.OnArrowEvent += OnArrowEvent;
		
		// This is cleared before reloading, because LoadArrow returns early while an arrow is
		// loaded.
		loadedArrowControls = null;

		if ( OnArcherShoot != null ) OnArcherShoot( shotArrowControls );
			
		if ( isPlayer ) {
			LoadArrow();
		}
	}
	
	public void ResetStageScore()
	{
		stageScore = 0;
	}
	
	public void ScoreHit( int score )
	{
		stageScore += score;
	}
	
	public virtual void Undeploy()
	{
		DestroyArrow();
	}
	
	public void UseAndLoadStandardArrowType()
	{
		DestroyArrow();
		LoadArrow();
	}
}
