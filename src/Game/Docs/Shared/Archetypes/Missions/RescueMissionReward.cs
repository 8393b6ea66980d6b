/*
 * Holds one rescue mission reward: food, coins, premium coins and an optional kind of animal
 * reward. It can turn the three amounts into a Currency.
 */
using System;
using Game;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;

namespace Game.Docs.Shared.Archetypes.Missions
{
	[Serializable]
	public class RescueMissionReward : Document
	{

		public enum AnimalRewardType
		{
			None,
			Exotic,
			Cryopreserved,
		}

		private int _food;
		private int _coins;
		private int _premiumCoins;
		private AnimalRewardType _animalReward;

		public RescueMissionReward()
		{
			
		}



		public int Food
		{
			get { return _food; }
			set { _food = value; }
		}

		public int Coins
		{
			get { return _coins; }
			set { _coins = value; }
		}

		public int PremiumCoins
		{
			get { return _premiumCoins; }
			set { _premiumCoins = value; }
		}

		public AnimalRewardType AnimalReward
		{
			get { return _animalReward; }
			set { _animalReward = value; }
		}

		public bool IsAnimalRewarded()
		{
			// True for Exotic or Cryopreserved. None, the default, means no animal is rewarded.
			return _animalReward != AnimalRewardType.None;
		}

		public Currency GetCurrency()
		{
			// Builds a new Currency from the three amounts on each call, so changing the result
			// leaves this reward untouched.
			return new Currency
			{
				Food = _food,
				PremiumCoins = _premiumCoins,
				Coins = _coins,
			};
		}

	}
}
