/*
 * Checks three physics scripts in a fresh test world, each driven by stepping the engine.
 * PhysicsToggler removes a door's hinge and body and rebuilds them with their settings, reporting
 * each change through its four callbacks. SetCenterOfMass moves a body's centre and logs the old
 * one. HitGroundDetector raises a water or terrain event with the point where the arrow touched
 * that trigger's bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The physics scripts: PhysicsToggler with its rigidbody and joint data, SetCenterOfMass and the
// hit-ground detector's trigger events.
public class PhysicsTests
{
	[Fact]
	public void PhysicsTogglerRemovesAndRestoresBodyAndHingeWithTheirSettingsAndCallsBackOncePerChange()
	{
		TestWorld.Fresh();
		Rigidbody frame = TestWorld.Place<Rigidbody>("DoorFrame");
		var door = new GameObject("Door");
		Rigidbody body = door.AddComponent<Rigidbody>();
		body.mass = 3; body.drag = 0.5f; body.angularDrag = 0.2f; body.isKinematic = true;
		HingeJoint hinge = door.AddComponent<HingeJoint>();
		hinge.connectedBody = frame; hinge.axis = Vector3.up; hinge.anchor = new Vector3(0.5f, 0, 0);
		hinge.useLimits = true; hinge.limits = new JointLimits { min = -30, max = 90 };
		hinge.useSpring = true; hinge.spring = new JointSpring { spring = 10, damper = 2 };
		PhysicsToggler toggler = door.AddComponent<PhysicsToggler>();
		var calls = new List<string>();
		toggler.OnJointsEnabled = t => calls.Add("joints on");
		toggler.OnJointsDisabled = t => calls.Add("joints off");
		toggler.OnRigidbodiesEnabled = t => calls.Add("bodies on");
		toggler.OnRigidbodiesDisabled = t => calls.Add("bodies off");

		toggler.DisableRigidbodies();   // the hinge needs the body: it waits for the joints
		Engine.Step();
		Assert.Same(body, door.GetComponent<Rigidbody>());
		// Nothing was removed, so no callback fired.
		Assert.Empty(calls);
		toggler.DisableJoints();
		Engine.Step();
		Assert.Null(door.GetComponent<HingeJoint>());
		Assert.Null(door.GetComponent<Rigidbody>());
		// The joint goes first and the body follows in the same step, and the callbacks keep that
		// order.
		Assert.Equal(new[] { "joints off", "bodies off" }, calls);
		// A second disable changes nothing and calls no callback again.
		toggler.DisableJoints();
		Engine.Step();
		Assert.Equal(2, calls.Count);

		toggler.EnableJoints();
		// Both are rebuilt on the next step, and the callbacks again come joints first.
		toggler.EnableRigidbodies();
		Engine.Step();
		Assert.Equal(new[] { "joints off", "bodies off", "joints on", "bodies on" }, calls);
		Rigidbody newBody = door.GetComponent<Rigidbody>();
		Assert.Equal((3f, 0.5f, 0.2f, true), (newBody.mass, newBody.drag, newBody.angularDrag, newBody.isKinematic));
		HingeJoint newHinge = door.GetComponent<HingeJoint>();
		// The hinge is a new component, yet its connected body, axis, anchor, limits and spring
		// carry over.
		Assert.NotSame(hinge, newHinge);
		Assert.Same(frame, newHinge.connectedBody);
		Assert.Equal((Vector3.up, new Vector3(0.5f, 0, 0)), (newHinge.axis, newHinge.anchor));
		Assert.True(newHinge.useLimits && newHinge.useSpring);
		Assert.Equal((-30f, 90f, 10f, 2f), (newHinge.limits.min, newHinge.limits.max, newHinge.spring.spring, newHinge.spring.damper));
		Assert.DoesNotContain(Engine.LogHistory, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void SetCenterOfMassLogsTheOldCentreAndMovesItTenUnitsDown()
	{
		TestWorld.Fresh();
		var cart = new GameObject("Cart");
		Rigidbody body = cart.AddComponent<Rigidbody>();
		body.centerOfMass = new Vector3(0, 1, 0);
		cart.AddComponent<SetCenterOfMass>();
		Engine.Step();

		// Starting from (0, 1, 0) the centre ends at (0, -10, 0), and the old value is kept only
		// in the log line.
		Assert.Equal(new Vector3(0, -10, 0), body.centerOfMass);
		Assert.Contains("Log: center of mass: " + new Vector3(0, 1, 0), Engine.LogHistory);
	}

	[Fact]
	public void HitGroundDetectorReportsWaterAndTerrainAtTheClosestPointOfTheirBounds()
	{
		TestWorld.Fresh();
		// Each trigger box is 10 × 1 × 10 at height 0, so its top face lies at y = 0.5; water
		// spans x -5 to 5 and terrain x 15 to 25.
		foreach (var (tag, x) in new[] { ("Water", 0), ("Terrain", 20) })
		{
			BoxCollider ground = TestWorld.Place<BoxCollider>(tag);
			(ground.tag, ground.transform.position, ground.size, ground.isTrigger) = (tag, new Vector3(x, 0, 0), new Vector3(10, 1, 10), true);
		}
		var arrow = new GameObject("Arrow");
		arrow.transform.position = new Vector3(0, 5, 0);
		arrow.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
		arrow.AddComponent<Rigidbody>();
		HitGroundDetector detector = arrow.AddComponent<HitGroundDetector>();
		var water = new List<Vector3>();
		var terrain = new List<Vector3>();
		detector.OnHitWater += water.Add;
		detector.OnHitTerrain += terrain.Add;

		// At y = 5 the arrow touches neither box, so this step reports nothing.
		Engine.Step();
		// The 0.2-unit arrow reaches down to y = 0.45, inside the water's top; the closest bounds
		// point to (1, 0.55, 0) is (1, 0.5, 0).
		arrow.transform.position = new Vector3(1, 0.55f, 0);
		Engine.Step();
		// (22, 0.55, 3) lies over the terrain box, whose closest bounds point is (22, 0.5, 3).
		arrow.transform.position = new Vector3(22, 0.55f, 3);
		Engine.Step();

		// Each ground reports exactly once, with the point on its own bounds.
		Assert.Equal(new[] { new Vector3(1, 0.5f, 0) }, water);
		Assert.Equal(new[] { new Vector3(22, 0.5f, 3) }, terrain);
	}
}
