/*
 * Stores five float balances (coins, premium coins, food, satisfaction, experience) and raises one
 * change callback whenever a property setter actually changes a value. The Set* methods write the
 * fields directly and skip the callback, which lets GameUser.SetCurrency load balances silently,
 * while the properties and SetValueByCurrencyType notify. The + and - operators build a new
 * instance through its setters, but nothing is attached to that instance yet, so no callback
 * fires. The comparison operators are component-wise and require the relation on all five values,
 * so for mixed balances both a < b and a >= b can be false.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
	[System.Serializable]
	public class Currency : Framework.IO.DocumentService.Document
	{
        /// <summary>
        /// Listeners receive which balance changed plus its value before and after the assignment.
        /// </summary>
        public delegate void OnCurrencyChangedDelegate(eCurrencyType type, float oldValue, float newValue);

        [SerializeField]
		private float _coins = 0;
		[SerializeField]
		private float _premiumCoins = 0;
		[SerializeField]
		private float _food = 0;
		[SerializeField]
		private float _satisfaction = 0;
		[SerializeField]
		private float _experience = 0;

        /// <summary>
        /// A single delegate chain; assigning the property replaces it, so subscribe with += on the
        /// property to keep existing listeners.
        /// </summary>
        private OnCurrencyChangedDelegate _onCurrencyChangedEvent;

        [JsonIgnore]
		public OnCurrencyChangedDelegate OnCurrencyChangedEvent
		{
			get { return _onCurrencyChangedEvent; }
			set { _onCurrencyChangedEvent = value; }
		}

		public float Coins 
		{ 
			get { return _coins;}
			// Assigning an equal value does nothing, so listeners see only real changes; the test
			// is exact float equality, so any difference, however small, fires.
			set { if(_coins != value)
			      {
					float _oldValue = _coins;
				    _coins = value;
					InvokeCurrencyChangedEvent(eCurrencyType.coins, _oldValue, _coins);
				}
			}
		}

		public float PremiumCoins
		{ 
			get { return _premiumCoins;}
			set { if(_premiumCoins != value)
			      {

					float _oldValue = _premiumCoins;
					_premiumCoins = value;
					InvokeCurrencyChangedEvent(eCurrencyType.premiumCoins, _oldValue, _premiumCoins);
				}
			}
		}

		public float Food 
		{ 
			get { return _food; }
			set { if(_food != value)
			      {
					float _oldValue = _food;
					_food = value;
					InvokeCurrencyChangedEvent(eCurrencyType.food, _oldValue, _food);
				}
			}
		}

		public float Satisfaction 
		{ 
			get { return _satisfaction; }
			set { if (_satisfaction != value)
			      {
					float _oldValue = _satisfaction;
					_satisfaction = value;
					InvokeCurrencyChangedEvent(eCurrencyType.satisfaction, _oldValue, _satisfaction);
				}
			}
		}

		public float Experience
		{ 
			get { return _experience; }
			set { if (_experience != value)
			      {
					float _oldValue = _experience;
					_experience = value;
					InvokeCurrencyChangedEvent(eCurrencyType.experience, _oldValue, _experience);
				}
			}
		}

		[JsonIgnore]
		public int Count 
		{
			get
			{
				int count = 0;

				if(Coins > 0)
				{
					++count;
				}
				if(PremiumCoins > 0)
				{
					++count;
				}
				if(Food > 0)
				{
					++count;
				}
				if(Satisfaction > 0)
				{
					++count;
				}
				if(Experience > 0)
				{
					++count;
				}

				return count;
			}
		}

		/// <summary>
		/// Reads the number of eCurrencyType members by reflection, so the result does not depend
		/// on this instance's balances.
		/// </summary>
		public int CurrencyTypeLength
		{
			get
			{
				System.Array values = System.Enum.GetValues(typeof(eCurrencyType));
				return values.Length;
			}
		}

		[JsonIgnore]
		public bool HasAnyValue
		{
			get
			{
				// True when any balance is nonzero, negatives included, unlike Count, which only
				// sees positive ones.
				return (!(Coins == 0 && PremiumCoins == 0 && Food == 0 && Satisfaction == 0 && Experience == 0));
			}
		}

		[JsonIgnore]
		public float DefaultValue
        {
            // Returns the first nonzero balance in the order coins, food, premium coins,
            // experience, satisfaction, which differs from field order; with Food 5 and
            // PremiumCoins 2 it gives 5. DefaultCurrencyType uses the same order and must stay in
            // step with it.
            get 
			{ 
				if (Coins != 0)
					return Coins;

				if (Food != 0)
					return Food;

				if (PremiumCoins != 0)
					return PremiumCoins;

				if (Experience != 0)
					return Experience;

				if (Satisfaction != 0)
					return Satisfaction;

				return 0; 
			}
        }
		[JsonIgnore]
		public eCurrencyType DefaultCurrencyType
		{
			get 
			{ 
				if (Coins != 0)
					return eCurrencyType.coins;
				
				if (Food != 0)
					return eCurrencyType.food;
				
				if (PremiumCoins != 0)
					return eCurrencyType.premiumCoins;
				
				if (Experience != 0)
					return eCurrencyType.experience;
				
				if (Satisfaction != 0)
					return eCurrencyType.satisfaction;
				
				// With every balance zero it reports coins, pairing with the 0 that DefaultValue
				// returns.
				return eCurrencyType.coins;
			}
		}

        /// <summary>
        /// Writes the field without the equality check or the callback.
        /// </summary>
        public void SetCoins(float coins)
        {
            _coins = coins;
        }

        public void SetFood(float food)
        {
            _food = food;
        }

        public void SetPremiumCoins(float premiumCoins)
        {
            _premiumCoins = premiumCoins;
        }

        public void SetExperience(float experience)
        {
            _experience = experience;
        }

        public void SetSatisfaction(float satisfaction)
        {
            _satisfaction = satisfaction;
        }

        /// <summary>
        /// Affordable only if no component of cost exceeds the matching balance; with balance coins
        /// 100 and food 10 against cost coins 50 and food 20, the food test fails and it returns
        /// false. A negative cost component always passes its test.
        /// </summary>
        public static bool EnoughForCost(Currency currency, Currency cost)
        {
            if (cost.Coins > currency.Coins ||
            cost.PremiumCoins > currency.PremiumCoins ||
            cost.Food > currency.Food ||
            cost.Satisfaction > currency.Satisfaction ||
            cost.Experience > currency.Experience)
                return false;
            return true;
        }

        public float GetValueByCurrencyType(eCurrencyType currencyType)
        {
            switch (currencyType)
            {
                case eCurrencyType.coins:
                    return Coins;
                case eCurrencyType.experience:
                    return Experience;
                case eCurrencyType.food:
                    return Food;
                case eCurrencyType.premiumCoins:
                    return PremiumCoins;
                case eCurrencyType.satisfaction:
                    return Satisfaction;
                // Enum values not listed here read as 0.
                default: return 0;
            }
        }

        public void SetValueByCurrencyType(eCurrencyType currencyType, float amount)
        {
            // Goes through the property setters, so the callback fires on a real change; enum
            // values not listed are ignored without error.
            switch (currencyType)
            {
                case eCurrencyType.coins:
                    Coins = amount;
                    break;
                case eCurrencyType.experience:
                    Experience = amount;
                    break;
                case eCurrencyType.food:
                    Food = amount;
                    break;
                case eCurrencyType.premiumCoins:
                    PremiumCoins = amount;
                    break;
                case eCurrencyType.satisfaction:
                    Satisfaction = amount;
                    break;
            }
        }

		private void InvokeCurrencyChangedEvent(eCurrencyType type, float oldValue, float newValue)
		{
			if(_onCurrencyChangedEvent != null)
				_onCurrencyChangedEvent(type, oldValue, newValue);
		}
		/// <summary>
		/// The result is a fresh instance with no listener, so the setters used here notify nobody;
		/// a null operand throws on member access.
		/// </summary>
		public static Currency operator+(Currency a, Currency b)
		{
			return new Currency
			{
				Coins = a.Coins + b.Coins,
				PremiumCoins = a.PremiumCoins + b.PremiumCoins,
				Food = a.Food + b.Food,
				Satisfaction = a.Satisfaction + b.Satisfaction,
				Experience = a.Experience + b.Experience
			};
		}

		public static Currency operator-(Currency a, Currency b)
		{
			return new Currency
			{
				Coins = a.Coins - b.Coins,
				PremiumCoins = a.PremiumCoins - b.PremiumCoins,
				Food = a.Food - b.Food,
				Satisfaction = a.Satisfaction - b.Satisfaction,
				Experience = a.Experience - b.Experience
			};
		}
		
		/// <summary>
		/// Needs all five strictly smaller: a all zero against b with only Coins 5 returns false
		/// because the other four are equal.
		/// </summary>
		public static bool operator <(Currency a, Currency b)
		{
			if(a.Coins < b.Coins &&
			   a.PremiumCoins < b.PremiumCoins &&
			   a.Food < b.Food &&
			   a.Satisfaction < b.Satisfaction &&
			   a.Experience < b.Experience)
				return true;
			else
				return false;
		}
		public static bool operator >(Currency a, Currency b)
		{
			if(a.Coins > b.Coins &&
			   a.PremiumCoins > b.PremiumCoins &&
			   a.Food > b.Food &&
			   a.Satisfaction > b.Satisfaction &&
			   a.Experience > b.Experience)
				return true;
			else
				return false;
		}
		public static bool operator <=(Currency a, Currency b)
		{
			if(a.Coins <= b.Coins &&
			   a.PremiumCoins <= b.PremiumCoins &&
			   a.Food <= b.Food &&
			   a.Satisfaction <= b.Satisfaction &&
			   a.Experience <= b.Experience)
				return true;
			else
				return false;
		}
		public static bool operator >=(Currency a, Currency b)
		{
			if(a.Coins >= b.Coins &&
			   a.PremiumCoins >= b.PremiumCoins &&
			   a.Food >= b.Food &&
			   a.Satisfaction >= b.Satisfaction &&
			   a.Experience >= b.Experience)
				return true;
			else
				return false;
		}
	}
}
