/*
 * Extends an archetype instance with an animal's runtime state: food, donation and breeding flags,
 * an optional nickname and a stat array. Its methods turn level into fusion eligibility and rarity
 * tiers, using fusion parameters passed in or read from a global parameter dictionary. Rarity,
 * level and whether every stat is Unique are combined into a yield per second that the animal
 * archetype computes. A null stat array means the animal has not been identified yet.
 */
namespace Game.Docs.Shared
{
    using UnityEngine;
    using System.Collections.Generic;
    using Game.Docs.Shared.Archetypes;
    using Framework.IO.DocumentService;
    using Framework.Utils;
    using Framework.Utils.Patterns;
    using Framework.Localize;

    [System.Serializable]
    public class AnimalInstance : ArchetypeInstance
    {        
        [SerializeField]
        private float                   _food;
        private bool                    _isBeingDonated;
        private bool                    _isBreeding;
        private string                  _nick;
        public bool                   IsSpecialAnimalGetByShop = false;
        /// <summary>
        /// Stays null until stats are assigned; HasBeenIdentified, IsShiny and GetStatsRarity all
        /// treat null as having no stats.
        /// </summary>
        private AnimalStat[] _stats;

        /// <summary>
        /// These fusion tiers are derived from level by GetRarityByLevel and are separate from
        /// AnimalStat.RarityEnum, which rates individual stats.
        /// </summary>
        public enum Rarity
        {
            Common, 
            Exotic,
            Fantastic, 
            Legendary
        }

        public float Food
        {
            get { return _food; }
            set { _food = value; }
        }

        public bool IsBeingDonated
        {
            get { return _isBeingDonated; }
            set { _isBeingDonated = value; }
        }

        public bool IsBreeding
        {
            get { return _isBreeding; }
            set { _isBreeding = value; }
        }

        /// <summary>
        /// A null or empty nickname falls back to the localized text for "_" plus the upper-cased
        /// archetype id, so setting null or empty restores the default name.
        /// </summary>
        public string Nick
        {
            get 
            {
                if(_nick == null || _nick == string.Empty)
                {
                    string nick = Singleton<LocalizeManager>.Instance.GetText("_"+this.ArchetypeID.ToUpper());
                    return nick;
                }
                else
                {
                    return _nick; 
                }
            }
            set { _nick = value; }
        }

        public AnimalStat[] Stats
        {
            get { return _stats; }
            set { _stats = value; }
        }

        /// <summary>
        /// True only when Level sits exactly on a fusion step; with min 10, 3 steps and 5 levels
        /// apart, levels 10, 15 and 20 pass but 12 and 25 do not.
        /// </summary>
        public bool IsFusionable(int fusionMinLevel, int fusionNumSteps, int fusionLevelsBetweenSteps)
        {

            for (int i = 0; i < fusionNumSteps; i++)
            {
                if (Level == (fusionMinLevel + (i * fusionLevelsBetweenSteps)))
                {

                    return true;
                }	
            }
            return false;
        }

        /// <summary>
        /// Null entries are skipped, so an empty array or one holding only nulls counts as shiny,
        /// while a null array does not.
        /// </summary>
        public bool IsShiny()
        {
            if (_stats != null)
            {
                for (int i = 0; i < _stats.Length; i++)
                {
                    if (_stats[i] != null && _stats[i].Rarity != AnimalStat.RarityEnum.Unique)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the last step IsFusionable accepts; with min 10, 3 steps and 5 apart this is 10 +
        /// 2*5 = 20.
        /// </summary>
        public int MaxFusableLevel(int fusionMinLevel, int fusionNumSteps, int fusionLevelsBetweenSteps)
        {
            return fusionMinLevel + (fusionNumSteps - 1) * fusionLevelsBetweenSteps;
        }

        /// <summary>
        /// Both animals must be on a fusion step and share archetype and level, and neither may be
        /// donated or breeding.
        /// </summary>
        public bool IsFusionableWith(AnimalInstance animalInstance, int fusionMinLevel, int fusionNumSteps, int fusionLevelsBetweenSteps)
        {
            return 
                this.IsFusionable(fusionMinLevel, fusionNumSteps, fusionLevelsBetweenSteps) && 
                animalInstance.IsFusionable(fusionMinLevel, fusionNumSteps, fusionLevelsBetweenSteps) && 
                this.ArchetypeID == animalInstance.ArchetypeID && 
                this.Level == animalInstance.Level &&
                !this.IsBeingDonated && 
                !this.IsBreeding &&
                !animalInstance.IsBeingDonated && 
                !animalInstance.IsBreeding;
        }

        /// <summary>
        /// The thresholds are strict: with min 10 and 5 between steps, levels up to 10 are Common,
        /// 11 to 15 Exotic, 16 to 20 Fantastic, and 21 or more Legendary.
        /// </summary>
        public static Rarity GetRarityByLevel(int level, int fusionMinLevel, int fusionLevelsBetweenSteps) 
        {
            if (level > fusionMinLevel)
            {
                if (level > fusionMinLevel + 2 * fusionLevelsBetweenSteps) 
                {
                    return Rarity.Legendary;
                }
                else if (level > fusionMinLevel + fusionLevelsBetweenSteps)
                {
                    return Rarity.Fantastic;
                }
                return Rarity.Exotic;
            }
            return Rarity.Common;
        }

        public Rarity GetRarity(int fusionMinLevel, int fusionLevelsBetweenSteps) 
        {
            return GetRarityByLevel(Level, fusionMinLevel, fusionLevelsBetweenSteps);
        }

        /// <summary>
        /// Common, and any other value, gets a neutral multiplier of 1.0.
        /// </summary>
        public static float GetRarityYieldModifier(Rarity rarity, float factorMultiplierExoticAnimal, float factorMultiplierFantasticAnimal, float factorMultiplierLegendaryAnimal) 
        {
            switch(rarity)
            {
            case AnimalInstance.Rarity.Exotic:
                return factorMultiplierExoticAnimal;
            case AnimalInstance.Rarity.Fantastic:
                return factorMultiplierFantasticAnimal;
            case AnimalInstance.Rarity.Legendary:
                return factorMultiplierLegendaryAnimal;
            }
            return 1.0f;
        }
        /// <summary>
        /// Works like the yield modifier, but the result is clamped to at least 1.0, so a factor
        /// below one never lowers compatibility.
        /// </summary>
        public static float GetRarityCompatibilityModifier(Rarity rarity, float factorMultiplierExoticCompatibility, float factorMultiplierFantasticCompatibility, float factorMultiplierLegendaryCompatibility) 
        {
            float value = 1.0f;            
            switch(rarity)
            {
                case AnimalInstance.Rarity.Exotic:
                    value = factorMultiplierExoticCompatibility;
                    break;
                case AnimalInstance.Rarity.Fantastic:
                    value = factorMultiplierFantasticCompatibility;
                    break;
                case AnimalInstance.Rarity.Legendary:
                    value = factorMultiplierLegendaryCompatibility;
                    break;
            }
            if (value < 1.0f)
            {
                value = 1.0f;
            }
            return value;
        }

        /// <summary>
        /// Fetches the ZooDB global params on each call and casts the archetype to AnimalArchetype,
        /// which gives null for any other archetype type.
        /// </summary>
        public float CalculateYieldPerSec()
        {                        
            ZooDatabase zoo = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
            return CalculateYieldPerSec( zoo.GlobalParams, (Archetype as AnimalArchetype));
        }

        /// <summary>
        /// The max-level key must be present, because the dictionary indexer throws
        /// KeyNotFoundException when it is absent.
        /// </summary>
        public float CalculateYieldPerSec(Dictionary<string, float> globalParams, AnimalArchetype animalArchetype)
        {
            int animalMaxLevel = (int)globalParams[GameConstants.StrMaxAnimalLevel];            
            return animalArchetype.CalculateYieldPerSec(Level, animalMaxLevel, GetRarityYieldModifier(globalParams), IsShiny());
        }

        /// <summary>
        /// The fusion settings are stored as floats and are truncated to int before rarity is
        /// derived from the current level.
        /// </summary>
        public float GetRarityYieldModifier(Dictionary<string, float> globalParams)
        {            
            int fusionMinLevel = (int)globalParams[GameConstants.StrFusionMinLevel];
            int fusionLevelsBetweenSteps = (int)globalParams[GameConstants.StrFusionLevelsBetweenSteps];            
            float factorMultiplierExoticAnimal = globalParams[GameConstants.StrFactorMultiplierExoticAnimal];
            float factorMultiplierFantasticAnimal = globalParams[GameConstants.StrFactorMultiplierFantasticAnimal];
            float factorMultiplierLegendaryAnimal = globalParams[GameConstants.StrFactorMultiplierLegendaryAnimal];
            AnimalInstance.Rarity rarity = GetRarityByLevel(Level, fusionMinLevel, fusionLevelsBetweenSteps);
            return GetRarityYieldModifier(rarity, factorMultiplierExoticAnimal, factorMultiplierFantasticAnimal, factorMultiplierLegendaryAnimal);
        }

        public bool IsAdult(int adultLevel)
        {
            return Level >= adultLevel;
        }
        
        /// <summary>
        /// Adult means Level is at or above adultLevel, and even an adult cannot breed while it is
        /// being donated or already breeding.
        /// </summary>
        public bool CanBreed(int adultLevel)
        {
            return IsAdult(adultLevel) && !IsBeingDonated && !IsBreeding;
        }
        
        public bool HasBeenIdentified()
        {
            return this._stats != null;
        }
        
        /// <summary>
        /// Returns the highest rarity among non-null stats, by enum order from Common (0) to Unique
        /// (4); having no stats gives Common.
        /// </summary>
        public AnimalStat.RarityEnum GetStatsRarity()
        {
            int value = 0;
            if(_stats != null)
            {
                for(int i = 0 ; i < _stats.Length ; i++)
                {
                    if(_stats[i] != null)
                    {
                        value = System.Math.Max((int)_stats[i].Rarity, value ); 
                    }
                }
            }
            
            return (AnimalStat.RarityEnum) value;
        }
    }
}
