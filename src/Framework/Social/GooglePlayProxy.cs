/*
 * Wraps the Prime31 Play Game Services plugin in one singleton that the game calls for sign-in,
 * achievements and leaderboards. Requests go straight to PlayGameServices, and results come back
 * asynchronously through static GPGManager events that OnEnable subscribes and OnDisable removes.
 * Sign-in and sign-out results are forwarded to the two public delegate fields. Achievement and
 * leaderboard metadata are cached only after the plugin reports a reload whose key names them;
 * until then every lookup returns null and the methods fall back to the id they were given.
 * SetAchievementProgress also writes into that cache, so later progress calls are measured against
 * the updated step count.
 */
using System.Collections.Generic;

using UnityEngine;

using Framework.Utils.Patterns;
using Framework.GameServices.Achievement;
using Prime31;

namespace Framework.Social
{
	/// <summary>
	/// GooglePlay proxy.
	/// This class uses the GooglePlay API. 
	/// The role of this class is to unify functionality and simplify operation. 
	/// </summary>
	public class GooglePlayProxy : Singleton<GooglePlayProxy>
	{
		/// <summary>
		/// Invoked with the user id and a null error on success, or with a null id and the plugin's
		/// error text on failure.
		/// </summary>
		public delegate void OnLoginFinishDelegate(string userId, string error);
		public delegate void OnLogoutFinishDelegate();

		/// <summary>
		/// Passed to PlayGameServices.init in Awake; because the field is serialized, a value set
		/// in the inspector replaces this initializer.
		/// </summary>
		[SerializeField] private string _clientId = "<APP_ID>.apps.googleusercontent.com";

		/// <summary>
		/// Replaced as a whole in reloadDataForKeySucceededCallback and empty until then, so no
		/// metadata lookup can succeed before the first reload.
		/// </summary>
		private List<GPGAchievementMetadata> _achievementMetadata = new List<GPGAchievementMetadata>();
		private List<GPGLeaderboardMetadata> _leaderboardMetadata = new List<GPGLeaderboardMetadata>();
		
		/// <summary>
		/// These are plain delegate fields rather than events, so outside code can combine handlers
		/// with += or replace all of them with =. Each one is null-checked before it is invoked.
		/// </summary>
		public OnLoginFinishDelegate OnLoginFinishEvent;
		public OnLogoutFinishDelegate OnLogoutFinishEvent;

		/// <summary>
		/// Whether the plugin is signed in, not whether a sign-in is in progress.
		/// </summary>
		public bool IsSignedIn
		{
			get
			{
				return PlayGameServices.isSignedIn();
			}
		}

		public void Login()
		{
			PlayGameServices.authenticate();
		}

		public void LogOut()
		{
			PlayGameServices.signOut();

			// De momento caza el evento de logout
			if(Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// On every platform except iPhone the logout delegate is raised here, straight
				// after signOut; on iPhone it is left to the plugin's userSignedOutEvent.
				userSignedOutCallback();
			}
		}

		public void ShowAchievements()
		{
			PlayGameServices.showAchievements();
		}

		/// <summary>
		/// Metadata whose type equals 1 is completed by incrementing it by its full numberOfSteps.
		/// Anything else, including an id with no cached metadata, goes through unlockAchievement.
		/// </summary>
		public void AchievementCompleted(string achievementId)
		{
			GPGAchievementMetadata data = GetAchievementMetadata(achievementId);
			if(data != null && data.type == 1)
			{
				PlayGameServices.incrementAchievement(achievementId, data.numberOfSteps);
			}
			else
			{
				PlayGameServices.unlockAchievement(achievementId, true);
			}
		}

		public void IncrementAchievement(string achievementId, int numStep)
		{
			PlayGameServices.incrementAchievement(achievementId, numStep);
		}

		public void SetAchievementProgress(string achievementId, int progress)
		{
			// The caller passes an absolute step count; GetAchievementIncrementByProgress turns it
			// into the delta that incrementAchievement expects.
			PlayGameServices.incrementAchievement(achievementId, GetAchievementIncrementByProgress(achievementId, progress));
		}

		/// <summary>
		/// InverseLerp clamps to the range 0 to 1. For example, 3 of 10 steps gives 0.3, a count
		/// above numberOfSteps gives 1, and a numberOfSteps of 0 gives 0. The method returns null
		/// while the cache has no entry for the id. completedSteps comes from the last reload plus
		/// whatever SetAchievementProgress has recorded since.
		/// </summary>
		public AchievementProgress GetAchievementProgress(string achievementId)
		{
			GPGAchievementMetadata achievementMetadata = GetAchievementMetadata(achievementId);
			if(achievementMetadata != null)
			{
				int stepsCompleted = achievementMetadata.completedSteps;
				float percent = Mathf.InverseLerp(0, achievementMetadata.numberOfSteps, stepsCompleted);

				return new AchievementProgress(stepsCompleted, percent);
			}

			return null;
		}

		public void ShowLeaderboards()
		{
			PlayGameServices.showLeaderboards();
		}

		/// <summary>
		/// The lookup matches on equal ids, so both branches submit the same id. Both also pass an
		/// empty string as the third argument.
		/// </summary>
		public void LeaderboardReportScore(string leaderboardId, long score)
		{
			GPGLeaderboardMetadata leaderboardMetadata = GetLeaderboardMetadata(leaderboardId);
			if(leaderboardMetadata != null)
			{
				PlayGameServices.submitScore(leaderboardMetadata.leaderboardId, score, string.Empty);
			}
			else
			{
				PlayGameServices.submitScore(leaderboardId, score, string.Empty);
			}

		}

		public override void Awake()
		{
			base.Awake();

			// Plugin debug logging follows Debug.isDebugBuild, so it is on in development builds
			// and in the editor.
			PlayGameServices.enableDebugLog(UnityEngine.Debug.isDebugBuild);
			PlayGameServices.init(_clientId, true, true, true);
		}

		private void OnEnable()
		{
			// Every event added here is removed in OnDisable, in the same order. A handler added
			// to one method must also go into the other, because the GPGManager events are static
			// and would otherwise keep calling a disabled or destroyed proxy.
			GPGManager.authenticationSucceededEvent += authenticationSucceededCallback;
			GPGManager.authenticationFailedEvent += authenticationFailedCallback;
			GPGManager.licenseCheckFailedEvent += licenseCheckFailedCallback;
			GPGManager.profileImageLoadedAtPathEvent += profileImageLoadedAtPathCallback;
			GPGManager.finishedSharingEvent += finishedSharingCallback;
			GPGManager.loadPlayerCompletedEvent += loadPlayerCompletedCallback;
			GPGManager.userSignedOutEvent += userSignedOutCallback;
			GPGManager.reloadDataForKeyFailedEvent += reloadDataForKeyFailedCallback;
			GPGManager.reloadDataForKeySucceededEvent += reloadDataForKeySucceededCallback;
			GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedCallback;
			GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededCallback;
			GPGManager.incrementAchievementFailedEvent += incrementAchievementFailedCallback;
			GPGManager.incrementAchievementSucceededEvent += incrementAchievementSucceededCallback;
			GPGManager.revealAchievementFailedEvent += revealAchievementFailedCallback;
			GPGManager.revealAchievementSucceededEvent += revealAchievementSucceededCallback;
			GPGManager.submitScoreFailedEvent += submitScoreFailedCallback;
			GPGManager.submitScoreSucceededEvent += submitScoreSucceededCallback;
			GPGManager.loadScoresFailedEvent += loadScoresFailedCallback;
			GPGManager.loadScoresSucceededEvent += loadScoresSucceededCallback;
			GPGManager.loadCurrentPlayerLeaderboardScoreSucceededEvent += loadCurrentPlayerLeaderboardScoreSucceededCallback;
			GPGManager.loadCurrentPlayerLeaderboardScoreFailedEvent += loadCurrentPlayerLeaderboardScoreFailedCallback;
			GPGManager.allEventsLoadedEvent += allEventsLoadedCallback;
			GPGManager.questListLauncherAcceptedQuestEvent += questListLauncherAcceptedQuestCallback;
			GPGManager.questClaimedRewardsForQuestMilestoneEvent += questClaimedRewardsForQuestMilestoneCallback;
			GPGManager.questCompletedEvent += questCompletedCallback;
			GPGManager.allQuestsLoadedEvent += allQuestsLoadedCallback;
			GPGManager.snapshotListUserSelectedSnapshotEvent += snapshotListUserSelectedSnapshotCallback;
			GPGManager.snapshotListUserRequestedNewSnapshotEvent += snapshotListUserRequestedNewSnapshotCallback;
			GPGManager.snapshotListCanceledEvent += snapshotListCanceledCallback;
			GPGManager.loadSnapshotSucceededEvent += loadSnapshotSucceededCallback;
			GPGManager.loadSnapshotFailedEvent += loadSnapshotFailedCallback;
			GPGManager.saveSnapshotSucceededEvent += saveSnapshotSucceededCallback;
			GPGManager.saveSnapshotFailedEvent += saveSnapshotFailedCallback;
		}

		private void OnDisable()
		{
			GPGManager.authenticationSucceededEvent -= authenticationSucceededCallback;
			GPGManager.authenticationFailedEvent -= authenticationFailedCallback;
			GPGManager.licenseCheckFailedEvent -= licenseCheckFailedCallback;
			GPGManager.profileImageLoadedAtPathEvent -= profileImageLoadedAtPathCallback;
			GPGManager.finishedSharingEvent -= finishedSharingCallback;
			GPGManager.loadPlayerCompletedEvent -= loadPlayerCompletedCallback;
			GPGManager.userSignedOutEvent -= userSignedOutCallback;
			GPGManager.reloadDataForKeyFailedEvent -= reloadDataForKeyFailedCallback;
			GPGManager.reloadDataForKeySucceededEvent -= reloadDataForKeySucceededCallback;
			GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedCallback;
			GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededCallback;
			GPGManager.incrementAchievementFailedEvent -= incrementAchievementFailedCallback;
			GPGManager.incrementAchievementSucceededEvent -= incrementAchievementSucceededCallback;
			GPGManager.revealAchievementFailedEvent -= revealAchievementFailedCallback;
			GPGManager.revealAchievementSucceededEvent -= revealAchievementSucceededCallback;
			GPGManager.submitScoreFailedEvent -= submitScoreFailedCallback;
			GPGManager.submitScoreSucceededEvent -= submitScoreSucceededCallback;
			GPGManager.loadScoresFailedEvent -= loadScoresFailedCallback;
			GPGManager.loadScoresSucceededEvent -= loadScoresSucceededCallback;
			GPGManager.loadCurrentPlayerLeaderboardScoreSucceededEvent -= loadCurrentPlayerLeaderboardScoreSucceededCallback;
			GPGManager.loadCurrentPlayerLeaderboardScoreFailedEvent -= loadCurrentPlayerLeaderboardScoreFailedCallback;
			GPGManager.allEventsLoadedEvent -= allEventsLoadedCallback;
			GPGManager.questListLauncherAcceptedQuestEvent -= questListLauncherAcceptedQuestCallback;
			GPGManager.questClaimedRewardsForQuestMilestoneEvent -= questClaimedRewardsForQuestMilestoneCallback;
			GPGManager.questCompletedEvent -= questCompletedCallback;
			GPGManager.allQuestsLoadedEvent -= allQuestsLoadedCallback;
			GPGManager.snapshotListUserSelectedSnapshotEvent -= snapshotListUserSelectedSnapshotCallback;
			GPGManager.snapshotListUserRequestedNewSnapshotEvent -= snapshotListUserRequestedNewSnapshotCallback;
			GPGManager.snapshotListCanceledEvent -= snapshotListCanceledCallback;
			GPGManager.loadSnapshotSucceededEvent -= loadSnapshotSucceededCallback;
			GPGManager.loadSnapshotFailedEvent -= loadSnapshotFailedCallback;
			GPGManager.saveSnapshotSucceededEvent -= saveSnapshotSucceededCallback;
			GPGManager.saveSnapshotFailedEvent -= saveSnapshotFailedCallback;
		}

		/// <summary>
		/// Performs a linear search using ordinal string equality and returns the first match, or
		/// null.
		/// </summary>
		private GPGAchievementMetadata GetAchievementMetadata(string achievementId)
		{
			foreach(GPGAchievementMetadata achievementMetadata in _achievementMetadata)
			{
				if(string.Equals(achievementId, achievementMetadata.achievementId))
				{
					return achievementMetadata;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns progress minus the cached completedSteps, and raises the cached value to the
		/// larger of the two so that repeated calls send only new steps. For example, with 3 cached
		/// steps, progress 7 returns 4 and records 7, while progress 2 returns -1 and keeps 3. With
		/// no cached metadata it returns 0.
		/// </summary>
		private int GetAchievementIncrementByProgress(string achievementId, int progress)
		{
			GPGAchievementMetadata achievementMetadata = GetAchievementMetadata(achievementId);
			if(achievementMetadata != null)
			{
				int increment = progress - achievementMetadata.completedSteps;
				achievementMetadata.completedSteps = Mathf.Max(achievementMetadata.completedSteps, progress);
				return increment;
			}

			return 0;
		}

		/// <summary>
		/// Performs the same ordinal linear search over the leaderboard cache and returns null when
		/// nothing matches.
		/// </summary>
		private GPGLeaderboardMetadata GetLeaderboardMetadata(string leaderboardId)
		{
			foreach(GPGLeaderboardMetadata leaderboardMetadara in _leaderboardMetadata)
			{
				if(string.Equals(leaderboardId, leaderboardMetadara.leaderboardId))
				{
					return leaderboardMetadara;
				}
			}

			return null;
		}

		#region PluginCallbacks
		private void authenticationSucceededCallback(string param)
		{
			if(OnLoginFinishEvent != null)
			{
				// The plugin's string argument becomes the userId passed to the login delegate.
				OnLoginFinishEvent(param, null);
			}
		}
		
		private void authenticationFailedCallback(string error)
		{
			if(OnLoginFinishEvent != null)
			{
				OnLoginFinishEvent(null, error);
			}
		}

		private void licenseCheckFailedCallback()
		{}

		private void profileImageLoadedAtPathCallback(string path)
		{		
		}

		private void finishedSharingCallback(string errorOrNull)
		{		
		}
		
		private void loadPlayerCompletedCallback(GPGPlayerInfo playerInfo, string error)
		{
			// Only logs the player info when it is present; the error argument is not used.
			if(playerInfo != null)
			{
				Prime31.Utils.logObject(playerInfo);
			}
		}
		
		private void userSignedOutCallback()
		{
			if(OnLogoutFinishEvent != null)
			{
				OnLogoutFinishEvent();
			}
		}

		// Achievements
		private void reloadDataForKeyFailedCallback(string error)
		{
			
		}
		
		private void reloadDataForKeySucceededCallback(string param)
		{
			// The key is tested with Contains, so one key naming both "Achievement" and
			// "Leaderboard" refreshes both caches. This is the only place where either cache is
			// filled.
			if(param.Contains("Achievement"))
			{
				_achievementMetadata = PlayGameServices.getAllAchievementMetadata();
			}
			
			if(param.Contains("Leaderboard"))
			{
				_leaderboardMetadata = PlayGameServices.getAllLeaderboardMetadata();
			}
		}
		
		/// <summary>
		/// The achievement result callbacks are empty, so neither a success nor a failure updates
		/// the cached metadata or reaches the game.
		/// </summary>
		private void unlockAchievementFailedCallback(string achievementId, string error)
		{}
		
		private void unlockAchievementSucceededCallback(string achievementId, bool newlyUnlocked)
		{}
		
		private void incrementAchievementFailedCallback(string achievementId, string error)
		{}
		
		private void incrementAchievementSucceededCallback(string achievementId, bool newlyUnlocked)
		{}
		
		private void revealAchievementFailedCallback(string achievementId, string error)
		{}
		
		private void revealAchievementSucceededCallback(string achievementId)
		{}


		// Leaderboard
		private void submitScoreFailedCallback(string leaderboardId, string error)
		{
			
		}
		
		/// <summary>
		/// From here on, the callbacks either dump their payload with Prime31.Utils.logObject or do
		/// nothing.
		/// </summary>
		private void submitScoreSucceededCallback(string leaderboardId, Dictionary<string, object> scoreReport)
		{
			Prime31.Utils.logObject(scoreReport);
		}
		
		
		private void loadScoresFailedCallback(string leaderboardId, string error)
		{
		}
		
		private void loadScoresSucceededCallback(List<GPGScore> scores)
		{
			Prime31.Utils.logObject(scores);
		}

		private void loadCurrentPlayerLeaderboardScoreSucceededCallback(GPGScore score)
		{
			Prime31.Utils.logObject(score);
		}

		private void loadCurrentPlayerLeaderboardScoreFailedCallback(string leaderboardId, string error)
		{
		}

	
		// Events
		void allEventsLoadedCallback(List<GPGEvent> events)
		{
			Prime31.Utils.logObject(events);
		}


		// Quests
		void questListLauncherAcceptedQuestCallback(GPGQuest quest)
		{
			Prime31.Utils.logObject(quest);
		}
		
		
		void questClaimedRewardsForQuestMilestoneCallback(GPGQuestMilestone milestone)
		{
			Prime31.Utils.logObject(milestone);
		}
		
		
		void questCompletedCallback(GPGQuest quest)
		{
			Prime31.Utils.logObject(quest);
		}
		
		void allQuestsLoadedCallback(List<GPGQuest> quests)
		{
			Prime31.Utils.logObject(quests);
		}
		
		
		// Saved Games
		void snapshotListUserSelectedSnapshotCallback(GPGSnapshotMetadata metadata)
		{
			Prime31.Utils.logObject(metadata);
		}
		
		void snapshotListUserRequestedNewSnapshotCallback()
		{

		}
		
		void snapshotListCanceledCallback()
		{

		}
		
		void loadSnapshotSucceededCallback(GPGSnapshot snapshot)
		{
			Prime31.Utils.logObject(snapshot);
		}
		
		void loadSnapshotFailedCallback(string error)
		{

		}
		
		void saveSnapshotSucceededCallback()
		{			
		}
		
		void saveSnapshotFailedCallback(string error)
		{
		}
		#endregion
	}
}
