/*
 * Resolves what a daily login reward pays out from a configured calendar. DailyRewards holds
 * zero-indexed per-day DailyRewardInfo entries and a weighted AnimalRandomInfo list; GetReward
 * looks up one day and returns through out parameters either an archetype with a quantity or a
 * Currency bundle. The archetype comes from the entry's four special fields picked by month, and
 * two pickers draw a random animal name, one by the configured weights and one as an even split
 * between two fixed names.
 */
using System.Collections.Generic;
using Framework.IO.DocumentService;
using UnityEngine;
using System;

namespace Game.Docs.Shared
{
	[System.Serializable]
	public class DailyRewards : Document
	{
		public const string AnimalRandom = "AnimalRandom";
		public const string SpecialAnimal = "SpecialAnimal";

		/// <summary>
		/// Per-day entries indexed from zero by day; left null until assigned.
		/// </summary>
		private List<DailyRewardInfo> _dailyRewards; 
		public List<DailyRewardInfo> Rewards
		{
			get
			{
				return _dailyRewards;
			}
			set
			{
				_dailyRewards = value;
			}
		}

		private List<AnimalRandomInfo> _animalRandomList = new List<AnimalRandomInfo>();
		public List <AnimalRandomInfo> AnimalRandomList
		{
			get
			{
				return _animalRandomList;
			}
			set
			{
				_animalRandomList = value;
			}
		}


		/// <summary>
		/// Every out value is set first, so the branch not taken leaves a null archetype, quantity
		/// 0 and an empty Currency. The index must lie inside Rewards, since the list indexer
		/// throws otherwise.
		/// </summary>
		public void GetReward(int dailyRewardDayRewardedIndex, 
		                      int dailyRewardMonthRewarded, 
		                      out string strArchetypeRewarded, 
		                      out int quantityRewarded, 
		                      out Currency currencyRewarded)
		{
			strArchetypeRewarded = null;
			quantityRewarded = 0; 
			currencyRewarded = new Currency();

			// Index 29 is the thirtieth day and takes the archetype branch even when its entry
			// carries currency, because 30 == 29 + 1.
			int lastDayOfMonth = 30;
			
			bool isLastDay = lastDayOfMonth == dailyRewardDayRewardedIndex + 1;
			bool isArchetypeRewarded = _dailyRewards[dailyRewardDayRewardedIndex].IsArchetypeRewarded();
			
			if (isLastDay || isArchetypeRewarded) 
			{
				strArchetypeRewarded = _dailyRewards[dailyRewardDayRewardedIndex].GetArchetype(dailyRewardMonthRewarded);
				quantityRewarded = _dailyRewards[dailyRewardDayRewardedIndex].Quantity;
			}
			else
			{				
				currencyRewarded = _dailyRewards[dailyRewardDayRewardedIndex].GetCurrency();			
			}
		}

		/// <summary>
		/// Walks cumulative weights: with weights 3 and 1 the total is 4, draws 0 to 2 pick the
		/// first entry and 3 picks the second. Zero-weight entries are never picked; with an empty
		/// list or a zero total, Next returns 0, no entry matches and the fixed name after the loop
		/// is returned.
		/// </summary>
		public string GetAnimalRandom()
		{
			int totalWeight = 0;
			foreach(AnimalRandomInfo info in _animalRandomList)
			{					
				totalWeight += info.Probability;
			}
			
			System.Random generator = new System.Random();
			int num = generator.Next(0, totalWeight); //return a value between 0 and totalWeight-1
			int lowWeight=0;
			foreach(AnimalRandomInfo info in _animalRandomList)
			{
				lowWeight += info.Probability;
				if(num < lowWeight)
				{
					return info.AnimalArchetypeId;
				}					
			}				
			return "PandaBear"; //Control default return. Never should pass this line. 		
		}

		/// <summary>
		/// Draws 0 to 99, so values below 50 give the first name and the rest the second, an even
		/// split; the weighted list is not consulted.
		/// </summary>
		public string GetSpecialAnimal()
		{
			System.Random generator = new System.Random();
			int num = generator.Next(0, 100); //return a value between 0 and 100-1

			if(num < 50) //totalWeight/2 needs to be hardcoded because we added new animals of random reward but we don't want to include this new animals on the special random reward.
				return "Trotuman";
			else 
				return "Vakypandy";

		}
	}

	[System.Serializable]
	public class DailyRewardInfo
	{
		public DailyRewardInfo()
		{
		}

		public DailyRewardInfo(int day,
		                       float rewardCoins,
		                       float rewardPremiumCoins,
		                       float rewardFood,
		                       int quantity,
		                       string special01,
		                       string special02,
		                       string special03,
		                       string special04,
		                       string icon,
		                       int stars,
		                       LeaderboardRewards.LeaderboardType LeaderboardType = LeaderboardRewards.LeaderboardType.AnimalsReleased)
		{
			_day = day;
			_rewardCoins = rewardCoins;
			_rewardPremiumCoins = rewardPremiumCoins;
			_rewardFood = rewardFood;
			_quantity = quantity;
			_special01 = special01;
			_special02 = special02;
			_special03 = special03;
			_special04 = special04;
			_icon = icon;
			_stars = stars;
			_LeaderboardType = LeaderboardType;
		}

		private int _day;
		public int Day
		{
			get
			{
				return _day;
			}
			set
			{
				_day = value;
			}
		}

		private float _rewardCoins;
		public float RewardCoins
		{
			get
			{
				return _rewardCoins;
			}
			set
			{
				_rewardCoins = value;
			}
		}
		private float _rewardPremiumCoins;
		public float RewardPremiumCoins
		{
			get
			{
				return _rewardPremiumCoins;
			}
			set
			{
				_rewardPremiumCoins = value;
			}
		}
		private float _rewardFood;
		public float RewardFood
		{
			get
			{
				return _rewardFood;
			}
			set
			{
				_rewardFood = value;
			}
		}
		private int _quantity;
		public int Quantity
		{
			get
			{
				return _quantity;
			}
			set
			{
				_quantity = value;
			}
		}

		private string _special01;
		public string Special01
		{
			get
			{
				return _special01;
			}
			set
			{
				_special01 = value;
			}
		}
		private string _special02;
		public string Special02
		{
			get
			{
				return _special02;
			}
			set
			{
				_special02 = value;
			}
		}

		private string _special03;
		public string Special03
		{
			get
			{
				return _special03;
			}
			set
			{
				_special03 = value;
			}
		}

		private string _special04;
		public string Special04
		{
			get
			{
				return _special04;
			}
			set
			{
				_special04 = value;
			}
		}

		private string _icon;
		public string Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}

		private int _stars;
		public int Stars
		{
			get
			{
				return _stars;
			}
			set
			{
				_stars = value;
			}
		}

		private LeaderboardRewards.LeaderboardType _LeaderboardType;
		public LeaderboardRewards.LeaderboardType LeaderboardType
		{
			get
			{
				return _LeaderboardType;
			}
			set
			{
				_LeaderboardType = value;
			}
		}

		/// <summary>
		/// A day counts as an archetype day only when all three currency rewards are zero; Quantity
		/// and the special fields are not checked.
		/// </summary>
		public bool IsArchetypeRewarded()
		{
			return RewardCoins == 0 && RewardPremiumCoins == 0 && RewardFood == 0;
		}

		/// <summary>
		/// Copies only the three reward amounts, leaving satisfaction and experience at 0.
		/// </summary>
		public Currency GetCurrency()
		{
			return new Currency
			{
				Coins = RewardCoins,
				PremiumCoins = RewardPremiumCoins,
				Food = RewardFood
			};
		}

		/// <summary>
		/// Cycles through the four special fields by month: months 1 and 5 give Special01, month 6
		/// gives Special02. For month 0, (0 - 1) % 4 is -1 in C#, no branch matches and an empty
		/// string is returned.
		/// </summary>
		public string GetArchetype(int monthRewarded)
		{
			string type = string.Empty;
			
			int offset = (monthRewarded - 1) % 4;
			if(offset == 0) type = Special01;
			if(offset == 1) type = Special02;
			if(offset == 2) type = Special03;
			if(offset == 3) type = Special04;

			return type;
		}
	}
}
