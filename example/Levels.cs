/*
 * The level scenes the game loads by name (LevelsManager: SceneManager.LoadSceneAsync(level name,
 * Additive)). Each builder makes what that scene would hold; they hold nothing yet (targets, ground
 * and water come with the level step).
 */
using UnityEngine;

public static class Levels
{
	public static readonly string[] Names = { "Tutorial", "Wilbur", "Bjorn", "Fitzroy", "Albert", "Leonard" };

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
	}
}
