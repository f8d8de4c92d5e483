using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;
using Level = LevelsManager.Level;
using Stage = LevelsManager.Stage;

// Job 19: the save through the ES2 replacement, loaded on the next start; older versions upgraded.
public class SaveTests
{
	// The next start of the game's configuration on the same save folder.
	static ConfigurationManager Reload()
	{
		typeof(ConfigurationManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		return ConfigurationManager.Instance;
	}

	[Fact]
	public void PlayersChoiceIsSavedEncryptedAndLoadedOnTheNextStart()
	{
		string dir = Walk.Launch();
		Walk.Tap("New game");
		Walk.Tap("Left-handed");
		Host.Wait(3);
		Game.Start(dir);
		Assert.False(ConfigurationManager.Instance.isRightHanded);
		Assert.True(ConfigurationManager.Instance.askedHandedness);
		string bytes = Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(dir, "configuration.dat")));
		Assert.DoesNotContain("isRightHanded", bytes);
		Walk.NoExceptions();
	}

	[Fact]
	public void EveryValueHighscoresUnlockedAndBeatenRoundTrip()
	{
		string dir = TestWorld.Fresh();
		ConfigurationManager cm = ConfigurationManager.Instance;
		PropertyInfo[] values = typeof(ConfigurationManager).GetProperties().Where(p => p.CanWrite).ToArray();
		object Changed(PropertyInfo p) =>
			p.PropertyType == typeof(bool) ? !(bool)p.GetValue(cm) :
			p.PropertyType == typeof(int) ? 7 :
			p.PropertyType == typeof(float) ? 0.25f :
			(object)new DateTime(2020, 5, 6, 7, 8, 9);
		object[] expected = values.Select(Changed).ToArray();
		for (int i = 0; i < values.Length; i++)
			values[i].SetValue(cm, expected[i]);
		cm.SetHighScore(Level.Bjorn, 1234);
		cm.SetTotalScore();
		cm.SetIsUnlocked(Level.Albert, Stage.Two, true);
		cm.SetIsBeaten(Level.Fitzroy, Stage.One, true);

		cm = Reload();
		Assert.Equal(expected, values.Select(p => p.GetValue(cm)));
		Assert.Equal(1234, cm.GetHighScore(Level.Bjorn));
		Assert.Equal(1234, cm.GetTotalHighscore());
		Assert.True(cm.GetIsUnlocked(Level.Albert, Stage.Two));
		Assert.False(cm.GetIsUnlocked(Level.Albert, Stage.One));
		Assert.True(cm.GetIsBeaten(Level.Fitzroy, Stage.One));
		Assert.Equal(Stage.Two, cm.GetFirstNonBeatenStage(Level.Fitzroy));
		string bytes = string.Concat(Directory.GetFiles(dir, "*.dat").Select(f => Encoding.Latin1.GetString(File.ReadAllBytes(f))));
		foreach (string plain in new[] { "music", "Bjorn", "Albert_Two", "true", "1234" })
			Assert.DoesNotContain(plain, bytes);
	}

	// A save that is not encrypted with the game's password is refused as one with a wrong password
	// is, so a hand-written plain save cannot mark the final three as bought.
	[Fact]
	public void APlainOrWronglyEncryptedSaveIsRefusedAndBuysNothing()
	{
		foreach (Action<ES2Settings> wrong in new Action<ES2Settings>[] { s => s.encrypt = false, s => s.encryptionPassword = "another" })
		{
			TestWorld.Fresh();
			wrong((ES2Settings)typeof(ConfigurationManager).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ConfigurationManager.Instance));
			ConfigurationManager.Instance.areFinalThreePurchased = true;
			Assert.Throws<InvalidDataException>(() => Reload());
		}
	}

	[Fact]
	public void AnOlderSaveResetsTheReviewStateOnce()
	{
		string dir = TestWorld.Fresh();
		ConfigurationManager cm = ConfigurationManager.Instance;
		cm.askForReview_hasUserDeclinedToRate = true;
		cm.askForReview_hasUserRatedCurrentVersion = true;
		cm.askForReview_stagesPlayed = 20;
		cm.newsIndex = 3;
		cm.music = false;
		var settings = (ES2Settings)typeof(ConfigurationManager).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cm);
		ES2.Save(8, Path.Combine(dir, "configuration.dat") + "?tag=version", settings);

		cm = Reload();
		Assert.False(cm.askForReview_hasUserRatedCurrentVersion);
		Assert.Equal(0, cm.askForReview_stagesPlayed);
		Assert.Equal(0, cm.newsIndex);
		Assert.True(cm.askForReview_hasUserDeclinedToRate);
		Assert.False(cm.music);
		Assert.Equal(new[] { "resetAskForReview()" }, Prime31.EtceteraAndroid.Calls);

		cm.askForReview_stagesPlayed = 5;
		cm = Reload();
		Assert.Equal(5, cm.askForReview_stagesPlayed);
		Assert.Single(Prime31.EtceteraAndroid.Calls);
	}
}
