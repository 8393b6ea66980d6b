/*
 * Keeps a zoo's play statistics as a Document subclass in two maps: generic stats hold one int per
 * eStat, and specific stats hold int counters keyed by an id string under each eStat. CreateStats
 * seeds a fresh set, the Get and Set methods read and write it, and GetDifferentialTo with
 * AddDifferential compute and apply the entries of another ZooStats that differ from this one. The
 * enum-keyed maps are the working state and are never written to JSON directly. OnSerializing
 * copies them into string-keyed mirrors that are written, and OnDeserialized parses the names back
 * into enum keys. Helper queries such as GetUpgradesBought, HaveAllShops and
 * GetNumHabitatTypesPlaced read the specific stats mostly by which ids are present.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;

namespace Game.Docs.Shared
{
	[Serializable]
	public class ZooStats : Document
    {
#region Inner Classes
        /// <summary>
        /// Every stat the class can record. Saved data stores these by name (see OnSerializing), so
        /// inserting or reordering members shifts their integer values without affecting saved
        /// files. Renaming or removing a member makes Enum.Parse throw when loading data that still
        /// holds the old name.
        /// </summary>
        public enum eStat
        {
            /// <summary>
            /// Only the first value is explicit; each following member is one more than the
            /// previous, so AnimalHabitatsMoved is 2.
            /// </summary>
            AnimalHabitatsPlaced           = 0,
            AnimalHabitatsPlacedByHabitatType,
            AnimalHabitatsMoved,

            AnimalsSoldInGeneticReserve,
            AnimalsBoughtInAdminCenter,
            AnimalsBoughtInGeneReserve,
            AnimalsOnSaleInGeneReserve,
            AnimalsBreeded,
            AnimalsCrossed,
            AnimalsFreed,
            AnimalsDonated,
            AnimalsRescued,
            AnimalsSold,

            HaveAnimal,
            HaveCommonAnimal,
            HaveOwnBiomaAnimal,
            HaveOtherBiomaAnimal,
            HaveExoticAnimalAnimal,
            AnimalFedTimes,

            AnimalsInLevel_05,
            AnimalsInLevel_10,
            AnimalsInLevel_15,
            AnimalsInLevel_20,
            AnimalsInLevel_25,

            CoinsObtainedFromAnimal,
            SatisfactionObtainedFromHabitats,
            DistinctDecorationsAffectingAnimal,

            AllAnimalsInLevel_05,
            AllAnimalsInLevel_10,
            AllAnimalsInLevel_15,
            AllAnimalsInLevel_20,
            AllAnimalsInLevel_25,

            BuildingsPlaced,
            BuildingsPlacedFromInventory,
            BuildingsMovedToInventory,
            BuildingsCompleted,
            BuildingsDeployed,
            CoinsObtainedFromBuilding,

            ShopsPlaced,
            CoinsObtainedFromShop,
            SatisfactionObtainedFromShop,
            DecorationImprovesHabitat,

            DecorationsPlaced,
            SecurityElementsPlaced,
            MaintenanceElementsPlaced,
            SatisfactionFromAnimators,
            
            CropSeeded,
            CropHarvested,

            EventsActivated,
            EventsCompleted,
            EventsCompleted1Stars,
            EventsCompleted2Stars,
            EventsCompleted3Stars,

            HabitatUpgradesBought,
            InvestigationsBought,
            BalloonsBought,
            RestaurantFoodsBought,
            IceCreamsBought,
            CuddlysBought,
            SouvenirsBought,
            ShirtsBought,
            CostumesBought,
            MaintenanceElementsUnlocked,
            SecurityElementsUnlocked,

            ExpendPremiumInBuilding,
            ExpendPremiumInSkipTimeBuilding,

            OpenSurpriseBox,
            AnimalCapIncreased,

            MissionViewed,
            MissionStarted,
            MissionAccomplished,
            ScreenVisited,
            ScreenClosed,
            ButtonPressed,

            BoughtUpgrades,

            PolarAnimals,
            DesertAnimals,
            SavannahAnimals,
            JungleAnimals,
            LegendaryAnimals,
            FantasticAnimals,
            ExoticAnimals,
            FoodHarvested,

            AnimalsJoined,
            HybridationsUnlocked,
            CoinsAccumulated,
            FoodAccumulated,
            MarvelLevel,
            HabitatsInStore,
            HothousesPlaced,
            SatisfactionObtainedFromSecurityElement,
            SatisfactionObtainedFromMaintenanceElement,
            FriendActionDone,
            TerrainExpansionsBought,
            MaxSatisfactionInHabitats,
            MaxSatisfactionInShops,
            MaxSatisfactionInMaintenance,
            MaxSatisfactionInSecurity,
            MaxSatisfactionInAnimators,
            ZooLevel,

            TutorialMissionCropHarvested,

			FeedingBottlesBought,

            HaveAllPolarAnimals,
            HaveAllDesertAnimals,
            HaveAllSavannahAnimals,
            HaveAllJungleAnimals,
            CollectionCompleted,
            HaveAllHabitatTypes,
            HaveAllShops,
            HaveAllRestaurants,

            SocialLinkAccount,
            SocialInviteFriends,
            SocialVisitFriends,
            SocialShareProgress,

            RateUs,
            TicketsObtainedFromWonderBuilding,

            RescueMissionsCompleted,

            AllDaily,

            willyrex,
            vegeta777
        }

        /// <summary>
        /// Names the two storage shapes the class keeps: Specific for per-id counters in the nested
        /// map, Generic for a single value.
        /// </summary>
        public enum eStatType
        {
            Specific,
            Generic
        }
#endregion
// Members
        [NonSerialized]
        Dictionary<eStat, int> _genericStats                    = new Dictionary<eStat, int>();
        /// <summary>
        /// Working state: _genericStats maps a stat to one value, and _specificStats maps a stat to
        /// counters keyed by an id string. Neither is written out directly; both are rebuilt from
        /// the string-keyed mirrors in OnDeserialized.
        /// </summary>
        [NonSerialized]
		Dictionary<eStat, Dictionary<string, int>> _specificStats = new Dictionary<eStat, Dictionary<string, int>>();

		/// <summary>
		/// String-keyed mirrors of the two maps, keyed by eStat names. They hold current data only
		/// right after OnSerializing or OnDeserialized; the setters, Clear and the differential
		/// methods never touch them.
		/// </summary>
		[NonSerialized]
		Dictionary<string, int> _genericStatsStr                   = new Dictionary<string, int>();
		[NonSerialized]
		Dictionary<string, Dictionary<string, int>> _specificStatsStr = new Dictionary<string, Dictionary<string, int>>();

// Mutators
        [JsonIgnore]
        public Dictionary<eStat, int> GenericStats                    { get { return _genericStats; }                set { _genericStats = value; } }
        /// <summary>
        /// Hidden from JSON. Setting either property replaces the working map itself rather than
        /// its contents, so a caller still holding the old dictionary no longer affects this
        /// object.
        /// </summary>
        [JsonIgnore]
        public Dictionary<eStat, Dictionary<string, int>> SpecificStats  { get { return _specificStats; }               set { _specificStats = value; } }

        /// <summary>
        /// Public so JSON can read and write the mirrors; every key must be a valid eStat name, or
        /// OnDeserialized throws.
        /// </summary>
        public Dictionary<string, int> GenericStatsStr                    { get { return _genericStatsStr; }                set { _genericStatsStr = value; } }
        public Dictionary<string, Dictionary<string, int>> SpecificStatsStr  { get { return _specificStatsStr; }               set { _specificStatsStr = value; } }
        
// Methods

        public ZooStats( ) { }


        
        /// <summary>
        /// Copies both enum-keyed maps and gives each specific stat its own new inner dictionary,
        /// so later changes to either object do not reach the other. Specific stats whose inner
        /// dictionary is null are left out. The string-keyed mirrors are not copied, so the copy's
        /// mirrors stay empty until it is serialized.
        /// </summary>
        public ZooStats( ZooStats statsToCopy )
        {
            foreach ( eStat iStat in statsToCopy._genericStats.Keys )
            {
                int iValue   = statsToCopy._genericStats[iStat];
                _genericStats.Add( iStat, iValue );
            }
        
            foreach ( eStat iStat in statsToCopy._specificStats.Keys )
            {
                Dictionary<string, int> dValue = statsToCopy._specificStats[iStat];

                if ( dValue != null )
                {
                    Dictionary<string, int> dCopy = new Dictionary<string, int>();

                    foreach ( string strId in dValue.Keys )
                    {
                        dCopy.Add( strId, dValue[strId] );
                    }

                    _specificStats.Add( iStat, dCopy );
                }
            }
        }

        /// <summary>
        /// Replaces both maps with a fresh starting set. Each listed specific stat gets an empty
        /// counter dictionary, so GetSpecificStatCount returns 0 for it rather than -1. Each listed
        /// generic stat starts at -1, except CoinsAccumulated, which starts at the database's
        /// StartCoins. Stats not listed in either group stay absent until a setter or
        /// AddDifferential adds them.
        /// </summary>
        public void CreateStats()
		{
            #region Create specific dictionary
            // New instances are used rather than Clear(), so dictionaries handed out earlier
            // through SpecificStats or GenericStats keep their old contents.
            _specificStats = new Dictionary<eStat, Dictionary<string, int>>();
			_specificStats.Add( eStat.AnimalHabitatsPlaced, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalHabitatsPlacedByHabitatType, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalHabitatsMoved, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsSoldInGeneticReserve, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsBreeded, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsCrossed, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsFreed, new Dictionary<string, int>() );
            _specificStats.Add( eStat.HaveAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalFedTimes, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsInLevel_05, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsInLevel_10, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsInLevel_15, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsInLevel_20, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsInLevel_25, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CoinsObtainedFromAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SatisfactionObtainedFromHabitats, new Dictionary<string, int>() );
			_specificStats.Add( eStat.DistinctDecorationsAffectingAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AllAnimalsInLevel_05, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AllAnimalsInLevel_10, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AllAnimalsInLevel_15, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AllAnimalsInLevel_20, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AllAnimalsInLevel_25, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BuildingsPlaced, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BuildingsCompleted, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BuildingsDeployed, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CoinsObtainedFromBuilding, new Dictionary<string, int>() );
			_specificStats.Add( eStat.ShopsPlaced, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CoinsObtainedFromShop, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SatisfactionObtainedFromShop, new Dictionary<string, int>() );
			_specificStats.Add( eStat.DecorationsPlaced, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SecurityElementsPlaced, new Dictionary<string, int>() );
			_specificStats.Add( eStat.MaintenanceElementsPlaced, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SatisfactionFromAnimators, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CropSeeded, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CropHarvested, new Dictionary<string, int>() );
			_specificStats.Add( eStat.HabitatUpgradesBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.InvestigationsBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BalloonsBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.RestaurantFoodsBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.IceCreamsBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CuddlysBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SouvenirsBought, new Dictionary<string, int>() );
			_specificStats.Add( eStat.CostumesBought, new Dictionary<string, int>() );
            _specificStats.Add( eStat.ShirtsBought, new Dictionary<string, int>() );
            _specificStats.Add( eStat.MissionStarted, new Dictionary<string, int>() );
			_specificStats.Add( eStat.MissionAccomplished, new Dictionary<string, int>() );
			_specificStats.Add( eStat.MissionViewed, new Dictionary<string, int>() );
			_specificStats.Add( eStat.ScreenVisited, new Dictionary<string, int>() );
			_specificStats.Add( eStat.ScreenClosed, new Dictionary<string, int>() );
			_specificStats.Add( eStat.ButtonPressed, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsDonated, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsRescued, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalsSold, new Dictionary<string, int>() );
			_specificStats.Add( eStat.HaveCommonAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.HaveOwnBiomaAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.HaveOtherBiomaAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.HaveExoticAnimalAnimal, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BuildingsPlacedFromInventory, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BuildingsMovedToInventory, new Dictionary<string, int>() );
			_specificStats.Add( eStat.DecorationImprovesHabitat, new Dictionary<string, int>() );
			_specificStats.Add( eStat.EventsActivated, new Dictionary<string, int>() );
			_specificStats.Add( eStat.EventsCompleted, new Dictionary<string, int>() );
			_specificStats.Add( eStat.EventsCompleted1Stars, new Dictionary<string, int>() );
			_specificStats.Add( eStat.EventsCompleted2Stars, new Dictionary<string, int>() );
			_specificStats.Add( eStat.EventsCompleted3Stars, new Dictionary<string, int>() );
			_specificStats.Add( eStat.MaintenanceElementsUnlocked, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SecurityElementsUnlocked, new Dictionary<string, int>() );
			_specificStats.Add( eStat.OpenSurpriseBox, new Dictionary<string, int>() );
			_specificStats.Add( eStat.AnimalCapIncreased, new Dictionary<string, int>() );
			_specificStats.Add( eStat.ExpendPremiumInSkipTimeBuilding, new Dictionary<string, int>() );
			_specificStats.Add( eStat.BoughtUpgrades, new Dictionary<string, int>() );

			_specificStats.Add( eStat.PolarAnimals, new Dictionary<string, int>() );
			_specificStats.Add( eStat.DesertAnimals, new Dictionary<string, int>() );
			_specificStats.Add( eStat.SavannahAnimals, new Dictionary<string, int>() );
			_specificStats.Add( eStat.JungleAnimals, new Dictionary<string, int>() );
			_specificStats.Add( eStat.ExoticAnimals, new Dictionary<string, int>() );
			_specificStats.Add( eStat.LegendaryAnimals, new Dictionary<string, int>() );
			_specificStats.Add( eStat.FantasticAnimals, new Dictionary<string, int>() );

			_specificStats.Add( eStat.CollectionCompleted, new Dictionary<string, int>() );
			#endregion

			_genericStats = new Dictionary<eStat, int>();
			// CoinsAccumulated is seeded from GlobalParams["StartCoins"] of the ZooDatabase that
			// the DocumentService singleton returns for "ZooDB". That lookup runs after the
			// specific map has already been replaced.
			ZooDatabase zooDB  = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>( "ZooDB" );

			_genericStats.Add( eStat.CoinsAccumulated, (int)zooDB.GlobalParams["StartCoins"] );
			// -1 marks a generic stat that has not been set yet. SetGenericStat clamps negatives
			// to 0, so once a stat is set through it, that call can never restore -1.
			_genericStats.Add( eStat.FoodAccumulated, -1 );
			_genericStats.Add( eStat.MarvelLevel, -1 );
			_genericStats.Add( eStat.HabitatsInStore, -1 );
			_genericStats.Add( eStat.HothousesPlaced, -1 );
			_genericStats.Add( eStat.SatisfactionObtainedFromSecurityElement, -1 );
			_genericStats.Add( eStat.SatisfactionObtainedFromMaintenanceElement, -1 );
			_genericStats.Add( eStat.FriendActionDone, -1 );
			_genericStats.Add( eStat.TerrainExpansionsBought, -1 );
			_genericStats.Add( eStat.MaxSatisfactionInHabitats, -1 );
			_genericStats.Add( eStat.MaxSatisfactionInShops, -1 );
			_genericStats.Add( eStat.MaxSatisfactionInMaintenance, -1 );
			_genericStats.Add( eStat.MaxSatisfactionInSecurity, -1 );
			_genericStats.Add( eStat.MaxSatisfactionInAnimators, -1 );
			_genericStats.Add( eStat.ZooLevel, -1 );
			_genericStats.Add( eStat.AnimalsJoined, -1 );
			_genericStats.Add( eStat.HybridationsUnlocked, -1 );
			_genericStats.Add( eStat.FeedingBottlesBought, -1 );
			_genericStats.Add( eStat.HaveAllPolarAnimals, -1 );
			_genericStats.Add( eStat.HaveAllDesertAnimals, -1 );
			_genericStats.Add( eStat.HaveAllSavannahAnimals, -1 );
			_genericStats.Add( eStat.HaveAllJungleAnimals, -1 );
			_genericStats.Add( eStat.HaveAllHabitatTypes, -1 );
			_genericStats.Add( eStat.HaveAllShops, -1 );
			_genericStats.Add( eStat.HaveAllRestaurants, -1 );
			_genericStats.Add( eStat.FoodHarvested, -1 );
			_genericStats.Add( eStat.SocialLinkAccount, -1 );
			_genericStats.Add( eStat.SocialInviteFriends, -1 );
			_genericStats.Add( eStat.SocialVisitFriends, -1 );
			_genericStats.Add( eStat.SocialShareProgress, -1 );
			_genericStats.Add( eStat.RateUs, -1 );
			_genericStats.Add( eStat.RescueMissionsCompleted, -1 );
			_genericStats.Add( eStat.TicketsObtainedFromWonderBuilding, -1 );
			_genericStats.Add( eStat.AllDaily, -1 );

        }

        /// <summary>
        /// Returns the stored value, which is -1 for stats seeded by CreateStats and not yet set.
        /// For a stat with no entry at all, TryGetValue writes default(int) into resultValue, so
        /// the result is 0, not the -1 it was initialized to.
        /// </summary>
        public int GetGenericStat( eStat stat )
        {
			int resultValue = -1;

			_genericStats.TryGetValue( stat, out resultValue );
			
            return ( resultValue );
        }

        /// <summary>
        /// Returns the counter for id under stat, or 0 when either the stat or the id is missing.
        /// Example: after SetSpecificStat(AnimalsSold, "a", 3), GetSpecificStat(AnimalsSold, "a")
        /// is 3 and GetSpecificStat(AnimalsSold, "b") is 0.
        /// </summary>
        public int GetSpecificStat( eStat stat, string id )
		{
			int resultValue = 0;
			Dictionary<string, int> dValue = null;

            if ( _specificStats.TryGetValue( stat, out dValue ) )
            {
				dValue.TryGetValue( id, out resultValue );
            }

			return ( resultValue );
		}

		/// <summary>
		/// Counts the distinct ids recorded under stat, whatever their values. The -1 result
		/// separates a stat with no dictionary at all from one that exists but is empty, which
		/// gives 0.
		/// </summary>
		public int GetSpecificStatCount( eStat stat )
		{
			Dictionary<string, int> dValue = null;

			if ( _specificStats.TryGetValue( stat, out dValue ) )
			{
				return ( dValue.Count );
			}

			return ( -1 );
		}

		/// <summary>
		/// Adds or overwrites a generic stat and stores negative inputs as 0. For example,
		/// SetGenericStat(ZooLevel, -4) stores 0, and SetGenericStat(ZooLevel, 7) stores 7.
		/// </summary>
		public void SetGenericStat( eStat stat, int iValue )
		{
			int resultValue = -1;

			if ( _genericStats.TryGetValue( stat, out resultValue ) )
			{
				_genericStats[stat] = ( iValue<0 ? 0 : iValue );
			}
			else
			{
				_genericStats.Add( stat, ( iValue<0 ? 0 : iValue ) );
			}
		}

		/// <summary>
		/// Adds or overwrites the counter for id under stat and clamps negatives to 0, like
		/// SetGenericStat. A stat with no dictionary yet gets one created here, so stats that
		/// CreateStats does not list can still be written.
		/// </summary>
		public void SetSpecificStat( eStat stat, string id, int iValue )
		{
			Dictionary<string, int> dValue = null;

			if ( _specificStats.TryGetValue( stat, out dValue ) )
			{
				int value = 0;

				if ( dValue.TryGetValue( id, out value ) )
				{
					dValue[id] = ( iValue<0 ? 0 : iValue );
				}
				else
				{
					dValue.Add( id, ( iValue<0 ? 0 : iValue ) );
				}
			}
			else
			{
				_specificStats.Add( stat, new Dictionary<string, int>() );
				_specificStats[stat].Add( id, ( iValue<0 ? 0 : iValue ) );
			}
		}

        /// <summary>
        /// Builds a ZooStats holding the argument's entries that this object lacks or holds with a
        /// different value. The stored values are the argument's own, not differences: if this has
        /// ZooLevel 3 and stats has ZooLevel 4, the result has ZooLevel 4, and equal values are
        /// omitted. Entries found only in this object produce nothing, so removals are not
        /// represented. Passing the result to AddDifferential on this object brings every key of
        /// the argument to the argument's value.
        /// </summary>
        public ZooStats GetDifferentialTo( ZooStats stats )
        {
            ZooStats resultStats = new ZooStats();

            // A new instance already has empty maps from the field initializers, and Clear leaves
            // it in that same state.
            resultStats.Clear();

            foreach ( eStat iStat in stats._genericStats.Keys )
            {
                int iValue   = stats._genericStats[iStat];
                int iCurrent = -1;

                if ( _genericStats.TryGetValue( iStat, out iCurrent ) )
                {
                    if ( iValue != iCurrent )
                    {
                        resultStats._genericStats.Add( iStat, iValue );
                    }
                }
                else
                {
                    resultStats._genericStats.Add( iStat, iValue );
                }
            }

            // A specific stat that this object also has contributes only its new or changed ids,
            // and it is added only if at least one id qualifies. A stat this object lacks is
            // copied whole, even when it is empty. Inner dictionaries that are null in the
            // argument are skipped.
            foreach ( eStat iStat in stats._specificStats.Keys )
            {
                Dictionary<string, int> dValue = stats._specificStats[iStat];

                if ( dValue != null )
                {
                    Dictionary<string, int> dValueCurrent = null;

                    if ( _specificStats.TryGetValue( iStat, out dValueCurrent ) )
                    {
                        Dictionary<string, int> dValueResult = new Dictionary<string, int>();

                        foreach ( string strId in dValue.Keys )
                        {
                            if ( dValueCurrent.ContainsKey( strId ) )
                            {
                                if ( dValueCurrent[strId] != dValue[strId] )
                                {
                                    dValueResult.Add( strId, dValue[strId] );
                                }
                            }
                            else
                            {
                                dValueResult.Add( strId, dValue[strId] );
                            }
                        }

                        if ( dValueResult.Count>0 )
                        {
                            resultStats._specificStats.Add( iStat, dValueResult );
                        }
                    }
                    else
                    {
                        // A new dictionary is made, so the result does not share the argument's
                        // inner dictionary.
                        resultStats._specificStats.Add( iStat, new Dictionary<string, int>( dValue ) );
                    }
                }
            }

            return ( resultStats );
        }

        /// <summary>
        /// Writes every entry of the argument into this object. Generic values and per-id counters
        /// are overwritten or added, and stats or ids absent from the argument are left unchanged.
        /// Unlike the setters, it does not clamp, so -1 and other negative values pass through.
        /// </summary>
        public void AddDifferential( ZooStats stats )
        {
            foreach ( eStat iStat in stats._genericStats.Keys )
            {
                int iValue   = stats._genericStats[iStat];
                int iCurrent = -1;

                if ( _genericStats.TryGetValue( iStat, out iCurrent ) )
                {
                    _genericStats[iStat] = iValue;
                }
                else
                {
                    _genericStats.Add( iStat, iValue );
                }
            }

            foreach ( eStat iStat in stats._specificStats.Keys )
            {
                Dictionary<string, int> dValue = stats._specificStats[iStat];

                if ( dValue != null )
                {
                    Dictionary<string, int> dValueCurrent = null;

                    if ( _specificStats.TryGetValue( iStat, out dValueCurrent ) )
                    {
                        foreach ( string strId in dValue.Keys )
                        {
                            if ( dValueCurrent.ContainsKey( strId ) )
                            {
                                dValueCurrent[strId] = dValue[strId];
                            }
                            else
                            {
                                dValueCurrent.Add( strId, dValue[strId] );
                            }
                        }
                    }
                    else
                    {
                        // Copied rather than shared, so later changes to the argument do not alter
                        // this object.
                        _specificStats.Add( iStat, new Dictionary<string, int>( dValue ) );
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the enum-keyed maps, so the string-keyed mirrors do not count. Right after
        /// CreateStats it returns false.
        /// </summary>
        public bool IsEmpty()
        {
            return ( _genericStats.Count == 0 && _specificStats.Count == 0 );
        }

		/// <summary>
		/// Empties the enum-keyed maps in place, so references obtained through GenericStats or
		/// SpecificStats see the change. The string-keyed mirrors keep whatever the last
		/// serialization put there.
		/// </summary>
		public void Clear()
		{
			_genericStats.Clear();
			_specificStats.Clear();
		}

        /// <summary>
        /// Collects the ids recorded under eleven purchase and unlock stats, in the order of the
        /// calls below. Counter values are ignored, so an id with a counter of 0 is still listed,
        /// and an id recorded under two stats appears twice.
        /// </summary>
        public List<string> GetUpgradesBought()
		{
			List<string> upgrades = new List<string>();

			AddUpgrades( eStat.HabitatUpgradesBought, ref upgrades );
			AddUpgrades( eStat.InvestigationsBought, ref upgrades );
			AddUpgrades( eStat.BalloonsBought, ref upgrades );
			AddUpgrades( eStat.RestaurantFoodsBought, ref upgrades );
			AddUpgrades( eStat.IceCreamsBought, ref upgrades );
			AddUpgrades( eStat.CuddlysBought, ref upgrades );
			AddUpgrades( eStat.SouvenirsBought, ref upgrades );
            AddUpgrades( eStat.ShirtsBought, ref upgrades);
			AddUpgrades( eStat.CostumesBought, ref upgrades );
			AddUpgrades( eStat.MaintenanceElementsUnlocked, ref upgrades );
			AddUpgrades( eStat.SecurityElementsUnlocked, ref upgrades );

			return upgrades;
		}

        /// <summary>
        /// Returns one less than the number of ids under AnimalHabitatsPlacedByHabitatType. Three
        /// ids give 2, an empty dictionary (as right after CreateStats) gives -1, and a missing
        /// stat gives 0.
        /// </summary>
        public int GetNumHabitatTypesPlaced()
        {
            // TryGetValue replaces this instance with its out value, so the instance never affects
            // the result.
            Dictionary<string, int> dValue = new Dictionary<string, int>();

            if ( _specificStats.TryGetValue( eStat.AnimalHabitatsPlacedByHabitatType, out dValue ) )
            {
                return ( dValue.Count-1 );
            }

            return ( 0 );
        }

        /// <summary>
        /// True only when BuildingsDeployed has ids for both the restaurant and the ice-cream
        /// restaurant. Only the presence of the keys counts, so a recorded 0 still passes; iValue
        /// is just a scratch out value.
        /// </summary>
        public bool HaveAllRestaurants()
        {
            Dictionary<string, int> dValue = new Dictionary<string, int>();

            if ( _specificStats.TryGetValue( eStat.BuildingsDeployed, out dValue ) )
            {
                int iValue = -1;

                if ( dValue.TryGetValue( GameConstants.StrRestaurantId, out iValue ) &&
                     dValue.TryGetValue( GameConstants.StrIceCreamRestaurantId, out iValue ) )
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Applies the same presence test as HaveAllRestaurants to the four shop ids: souvenir,
		/// balloon, shirt and cuddly. The &amp;&amp; chain stops at the first missing id.
		/// </summary>
		public bool HaveAllShops()
		{
			Dictionary<string, int> dValue = new Dictionary<string, int>();
			
			if ( _specificStats.TryGetValue( eStat.BuildingsDeployed, out dValue ) )
			{
				int iValue = -1;

				if ( dValue.TryGetValue( GameConstants.StrSouvenirShopId, out iValue ) &&
				     dValue.TryGetValue( GameConstants.StrBalloonShopId, out iValue ) &&
				     dValue.TryGetValue( GameConstants.StrShirtShopId, out iValue ) &&
				     dValue.TryGetValue( GameConstants.StrCuddlyShopId, out iValue )  )
				{
					return true;
				}
			}
			
			return false;
		}

        /// <summary>
        /// Empties the MissionAccomplished counters in place, or creates an empty entry if none
        /// exists. Either way, GetSpecificStatCount(MissionAccomplished) is 0 afterwards.
        /// </summary>
        public void ClearMissionsAccomplished()
        {
            Dictionary<string, int> dValue;

            if ( _specificStats.TryGetValue( eStat.MissionAccomplished, out dValue ) )
            {
                dValue.Clear();
            }
            else
            {
                _specificStats.Add(eStat.MissionAccomplished, new Dictionary<string, int>());
            }

        }

        /// <summary>
        /// Does the same as ClearMissionsAccomplished for HybridationsUnlocked in the specific map.
        /// CreateStats seeds HybridationsUnlocked as a generic stat, and that generic value is not
        /// touched here.
        /// </summary>
        public void ClearHybridations()
        {
            Dictionary<string, int> dValue = null;

            if (_specificStats.TryGetValue(eStat.HybridationsUnlocked, out dValue))
            {
                dValue.Clear();
            }
            else
            {
                _specificStats.Add(eStat.HybridationsUnlocked, new Dictionary<string, int>());
            }
        }

		#region Serialization
		/// <summary>
		/// Rebuilds the enum-keyed maps after JSON has filled the string-keyed mirrors. Enum.Parse
		/// is case-sensitive here and throws for any key that is not an eStat name. The inner
		/// dictionaries are taken by reference, so _specificStats and _specificStatsStr share them
		/// until the next OnSerializing.
		/// </summary>
		[OnDeserialized]
		protected void OnDeserialized(StreamingContext context)
		{
			_genericStats       = _genericStatsStr.Keys.ToDictionary(p => (eStat)Enum.Parse(typeof(eStat), p), p => _genericStatsStr[p]);
            _specificStats      = _specificStatsStr.Keys.ToDictionary(p => (eStat)Enum.Parse(typeof(eStat), p), p => _specificStatsStr[p]);
        }
        
		/// <summary>
		/// Refreshes the string-keyed mirrors from the working maps just before JSON writes them,
		/// using each eStat's name as the key. The inner dictionaries are shared, not copied.
		/// </summary>
		[OnSerializing]
		protected void OnSerializing(StreamingContext context)
		{
			_genericStatsStr     = _genericStats.Keys.ToDictionary(p => p.ToString(), p => _genericStats[p]);
			_specificStatsStr    = _specificStats.Keys.ToDictionary(p => p.ToString(), p => _specificStats[p]);
		}
		#endregion Serialization

		#region Private methods

		/// <summary>
		/// Appends every id under stat to listUpgrades, in the dictionary's enumeration order; a
		/// stat with no entry adds nothing. The list is filled in place, and the method never
		/// assigns a new list to the ref.
		/// </summary>
		void AddUpgrades( eStat stat, ref List<string> listUpgrades )
		{
			// TryGetValue replaces this instance with its out value, so the instance is never
			// read.
			Dictionary<string, int> listId = new Dictionary<string, int>();
			if ( _specificStats.TryGetValue( stat, out listId ) )
			{
				foreach ( string id in listId.Keys )
				{
					listUpgrades.Add( id );
				}
			}
		}

		#endregion
	}
}
