/*
 * Defines a mission: a priority, lists of requirement and objective Conditions, texts, a Currency
 * reward and a mission type, plus tuning values for daily, timed, tutorial and event missions.
 * CheckRequirements evaluates every requirement, sending tutorial MissionAccomplished requirements
 * to the board's mission manager and all others to Condition.CheckCondition. The SmartCreateEvent
 * helpers scale star score thresholds and prizes linearly with a level, leaving level 1 at the
 * base values.
 */
using System.Collections.Generic;
using Framework.Localize;
using Framework.Utils;
using System;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using Newtonsoft.Json;
using UnityEngine;


namespace Game.Docs.Shared.Archetypes.Missions
{
    public class MissionArchetype : Archetype
    {
        #region Miselaneous Constants
        private const string k_Condition_Header = "Condition";
        private const string k_ConditionParams_Header = "ConditionParams";
        #endregion
        #region Data Members
        #region Serialized
        /// <summary>
        /// The only field marked SerializeField; every other value reaches this object through its
        /// property.
        /// </summary>
        [SerializeField]
        private int _priority;
        #endregion
        #region NonSerialized
        /// <summary>
        /// Both lists start empty, so a mission with no requirements passes CheckRequirements.
        /// </summary>
        [NonSerialized]
        private List<Condition> _requirements = new List<Condition>();
        [NonSerialized]
        private List<Condition> _objectives = new List<Condition>();
        [NonSerialized]
        private string _missionDescription = string.Empty;
        [NonSerialized]
        private string _missionAccomplishedText = string.Empty;
        [NonSerialized]
        private string _missionFailedText = string.Empty;
        /// <summary>
        /// Starts as a new Currency; its Experience, Coins and Food feed the one-, two- and
        /// three-star prize helpers.
        /// </summary>
        [NonSerialized]
        private Currency _missionReward = new Currency();
        [NonSerialized]
        private MissionArchetype.eMissionType _missionType;
        [NonSerialized]
        private List<string> _tutorialDialogues = new List<string>();
        [NonSerialized]
        private string _startCharacterId;
        [NonSerialized]
        private string _finalCharacterId;
        [NonSerialized]
        private string _allowedInputButtonsStr = string.Empty;
        private int _skipCost;
        private bool _bIsDaily;
        private bool _bIsAlwaysDaily;
        [NonSerialized]
        private bool _bIsTutorial;
        [NonSerialized]
        private int _levelMultiplier = 1;
        /// <summary>
        /// DateTime.MinValue marks an unset date; IsTemporal compares only the start date's year
        /// against it.
        /// </summary>
        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MinValue;
        [NonSerialized]
        private bool _bIsEvent;
        [NonSerialized]
        private bool _bIsAchievement;
        /// <summary>
        /// Defaults to Ev_Shops rather than the enum's first member.
        /// </summary>
        private MissionArchetype.eEventType _eventType = MissionArchetype.eEventType.Ev_Shops;
        private int _eventScore1Star;
        private int _eventScore2Stars;
        private int _eventScore3Stars;
        private int _scoreByTap;
        private string _scoreBonusType = string.Empty;
        private int _tapScoreBonusByElement;
        private int _eventProbability;
        /// <summary>
        /// Growth factors for the SmartCreateEvent helpers: _scoreScaleFactor raises the star score
        /// thresholds and _rewardScaleFactor raises the prizes for each level above 1.
        /// </summary>
        private float _scoreScaleFactor;
        private float _rewardScaleFactor;
        private float _2StarRewardFactor;
        private float _3StarRewardFactor;
        private List<string> _tutorialsToFinish = new List<string>();
        private string _gameplayTextId = string.Empty;
        private int _maxSpawnedItems;
        private float _fMinTimeBetweenSpawns;
        private float _fMaxTimeBetweenSpawns;
        private float _fEventCooldown;
        private int _eventDuration;
        //Makes less noisy the localization
        private string _androidID = string.Empty;
        private string _IOSID = string.Empty;
        private int _totalProgress = 0;
        #endregion
        #endregion

        #region Constructors
        public MissionArchetype()
        {
        }

        #endregion

        #region Enums
        /// <summary>
        /// Campaign is member 0, so it is what an unset _missionType holds.
        /// </summary>
        public enum eMissionType
        {
            Campaign,
            Daily,
            Timed,
            Event,
            Achievement
        }

        /// <summary>
        /// Ev_Carer is value 0, but _eventType is explicitly initialized to Ev_Shops.
        /// </summary>
        public enum eEventType
        {
            Ev_Carer,
            Ev_Shops,
            Ev_Entertainer,
            Ev_Maintenance,
            Ev_Security
        }
        #endregion
        #region Properties
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
        /// <summary>
        /// Returns the list itself, so callers that add or remove conditions change this mission
        /// directly.
        /// </summary>
        public List<Condition> Requirements
        {
            get { return _requirements; }
            set { _requirements = value; }
        }
        public List<Condition> Objectives
        {
            get { return _objectives; }
            set { _objectives = value; }
        }
        public MissionArchetype.eMissionType MissionType
        {
            get { return _missionType; }
            set { _missionType = value; }
        }

        public string MissionDescription
        {
            get { return _missionDescription; }
            set { _missionDescription = value; }
        }
        public string MissionAccomplishedText
        {
            get { return _missionAccomplishedText; }
            set { _missionAccomplishedText = value; }
        }
        public string MissionFailedText
        {
            get { return _missionFailedText; }
            set { _missionFailedText = value; }
        }
        public Currency MissionReward
        {
            get { return _missionReward; }
            set { _missionReward = value; }
        }

        public string StartCharacterId
        {
            get { return _startCharacterId; }
            set { _startCharacterId = value; }
        }

        public string FinalCharacterId
        {
            get { return _finalCharacterId; }
            set { _finalCharacterId = value; }
        }

        /// <summary>
        /// A plain int here, unlike the Currency skip costs on the crop and investigation
        /// archetypes.
        /// </summary>
        public int SkipCost
        {
            get
            {
                return _skipCost;
            }

            set
            {
                _skipCost = value;
            }
        }

        /// <summary>
        /// Set independently of MissionType; nothing here keeps IsDaily, IsAlwaysDaily and
        /// MissionType.Daily in step.
        /// </summary>
        public bool IsDaily
        {
            get
            {
                return _bIsDaily;
            }

            set
            {
                _bIsDaily = value;
            }
        }

        public bool IsAlwaysDaily
        {
            get { return _bIsAlwaysDaily; }
            set { _bIsAlwaysDaily = value; }
        }

        public DateTime StartDate
        {
            set { _startDate = value; }
            get { return _startDate; }
        }

        public DateTime EndDate
        {
            set { _endDate = value; }
            get { return _endDate; }
        }
        /// <summary>
        /// JsonIgnore keeps Newtonsoft from writing this derived value. It is true whenever the
        /// start date's year differs from DateTime.MinValue's year 1, so an unset start date gives
        /// false; the end date is not consulted.
        /// </summary>
        [JsonIgnore]
        public bool IsTemporal
        {
            get { return !((_startDate.Year == DateTime.MinValue.Year)); }
        }
        public List<string> TutorialDialogues
        {
            get { return _tutorialDialogues; }
            set { _tutorialDialogues = value; }
        }
        public string AllowedInputButtonsStr
        {
            get { return _allowedInputButtonsStr; }
            set { _allowedInputButtonsStr = value; }
        }
        public bool IsTutorial
        {
            get { return _bIsTutorial; }
            set { _bIsTutorial = value; }
        }

        public int LevelMultiplier
        {
            get { return _levelMultiplier; }
            set { _levelMultiplier = value; }
        }

        public bool IsEvent
        {
            get { return _bIsEvent; }
            set { _bIsEvent = value; }
        }

        public bool IsAchievement
        {
            get { return _bIsAchievement; }
            set { _bIsAchievement = value; }
        }

        public MissionArchetype.eEventType EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        /// <summary>
        /// Star score thresholds at level 1; nothing here checks that they rise from one to three
        /// stars.
        /// </summary>
        public int EventScore1Star
        {
            get { return _eventScore1Star; }
            set { _eventScore1Star = value; }
        }

        public int EventScore2Stars
        {
            get { return _eventScore2Stars; }
            set { _eventScore2Stars = value; }
        }

        public int EventScore3Stars
        {
            get { return _eventScore3Stars; }
            set { _eventScore3Stars = value; }
        }

        public int ScoreByTap
        {
            get { return _scoreByTap; }
            set { _scoreByTap = value; }
        }

        public string ScoreBonusType
        {
            get { return _scoreBonusType; }
            set { _scoreBonusType = value; }
        }

        public int TapScoreBonusByElement
        {
            get { return _tapScoreBonusByElement; }
            set { _tapScoreBonusByElement = value; }
        }
        #region SmartCreate
        /// <summary>
        /// None of these event spawning and scaling values is range-checked, e.g.
        /// MinTimeBetweenSpawns may be larger than MaxTimeBetweenSpawns.
        /// </summary>
        public int EventProbability
        {
            get { return _eventProbability; }
            set { _eventProbability = value; }
        }

        public float ScoreScaleFactor
        {
            get { return _scoreScaleFactor; }
            set { _scoreScaleFactor = value; }
        }

        public float RewardScaleFactor
        {
            get { return _rewardScaleFactor; }
            set { _rewardScaleFactor = value; }
        }

        public float Star2RewardFactor
        {
            get { return _2StarRewardFactor; }
            set { _2StarRewardFactor = value; }
        }

        public float Star3RewardFactor
        {
            get { return _3StarRewardFactor; }
            set { _3StarRewardFactor = value; }
        }
        public List<string> TutorialsToFinish
        {
            get { return _tutorialsToFinish; }
            set { _tutorialsToFinish = value; }
        }
        public string GameplayTextId
        {
            get { return _gameplayTextId; }
            set { _gameplayTextId = value; }
        }

        public int MaxSpawnedItems
        {
            get { return _maxSpawnedItems; }
            set { _maxSpawnedItems = value; }
        }

        public float MaxTimeBetweenSpawns
        {
            get { return _fMaxTimeBetweenSpawns; }
            set { _fMaxTimeBetweenSpawns = value; }
        }

        public float MinTimeBetweenSpawns
        {
            get { return _fMinTimeBetweenSpawns; }
            set { _fMinTimeBetweenSpawns = value; }
        }

        public float EventCooldown
        {
            get { return _fEventCooldown; }
            set { _fEventCooldown = value; }
        }

        public int EventDuration
        {
            get { return _eventDuration; }
            set { _eventDuration = value; }
        }
        #endregion
        public string AndroidID
        {
            get
            {
                return _androidID;
            }

            set
            {
                _androidID = value;
            }
        }

        public string IOSID
        {
            get
            {
                return _IOSID;
            }

            set
            {
                _IOSID = value;
            }
        }
        public int TotalProgress
        {
            get { return _totalProgress; }
            set { _totalProgress = value; }
        }
        #endregion
        #region Functions
        #region ITaggable
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
        /// <summary>
        /// Walks every requirement without stopping early and returns true only if all of them
        /// pass; an empty list returns true.
        /// </summary>
        public bool CheckRequirements()
        {
            bool bAccomplished = true;

            foreach (Condition condition in _requirements)
            {
                //We gonna do the tutorial to finish differently because is a tutoria construct
                //Tutorial/campaign missions have the "MissionAccomplished" stat
                //so we gonna check if the mission conditions are true
                if (IsTutorial && condition.StatName == "MissionAccomplished")
                {
                    // Looks up the referenced mission by the condition's specification param in
                    // the ArchetypeDB document, then asks the board's MissionManager whether it is
                    // completed; the condition's own stats and target play no part here.
                    ArchetypeDatabase missionDocument = Framework.Utils.Patterns.Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
                    MissionArchetype mission = missionDocument.Missions[condition.StatSpecificationParam];
                    if (!Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.IsMissionCompleted(mission))
                    {
                        bAccomplished = false;
                    }
                }
                else
                {
                    // Non-tutorial missions, and tutorial requirements on other stats, go through
                    // the stat comparison, which needs the condition's ZooStats baseline to be
                    // set.
                    if (!condition.CheckCondition())
                    {
                        bAccomplished = false;
                    }
                }
            }
            return bAccomplished;
        }

        #region SmartCreateEvent
        /// <summary>
        /// Adds a truncated per-level bonus to the base: base + (int)(factor × base × (level − 1)).
        /// E.g. base 100, factor 0.5, level 3 gives 100 + 100 = 200; level 1 gives the base and
        /// level 0 gives less than the base.
        /// </summary>
        public int GetScore1StarByLevel(int iLevel)
        {
            return _eventScore1Star + (int)(_scoreScaleFactor * _eventScore1Star * (iLevel - 1));
        }

        /// <summary>
        /// Same formula for the two-star threshold, e.g. base 250, factor 0.5, level 2 gives 250 +
        /// 125 = 375.
        /// </summary>
        public int GetScore2StarsByLevel(int iLevel)
        {
            return _eventScore2Stars + (int)(_scoreScaleFactor * _eventScore2Stars * (iLevel - 1));
        }

        /// <summary>
        /// Same formula for three stars; the cast truncates toward zero, so base 3, factor 0.5,
        /// level 2 gives 3 + (int)1.5 = 4.
        /// </summary>
        public int GetScore3StarsByLevel(int iLevel)
        {
            return _eventScore3Stars + (int)(_scoreScaleFactor * _eventScore3Stars * (iLevel - 1));
        }

        /// <summary>
        /// Prizes grow the same way with _rewardScaleFactor but stay float with no truncation:
        /// Experience 40, factor 0.25, level 3 gives 40 + 20 = 60.
        /// </summary>
        public float Get1StarXPPrize(int iLevel)
        {
            return _missionReward.Experience + (_rewardScaleFactor * _missionReward.Experience * (iLevel - 1));
        }

        /// <summary>
        /// Scales the reward's Coins, e.g. Coins 50, factor 0.5, level 2 gives 75.
        /// </summary>
        public float Get2StarCoinsPrize(int iLevel)
        {
            return _missionReward.Coins + (_rewardScaleFactor * _missionReward.Coins * (iLevel - 1));
        }

        /// <summary>
        /// Scales the reward's Food the same way, so a reward with Food 0 gives 0 at every level.
        /// </summary>
        public float Get3StarCoinsPrize(int iLevel)
        {
            return _missionReward.Food + (_rewardScaleFactor * _missionReward.Food * (iLevel - 1));
        }
        #endregion

        #endregion

    }
}
