/*
 * Models an infinite line, origin + t * direction, and intersects it with a cone, a plane or a
 * sphere. Each Intersect call overwrites the shared intersections, numIntersections and
 * intersectionType fields and returns whether the type is non-empty, so results must be read
 * before the next call. Entries past numIntersections keep values from earlier calls.
 * ClosestPointTo is built on the plane test.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

//http://www.flipcode.com/archives/3D_Cone_Intersection.shtml
public class Line
{
    /// <summary>
    /// SEGMENT and POINT hold two points and one point. RAY, from the cone test, holds a start
    /// point followed by the line direction instead of a second point.
    /// </summary>
    public enum EIntersectionType
    {
        IT_EMPTY, IT_SEGMENT, IT_RAY, IT_POINT
    };


    #region Members

    public Vector3 origin;
    public Vector3 direction;
    public Vector3[] intersections = new Vector3[3];
    public int numIntersections;
    public EIntersectionType intersectionType;
    private const float ZERO_TOLERANCE = 0.00001f;

    #endregion

    #region Lifecycle

    public Line(Vector3 _origin, Vector3 _direction)
    {
        origin = _origin;
        direction = _direction;
        numIntersections = 0;
    }

    #endregion

    #region Methods

    //http://www.flipcode.com/archives/3D_Cone_Intersection.shtml
    public bool Intersect(Cone cone)
    {
        // Points X on the cone satisfy (axis·(X−vertex))² = cos²·|X−vertex|², which matches the
        // half-angle only for a unit axis. Putting X = origin + u·direction gives a·u² + 2b·u + c
        // = 0 with the coefficients below.
        float dotDA = Vector3.Dot(cone.axis, direction);
        float powRV2 = cone.cosAngle * cone.cosAngle;

        Vector3 oMinusV = origin - cone.vertex;
        float dotAOMV = Vector3.Dot(cone.axis, oMinusV);
        float dotDOMV = Vector3.Dot(direction, oMinusV);
        float dotOMVOMV = Vector3.Dot(oMinusV, oMinusV);

        float a = dotDA * dotDA - powRV2;
        float b = dotDA * dotAOMV - powRV2 * dotDOMV;
        float c = dotAOMV * dotAOMV - powRV2 * dotOMVOMV;

        if (Mathf.Abs(a) >= ZERO_TOLERANCE)
        {
            // Discriminant of the half-b form, b² − a·c. Values between 0 and ZERO_TOLERANCE fall
            // to the single-root branch below.
            float bpc = b * b - c * a;
            if (bpc < 0.0f)
            {
                intersectionType = EIntersectionType.IT_EMPTY;
                numIntersections = 0;
            }
            else if (bpc > ZERO_TOLERANCE)
            {
                float u;
                float disc = Mathf.Sqrt(bpc);
                float invA = 1.0f / a;

                numIntersections = 0;
                u = (-b - disc) * invA;
                intersections[numIntersections] = origin + u * direction;
                oMinusV = intersections[numIntersections] - cone.vertex;
                float dot = Vector3.Dot(oMinusV, cone.axis);
                // The squared equation also holds on the mirrored cone behind the vertex; a
                // positive projection on the axis keeps only the side the axis points to.
                if (dot > 0.0f)
                {
                    numIntersections++;
                }

                u = (-b + disc) * invA;
                // Writing at numIntersections lets the second root overwrite a rejected first one.
                intersections[numIntersections] = origin + u * direction;
                oMinusV = intersections[numIntersections] - cone.vertex;
                dot = Vector3.Dot(oMinusV, cone.axis);
                if (dot > 0.0f)
                {
                    numIntersections++;
                }

                if (numIntersections == 2)
                {
                    intersectionType = EIntersectionType.IT_SEGMENT;
                }
                else if (numIntersections == 1)
                {
                    intersectionType = EIntersectionType.IT_RAY;
                    // Only one root lies on the proper side, so the result is stored as that point
                    // plus the line direction.
                    intersections[numIntersections++] = direction;
                }
                else
                {
                    intersectionType = EIntersectionType.IT_EMPTY;
                }

            }
            else
            {
                // Double root, u = −b/a.
                intersections[0] = origin - (b / a) * direction;
                oMinusV = intersections[0] - cone.vertex;
                if (Vector3.Dot(oMinusV, cone.axis) > 0.0f)
                {
                    intersectionType = EIntersectionType.IT_POINT;
                    numIntersections = 1;
                }
                else
                {
                    intersectionType = EIntersectionType.IT_EMPTY;
                    numIntersections = 0;
                }
            }
        }
        else if (Mathf.Abs(b) >= ZERO_TOLERANCE)
        {
            intersections[0] = origin - 0.5f * c / b * direction;
            oMinusV = intersections[0] - cone.vertex;
            float dot = Vector3.Dot(oMinusV, cone.axis);
            if (dot > 0.0f)
            {
                intersectionType = EIntersectionType.IT_RAY;
                numIntersections = 2;
                intersections[1] = direction;
            }
            else
            {
                intersectionType = EIntersectionType.IT_EMPTY;
                numIntersections = 0;
            }
        }
        else if (Mathf.Abs(c) >= ZERO_TOLERANCE)
        {
            intersectionType = EIntersectionType.IT_EMPTY;
            numIntersections = 0;
        }
        else
        {
            // All coefficients vanish, so the line runs along the cone through the vertex.
            intersectionType = EIntersectionType.IT_RAY;
            numIntersections = 2;
            intersections[0] = cone.vertex;
            intersections[1] = direction;
        }

        return !(intersectionType == EIntersectionType.IT_EMPTY);
    }

    //http://stackoverflow.com/questions/5666222/3d-line-plane-intersection
    public bool Intersect(TKPlane plane)
    {

        // Solves normal·(origin + t·direction − point) = 0 for t. For example, plane point
        // (0,5,0), normal (0,1,0), a zero origin and direction (0,2,0) give r = 2, t = 2.5 and the
        // point (0,5,0). A near-zero r means the line is parallel to the plane.
        float r = Vector3.Dot(plane.normal, direction);
        if (Mathf.Abs(r) >= ZERO_TOLERANCE)
        {
            numIntersections = 1;
            intersectionType = EIntersectionType.IT_POINT;
            intersections[0] = this.LinePoint(Vector3.Dot(plane.normal, (plane.point - origin)) / r);
        }
        else
        {
            numIntersections = 0;
            intersectionType = EIntersectionType.IT_EMPTY;
            Debug.Log("no intersection with plane, line direction: " + direction + " plane normal: " + plane.normal);
        }

        return !(intersectionType == EIntersectionType.IT_EMPTY);
    }
    
    public Vector3 ClosestPointTo(Vector3 point)
    {
    	// A plane through point, with the line direction as its normal, crosses the line at the
    	// foot of the perpendicular. For example, a zero origin, direction (1,0,0) and point
    	// (3,4,0) give (3,0,0). The test fails only for a near-zero direction, and then origin is
    	// returned.
    	if (Intersect (new TKPlane(point, this.direction)))
    	{
    		if (numIntersections == 1)
    			return intersections[0]; // 0 or 1 intersections possible for an infinite line
    	}
    	// should not happen
    	return this.origin;
    }
    
    //http://www.siggraph.org/education/materials/HyperGraph/raytrace/rtinter1.htm
    public bool Intersect(Sphere sphere)
    {
        // Quadratic a·t² + b·t + c with a = |direction|², b = 2·direction·(origin − center) and c
        // = |origin − center|² − radius². For example, origin (0,0,−5), direction (0,0,1) and a
        // unit sphere at zero give a 1, b −10, c 24 and discriminant 4. Then t = 6 puts (0,0,1) in
        // slot 0, and t = 4 puts (0,0,−1) in slot 1.
        float a = square(this.direction.x) + square(this.direction.y) + square(this.direction.z);
        float b = 2.0f * Vector3.Dot(this.direction, this.origin - sphere.center);
        float c = square(sphere.center.x) + square(sphere.center.y) + square(sphere.center.z) +
                    square(this.origin.x) + square(this.origin.y) + square(this.origin.z) -
                    2.0f * Vector3.Dot(this.origin, sphere.center) - square(sphere.radius);
        float i = b * b - 4.0f * a * c;

        if (i < 0)
        {
            numIntersections = 0;
            intersectionType = EIntersectionType.IT_EMPTY;
        }
        else if (i == 0)
        {
            // A tangent is reported only when the float discriminant is exactly zero.
            numIntersections = 1;
            intersectionType = EIntersectionType.IT_POINT;
            intersections[0] = LinePoint(-b / (2.0f * a));
        }
        else if (i > 0)
        {
            numIntersections = 2;
            intersectionType = EIntersectionType.IT_SEGMENT;
            float disc = Mathf.Sqrt(square(b) - 4.0f * a * c);
            intersections[0] = LinePoint((-b + disc) / (2.0f * a));
            intersections[1] = LinePoint((-b - disc) / (2.0f * a));
        }

        return !(intersectionType == EIntersectionType.IT_EMPTY);
    }

    /// <summary>
    /// t counts multiples of direction, so it equals distance only for a unit direction.
    /// </summary>
    public Vector3 LinePoint(float t)
    {
        return origin + t * direction;
    }

    private float square(float x)
    {
        return x * x;
    }

    #endregion
}
