/*
 * Starts the game as a device starts the app: a fresh engine and fresh game statics (a new
 * process), the settings the device gives (save folder, language, platform, network), the level
 * scenes registered, and the main scene built and loaded. The main scene holds what the game finds
 * by name or type (Singletons, LevelsManager, GameManager, MusicManager, the menus under
 * ManagerObjects/Menus, the pools, the player's and the opponent's positions), made from the game's
 * components and the Resources/ layouts.
 *
 * Wake order: the game relies on two children being awake before their parent, as Unity's scene
 * load had them: MusicManager.Awake reads its sources' volume (a SoundSource knows its AudioSource
 * once enabled), and the player's ArcherPosition.Awake deploys its archer, which needs
 * ArcherPlayer.Awake to have found its bow and arrow. The stand-in wakes each tree from its root
 * down, so those children are built as objects of their own, and once the scene is awake they are
 * moved under their inactive parent, which is then activated. CameraManager (Camera.main in Awake)
 * wakes after the player's camera exists.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Game
{
	public const string MainScene = "Main";
	public const int PlayerBowLayer = (int)Layers.Layer.PlayerBow, ScoreBarLayer = (int)Layers.Layer.ScoreBar,
		MenuLayer = (int)Layers.Layer.Menu, MenuBackgroundLayer = (int)Layers.Layer.MenuBackground;

	// The main scene's menus, under ManagerObjects/Menus, inactive until the game shows them.
	public static readonly string[] Menus =
	{
		"MainMenu", "PauseMenu", "QuitYesNoMenu", "ScoreMenu", "NextTurnMenu", "StageLostMenu",
		"LastOpponentBeatenMenu", "TotalGameScoreMenu", "LoadingMenuNoPortrait", "LoadingMenuPortrait",
		"Ingame Full Menu", "Ingame Mini Menu",
	};

	static GameObject music, playerPosition, archer, cameraManager;
	static GameObject[] musicSources;

	// editor: run as in the Unity editor (Application.isEditor, an editor platform, mouse controls);
	// else on an Android device.
	public static void Start(string saveFolder, SystemLanguage language = SystemLanguage.English,
		bool editor = false, bool online = true)
	{
		Engine.Reset();
		ForgetStatics();
		Directory.CreateDirectory(saveFolder);
		Engine.PersistentDataPath = Path.GetFullPath(saveFolder);
		Engine.SystemLanguage = language;
		Engine.IsEditor = editor;
		Engine.Platform = editor ? RuntimePlatform.LinuxEditor : RuntimePlatform.Android;
		Engine.InternetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		Levels.Register();
		Engine.RegisterScene(MainScene, BuildMainScene);
		Engine.LoadScene(MainScene);

		WakeAfter(music, musicSources);
		WakeAfter(playerPosition, archer);
		cameraManager.SetActive(true);
	}

	// A new process starts with the game's static fields at their defaults.
	static void ForgetStatics()
	{
		foreach (Type type in typeof(LevelsManager).Assembly.GetTypes())
		{
			if (type.ContainsGenericParameters)
				continue;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral && !f.IsInitOnly)
					f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		}
	}

	static void BuildMainScene()
	{
		// First, so the translations are loaded before any menu asks for a text.
		Obj("Initializer").AddComponent<Initializer>();

		Obj("GUIManager").AddComponent<GUIManager>().useEditorControls = Application.isEditor;
		Obj("TimeManager").AddComponent<TimeManager>();
		Obj("ScreenFader").AddComponent<ScreenFader>();
		Obj("ScoreTextManager").AddComponent<ScoreTextManager>();
		Obj("ArrowManager").AddComponent<ArrowManager>();
		// Looking along -z: ScoreText turns its texts to (0, 180, 0), readable from this camera.
		Camera scoreTextCamera = Obj("ScoreTextCamera", null, ScoreBarLayer, new Vector3(0, 1000, 0)).AddComponent<Camera>();
		scoreTextCamera.transform.rotation = Quaternion.Euler(0, 180, 0);
		scoreTextCamera.depth = 20;
		scoreTextCamera.cullingMask = 1 << ScoreBarLayer;

		Transform menus = Obj("Menus", Obj("ManagerObjects").transform).transform;
		// The in-game menus stay where they are, away from the world and each other, so that only
		// their own camera's rays reach their pause buttons; the other menus move to the camera.
		for (int i = 0; i < Menus.Length; i++)
			Place("Menus/" + Menus[i], menus, Menus[i].StartsWith("Ingame") ? new Vector3(5000 + 1000 * i, 0, 0) : Vector3.zero);

		Pool("ApplePool", "Prefabs/Apple");
		Pool("ArrowSoundsPool", "Prefabs/ArrowSound");
		Pool("ArrowFollowCameraPool", "Prefabs/ArrowFollowCamera");
		Pool("OpponentScoreTextPool", "Prefabs/OpponentScoreText");
		Pool("PlayerScoreTextPool", "Prefabs/PlayerScoreText");

		GameObject gameManager = Obj("GameManager");
		gameManager.AddComponent<GameManager>();
		gameManager.AddComponent<AudioSource>();
		Sound(gameManager.transform, "WindSound", "Sounds/Wind", true);

		music = Obj("MusicManager");
		MusicManager musicManager = music.AddComponent<MusicManager>();
		foreach (FieldInfo f in typeof(MusicManager).GetFields())   // mainMenuBirds: Sounds/MainMenuBirds, ...
			if (f.FieldType == typeof(AudioClip))
				f.SetValue(musicManager, Resources.Load<AudioClip>("Sounds/" + char.ToUpper(f.Name[0]) + f.Name.Substring(1)));
		music.SetActive(false);
		musicSources = new[] { Sound(null, "Source 1", null, true).gameObject, Sound(null, "Source 2", null, true).gameObject };
		foreach (GameObject source in musicSources)   // marked as music in the scene: the sound setting leaves them on
			source.GetComponent<SoundSource>().isMusic = true;

		Obj("AdsManager").AddComponent<AdsManager>();
		Obj("StoreManager").AddComponent<StoreManager>();
		Obj("IAPProcess").AddComponent<IAPProcess>();

		BuildLevelsManager();
		BuildPlayer();
		BuildOpponent();
		Obj("Mobs");

		cameraManager = Obj("CameraManager");
		cameraManager.AddComponent<CameraManager>();
		cameraManager.SetActive(false);
	}

	// LevelsManager with the background behind the menus (orthographic camera, textured plane) and
	// the credits text, out of the way of the world.
	static void BuildLevelsManager()
	{
		GameObject levels = Obj("LevelsManager", null, 0, new Vector3(0, -1000, 0));
		levels.AddComponent<LevelsManager>();

		Camera camera = Obj("BackgroundCamera", levels.transform, MenuBackgroundLayer, new Vector3(0, 0, -10)).AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 5;
		camera.depth = -10;
		camera.cullingMask = 1 << MenuBackgroundLayer;

		GameObject plane = Obj("BackgroundPlane", levels.transform, MenuBackgroundLayer);
		plane.transform.localRotation = Quaternion.Euler(-90, 0, 0);   // Unity's plane (10 x 10, normal +y) facing the camera
		BackgroundPlane backgroundPlane = plane.AddComponent<BackgroundPlane>();
		backgroundPlane.texture = Resources.Load<Texture2D>("Textures/Background");
		backgroundPlane.backgroundCamera = camera;
		Mesh(Obj("Plane", plane.transform, MenuBackgroundLayer), new Vector3(10, 0, 10));

		GameObject text = Obj("FullScreen Text", levels.transform, MenuBackgroundLayer, new Vector3(0, 0, -1));
		text.AddComponent<FullScreenText>().backgroundCamera = camera;
		Obj("Text", text.transform, MenuBackgroundLayer).AddComponent<UnityEngine.UI.Text>();
	}

	// PlayerPosition (ArcherPosition) > ArcherViewPoint (horizontal look, tilt control, view controls)
	// > Camera (MainCamera, vertical look) > BowCamera (the bow's layer); the archer with its Bow
	// (BowControls, string, bow sounds, right- and left-handed models with their string attach points).
	static void BuildPlayer()
	{
		playerPosition = Obj("PlayerPosition", null, 0, new Vector3(0, 1.6f, 0));
		playerPosition.AddComponent<ArcherPosition>();
		GameObject viewPoint = Obj("ArcherViewPoint", playerPosition.transform);
		viewPoint.AddComponent<MouseLookiPhone>();
		viewPoint.AddComponent<LookFromAcceleratorControl>();
		viewPoint.AddComponent<ViewControls>();
		viewPoint.AddComponent<MenuCamera>();   // where menus face; its Camera is off between levels
		GameObject cameraGO = Obj("Camera", viewPoint.transform);
		cameraGO.tag = "MainCamera";
		Camera camera = cameraGO.AddComponent<Camera>();
		camera.cullingMask = ~(1 << PlayerBowLayer | 1 << ScoreBarLayer | 1 << MenuLayer | 1 << MenuBackgroundLayer);
		cameraGO.AddComponent<AudioListener>();
		cameraGO.AddComponent<MouseLookiPhone>();
		Camera bowCamera = Obj("BowCamera", cameraGO.transform).AddComponent<Camera>();
		bowCamera.depth = 1;
		bowCamera.cullingMask = 1 << PlayerBowLayer;
		playerPosition.SetActive(false);

		archer = Obj("ArcherPlayer");
		archer.AddComponent<ArcherPlayer>();
		GameObject bow = Obj("Bow", archer.transform);
		bow.AddComponent<LineRenderer>();
		bow.AddComponent<BowEndData>();
		bow.AddComponent<BowControls>().enabled = false;   // enabled when the player takes the bow
		Sound(bow.transform, "DrawSound", "Sounds/BowDraw");
		Sound(bow.transform, "ReleaseSound", "Sounds/BowRelease");
		Sound(bow.transform, "EquipSound", "Sounds/BowEquip");
		foreach (string model in new[] { "Bow", "BowLeft" })
		{
			GameObject go = Obj(model, bow.transform);
			go.AddComponent<Animation>().clipNames = new[] { "Take 001" };
			Mesh(go, new Vector3(0.03f, 0.7f, 0.03f));
			Obj("LeftStringAttach", go.transform, 0, new Vector3(0, 0.35f, 0));
			Obj("RightStringAttach", go.transform, 0, new Vector3(0, -0.35f, 0));
		}
	}

	// OpponentPosition (ArcherPosition) > ComputerArcher with its voice and bow sounds (the voice
	// clips are the opponent's, set when a level starts).
	static void BuildOpponent()
	{
		GameObject position = Obj("OpponentPosition", null, 0, new Vector3(4, 1.6f, 0));
		position.AddComponent<ArcherPosition>();
		GameObject computer = Obj("ComputerArcher", position.transform);
		computer.AddComponent<ComputerArcher>();
		Transform voice = Obj("CharacterSounds", computer.transform).transform;
		foreach (string name in new[] { "Win", "Lose", "Miss", "Kill", "Curse", "Retaliate", "Hit" })
			Sound(voice, name, null);
		Transform bowSounds = Obj("BowSounds", computer.transform).transform;
		Sound(bowSounds, "DrawSound", "Sounds/BowDraw");
		Sound(bowSounds, "ReleaseSound", "Sounds/BowRelease");
	}

	// The children are awake; the parent wakes once they hang below it.
	static void WakeAfter(GameObject parent, params GameObject[] children)
	{
		foreach (GameObject child in children)
			child.transform.SetParent(parent.transform, false);
		parent.SetActive(true);
	}

	static GameObject Obj(string name, Transform parent = null, int layer = 0, Vector3 localPosition = default)
	{
		var go = new GameObject(name) { layer = layer };
		if (parent != null)
			go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	static void Mesh(GameObject go, Vector3 size)
	{
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "box", bounds = new Bounds(Vector3.zero, size) };
		go.AddComponent<MeshRenderer>();
	}

	static SoundSource Sound(Transform parent, string name, string clip, bool loop = false)
	{
		GameObject go = Obj(name, parent);
		AudioSource audio = go.AddComponent<AudioSource>();
		audio.clip = clip == null ? null : Resources.Load<AudioClip>(clip);
		audio.loop = loop;
		return go.AddComponent<SoundSource>();
	}

	// A prefab's copy under parent, named as the game finds it, inactive.
	static void Place(string path, Transform parent, Vector3 localPosition)
	{
		GameObject prefab = null;
		try { prefab = Resources.Load(path) as GameObject; }
		catch (Exception e) { Debug.LogException(e); }
		if (prefab == null)
		{
			Debug.LogError("Host: no layout Resources/" + path + ".txt");
			return;
		}
		var go = UnityEngine.Object.Instantiate(prefab);
		go.name = path.Substring(path.LastIndexOf('/') + 1);
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
	}

	// A pool whose prefab has no layout stays inactive (Singletons reports it if the game asks).
	static void Pool(string name, string prefabPath)
	{
		GameObject prefab = null;
		try { prefab = Resources.Load(prefabPath) as GameObject; }
		catch (Exception e) { Debug.LogException(e); }
		GameObject go = Obj(name);
		go.AddComponent<ObjectPool>().prefab = prefab;
		go.SetActive(prefab != null);
	}
}
