/*
 * Serializable document listing leaderboards, each pairing a Key with separate Android and iOS
 * ids, where TopExperienceKey is one of the key names available as a constant.
 */
using Framework.IO.DocumentService;
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared
{
    [Serializable]
    public class LeaderboardDocument : Document
    {
        private List<Leaderboard> _leaderboards = new List<Leaderboard>();

        public const string TopExperienceKey = "TopExperience";

        public List<Leaderboard> Leaderboards { get { return _leaderboards; } set { _leaderboards = value; } }
        
        public class Leaderboard
        {
            public string Key { get; set; }
            public string AndroidId { get; set; }
            public string iOS_Id { get; set; }
        }
    }
}
