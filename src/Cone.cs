/*
 * Holds a cone's apex, axis and half-angle in radians, with the cosine cached at construction.
 */
using UnityEngine;

//http://www.flipcode.com/archives/3D_Cone_Intersection.shtml
public class Cone
{
	public Vector3 vertex;
	public Vector3 axis;
	public float angle;
	public float cosAngle;

	public Cone (Vector3 _vertex, Vector3 _axis, float _angle)
	{
		vertex = _vertex;
		axis = _axis;
		angle = _angle;
		cosAngle = Mathf.Cos(angle);
	}
}
