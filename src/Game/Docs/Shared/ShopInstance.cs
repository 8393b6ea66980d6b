using System;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using UnityEngine;

namespace Game.Docs.Shared
{
    /// <summary>
    /// Shop building that fills with coins over time up to a cap.
    /// </summary>
    [System.Serializable]
    public class ShopInstance : BuildingInstance
    {
        // Cached coin generation per second
        private float _yieldPerSec;

        // Final speed x2(yellow) yield
        private float _fSpeedBonusByItemsBought;

        public ShopInstance()
        {                                                            
        }

        public float YieldPerSec
        {
            get { return _yieldPerSec; }
            set { _yieldPerSec = value; }
        }

        public float SpeedBonusByItemsBought
        {
            get { return _fSpeedBonusByItemsBought; }
            set { _fSpeedBonusByItemsBought = value; }
        }

        /// <summary>
        /// Calculate the yield per second of the shop instance,
        /// based on the building archetype and the bought upgrades.
        /// </summary>
        /// <returns>Calculated yield per second.</returns>
        public float CalculateYieldPerSec()
        {
            BuildingArchetype archetype = Archetype as BuildingArchetype;
            ArchetypeDatabase ArchetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            // Uses the current board's bought upgrades and stores the result in YieldPerSec.
            YieldPerSec = CalculateYieldPerSec(archetype, Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades, ArchetypeDB.BuildingElements);
            return YieldPerSec;
        }

        /// <summary>
        /// Calculate the Coins cap of the shop,
        /// based on the building archetype and the bought upgrades.
        /// </summary>
        /// <returns></returns>
        public float CalculateCoinsCap()
        {
            BuildingArchetype archetype = Archetype as BuildingArchetype;
            ArchetypeDatabase ArchetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            return CalculateCoinsCap(archetype, Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades, ArchetypeDB.BuildingElements);
        }

        /// <summary>
        /// Calculate and return the amount of coins has generate the shop
        /// from the last coins collected.
        /// </summary>
        /// <returns>Number of accumulated coins.</returns>
        public int CoinsGenerated()
        {
            BuildingArchetype archetype = Archetype as BuildingArchetype;
            ArchetypeDatabase ArchetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            return CoinsGenerated(TimeSpanGame.Now(), archetype);
        }

        /// <summary>
        /// Each bought upgrade adds Value1 percent, so two upgrades of 25 give 0.5. It is not
        /// stored here; assign SpeedBonusByItemsBought yourself.
        /// </summary>
        public float CalculateSpeedBonusByItemsBought(List<BuildingElementArchetype> listUpgrades, List<string> boughtUpgrades)
        {
            float fSpeedBonus = 0.0f;
            foreach (BuildingElementArchetype building in listUpgrades)
            {
                if (boughtUpgrades.Contains(building.Id))
                {
                    fSpeedBonus += building.Value1 / 100.0f;
                }
            }
            return fSpeedBonus;
        }
        
        /// <summary>
        /// Calculate the Coins cap of the shop,
        /// based on the building archetype and the bought upgrades. 
        /// </summary>
        public float CalculateCoinsCap(BuildingArchetype archetype, List<string> boughtUpgrades, Dictionary<string, BuildingElementArchetype> buildingElementArchetypes)
        {
            // A null archetype gives a cap of zero.
            if (archetype!=null)
            {
                float coinsCap = archetype.CapCoins;
                // Only the building with id "Gate" gets cap upgrades. Each upgrade must be both
                // bought and present in the element table, or it is skipped.
                if (archetype.Id == "Gate" && boughtUpgrades != null && buildingElementArchetypes != null)
                {
                    if(boughtUpgrades.Contains("YieldTimeLimitZooGate1") && buildingElementArchetypes.ContainsKey("YieldTimeLimitZooGate1"))
                    {
                        coinsCap += buildingElementArchetypes["YieldTimeLimitZooGate1"].Value1;
                    }
                    if (boughtUpgrades.Contains("YieldTimeLimitZooGate2") && buildingElementArchetypes.ContainsKey("YieldTimeLimitZooGate2"))
                    {
                        coinsCap += buildingElementArchetypes["YieldTimeLimitZooGate2"].Value1;
                    }
                }
                return coinsCap;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Calculate the yield per second of the shop,
        /// based on the building archetype and the bought upgrades. 
        /// </summary>
        public float CalculateYieldPerSec(BuildingArchetype archetype, 
                                          List<string> boughtUpgrades,
                                          Dictionary<string, BuildingElementArchetype> buildingElementArchetypes)
        {
            // Yield is the cap spread over the collect time, then raised by the speed bonus. A cap
            // of 600 over 300 seconds with a bonus of 0.5 gives 3 coins per second.
            if (archetype != null)
            {
                float coinsCap = CalculateCoinsCap(archetype, boughtUpgrades, buildingElementArchetypes);
                // A collect time of zero gives an infinite or NaN float; no error is thrown.
                float yieldPerSec = coinsCap /archetype.CollectCoinsTime;
                yieldPerSec += yieldPerSec * _fSpeedBonusByItemsBought;                
                return yieldPerSec;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Calculate and return the amount of coins has generate the shop
        /// from the last coins collected.
        /// </summary>
        /// <returns>Number of accumulated coins.</returns>
        /// <param name="now">Actual DateTime.</param>
        public int CoinsGenerated(DateTime now, BuildingArchetype archetype)
        {
            // The cap comes from the board-based overload, not from the archetype passed in.
            int coinsCap = (int)CalculateCoinsCap();
            float elapsed = (float)(now - this.LastCoinsAccumDate).TotalSeconds;

            // If local time is modified
            if (elapsed < 0)
            {
                return 0;
            }

            // Uses the cached YieldPerSec; the fractional part is dropped.
            int local_CoinsAccumulated = (int)(this.CoinsAccumulated + elapsed * this.YieldPerSec);

            // If the value is bigger than the archetype coins cap, return the cap.
            return Math.Min(coinsCap, local_CoinsAccumulated);
        }
    }
}
