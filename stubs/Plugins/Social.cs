// Social (leaderboards): a stand-in for the platform's social service. Its local user is never
// authenticated, Authenticate answers false, and each call is logged.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static readonly ILocalUser user = new StandInLocalUser();

		public static ILocalUser localUser { get { return user; } }

		public static void ShowLeaderboardUI()
		{
			Debug.Log("Social: ShowLeaderboardUI (no leaderboard service here)");
		}

		private class StandInLocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("Social: Authenticate -> false (no sign-in service here)");
				if (callback != null) callback(false);
			}
		}
	}
}
