/*
 * Drives the purchase of the final three, starting from the resume menu's Unlock 3 more board, and
 * then StoreManager on its own. FinalThreeReached prepares a save in which Fitzroy is the next
 * opponent. Left to itself, Buy ends at the store's error menu. The other tests wait until the log
 * shows InitiatePurchase, then hand StoreManager a result themselves using the FinalThree product.
 * The last test records every StoreManager event in a string and checks their order.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Level = LevelsManager.Level;
using Stage = LevelsManager.Stage;

// Buying the final three, and the IAP process's states beneath it.
public class BuyFinalThreeTests
{
	// Wilbur and Bjorn beaten, Fitzroy reached.
	static void FinalThreeReached(ConfigurationManager cm)
	{
		// Both stages of Wilbur and of Bjorn are unlocked and beaten, and only Fitzroy's first
		// stage is unlocked.
		foreach (Level level in new[] { Level.Wilbur, Level.Bjorn })
			foreach (Stage stage in new[] { Stage.One, Stage.Two })
			{
				cm.SetIsUnlocked(level, stage, true);
				cm.SetIsBeaten(level, stage, true);
			}
		cm.SetIsUnlocked(Level.Fitzroy, Stage.One, true);
	}

	[Fact]
	public void BuyBoardWalksAnUnpaidPlayerToTheErrorMenuAndBackToTheResumeMenu()
	{
		Launch(FinalThreeReached);
		Tap("Continue");
		Tap("Unlock 3 more");
		Until(() => Shown("Price:"));
		// The $1.99 price comes from the product metadata that FinalThree also uses.
		Assert.Contains("Unlock the last three\nopponents and finish\nthe contest.\nThis also removes ads.\nPrice: $1.99", Texts());
		Tap("Buy");
		Until(() => Shown("Contacting store..."));
		// With no purchase handed in, the Buy board ends on the store error menu. Its OK returns
		// to the unpaid resume menu, which has no Fitzroy board.
		Until(() => Shown("The store could not"));
		Tap("OK");
		Until(() => Shown("Unlock 3 more"));
		Assert.False(ConfigurationManager.Instance.areFinalThreePurchased);
		Assert.False(Shown("Fitzroy"));
		NoExceptions();
	}

	[Fact]
	public void OfflineShowsTheOfflineMenuAndOnlineRetrievesThePriceFirstCancelGoesBack()
	{
		// Starts offline, so the buy board shows the offline menu instead of contacting the store.
		Launch(FinalThreeReached, online: false);
		Tap("Continue");
		Tap("Unlock 3 more");
		Until(() => Shown("Please go online"));
		Assert.Contains(Host.Screen(), t => t.Text == "The last three");
		Tap("OK");
		// Once online again, the details must be fetched before the price shows. Cancel must never
		// have started a purchase.
		Host.SetOnline(true);
		Tap("Unlock 3 more");
		Until(() => Shown("Getting details..."));
		Until(() => Shown("Price: $1.99"));
		Tap("Cancel");
		Until(() => Shown("Unlock 3 more"));
		Assert.DoesNotContain(Engine.LogHistory, l => l.Contains("InitiatePurchase"));
		NoExceptions();
	}

	[Fact]
	public void StoreCancelTakesTheFailurePathWithoutAnErrorMenu()
	{
		Launch(FinalThreeReached);
		Tap("Continue");
		Tap("Unlock 3 more");
		Tap("Buy");
		Until(() => Logged("InitiatePurchase") > 0);
		// A user cancel returns to the resume menu, and two more seconds must pass without the
		// error menu appearing.
		StoreManager.Instance.OnPurchaseFailed(FinalThree(), PurchaseFailureReason.UserCancelled);
		Until(() => Shown("Unlock 3 more"));
		Host.Wait(2);
		Assert.False(Shown("The store could not"));
		NoExceptions();
	}

	[Fact]
	public void PaidPurchaseIsSavedOpensTheFinalThreeAndStopsTheAds()
	{
		string dir = Launch(FinalThreeReached);
		Tap("Continue");
		Tap("Unlock 3 more");
		Tap("Buy");
		Until(() => Logged("InitiatePurchase") > 0);
		// A completed purchase shows the thank-you menu, and its OK leads to a resume menu with
		// Fitzroy and no Unlock board.
		Assert.Equal(PurchaseProcessingResult.Complete, StoreManager.Instance.ProcessPurchase(new PurchaseEventArgs(FinalThree())));
		Until(() => Shown("Thank you!"));
		Tap("OK");
		Until(() => Shown("Fitzroy the Swift"));
		Assert.False(Shown("Unlock 3 more"));
		NoExceptions();

		// The restart reads the saved flag. After one second, an interstitial request must neither
		// initialise ads nor show one.
		Game.Start(dir);
		Assert.True(ConfigurationManager.Instance.areFinalThreePurchased);
		Engine.Run(1);
		AdsManager.Instance.ShowInterstitial();
		Assert.False(UnityEngine.Advertisements.Advertisement.isInitialized);
		Assert.Equal(0, UnityEngine.Advertisements.Advertisement.ShowCount);
	}

	[Fact]
	public void BuyOfferAtTheFinalThreeFallsBackToTheMainMenu()
	{
		Launch(FinalThreeReached);
		Until(() => Shown("Continue"));
		LevelsManager.instance.FadeToBuyFinalThree();   // as GameManager does when an unpaid player reaches Fitzroy
		Tap("Cancel");
		Until(() => Shown("Other game 1"));   // the main menu
		NoExceptions();
	}

	[Fact]
	public void RestoreRunsOnlyOnIPhone()
	{
		foreach (RuntimePlatform platform in new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer })
		{
			Launch(FinalThreeReached);
			// The platform is set after launch, so only the restore call depends on it.
			Engine.Platform = platform;
			Tap("Continue");
			Tap("Unlock 3 more");
			Until(() => Shown("Price:"));
			// The restore command is sent straight to the IAP menu rather than through a board.
			UnityEngine.Object.FindObjectOfType<IAPMenu>().OnOptionChosen(Menu.Command.RestorePurchases);
			Host.Wait(5);
			Assert.Equal(platform == RuntimePlatform.IPhonePlayer, Engine.LogHistory.Contains("Log: Purchasing: RestoreTransactions"));
			NoExceptions();
		}
	}
}

// StoreManager: purchases saved by product, failures and cancels told apart, unknown products.
public class StoreManagerTests
{
	[Fact]
	public void ProcessesPurchasesAndFailuresIntoItsEvents()
	{
		TestWorld.Fresh();
		TranslationManager.Instance.LoadLanguage(SystemLanguage.English);
		StoreManager store = TestWorld.Place<StoreManager>("StoreManager");
		// Each handler appends its event to this string, so the assertion at the end checks both
		// the events and their order.
		string said = "";
		store.onPurchaseSuccess += id => said += "bought " + id + ";";
		store.onError += e => said += "error " + e + ";";
		store.onCancelled += () => said += "cancelled;";
		store.onInitialized += () => said += "initialised;";
		// Runs 0.2 s of game time so that initialisation can finish and fire onInitialized.
		Engine.Run(0.2f);
		Assert.True(store.IsInitialized());

		string thorn = store.GetIPAKey(StoreManager.BMProduct.ThornTree);
		// A thorn-tree purchase counts as buying something, but not as buying the final three.
		store.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition(thorn, ProductType.NonConsumable), null)));
		Assert.True(store.HasPurchasedAnything());
		Assert.False(store.HasPurchasedFinalThree());
		store.ProcessPurchase(new PurchaseEventArgs(FinalThree()));
		Assert.True(store.HasPurchasedFinalThree());

		store.OnPurchaseFailed(FinalThree(), PurchaseFailureReason.UserCancelled);
		store.OnPurchaseFailed(FinalThree(), PurchaseFailureReason.PaymentDeclined);
		store.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
		store.Purchase("unknown");
		// A user cancel raises onCancelled, while a declined payment, a failed initialisation and
		// an unknown product id each raise onError.
		Assert.Equal("initialised;bought " + thorn + ";bought " + FinalThree().definition.id +
			";cancelled;error PaymentDeclined;error PurchasingUnavailable;error unknown not found;", said);
	}
}
