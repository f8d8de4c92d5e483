/*
 * Bundles an explosion force, the Archer it belongs to, and the explosion position into one object
 * with settable properties.
 */
using UnityEngine;


public class DetonatorInfo
{
	public DetonatorInfo ( float force , Archer archer , Vector3 explosionPosition )
	{
		this.force = force ;
		this.archer = archer ;
		this.explosionPosition = explosionPosition ;
	}

	public Archer	archer
	{
		get ; set ;
	}

	public float	force
	{
		get ; set ;
	}

	public Vector3	explosionPosition
	{
		get ; set ;
	}
}
