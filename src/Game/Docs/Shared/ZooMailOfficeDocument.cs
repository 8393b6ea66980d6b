/*
 * Settings record for the mail office: separate cooldown and cost for the freemium and premium
 * options, each with its own ZooReward list and MaxRandom value, all as plain auto-properties.
 */
using System;
using System.Collections.Generic;

using Framework.IO.DocumentService;

namespace Game.Docs.Shared
{
    [Serializable]
    public class ZooMailOfficeDocument : Document
    {
        public ZooMailOfficeDocument()
        {

        }

        public int FreemiumCooldown { get; set; }
        public int FreemiumCost { get; set; }

        public int PremiumCooldown { get; set; }
        public int PremiumCost { get; set; }

        public List<ZooReward> FreemiumRewardsList { get; set; }
        public int MaxRandomFreemium { get; set; }

        public List<ZooReward> PremiumRewardsList { get; set; }
        public int MaxRandomPremium { get; set; }

    }
}
