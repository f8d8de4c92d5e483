using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The save through the ES2 replacement, loaded on the next start; older versions upgraded.
public class SaveTests
{
	// The next start of the game's configuration on the same save folder.
	static ConfigurationManager Reload()
	{
		typeof(ConfigurationManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		return ConfigurationManager.Instance;
	}

	static ES2Settings Settings() =>
		(ES2Settings)typeof(ConfigurationManager).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ConfigurationManager.Instance);

	[Fact]
	public void PlayersChoiceIsSavedAndLoadedOnTheNextStart()
	{
		string dir = Launch(firstTime: true);
		Tap("New game");
		Tap("Left-handed");
		Host.Wait(3);
		Game.Start(dir);
		Assert.False(ConfigurationManager.Instance.isRightHanded);
		Assert.True(ConfigurationManager.Instance.askedHandedness);
		NoExceptions();
	}

	// A save that is not encrypted with the game's password is refused as one with a wrong password
	// is, so a hand-written plain save cannot mark the final three as bought.
	[Fact]
	public void APlainOrWronglyEncryptedSaveIsRefusedAndBuysNothing()
	{
		foreach (Action<ES2Settings> wrong in new Action<ES2Settings>[] { s => s.encrypt = false, s => s.encryptionPassword = "another" })
		{
			TestWorld.Fresh();
			wrong(Settings());
			ConfigurationManager.Instance.areFinalThreePurchased = true;
			Assert.Throws<InvalidDataException>(() => Reload());
		}
	}

	// A save from before a level or the total was kept still loads, with the new entries at zero.
	[Fact]
	public void ASaveWithoutSomeHighscoresLoadsThemAsZero()
	{
		string dir = TestWorld.Fresh();
		ConfigurationManager.Instance.SetHighScore(LevelsManager.Level.Wilbur, 70);
		var old = new System.Collections.Generic.Dictionary<string, int> { { "Wilbur", 70 } };
		ES2.Save(old, Path.Combine(dir, "highscores.dat"), Settings());

		ConfigurationManager cm = Reload();
		Assert.Equal(70, cm.GetHighScore(LevelsManager.Level.Wilbur));
		Assert.Equal(0, cm.GetHighScore(LevelsManager.Level.Leonard));
		Assert.Equal(0, cm.GetTotalHighscore());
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
		ES2.Save(8, Path.Combine(dir, "configuration.dat") + "?tag=version", Settings());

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
