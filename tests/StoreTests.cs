using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Level = LevelsManager.Level;
using Stage = LevelsManager.Stage;

// Walking the host's scene: launches on a prepared save, waiting for a text, tapping it.
public static class Walk
{
	// A save as an earlier run leaves it (tutorial seen, and what prepare sets), then a launch on it.
	public static string Launch(Action<ConfigurationManager> prepare = null, bool online = true)
	{
		string dir = TestWorld.Fresh();
		ConfigurationManager.Instance.hasShownTutorial = true;
		prepare?.Invoke(ConfigurationManager.Instance);
		Game.Start(dir, online: online);
		return dir;
	}

	// Wilbur and Bjorn beaten, Fitzroy reached.
	public static void FinalThreeReached(ConfigurationManager cm)
	{
		foreach (Level level in new[] { Level.Wilbur, Level.Bjorn })
			foreach (Stage stage in new[] { Stage.One, Stage.Two })
			{
				cm.SetIsUnlocked(level, stage, true);
				cm.SetIsBeaten(level, stage, true);
			}
		cm.SetIsUnlocked(Level.Fitzroy, Stage.One, true);
	}

	// Runs frames until a visible text contains the given one, then lets its menu come to rest.
	public static string Find(string text, float settle = 1.5f)
	{
		for (int i = 0; i < 80; i++)
		{
			ScreenText found = Host.Screen().FirstOrDefault(s => s.Text.Contains(text));
			if (found.Text != null)
			{
				Host.Wait(settle);
				return found.Text;
			}
			Host.Wait(0.25f);
		}
		throw new Xunit.Sdk.XunitException("never shown: " + text + "\n" + string.Join("\n", Engine.LogHistory));
	}

	public static void Tap(string text)
	{
		Find(text);
		Assert.True(Host.TapText(text), text);
	}

	public static bool Shows(string text) => Host.Screen().Any(s => s.Text.Contains(text));

	public static void RunUntilLogged(string line)
	{
		for (int i = 0; i < 500 && !Engine.LogHistory.Any(l => l.Contains(line)); i++)
			Host.Frame();
		Assert.Contains(Engine.LogHistory, l => l.Contains(line));
	}

	public static void NoExceptions() => Assert.DoesNotContain(Engine.LogHistory, l => l.StartsWith("Exception"));

	public static Product FinalThree() => new Product(new ProductDefinition(
		StoreManager.Instance.GetIPAKey(StoreManager.BMProduct.FinalThree), ProductType.NonConsumable), new ProductMetadata("$1.99", "x"));
}

// Job 14: buying the final three, and the IAP process's states beneath it.
public class BuyFinalThreeTests
{
	[Fact]
	public void BuyBoardWalksAnUnpaidPlayerToTheErrorMenuAndBackToTheResumeMenu()
	{
		Walk.Launch(Walk.FinalThreeReached);
		Walk.Tap("Continue");
		Walk.Tap("Unlock 3 more");
		Assert.Equal("Unlock the last three\nopponents and finish\nthe contest.\nThis also removes ads.\nPrice: $1.99", Walk.Find("Price:"));
		Walk.Tap("Buy");
		Walk.Find("Contacting store...", 0);
		Walk.Find("The store could not");
		Walk.Tap("OK");
		Walk.Find("Unlock 3 more");
		Assert.False(ConfigurationManager.Instance.areFinalThreePurchased);
		Assert.False(Walk.Shows("Fitzroy"));
		Walk.NoExceptions();
	}

	[Fact]
	public void OfflineShowsTheOfflineMenuAndOnlineRetrievesThePriceFirstCancelGoesBack()
	{
		Walk.Launch(Walk.FinalThreeReached, online: false);
		Walk.Tap("Continue");
		Walk.Tap("Unlock 3 more");
		Walk.Find("Please go online");
		Assert.Contains(Host.Screen(), t => t.Text == "The last three");
		Walk.Tap("OK");
		Host.SetOnline(true);
		Walk.Tap("Unlock 3 more");
		Walk.Find("Getting details...", 0);
		Walk.Find("Price: $1.99");
		Walk.Tap("Cancel");
		Walk.Find("Unlock 3 more");
		Assert.DoesNotContain(Engine.LogHistory, l => l.Contains("InitiatePurchase"));
		Walk.NoExceptions();
	}

	[Fact]
	public void StoreCancelTakesTheFailurePathWithoutAnErrorMenu()
	{
		Walk.Launch(Walk.FinalThreeReached);
		Walk.Tap("Continue");
		Walk.Tap("Unlock 3 more");
		Walk.Tap("Buy");
		Walk.RunUntilLogged("InitiatePurchase");
		StoreManager.Instance.OnPurchaseFailed(Walk.FinalThree(), PurchaseFailureReason.UserCancelled);
		Walk.Find("Unlock 3 more");
		Host.Wait(2);
		Assert.False(Walk.Shows("The store could not"));
		Walk.NoExceptions();
	}

	[Fact]
	public void PaidPurchaseIsSavedOpensTheFinalThreeAndStopsTheAds()
	{
		string dir = Walk.Launch(Walk.FinalThreeReached);
		Walk.Tap("Continue");
		Walk.Tap("Unlock 3 more");
		Walk.Tap("Buy");
		Walk.RunUntilLogged("InitiatePurchase");
		Assert.Equal(PurchaseProcessingResult.Complete, StoreManager.Instance.ProcessPurchase(new PurchaseEventArgs(Walk.FinalThree())));
		Walk.Find("Thank you!");
		Walk.Tap("OK");
		Walk.Find("Fitzroy the Swift");
		Assert.False(Walk.Shows("Unlock 3 more"));
		Walk.NoExceptions();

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
		Walk.Launch(Walk.FinalThreeReached);
		Walk.Find("Continue");
		LevelsManager.instance.FadeToBuyFinalThree();   // as GameManager does when an unpaid player reaches Fitzroy
		Walk.Tap("Cancel");
		Walk.Find("Other game 1");   // the main menu
		Walk.NoExceptions();
	}

	[Fact]
	public void RestoreRunsOnlyOnIPhone()
	{
		foreach (RuntimePlatform platform in new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer })
		{
			Walk.Launch(Walk.FinalThreeReached);
			Engine.Platform = platform;
			Walk.Tap("Continue");
			Walk.Tap("Unlock 3 more");
			Walk.Find("Price:");
			UnityEngine.Object.FindObjectOfType<IAPMenu>().OnOptionChosen(Menu.Command.RestorePurchases);
			Host.Wait(5);
			Assert.Equal(platform == RuntimePlatform.IPhonePlayer, Engine.LogHistory.Contains("Log: Purchasing: RestoreTransactions"));
			Walk.NoExceptions();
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
		string said = "";
		store.onPurchaseSuccess += id => said += "bought " + id + ";";
		store.onError += e => said += "error " + e + ";";
		store.onCancelled += () => said += "cancelled;";
		store.onInitialized += () => said += "initialised;";
		Engine.Run(0.2f);
		Assert.True(store.IsInitialized());
		Assert.True(store.GetPrice(store.GetIPAKey(StoreManager.BMProduct.FinalThree), out _, out string price));
		Assert.Equal("$1.99", price);

		string thorn = store.GetIPAKey(StoreManager.BMProduct.ThornTree);
		store.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition(thorn, ProductType.NonConsumable), null)));
		Assert.True(store.HasPurchasedAnything());
		Assert.False(store.HasPurchasedFinalThree());
		store.ProcessPurchase(new PurchaseEventArgs(Walk.FinalThree()));
		Assert.True(store.HasPurchasedFinalThree());

		store.OnPurchaseFailed(Walk.FinalThree(), PurchaseFailureReason.UserCancelled);
		store.OnPurchaseFailed(Walk.FinalThree(), PurchaseFailureReason.PaymentDeclined);
		store.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
		store.Purchase("unknown");
		Assert.Equal("initialised;bought " + thorn + ";bought " + Walk.FinalThree().definition.id +
			";cancelled;error PaymentDeclined;error PurchasingUnavailable;error unknown not found;", said);
	}
}
