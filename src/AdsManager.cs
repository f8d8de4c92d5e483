/*
 * Shows interstitial ads through Unity Ads only for players StoreManager reports as having bought
 * nothing; Start initializes the service, and ShowInterstitial checks purchases, initialization
 * and readiness first.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour {

	private const string gameId = "YOUR_GAME_ID";

	public static AdsManager Instance;
	public bool testMode = true;

	void Awake () {
		Instance = this;
	}

	void Start () {
		if(!StoreManager.Instance.HasPurchasedAnything () && Advertisement.isSupported) {
			Advertisement.Initialize (gameId, testMode);
		}
	}

	public void ShowInterstitial(){
		if (!StoreManager.Instance.HasPurchasedAnything () && Advertisement.isInitialized && Advertisement.IsReady ()) {
			Advertisement.Show ();
		}
	}

}
