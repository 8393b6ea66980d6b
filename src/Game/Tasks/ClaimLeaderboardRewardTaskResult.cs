/*
 * Result of a leaderboard reward claim: the currency reward, an optional list of daily reward
 * entries, and the server's new user state.
 */
using System.Collections.Generic;
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Game.Tasks
{
    public class ClaimLeaderboardRewardTaskResult : TaskResult
    {
        public Currency reward;
        public List<DailyRewardInfo> Rewards = null;
        public ServerUserState NewServerUserState;
    }
}
