/*
 * Checks on a launched game that interstitial ads show only while nothing has been bought, and
 * that the review prompt saves each answer and asks only when its rules allow. The ad tests count
 * shows through Advertisement.ShowCount. The review tests hand the screen from the main menu to an
 * AskForReviewProcess and back through its callback, then read the answers ConfigurationManager
 * kept. The last test checks ShouldAskForReview alone in a fresh test world, one condition at a
 * time.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Ads while nothing is purchased.
public class AdsTests
{
	[Fact]
	public void LaunchInitialisesTheAdsAndAnInterstitialShowsBetweenLevelsWhileNothingIsBought()
	{
		Launch();
		Until(() => Shown("New game"));
		Assert.True(Advertisement.isInitialized);
		AdsManager.Instance.ShowInterstitial();   // as GameManager does when Ok leads to the next level
		Assert.Equal(1, Advertisement.ShowCount);
		NoExceptions();
	}

	[Fact]
	public void AnyPurchaseStopsTheInterstitials()
	{
		Launch();
		Engine.Run(0.1f);
		// A single purchase flag is enough to block the interstitial, while the ads stay
		// initialised.
		ConfigurationManager.Instance.isThornTreePurchased = true;
		AdsManager.Instance.ShowInterstitial();
		Assert.True(Advertisement.isInitialized);
		Assert.Equal(0, Advertisement.ShowCount);
	}
}

// The review prompt, a public call for a caller; the main menu's plug-in prompt.
public class AskForReviewTests
{
	// A caller takes the screen from the main menu, asks, and brings the main menu back when done.
	static AskForReviewProcess AskFromTheMainMenu(string answer)
	{
		Until(() => Shown("New game"));
		Singletons.mainMenu.OnOptionChosen(Menu.Command.None);
		Host.Wait(3);
		var asker = new GameObject("Caller").AddComponent<AskForReviewProcess>();
		// The callback restores the main menu, which is what lets the helper wait for "New game"
		// after the tap.
		asker.AskForReview(Singletons.mainMenu.cameraTransform, () => Singletons.mainMenu.Show());
		Until(() => Shown("Enjoying the game?"));
		Tap(answer);
		Until(() => Shown("New game"));
		NoExceptions();
		return asker;
	}

	[Fact]
	public void NeverIsSavedAndTheMainMenuAsksThePlugIn()
	{
		string dir = Launch();
		Until(() => Logged("EtceteraAndroid: askForReview(20, 200, 200, Rate this game, Enjoying the game?") > 0);
		AskFromTheMainMenu("Never");
		// Starting again from the same data directory shows the answer was written to the save,
		// not only held in memory.
		Game.Start(dir);
		Assert.True(ConfigurationManager.Instance.askForReview_hasUserDeclinedToRate);
		Assert.True((DateTime.Now - ConfigurationManager.Instance.askForReview_dateOfLastRequest).TotalMinutes < 5);
	}

	[Fact]
	public void OkSavesRatedAndLaterOnlyTheRequestDate()
	{
		foreach (string answer in new[] { "OK", "Later" })
		{
			Launch();
			AskFromTheMainMenu(answer);
			ConfigurationManager cm = ConfigurationManager.Instance;
			// OK marks the current version as rated and Later does not; neither counts as
			// declining, and both record the request date.
			Assert.Equal(answer == "OK", cm.askForReview_hasUserRatedCurrentVersion);
			Assert.False(cm.askForReview_hasUserDeclinedToRate);
			Assert.NotEqual(DateTime.MinValue, cm.askForReview_dateOfLastRequest);
		}
	}

	[Fact]
	public void ShouldAskForReviewFollowsItsRules()
	{
		TestWorld.Fresh();
		var asker = TestWorld.Place<AskForReviewProcess>("Asker");
		ConfigurationManager cm = ConfigurationManager.Instance;
		// Fifteen stages played is the threshold: 14 is refused and 15 is allowed.
		cm.askForReview_stagesPlayed = 14;
		Assert.False(asker.ShouldAskForReview());
		cm.askForReview_stagesPlayed = 15;
		Assert.True(asker.ShouldAskForReview());
		// A request 19.9 days ago is too recent and one 20.1 days ago passes, so the gap sits at
		// twenty days.
		cm.askForReview_dateOfLastRequest = DateTime.Now.AddDays(-19.9);
		Assert.False(asker.ShouldAskForReview());
		cm.askForReview_dateOfLastRequest = DateTime.Now.AddDays(-20.1);
		Assert.True(asker.ShouldAskForReview());
		// No connection blocks asking, while carrier data counts as reachable.
		Engine.InternetReachability = NetworkReachability.NotReachable;
		Assert.False(asker.ShouldAskForReview());
		Engine.InternetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		// Having rated and having declined each block the prompt on their own.
		cm.askForReview_hasUserRatedCurrentVersion = true;
		Assert.False(asker.ShouldAskForReview());
		cm.askForReview_hasUserRatedCurrentVersion = false;
		cm.askForReview_hasUserDeclinedToRate = true;
		Assert.False(asker.ShouldAskForReview());
	}
}
