/*
 * Wraps Unity IAP for two non-consumable products. Awake publishes the static instance and maps
 * each enum value to its store identifier, and Start calls InitializePurchasing, which registers
 * FinalThree with the builder and starts asynchronous setup. The IStoreListener callbacks store
 * the controller and extensions and raise the matching events. Purchase looks a product up and
 * starts the purchase; ProcessPurchase records ownership in ConfigurationManager by comparing ids
 * and raises onPurchaseSuccess, while failures are split into cancels and errors. Restore goes
 * through the Apple extension.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class StoreManager : MonoBehaviour, IStoreListener
{
	public enum BMProduct
	{
		FinalThree,
		ThornTree,
	};
	
	/// <summary>
	/// Assigned in Awake without any duplicate check, so it refers to the StoreManager that woke
	/// last.
	/// </summary>
	public static StoreManager Instance;
	
	public event Action<string> onPurchaseSuccess;
	public event Action<string> onError;
	public event Action onCancelled;
	public event Action<string> onRestored;
	public event Action onInitialized;

	// The Unity Purchasing system.
	private IStoreController m_StoreController;
	// The store-specific Purchasing subsystems.
	private IExtensionProvider m_StoreExtensionProvider;
	
	/// <summary>
	/// GetIPAKey indexes this map directly, so an enum value missing here would throw
	/// KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<BMProduct, string> productToKey = new Dictionary<BMProduct, string>();

	void Awake()
	{
		Instance = this;
		
		productToKey[BMProduct.FinalThree] = "com.belnonex.bowmaster.finalthree";
		productToKey[BMProduct.ThornTree] = "com.belnonex.bowmaster.bowthorntree";
	}

	public string GetIPAKey(BMProduct product)
	{
		return productToKey[product];
	}
	
	public bool GetPrice(string productId, out string localizedTitle, out string localizedPrice)
	{
		// Valid only after OnInitialized has stored the controller; before that m_StoreController
		// is null.
		Product product = m_StoreController.products.WithID(productId);
		
		if (product == null)
		{
			Debug.LogError("No product for: " + productId);
			
			localizedTitle = string.Empty;
			localizedPrice = string.Empty;
			
			return false;
		}
		
		localizedTitle = product.metadata.localizedTitle;
		localizedPrice = product.metadata.localizedPriceString;
		
		return true;
	}

	public string GetTitle(BMProduct product)
	{
		switch (product)
		{
		case BMProduct.FinalThree:
		case BMProduct.ThornTree:
			// The key comes from the enum name, so BMProduct.ThornTree looks up
			// "IAPTitle_ThornTree".
			return TranslationManager.Instance.GetText("IAPTitle_" + product);
		default:
			throw new ArgumentOutOfRangeException("product", product, null);
		}
	}

	public bool HasPurchasedAnything()
	{
		return
			ConfigurationManager.Instance.areFinalThreePurchased
			|| ConfigurationManager.Instance.isThornTreePurchased;
	}

	public bool HasPurchasedFinalThree()
	{
		return ConfigurationManager.Instance.areFinalThreePurchased;
	}

	public void InitializePurchasing()
	{
		// Returns early once OnInitialized has stored both the controller and the extension
		// provider.
		if (IsInitialized())
		{
			return;
		}

		// Create a builder, first passing in a suite of Unity provided stores.
	    ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Add a product to sell / restore by way of its identifier.
		builder.AddProduct(productToKey[BMProduct.FinalThree], ProductType.NonConsumable);

		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration.
		// This may pop open an OS dialog, and generally will take several seconds.
		UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// Callback from UnityPurchasing.Initialize; from here on IsInitialized returns true.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
		
		if (onInitialized != null)
		{
			onInitialized();
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		if (onError != null)
		{
			onError(error.ToString());
		}
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// Only a user cancel goes to onCancelled; every other reason reaches onError as its enum
		// name.
		if (failureReason == PurchaseFailureReason.UserCancelled)
		{
			if (onCancelled != null)
			{
				onCancelled();
			}
		}
		else
		{
			if (onError != null)
			{
				onError(failureReason.ToString());
			}
		}
	}

	public void Purchase(string id)
	{
		// Before initialization the call returns without raising any event.
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(id);
	
			if (product != null && product.availableToPurchase)
			{
				Debug.Log("Purchasing product asychronously: '" + string.Format("{0}'", product.definition.id));
				
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				if (onError != null)
				{
					// For an unknown id "x" the message is "x not found"; a known product that
					// can't be bought gives "x is not available for purchase.".
					onError(product == null
						? id + " not found"
						: id + " is not available for purchase.");
				}
			}
		}
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
	    print("ProcessPurchase, id: " + args.purchasedProduct.definition.id);
	    
		// Ordinal comparison with the mapped ids; an id matching neither still raises
		// onPurchaseSuccess and returns Complete.
		if (String.Equals(args.purchasedProduct.definition.id, productToKey[BMProduct.FinalThree], StringComparison.Ordinal))
		{
			SaveFinalThreePurchased();
		}
		else if (String.Equals(args.purchasedProduct.definition.id, productToKey[BMProduct.ThornTree], StringComparison.Ordinal))
		{
			SaveThornTreePurchased();
		}

		if (onPurchaseSuccess != null)
		{
			onPurchaseSuccess(args.purchasedProduct.definition.id);
		}
		
		// Complete tells Unity IAP the transaction is finished, after ownership has already been
		// saved in configuration above.
		return PurchaseProcessingResult.Complete;
	}

	public void Restore()
	{
		// m_StoreExtensionProvider must already be set by OnInitialized; the callback only logs
		// the result.
		var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
		
		apple.RestoreTransactions(result => 
		{
			Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
		});
	}

	private void SaveFinalThreePurchased()
	{
		ConfigurationManager.Instance.areFinalThreePurchased = true;
	}

	private void SaveThornTreePurchased()
	{
		ConfigurationManager.Instance.isThornTreePurchased = true;
	}

	private void Start()
	{
		InitializePurchasing();
	}
}
