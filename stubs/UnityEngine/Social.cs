// Stand-in for the Unity engine: Social and the SocialPlatforms types. No platform is signed in:
// every request answers "failed" or "nothing".
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        void ReportProgress(Action<bool> callback);
    }

    internal sealed class LocalUser : ILocalUser
    {
        /// <summary>
        /// Always answers false, so no user is ever signed in here; Unity hands authentication to
        /// the active social platform.
        /// </summary>
        public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
    }

    internal sealed class Achievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public void ReportProgress(Action<bool> callback) { if (callback != null) callback(false); }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value) { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private static readonly ILocalUser s_LocalUser = new LocalUser();
        public static ILocalUser localUser { get { return s_LocalUser; } }
        public static void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
        public static IAchievement CreateAchievement() { return new Achievement(); }
        public static void ShowAchievementsUI() { }
        public static void ShowLeaderboardUI() { }
        public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
    }
}
