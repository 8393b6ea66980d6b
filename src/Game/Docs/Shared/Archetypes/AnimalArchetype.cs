/*
 * Defines the tunable data of an animal kind, serialized through its private fields, and derives
 * gameplay numbers from it. Feed per level grows by a third each level and is rounded to a
 * multiple of four. Yield and repopulation points interpolate linearly between a minimum at level
 * 1 and a maximum at the top level. Bioma properties classify the animal by how many biomas it
 * accepts and, for own versus other, by the current user's bioma. The overrides tie this kind to
 * AnimalInstance, the "Animal" kind string and the Animal tag type.
 */
using System;
using System.Collections.Generic;
using Framework.Containers;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using UnityEngine;


namespace Game.Docs.Shared.Archetypes
{

    [Serializable]
    public class AnimalArchetype : UpgradeableArchetype
    {
        [SerializeField]
        private float _yieldPerSecMin;
        [SerializeField]
        private float _yieldPerSecMax;
        [SerializeField]
        private string _habitatID = string.Empty;
        [SerializeField]
        private int _minFeed;
        [SerializeField]
        private float _hungryFactor;
        [SerializeField]
        private Currency _otherBiomaCost;

        [SerializeField]
        private float _xpBase;
        [SerializeField]
        private float _xpBuying;
        [SerializeField]
        private float _xpBreeding;

        [SerializeField]
        private float _minRepPoints;
        [SerializeField]
        private float _maxRepPoints;
        [SerializeField]
        private float _repPointsPercentModifier;

        private int _iFeedingBottleProbability;

        private List<BiomaType> _compatibleBiomas = new List<BiomaType>();


	    public const string DefaultAssetBundle = "Assets/Game/Prefabs/Animals/Default.prefab";

        public AnimalArchetype()
        {
        }

		public string HabitatID 
		{
			get 
			{ 
				return _habitatID; 
			}

			set 
			{ 
				_habitatID = value; 
			} 
		}

        public float YieldPerSecMin
        {
            get
            { 
                return _yieldPerSecMin; 
            }

            set 
            { 
                _yieldPerSecMin = value; 
            } 
        }

        public float YieldPerSecMax
        {
            get
            {
                return _yieldPerSecMax;
            }

            set
            {
                _yieldPerSecMax = value;
            }
        }

        public Currency OtherBiomaCost
        {
            get
            {
                return _otherBiomaCost;
            }

            set
            {
                _otherBiomaCost = value;
            }
        }

        public float HungryFactor
        {
            get
            {
                return _hungryFactor;
            }

            set
            {
                _hungryFactor = value;
            }
        }

        public float XPBase
        {
            get
            {
                return _xpBase;
            }

            set
            {
                _xpBase = value;
            }
        }

        public float XPBuying
        {
            get
            {
                return _xpBuying;
            }

            set
            {
                _xpBuying = value;
            }
        }

        public float XPBreeding
        {
            get
            {
                return _xpBreeding;
            }

            set
            {
                _xpBreeding = value;
            }
        }

        //Public getters and setters
        public int MinFeed
        {
            get
            {
                return _minFeed;
            }

            set
            {
                _minFeed = value;
            }
        }

        public float MinRepPoints
        {
            get
            {
                return _minRepPoints;
            }

            set
            {
                _minRepPoints = value;
            }
        }

        public float MaxRepPoints
        {
            get
            {
                return _maxRepPoints;
            }

            set
            {
                _maxRepPoints = value;
            }
        }

        public float RepPointsPercentModifier
        {
            get
            {
                return _repPointsPercentModifier;
            }
            set
            {
                _repPointsPercentModifier = value;
            }
        }

        public int FeedingBottleProbability
        {
            get
            {
                return _iFeedingBottleProbability;
            }
            set
            {
                _iFeedingBottleProbability = value;
            }
        }

        public List<BiomaType> CompatibleBiomas
        {
            get
            {
                return _compatibleBiomas;
            }
            set
            {
                _compatibleBiomas = value;
            }
        }

        /// <summary>
        /// Compares only the count against GameConstants.NumBiomas, not which biomas are listed.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsCommonBioma
        {
            get
            {
                return CompatibleBiomas.Count == GameConstants.NumBiomas;
            }
        }

        /// <summary>
        /// Own and other both require exactly one compatible bioma, so an animal accepting several
        /// biomas is neither. Each read fetches the GameUser document.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsOtherBioma
        {
            get
            {
                GameUser user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
                return CompatibleBiomas.Count == 1 && !CompatibleBiomas.Contains(user.BiomaType);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsOwnBioma
        {
            get
            {
                GameUser user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
                return CompatibleBiomas.Count == 1 && CompatibleBiomas.Contains(user.BiomaType);
            }
        }

        /// <summary>
        /// Applies the same tests as IsOwnBioma and IsOtherBioma, but with the user passed in,
        /// which avoids a document lookup per call.
        /// </summary>
        public bool CheckIsOwnBioma(GameUser user)
        {
            return CompatibleBiomas.Count == 1 && CompatibleBiomas.Contains(user.BiomaType);
        }
        public bool CheckIsOtherBioma(GameUser user)
        {
            return CompatibleBiomas.Count == 1 && !CompatibleBiomas.Contains(user.BiomaType);
        }

        private const string k_AnimalKind = "Animal";

        public override Type GetAssociatedInstanceType()
        {
            return typeof(AnimalInstance);
        }

        public override string GetArchetypeKind()
        {
            return k_AnimalKind;
        }

        public override bool TagMatch(List<string> tags)
        {
            return ITaggableHelper.TagMatch(eArchetypeType.Animal, tags);
        }

        /// <summary>
        /// Sums FeedOneLevel for levels 1 through level; with _minFeed 30, level 3 gives
        /// 32+40+52=124. Each term recomputes its growth starting from level 1.
        /// </summary>
        public float FeedNeedToLevel(int level)
        {
            float ret = 0;
            for (int i = 1; i <= level; ++i)
            {
                ret += FeedOneLevel(i);
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 below level 1. Otherwise it starts at _minFeed, grows by a third once per
        /// level above 1, truncates to an integer and rounds to the nearest multiple of 4, with a
        /// remainder of 2 rounding up. With _minFeed 30, level 1 gives 30 rounded to 32, level 2
        /// gives 40, and level 3 gives 53.33, truncated to 53 and rounded down to 52.
        /// </summary>
        public float FeedOneLevel(int level)
        {
            if (level < 1)
            {
                return 0;
            }

            float lastFeedCost = this._minFeed;
            float feedCost = this._minFeed;
            // Dividing by this value adds one third of the previous cost per level, not three
            // percent.
            float increasePercent = 3.0f;

            for (int iLoop = 1; iLoop < level; ++iLoop)
            {
                lastFeedCost = feedCost;
                feedCost = lastFeedCost + (lastFeedCost / increasePercent);
            }
            feedCost = (int)feedCost;
            float lastDigit = feedCost % 4;

            if (lastDigit < 2)
            {
                feedCost -= lastDigit;
            }
            else
            {
                feedCost += (4 - lastDigit);
            }

            return feedCost;
        }

        /// <summary>
        /// Returns a quarter of one level's feed. Because FeedOneLevel returns multiples of 4, this
        /// is a whole number for non-negative feed; for example, 32 gives 8.
        /// </summary>
        public float FeedCost(int level)
        {
            return FeedOneLevel(level) / 4;
        }

        /// <summary>
        /// Linear from YieldPerSecMin at level 1 to YieldPerSecMax at maxAnimalLevel, scaled by
        /// rarityModifier and doubled when shiny. With min 1, max 3, maxAnimalLevel 5 and level 3,
        /// the base is 1+2*2/4=2; rarity 1.5 makes it 3, and shiny makes it 6. maxAnimalLevel must
        /// exceed 1, because 1 makes the float division by zero yield NaN or infinity.
        /// </summary>
        public float CalculateYieldPerSec(int level, int maxAnimalLevel, float rarityModifier, bool isShiny= false)
        {
            float value = (YieldPerSecMin + (level - 1) * (YieldPerSecMax - YieldPerSecMin) / (maxAnimalLevel - 1)) * rarityModifier;
            if (isShiny)
            {
                value = value * 2;
            }
            return value;
        }

        /// <summary>
        /// Uses the same interpolation between MinRepPoints and MaxRepPoints, without rarity or
        /// shiny scaling. It needs maxAnimalLevel above 1 for the same reason.
        /// </summary>
        public float FreedomRepopularionPoints(int level, int maxAnimalLevel)
        {
            return MinRepPoints + (level - 1) * (MaxRepPoints - MinRepPoints) / (maxAnimalLevel - 1);
        }

        /// <summary>
        /// Tests whether _habitatID contains the enum value's name as a substring, so the id only
        /// has to include the name. An empty id never matches.
        /// </summary>
        public bool IsHabitatType(HabitatType habitatType)
        {
            return _habitatID.Contains(habitatType.ToString());
        }
    }
}
