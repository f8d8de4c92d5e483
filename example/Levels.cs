/*
 * The level scenes the game loads by name (LevelsManager: SceneManager.LoadSceneAsync(level name,
 * Additive)). Each builder makes what that scene would hold: the ground (tag Terrain), a handful of
 * animal flip boards, and in Wilbur a pond (WaterTarget, tag Water, layer Water), in Bjorn a
 * catapult that flings ducks (Resources/Prefabs/Target_Duck). The Tutorial scene is TutorialLevel's.
 *
 * The world as the main scene has it: the player's eyes at (0, 1.6, 0) looking along +z (the player
 * may turn 50 degrees either way, 30 in Albert), the opponent's release point at (4, 1.4, 0). Each
 * board stands on the ground in front of both, so that neither archer's line to one board crosses
 * another: a parent "<name> System" (the board's system root, turned so that its forward points up,
 * as Animal reads the board's middle along it, with the board's looping clip that runs it to and fro
 * along x: the game plays it when the stage starts, and a board shows once it moves) and the board
 * "Target_<Animal>..." upright below it (its pivot at its foot, a box mesh whose renderer bounds give
 * its height, a box collider tagged Animal, its movement sound), which flips over about its x axis
 * when killed.
 */
using UnityEngine;

public static class Levels
{
	public static readonly string[] Names = { "Tutorial", "Wilbur", "Bjorn", "Fitzroy", "Albert", "Leonard" };

	// A board: its name (the prefix sets health and multiplier), its foot on the ground (x, z), its
	// width and height, and how far it runs along x and back in each round of its looping clip.
	public readonly struct Board
	{
		public readonly string Name;
		public readonly float X, Z, Width, Height, Run;

		public Board(string name, float x, float z, float width, float height, float run = 2)
		{
			Name = name;
			X = x;
			Z = z;
			Width = width;
			Height = height;
			Run = run;
		}

		public Vector3 Foot => new Vector3(X, 0, Z);
	}

	public const float RunSeconds = 8;

	public static readonly Board[] Wilbur =
	{
		new Board("Target_Boar", 3, 18, 1.2f, 0.8f),
		new Board("Target_Deer_A", -6, 25, 1.6f, 1.4f),
		new Board("Target_Goat", 8, 32, 1.0f, 1.0f),
		new Board("Target_Fox", -2, 40, 0.8f, 0.5f),
	};

	public static readonly Board[] Bjorn =
	{
		new Board("Target_Boar", -4, 20, 1.2f, 0.8f),
		new Board("Target_Deer_A", 6, 28, 1.6f, 1.4f),
		new Board("Target_Goat", -9, 36, 1.0f, 1.0f),
	};

	public static readonly Board[] Fitzroy =
	{
		new Board("Target_Mse", 2, 30, 2.0f, 1.8f),
		new Board("Target_Hase", -5, 22, 0.6f, 0.5f),
		new Board("Target_Goat", 10, 26, 1.0f, 1.0f),
		new Board("Target_Fox", -10, 38, 0.8f, 0.5f),
	};

	public static readonly Board[] Albert =
	{
		new Board("Target_Deer_A", -3, 30, 1.6f, 1.4f),
		new Board("Target_Boar", 6, 22, 1.2f, 0.8f),
		new Board("Target_Goat", 12, 40, 1.0f, 1.0f),
		new Board("Target_Fox", -8, 46, 0.8f, 0.5f),
	};

	public static readonly Board[] Leonard =
	{
		new Board("Target_Boar", 2, 20, 1.2f, 0.8f),
		new Board("Target_Deer_A", -7, 34, 1.6f, 1.4f),
		new Board("Target_Mse", 9, 45, 2.0f, 1.8f),
		new Board("Target_Goat", -4, 62, 1.0f, 1.0f),
		new Board("Target_Fox", 5, 28, 0.8f, 0.5f),
	};

	public static void Register()
	{
		foreach (string name in Names)
		{
			string level = name;
			Engine.RegisterScene(level, () => Build(level));
		}
	}

	static void Build(string level)
	{
		Board[] boards;
		switch (level)
		{
			case "Wilbur": boards = Wilbur; break;
			case "Bjorn": boards = Bjorn; break;
			case "Fitzroy": boards = Fitzroy; break;
			case "Albert": boards = Albert; break;
			case "Leonard": boards = Leonard; break;
			case "Tutorial": TutorialLevel.Build(FlipBoard); boards = new Board[0]; break;
			default: return;
		}
		Box("Terrain", "Terrain", 0, new Vector3(0, -0.5f, 50), new Vector3(400, 1, 400));
		foreach (Board board in boards)
			FlipBoard(board);
		if (level == "Wilbur")
		{
			// A pond left of the boar's line, short of the boards; the component stays off, as in a
			// scene where the water is no target of the stage (it would never leave the target list).
			Box("Pond", "Water", (int)Layers.Layer.Water, new Vector3(-5, -0.48f, 10), new Vector3(6, 1, 6)).AddComponent<WaterTarget>().enabled = false;
		}
		if (level == "Bjorn")
			Catapult(new Vector3(-14, 0, 30));
	}

	static GameObject Box(string name, string tag, int layer, Vector3 position, Vector3 size)
	{
		var go = new GameObject(name) { tag = tag, layer = layer };
		go.transform.position = position;
		go.AddComponent<BoxCollider>().size = size;
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "box", bounds = new Bounds(Vector3.zero, size) };
		go.AddComponent<MeshRenderer>();
		return go;
	}

	static void FlipBoard(Board b)
	{
		var root = new GameObject(b.Name + " System");
		root.transform.position = b.Foot;
		root.transform.rotation = Quaternion.Euler(-90, 0, 0);   // forward up
		Animation run = root.AddComponent<Animation>();
		run.clipNames = new[] { "Run" };
		run.clipLengths = new[] { RunSeconds };
		run.clipPositions = new[] { b.Foot, b.Foot + new Vector3(b.Run, 0, 0), b.Foot };
		run.wrapMode = WrapMode.Loop;
		var go = new GameObject(b.Name) { tag = "Animal" };
		go.transform.SetParent(root.transform, false);
		go.transform.localRotation = Quaternion.Euler(90, 0, 0);   // upright, facing the archers
		Vector3 size = new Vector3(b.Width, b.Height, 0.1f), center = new Vector3(0, b.Height / 2, 0);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "box", bounds = new Bounds(center, size) };
		go.AddComponent<MeshRenderer>();
		BoxCollider collider = go.AddComponent<BoxCollider>();
		collider.center = center;
		collider.size = size;
		Sound(go, "Sounds/TargetMove", true);
		AnimalFlipBoardTarget target = go.AddComponent<AnimalFlipBoardTarget>();
		target.flipAxis = AnimalFlipBoardTarget.Axis.x;
		target.killSound = Resources.Load<AudioClip>("Sounds/AnimalKill");
		target.appearanceSound = Resources.Load<AudioClip>("Sounds/AnimalAppear");
	}

	// A catapult whose arm swings about the catapult's y axis, turned to lie along the world's z:
	// cocked back to the left, it flings its duck up and to the right across the player's view.
	static void Catapult(Vector3 position)
	{
		var go = new GameObject("Catapult");
		go.transform.position = position;
		go.transform.rotation = Quaternion.Euler(90, 0, 0);
		Sound(new GameObject("CockingSound"), "Sounds/CatapultCocking", false).transform.SetParent(go.transform, false);
		Sound(new GameObject("FireSound"), "Sounds/CatapultFire", false).transform.SetParent(go.transform, false);
		Sound(new GameObject("ReleaseSound"), "Sounds/CatapultRelease", false).transform.SetParent(go.transform, false);
		var arm = new GameObject("Catapult_Arm");
		arm.transform.SetParent(go.transform, false);
		arm.transform.localPosition = new Vector3(0, 0, -1);   // 1 m up
		var projectile = new GameObject("ProjectilePosition");
		projectile.transform.SetParent(arm.transform, false);
		projectile.transform.position = position + new Vector3(-1.5f, 2.5f, 0);
		projectile.transform.rotation = Quaternion.Euler(0, 0, -160);   // its -x to the right, 20 degrees up
		Catapult catapult = go.AddComponent<Catapult>();
		catapult.catapultNumber = 1;
		catapult.projectilePrefab = Resources.Load<GameObject>("Prefabs/Target_Duck");
	}

	static GameObject Sound(GameObject go, string clip, bool loop)
	{
		AudioSource audio = go.AddComponent<AudioSource>();
		audio.clip = Resources.Load<AudioClip>(clip);
		audio.loop = loop;
		go.AddComponent<SoundSource>();
		return go;
	}
}
