/*
 * Center and radius of a sphere tested by Line.Intersect(Sphere).
 */
using UnityEngine;

public class Sphere
{
    public Vector3 center;
    public float radius;

    public Sphere(Vector3 _center, float _radius)
    {
        center = _center;
        radius = _radius;
    }
}
