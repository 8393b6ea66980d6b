/*
 * Models one mission requirement or objective as a stat to count, an optional specification param
 * narrowing it, a target value and a localized label key. Progress is the static
 * MissionManagerZooStats minus this condition's own ZooStats baseline, so UpdateZooStats or the
 * ZooStats setter must supply a baseline before CheckCondition or Print runs. CheckCondition
 * compares that progress with the target and Print renders it into the label; a skipped condition
 * counts as met.
 */
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils;
using System;
using System.Linq;
namespace Game.Docs.Shared.Archetypes.Missions.Conditions
{
    /// <summary>
    /// Codition for mission system. 
    /// Represents a requirement or an objective for a mission.
    /// To determine if one condition is true is neccessary to contruct 
    /// a ZooStats object (passed) by value from the statistics where the condition is evaluated
    /// and a ZooStats object (parameter) where the condition belongs (mission std, part or bad compset)
    /// All the standard elements are in ZooStats, since they can match with its properties names
    /// through reflection
    /// </summary>
    public class Condition : ArchetypeInstance, System.IEquatable<Condition>
    {
        public Condition()
        {

        }
        /// <summary>
        /// Copies the definition fields through Init; the ZooStats baseline and the Skipped flag
        /// are not copied, so the copy starts unskipped with no baseline.
        /// </summary>
        public Condition(Condition other)
        {
            Init(other._statName, other._statSpecificationParam, other._bIsPartial, other._value, other._statLabel, other._bSkippable);
        }

        #region Constants
        private const string k_Selector_Header = "Selector";
        private const string k_SelectorParams_Header = "SelectorParams";
        private const string k_Value_Header = "Value";
        private const string k_Partial_Header = "Partial";
        #endregion
        #region Data Members
        [NonSerialized]
        protected string _statName = string.Empty;
        [NonSerialized]
        protected string _statSpecificationParam = string.Empty;
        [NonSerialized]
        protected bool _bIsPartial;
        /// <summary>
        /// Starts at -1 until Init or the Value setter assigns a target.
        /// </summary>
        [NonSerialized]
        private int _value = -1;
        [NonSerialized]
        private ZooStats _zooStats;
        [NonSerialized]
        protected string _statLabel = string.Empty;

        private bool _bSkippable;
        private bool _bSkipped;

        /// <summary>
        /// Static and shared by every Condition: each condition measures progress from its own
        /// baseline up to this snapshot, so replacing it changes every condition's progress at
        /// once.
        /// </summary>
        public static ZooStats MissionManagerZooStats = null;


        #endregion
        #region Properties
        public string StatName
        {
            get { return _statName; }
            set { _statName = value; }
        }

        public string StatSpecificationParam
        {
            get { return _statSpecificationParam; }
            set { _statSpecificationParam = value; }
        }
        public bool IsPartial
        {
            get { return _bIsPartial; }
            set { _bIsPartial = value; }
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string StatLabel
        {
            get { return _statLabel; }
            set { _statLabel = value; }
        }

        public ZooStats ZooStats
        {
            get { return _zooStats; }
            set { _zooStats = value; }
        }

        public bool Skippable
        {
            get { return _bSkippable; }
            set { _bSkippable = value; }
        }

        public bool Skipped
        {
            get { return _bSkipped; }
            set { _bSkipped = value; }
        }
        #endregion
        #region Methods
        public void Init(string statName, string statSpecificationParam,
            bool bIsPartial, int iValue, string statLabel, bool bSkippable)
        {
            _statName = statName;
            _statSpecificationParam = statSpecificationParam;
            _bIsPartial = bIsPartial;
            _value = iValue;
            _statLabel = statLabel;
            _bSkippable = bSkippable;
        }
        /// <summary>
        /// Skipped conditions pass at once. Otherwise _statName is parsed into a ZooStats.eStat
        /// (Enum.Parse throws if it is not a member name), the specific stat is used when a param
        /// is present and the generic one otherwise, and progress is compared with the target. E.g.
        /// current 12 minus baseline 5 gives 7, which meets a target of 7 but not 8.
        /// </summary>
        public bool CheckCondition()
        {
            if (_bSkipped)
            {
                return true;
            }
            int diff = -1;

            ZooStats.eStat enumStatName = (ZooStats.eStat)Enum.Parse(typeof(ZooStats.eStat), _statName);

            if (!string.IsNullOrEmpty(_statSpecificationParam))
            {
                diff = MissionManagerZooStats.GetSpecificStat(enumStatName, _statSpecificationParam) - _zooStats.GetSpecificStat(enumStatName, _statSpecificationParam);
            }
            else
            {
                diff = MissionManagerZooStats.GetGenericStat(enumStatName) - _zooStats.GetGenericStat(enumStatName);
            }

            if (diff >= _value)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Computes the same progress as CheckCondition but ignores Skipped. The shown count is
        /// capped at the target, e.g. progress 13 with target 10 shows 10; the subject is the
        /// localized text for "_" plus the upper-cased param, and stays empty without a param.
        /// </summary>
        public string Print()
        {
            int diff = -1;
            const string k_Subject_Tag = "{Subject}";
            const string k_Current_Tag = "{Current}";

            ZooStats.eStat enumStatName = (ZooStats.eStat)Enum.Parse(typeof(ZooStats.eStat), _statName);
            string countedObject = string.Empty;
            if (!string.IsNullOrEmpty(_statSpecificationParam))
            {
                diff = MissionManagerZooStats.GetSpecificStat(enumStatName, _statSpecificationParam) - _zooStats.GetSpecificStat(enumStatName, _statSpecificationParam);
                countedObject = LocalizeManager.Instance.GetText("_" + _statSpecificationParam.ToUpper());
            }
            else
            {
                diff = MissionManagerZooStats.GetGenericStat(enumStatName) - _zooStats.GetGenericStat(enumStatName);
            }

            int current = Math.Min(diff, _value);

            string finalStatString = LocalizeManager.Instance.GetText(_statLabel).Replace("{Quantity}", _value.ToString()).Replace(k_Subject_Tag, countedObject).Replace(k_Current_Tag, current.ToString()); //To keep consistency with the MissionArchetype.Condition pattern
            return finalStatString;
        }
        #endregion
        #region ArchetypeInstance
        public virtual void Initialze()
        {
        }
        #endregion
        #region Transition from game
        /// <summary>
        /// Creates the baseline only once; later calls keep it. A partial condition copies the
        /// current manager stats, so only progress made from now on counts, while a non-partial one
        /// starts from a freshly constructed ZooStats instead of a copy.
        /// </summary>
        public void UpdateZooStats()
        {
            if (_zooStats == null)
            {
                if (IsPartial)
                {
                    _zooStats = new ZooStats(MissionManagerZooStats);
                }
                else
                {
                    _zooStats = new ZooStats();
                }
            }
        }
        #endregion
        #region IEquatable
        /// <summary>
        /// Equality looks only at the stat name, so two conditions on the same stat with different
        /// targets or params compare equal.
        /// </summary>
        public bool Equals(Condition other)
        {
            return string.Equals(_statName, other._statName);
        }
        #endregion
    }
}
