// Stand-in for the Prime31 Play Game Services plugin: the GPG* data types that
// src/Framework/Social/GooglePlayProxy.cs names. Only the metadata fields the proxy reads are
// here; the other types are only named by its event handlers (which never receive one here).
namespace Prime31
{
	public class GPGAchievementMetadata
	{
		public string achievementId { get; set; }
		// GooglePlayProxy treats type 1 as incremental.
		public int type { get; set; }
		public int numberOfSteps { get; set; }
		public int completedSteps { get; set; }
	}

	public class GPGLeaderboardMetadata
	{
		public string leaderboardId { get; set; }
	}

	public class GPGPlayerInfo
	{
	}

	public class GPGScore
	{
	}

	public class GPGEvent
	{
	}

	public class GPGQuest
	{
	}

	public class GPGQuestMilestone
	{
	}

	public class GPGSnapshot
	{
	}

	public class GPGSnapshotMetadata
	{
	}
}
