/*
 * A plane given by a point on it and a normal; Line's plane test accepts non-unit normals.
 */
using UnityEngine;

//http://stackoverflow.com/questions/5666222/3d-line-plane-intersection
public class TKPlane
{
	public Vector3 point;
	public Vector3 normal;

	public TKPlane (Vector3 _point, Vector3 _normal)
	{
		point = _point;
		normal = _normal;
	}
}
