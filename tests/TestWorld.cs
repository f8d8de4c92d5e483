using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh stand-in world for each test: the engine reset, an empty save folder, and the game's
// plain singletons (which outlive an engine reset) forgotten.
public static class TestWorld
{
	public static string Fresh()
	{
		Engine.Reset();
		foreach (Type type in new[] { typeof(ConfigurationManager), typeof(TranslationManager) })
			type.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		string saveFolder = Path.Combine(Path.GetTempPath(), "archery-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(saveFolder);
		Engine.PersistentDataPath = saveFolder;
		return saveFolder;
	}

	public static T Place<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}
}
