/*
 * The player's archer registers itself as the static instance and uses the "AllyArrow" prefab and
 * the child "Bow". On deploy it sets up the bow before it loads a fresh arrow.
 */
using UnityEngine;

public class ArcherPlayer : Archer
{
	public static ArcherPlayer instance;
	
	public GameObject bowGO { get; private set; }
	
	protected override void Awake()
	{
		instance = this;
		
		isPlayer = true;
		base.Awake();
		
		arrowPrefab = Resources.Load( "AllyArrow" ) as GameObject;
		
		useSmokeTrail = false;
		
		bowGO = transform.Find( "Bow" ).gameObject;
	}
	
	protected override void Initialize()
	{
		base.Initialize();
		
		bowGO.GetComponent<BowControls>().Initialize();
		
		UseAndLoadStandardArrowType();
	}
	
	public void ResetStage()
	{
		UseAndLoadStandardArrowType();
	}
	
	public override void Undeploy()
	{
		base.Undeploy();
		
		bowGO.GetComponent<BowControls>().Undeploy();
	}
}
