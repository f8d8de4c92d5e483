global using static TestWorld;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh stand-in world for each test: the engine reset, an empty save folder, and the game's
// plain singletons (which outlive an engine reset) forgotten. Then the helpers every test class
// shares to play through the host's scene: a launch on a prepared save, waiting, the screen's
// texts, taps on them, the log.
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

	public static TComponent Place<TComponent>(string name) where TComponent : Component
	{
		return new GameObject(name).AddComponent<TComponent>();
	}

	// A launch on a save that an earlier run left: the tutorial seen and, unless firstTime, the
	// first-time menus and messages too, then what prepare changes. Returns the save folder.
	public static string Launch(Action<ConfigurationManager> prepare = null, bool firstTime = false,
		SystemLanguage language = SystemLanguage.English, bool editor = false, bool online = true)
	{
		string dir = Fresh();
		ConfigurationManager cm = ConfigurationManager.Instance;
		cm.hasShownTutorial = true;
		if (!firstTime)
			cm.askedHandedness = cm.hasShownKeepTargetUpTip = cm.hasShownFingerControlTip = cm.hasShownMessage_YourChallengeBegins = true;
		prepare?.Invoke(cm);
		Game.Start(dir, language, editor, online);
		return dir;
	}

	public static string T(string key) => TranslationManager.Instance.GetText(key);

	public static string[] Texts() => Host.Screen().Select(s => s.Text).ToArray();

	// A visible text holds the given one.
	public static bool Shown(string text) => Texts().Any(s => s.Contains(text));

	// Runs frames until the condition holds (at most the given game time).
	public static void Until(Func<bool> condition, float seconds = 20)
	{
		for (int i = 0; i < seconds / 0.02f && !condition(); i++)
			Host.Frame();
		Assert.True(condition(), "still waiting at " + Time.time + " s; screen: " + string.Join(" | ", Host.Screen()));
	}

	// Waits for the board with the text to be up, its menu taking touches and its boards flapped in.
	public static void Up(string text)
	{
		Until(() => Shown(text) && UnityEngine.Object.FindObjectsOfType<TextMesh>()
			.Any(m => m.text == text && m.GetComponentInParent<Menu>() is Menu menu && menu.isInteractionAllowed));
		Host.Wait(1.5f);
	}

	public static void Tap(string text)
	{
		Up(text);
		Assert.True(Host.TapText(text), text);
	}

	public static int Logged(string text) => Engine.LogHistory.Count(l => l.Contains(text));

	public static void NoExceptions() =>
		Assert.False(Engine.LogHistory.Any(l => l.StartsWith("Exception")), string.Join("\n", Engine.LogHistory.Where(l => l.StartsWith("Exception"))));

	// The final three as the billing stand-in lists them; handed to the game's StoreManager by test
	// code, a paid purchase.
	public static Product FinalThree() => new Product(new ProductDefinition(
		StoreManager.Instance.GetIPAKey(StoreManager.BMProduct.FinalThree), ProductType.NonConsumable), new ProductMetadata("$1.99", "x"));
}
