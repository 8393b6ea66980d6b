/*
 * Daily-reward table used for leaderboard results, where a leaderboard position is mapped onto a
 * reward entry through each entry's Day value.
 */
using System;
using Framework.IO.DocumentService;

namespace Game.Docs.Shared
{
    [Serializable]
    public class LeaderboardRewards : DailyRewards
    {
        public int UnlockAtZooLvl; // The zoo level required to process rewards

        public void GetReward(int position, out string strArchetypeRewarded, out int quantityRewarded, out Currency currencyRewarded)
        {
            strArchetypeRewarded = null;
            quantityRewarded = 0;
            currencyRewarded = new Currency();

            int idx = 0;
            // Picks the last entry whose Day is at most position, assuming ascending Days: with
            // Days 1, 4, 10 and position 6, idx ends at 1; if the first Day already exceeds
            // position, idx stays 0.
            for (int i = 0; i < Rewards.Count; ++i)
            {
                if (Rewards[i].Day > position) break;
                idx = i;
            }

            GetReward(idx, 0, out strArchetypeRewarded, out quantityRewarded, out currencyRewarded);
        }

        public DailyRewardInfo GetRewardInfo(int position)
        {
            int idx = 0;
            for (int i = 0; i < Rewards.Count; ++i)
            {
                if (Rewards[i].Day > position) break;
                idx = i;
            }
            return Rewards[idx];
        }

        public enum LeaderboardType
        {
            Exp,
            CoinsEarned,
            AnimalsReleased
        } 

    }
}
