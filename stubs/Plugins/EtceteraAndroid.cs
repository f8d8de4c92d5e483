// Prime31 EtceteraAndroid: a stand-in for the Android plug-in (web view, ask-for-review). It shows
// nothing: it records each call in Calls (cleared when the engine starts anew) and logs it.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static readonly List<string> Calls = new List<string>();

		static EtceteraAndroid() => Engine.Resetting += () => { lock (Calls) Calls.Clear(); };

		public static void showWebView(string url)
		{
			Record("showWebView(" + url + ")");
		}

		public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isRunningOnTestDevice)
		{
			Record("askForReview(" + launchesUntilPrompt + ", " + hoursUntilFirstPrompt + ", " + hoursBetweenPrompts + ", " + title + ", " + message + ", " + isRunningOnTestDevice + ")");
		}

		public static void resetAskForReview()
		{
			Record("resetAskForReview()");
		}

		private static void Record(string call)
		{
			lock (Calls) Calls.Add(call);
			Debug.Log("EtceteraAndroid: " + call);
		}
	}
}
