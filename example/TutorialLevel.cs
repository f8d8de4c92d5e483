/*
 * The Tutorial scene: the deer, boar and goat flip boards (built by Levels' flip-board helper, handed
 * in by Levels.Build) and the TutorialProcess given them, as the scene would hold it.
 *
 * Placed for the tutorial's view (the player's eyes at (0, 1.6, 0), looking along +z): the level starts
 * with no tilt and the camera 20 degrees down, so the deer runs straight ahead; the boar runs 45 degrees
 * to the left, reached once the boar's step allows horizontal tilt (-50..0); the goat runs on a rock
 * above the first view, at the right edge of the turn the goat's step allows (-50..50, and up).
 */
using System;
using UnityEngine;

public static class TutorialLevel
{
	public static readonly Levels.Board Deer = new Levels.Board("Target_Deer_A", -0.5f, 14, 1.6f, 1.4f, 1);
	public static readonly Levels.Board Boar = new Levels.Board("Target_Boar", -10, 10, 1.2f, 0.8f, 1);
	public static readonly Levels.Board Goat = new Levels.Board("Target_Goat", 11, 8.6f, 1.0f, 1.0f, 1);
	public const float GoatRock = 3;   // the rock's top, where the goat stands

	public static void Build(Action<Levels.Board> flipBoard)
	{
		foreach (Levels.Board board in new[] { Deer, Boar, Goat })
			flipBoard(board);
		var rock = new GameObject("Rock") { tag = "Terrain" };
		rock.transform.position = Goat.Foot + new Vector3(0, GoatRock / 2, 0.5f);
		rock.AddComponent<BoxCollider>().size = new Vector3(3, GoatRock, 2);
		Transform goatSystem = GameObject.Find(Goat.Name + " System").transform;
		goatSystem.position += GoatRock * Vector3.up;
		Animation run = goatSystem.GetComponent<Animation>();
		run.clipPositions = Array.ConvertAll(run.clipPositions, p => p + GoatRock * Vector3.up);

		TutorialProcess process = new GameObject("TutorialProcess").AddComponent<TutorialProcess>();
		process.deer = Target(Deer);
		process.boar = Target(Boar);
		process.goat = Target(Goat);
	}

	static ArrowTarget Target(Levels.Board board) => GameObject.Find(board.Name + " System/" + board.Name).GetComponent<ArrowTarget>();
}
