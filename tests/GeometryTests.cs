/*
 * Checks Line's intersections with a plane, a sphere and a cone by reading what Intersect leaves
 * on the line: intersectionType, numIntersections and the intersections array.
 */
using UnityEngine;
using Xunit;

// The line intersections with a plane, a sphere and a cone (one method each), hit and miss.
public class GeometryTests
{
	static void Near(Vector3 expected, Vector3 actual) =>
		Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", got " + actual);

	[Fact]
	public void LineMeetsAPlaneAtOnePointMissesAParallelOneAndFindsTheClosestPoint()
	{
		// The line starts at (1, 2, 0) and runs along +z, so it meets the plane z = 5 at (1, 2,
		// 5).
		var line = new Line(new Vector3(1, 2, 0), new Vector3(0, 0, 2));

		Assert.True(line.Intersect(new TKPlane(new Vector3(7, 7, 5), new Vector3(0, 0, -1))));
		Assert.Equal(Line.EIntersectionType.IT_POINT, line.intersectionType);
		Near(new Vector3(1, 2, 5), line.intersections[0]);

		// The direction has no y part, so the line runs parallel to the plane y = 5 and no point
		// is found.
		Assert.False(line.Intersect(new TKPlane(new Vector3(0, 5, 0), Vector3.up)));
		Assert.Equal(0, line.numIntersections);

		// Projecting (4, 6, 3) onto the line keeps only its z, giving (1, 2, 3), although the
		// direction's length is 2.
		Near(new Vector3(1, 2, 3), line.ClosestPointTo(new Vector3(4, 6, 3)));
	}

	[Fact]
	public void LineCrossesASphereTwiceTouchesItOnceOrMissesIt()
	{
		var sphere = new Sphere(new Vector3(0, 0, 0), 2);

		var through = new Line(new Vector3(-10, 0, 0), Vector3.right);
		Assert.True(through.Intersect(sphere));
		Assert.Equal(Line.EIntersectionType.IT_SEGMENT, through.intersectionType);
		Near(new Vector3(2, 0, 0), through.intersections[0]);
		// Along the x axis the two points come out at +2 first, then -2.
		Near(new Vector3(-2, 0, 0), through.intersections[1]);

		// A height of 2 equals the radius, so the line only grazes the top of the sphere.
		var tangent = new Line(new Vector3(-10, 2, 0), Vector3.right);
		Assert.True(tangent.Intersect(sphere));
		Assert.Equal(Line.EIntersectionType.IT_POINT, tangent.intersectionType);
		Near(new Vector3(0, 2, 0), tangent.intersections[0]);

		Assert.False(new Line(new Vector3(-10, 3, 0), Vector3.right).Intersect(sphere));
	}

	[Fact]
	public void LineCrossesTheConesOpeningButNotItsMirrorBehindTheVertex()
	{
		// With a half-angle of π/4 the cone's radius equals the height above the vertex, so at y =
		// 2 it is met at x = ±2.
		var cone = new Cone(Vector3.zero, Vector3.up, Mathf.PI / 4);

		var above = new Line(new Vector3(-5, 2, 0), Vector3.right);
		Assert.True(above.Intersect(cone));
		Assert.Equal(Line.EIntersectionType.IT_SEGMENT, above.intersectionType);
		Assert.Equal(2, above.numIntersections);
		Near(new Vector3(2, 2, 0), above.intersections[0]);
		Near(new Vector3(-2, 2, 0), above.intersections[1]);

		var below = new Line(new Vector3(-5, -2, 0), Vector3.right);
		// At y = -2 the line would cross the mirrored cone below the vertex, which doesn't count
		// as a hit.
		Assert.False(below.Intersect(cone));
		Assert.Equal(0, below.numIntersections);
	}
}
