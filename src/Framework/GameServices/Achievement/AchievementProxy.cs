/*
 * Holds the game's achievement settings in a singleton and passes requests about them to
 * GooglePlayProxy. Callers name an achievement by its key. GetAchievement turns that key into its
 * AchievementData, and the matching Id is forwarded to the Google Play calls. The list must be
 * supplied through SetAchievementData (or serialized in) before lookups can find anything.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Framework.Utils.Patterns;
using Framework.Social;

namespace Framework.GameServices.Achievement {
	public class AchievementProxy : Singleton<AchievementProxy>
	{
		#region Fields and properties
		// Information 
		[SerializeField] private List<AchievementData> _achievements = new List<AchievementData>();
		public System.Collections.ObjectModel.ReadOnlyCollection<AchievementData> Achievements { 
			get { return _achievements.AsReadOnly(); }
		}
		
		public  int AchievementsCount {
			get { return _achievements.Count; }	
		}

		#endregion

		public void SetAchievementData(List<AchievementData> achievementData) {
			// Replaces the stored reference with the caller's list without copying it.
			_achievements = achievementData;
		}

		public void LaunchShowAchievements() {
			GooglePlayProxy.Instance.ShowAchievements();					 
		}

		// Accessors
		public AchievementData GetAchievement(string key) {
			// A linear search by key, so with duplicate keys the first entry in the list wins.
			for(int i = 0; i < _achievements.Count; ++i) {
				if(string.Equals(key, _achievements[i].Key)) {
					return _achievements[i];
				}
			}
			return null;
		}

		public string GetAchievementKeyByIndex(int index)
		{
			// An index outside the list gives an empty string rather than an exception.
			if (index < 0 || index >= _achievements.Count) {
				return string.Empty;
			}
			return _achievements[index].Key;
		}

		public AchievementProgress GetAchievementProgress(string key) {
			AchievementData achievementData = GetAchievement(key);
			if (achievementData != null) {
				GooglePlayProxy.Instance.GetAchievementProgress(achievementData.Id);
			}
			return null;
		}

        public System.Collections.ObjectModel.ReadOnlyCollection<AchievementData.Reward> GetReward(string key)
        {
			AchievementData achievementData = GetAchievement(key);
			if (achievementData != null) {
				return achievementData.RewardList;
			}
            return null;
		}

		public float GetTotalProgress(string key) {
			AchievementData achievementData = GetAchievement(key);
			if (achievementData != null) {
				return achievementData.TotalProgress;
			}
            // An unknown key reads as a total of zero.
            return 0.0f;
        }

        public void AchievementCompleted(string key) {
			// A null, empty or unknown key is ignored without any error, and the same holds for
			// the two methods below.
			if ( string.IsNullOrEmpty(key) ) {
				return;
			}
			AchievementData achievement = GetAchievement(key);
			if (achievement == null) {
				return; 
			}	
			GooglePlayProxy.Instance.AchievementCompleted(achievement.Id);
        }
		public void UpdateAchievementProgress(string key, int progress, int increment) {
			if ( string.IsNullOrEmpty(key) ) {
				return;
			}
			AchievementData achievement = GetAchievement(key);
			if (achievement == null) {
				return; 
			}		
			
			// Sends the increment to Google Play under the achievement's Id.
			GooglePlayProxy.Instance.IncrementAchievement(achievement.Id, increment);
		}

		public void SetAchievementProgress(string key, int progress) {
			if ( string.IsNullOrEmpty(key) ) {
				return;
			}
	
			AchievementData achievement = GetAchievement(key);
			if (achievement == null) {
				return; 
			}		
			GooglePlayProxy.Instance.SetAchievementProgress(achievement.Id, progress);
		}

		private double GetPercentProgress(AchievementData achievementData, int progress) {
			// InverseLerp clamps to the 0..1 range. With TotalProgress 50, a progress of 25 gives
			// 50, and a progress of 80 gives 100.
			return Mathf.InverseLerp(0, achievementData.TotalProgress, progress) * 100d;
		}
	}
}
