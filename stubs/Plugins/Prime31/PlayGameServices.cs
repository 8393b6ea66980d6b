// Stand-in for the Prime31 Play Game Services plugin: the PlayGameServices calls that
// src/Framework/Social/GooglePlayProxy.cs makes. There is no Google account on this device, so
// nobody is ever signed in: authenticate() raises GPGManager.authenticationFailedEvent, the
// achievement and score calls raise their "failed" events, and the metadata lists are empty.
// All events are raised synchronously, on the caller's (Unity's main) thread.
using System.Collections.Generic;

namespace Prime31
{
	public static class PlayGameServices
	{
		internal const string NotSignedIn = "not signed in: no Google Play account on this device";

		// GooglePlayProxy passes its client id and true for the three switches; nothing is kept.
		public static void init(string clientId, bool setting1, bool setting2, bool setting3)
		{
		}

		public static void enableDebugLog(bool enable)
		{
		}

		public static void authenticate()
		{
			GPGManager.RaiseAuthenticationFailed(NotSignedIn);
		}

		// Nobody is signed in, so there is nothing to sign out and userSignedOutEvent does not fire.
		public static void signOut()
		{
		}

		public static bool isSignedIn()
		{
			return false;
		}

		public static void showAchievements()
		{
		}

		public static void showLeaderboards()
		{
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			GPGManager.RaiseUnlockAchievementFailed(achievementId, NotSignedIn);
		}

		public static void incrementAchievement(string achievementId, int numSteps)
		{
			GPGManager.RaiseIncrementAchievementFailed(achievementId, NotSignedIn);
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			GPGManager.RaiseSubmitScoreFailed(leaderboardId, NotSignedIn);
		}

		public static List<GPGAchievementMetadata> getAllAchievementMetadata()
		{
			return new List<GPGAchievementMetadata>();
		}

		public static List<GPGLeaderboardMetadata> getAllLeaderboardMetadata()
		{
			return new List<GPGLeaderboardMetadata>();
		}
	}
}
