/*
 * The frame loop and the player's side of the device: fingers on the touch screen (a finger that
 * began or moved is stationary in the next frames until it ends), mouse, keys, tilt, the passing of
 * time, and what the screen shows (the visible texts with the screen point where a tap reaches
 * them). Screen points are in pixels from the lower left corner, as Unity's input gives them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public readonly struct ScreenText
{
	public readonly string Text;
	public readonly float X, Y;

	public ScreenText(string text, float x, float y)
	{
		Text = text;
		X = x;
		Y = y;
	}

	public override string ToString() => "\"" + Text.Replace("\n", "\\n") + "\" at " + Mathf.RoundToInt(X) + " " + Mathf.RoundToInt(Y);
}

public static class Host
{
	public const float TapSeconds = 0.5f;
	const int TapFrames = 4;   // a tap's finger ends that many frames after it began

	static readonly SortedDictionary<int, Touch> fingers = new SortedDictionary<int, Touch>();

	static Host() => Engine.Resetting += fingers.Clear;

	public static bool QuitRequested => Engine.QuitRequested;

	// One frame with the fingers now down; afterwards those that began or moved are stationary and
	// those that ended are gone.
	public static void Frame()
	{
		Engine.SetTouches(fingers.Values.ToArray());
		Engine.Step();
		foreach (Touch t in fingers.Values.ToArray())
		{
			Touch next = t;
			next.phase = TouchPhase.Stationary;
			next.deltaPosition = Vector2.zero;
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				fingers.Remove(t.fingerId);
			else
				fingers[t.fingerId] = next;
		}
		Engine.SetTouches(fingers.Values.ToArray());
	}

	// Runs frames for that many seconds (stops early when the game quits).
	public static void Wait(float seconds)
	{
		int frames = Mathf.CeilToInt(seconds / 0.02f - 1e-4f);
		for (int i = 0; i < frames && !QuitRequested; i++)
			Frame();
	}

	// Fingers in one frame: the phase of each finger given (Began, Moved, Stationary, Ended, Canceled).
	public static void Touch(params (int id, TouchPhase phase, float x, float y)[] touches)
	{
		foreach (var (id, phase, x, y) in touches)
		{
			Vector2 pos = new Vector2(x, y);
			Vector2 delta = fingers.TryGetValue(id, out Touch old) ? pos - old.position : Vector2.zero;
			fingers[id] = new Touch { fingerId = id, phase = phase, position = pos, deltaPosition = delta, deltaTime = 0.02f, tapCount = 1 };
		}
		Frame();
	}

	// A one-finger tap: down this frame, up a few frames later, then the rest of TapSeconds runs.
	public static void Tap(float x, float y)
	{
		int id = 0;
		while (fingers.ContainsKey(id))
			id++;
		Touch((id, TouchPhase.Began, x, y));
		for (int i = 1; i < TapFrames && !QuitRequested; i++)
			Frame();
		Touch((id, TouchPhase.Ended, x, y));
		Wait(TapSeconds - (TapFrames + 1) * 0.02f);
	}

	// Taps the first visible text that equals the given one (else the first that contains it).
	public static bool TapText(string text)
	{
		List<ScreenText> shown = Screen();
		ScreenText[] found = shown.Where(t => t.Text == text).Concat(shown.Where(t => t.Text.Contains(text))).Take(1).ToArray();
		if (found.Length == 0)
			return false;
		Tap(found[0].X, found[0].Y);
		return true;
	}

	// The mouse at a point with its buttons (left, or right) down, up or as they were; one frame.
	public static void Mouse(float x, float y, bool? down = null, bool right = false)
	{
		bool left = Input.GetMouseButton(0), rightButton = Input.GetMouseButton(1), middle = Input.GetMouseButton(2);
		if (down.HasValue && right)
			rightButton = down.Value;
		else if (down.HasValue)
			left = down.Value;
		Engine.SetMouse(new Vector3(x, y, 0), left, rightButton, middle);
		Frame();
	}

	// A key held for one frame, then released for one.
	public static void Key(KeyCode key)
	{
		Engine.SetKey(key, true);
		Frame();
		Engine.SetKey(key, false);
		Frame();
	}

	public static void Tilt(float x, float y, float z)
	{
		Engine.SetAcceleration(new Vector3(x, y, z));
		Frame();
	}

	public static void SetEditorControls(bool on)
	{
		GameObject gui = GameObject.Find("GUIManager");
		if (gui != null)
			gui.GetComponent<GUIManager>().useEditorControls = on;
	}

	public static void SetOnline(bool online) =>
		Engine.InternetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

	// How dark the screen fader makes the screen (0 clear, 1 black).
	public static float Darkness => ScreenFader.instance != null && ScreenFader.instance.enabled ? ScreenFader.instance.alpha : 0f;

	// The visible texts, top to bottom: a TextMesh with an enabled renderer (if it has one) on an
	// active object, in front of an enabled camera that renders its layer and reads it from behind
	// (a text mesh reads along its +z, so a board turned away hides its text), its point being where
	// that camera shows the menu board's collider centre (a tap there reaches the board) or else the
	// text; a UI text the same way; a GUIText at the centre of its screen rect.
	public static List<ScreenText> Screen()
	{
		var shown = new List<ScreenText>();
		foreach (TextMesh mesh in UnityEngine.Object.FindObjectsOfType<TextMesh>())
		{
			Renderer renderer = mesh.GetComponent<Renderer>();
			if (string.IsNullOrEmpty(mesh.text) || renderer != null && !renderer.enabled)
				continue;
			MenuBoard board = mesh.GetComponentInParent<MenuBoard>();
			Collider collider = board == null ? null : board.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled);
			Vector3 at = collider != null ? collider.bounds.center : mesh.transform.position;
			Add(shown, mesh.text, mesh.gameObject, at, true);
		}
		foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
			if (text.enabled && !string.IsNullOrEmpty(text.text))
				Add(shown, text.text, text.gameObject, text.transform.position, false);
		foreach (GUIText text in UnityEngine.Object.FindObjectsOfType<GUIText>())
		{
			if (!text.enabled || string.IsNullOrEmpty(text.text))
				continue;
			Rect rect = text.GetScreenRect();
			shown.Add(new ScreenText(text.text, rect.center.x, rect.center.y));
		}
		return shown.OrderByDescending(t => Mathf.Round(t.Y)).ThenBy(t => t.X).ToList();
	}

	// The targets in sight: each target of the stage (the game manager's list) whose renderer is on, by
	// name, at the point where the main camera shows its middle, the point the game aims at.
	public static List<ScreenText> Targets()
	{
		var shown = new List<ScreenText>();
		Camera camera = CameraManager.Instance != null ? CameraManager.Instance.MainCamera : null;
		if (camera == null || !camera.enabled)
			return shown;
		foreach (ArrowTarget target in UnityEngine.Object.FindObjectsOfType<ArrowTarget>())
		{
			Renderer renderer = target.GetComponent<Renderer>();
			Vector3 p = camera.WorldToScreenPoint(target.GetTargetPoint());
			if (Singletons.gameManager.GetTargets().Contains(target) && renderer != null && renderer.enabled && OnScreen(p))
				shown.Add(new ScreenText(target.name, p.x, p.y));
		}
		return shown.OrderByDescending(t => Mathf.Round(t.Y)).ThenBy(t => t.X).ToList();
	}

	static void Add(List<ScreenText> shown, string text, GameObject go, Vector3 at, bool readFromBehind)
	{
		Transform t = go.transform;
		Camera seen = Camera.allCameras.Reverse()
			.Where(c => (c.cullingMask & 1 << go.layer) != 0 && OnScreen(c.WorldToScreenPoint(at)))
			.Where(c => !readFromBehind || Vector3.Dot(t.forward, t.position - c.transform.position) > 0)
			.OrderByDescending(c => c.transform.root == go.transform.root)
			.FirstOrDefault();
		if (seen == null)
			return;
		Vector3 point = seen.WorldToScreenPoint(at);
		if (!shown.Any(s => s.Text == text && Mathf.Abs(s.X - point.x) + Mathf.Abs(s.Y - point.y) < 10))   // a text's shadow
			shown.Add(new ScreenText(text, point.x, point.y));
	}

	static bool OnScreen(Vector3 p) => p.z > 0 && p.x >= 0 && p.y >= 0 && p.x <= UnityEngine.Screen.width && p.y <= UnityEngine.Screen.height;
}
