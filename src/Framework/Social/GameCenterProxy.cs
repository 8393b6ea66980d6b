/*
 * Wraps Unity's Social API for Game Center as a singleton. Authenticate must be called first: its
 * callback records sign-in state and, on success, loads the server's achievements, then creates
 * and reports at zero percent each achievement that AchievementProxy knows but the server lacks.
 * The resulting id-keyed dictionary is what the achievement methods read, so they do nothing or
 * return null until loading finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

namespace Framework.Social
{
	using GameServices.Achievement;
	using Utils.Patterns;
	
	public class GameCenterProxy : Singleton<GameCenterProxy>
	{
		#region Variables.
		private	bool							_isAuthenticate;
		/// <summary>
		/// Filled only by OnLoadAchievementsCallback, so it stays empty until authentication
		/// succeeds and loading completes.
		/// </summary>
		private Dictionary<string, IAchievement>	_achievementDict = new Dictionary<string, IAchievement>();
		#endregion // Variables.
		#region Functions.
		#region Getters and setters.
		public 	bool	IsSignedIn			{ get	{ return _isAuthenticate; } }
		#endregion // Getters and setters.
		#region Callbacks
		private	void OnAuthenticateCallback(bool isAuthenticate)
		{
			_isAuthenticate = isAuthenticate;

			if (isAuthenticate)
			{
				UnityEngine.Social.LoadAchievements(OnLoadAchievementsCallback);
			}
		}

		private	void OnLoadAchievementsCallback(IAchievement[] achievementArray)
		{
			foreach (var achievement in achievementArray)
			{
				// Server ids must be distinct here, because Add throws on a repeated key.
				_achievementDict.Add(achievement.id, achievement);
			}

			// Add achievements which are defined locally but not yet on the server.
			foreach (var achievementData in AchievementProxy.Instance.Achievements)
			{
				if (!_achievementDict.ContainsKey(achievementData.Id))
				{
					IAchievement achievement = UnityEngine.Social.CreateAchievement();
					
					achievement.id = achievementData.Id;
					achievement.percentCompleted = 0;
					
					// Reporting zero progress registers the new achievement with the server; the
					// result is discarded since the callback is empty.
					achievement.ReportProgress(OnAchievementReportProgressCallback);
					_achievementDict.Add(achievement.id, achievement);
				}
			}
		}

		private	void OnAchievementReportProgressCallback(bool success)
		{
		}

		private void OnLeaderboardScoreReportedCallback(bool success)
		{
		}

		#endregion // Callbacks.
		#region Public methods
		public 	void Authenticate()
		{
			GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
			
			UnityEngine.Social.localUser.Authenticate(OnAuthenticateCallback);
		}

		public 	void ShowAchievements()
		{
			if (!_isAuthenticate)
				return;

			UnityEngine.Social.ShowAchievementsUI();
		}

		public	void AchievementCompleted(string achievementId)
		{
			if (string.IsNullOrEmpty(achievementId))
				return;

			IAchievement achievement = GetAchievement(achievementId);

			if (achievement == null)
				return;

			achievement.percentCompleted = 100;
			// At 100 percent the achievement counts as complete, and Game Center can show the
			// default banner enabled in Authenticate.
			achievement.ReportProgress(OnAchievementReportProgressCallback);
		}

		public	void IncrementAchievement(string achievementId, double percentProgress)
		{
			if (string.IsNullOrEmpty(achievementId))
				return;
			
			IAchievement achievement = GetAchievement(achievementId);
			
			if (achievement == null)
				return;

			// The given value replaces the stored percentage rather than being added to it.
			achievement.percentCompleted = percentProgress;
			achievement.ReportProgress(OnAchievementReportProgressCallback);
		}
		
		public AchievementProgress GetAchievementProgress(string achievementId, int totalProgress)
		{
			IAchievement achievement = GetAchievement(achievementId);

			if (achievement != null)
			{
				float percent = (float)achievement.percentCompleted;
				// Converts percent into a step count: at 45 percent with totalProgress 10, Lerp
				// gives 4.5 and the cast truncates it to 4; Lerp clamps its factor to 0..1, so
				// anything past 100 percent yields totalProgress.
				int progress = (int)Mathf.Lerp(0, totalProgress, percent / 100);
				
				return new AchievementProgress(progress, percent);
			}
			
			// Returned for unknown ids and before achievements have loaded.
			return null;
		}
		
		public 	void ShowLeaderboards()
		{
			if (!_isAuthenticate)
				return;

			UnityEngine.Social.ShowLeaderboardUI();
		}

		public	void LeaderboardReportScore(string leaderboardId, long score)
		{
			if (string.IsNullOrEmpty(leaderboardId))
				return;

			// No sign-in check here, unlike the UI methods; the outcome is ignored.
			UnityEngine.Social.ReportScore(score, leaderboardId, OnLeaderboardScoreReportedCallback);
		}
		#endregion // Public methods.
		#region Private methods.
		private	IAchievement GetAchievement(string achievementId)
		{
			// ContainsKey throws on a null id; only GetAchievementProgress passes ids through
			// without screening them first.
			if (_achievementDict.ContainsKey(achievementId))
			{
				return _achievementDict[achievementId];
			}

			return null;
		}
		#endregion // Private methods.
		#endregion // Functions.
	} // class GameCenterProxy
} // namespace Framework.Social
