using System;
using Game.Docs.Shared.Archetypes;
using Framework.IO.DocumentService;

namespace Game.Docs.Shared
{
    /// <summary>
    /// Wonder building that fills with coins over time up to the archetype cap, with no upgrades or
    /// bonuses.
    /// </summary>
    [System.Serializable]
    public class WonderInstance : BuildingInstance
    {
        // Cached coin generation per second
        private float _yieldPerSec;

        public WonderInstance()
        {
        }

        public float YieldPerSec
        {
            get { return _yieldPerSec; }
            set { _yieldPerSec = value; }
        }

        /// <summary>
        /// Calculate the yield per second of the wonder instance,
        /// based on the building archetype.
        /// </summary>
        /// <returns>Calculated yield per second.</returns>
        public float CalculateYieldPerSec()
        {
            BuildingArchetype archetype = Archetype as BuildingArchetype;
            ArchetypeDatabase ArchetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            YieldPerSec = CalculateYieldPerSec(archetype);
            return YieldPerSec;
        }

        /// <summary>
        /// Calculate the Coins cap of the wonder,
        /// based on the building archetype.
        /// </summary>
        /// <returns></returns>
        public float CalculateCoinsCap()
        {
            BuildingArchetype archetype = Archetype as BuildingArchetype;
            ArchetypeDatabase ArchetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            return CalculateCoinsCap(archetype);
        }

        /// <summary>
        /// Calculate and return the amount of coins has generate the wonder
        /// from the last coins collected.
        /// </summary>
        /// <returns>Number of accumulated coins.</returns>
        public int CoinsGenerated()
        {
            BuildingArchetype archetype = Archetype as BuildingArchetype;
            ArchetypeDatabase ArchetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            return CoinsGenerated(TimeSpanGame.Now(), archetype);
        }

        public int CoinsGenerated(DateTime now, BuildingArchetype archetype)
        {
            // The cap is taken from this instance's archetype, not from the one passed in.
            int coinsCap = (int)CalculateCoinsCap();

            float elapsed = (float)(now - LastCoinsAccumDate).TotalSeconds;

            // If local time is modified
            if (elapsed < 0)
            {
                return 0;
            }

            // Fractions are dropped. A yield of 2 over 100 seconds plus 10 stored coins gives 210
            // before the cap.
            int local_CoinsAccumulated = (int)(CoinsAccumulated + elapsed * YieldPerSec);
            // If the value is bigger than the archetype coins cap, return the cap.
            return Math.Min(coinsCap, local_CoinsAccumulated);

        }

        /// <summary>
        /// Calculate the Coins cap of the wonder,
        /// based on the building archetype. 
        /// </summary>
        public float CalculateCoinsCap(BuildingArchetype archetype)
        {
            // A null archetype gives a cap of zero.
            if (archetype != null)
            {
                return archetype.CapCoins;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Calculate the yield per second of the wonder,
        /// based on the building archetype. 
        /// </summary>
        public float CalculateYieldPerSec(BuildingArchetype archetype)
        {
            // Yield is the cap divided by the collect time: 600 over 300 seconds gives 2 per
            // second.
            if (archetype != null)
            {
                float coinsCap = CalculateCoinsCap(archetype);
                float yieldPerSec = coinsCap / archetype.CollectCoinsTime;
                return yieldPerSec;
            }
            else
            {
                return 0.0f;
            }
        }
    }
}
