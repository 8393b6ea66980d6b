/*
 * Holds a player's persisted profile: identity and linked account ids, level, a nested Currency
 * balance, timestamps for timed features, counters and pending flags. A new user starts at level 1
 * with 1000 coins and 300 food. The Currency object is created once, and both the Currency
 * property setter and SetCurrency copy values into it instead of replacing it, so references and
 * listeners attached to it stay valid. The flat Coins, PremiumCoins, Food, XP and Satisfaction
 * getters read that same object and are marked JsonIgnore, so JSON output carries the balances
 * only inside Currency.
 */
using System;
using Game.Docs.Shared.Archetypes;
using Framework.IO.DocumentService;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Game.Docs.Shared
{
	[System.Serializable]
	public class GameUser : Document
	{
		private Guid _userGuid = Guid.Empty;
		/// <summary>
		/// Defaults to the operating-system account name of the running process until a value is
		/// assigned.
		/// </summary>
		private string _userName = Environment.UserName;
		private string _deviceID = string.Empty;
		private BiomaType _biomaType = BiomaType.None;
		private string _language = string.Empty;
		/// <summary>
		/// Linked account ids start as empty strings rather than null.
		/// </summary>
		private string _facebookID = string.Empty;
		private string _googlePlusID = string.Empty;
		private string _gameCenterID = string.Empty;
		private string _email = string.Empty;
		private string _birthdate = string.Empty;
		private string _country = string.Empty;
		private int _level;

		private Currency _currency = new Currency();
		
		private DateTime _creationDate = DateTime.MinValue;
		/// <summary>
		/// Left at default(DateTime), which equals DateTime.MinValue.
		/// </summary>
		private DateTime _lastLoginDate;
		/// <summary>
		/// MinValue here and on the dates below means none recorded, so any comparison with the
		/// current time finds it already past.
		/// </summary>
		private DateTime _geneticRefreshExpirationDate = DateTime.MinValue;
		private DateTime _takePictureExpirationDate = DateTime.MinValue;
		private DateTime _nextFreeFreemiumBoxDate = DateTime.MinValue;
		private DateTime _nextFreePremiumBoxDate = DateTime.MinValue;

		private int _dailyRewardCounter;

		private int _geneticRefreshCounter;
		private int _loginCounter;
		/// <summary>
		/// Null until assigned, unlike the event and purchase records built eagerly below, so
		/// callers must check VisitInformation for null.
		/// </summary>
		private VisitInfo _visitInfo;
		private ZooEventState _zooEventState = new ZooEventState();
		private PurchaseInfoDoc _purchaseInfo = new PurchaseInfoDoc();

		private bool _isBuilding = false;
		private bool _leaderboardRewardsPending;
		private bool _dailyMissionResetPending;

		private string _lastSpecialOffer = string.Empty;
		private int _specialOffersCounter;

		private int _animalsReleased;
		private int _coinsGenerated;

		private int _maxPremiumCoinsEarned;

		/// <summary>
		/// The starting balances go through Currency's properties, but no listener is attached yet,
		/// so nobody is notified.
		/// </summary>
		public GameUser ()
		{
			_level = 1;
			_currency.Coins = 1000; 
			_currency.Food = 300;
		}

		public Guid UserGuid
		{
			get
			{
				return _userGuid;
			}
			set
			{
				_userGuid = value;
			}
		}

		public string UserName
		{
			get 
			{
				return _userName;
			}
			set 
			{
				_userName = value;
			}
		}	

		public string DeviceID
		{
			get 
			{
				return _deviceID;
			}
			set 
			{
				_deviceID = value;
			}
		}

		public string FacebookID
		{
			get
			{
				return _facebookID;
			}
			set
			{
				_facebookID = value;
			}
		}

		public string GooglePlusID
		{
			get
			{
				return _googlePlusID;
			}
			set
			{
				_googlePlusID = value;
			}
		}

		public string GameCenterID
		{
			get
			{
				return _gameCenterID;
			}
			set
			{
				_gameCenterID = value;
			}
		}

		public string Email
		{
			get
			{
				return _email;
			}
			set
			{
				_email = value;
			}
		}
		public string Birthdate
		{
			get
			{
				return _birthdate;
			}
			set
			{
				_birthdate = value;
			}
		}
		public string Country
		{
			get
			{
				return _country;
			}
			set
			{
				_country = value;
			}
		}

		public string Language
		{
			get 
			{
				return _language;
			}
			set 
			{
				_language = value;
			}
		}

		/// <summary>
		/// Read-only views of the shared Currency; changes go through Currency or SetCurrency.
		/// </summary>
		[JsonIgnore]
		public float Coins
		{
			get {return _currency.Coins;}
		}

		[JsonIgnore]
		public float PremiumCoins
		{
			get {return _currency.PremiumCoins;}
		}

		[JsonIgnore]
		public float Food
		{
			get {return _currency.Food;}
		}

		[JsonIgnore]
		public float XP
		{
			get {return _currency.Experience;}
		}

		[JsonIgnore]
		public float Satisfaction
		{
			get {return _currency.Satisfaction;}
		}

		public int AnimalsReleased 
		{
			get 
			{
				return _animalsReleased;
			}
			set 
			{
			  _animalsReleased = value;
			}
		}
		
		public int CoinsGenerated 
		{
			get 
			{
				return _coinsGenerated;
			}
			set 
			{
				_coinsGenerated = value;
			}
		}

		public int MaxPremiumCoinsEarned
		{
			get
			{
				return _maxPremiumCoinsEarned;
			}
			set
			{
				_maxPremiumCoinsEarned = value;
			}
		}

		public Currency Currency
		{
			get { return _currency; }
			// A null value is ignored and the current balances are kept. Values are copied through
			// properties into the existing object, so its listeners fire once per changed balance,
			// in the order coins, food, premium coins, experience, satisfaction.
			set
			{ 
				if (value == null)
					return;
				
				_currency.Coins = value.Coins;
				_currency.Food = value.Food;
				_currency.PremiumCoins = value.PremiumCoins;
				_currency.Experience = value.Experience;
				_currency.Satisfaction = value.Satisfaction;
			}
		}

		/// <summary>
		/// Performs the same copy as the Currency setter but through the Set* methods, so no
		/// listener hears about it.
		/// </summary>
		public void SetCurrency(Currency currency)
		{
			if (currency == null)
				return;
			
			_currency.SetCoins( currency.Coins);
			_currency.SetFood( currency.Food );
			_currency.SetPremiumCoins( currency.PremiumCoins );
			_currency.SetExperience( currency.Experience );
			_currency.SetSatisfaction( currency.Satisfaction ); 
		}

		public int LoginCounter
		{
			get 
			{
				return _loginCounter;
			}
			set 
			{
				_loginCounter = value;
			}
		}


		public BiomaType BiomaType
		{
			get 
			{
				return _biomaType;
			}
			set 
			{
				_biomaType = value;
			}
		}

		public int Level
		{
			get 
			{
				return _level;
			}
			set 
			{
				_level = value;
			}
		}

		public DateTime CreationDate
		{
			get 
			{
				return _creationDate;
			}
			set 
			{
				_creationDate = value;
			}
		}

		public DateTime LastLoginDate
		{
			get 
			{
				return _lastLoginDate;
			}
			set 
			{
				_lastLoginDate = value;
			}
		}

		public DateTime GeneticRefreshExpirationDate
		{	
			get 
			{
				return _geneticRefreshExpirationDate;
			}
			set 
			{
				_geneticRefreshExpirationDate = value;
			}
		}

		public DateTime TakePictureExpirationDate
		{	
			get 
			{
				return _takePictureExpirationDate;
			}
			set 
			{
				_takePictureExpirationDate = value;
			}
		}

		public DateTime NextFreeFreemiumBoxDate
		{
			get 
			{
				return _nextFreeFreemiumBoxDate;
			}
			set 
			{
				_nextFreeFreemiumBoxDate = value;
			}
		}

		public DateTime NextFreePremiumBoxDate
		{
			get 
			{
				return _nextFreePremiumBoxDate;
			}
			set 
			{
				_nextFreePremiumBoxDate = value;
			}
		}

		public int DailyRewardCounter
		{
			get 
			{
				return _dailyRewardCounter;
			}
			set 
			{
				_dailyRewardCounter = value;
			}
		}

		public int GeneticRefreshCounter
		{
			get 
			{
				return _geneticRefreshCounter;
			}
			set 
			{
				_geneticRefreshCounter = value;
			}
		}

		public VisitInfo VisitInformation
		{
			get 
			{
				return _visitInfo;
			}
			set 
			{
				_visitInfo = value;
			}
		}

		public ZooEventState ZooEventStateInfo
		{
			get 
			{
				return _zooEventState;
			}
			set 
			{
				_zooEventState = value;
			}
		}

		public PurchaseInfoDoc PurchaseInformation
		{
			get 
			{
				return _purchaseInfo;
			}
			set 
			{
				_purchaseInfo = value;
			}
		}

		public bool IsBuilding
		{
			get 
			{
				return _isBuilding;
			}
			set 
			{
				_isBuilding = value;
			}
		}	

		public bool LeaderboardRewardsPending
		{
			get 
			{
				return _leaderboardRewardsPending;
			}
			set 
			{
				_leaderboardRewardsPending = value;
			}
		}

		public bool DailyMissionResetPending
		{
			get 
			{
				return _dailyMissionResetPending;
			}
			set 
			{
				_dailyMissionResetPending = value;
			}
		}	

		public string LastSpecialOffer
		{
			get 
			{
				return _lastSpecialOffer;
			}
			set 
			{
				_lastSpecialOffer = value;
			}
		}		

		public int SpecialOffersCounter
		{
			get 
			{
				return _specialOffersCounter;
			}
			set 
			{
				_specialOffersCounter = value;
			}
		}
	}
}
