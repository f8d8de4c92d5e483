using UnityEngine;
using System.Collections;
using System;

public class IAPProcess : MonoBehaviour, IMenuParent
{
	public enum State
	{
		Inactive,
		ShowingEnablePayments,
		ShowingOffline,
		ShowingPurchaseQuestion,
		ShowingError,
		ShowingRetrievingPrice,
		Purchasing,
		Error,
		CannotMakePayments,
		Cancelled,
		
		PurchaseSuccessful,
		ShowingSuccess,
		
		Restoring,
		RestoreSuccessful,
		ShowingRestoreSuccessful,
		RestoreFailed,
		ShowingRestoreFailed
	}
	
	
	IAPMenu iapMenu;
	
	System.Action onSuccess;
	System.Action onFailure;
		
	StoreManager.BMProduct product;
	string iapIdentifier;
	string localizedTitle;
	string localizedPrice;
	
	State state = State.Inactive;
	
	
	void Finish()
	{
		StoreManager.Instance.onPurchaseSuccess -= OnStoreManagerPurchased;
		StoreManager.Instance.onError -= OnStoreManagerError;
		StoreManager.Instance.onCancelled -= OnStoreManagerCancelled;
		StoreManager.Instance.onRestored -= OnStoreManagerRestored;
		StoreManager.Instance.onInitialized -= OnStoreManagerInitialized;
		
		state = State.Inactive;
	}

	public void OnChildMenuFinished(Menu.Command chosenCommand)
	{
		print("IAPProcess.OnChildMenuFinished, state: " + this.state + " command: " + chosenCommand);
		this.CancelInvoke();
		if (this.iapMenu != null)
		{
			Destroy(this.iapMenu);
			this.iapMenu = null;
		}
		
		switch (this.state)
		{
		case State.ShowingEnablePayments:
		case State.ShowingOffline:
		case State.ShowingError:
		case State.Cancelled:
			this.onFailure();
			this.Finish();
			break;
		case State.CannotMakePayments:
			this.ShowEnablePayments();
			break;
		case State.Error:
			this.ShowError();
			break;
		case State.Purchasing:
			if (chosenCommand == Menu.Command.Cancel)
			{
				this.onFailure();
				this.Finish();
			}
			break;
		case State.Restoring:
			if (chosenCommand == Menu.Command.Cancel)
			{
				this.onFailure();
				this.Finish();
			}
			break;

		case State.ShowingRetrievingPrice:
			if (chosenCommand == Menu.Command.Cancel)
			{
				this.onFailure();
				this.Finish();
			}
			else
			{
				this.ShowPurchaseQuestion();		
			}
			break;
		case State.ShowingPurchaseQuestion:
			if (chosenCommand == Menu.Command.Buy)
			{
				this.Purchase();
			}
			else if (chosenCommand == Menu.Command.RestorePurchases)
			{
				this.Restore();
			}
			else
			{
				this.onFailure();
				this.Finish();
			}
			break;
		case State.PurchaseSuccessful:
			this.ShowSuccess();
			break;
		case State.ShowingSuccess:
			this.onSuccess();
			this.Finish();
			break;
		case State.RestoreSuccessful:
			ShowRestoreSuccessful();
			break;
		case State.ShowingRestoreSuccessful:
			onSuccess();
			this.Finish();
			break;
		case State.RestoreFailed:
			ShowRestoreFailed();
			break;
		case State.ShowingRestoreFailed:
			ShowPurchaseQuestion();
			break;
		}
	}

	public void OnChildMenuQuit()
	{
		this.onFailure();
		this.Finish();
		if (this.iapMenu != null)
		{
			Destroy(this.iapMenu);
			this.iapMenu = null;
		}
	}
	
	void OnStoreManagerCancelled()
	{
		if (this.state != State.ShowingRetrievingPrice && this.state != State.Purchasing && this.state != State.Restoring)
		{
			Debug.LogWarning("Received OnStoreManagerCancelled in state " + this.state);
			return;
		}
		
		this.state = State.Cancelled;
		if (this.iapMenu != null)
		{
			this.iapMenu.ForceFinish();
		}
		else
		{
			this.onFailure();
		}	
	}
	
	void OnStoreManagerError(string errorMessage)
	{
		Debug.LogError("StoreManagerError: " + errorMessage);
		
		if (this.state != State.ShowingRetrievingPrice && this.state != State.Purchasing && this.state != State.Restoring)
		{
			Debug.LogWarning("Received OnStoreManagerError in state " + this.state);
			return;
		}
		
		// The cannot make payments error message happens when the user has decided to not ellow payments
		// We need to first have them reenable that in their settings
		if (errorMessage == "PurchasingUnavailable")
		{
			this.state = State.CannotMakePayments;
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowEnablePayments will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowEnablePayments();
			}
		}
		// All other errors we treat as just "Cannot make pruchase"
		else
		{
			this.state = State.Error;
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowError will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowError();
			}
		}
	}
	
	void OnStoreManagerPurchased(string productId)
	{
		print("OnStoreManagerPurchased: " + productId);
		
		if (this.state != State.Purchasing)
		{
			Debug.LogWarning("Recieved OnStoreManagerPurchased in state " + this.state);
			return;
		}
		
		if (this.state == State.Purchasing)
		{
			this.state = State.PurchaseSuccessful;
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowSuccess will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowSuccess();
			}
		}
		else
		{
			this.state = State.RestoreSuccessful;
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowRestoreSuccessful will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowRestoreSuccessful();
			}
		}
	}
	
	
	void OnStoreManagerInitialized()
	{
		// Get the price
		var retrieved = StoreManager.Instance.GetPrice(this.iapIdentifier, out this.localizedTitle, out this.localizedPrice);
		this.localizedTitle = StoreManager.Instance.GetTitle(product);
		
		if (retrieved)
		{
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowPurchaseQuestion will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowPurchaseQuestion();
			}
		}
		else
		{
			this.ShowError();
		}

	}
	
	void OnStoreManagerRestored(string productId)
	{
		print("OnStoreManagerRestored: " + productId);
		
		if (this.state == State.Restoring && productId == this.iapIdentifier)
		{
			this.state = State.RestoreSuccessful;
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowRestoreSuccessful will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowRestoreSuccessful();
			}
		}
	}
	
	void OnStoreManagerRestoreFinished()
	{
		if (state == State.Restoring)
		{
			state = State.RestoreFailed;
			if (this.iapMenu != null)
			{
				// iapMenu.ForceFinish will callback OnChildMenuFinished
				// ShowRestoreFailed will be called from there
				// this is needed since it is not possible to have two menus at the same time (uses same MenuActions and conflict)
				this.iapMenu.ForceFinish();
			}
			else
			{
				this.ShowRestoreFailed();
			}
		}
	}
	
	void Purchase()
	{
		this.state = State.Purchasing;
		this.ShowMenu(() => StoreManager.Instance.Purchase(iapIdentifier));
	}
	
	void Restore()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			print("Restoring purchases.");
			this.state = State.Restoring;
			this.ShowMenu(() => StoreManager.Instance.Restore());
		}
		
	}
	
	void ShowEnablePayments()
	{
		this.state = State.ShowingEnablePayments;
		this.ShowMenu();
	}
	
	void ShowError()
	{
		this.state = State.ShowingError;
		this.ShowMenu();
	}
	
	void ShowIsOffline()
	{
		this.state = State.ShowingOffline;
		this.ShowMenu();
	}
	
	void ShowMenu(System.Action onComplete = null)
	{
		// Get the menu
		var iapMenuPrefab = Resources.Load("Menus/IAPMenu") as GameObject;
		
		// Instantiate menu
		var mainCameraTransform = Singletons.mainMenu.cameraTransform;
		if (mainCameraTransform == null)
		{
			mainCameraTransform = FindObjectOfType<MenuCamera>().transform;
		}
		var iapMenuGameObject = GameObject.Instantiate(iapMenuPrefab, mainCameraTransform.position, mainCameraTransform.rotation) as GameObject;
		this.iapMenu = iapMenuGameObject.GetComponent<IAPMenu>();
		this.iapMenu.cameraTransform = mainCameraTransform;
		this.iapMenu.menuParent = this;

		this.iapMenu.SetState(this.state, this.product);
		this.iapMenu.Show(0.1f, onComplete);
	}
	
	void ShowPurchaseQuestion()
	{
		this.state = State.ShowingPurchaseQuestion;
		this.ShowMenu();
		
		this.iapMenu.ShowPrice(this.localizedTitle, this.localizedPrice);
	}
	
	void ShowRestoreFailed()
	{
		state = State.ShowingRestoreFailed;
		this.ShowMenu();
	}
	
	void ShowRestoreSuccessful()
	{
		state = State.ShowingRestoreSuccessful;
		this.ShowMenu();
	}
	
	void ShowSuccess()
	{
		this.state = State.ShowingSuccess;
		this.ShowMenu();
	}
	
	public IEnumerator StartIAP(StoreManager.BMProduct product, System.Action onSuccess, System.Action onFailure)
	{
		yield return new WaitForSeconds(0.6f);

		this.product = product;
		this.iapIdentifier = StoreManager.Instance.GetIPAKey(product);
		this.onSuccess = onSuccess;
		this.onFailure = onFailure;
		
		var isOnline = !(Application.internetReachability == NetworkReachability.NotReachable);
		
		if (!isOnline)
		{
			this.ShowIsOffline();
		}
		else
		{
		
			StoreManager.Instance.onPurchaseSuccess += OnStoreManagerPurchased;
			StoreManager.Instance.onError += OnStoreManagerError;
			StoreManager.Instance.onCancelled += OnStoreManagerCancelled;
			StoreManager.Instance.onRestored += OnStoreManagerRestored;
			StoreManager.Instance.onInitialized += OnStoreManagerInitialized;

			this.state = State.ShowingRetrievingPrice;
			if (StoreManager.Instance.IsInitialized())
			{
				this.OnStoreManagerInitialized();
			}
			else
			{
				this.ShowMenu(() => StoreManager.Instance.InitializePurchasing());
			}
		}
	}
}
