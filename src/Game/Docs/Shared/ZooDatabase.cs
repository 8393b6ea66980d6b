/*
 * Holds zoo tuning data as a Document: string-keyed global parameters, per-level zoo and wonder
 * data, slot unlock ranges and collection lists, plus plain reward records. Static formulas
 * compute level experience, autocollect cost, per-level rewards and ticket cost for pending time
 * from explicit arguments. The instance overloads feed those formulas values from _globalParams
 * and _expBase. GetGlobalParam returns 0 for a missing key, and the experience overload relies on
 * that for its three thresholds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Framework.Containers;
using Framework.Utils;
using Framework.Maths;

namespace Game.Docs.Shared
{
	/// <summary>
	/// Reward entry with coin and food amounts, an optional building or animal given both by id and
	/// by instance, and an integer Probability.
	/// </summary>
	[Serializable]
	public class	ZooReward
	{
		public int		Coins;
		public int		Food;
		
		public string	BuildingId;
		public BuildingInstance	BuildingRewarded;
		
		public string	AnimalId;
		public AnimalInstance	AnimalRewarded;
		
		public int			Probability;
	}
	
	/// <summary>
	/// Named collections, each listing the ids of its elements.
	/// </summary>
	[Serializable]
	public class	ZooCollectionData
	{
		[Serializable]
		public class	CollectionData
		{
			public	string	ID;
			public	string[]	ElementIds;
		}
		
		public List<CollectionData>	CollectionsData = new List<CollectionData>();	
	}

	[Serializable]
	public class ZooDatabase : Document
	{
		[SerializeField]	private	Currency						_minReward = new Currency { Coins = 500, PremiumCoins = 1, Food = 10 };
		[SerializeField]	private	Currency						_maxReward = new Currency { Coins = 30000, PremiumCoins = 25, Food = 1500 };
		[SerializeField]	private int								_maxLevel = 100;
        [SerializeField]	private	float							_expBase = 100;
        [SerializeField]	private List<ZooLevelData>				_zooLevelDataList = new List<ZooLevelData>();
        [SerializeField]	private List<WonderLevelData>			_wonderLevelDataList = new List<WonderLevelData>();
        /// <summary>
        /// String-keyed tuning values read by GetGlobalParam and GetRewardPerLevel, with keys taken
        /// from GameConstants.
        /// </summary>
        [SerializeField]	private SerializableDictionary<string, float> _globalParams = new SerializableDictionary<string, float>();
		private						SerializableDictionary<string, KeyValuePair<float, float>>	_unlockSlotData = new SerializableDictionary<string, KeyValuePair<float, float>>();
		private						ZooCollectionData			_collectionData = new ZooCollectionData();
       
        public static float ExpBase { get { return 100; } }
        public List<ZooLevelData> ZooLevelDataList { get { return _zooLevelDataList; } set { _zooLevelDataList = value; } }
        public List<WonderLevelData> WonderLevelDataList { get { return _wonderLevelDataList; } set { _wonderLevelDataList = value; } }
		public	SerializableDictionary<string, float> GlobalParams { get { return _globalParams; } set { _globalParams = value; } }
		public	SerializableDictionary<string, System.Collections.Generic.KeyValuePair<float, float>>  UnlockSlotData { get { return _unlockSlotData; } set { _unlockSlotData = value; } }
		public	ZooCollectionData				CollectionData { get { return _collectionData; } set { _collectionData = value; } }

		/// <summary>
		/// Reads the three level thresholds through GetGlobalParam, so each is 0 when absent, and
		/// passes the instance _expBase.
		/// </summary>
		public	int         GetExperiencePerLevel(int level)
        {
            float   fMaxLevelForNormalFormula = GetGlobalParam(GameConstants.StrMaxLevelForNormalFormula);
            float   fMinLevelDecreasingExperience = GetGlobalParam(GameConstants.StrMinLevelDecreasingExperience);
            float   fMaxLevelDecreasingExperience = GetGlobalParam(GameConstants.StrMaxLevelDecreasingExperience);

            return  GetExperiencePerLevel(level, _expBase, fMaxLevelForNormalFormula, fMinLevelDecreasingExperience, fMaxLevelDecreasingExperience);
        }

        /// <summary>
        /// Up to minLevelDecreasingExperience this returns the plain cumulative total from
        /// GetExperience. Past it, the result adds three parts. The first is the step cost at the
        /// threshold level, repeated for each extra level. The second is a lerp between the totals
        /// at the min and max thresholds, by where level sits between min and
        /// maxLevelForNormalFormula. The third is the max-threshold total times that ratio times
        /// the extra levels. Thresholds are truncated to int before GetExperience.
        /// </summary>
        public  static int GetExperiencePerLevel(int level, float fExpBase, float maxLevelForNormalFormula, float minLevelDecreasingExperience, float maxLevelDecreasingExperience)
        {
            if (level <= minLevelDecreasingExperience) { return GetExperience(level, fExpBase); }

            float   minLevelDecreasingExperienceExpTotal = GetExperience((int)minLevelDecreasingExperience, fExpBase);
            float   maxLevelDecreasingExperienceExpTotal = GetExperience((int)maxLevelDecreasingExperience, fExpBase);

            float   constExpTotal = (minLevelDecreasingExperienceExpTotal - GetExperience((int)minLevelDecreasingExperience - 1, fExpBase)) * (level - minLevelDecreasingExperience);
            float   ratio = MathEx.InverseLerp(minLevelDecreasingExperience, maxLevelForNormalFormula, level);
            float   fRatioExpTotal = MathEx.Lerp(minLevelDecreasingExperienceExpTotal, maxLevelDecreasingExperienceExpTotal, ratio);
            return (int)(constExpTotal + fRatioExpTotal + maxLevelDecreasingExperienceExpTotal * (ratio * (level - minLevelDecreasingExperience)));
        }

		/// <summary>
		/// Sums expBase + i*(i-1)^2 for i from level down to 2, truncating each term to int; level
		/// 1 or below gives 0. Example: with expBase 100, level 3 gives 112 + 102 = 214.
		/// </summary>
		private	static int		GetExperience(int level, float expBase)
		{			
			int		fTotal = 0;

			for (int i = level; i > 1; --i)
			{
				fTotal += (int)(expBase + i * (i - 1) * (i - 1));
			}

			return fTotal;
		}

        /// <summary>
        /// Above levelLimit the cost grows linearly from AutoCollectFactorCost by
        /// upperLimitMultiplier per extra level. Otherwise it is baseCost plus userLevel raised to
        /// log base levelLimit of (factor - baseCost), so at userLevel == levelLimit both branches
        /// give the factor. Example: factor 20, minValuePercent 2 and levelLimit 10 give baseCost
        /// 10, cost 11 at level 1 and 20 at level 10.
        /// </summary>
        public static int GetAutocollectCost(int userLevel, float AutoCollectFactorCost, int levelLimit, float upperLimitMultiplier, float minValuePercent)        
        {
            int cost = 1;
            int baseCost = (int)System.Math.Round((double)(AutoCollectFactorCost / minValuePercent));
            if (userLevel > levelLimit)
            {
                cost = (int)System.Math.Round((double)(AutoCollectFactorCost + (float)(userLevel - levelLimit) * upperLimitMultiplier));
            }
            else
            {
                cost = baseCost + (int)System.Math.Round(System.Math.Pow((double)userLevel, System.Math.Log((double)(AutoCollectFactorCost -(float)baseCost), (double)levelLimit)));
            }
            return cost;
        }

        public Currency     GetRewardPerLevel(int level)
        {			
			// Indexes seven keys straight from _globalParams rather than going through
			// GetGlobalParam. The max level comes from the StrMaxLevel parameter, truncated to
			// int, not from _maxLevel.
			return GetRewardPerLevel(level, _globalParams[GameConstants.StrMinRewardCoinsPerLevel], _globalParams[GameConstants.StrMinRewardTicketsPerLevel], _globalParams[GameConstants.StrMinRewardFoodPerLevel], _globalParams[GameConstants.StrMaxRewardCoinsPerLevel], _globalParams[GameConstants.StrMaxRewardTicketsPerLevel], _globalParams[GameConstants.StrMaxRewardFoodPerLevel], (int)_globalParams[GameConstants.StrMaxLevel] );
        }

        /// <summary>
        /// Interpolates each currency linearly from the minimum at level 0 to the maximum at
        /// nMaxLevel, truncating step times level to int before adding the minimum. Example: coins
        /// from 500 to 30000 over 100 levels step 295 per level, so level 10 yields 2950 + 500 =
        /// 3450.
        /// </summary>
        public  static Currency         GetRewardPerLevel(int level, float fMinRewardCoinsPerLevel, float fMinRewardTicketsPerLevel, float fMinRewardFoodPerLevel, float fMaxRewardCoinsPerLevel, float fMaxRewardTicketsPerLevel, float fMaxRewardFoodPerLevel, int nMaxLevel)
        {
            Currency    minReward = new Currency { Coins = fMinRewardCoinsPerLevel, PremiumCoins = fMinRewardTicketsPerLevel, Food = fMinRewardFoodPerLevel };
            Currency    maxReward = new Currency { Coins = fMaxRewardCoinsPerLevel, PremiumCoins = fMaxRewardTicketsPerLevel, Food = fMaxRewardFoodPerLevel };

            return  new Currency { Coins = (int)((maxReward.Coins - minReward.Coins) / nMaxLevel * (level)) + minReward.Coins, 
                                   PremiumCoins = (int)((maxReward.PremiumCoins - minReward.PremiumCoins) / nMaxLevel * (level)) + minReward.PremiumCoins, 
                                   Food = (int)((maxReward.Food - minReward.Food) / nMaxLevel * (level)) + minReward.Food };
        }

		/// <summary>
		/// A missing key and a key stored as 0 both come back as 0.
		/// </summary>
		public	float GetGlobalParam(string key)
		{
			float outValue = 0.0f;
			
			if (_globalParams.TryGetValue(key, out outValue) == true) { return outValue; }
			
			return 0.0f;
		}

        /// <summary>
        /// Cost follows a quadratic Bezier curve. Its x points are 0, ModifiedCurveTicketCostX and
        /// MaxTimeTicketCost; its y points are MinTicketCost, ModifiedCurveTicketCostY and
        /// MaxTicketCost. Pending time is capped at MaxTimeTicketCost, and t solves (Max - 2X)t^2 +
        /// 2Xt = time by the quadratic formula. The curve's y at t is returned, capped at
        /// MaxTicketCost, so zero pending time gives t = 0 and MinTicketCost.
        /// </summary>
        public static float GetTicketCostFotPendingTime(float fPendingTime, float MinTicketCost, float MaxTicketCost, float MaxTimeTicketCost, float ModifiedCurveTicketCostX, float ModifiedCurveTicketCostY)
        {
            float t = (float)(-2 * ModifiedCurveTicketCostX + System.Math.Sqrt(2f * ModifiedCurveTicketCostX * (2 * ModifiedCurveTicketCostX) + 4f * (MaxTimeTicketCost - 2f * ModifiedCurveTicketCostX) * System.Math.Min(MaxTimeTicketCost, fPendingTime))) / (2f * (MaxTimeTicketCost - 2f * ModifiedCurveTicketCostX));

            float pendingCost = (float)System.Math.Min((1 - t) * (1 - t) * MinTicketCost + 2 * t * (1 - t) * ModifiedCurveTicketCostY + t * t * MaxTicketCost, MaxTicketCost);

            return pendingCost;
        }
		
		[OnDeserialized]
        protected	void OnDeserialized(StreamingContext context)
        {
        }
    }
}
