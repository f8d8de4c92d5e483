/*
 * Fills the in-app purchase dialog with boards. IAPProcess.ShowMenu calls SetState with the
 * current purchase stage and then shows the menu. For the purchase question it then calls
 * ShowPrice, which adds the price text and the Buy and Cancel commands. Update and FixedUpdate
 * pass through to the Menu base.
 */
using UnityEngine;

public class IAPMenu : Menu
{
	void Awake()
	{
		MenuAwake();
		this.gameObject.name = "IAP Menu";
	}
	
	// Update is called once per frame
	void Update()
	{
		MenuUpdate();
	}
	
	void FixedUpdate()
	{
		MenuFixedUpdate();
	}
	
	/// <summary>
	/// Adds a message, and for some stages a spinner, followed by one command board. States with no
	/// case here, such as Error or Cancelled, add no boards at all.
	/// </summary>
	public void SetState(IAPProcess.State iapState, StoreManager.BMProduct product)
	{
		switch (iapState)
		{
		// Nothing is added here, because IAPProcess.ShowPurchaseQuestion calls ShowPrice right
		// after the menu is shown.
		case IAPProcess.State.ShowingPurchaseQuestion:
			break;
		case IAPProcess.State.ShowingEnablePayments:
			AddStaticMenuBoard(Menu.IconType.None, "AppStoreError", Menu.Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "EnablePayments", Menu.Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		case IAPProcess.State.ShowingRetrievingPrice:
			AddStaticMenuBoard(Menu.IconType.None, "RetrievingInfo", Menu.Size.Small);
			AddSpinningMenuBoard("PleaseWait", Menu.IconType.None);
			AddCommandMenuBoard(Menu.IconType.Quit, Menu.Command.Cancel);
			break;
		case IAPProcess.State.Purchasing:
		case IAPProcess.State.Restoring:
			AddStaticMenuBoard(Menu.IconType.None, "ContactingAppStore", Menu.Size.Small);
			AddSpinningMenuBoard("PleaseWait", Menu.IconType.None);
			AddCommandMenuBoard(Menu.IconType.Quit, Menu.Command.Cancel);
			break;
		case IAPProcess.State.ShowingOffline:
			// The offline notice names the product by its store title, so this is the only stage
			// that reads product.
			var title = StoreManager.Instance.GetTitle(product);
			AddStaticMenuBoard(Menu.IconType.None, title, Menu.Size.Small);
			AddStaticMenuBoard(Menu.IconType.None, "GoOnlineToPurchase", Menu.Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		case IAPProcess.State.ShowingError:
			AddStaticMenuBoard(Menu.IconType.None, "StoreError", Menu.Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		case IAPProcess.State.ShowingSuccess:
			AddStaticMenuBoard(Menu.IconType.None, "PurchaseSuccessful", Menu.Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		case IAPProcess.State.ShowingRestoreSuccessful:
			AddStaticMenuBoard(Menu.IconType.None, "RestoreSuccessful", Menu.Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		case IAPProcess.State.ShowingRestoreFailed:
			AddStaticMenuBoard(Menu.IconType.None, "RestoreFailed", Menu.Size.Medium);
			AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Ok);
			break;
		}
	}
	
	/// <summary>
	/// The body is built from the PurchaseFinalThree text, an optional ads line and the price
	/// formatted into the Price: template, each on its own line.
	/// </summary>
	public void ShowPrice(string title, string price)
	{
		var text = TranslationManager.Instance.GetText("PurchaseFinalThree");
		
		// The remove-ads line appears only while nothing has been purchased yet.
		if (!StoreManager.Instance.HasPurchasedAnything())
		{
			text += "\n" + TranslationManager.Instance.GetText("ThisWillAlsoRemoveAds");
		}
		
		text += "\n" + string.Format(TranslationManager.Instance.GetText("Price:"), price);
		
		// The board is created with null text and filled afterwards, so the composed multi-line
		// string can be left-aligned.
		var body = AddStaticMenuBoard(Menu.IconType.None, null, Menu.Size.Medium);
		body.SetText(text, TextAlignment.Left);
		AddCommandMenuBoard(Menu.IconType.Ok, Menu.Command.Buy);
		AddCommandMenuBoard(Menu.IconType.Quit, Menu.Command.Cancel);
	}
}
