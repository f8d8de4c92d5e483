/*
 * Drives scene scripts one at a time through the test engine and checks what they leave behind:
 * texture offsets, angles, positions, sound state, text and destroyed objects. Most tests start
 * from TestWorld.Fresh, add the children and components a script looks up, then advance time with
 * Engine.Step or Engine.Run before asserting. SceneTest holds the shared fixtures. Several tests
 * end with NoExceptions, so an exception a script logs fails them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Helpers for the scene-script tests: tolerant comparison, a sound clip, a bare game manager.
public static class SceneTest
{
	/// <summary>
	/// Compares within a distance of 1e-4, since rotated and eased values rarely land on exact
	/// floats; Vector2 arguments, as in the scroller checks, convert to Vector3 with z 0.
	/// </summary>
	public static void Near(Vector3 expected, Vector3 actual) =>
		Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected.x} {expected.y} {expected.z}, got {actual.x} {actual.y} {actual.z}");

	public static AudioClip Clip() => Resources.Load<AudioClip>("Sounds/BowDraw");

	// A looping sound source, so that a Play shows in isPlaying for as long as the test looks.
	public static SoundSource Sound(GameObject go)
	{
		SoundSource sound = go.AddComponent<SoundSource>();
		// The AudioSource is fetched without being added, so SoundSource is expected to bring one
		// with it.
		go.GetComponent<AudioSource>().loop = true;
		sound.clips = new[] { Clip() };
		return sound;
	}

	// A game manager with the GUI manager it calls, outside any level: the menus and archers it
	// looks for at start are missing, so the log is cleared after its first frame.
	public static GameManager GameManager()
	{
		TestWorld.Place<GUIManager>("GUIManager");
		GameManager gameManager = TestWorld.Place<GameManager>("GameManager");
		Engine.Step();
		Engine.LogHistory.Clear();
		return gameManager;
	}

	public static Camera MainCamera(Vector3 position)
	{
		Camera camera = TestWorld.Place<Camera>("Camera");
		camera.tag = "MainCamera";
		camera.transform.position = position;
		return camera;
	}

	public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
	{
		var child = new GameObject(name);
		// The parent is set before localPosition, so the offset is relative to the parent, which
		// the PseudoChild and RestoreLocalPosition tests rely on.
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		return child;
	}
}

// The scripts a level places for its look and sound: scrolling textures and sky, the weather vane,
// billboards, scenery sound, menu light, FPS counter.
public class SceneryTests
{
	[Fact]
	public void ScrollersMoveTheirTextureOffsetsWithTime()
	{
		TestWorld.Fresh();
		CloudMapScroller cloudMap = TestWorld.Place<MeshRenderer>("CloudMap").gameObject.AddComponent<CloudMapScroller>();
		cloudMap.speedX = 1; cloudMap.speedY = -0.5f;
		TextureScroll scroll = TestWorld.Place<MeshRenderer>("Banner").gameObject.AddComponent<TextureScroll>();
		scroll.speed = 2; scroll.direction = new Vector2(1, 0);
		var water = new GameObject("Water");
		MeshRenderer waterRenderer = SceneTest.Child(water, "Surface").AddComponent<MeshRenderer>();
		// Two material copies on the surface let the test check that WaterFlow moves every
		// material, not just the first.
		waterRenderer.sharedMaterials = new[] { new Material(waterRenderer.sharedMaterial), new Material(waterRenderer.sharedMaterial) };
		WaterFlow flow = water.AddComponent<WaterFlow>();
		flow.speedX = 0.3f; flow.speedY = 0.1f;
		Renderer clouds = TestWorld.Place<MeshRenderer>("Clouds");
		clouds.gameObject.AddComponent<Clouds>();
		SkyDomeRotator sky = TestWorld.Place<SkyDomeRotator>("SkyDome");
		sky.speed = 0.5f;

		Engine.Run(1);

		// Speed (1, −0.5) over one second is expected to give an offset of (0.1, −0.05).
		SceneTest.Near(new Vector2(0.1f, -0.05f), cloudMap.GetComponent<Renderer>().material.mainTextureOffset);
		// Speed 2 along (1, 0) gives 0.2 on x after the second.
		SceneTest.Near(new Vector2(0.2f, 0), scroll.GetComponent<Renderer>().material.GetTextureOffset("_MainTex"));
		// Each material gets 0.98 of a second's flow: 0.294 on x and 0.098 on y.
		Assert.All(waterRenderer.materials, m => SceneTest.Near(new Vector2(0.98f * 0.3f, 0.98f * 0.1f), m.mainTextureOffset));
		// Clouds has no speed set here, so only a small nonzero drift below 0.09 is required.
		Assert.InRange(clouds.material.mainTextureOffset.magnitude, 1e-6f, 0.09f);
		// 50 frames of 0.05 degrees each at speed 0.5 make 2.5, checked to three decimals.
		Assert.Equal(50 * 0.05f, sky.transform.localEulerAngles.z, 3);
		NoExceptions();
	}

	[Fact]
	public void CloudsFadeWithTheCameraHeightAndSwooshWhenItCrossesToTheSetSide()
	{
		TestWorld.Fresh();
		Renderer renderer = TestWorld.Place<MeshRenderer>("Clouds");
		renderer.transform.position = new Vector3(0, 10, 0);
		Clouds clouds = renderer.gameObject.AddComponent<Clouds>();
		clouds.swooshSound = SceneTest.Clip();
		clouds.swooshSoundSignum = 1;
		// One step lets Clouds start before UpdateTransparency is called directly with camera
		// positions.
		Engine.Step();

		// At 2.5 above the cloud at y 10, alpha is 0.5, and with signum 1 the swoosh plays at the
		// camera position.
		clouds.UpdateTransparency(new Vector3(0, 12.5f, 0));
		Assert.Equal(0.5f, renderer.material.color.a, 4);
		Assert.Equal(new Vector3(0, 12.5f, 0), AudioSource.lastPlayedAtPoint.position);
		// Going below the cloud plays nothing new, so the last played point stays at y 12.5.
		clouds.UpdateTransparency(new Vector3(0, 5, 0));
		Assert.Equal(new Vector3(0, 12.5f, 0), AudioSource.lastPlayedAtPoint.position);
		// At 10 above, alpha saturates at 1, and crossing back up swooshes again at y 20.
		clouds.UpdateTransparency(new Vector3(0, 20, 0));
		Assert.Equal(1, renderer.material.color.a);
		Assert.Equal(new Vector3(0, 20, 0), AudioSource.lastPlayedAtPoint.position);
	}

	[Fact]
	public void WeatherVaneTurnsToTheWindSideSpinsItsCupsAndSoundsWhenPassingNinetyDegrees()
	{
		TestWorld.Fresh();
		GameManager gameManager = SceneTest.GameManager();
		var vane = new GameObject("WeatherVane");
		SoundSource turnSound = SceneTest.Sound(SceneTest.Child(vane, "RoosterArrow"));
		Transform cups = SceneTest.Child(vane, "Cups").transform;
		vane.AddComponent<WeatherVane>();
		gameManager.windStrength = 5;

		float start = Time.time;
		// Waits up to 10 seconds for the turn sound, which the arrow should start just past 90
		// degrees.
		Until(() => turnSound.IsPlaying(), 10);
		Assert.InRange(vane.transform.Find("RoosterArrow").localEulerAngles.y, 90, 92);   // just past 90
		// Runs on to exactly 9.6 seconds after the start, however long the wait took, so the cup
		// angle below has a fixed time.
		Engine.Run(9.6f - (Time.time - start));

		Assert.True(turnSound.IsPlaying());
		Assert.InRange(vane.transform.Find("RoosterArrow").localEulerAngles.y, 179, 181);
		// The cups turn backwards at windStrength degrees per second: 360 − 9.6 × 5 = 312, checked
		// to one decimal.
		Assert.Equal(360 - 9.6f * 5, cups.localEulerAngles.y, 1);
		NoExceptions();
	}

	[Fact]
	public void BillboardFacesAwayFromTheCameraWithTheCamerasUp()
	{
		TestWorld.Fresh();
		Camera camera = SceneTest.MainCamera(new Vector3(0, 5, -10));
		// All three axes are nonzero, so matching both forward and up pins the whole orientation.
		camera.transform.rotation = Quaternion.Euler(20, 30, 10);
		Billboard billboard = TestWorld.Place<Billboard>("Sign");
		billboard.transform.position = new Vector3(3, 0, 2);
		Engine.Step();

		// The billboard faces away from the camera, and its position at (3, 0, 2) plays no part in
		// the expected direction.
		SceneTest.Near(-camera.transform.forward, billboard.transform.forward);
		SceneTest.Near(camera.transform.up, billboard.transform.up);
	}

	[Fact]
	public void ScenerySoundPlaysAfterTheFirstSecondOnlyWhileTheCameraIsNear()
	{
		TestWorld.Fresh();
		Camera camera = SceneTest.MainCamera(new Vector3(0, 0, -5));
		var brook = new GameObject("Brook");
		SoundSource sound = SceneTest.Sound(brook);
		brook.AddComponent<ScenerySound>().maxDistance = 10;

		// At 0.9 s the sound is still disabled, though the camera is only 5 away.
		Engine.Run(0.9f);
		Assert.False(sound.enabled);
		// The script's maxDistance is expected to be copied onto the AudioSource.
		Assert.Equal(10, brook.GetComponent<AudioSource>().maxDistance);
		// At 1.1 s in total, with the camera 5 from the brook and inside 10, the sound is on and
		// playing.
		Engine.Run(0.2f);
		Assert.True(sound.enabled && sound.IsPlaying());
		// At 11 away the camera is past maxDistance 10, so one step disables the sound.
		camera.transform.position = new Vector3(0, 0, -11);
		Engine.Step();
		Assert.False(sound.enabled);
		NoExceptions();
	}

	[Fact]
	public void MenuLightTurnsThreeTimesAgainstTheCameraPivot()
	{
		TestWorld.Fresh();
		var level = new GameObject("Level");
		SceneTest.Child(level, "CameraPivot").transform.localEulerAngles = new Vector3(0, 170, 0);
		MenuLight light = SceneTest.Child(level, "Light").AddComponent<MenuLight>();
		Engine.Step();

		// 3 × 170 = 510, which wraps to 150 in localEulerAngles.
		Assert.Equal(150, light.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void FpsScriptShowsTheFrameRateEachIntervalAndHidesInTheEditor()
	{
		TestWorld.Fresh();
		GUIText text = TestWorld.Place<GUIText>("Fps");
		text.gameObject.AddComponent<FpsScript>();
		// 0.4 s shows nothing yet and 0.6 s does, so the first reading falls between; 50.00
		// matches the engine's frames per simulated second.
		Engine.Run(0.4f);
		Assert.Equal("", text.text);
		Engine.Run(0.2f);
		Assert.Equal("50.00 FPS", text.text);
		Assert.Equal(Color.magenta, text.material.color);

		// With Engine.IsEditor set, a newly placed FpsScript deactivates its object at once.
		Engine.IsEditor = true;
		Assert.False(TestWorld.Place<FpsScript>("EditorFps").gameObject.activeSelf);
	}
}

// Scripts that move, remove or restore their object: self destruct, auto destroy, pseudo child,
// restore local position.
public class ObjectLifeTests
{
	[Fact]
	public void SelfDestructCountsDownOnlyWhileTheGameIsNotPaused()
	{
		TestWorld.Fresh();
		GameManager gameManager = SceneTest.GameManager();
		SelfDestruct arrow = TestWorld.Place<SelfDestruct>("Arrow");
		SelfDestruct never = TestWorld.Place<SelfDestruct>("Stuck");
		arrow.DestroyInSeconds(0.2f);
		// Zero seconds starts no countdown, so the Stuck object survives to the end.
		never.DestroyInSeconds(0);

		gameManager.Pause();
		// A paused game lets a whole second pass without using any of the 0.2 s.
		Engine.Run(1);
		// Assert.True on a Unity object uses its bool conversion, which turns false once the
		// object is destroyed.
		Assert.True(arrow);
		gameManager.Unpause();
		Engine.Run(0.15f);
		Assert.True(arrow);
		// 0.25 s unpaused is past 0.2, so the arrow is gone.
		Engine.Run(0.1f);
		Assert.False(arrow);
		Assert.True(never);
		NoExceptions();
	}

	[Fact]
	public void AutoDestroyRemovesItsObjectAfterItsTime()
	{
		TestWorld.Fresh();
		AutoDestroy puff = TestWorld.Place<AutoDestroy>("Puff");
		puff.time = 0.3f;
		// 0.28 and 0.32 s bracket the 0.3 s time on either side.
		Engine.Run(0.28f);
		Assert.True(puff);
		Engine.Run(0.04f);
		Assert.False(puff);
	}

	[Fact]
	public void PseudoChildLeavesItsParentButFollowsItsPose()
	{
		TestWorld.Fresh();
		var horse = new GameObject("Horse");
		PseudoChild rider = SceneTest.Child(horse, "Rider", new Vector3(0, 2, 1)).AddComponent<PseudoChild>();
		// The first step detaches the rider to the scene root and keeps the horse as its original
		// parent.
		Engine.Step();
		Assert.Null(rider.transform.parent);
		Assert.Same(horse.transform, rider.GetOriginalParent());

		horse.transform.position = new Vector3(5, 0, 0);
		horse.transform.rotation = Quaternion.Euler(0, 90, 0);
		Engine.Step();
		// Local (0, 2, 1) turned 90 degrees about y becomes (1, 2, 0); adding the horse at (5, 0,
		// 0) gives (6, 2, 0).
		SceneTest.Near(new Vector3(6, 2, 0), rider.transform.position);
		Assert.True(Quaternion.Angle(horse.transform.rotation, rider.transform.rotation) < 0.01f);
	}

	[Fact]
	public void RestoreLocalPositionPutsBackThePositionButKeepsTheRotation()
	{
		TestWorld.Fresh();
		var arm = new GameObject("Arm");
		arm.transform.position = new Vector3(4, 0, 0);
		RestoreLocalPosition hand = SceneTest.Child(arm, "Hand", new Vector3(1, 2, 3)).AddComponent<RestoreLocalPosition>();
		// The first step records (1, 2, 3); the next step puts that position back and leaves the
		// 45-degree rotation alone.
		Engine.Step();
		hand.transform.localPosition = new Vector3(9, 9, 9);
		hand.transform.localRotation = Quaternion.Euler(0, 45, 0);
		Engine.Step();

		Assert.Equal(new Vector3(1, 2, 3), hand.transform.localPosition);
		Assert.Equal(45, hand.transform.localEulerAngles.y, 3);
	}
}

// The on-screen toggles and the counters: toggler and toggle buttons, averagers, target-range player.
public class TogglesAndCountersTests
{
	[Fact]
	public void TogglerLaysOutButtonsAndATapFlipsItsObjectAndTheFogForFogRings()
	{
		TestWorld.Fresh();
		TestWorld.Place<GUIManager>("GUIManager");
		GameObject[] objects = { new GameObject("FogRings"), new GameObject("Trees"), new GameObject("Rocks") };
		Toggler toggler = TestWorld.Place<Toggler>("Toggler");
		toggler.objectsToToggle = objects;
		// A short run lets the Toggler create its buttons before they are read.
		Engine.Run(0.04f);

		ToggleButton[] buttons = toggler.GetComponentsInChildren<ToggleButton>();
		// Each label is the state sign, a tab and the object's name, with + meaning shown.
		Assert.Equal(new[] { "+\tFogRings", "+\tTrees", "+\tRocks" }, buttons.Select(b => b.GetComponent<GUIText>().text));
		// The second button sits at x 0.6 on the bottom row, and the third wraps back to x 0.05
		// one row up at 0.18.
		SceneTest.Near(new Vector3(0.6f, 0.1f, 0), buttons[1].transform.position);
		SceneTest.Near(new Vector3(0.05f, 0.18f, 0), buttons[2].transform.position);

		Vector2 tap = buttons[0].GetComponent<GUIText>().GetScreenRect().center;
		foreach (bool shown in new[] { false, true })
		{
			// A touch that begins in one step and is gone in the next counts as one tap; the loop
			// taps twice.
			Engine.SetTouches(new Touch { position = tap, phase = TouchPhase.Began });
			Engine.Step();
			Engine.SetTouches();
			Engine.Step();
			// FogRings is special: hiding it turns fog on, and showing it turns fog off again.
			Assert.Equal((shown, !shown), (objects[0].activeSelf, RenderSettings.fog));
			Assert.Equal((shown ? "+" : "-") + "\tFogRings", buttons[0].GetComponent<GUIText>().text);
		}
		Assert.True(objects[1].activeSelf);
		NoExceptions();
	}

	[Fact]
	public void AveragersAverageOnlyTheirWindowOfLatestValues()
	{
		var numbers = new NumberAverager(3);
		// An empty averager reports 0.
		Assert.Equal(0, numbers.GetAverage());
		foreach (float n in new[] { 1f, 2, 3, 4 }) numbers.AddNumber(n);
		// Window 3 keeps 2, 3 and 4 after 1 drops out: average 3, minimum 2.
		Assert.Equal(3, numbers.GetAverage());
		Assert.Equal(2, numbers.GetMinimum());

		var vectors = new VectorAverager(2);
		Assert.Equal(Vector3.zero, vectors.GetAverage());
		foreach (float x in new[] { 1f, 3, 5 }) vectors.AddVector(new Vector3(x, 2 * x, 0));
		// Window 2 keeps x = 3 and 5: average (4, 8, 0).
		Assert.Equal(new Vector3(4, 8, 0), vectors.GetAverage());
	}

	[Fact]
	public void TargetRangePlayerSpendsArrowsAndRefillsToItsAllowance()
	{
		TestWorld.Fresh();
		var player = new TargetRangePlayer(1, 2);
		player.OnShoot(); player.OnShoot(); player.OnShoot();
		// Two arrows and three shots take the count to −1 instead of stopping at 0, with an error
		// logged that names player 1.
		Assert.Equal(-1, player.numArrows);
		Assert.Contains(Engine.LogHistory, l => l.StartsWith("Error: Player 1: less than 0 arrows"));
		// ResetRound refills to the allowance given to the constructor, 2.
		player.ResetRound();
		Assert.Equal(2, player.numArrows);
		// ResetAll replaces the allowance, so the next refill gives 5.
		player.ResetAll(5);
		player.OnShoot();
		player.ResetRound();
		Assert.Equal(5, player.numArrows);
	}
}

// The bows and the archer's animator: test bow, allied archer bow, animator wrapper.
public class ArcherTests
{
	/// <summary>
	/// Gives a bow one 2-second clip named Take 001, which the bow scripts pose by normalized time.
	/// </summary>
	static Animation Bend(GameObject go)
	{
		Animation bend = go.AddComponent<Animation>();
		bend.clipNames = new[] { "Take 001" };
		bend.clipLengths = new[] { 2f };
		return bend;
	}

	[Fact]
	public void TestBowSamplesItsExtensionAndShowsIt()
	{
		TestWorld.Fresh();
		var bow = new GameObject("Bow");
		Animation bend = Bend(bow);
		TestBow testBow = bow.AddComponent<TestBow>();
		testBow.text = TestWorld.Place<Text>("Label");
		testBow.extension01 = 0.25f;
		Engine.Step();

		// The label shows extension01 as float text, and the clip is posed at the same fraction.
		Assert.Equal(0.25f.ToString(), testBow.text.text);
		Assert.Equal(0.25f, bend["Take 001"].normalizedTime, 4);
	}

	[Fact]
	public void AlliedArcherBowBendsWithTheHandsDistanceAndDrawsTheStringToIt()
	{
		TestWorld.Fresh();
		var archer = new GameObject("AllyBow");
		SoundSource drawSound = SceneTest.Sound(SceneTest.Child(archer, "DrawSound"));
		SoundSource releaseSound = SceneTest.Sound(SceneTest.Child(archer, "ReleaseSound"));
		foreach (string name in new[] { "Bow", "BowLeft" })
		{
			GameObject bow = SceneTest.Child(archer, name);
			Bend(bow);
			SceneTest.Child(bow, "LeftStringAttach", new Vector3(0, 1, 0));
			SceneTest.Child(bow, "RightStringAttach", new Vector3(0, -1, 0));
		}
		archer.AddComponent<BowEndData>();
		LineRenderer line = archer.AddComponent<LineRenderer>();
		AlliedArcherBow allyBow = archer.AddComponent<AlliedArcherBow>();
		Transform hand = new GameObject("Hand").transform;
		AnimationState bend = archer.transform.Find("Bow").GetComponent<Animation>()["Take 001"];

		allyBow.Initialize(true);
		allyBow.SetArrowHandTransform(hand);
		// Initialize(true) hides BowLeft, so only the Bow child's clip is checked.
		Assert.False(archer.transform.Find("BowLeft").gameObject.activeSelf);
		// A hand 2.5 from the bow gives half extension, 0.5.
		hand.position = new Vector3(0, 0, -2.5f);
		allyBow.Draw();
		Engine.Step();
		Assert.True(drawSound.IsPlaying());
		Assert.Equal(0.5f, bend.normalizedTime, 4);
		// The string line runs from the left attach point through the hand to the right attach
		// point.
		Assert.Equal(new[] { new Vector3(0, 1, 0), hand.position, new Vector3(0, -1, 0) }, new[] { 0, 1, 2 }.Select(line.GetPosition));
		hand.position = new Vector3(0, 0, -9);
		Engine.Step();
		// At 9 away the extension is capped at 0.99, not 1.
		Assert.Equal(0.99f, bend.normalizedTime, 4);

		allyBow.Shoot();
		Engine.Step();
		Assert.True(releaseSound.IsPlaying());
		// Shooting unbends the bow and moves the string's middle point to (0, 0, 0), midway
		// between the attach points.
		Assert.Equal(0, bend.normalizedTime);
		Assert.Equal(Vector3.zero, line.GetPosition(1));
		NoExceptions();
	}

	[Fact]
	public void AnimatorWrapperEasesTheLookAtWeightAndPointToItsTargetAndRelaysEvents()
	{
		TestWorld.Fresh();
		SceneTest.GameManager();
		AnimatorWrapper wrapper = TestWorld.Place<AnimatorWrapper>("Archer");
		Animator animator = wrapper.GetComponent<Animator>();
		WaterTarget target = TestWorld.Place<WaterTarget>("Target");
		target.transform.position = new Vector3(0, 0, 10);
		Engine.Step();

		wrapper.arrowTarget = target;
		Engine.Step();
		// One step after a target is set, the weight is only partway up, so it eases in rather
		// than jumping.
		Assert.InRange(animator.lookAtWeight, 0.01f, 0.99f);
		Engine.Run(0.6f);
		// By 0.6 s more, the weight has reached 1 and the look-at point is the target's position.
		Assert.Equal(1, animator.lookAtWeight);
		SceneTest.Near(target.transform.position, animator.lookAtPosition);

		wrapper.arrowTarget = null;
		Engine.Run(0.2f);
		// Clearing the target eases the weight back to 0 within 0.2 s.
		Assert.Equal(0, animator.lookAtWeight);

		var events = new List<string>();
		wrapper.SetCallbacks(() => events.Add("grab"), () => events.Add("pull"), () => events.Add("load"), () => events.Add("menu"), () => events.Add("sound"));
		foreach (string message in new[] { "OnGrabArrowFromQuiver", "OnPulledUpArrow", "OnArrowLoaded", "ShowMenu", "PlaySoundbite" })
			wrapper.SendMessage(message);
		// Each animation-event message reaches its own callback, in the order SetCallbacks takes
		// them.
		Assert.Equal(new[] { "grab", "pull", "load", "menu", "sound" }, events);
		NoExceptions();
	}
}
