/*
 * Serializable leaderboard entry mapping a game key to store ids; Id returns only the Android id,
 * which LeaderboardProxy sends with scores.
 */
using System;
using UnityEngine;

namespace Framework.GameServices.Leaderboard
{
    [Serializable]
    public class LeaderboardData
    {
        [SerializeField]
        private string _key = string.Empty;
        [SerializeField]
        private string _androidId = string.Empty;
        [SerializeField]
        private string _iOS_Id = string.Empty;

        public LeaderboardData(string key, string androidId, string iOS_id)
        {
            _key = key;
            _androidId = androidId;
            _iOS_Id = iOS_id;
        }

        public string Key
        {
            get { return _key; }
        }

        public string Id
        {
            get
            {
                return _androidId;

            }
        }
    }
}
