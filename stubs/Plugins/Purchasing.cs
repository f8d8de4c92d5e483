// Unity IAP (UnityEngine.Purchasing): a stand-in for the billing service that takes no payments.
// Initialize answers the game's StoreManager a few frames later with the products it was given
// (neutral title, price "$1.99"); offline it gives no answer, as the game's IAPProcess expects (it
// initialises again once online). Every purchase is logged ("InitiatePurchase") and answered with
// PaymentDeclined; RestoreTransactions answers false. Nothing here can make it pay: only test code
// may build a PurchaseEventArgs and hand it to the StoreManager itself.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Only NonConsumable exists here; Unity IAP also has Consumable and Subscription.
	/// </summary>
	public enum ProductType { NonConsumable }

	public enum PurchaseProcessingResult { Complete }

	public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }

	/// <summary>
	/// Unity IAP also reports other reasons, such as NoProductsAvailable and AppNotKnown; here
	/// OnInitializeFailed is never called at all.
	/// </summary>
	public enum InitializationFailureReason { PurchasingUnavailable }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IPurchasingModule
	{
	}

	public class ProductDefinition
	{
		/// <summary>
		/// The type is dropped, unlike Unity IAP, whose ProductDefinition keeps it as its type
		/// property.
		/// </summary>
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
		}

		public string id { get; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString, string localizedTitle)
		{
			this.localizedPriceString = localizedPriceString;
			this.localizedTitle = localizedTitle;
		}

		public string localizedPriceString { get; }
		public string localizedTitle { get; }
	}

	public class Product
	{
		public Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true here; in Unity IAP it reflects whether the store offers the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
	}

	public class ProductCollection
	{
		private readonly Product[] products;

		internal ProductCollection(Product[] products) { this.products = products; }

		public Product WithID(string id)
		{
			foreach (Product p in products)
			{
				if (p.definition.id == id) return p;
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		private StandardPurchasingModule() { }

		public static StandardPurchasingModule Instance() { return instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		private ConfigurationBuilder() { }

		/// <summary>
		/// The module is ignored; in Unity IAP it supplies the store implementation the builder
		/// configures.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> products = new List<Product>();
			foreach (ProductDefinition d in builder.products)
			{
				products.Add(new Product(d, new ProductMetadata("$1.99", TitleFromId(d.id))));
			}
			Debug.Log("Purchasing: Initialize with " + products.Count + " product(s)");
			StandInStore store = new StandInStore(listener, new ProductCollection(products.ToArray()));
			PurchasingRunner.Later(() =>
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					Debug.Log("Purchasing: the store cannot be reached (offline); no answer");
					return;
				}
				Debug.Log("Purchasing: initialised (billing stand-in: purchases are declined)");
				listener.OnInitialized(store, store);
			});
		}

		private static string TitleFromId(string id)
		{
			string last = id.Substring(id.LastIndexOf('.') + 1).Replace('_', ' ').Replace('-', ' ');
			return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(last.Trim());
		}
	}

	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private readonly IStoreListener listener;

		internal StandInStore(IStoreListener listener, ProductCollection products)
		{
			this.listener = listener;
			this.products = products;
		}

		public ProductCollection products { get; }

		public void InitiatePurchase(Product product)
		{
			string id = product.definition.id;
			Debug.Log("Purchasing: InitiatePurchase(" + id + ")");
			PurchasingRunner.Later(() =>
			{
				Debug.Log("Purchasing: purchase of " + id + " failed: PaymentDeclined (the billing stand-in takes no payments)");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			});
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T ext ? ext : default(T);
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			Debug.Log("Purchasing: RestoreTransactions");
			PurchasingRunner.Later(() =>
			{
				Debug.Log("Purchasing: RestoreTransactions -> false (nothing to restore)");
				callback(false);
			});
		}
	}

	// Delivers the store's answers a few frames after the request, as a real store answers later.
	internal class PurchasingRunner : MonoBehaviour
	{
		private const int DelayFrames = 5;

		private class Pending
		{
			public int framesLeft;
			public Action action;
		}

		private static PurchasingRunner current;   // gone with the world when the engine is started anew
		private readonly List<Pending> pending = new List<Pending>();

		internal static void Later(Action action)
		{
			if (current == null) current = new GameObject("Purchasing").AddComponent<PurchasingRunner>();
			current.pending.Add(new Pending { framesLeft = DelayFrames, action = action });
		}

		private void Update()
		{
			foreach (Pending p in pending.ToArray())
			{
				if (--p.framesLeft > 0) continue;
				pending.Remove(p);
				p.action();
			}
		}
	}
}
