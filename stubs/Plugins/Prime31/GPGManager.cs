// Stand-in for the Prime31 Play Game Services plugin: the GPGManager events that
// src/Framework/Social/GooglePlayProxy.cs subscribes to in OnEnable and drops in OnDisable.
// Only the failures of a device that is never signed in are raised (from PlayGameServices);
// the other events are declared so the proxy can subscribe, and never fire.
using System;
using System.Collections.Generic;

namespace Prime31
{
	// Events never raised here stay declared so that src/ can subscribe to them.
#pragma warning disable CS0067
	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action licenseCheckFailedEvent;
		public static event Action<string> profileImageLoadedAtPathEvent;
		public static event Action<string> finishedSharingEvent;
		public static event Action<GPGPlayerInfo, string> loadPlayerCompletedEvent;
		public static event Action userSignedOutEvent;

		public static event Action<string> reloadDataForKeyFailedEvent;
		public static event Action<string> reloadDataForKeySucceededEvent;
		public static event Action<string, string> unlockAchievementFailedEvent;
		public static event Action<string, bool> unlockAchievementSucceededEvent;
		public static event Action<string, string> incrementAchievementFailedEvent;
		public static event Action<string, bool> incrementAchievementSucceededEvent;
		public static event Action<string, string> revealAchievementFailedEvent;
		public static event Action<string> revealAchievementSucceededEvent;

		public static event Action<string, string> submitScoreFailedEvent;
		public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
		public static event Action<string, string> loadScoresFailedEvent;
		public static event Action<List<GPGScore>> loadScoresSucceededEvent;
		public static event Action<GPGScore> loadCurrentPlayerLeaderboardScoreSucceededEvent;
		public static event Action<string, string> loadCurrentPlayerLeaderboardScoreFailedEvent;

		public static event Action<List<GPGEvent>> allEventsLoadedEvent;

		public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;
		public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;
		public static event Action<GPGQuest> questCompletedEvent;
		public static event Action<List<GPGQuest>> allQuestsLoadedEvent;

		public static event Action<GPGSnapshotMetadata> snapshotListUserSelectedSnapshotEvent;
		public static event Action snapshotListUserRequestedNewSnapshotEvent;
		public static event Action snapshotListCanceledEvent;
		public static event Action<GPGSnapshot> loadSnapshotSucceededEvent;
		public static event Action<string> loadSnapshotFailedEvent;
		public static event Action saveSnapshotSucceededEvent;
		public static event Action<string> saveSnapshotFailedEvent;

		/// <summary>
		/// The plugin's GPGManager has no Raise methods: as a MonoBehaviour manager, it raises its
		/// events when the native side reports back. This static stub raises each failure from
		/// these helpers, inside the PlayGameServices call that causes it.
		/// </summary>
		internal static void RaiseAuthenticationFailed(string error)
		{
			Action<string> handler = authenticationFailedEvent;
			if (handler != null)
				handler(error);
		}

		internal static void RaiseUnlockAchievementFailed(string achievementId, string error)
		{
			Action<string, string> handler = unlockAchievementFailedEvent;
			if (handler != null)
				handler(achievementId, error);
		}

		internal static void RaiseIncrementAchievementFailed(string achievementId, string error)
		{
			Action<string, string> handler = incrementAchievementFailedEvent;
			if (handler != null)
				handler(achievementId, error);
		}

		internal static void RaiseSubmitScoreFailed(string leaderboardId, string error)
		{
			Action<string, string> handler = submitScoreFailedEvent;
			if (handler != null)
				handler(leaderboardId, error);
		}
	}
#pragma warning restore CS0067
}
