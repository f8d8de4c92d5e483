// Unity Ads: a stand-in for the ads plug-in. It shows no ads: it logs each request and counts the
// interstitials it was asked to show in ShowCount. Both are cleared when the engine starts anew.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static int ShowCount;

		static Advertisement() => Engine.Resetting += () => { ShowCount = 0; isInitialized = false; };

		public static bool isSupported { get { return true; } }

		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
			Debug.Log("Advertisement: Initialize(" + gameId + ", testMode " + testMode + ")");
		}

		public static bool IsReady()
		{
			return isInitialized;
		}

		public static void Show()
		{
			ShowCount++;
			Debug.Log("Advertisement: showing interstitial");
		}
	}
}
