/*
 * Holds the leaderboard catalogue and forwards display and score requests to GooglePlayProxy,
 * translating a game key into the leaderboard's Android id.
 */
using UnityEngine;
using Framework.Utils.Patterns;
using Framework.Social;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Framework.GameServices.Leaderboard
{
	public class LeaderboardProxy : Singleton<LeaderboardProxy>
	{
		#region PUBLIC METHODS
		[SerializeField]
		private List<LeaderboardData> _leaderboards = new List<LeaderboardData>();

		public ReadOnlyCollection<LeaderboardData> Leaderboards
		{
			get{ return _leaderboards.AsReadOnly(); }
		}

		public int LeaderboardsCount
		{
			get { return _leaderboards.Count; }
		}

		/// <summary>
		/// Stores the caller's list by reference.
		/// </summary>
		public void SetLeaderboardData(List<LeaderboardData> leaderboardData)
		{
			_leaderboards = leaderboardData;	
		}
			
		public void LaunchShowLeaderboards()
		{
			GooglePlayProxy.Instance.ShowLeaderboards();
		}

        public LeaderboardData GetLeaderboard(string key)
        {

			// Linear search returning the first key match, or null.
			for (int i = 0; i < _leaderboards.Count; i++)
            {
				if (string.Equals(key, _leaderboards[i].Key))
                {
					return _leaderboards[i];

                }

            }

            return null;
        }

        public string GetLeaderboardKeyByIndex(int index)
        {

			// An out-of-range index gives an empty string instead of throwing.
			if (index < 0 || index >= _leaderboards.Count)
            {
                return string.Empty;
            }

            return _leaderboards[index].Key;
        }

		/// <summary>
		/// Null, empty or unknown keys are dropped silently and never reach GooglePlayProxy.
		/// </summary>
		public void ReportLeaderboardScore(string key, long score)
		{
			if (string.IsNullOrEmpty (key)) 
			{
				return;	
			}
				
			LeaderboardData leaderboard = GetLeaderboard(key);
			if (leaderboard == null) 
			{
				return;	
			}
			GooglePlayProxy.Instance.LeaderboardReportScore( leaderboard.Id, score);
		}

		#endregion
	}
}
