/*
 * Tracks the player's missions. Gameplay hooks raise counters in a ZooStats object, and each
 * change runs UpdateMissions. A pass finds mission archetypes whose requirements now hold and
 * activates them, either locally or through an asynchronous server task. It then moves active
 * missions whose objectives are met into a pending-reward list. Claiming a reward through
 * CompleteMission, or ending a tutorial through CompleteTutorialMission, records the archetype as
 * completed so it is not offered again. Active missions are also indexed by mission type and by
 * starting character; Init rebuilds these indexes, so it must run after ArchetypeDB is assigned
 * and before any update.
 */
using Framework.Utils.Patterns;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Social;
using UnityEngine;
using System;
using System.Collections.Generic;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using Game.Tasks;
using Game.Screens;
using Framework.Containers;
namespace Game.Docs.Shared
{
	/// <summary>
	/// A document that holds the saved mission lists plus runtime indexes and counters rebuilt at
	/// start. Instances are looked up by Guid and matched to archetypes by ArchetypeID. The add and
	/// remove helpers do nothing for an instance whose archetype id is missing from ArchetypeDB.
	/// </summary>
	[Serializable()]
	public class MissionManager : Document
	{
		private const int k_Max_Campaign_Missions = 3;
		/// <summary>
		/// Global gate read by UpdateMissions. While it is false, no mission is generated,
		/// activated or completed, but the stat counters in the hooks below still change.
		/// </summary>
		public static bool MissionsEnabled;
		/// <summary>
		/// Cleared by CompleteMission when an event mission is claimed; nothing in this class sets
		/// it to true.
		/// </summary>
		public static bool PlayingAnEvent = false;

		/// <summary>
		/// Raised at the end of a full pass, from UpdateMissions or from the activation task
		/// callback, once the active and pending lists have settled for that pass.
		/// </summary>
		public event MissionsUpdatedDelegate OnMissionsUpdated;

		public delegate void MissionsUpdatedDelegate ();

		/// <summary>
		/// Not saved with the document. It must be assigned before Init, because nearly every
		/// method resolves archetypes through its Missions table.
		/// </summary>
		[NonSerialized()]
		ArchetypeDatabase _archetypeDB;
		
		[Newtonsoft.Json.JsonIgnore]
		public ArchetypeDatabase ArchetypeDB { get{ return _archetypeDB; } set{ _archetypeDB = value; } }

		/// <summary>
		/// Recomputed by UpdateDirtyState after each completed pass and cleared by CleanDirty; it
		/// is not saved.
		/// </summary>
		[NonSerialized()]
		bool _bDirty = false;
		/// <summary>
		/// True while an ActivateMissionsTask is running. UpdateMissions returns early during that
		/// time so the lists are not reshaped while the server creates instances.
		/// </summary>
		bool _bActivationPending = false;
		/// <summary>
		/// Counts update requests dropped while activation was pending, plus one for each tutorial
		/// completed. Any positive count triggers exactly one extra UpdateMissions when the current
		/// pass or task ends, and the counter is reset to zero before that call.
		/// </summary>
		int _iLostUpdates = 0;

		/// <summary>
		/// Set by Init when the board still holds an event instance that GameUser no longer tracks
		/// as its current event.
		/// </summary>
		bool _bEventOnCourse = false;

		/// <summary>
		/// Archetype ids found eligible by CheckMissionRequirements. CheckPendingMissions empties
		/// it on every pass, so ids only carry over between those two calls.
		/// </summary>
		List<String> _pendingMissionQueue = new List<String>();
		public List<String> PendingMissionQueue { get { return _pendingMissionQueue; } set { _pendingMissionQueue = value; } }

		/// <summary>
		/// Missions in progress. CheckMissionObjectives moves entries from here to the
		/// pending-reward list once their objectives are met.
		/// </summary>
		List<MissionInstance> _activeMissions = new List<MissionInstance>();
		public List<MissionInstance> ActiveMissions { get { return _activeMissions; } set { _activeMissions = value; } }

		/// <summary>
		/// Guids of active instances grouped by mission type, kept in step by AddActiveMission and
		/// RemoveActiveMission. A type's list can become empty but stays in the dictionary.
		/// </summary>
		SerializableDictionary<MissionArchetype.eMissionType, List<Guid>> _activeMissionsByType = new SerializableDictionary<MissionArchetype.eMissionType, List<Guid>>();
		[Newtonsoft.Json.JsonIgnore]
		public SerializableDictionary<MissionArchetype.eMissionType, List<Guid>> ActiveMissionsByType { get { return _activeMissionsByType; } set { _activeMissionsByType = value; } }

		/// <summary>
		/// Active instances grouped by the archetype's StartCharacterId. A character's entry is
		/// removed once its last instance is removed.
		/// </summary>
		[NonSerialized()]
		Dictionary<string, List<MissionInstance>> _activeMissionsByResponsible = new Dictionary<string, List<MissionInstance>>();
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<string, List<MissionInstance>> ActiveMissionsByResponsible { get { return _activeMissionsByResponsible; } set { _activeMissionsByResponsible = value; } }
		
		/// <summary>
		/// Missions whose objectives are met but whose reward has not been claimed yet. Tutorial
		/// missions never land here, since AddPendingRewardMission completes them at once.
		/// </summary>
		List<MissionInstance> _pendingRewardMissions = new List<MissionInstance>();
		public List<MissionInstance> PendingRewardMissions { get { return _pendingRewardMissions; } set { _pendingRewardMissions = value; } }

		SerializableDictionary<MissionArchetype.eMissionType, List<Guid>> _pendingRewardMissionsByType = new SerializableDictionary<MissionArchetype.eMissionType, List<Guid>>();
		[Newtonsoft.Json.JsonIgnore]
		public SerializableDictionary<MissionArchetype.eMissionType, List<Guid>> PendingRewardMissionsByType { get { return _pendingRewardMissionsByType; } set { _pendingRewardMissionsByType = value; } }

		/// <summary>
		/// Archetype ids recorded as finished, grouped by mission type. The completion methods add
		/// an id at most once to its type list.
		/// </summary>
		SerializableDictionary<MissionArchetype.eMissionType, List<String>> _completedMissions = new SerializableDictionary<MissionArchetype.eMissionType, List<String>>();
		public SerializableDictionary<MissionArchetype.eMissionType, List<String>> CompletedMissions { get { return _completedMissions; } set { _completedMissions = value; } }

		/// <summary>
		/// Set to the date part of the current time whenever ProcessMissions queues at least one
		/// daily mission.
		/// </summary>
		DateTime _lastOverTimeMissionActivated = DateTime.MinValue;
		public DateTime LastOverTimeMissionActivated { get { return _lastOverTimeMissionActivated; } set { _lastOverTimeMissionActivated = value; } }

		/// <summary>
		/// Archetype ids handed to the running ActivateMissionsTask. IsMissionActive treats them as
		/// active so they are not queued twice. The task callback removes each id for which it gets
		/// an instance back.
		/// </summary>
		List<String> _missionArchetypeIdsToActivate = new List<String>();

		/// <summary>
		/// Not saved. Mission conditions read these counters through the static
		/// Condition.MissionManagerZooStats, which UpdateMissionArchetype and UpdateMissionInstance
		/// point at this object.
		/// </summary>
		[NonSerialized()]
		ZooStats _zooStats = new ZooStats();
		[Newtonsoft.Json.JsonIgnore]
		public ZooStats ZooStats { get { return _zooStats; } set { _zooStats = value; } }

		[Newtonsoft.Json.JsonIgnore]
		public bool EventOnCourse { get { return _bEventOnCourse; } set { _bEventOnCourse = value; } }

		/// <summary>
		/// Has an internal setter; nothing in this class writes it.
		/// </summary>
		bool _bActiveTutorials = false;
		public bool ActiveTutorials { get { return _bActiveTutorials; } internal set { _bActiveTutorials = value; } }

		/// <summary>
		/// Walks the pending-reward list from its end, so when several achievements await claiming,
		/// the one added last is returned. Returns null when no achievement qualifies, when
		/// ArchetypeDB or its mission table is unset, or when an instance's archetype id is not in
		/// the table.
		/// </summary>
		public MissionArchetype FirstAchievementPendingClaim
		{
			get
			{
				for(int i = _pendingRewardMissions.Count - 1; i >= 0; i--)
				{
					MissionInstance rewMis = _pendingRewardMissions[i];
					MissionArchetype missionArch;

					if (rewMis != null && _archetypeDB != null && _archetypeDB.Missions != null && _archetypeDB.Missions.TryGetValue(rewMis.ArchetypeID, out missionArch) && missionArch.IsAchievement)
					{
						return missionArch;
					}
				}
				
				return null;
			}
		}

		// Initialization -------------------------------------------

		public void Init()
		{
			// Rebuilds runtime state from the saved lists. Both indexes are cleared first because
			// AddActiveMission below fills them again from _activeMissions. Without the clear, a
			// repeated Init would keep entries for missions no longer active.
			_activeMissionsByResponsible.Clear ();
			_activeMissionsByType.Clear ();
			
			// Each archetype's requirements are rebound to this manager's stats before any
			// requirement is evaluated.
			foreach (MissionArchetype mArchetype in _archetypeDB.Missions.Values) {
				UpdateMissionArchetype (mArchetype);
			}
			
			// A pending daily reset runs before active missions are indexed, and the flag is
			// cleared so the reset happens only once.
			GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
			if (gUser.DailyMissionResetPending) {
				ResetDailyMission ();
				gUser.DailyMissionResetPending = false;
			}
			
			// AddActiveMission skips instances already in the list, so passing the saved ones back
			// in only rebuilds the type and character indexes.
			foreach (MissionInstance mInstance in _activeMissions) {
				UpdateMissionInstance (mInstance);
				AddActiveMission (mInstance);
			}
			
			foreach (MissionInstance mInstance in _pendingRewardMissions) {
				UpdateMissionInstance (mInstance);
			}
			
			// Event instances still on the board while GameUser has no current event are restored.
			// Score, joined flag and end time come from PlayerPrefs, and AddActiveMission then
			// makes the instance GameUser's current event. An unparsable stored end time falls
			// back to DateTime.MinValue.
			foreach (MissionInstance mInstance in BoardBehaviour.Instance.ZooBoard.MissionInstances.Values) {
				MissionArchetype missionArch = mInstance.Archetype as MissionArchetype;
				if (missionArch.IsEvent && gUser.ZooEventStateInfo.CurrentEvent == null) {
					_bEventOnCourse = true;
					mInstance.CurrentScore = PlayerPrefs.GetInt(GameConstants.EventScoreStr, 0);
					mInstance.Joined = PlayerPrefs.GetInt(GameConstants.EventJoinedStr, 0) > 0;
					string persistedDate = PlayerPrefs.GetString(GameConstants.EventDateToEndStr, DateTime.MinValue.ToString());
					DateTime date;
					if (DateTime.TryParse(persistedDate, out date)) {
						mInstance.DateToEnd = date;
					} else {
						mInstance.DateToEnd = DateTime.MinValue;
					}
					
					AddActiveMission (mInstance);
				}
			}
			
		}
		
		//-----------------------------------------------

		
		//Update-----------------------------------------------
		public void UpdateMissions (bool bShowLoading = false)
		{
			// Runs one mission pass: queue eligible archetypes, activate queued ones, then, only
			// if nothing was sent to the server, move missions whose objectives are met to pending
			// reward. In visit mode or with missions disabled it returns without counting a lost
			// update.
			if (BoardBehaviour.Instance.IsVisitMode || !MissionsEnabled)
				return;
			
			// A request arriving while an activation task runs is only counted.
			// OnActivateMissionsTaskEnded replays one pass for all of them, so five requests
			// during one task cost a single extra pass.
			if (_bActivationPending) {
				_iLostUpdates++;
				return;
			}
			
			if (bShowLoading)
				ScreenControllerServerLoading.Show ();
			
			bool bMissionsGenerated = false;
			
			// The call sits on the left of || so it always runs. With the operands swapped, a true
			// flag would skip it.
			bMissionsGenerated = CheckMissionRequirements () || bMissionsGenerated;

			bool bPendingMissionsFound = CheckPendingMissions ();
			bMissionsGenerated = bPendingMissionsFound || bMissionsGenerated;

			// When an activation task was started, the objective check is left to
			// OnActivateMissionsTaskEnded. That way the instances the server is creating are
			// included.
			if (bPendingMissionsFound == false) 
			{
				_bActivationPending = false;

				bool bTutorialEnded = false;
				CheckMissionObjectives (out bTutorialEnded);

				// Stats are uploaded only when a tutorial or achievement finished and the zoo is
				// not in buy, building-edit or place-from-inventory mode.
				if (bTutorialEnded && !BoardBehaviour.Instance.IsVisitMode && BoardBehaviour.Instance.ZooState != eZooStates.Buy && BoardBehaviour.Instance.ZooState != eZooStates.BuildingEdition && BoardBehaviour.Instance.ZooState != eZooStates.PlaceFromInventory) {
					BoardBehaviour.Instance.UpdateServerZooStats (BoardBehaviour.Instance.ZooBoard.ZooStats, new List<ZooStats.eStat>());
				}

				if (OnMissionsUpdated != null)
					OnMissionsUpdated();

				// Hides the loading screen shown at the top of this method. When a task was
				// started, the callback hides the one CheckPendingMissions showed.
				if (bShowLoading)
					ScreenControllerServerLoading.Hide ();

				_bDirty = UpdateDirtyState();

				// Lost updates, including the increments CompleteTutorialMission made during this
				// pass, cause one more pass. The counter is reset before the recursive call, so
				// that pass ends the chain unless new requests are lost meanwhile.
				if (_iLostUpdates > 0) {
					_iLostUpdates = 0;
					UpdateMissions ();
				}
			} 
		}

		/// <summary>
		/// The stat is overwritten rather than increased, and the float is truncated, so passing
		/// 120.9 stores 120 whatever was stored before.
		/// </summary>
		public void CoinsEarnt (float value)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetGenericStat (ZooStats.eStat.CoinsAccumulated, (int) value);
			UpdateMissions ();
		}

		/// <summary>
		/// The truncated value is added to the running total, so 10.7 added to 30 gives 40.
		/// </summary>
		public void FoodAccumulated(float value)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetGenericStat(ZooStats.eStat.FoodAccumulated, _zooStats.GetGenericStat(ZooStats.eStat.FoodAccumulated) + (int)value);
			UpdateMissions ();
		}

		/// <summary>
		/// Counts the placement under the building id and under the aggregate "AnyBuilding" key.
		/// When the building archetype is known, one more pair of counters is raised according to
		/// its placeable type. Unknown ids, or types other than maintenance, security and services,
		/// get only the first pair.
		/// </summary>
		public void BuildingPlaced (string buildingId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetSpecificStat (ZooStats.eStat.BuildingsPlaced, buildingId, _zooStats.GetSpecificStat (ZooStats.eStat.BuildingsPlaced, buildingId) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.BuildingsPlaced, "AnyBuilding", _zooStats.GetSpecificStat (ZooStats.eStat.BuildingsPlaced, "AnyBuilding") + 1);

			ArchetypeDatabase archDB = DocumentService.Instance.GetDocument<ArchetypeDatabase> ("ArchetypeDB");
			BuildingArchetype arch = null;
			if (archDB.Buildings.TryGetValue (buildingId, out arch)) {
				if (arch.PlaceableType == ePlaceableType.Maintenance) {
					_zooStats.SetSpecificStat (ZooStats.eStat.MaintenanceElementsPlaced, buildingId, _zooStats.GetSpecificStat (ZooStats.eStat.MaintenanceElementsPlaced, buildingId) + 1);
					_zooStats.SetSpecificStat (ZooStats.eStat.MaintenanceElementsPlaced, "AnyMaintenanceElement", _zooStats.GetSpecificStat (ZooStats.eStat.MaintenanceElementsPlaced, "AnyMaintenanceElement") + 1);
				} else if (arch.PlaceableType == ePlaceableType.Security) {
					_zooStats.SetSpecificStat (ZooStats.eStat.SecurityElementsPlaced, buildingId, _zooStats.GetSpecificStat (ZooStats.eStat.SecurityElementsPlaced, buildingId) + 1);
					_zooStats.SetSpecificStat (ZooStats.eStat.SecurityElementsPlaced, "AnySecurityElement", _zooStats.GetSpecificStat (ZooStats.eStat.SecurityElementsPlaced, "AnySecurityElement") + 1);
				} else if (arch.PlaceableType == ePlaceableType.Services) {
					_zooStats.SetSpecificStat (ZooStats.eStat.ShopsPlaced, buildingId, _zooStats.GetSpecificStat (ZooStats.eStat.ShopsPlaced, buildingId) + 1);
					_zooStats.SetSpecificStat (ZooStats.eStat.ShopsPlaced, "AnyShop", _zooStats.GetSpecificStat (ZooStats.eStat.ShopsPlaced, "AnyShop") + 1);
				}
			}

			UpdateMissions ();
		}

		/// <summary>
		/// After counting, the all-shops and all-restaurants flags are set to 1 once the stats
		/// report full sets. They are never cleared here, so a later removal leaves them at 1.
		/// </summary>
		public void BuildingDeployed (string buildingId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetSpecificStat (ZooStats.eStat.BuildingsDeployed, buildingId, _zooStats.GetSpecificStat (ZooStats.eStat.BuildingsDeployed, buildingId) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.BuildingsDeployed, "AnyBuilding", _zooStats.GetSpecificStat (ZooStats.eStat.BuildingsDeployed, "AnyBuilding") + 1);

			if (_zooStats.HaveAllShops ()) {
				_zooStats.SetGenericStat (ZooStats.eStat.HaveAllShops, 1);
			}

			if (_zooStats.HaveAllRestaurants ()) {
				_zooStats.SetGenericStat (ZooStats.eStat.HaveAllRestaurants, 1);
			}

			UpdateMissions ();
		}

		/// <summary>
		/// Per-building and aggregate completion counters, in the same id-plus-"AnyBuilding"
		/// pattern as BuildingPlaced.
		/// </summary>
		public void BuildingCompleted (string buildingId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat (ZooStats.eStat.BuildingsCompleted, buildingId, _zooStats.GetSpecificStat (ZooStats.eStat.BuildingsCompleted, buildingId) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.BuildingsCompleted, "AnyBuilding", _zooStats.GetSpecificStat (ZooStats.eStat.BuildingsCompleted, "AnyBuilding") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Counts the habitat by animal and by habitat type, each with its aggregate key.
		/// HaveAllHabitatTypes becomes 1 once the number of placed habitat types reaches the number
		/// of HabitatType enum values, for example 4 of 4.
		/// </summary>
		public void AnimalHabitatsPlaced (string animalId, string habitatType)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat (ZooStats.eStat.AnimalHabitatsPlaced, animalId, _zooStats.GetSpecificStat (ZooStats.eStat.AnimalHabitatsPlaced, animalId) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.AnimalHabitatsPlaced, "AnyAnimalHabitat", _zooStats.GetSpecificStat (ZooStats.eStat.AnimalHabitatsPlaced, "AnyAnimalHabitat") + 1);

			_zooStats.SetSpecificStat (ZooStats.eStat.AnimalHabitatsPlacedByHabitatType, habitatType, _zooStats.GetSpecificStat (ZooStats.eStat.AnimalHabitatsPlacedByHabitatType, habitatType) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.AnimalHabitatsPlacedByHabitatType, "AnyHabitatType", _zooStats.GetSpecificStat (ZooStats.eStat.AnimalHabitatsPlacedByHabitatType, "AnyHabitatType") + 1);

			var habitatTypes = Enum.GetValues (typeof(HabitatType));

			if (ZooStats.GetNumHabitatTypesPlaced () >= habitatTypes.Length) {
				_zooStats.SetGenericStat (ZooStats.eStat.HaveAllHabitatTypes, 1);
			}

			UpdateMissions ();
		}


		/// <summary>
		/// Per-animal and aggregate move counters, followed by a full pass.
		/// </summary>
		public void AnimalHabitatsMoved (string animalId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetSpecificStat (ZooStats.eStat.AnimalHabitatsMoved, animalId, _zooStats.GetSpecificStat (ZooStats.eStat.AnimalHabitatsMoved, animalId) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.AnimalHabitatsMoved, "AnyAnimalHabitat", _zooStats.GetSpecificStat (ZooStats.eStat.AnimalHabitatsMoved, "AnyAnimalHabitat") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Same per-id and aggregate pattern as the building counters, using the "AnyDecoration"
		/// key.
		/// </summary>
		public void DecorationPlacedPlaced (string decorationId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat (ZooStats.eStat.DecorationsPlaced, decorationId, _zooStats.GetSpecificStat (ZooStats.eStat.DecorationsPlaced, decorationId) + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.DecorationsPlaced, "AnyDecoration", _zooStats.GetSpecificStat (ZooStats.eStat.DecorationsPlaced, "AnyDecoration") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Coin amounts are truncated before being added to both the per-animal and the "AnyAnimal"
		/// totals, so 9.9 coins add 9.
		/// </summary>
		public void CoinsReclaimedFromAnimal (string animalId, float coins)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetSpecificStat(ZooStats.eStat.CoinsObtainedFromAnimal, animalId, _zooStats.GetSpecificStat(ZooStats.eStat.CoinsObtainedFromAnimal, animalId) + (int)coins);
			_zooStats.SetSpecificStat(ZooStats.eStat.CoinsObtainedFromAnimal, "AnyAnimal", _zooStats.GetSpecificStat(ZooStats.eStat.CoinsObtainedFromAnimal, "AnyAnimal") + (int)coins);

			UpdateMissions ();
		}

		/// <summary>
		/// Coins are counted per building and overall. Buildings whose archetype has the Services
		/// placeable type also add to the separate shop totals, per id and under "AnyShop".
		/// </summary>
		public void CoinsReclaimedFromBuilding (string buildingId, float coins)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetSpecificStat(ZooStats.eStat.CoinsObtainedFromBuilding, buildingId, _zooStats.GetSpecificStat(ZooStats.eStat.CoinsObtainedFromBuilding, buildingId) + (int)coins);
			_zooStats.SetSpecificStat(ZooStats.eStat.CoinsObtainedFromBuilding, "AnyBuilding", _zooStats.GetSpecificStat(ZooStats.eStat.CoinsObtainedFromBuilding, "AnyBuilding") + (int)coins);

			ArchetypeDatabase archDB = DocumentService.Instance.GetDocument<ArchetypeDatabase> ("ArchetypeDB");
			BuildingArchetype arch = null;
			if (archDB.Buildings.TryGetValue (buildingId, out arch)) {
				if (arch.PlaceableType == ePlaceableType.Services){
					_zooStats.SetSpecificStat(ZooStats.eStat.CoinsObtainedFromShop, buildingId, _zooStats.GetSpecificStat(ZooStats.eStat.CoinsObtainedFromShop, buildingId) + (int)coins);
					_zooStats.SetSpecificStat(ZooStats.eStat.CoinsObtainedFromShop, "AnyShop", _zooStats.GetSpecificStat(ZooStats.eStat.CoinsObtainedFromShop, "AnyShop") + (int)coins);
				}
			}

			UpdateMissions ();
		}

		/// <summary>
		/// Ticket totals accumulate in a single generic counter with no per-building breakdown.
		/// </summary>
		public void TicketsObtainedFromWonderBuilding (int tickets)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetGenericStat(ZooStats.eStat.TicketsObtainedFromWonderBuilding, _zooStats.GetGenericStat(ZooStats.eStat.TicketsObtainedFromWonderBuilding) + tickets);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Unlike the other hooks, this one has no visit-mode guard, so it counts even while
		/// visiting.
		/// </summary>
		public void CompleteRescueMission ()
		{
			_zooStats.SetGenericStat(ZooStats.eStat.RescueMissionsCompleted, _zooStats.GetGenericStat(ZooStats.eStat.RescueMissionsCompleted) + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Harvests are counted per crop and in aggregate. The tutorial stat for the crop is a flag
		/// set to 1, not a count, so harvesting twice leaves it at 1.
		/// </summary>
		public void CropHarvested (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.CropHarvested, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CropHarvested, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.CropHarvested, "AnyCrop", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CropHarvested, "AnyCrop") + 1);
			_zooStats.SetSpecificStat (ZooStats.eStat.TutorialMissionCropHarvested, archetypeId, 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Adds the harvested amount to the generic food counter and runs a pass.
		/// </summary>
		public void FoodHarvested(int iFoodHarvested)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetGenericStat(ZooStats.eStat.FoodHarvested, BoardBehaviour.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.FoodHarvested) + iFoodHarvested);

			UpdateMissions ();
		}

		/// <summary>
		/// Per-crop and "AnyCrop" seeding counters.
		/// </summary>
		public void CropSeeded (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.CropSeeded, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CropSeeded, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.CropSeeded, "AnyCrop", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CropSeeded, "AnyCrop") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Every upgrade counts under its id and "AnyHabitatUpgrade". Ids containing
		/// GameConstants.AnimalCapStr are also counted as animal cap increases, under the same two
		/// kinds of key.
		/// </summary>
		public void HabitatUpgradeBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			_zooStats.SetSpecificStat(ZooStats.eStat.HabitatUpgradesBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HabitatUpgradesBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.HabitatUpgradesBought, "AnyHabitatUpgrade", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HabitatUpgradesBought, "AnyHabitatUpgrade") + 1);

			if (archetypeId.Contains(GameConstants.AnimalCapStr)) {
				_zooStats.SetSpecificStat(ZooStats.eStat.AnimalCapIncreased, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalCapIncreased, archetypeId) + 1);
				_zooStats.SetSpecificStat(ZooStats.eStat.AnimalCapIncreased, "AnyHabitatUpgrade", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalCapIncreased, "AnyHabitatUpgrade") + 1);
			}

			UpdateMissions ();
		}

		/// <summary>
		/// Research counters per investigation and under "AnyInvestigation".
		/// </summary>
		public void InvestigationResearched (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.InvestigationsBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.InvestigationsBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.InvestigationsBought, "AnyInvestigation", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.InvestigationsBought, "AnyInvestigation") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// This hook and the purchase hooks below share one pattern: raise the item's counter and
		/// its category's "Any" key by one, then run a pass.
		/// </summary>
		public void BalloonBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.BalloonsBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.BalloonsBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.BalloonsBought, "AnyBalloon", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.BalloonsBought, "AnyBalloon") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Restaurant food purchases, counted per food and under "AnyRestaurantFood".
		/// </summary>
		public void RestaurantFoodBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.RestaurantFoodsBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.RestaurantFoodsBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.RestaurantFoodsBought, "AnyRestaurantFood", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.RestaurantFoodsBought, "AnyRestaurantFood") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Ice cream purchases, counted per item and under "AnyIceCream".
		/// </summary>
		public void IceCreamBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.IceCreamsBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.IceCreamsBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.IceCreamsBought, "AnyIceCream", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.IceCreamsBought, "AnyIceCream") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Cuddly purchases, counted per item and in aggregate.
		/// </summary>
		public void CuddlyBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.CuddlysBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CuddlysBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.CuddlysBought, "AnyCuddly", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CuddlysBought, "AnyCuddly") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Souvenir purchases, counted per item and under "AnySouvenir".
		/// </summary>
		public void SouvenirBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.SouvenirsBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.SouvenirsBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.SouvenirsBought, "AnySouvenir", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.SouvenirsBought, "AnySouvenir") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Costume purchases, counted per item and in aggregate.
		/// </summary>
		public void CostumeBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.CostumesBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CostumesBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.CostumesBought, "AnyCostume", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CostumesBought, "AnyCostume") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Shirt purchases, counted per item and under "AnyShirt".
		/// </summary>
		public void ShirtBought (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.ShirtsBought, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ShirtsBought, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.ShirtsBought, "AnyShirt", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ShirtsBought, "AnyShirt") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Unlocks are counted separately from placements, which BuildingPlaced tracks under the
		/// maintenance-placed stat.
		/// </summary>
		public void MaintenanceElementUnlocked (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.MaintenanceElementsUnlocked, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MaintenanceElementsUnlocked, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.MaintenanceElementsUnlocked, "AnyMaintenanceElement", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MaintenanceElementsUnlocked, "AnyMaintenanceElement") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Security unlocks, counted per element and under "AnySecurityElement".
		/// </summary>
		public void SecurityElementUnlocked (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.SecurityElementsUnlocked, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.SecurityElementsUnlocked, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.SecurityElementsUnlocked, "AnySecurityElement", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.SecurityElementsUnlocked, "AnySecurityElement") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Each feeding adds one under the animal id and under "AnyAnimal".
		/// </summary>
		public void AnimalFed (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			_zooStats.SetSpecificStat(ZooStats.eStat.AnimalFedTimes, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalFedTimes, archetypeId) + 1);
			_zooStats.SetSpecificStat(ZooStats.eStat.AnimalFedTimes, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalFedTimes, "AnyAnimal") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Keeps the animal ownership counters in line with arrivals and departures. These counters
		/// live on the board's stats.
		/// </summary>
		public void AnimalAdded (string archetypeId, bool bFromCrossBreed, bool bSubstract)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			// add is +1, or -1 when bSubstract is set. AnimalSold and AnimalFreed use this to undo
			// the same counters this method raises on arrival.
			int add = 1;

			if (bSubstract) {
				add = -1;
			}

			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveAnimal, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveAnimal, archetypeId) + add);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveAnimal, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveAnimal, "AnyAnimal") + add);

			// Breeding counters move only for animals that came from cross-breeding.
			if (bFromCrossBreed)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsBreeded, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsBreeded, archetypeId) + add);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsBreeded, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsBreeded, "AnyAnimal") + add);
			}

            // The animal archetype is read with the indexer, so the id must exist in
            // ArchetypeDB.Animals. An animal can count in several bioma groups, because the three
            // checks are independent.
            AnimalArchetype animalArchetype = this.ArchetypeDB.Animals[archetypeId];
            if ( animalArchetype.IsCommonBioma ) {
                BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveCommonAnimal, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveCommonAnimal, archetypeId) + add);
                BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveCommonAnimal, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveCommonAnimal, "AnyAnimal") + add);
            }
            if ( animalArchetype.IsOwnBioma ) {
                BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveOwnBiomaAnimal, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveOwnBiomaAnimal, archetypeId) + add);
                BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveOwnBiomaAnimal, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveOwnBiomaAnimal, "AnyAnimal") + add);
            }
            if ( animalArchetype.IsOtherBioma ) {
                BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveOtherBiomaAnimal, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveOtherBiomaAnimal, archetypeId) + add);
                BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HaveOtherBiomaAnimal, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveOtherBiomaAnimal, "AnyAnimal") + add);
            }
            // Per-bioma counters apply only to animals compatible with exactly one bioma. The
            // required count comes from ZooDB GlobalParams, under
            // GameConstants.StrAnimalCountPerBioma followed by the bioma name.
            if(animalArchetype.CompatibleBiomas.Count == 1)
            {
                ZooDatabase db = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");

                switch (animalArchetype.CompatibleBiomas[0])
                {
                    case BiomaType.Polar:
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.PolarAnimals, animalArchetype.Id, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.PolarAnimals, animalArchetype.Id) + add);
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.PolarAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.PolarAnimals, "AnyAnimal") + add);
                        
                        // The flag is recomputed on every change, so a removal can unset it. With
                        // a configured count of 5, it is 1 while GetSpecificStatCount returns 6 or
                        // more and falls back to 0 below that.
                        if(BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStatCount(ZooStats.eStat.PolarAnimals) - 1 >= (int)db.GlobalParams[GameConstants.StrAnimalCountPerBioma+animalArchetype.CompatibleBiomas[0].ToString()])
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllPolarAnimals, 1);
                        }
                        else
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllPolarAnimals, 0);
                        }

                        break;

                    case BiomaType.Desert:
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.DesertAnimals, animalArchetype.Id, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.DesertAnimals, animalArchetype.Id) + add);
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.DesertAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.DesertAnimals, "AnyAnimal") + add);

                        if(BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStatCount(ZooStats.eStat.DesertAnimals) - 1 >= (int)db.GlobalParams[GameConstants.StrAnimalCountPerBioma+animalArchetype.CompatibleBiomas[0].ToString()])
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllDesertAnimals, 1);
                        }
                        else
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllDesertAnimals, 0);
                        }

                        break;

                    case BiomaType.Savannah:
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.SavannahAnimals, animalArchetype.Id, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.SavannahAnimals, animalArchetype.Id) + add);
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.SavannahAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.SavannahAnimals, "AnyAnimal") + add);

                        if(BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStatCount(ZooStats.eStat.SavannahAnimals) - 1 >= (int)db.GlobalParams[GameConstants.StrAnimalCountPerBioma+animalArchetype.CompatibleBiomas[0].ToString()])
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllSavannahAnimals, 1);
                        }
                        else
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllSavannahAnimals, 0);
                        }

                        break;

                    case BiomaType.Jungle:
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.JungleAnimals, animalArchetype.Id, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.JungleAnimals, animalArchetype.Id) + add);
                        BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.JungleAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.JungleAnimals, "AnyAnimal") + add);

                        if(BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStatCount(ZooStats.eStat.JungleAnimals) - 1 >= (int)db.GlobalParams[GameConstants.StrAnimalCountPerBioma+animalArchetype.CompatibleBiomas[0].ToString()])
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllJungleAnimals, 1);
                        }
                        else
                        {
                            BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.HaveAllJungleAnimals, 0);
                        }

                        break;

                    // Other bioma values change no per-bioma counter or flag.
                    default:
                        break;
                }
            }


            // Collections are checked before the pass so that newly completed ones are already in
            // the stats when missions are evaluated.
            CheckCollections();

			UpdateMissions ();
		}

		/// <summary>
		/// Asks the board for completed collections and records new ones without running a pass of
		/// its own, because the callers run one right after.
		/// </summary>
		public void CheckCollections ()
		{
			List<string> completedCollections = new List<string>();

			if (BoardBehaviour.Instance.HasCompletedACollection(out completedCollections)) {
				CollectionComplete (false, completedCollections);
			}
		}

		/// <summary>
		/// Counts animals reaching level milestones 5, 10, 15, 20 and 25, per archetype and under
		/// "AnyAnimal".
		/// </summary>
		public void AnimalLevelUp (AnimalInstance animalInstance)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			bool bMissionsToUpdate = false;

			// Thresholds are tested independently, so a level 12 animal passes the 5 and 10 checks
			// in one call. Each check also requires the matching AllAnimalsInLevel stat for the
			// archetype to be 0.
			if (animalInstance.Level >= 5 && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AllAnimalsInLevel_05, animalInstance.ArchetypeID) == 0) {
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_05, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_05, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_05, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_05, "AnyAnimal") + 1);
				bMissionsToUpdate = true;
			}

			if (animalInstance.Level >= 10 && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AllAnimalsInLevel_10, animalInstance.ArchetypeID) == 0) {
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_10, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_10, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_10, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_10, "AnyAnimal") + 1);
				bMissionsToUpdate = true;
			}

			if (animalInstance.Level >= 15 && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AllAnimalsInLevel_15, animalInstance.ArchetypeID) == 0) {
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_15, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_15, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_15, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_15, "AnyAnimal") + 1);
				bMissionsToUpdate = true;
			}

			if (animalInstance.Level >= 20 && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AllAnimalsInLevel_20, animalInstance.ArchetypeID) == 0) {
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_20, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_20, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_20, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_20, "AnyAnimal") + 1);
				bMissionsToUpdate = true;
			}

			if (animalInstance.Level >= 25 && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AllAnimalsInLevel_25, animalInstance.ArchetypeID) == 0) {
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_25, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_25, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsInLevel_25, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsInLevel_25, "AnyAnimal") + 1);
				bMissionsToUpdate = true;
			}

			// No pass runs when no counter changed.
			if (bMissionsToUpdate)
				UpdateMissions ();
		}

		public void ExpendPremiumInBuilding (string archetypeId, int amount)
		{

		}

		/// <summary>
		/// Stores the user's current level as an absolute value rather than counting level-ups.
		/// </summary>
		public void ZooLevelUp ()
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.ZooLevel, BoardBehaviour.Instance.User.Level);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Each expansion bought adds one to a generic counter.
		/// </summary>
		public void TerrainExpansionBought ()
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.TerrainExpansionsBought, BoardBehaviour.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.TerrainExpansionsBought) + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Raises the same breeding counters that AnimalAdded raises for cross-bred arrivals.
		/// </summary>
		public void AnimalsBreeded (string animalId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsBreeded, animalId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsBreeded, animalId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsBreeded, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsBreeded, "AnyAnimal") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Counts premium time skips per building and in aggregate. Each skip adds one, whatever
		/// amount was spent.
		/// </summary>
		public void SpendPremiumInSkipTimeBuilding (string buildingId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ExpendPremiumInSkipTimeBuilding, buildingId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ExpendPremiumInSkipTimeBuilding, buildingId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ExpendPremiumInSkipTimeBuilding, "AnyBuilding", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ExpendPremiumInSkipTimeBuilding, "AnyBuilding") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Surprise boxes are counted per box type and under "AnySurpriseBox".
		/// </summary>
		public void OpenSurpriseBox (string type)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.OpenSurpriseBox, type, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.OpenSurpriseBox, type) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.OpenSurpriseBox, "AnySurpriseBox", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.OpenSurpriseBox, "AnySurpriseBox") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Placements from inventory have their own counters, separate from those of
		/// BuildingPlaced.
		/// </summary>
		public void BuildingPlacedFromInventory (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.BuildingsPlacedFromInventory, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.BuildingsPlacedFromInventory, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.BuildingsPlacedFromInventory, "AnyBuilding", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.BuildingsPlacedFromInventory, "AnyBuilding") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Moves to inventory, counted per building and under "AnyBuilding".
		/// </summary>
		public void BuildingMovedToInventory (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.BuildingsMovedToInventory, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat (ZooStats.eStat.BuildingsMovedToInventory, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.BuildingsMovedToInventory, "AnyBuilding", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat (ZooStats.eStat.BuildingsMovedToInventory, "AnyBuilding") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Flags, not counters: both keys are set to 1 however many times this is called.
		/// </summary>
		public void DecorationImprovesHabitat (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;

			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.DecorationImprovesHabitat, archetypeId, 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.DecorationImprovesHabitat, "AnyDecoration", 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Donations, counted per animal and under "AnyAnimal".
		/// </summary>
		public void AnimalDonated (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsDonated, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsDonated, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsDonated, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsDonated, "AnyAnimal") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Rescues, counted per animal and under "AnyAnimal".
		/// </summary>
		public void AnimalRescued (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsRescued, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsRescued, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsRescued, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsRescued, "AnyAnimal") + 1);

			UpdateMissions ();
		}

		/// <summary>
		/// Counts the sale, then lowers the ownership counters through AnimalAdded, which runs its
		/// own pass. The call below then makes a second pass.
		/// </summary>
		public void AnimalSold (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsSold, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsSold, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsSold, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsSold, "AnyAnimal") + 1);

			AnimalAdded (archetypeId, false, true);

			UpdateMissions ();
		}

		/// <summary>
		/// Hybridation stats are rebuilt before the ownership counters drop. AnimalAdded then runs
		/// a pass, and this method runs another.
		/// </summary>
		public void AnimalFreed (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsFreed, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsFreed, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsFreed, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsFreed, "AnyAnimal") + 1);

			UpdateHybridations ();

			AnimalAdded (archetypeId, false, true);

			UpdateMissions ();
		}

		/// <summary>
		/// Counts the join, then classifies the animal's rarity from the fusion parameters in
		/// ZooDB. Any rarity other than Exotic, Fantastic or Legendary adds nothing more.
		/// </summary>
		public void AnimalJoined (AnimalInstance animalInstance)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsJoined, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsJoined, animalInstance.ArchetypeID) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsJoined, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsJoined, "AnyAnimal") + 1);
			
			ZooDatabase zooDB = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
			int minLevel = (int)zooDB.GlobalParams["FusionMinLevel"];
			int levelsBetweenSteps = (int)zooDB.GlobalParams["FusionLevelsBetweenSteps"];

			AnimalInstance.Rarity rarity = animalInstance.GetRarity(minLevel, levelsBetweenSteps);
			if (rarity == AnimalInstance.Rarity.Exotic)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ExoticAnimals, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ExoticAnimals, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ExoticAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ExoticAnimals, "AnyAnimal") + 1);
			}
			else if (rarity == AnimalInstance.Rarity.Fantastic)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.FantasticAnimals, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.FantasticAnimals, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.FantasticAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.FantasticAnimals, "AnyAnimal") + 1);
			}
			else if (rarity == AnimalInstance.Rarity.Legendary)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.LegendaryAnimals, animalInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.LegendaryAnimals, animalInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.LegendaryAnimals, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.LegendaryAnimals, "AnyAnimal") + 1);
			}
			
			UpdateMissions ();
		}
		
		/// <summary>
		/// Crossings, counted per animal and under "AnyAnimal".
		/// </summary>
		public void AnimalCrossed (string archetypeId)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsCrossed, archetypeId, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsCrossed, archetypeId) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.AnimalsCrossed, "AnyAnimal", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.AnimalsCrossed, "AnyAnimal") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Screen visits, counted per scene name and under "AnyScreen".
		/// </summary>
		public void ScreenVisited (string sceneName)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ScreenVisited, sceneName, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ScreenVisited, sceneName) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ScreenVisited, "AnyScreen", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ScreenVisited, "AnyScreen") + 1);
			
			UpdateMissions ();
		}
		
		/// <summary>
		/// Screen closings, counted per scene name and under "AnyScreen".
		/// </summary>
		public void ScreenClosed (string sceneName)
		{
			if (BoardBehaviour.Instance.IsVisitMode)
				return;
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ScreenClosed, sceneName, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ScreenClosed, sceneName) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ScreenClosed, "AnyScreen", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ScreenClosed, "AnyScreen") + 1);
			
			UpdateMissions ();
		}

		/// <summary>
		/// Adds one friend action and runs a pass; there is no visit-mode guard.
		/// </summary>
		public void FriendActionDone()
		{
			int friendActions = _zooStats.GetGenericStat(ZooStats.eStat.FriendActionDone);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.FriendActionDone, friendActions + 1);
			UpdateMissions();
		}
		
		/// <summary>
		/// Called when every active daily is claimed. It raises the AllDaily counter, which a
		/// mission condition can read, and runs a pass.
		/// </summary>
		public void AllDailyMissionAccomplished()
		{
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.AllDaily, BoardBehaviour.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.AllDaily) + 1);
		
			UpdateMissions();
		}

		/// <summary>
		/// The key joins scene and button with a slash, so scene "Shop" and button "Buy" give
		/// "Shop/Buy".
		/// </summary>
		public void ButtonPressed (string scene, string button)
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				string key = scene + '/' + button;
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.ButtonPressed, key, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.ButtonPressed, key) + 1);

				UpdateMissions ();
			}
		}
		
		/// <summary>
		/// Runs after a mission's reward is claimed: reports it to the stats proxy and may count a
		/// full set of dailies.
		/// </summary>
		public void MissionAccomplished(MissionInstance missionInstance)
		{
			var missionArchetype = (missionInstance.Archetype as MissionArchetype);
			
			if (missionArchetype != null && !missionArchetype.IsEvent)
			{
				// Event missions are kept out of the completion statistics.
				GameAppStatsProxy.AddMissionCompleted(missionInstance);
			}
			
			// The AllDaily counter rises only when the claimed mission is a daily and
			// CheckDailyMissions finds no unclaimed active daily left.
			if (missionArchetype.IsDaily && CheckDailyMissions())
			{
				AllDailyMissionAccomplished();
			}
			
			UpdateMissions();
		}

		/// <summary>
		/// Marks each listed tutorial id as accomplished, at most once. Ids not in the archetype
		/// table are skipped, and an empty list skips the pass.
		/// </summary>
		public void TutorialAccomplished (List<String> missionIdList)
		{
			if (missionIdList.Count > 0) 
			{
				foreach (String missionId in missionIdList) 
				{
					MissionArchetype tutorialArchetype = null;
					if( _archetypeDB.Missions.TryGetValue(missionId, out tutorialArchetype) && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat (ZooStats.eStat.MissionAccomplished, tutorialArchetype.Id) == 0 )
					{
						BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, tutorialArchetype.Id, 1);
					}
				}

				UpdateMissions();
			}
		}

		/// <summary>
		/// Records completion and star tiers for an event, using thresholds for the user's level.
		/// The tiers are nested: with thresholds 100, 200 and 300, a score of 250 raises the
		/// completed, 1-star and 2-star counters but not the 3-star ones.
		/// </summary>
		public void EventCompleted (MissionInstance eventInstance)
		{
			GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
			MissionArchetype missionArch = _archetypeDB.Missions [eventInstance.ArchetypeID];
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted, eventInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted, eventInstance.ArchetypeID) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted, "AnyEvent", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted, "AnyEvent") + 1);
			if (eventInstance.CurrentScore >= missionArch.GetScore1StarByLevel(gUser.Level)) {
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted1Stars, eventInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted1Stars, eventInstance.ArchetypeID) + 1);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted1Stars, "AnyEvent", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted1Stars, "AnyEvent") + 1);
				if (eventInstance.CurrentScore >= missionArch.GetScore2StarsByLevel(gUser.Level)) {
					BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted2Stars, eventInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted2Stars, eventInstance.ArchetypeID) + 1);
					BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted2Stars, "AnyEvent", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted2Stars, "AnyEvent") + 1);
					if (eventInstance.CurrentScore >= missionArch.GetScore3StarsByLevel(gUser.Level)) {
						BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted3Stars, eventInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted3Stars, eventInstance.ArchetypeID) + 1);
						BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsCompleted3Stars, "AnyEvent", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsCompleted3Stars, "AnyEvent") + 1);
					}
				}
			}
			
			UpdateMissions ();
			
		}
		
		/// <summary>
		/// Counts the activation per event and under "AnyEvent" without running a pass.
		/// </summary>
		public void EventActivated (MissionInstance eventInstance)
		{
			GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
			MissionArchetype missionArch = _archetypeDB.Missions [eventInstance.ArchetypeID];
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsActivated, eventInstance.ArchetypeID, BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsActivated, eventInstance.ArchetypeID) + 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.EventsActivated, "AnyEvent", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.EventsActivated, "AnyEvent") + 1);
			
		}
		
		/// <summary>
		/// The started-mission report goes out only on the first view of an archetype. Every call
		/// still runs a pass and uploads stats.
		/// </summary>
		public void MissionViewed (MissionInstance missionIntance)
		{	
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				if (BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionViewed, missionIntance.ArchetypeID) == 0)
				{
					BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.MissionViewed, missionIntance.ArchetypeID, 1);
					GameAppStatsProxy.AddMissionStarted(missionIntance);
				}
				UpdateMissions ();
				BoardBehaviour.Instance.UpdateServerZooStats (BoardBehaviour.Instance.ZooBoard.ZooStats, new List<ZooStats.eStat>());
			}
		}
		
		/// <summary>
		/// Each bottle bought adds one to a generic counter.
		/// </summary>
		public void FeedingBottleBought ()
		{
			if (!BoardBehaviour.Instance.IsVisitMode )
			{
				int iBoughtBottles = BoardBehaviour.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.FeedingBottlesBought);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.FeedingBottlesBought, iBoughtBottles + 1);

				UpdateMissions();
			}
		}

		/// <summary>
		/// The upgrade id is not used. The call only rechecks collections and runs a pass.
		/// </summary>
		public void BoughtUpgrade (string archetypeID)
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				CheckCollections();
				UpdateMissions();
			}
		}

		/// <summary>
		/// The flag is set to 1, so linking again changes no stat.
		/// </summary>
		public void SocialLinkAccount ()
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.SocialLinkAccount, 1);
				UpdateMissions();
			}
		}
		
		/// <summary>
		/// One-time flag, set to 1 on each call.
		/// </summary>
		public void Rate ()
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.RateUs, 1);
				UpdateMissions();
			}
		}
		
		/// <summary>
		/// One-time flag; repeated invites leave it at 1.
		/// </summary>
		public void SocialInviteFriends ()
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.SocialInviteFriends, 1);
				UpdateMissions();
			}
		}
		
		/// <summary>
		/// Visits are counted, unlike the one-time social flags around it.
		/// </summary>
		public void SocialVisitFriends ()
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				int iVisitedFriends = BoardBehaviour.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.SocialVisitFriends);
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.SocialVisitFriends, iVisitedFriends + 1);

				UpdateMissions();
			}
		}
		
		/// <summary>
		/// One-time flag, set to 1 on each call.
		/// </summary>
		public void SocialShareProgress ()
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				BoardBehaviour.Instance.ZooBoard.ZooStats.SetGenericStat(ZooStats.eStat.SocialShareProgress, 1);
				UpdateMissions();
			}
		}
		
		/// <summary>
		/// Each collection counts once: a name already at 1 is skipped, so "AnyCollection" holds
		/// the number of distinct completed collections. A pass runs only when requested and when a
		/// new collection was added.
		/// </summary>
		public void CollectionComplete(bool bUpdateMissions, List<string> collections)
		{
			if (!BoardBehaviour.Instance.IsVisitMode)
			{
				bool collectionAdded = false;
				for(var iCollectionComplete = 0 ; iCollectionComplete < collections.Count ; ++iCollectionComplete){
					if(BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CollectionCompleted, collections[iCollectionComplete]) == 0)
					{
						BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.CollectionCompleted, collections[iCollectionComplete], 1);
						BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.CollectionCompleted, "AnyCollection", BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CollectionCompleted, "AnyCollection") + 1);

						collectionAdded = true;
					}
				}

				if(bUpdateMissions && collectionAdded)
				{
					UpdateMissions ();
				}
			}
		}
		
		//------------------------
		
		public void UpdateMissionArchetype(MissionArchetype missionArchetype)
		{
			// Points the static Condition.MissionManagerZooStats, which every condition shares, at
			// this manager's stats, then lets each requirement refresh against it. Requirement
			// checks made before this call read whatever stats the static field held.
			Condition.MissionManagerZooStats = this.ZooStats;
            foreach (var requirement in missionArchetype.Requirements)
            {
                requirement.UpdateZooStats();
            }
		}

        public void UpdateMissionInstance(MissionInstance missionInstance)
        {
			// Only rebinds the static stats reference; the instance itself is not changed.
			Condition.MissionManagerZooStats = this.ZooStats;
        }

		/// <summary>
		/// Marks the first nMissions campaign archetypes, by ascending Priority, as accomplished
		/// and viewed. The marks go both into a fresh ZooStats that is returned and into the
		/// board's stats. With 3 campaign archetypes and nMissions 5, all 3 are marked.
		/// </summary>
		public ZooStats CheatUnlockMissions(int nMissions)
		{
			ZooStats stats = new ZooStats();

			int missionsCount = 0;
			List<MissionArchetype> availables = new List<MissionArchetype>();

			foreach (string missionId in _archetypeDB.Missions.Keys)
			{
				// Campaign archetypes are those whose id contains the substring "Campaign".
				if(missionId.Contains("Campaign"))
				{
					availables.Add(_archetypeDB.Missions[missionId]);
					missionsCount++;
				}
			}

			availables.Sort ((p1,p2) => p1.Priority.CompareTo(p2.Priority));

			// Earlier accomplished marks on the board are cleared first, so only the selected
			// prefix counts as done.
			Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.ClearMissionsAccomplished();
			for (int iIndex = 0 ; iIndex < Mathf.Min(availables.Count, nMissions) ; ++iIndex)
			{
				stats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, availables[iIndex].Id, 1);

				Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, availables[iIndex].Id, 1);
				Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.MissionViewed, availables[iIndex].Id, 1);
			}

			// Clear drops the active, pending and completed lists, so the next pass rebuilds them
			// from the new stats.
			Clear();
			return stats;
		}

		/// <summary>
		/// Linear search of the active list by instance Guid; returns null when no instance
		/// matches.
		/// </summary>
		public MissionInstance GetActiveMission(Guid guid)
		{
			foreach(MissionInstance missionInstance in _activeMissions)
			{
				if ( missionInstance.Id == guid) { return missionInstance; }
			}
			return null;
		}

		/// <summary>
		/// Same search over the missions waiting for their reward.
		/// </summary>
		public MissionInstance GetPendingRewardMission(Guid guid)
		{
			foreach(MissionInstance missionInstance in _pendingRewardMissions)
			{
				if ( missionInstance.Id == guid) { return missionInstance; }
			}
			return null;
		}

		/// <summary>
		/// Active missions are searched first, so a Guid present in both lists resolves to the
		/// active instance.
		/// </summary>
		public MissionInstance GetMission(Guid guid)
		{
			MissionInstance mission = GetActiveMission (guid);
			if (mission != null) {
				return mission;
			}
			return GetPendingRewardMission (guid);
		}

		/// <summary>
		/// Returns the first instance of the archetype, preferring active over pending reward, or
		/// null when neither list holds one.
		/// </summary>
		public MissionInstance GetMissionInstanceByArchetype(MissionArchetype missionArchetype)
		{
			foreach (MissionInstance missionInstance in _activeMissions)
			{
				if (missionArchetype.Id.Equals(missionInstance.ArchetypeID))
				{
					return missionInstance;
				}
			}
			foreach (MissionInstance missionInstance in _pendingRewardMissions)
			{
				if (missionArchetype.Id.Equals(missionInstance.ArchetypeID))
				{
					return missionInstance;
				}
			}
			return null;
		}

		/// <summary>
		/// Claims the reward of a pending mission by Guid. Matches are collected first and removed
		/// afterwards, because the loop enumerates _pendingRewardMissions and
		/// RemovePendingRewardMission changes it.
		/// </summary>
		public void CompleteMission(Guid _missionInstanceID)
		{
			var missionInstancesToCompleted = new List<MissionInstance>();
			var pendingEventsToEnd = new List<MissionInstance>();
			foreach(MissionInstance missionInstance in _pendingRewardMissions)
			{
				if(missionInstance.Id == _missionInstanceID)
				{
					missionInstancesToCompleted.Add(missionInstance);
					// The archetype is read with the indexer, so the instance's archetype id must
					// be in ArchetypeDB.Missions.
					MissionArchetype mArchetype = _archetypeDB.Missions[missionInstance.ArchetypeID];	
					
					// If the archetype isn't daily.
					if (!mArchetype.IsDaily && !mArchetype.IsTemporal && !mArchetype.IsEvent)
					{
						List<string> completedMissionsIodList = null;
						// Completion is recorded only for missions that are not daily, temporal or
						// event, so those three kinds stay repeatable.
						if ( _completedMissions.TryGetValue(mArchetype.MissionType, out completedMissionsIodList) ) {
							if( !completedMissionsIodList.Contains(mArchetype.Id) ) {
								completedMissionsIodList.Add(mArchetype.Id);
							}
						}
						else 
						{
							completedMissionsIodList = new List<string>();
							completedMissionsIodList.Add(mArchetype.Id);
							_completedMissions.Add(mArchetype.MissionType, completedMissionsIodList);
						}

                        // Claiming this specific campaign id while FacebookProxy reports no login
                        // shows a two-button popup. The second callback passed opens the profile
                        // screen with automatic login and closes the map HUD.
                        if( String.Compare( mArchetype.Id, "Mission_Campaign_004") == 0 && !FacebookProxy.Instance.IsLoggedIn)
						{
							ScreenControllerPopupGeneric popupGeneric = ScreenControllerPopupGeneric.GetGlobal();
							
							popupGeneric.Configure2Buttons(
                                "_FB_CONNECT_POPUP",
					            "_FB_CONNECT_POPUP_NO",
                                "_FB_CONNECT_POPUP_YES",
					            false,
					            null,
								() =>{
									ScreenControllerProfile screenControllerProfile = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerProfile>(false);
									screenControllerProfile.automaticLogIn = true;
									ScreenManager.Instance.ShowScreen(screenControllerProfile, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 
															0.0f,
															0.0f,
															false, 
															ScreenManager.ShowMode.Push, 
															ScreenTransitions.AlphaPopupDuration,
															new ScreenTransitionAlpha()
															));
									ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
								});
							popupGeneric.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
						}
					}


					// For an event, GameUser's current event instance is captured before
					// CurrentEvent is cleared. The instance then leaves the board, and the last
					// event id and time are saved. CheckPendingMissions reads that id so the same
					// event is not picked next.
					if(mArchetype.IsEvent) {
						GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");

						pendingEventsToEnd.Add(gUser.ZooEventStateInfo.CurrentEvent);
					
						BoardBehaviour.Instance.ZooBoard.MissionInstances.Remove(missionInstance.Id);

						gUser.ZooEventStateInfo.LastEventId = mArchetype.Id;
						gUser.ZooEventStateInfo.LastEventDate = TimeSpanGame.Now();
						gUser.ZooEventStateInfo.CurrentEvent = null;

						PlayingAnEvent = false;
					}
				}
			}
			foreach(MissionInstance missionInstance in missionInstancesToCompleted)
			{
				RemovePendingRewardMission(missionInstance);
			}

			// Event stats are scored after the lists are updated, using the instance captured
			// above. EventCompleted then runs a pass.
			foreach(MissionInstance missionInstance in pendingEventsToEnd)
			{
				EventCompleted(missionInstance);				
			}

			// Non-event missions go through MissionAccomplished, which reports statistics and runs
			// a pass.
			foreach(MissionInstance missionInstance in missionInstancesToCompleted)
			{
				MissionArchetype mArchetype = (missionInstance.Archetype as MissionArchetype);
				if(!mArchetype.IsEvent) {
					MissionAccomplished(missionInstance);
				}
			} 
		}

		// eventInstanceID may not corresponding to an event
		public void DeclineEvent(Guid eventInstanceID)
		{
			// Removes the active instance with this Guid, whatever its kind. Only for events is
			// the board instance dropped and GameUser's event state moved to last event. No pass
			// runs here.
			var missionInstancesToCompleted = new List<MissionInstance>();
			foreach(MissionInstance missionInstance in _activeMissions)
			{
				if(missionInstance.Id == eventInstanceID)
				{
					missionInstancesToCompleted.Add(missionInstance);
					MissionArchetype mArchetype = _archetypeDB.Missions[missionInstance.ArchetypeID];	

					if (mArchetype.IsEvent) {
						BoardBehaviour.Instance.ZooBoard.MissionInstances.Remove(missionInstance.Id);
						GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
						gUser.ZooEventStateInfo.LastEventId = mArchetype.Id;
						gUser.ZooEventStateInfo.LastEventDate = TimeSpanGame.Now();
						gUser.ZooEventStateInfo.CurrentEvent = null;


					}
				}
			}

			foreach(MissionInstance missionInstance in missionInstancesToCompleted)
			{
				RemoveActiveMission(missionInstance);
			}
		}
		
		/// <summary>
		/// Records a tutorial as completed and releases the input block that CheckPendingMissions
		/// set up. The instance must still be in _activeMissions, because only that list is
		/// searched; matches that are not tutorials are ignored.
		/// </summary>
		public void CompleteTutorialMission(Guid _missionInstanceID)
		{
			var tutorialMissionsToCompleted = new List<MissionInstance>();
			foreach(MissionInstance missionInstance in _activeMissions)
			{
				if(missionInstance.Id == _missionInstanceID)
				{
					tutorialMissionsToCompleted.Add(missionInstance);
					MissionArchetype tutorialArchetype = _archetypeDB.Missions[missionInstance.ArchetypeID];	
					
					if (tutorialArchetype.IsTutorial)
					{
						List<string> hMissionArchetypeIdList = null;
						if ( _completedMissions.TryGetValue(tutorialArchetype.MissionType, out hMissionArchetypeIdList) ) {
							if( !hMissionArchetypeIdList.Contains(tutorialArchetype.Id) ) {
								hMissionArchetypeIdList.Add(tutorialArchetype.Id);
							}
						}
						else 
						{
							hMissionArchetypeIdList = new List<string>();
							hMissionArchetypeIdList.Add(tutorialArchetype.Id);
							_completedMissions.Add(tutorialArchetype.MissionType, hMissionArchetypeIdList);
						}

						// Requests one more mission pass, run at the end of the current
						// UpdateMissions or after the activation task, so the tutorial that
						// follows can be offered.
						_iLostUpdates++;

						// The allowed-input string lists scene entries split by
						// GameConstants.TutorialScreensSplit. Each entry starts with a scene name
						// before GameConstants.TutorialScreenSplit. Every loaded screen of each
						// named scene is unblocked and its arrows are removed; an entry with an
						// empty scene name is skipped.
						string blockedInputStr = tutorialArchetype.AllowedInputButtonsStr;
						string[] validButtonsPairs = blockedInputStr.Split(GameConstants.TutorialScreensSplit);
						for(int iPair = 0 ; iPair < validButtonsPairs.Length ; ++iPair)
						{
							string[] validButtonsPair = validButtonsPairs[iPair].Split(GameConstants.TutorialScreenSplit);
							string sceneNameStr = validButtonsPair[0];
							if(!string.IsNullOrEmpty(sceneNameStr))
							{
								var screens = ScreenManager.Instance.GetScreensByScene(sceneNameStr);
								for(int iScreen = 0 ; iScreen < screens.Length ; ++iScreen)
								{
									var gObjectBlocked = screens[iScreen].View.UnblockInputAndInterest();
									BoardBehaviour.Instance.RemoveTutorialArrows(gObjectBlocked);
								}
							}
						}
						
						// Required to reenable the regions inputs
						RegionInputBehaviour.BlockClick = false;
					}
				}
			}
		}

		/// <summary>
		/// Only records the achievement's archetype id as completed. The instance stays in the
		/// active list, and no pass runs.
		/// </summary>
		public void CompleteAchievementMission(Guid _missionInstanceID)
		{
			var achievementsInstancesToCompleted = new List<MissionInstance>();
			foreach(MissionInstance missionInstance in _activeMissions)
			{
				if(missionInstance.Id == _missionInstanceID)
				{
					achievementsInstancesToCompleted.Add(missionInstance);
					MissionArchetype achievementArchetype = _archetypeDB.Missions[missionInstance.ArchetypeID];	
					
					if (achievementArchetype.IsAchievement)
					{
						List<string> completedMissionsIodList = null;
						if ( _completedMissions.TryGetValue(achievementArchetype.MissionType, out completedMissionsIodList) ) {
							if( !completedMissionsIodList.Contains(achievementArchetype.Id) ) {
								completedMissionsIodList.Add(achievementArchetype.Id);
							}
						}
						else 
						{
							completedMissionsIodList = new List<string>();
							completedMissionsIodList.Add(achievementArchetype.Id);
							_completedMissions.Add(achievementArchetype.MissionType, completedMissionsIodList);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets MissionAccomplished to 1 on the board's stats for a fixed list of tutorial
		/// archetype ids, so those tutorials count as accomplished there. No pass runs, and no
		/// tutorial input block is released.
		/// </summary>
		public void CompleteStartTutorials ()
		{
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Bienvenida", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Mision_01A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Mision_01B", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Mision_02", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Logistica_01", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Logistica_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Logistica_03", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Logistica_04", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Edicion_01", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Edicion_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Edicion_03", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_01A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_01B", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_03A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_03B", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_04", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_05", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Alimentar_06", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Recaudar_01A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Recaudar_01B", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Recaudar_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Recaudar_03A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Recaudar_03B", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_01A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_01B", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_03", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_04", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_05", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Invernadero_06", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Acelerar_01", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Acelerar_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Acelerar_03", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Acelerar_04", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Cultivar_01A", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Cultivar_01B", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Cultivar_02", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Cultivar_03", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Cultivar_04", 1);
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Cultivar_05", 1);
			
			BoardBehaviour.Instance.ZooBoard.ZooStats.SetSpecificStat (ZooStats.eStat.MissionAccomplished, "Tutorial_Basicos", 1);

		}
		
		/// <summary>
		/// Returns true as soon as one active mission is a tutorial. Each active instance's
		/// Archetype must be a MissionArchetype.
		/// </summary>
		public bool IsTutorialActive()
		{
			for(int index = 0 ; index < _activeMissions.Count ; ++index)
			{
				if((_activeMissions[index].Archetype as MissionArchetype).IsTutorial)
				{
					return true;
				}else{continue;}
			}
			return false;
		}
		
		
		/// <summary>
		/// True when some active mission that is not an achievement, daily, tutorial or event has
		/// never been viewed, that is, its MissionViewed stat is 0.
		/// </summary>
		public bool UpdateDirtyState()
		{
			for (int iMission = 0; iMission < _activeMissions.Count; iMission++) {
				MissionArchetype currentMissionArchetype = _activeMissions [iMission].Archetype as MissionArchetype;
				
				if (!currentMissionArchetype.IsAchievement && !currentMissionArchetype.IsDaily && !currentMissionArchetype.IsTutorial && !(currentMissionArchetype.IsEvent) && ZooStats.GetSpecificStat (ZooStats.eStat.MissionViewed, _activeMissions [iMission].ArchetypeID) == 0) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Per-archetype form of the same test, except that daily archetypes are not excluded here.
		/// </summary>
		public bool IsMissionDirty(MissionArchetype missionArchetype)
		{
			return !missionArchetype.IsAchievement && !missionArchetype.IsTutorial && !(missionArchetype.IsEvent) && ZooStats.GetSpecificStat (ZooStats.eStat.MissionViewed, missionArchetype.Id) == 0;
		}
		
		/// <summary>
		/// Returns the flag cached at the end of the last pass; it is not recomputed here.
		/// </summary>
		public bool IsDirty()
		{
			return _bDirty;
		}
		
		/// <summary>
		/// The flag stays cleared until the next completed pass recomputes it.
		/// </summary>
		public void CleanDirty()
		{
			_bDirty = false;
		}

        /// <summary>
        /// Finds a mission started by the given character among missions that are not tutorials,
        /// events or achievements. Pending-reward missions are listed before active ones, so a
        /// mission awaiting its reward wins over an active one from the same character. Returns
        /// null when none matches.
        /// </summary>
        public MissionInstance GetMissionFromResponsible(string personId)
        {
			MissionInstance interestMission = null;
            
			List<MissionInstance> currentMissionInstances = new List<MissionInstance>();

			if (Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.PendingRewardMissions != null && 
                Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.PendingRewardMissions.Count > 0)
			{
				for(int count = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.PendingRewardMissions.Count, i = 0 ; i<count ; ++i)
				{
					MissionInstance mInstance = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.PendingRewardMissions[i];
					MissionArchetype mArchetype = mInstance.Archetype as MissionArchetype;
					if(!mArchetype.IsTutorial && !mArchetype.IsEvent && !mArchetype.IsAchievement)
					{
						currentMissionInstances.Add(mInstance);
					}
				}
			}
			
			if (Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions != null && 
                Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions.Count > 0)
			{
				for(int count = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions.Count, i = 0 ; i<count ; ++i)
				{
					MissionInstance mInstance = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions[i];
					MissionArchetype mArchetype = mInstance.Archetype as MissionArchetype;
					if(!mArchetype.IsTutorial && !mArchetype.IsEvent && !mArchetype.IsAchievement)
					{
						currentMissionInstances.Add(mInstance);
					}
				}
			}

			for(int mCount = 0 ; mCount < currentMissionInstances.Count ; ++mCount)
			{
				MissionInstance mInstance = currentMissionInstances[mCount];
				// The archetype is resolved again through ArchetypeDB, and instances whose id does
				// not resolve are skipped.
				MissionArchetype mArchetype = ArchetypeDB.GetArchetype(mInstance.ArchetypeID) as MissionArchetype;
				
				if(mArchetype != null && mArchetype.StartCharacterId == personId && !mArchetype.IsTutorial && !mArchetype.IsEvent && !mArchetype.IsAchievement)
				{
					interestMission = mInstance;
					break;
				}
			}
            
			return interestMission;
        }


		/// <summary>
		/// Picks the day's dailies. Every daily is first marked accomplished, which keeps it from
		/// being generated. Always-daily archetypes whose requirements hold are reopened, then
		/// random other eligible dailies, until six are open or the pool runs out. With 2
		/// always-dailies qualifying, up to 4 random ones are added.
		/// </summary>
		void ResetDailyMission ()
		{
			List<MissionArchetype> allDailies = new List<MissionArchetype> ();
			List<MissionArchetype> finalDailies = new List<MissionArchetype> ();
			List<MissionArchetype> alwaysDailies = new List<MissionArchetype> ();

			foreach (MissionArchetype mArchetype in _archetypeDB.Missions.Values) {
				if (mArchetype.IsDaily) {
					allDailies.Add (mArchetype);
					finalDailies.Add (mArchetype);
					_zooStats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, mArchetype.Id, 1);

				}
			}

			foreach(MissionArchetype daily in finalDailies)
			{
				if(daily.IsAlwaysDaily && daily.CheckRequirements())
				{
					alwaysDailies.Add(daily);
					_zooStats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, daily.Id, 0);
				}
			}

			// Every drawn archetype leaves the pool whether accepted or not, so the loop ends
			// after at most as many draws as there are dailies. Always-dailies are rejected here
			// because they were handled above.
			while (alwaysDailies.Count < 6 && allDailies.Count > 0) {
				int randomMission = UnityEngine.Random.Range (0, allDailies.Count);
				if (allDailies [randomMission].Id != null && !allDailies [randomMission].IsAlwaysDaily && allDailies [randomMission].CheckRequirements ()) {
					alwaysDailies.Add (allDailies [randomMission]);
					_zooStats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, allDailies [randomMission].Id, 0);
				}
				allDailies.RemoveAt (randomMission);
			}

			// One PlayerPrefs int per daily id records the selection, 1 for chosen and 0
			// otherwise. CheckMissionRequirements passes a daily on only when it reads 1.
			foreach (MissionArchetype mArchetype in finalDailies) {
				UnityEngine.PlayerPrefs.SetInt(mArchetype.Id, Convert.ToInt32(alwaysDailies.Contains(mArchetype)));
			}

			// Remove dailies from instances.
			var dailyInstancesIdListString = new List<string>();
			var dailyInstancesIdListGuid = new List<Guid>();

			// Yesterday's daily instances are removed from the board and deleted on the server
			// through a task. Their ids are collected first because the dictionary cannot change
			// while it is enumerated.
			foreach (MissionInstance missionInstance in BoardBehaviour.Instance.ZooBoard.MissionInstances.Values)
			{
				MissionArchetype mArchetype = missionInstance.Archetype as MissionArchetype;
				if (mArchetype.IsDaily)
				{
					dailyInstancesIdListString.Add(missionInstance.Id.ToString());
					dailyInstancesIdListGuid.Add(missionInstance.Id);
				}
			}
			
			foreach (Guid id in dailyInstancesIdListGuid) {
				BoardBehaviour.Instance.ZooBoard.MissionInstances.Remove(id);
			}
			
			if (dailyInstancesIdListString.Count > 0)
			{
				DeleteInstancesTask deleteInstances = new DeleteInstancesTask(dailyInstancesIdListString);
				TaskManager.Instance.AddTask (deleteInstances);
			}		
			
			// Uploads the stats so the server holds the new accomplished marks.
			BoardBehaviour.Instance.UpdateServerZooStats(BoardBehaviour.Instance.ZooBoard.ZooStats, new List<ZooStats.eStat>());
		}
		
		/// <summary>
		/// True when every active daily except the all-dailies one has a nonzero
		/// MissionAccomplished stat. With no active dailies it also returns true.
		/// </summary>
		bool CheckDailyMissions()
		{
			bool dailyMissionsCompleted = true;
			
			foreach (MissionInstance missionInstance in _activeMissions)
			{
				MissionArchetype mArchetype = missionInstance.Archetype as MissionArchetype;
				
				if (mArchetype.IsDaily && mArchetype.Id != "Daily_Mission_AllDaily") //don't count to the all dailies mission as a player wouldn't be able to accomplish it.
				{
					bool isClaimed = _zooStats.GetSpecificStat(ZooStats.eStat.MissionAccomplished, mArchetype.Id) == 0 ? false : true;
					if (!isClaimed)
					{
						dailyMissionsCompleted = false;
						break;
					}
				}
			}
			
			return dailyMissionsCompleted;
			
		}
		
		/// <summary>
		/// Scans archetypes that are neither active nor completed and whose requirements hold.
		/// Regular missions go straight to the pending queue. Dailies are kept only when today's
		/// PlayerPrefs selection holds 1, and then filtered by date. Temporal ones are collected
		/// but not queued. The result is true whenever any archetype qualified, queued or not.
		/// </summary>
		bool CheckMissionRequirements()
		{
			var workInProgressMissions = new List<MissionArchetype>();
			var workInProgressEventsMissions = new List<MissionArchetype>();
			
			bool missionGenerated = false;
			
			foreach (MissionArchetype missionArch in _archetypeDB.Missions.Values)
			{
				
				if (this.IsMissionAvailable(missionArch) && missionArch.CheckRequirements())
				{
					if (missionArch.IsTemporal)
					{
						workInProgressEventsMissions.Add(missionArch);
					}
					else if (missionArch.IsDaily)
					{
						if (PlayerPrefs.GetInt(missionArch.Id) == 1)
						{
							workInProgressMissions.Add(missionArch);
						}
					}
					else
					{
						_pendingMissionQueue.Add(missionArch.Id);
					}
					missionGenerated = true;
				}
				
			}
			
			// Queues the missions collected above whose window, from start day to end day, contains now.
			DateTime now = TimeSpanGame.Now();
			ProcessMissions(workInProgressMissions, now);
			
			return missionGenerated;
		}
		
		/// <summary>
		/// Queues the given dailies whose day window contains now and stamps the activation date
		/// when any were queued.
		/// </summary>
		private bool ProcessMissions(List<MissionArchetype> missions, DateTime now)
		{
			var queueMissions = new List<MissionArchetype>();
			
			foreach (MissionArchetype mArchetype in missions)
			{
				// Setting starting date and ending date.
				DateTime startDate = mArchetype.StartDate;
				// A year of 9999 marks a start or end that recurs every year; it is moved into the
				// current year.
				if (startDate.Year == 9999)
				{
					startDate = new DateTime(now.Year, startDate.Month, startDate.Day);
				}
				DateTime endDate = mArchetype.EndDate;
				if (endDate.Year == 9999)
				{
					// An end earlier in the calendar than the start is taken to fall in the next
					// year, so a start in month 11 and an end in month 2 give an end in the year
					// after now.
					if (endDate.Month < startDate.Month || (endDate.Month == startDate.Month && endDate.Day < startDate.Day))
					{
						endDate = new DateTime(now.Year + 1, endDate.Month, endDate.Day);
					}
					else
					{
						endDate = new DateTime(now.Year, endDate.Month, endDate.Day);
					}
				}
				
				if (startDate.Date <= now && now <= endDate.Date)
				{
					queueMissions.Add(mArchetype);
					_pendingMissionQueue.Add(mArchetype.Id);
				}
			}
			
			// Returns true and stamps _lastOverTimeMissionActivated when at least one mission was
			// queued.
			if (queueMissions.Count > 0)
			{
				_lastOverTimeMissionActivated = now.Date;
				return true;
			}
			return false;		
		}
		
		// Missions: Those with state different than 'Activated' or have been completed.
		private bool IsMissionAvailable(MissionArchetype mission)
		{
			// Available means neither active, nor being activated, nor completed.
			return !this.IsMissionActive(mission) && !this.IsMissionCompleted(mission);
		}
		
		/// <summary>
		/// A mission counts as done when it awaits its reward, or when its MissionAccomplished stat
		/// is above 0. A tutorial also counts as done when it is listed in _completedMissions;
		/// other types in that list do not count here.
		/// </summary>
		public bool IsMissionCompleted(MissionArchetype mission)
		{
			// Compare if the mission exists on pending missions
			foreach (MissionInstance pendingMission in _pendingRewardMissions)
			{
				if (pendingMission.ArchetypeID == mission.Id)
				{
					return true;
				}
			}
			
			// Compare if the mission exists on zoo stats
			if (_zooStats.GetSpecificStat (ZooStats.eStat.MissionAccomplished, mission.Id ) > 0)
			{
				return true;
			}
			
			// Compare if the mission has been completed before
			if (mission.IsTutorial)
			{
				List<String> completedMissionsIodList = null;
				this._completedMissions.TryGetValue (mission.MissionType, out completedMissionsIodList);
				if (completedMissionsIodList != null && completedMissionsIodList.Contains (mission.Id))
				{
					return true;
				}
			}
			
			return false;
		}
		
		// Active or not
		private bool IsMissionActive(MissionArchetype mission)
		{
			// Compare if The Mission exists on ActiveMissions
			foreach (MissionInstance activeMission in _activeMissions)
			{
				// Matching is by archetype id, so any active instance of the archetype makes it
				// active.
				if (activeMission.ArchetypeID == mission.Id)
				{
					return true;
				}
			}
			// Ids sent to a running activation task count as active, and so does GameUser's
			// current event, so neither is queued twice.
			foreach (String archId in _missionArchetypeIdsToActivate)
			{
				if (archId == mission.Id)
				{
					return true;
				}	
			}
			
			GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
			if (gUser.ZooEventStateInfo.CurrentEvent != null && mission.Id == gUser.ZooEventStateInfo.CurrentEvent.ArchetypeID) {
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Drains the pending queue. Each queued id either reuses an instance already on the board,
		/// becomes a local tutorial or achievement instance, or is sent to an ActivateMissionsTask.
		/// Returns true only when such a task was started.
		/// </summary>
		bool CheckPendingMissions ()
		{
			bool missionGenerated = false;
			var missionArchetypesToAdd = new List<String>();
			var eventsIdsToProcess = new List<String>();
			var selectedEvents = new List<String>();
			
			// The queue is walked backwards and every entry is removed, eligible or not. Nothing
			// is retried on the next pass unless CheckMissionRequirements queues it again.
			for (int i = _pendingMissionQueue.Count - 1; i >= 0; i--)
			{
				MissionArchetype queueMissionArch = null;
				_archetypeDB.Missions.TryGetValue(_pendingMissionQueue[i], out queueMissionArch);
				
				// Ids already sent to a running task are skipped, though still removed from the
				// queue.
				if (queueMissionArch != null && !this._missionArchetypeIdsToActivate.Contains(queueMissionArch.Id))
				{
					// Checking: Active missions and stats of the Missions (Accomplished, Activated, etc.)
					MissionInstance missionInstanceActive = null;
					foreach (MissionInstance iActive in BoardBehaviour.Instance.ZooBoard.MissionInstances.Values)
					{
						if (iActive.ArchetypeID == queueMissionArch.Id)
						{
							missionInstanceActive = iActive;
							break;
						}
					}
					
					// An existing board instance for the archetype is reused instead of asking the
					// server for a new one. Events are only considered while GameUser's event
					// state allows one to start.
					if (missionInstanceActive == null)
					{
						if (queueMissionArch.IsEvent)
						{
							GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
							if (gUser.ZooEventStateInfo.CanStartEvent ())
							{
								eventsIdsToProcess.Add (queueMissionArch.Id);
							}
						}
						else
						{
							missionArchetypesToAdd.Add (queueMissionArch.Id);
						}
					}
					else
					{
						AddActiveMission(missionInstanceActive);
					}
					
				}
				_pendingMissionQueue.RemoveAt(i);
			}
			
			if (missionArchetypesToAdd.Count > 0 || eventsIdsToProcess.Count > 0)
			{
				ArchetypeDatabase archetypeDatabase = DocumentService.Instance.GetDocument<ArchetypeDatabase> ("ArchetypeDB");
				
				// Walking backwards lets tutorial and achievement ids be removed in place;
				// whatever remains is sent to the server.
				for (int i = missionArchetypesToAdd.Count - 1; i >= 0; i--)
				{
					MissionArchetype missionArchetype = archetypeDatabase.Missions [missionArchetypesToAdd[i]];
					if (missionArchetype != null)
					{
						if (missionArchetype.IsTutorial)
						{
							MissionInstance tutorialInstance = MissionInstance.InstanceMission(missionArchetype);
							
							// The tutorial ends at once when any scene named in its allowed-input
							// string has no loaded screen or has a null entry, because its input
							// block could not be applied.
							bool inputBlocked = false;
							string blockedInputStr = missionArchetype.AllowedInputButtonsStr;
							string[] blockedInputPairs = blockedInputStr.Split(GameConstants.TutorialScreensSplit, StringSplitOptions.RemoveEmptyEntries);
							for(int iPair = 0 ; iPair < blockedInputPairs.Length ; ++iPair)
							{
								string[] blockedInputPair = blockedInputPairs[iPair].Split(GameConstants.TutorialScreenSplit);
								string sceneNameStr = blockedInputPair[0];
								if(!string.IsNullOrEmpty(sceneNameStr))
								{
									ScreenController[] currentScreens = ScreenManager.Instance.GetScreensByScene(sceneNameStr);
									if(currentScreens.Length > 0)
									{
										for(int iScreen = 0 ; iScreen < currentScreens.Length ; ++iScreen)
										{
											if(currentScreens[iScreen] == null)
											{
												inputBlocked = true;
											}
										}
									}else{
										inputBlocked = true;
									}
								}
							}
							
							// The instance is added before the possible CompleteTutorialMission,
							// because that method finds instances only in the active list.
							AddActiveMission(tutorialInstance);
							
							//Comprovació per saber si es que s'ha de fer fi al tutorial automàticament !IMPORTANT
							if(inputBlocked)
							{
								CompleteTutorialMission(tutorialInstance.Id);
							}else{
								// FIRST MAP TUTORIAL DIALOGUE
								if (missionArchetype.TutorialDialogues.Count > 0)
								{
									ScreenControllerCharacterTip screenControllerCharacterTip
									 = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerCharacterTip>();
									
									screenControllerCharacterTip.MissionArchetype = tutorialInstance.Archetype as MissionArchetype;
									
									ScreenManager.Instance.ShowScreen(screenControllerCharacterTip,
									                                  new ScreenManager.ShowParameters(ScreenChannels.POPUPTIPS,
									                                                                   0.0f,
									                                                                   0.0f,
									                                                                   false,
									                                                                   ScreenManager.ShowMode.Push,
									                                                                   ScreenTransitions.AlphaPopupDuration,
									                                                                   new ScreenTransitionAlpha()
									                                                                   ));
								}
								
								// Otherwise each named scene's screens get arrows for the allowed
								// buttons and everything else is blocked. Buttons are listed after
								// GameConstants.TutorialScreenSplit and split by
								// GameConstants.TutorialScreenButtonsSplit. Region clicks stay
								// blocked until CompleteTutorialMission clears the flag.
								for(int iPair = 0 ; iPair < blockedInputPairs.Length ; ++iPair)
								{
									string[] blockedInputPair = blockedInputPairs[iPair].Split(GameConstants.TutorialScreenSplit);
									string sceneNameStr = blockedInputPair[0];
									if(!string.IsNullOrEmpty(sceneNameStr))
									{
										var screens = ScreenManager.Instance.GetScreensByScene(sceneNameStr);
										for(int iScreen = 0 ; iScreen < screens.Length ; ++iScreen)
										{
											// Reading blockedInputPair[1] requires every entry
											// with a scene name to also carry a button list after
											// the separator.
											string validInputsStr = blockedInputPair[1];
											string[] validInputs = validInputsStr.Split(GameConstants.TutorialScreenButtonsSplit, StringSplitOptions.RemoveEmptyEntries);
											var arrows = BoardBehaviour.Instance.CreateTutorialArrows(screens[iScreen].gameObject, validInputs.Length);
											if(screens[iScreen].View != null)
											{
												screens[iScreen].View.SetBlockInputAndInterestpoints(validInputs, arrows, BoardBehaviour.Instance.CameraBehaviour.Camera);
											}
										}
									}
								}
								
								RegionInputBehaviour.BlockClick = true;
							}
							
							missionArchetypesToAdd.RemoveAt(i);
						}
						
						// Achievements are also instanced locally, with an optional character
						// dialogue, so no server task is needed for them.
						if (missionArchetype.IsAchievement)
						{
							MissionInstance achievementInstance = MissionInstance.InstanceMission(missionArchetype);
							AddActiveMission(achievementInstance);
							
							// MIDDLE GAME DIALOGUE
							if (missionArchetype.TutorialDialogues.Count > 0)
							{
								ScreenControllerCharacterTip screenControllerCharacterTip
								 = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerCharacterTip>();
								
								screenControllerCharacterTip.MissionArchetype = achievementInstance.Archetype as MissionArchetype;
								
								ScreenManager.Instance.ShowScreen(screenControllerCharacterTip,
								                                  new ScreenManager.ShowParameters(ScreenChannels.POPUPTIPS,
								                                                                   0.0f,
								                                                                   0.0f,
								                                                                   false,
								                                                                   ScreenManager.ShowMode.Push,
								                                                                   ScreenTransitions.AlphaPopupDuration,
								                                                                   new ScreenTransitionAlpha()
								                                                                   ));
							}
							
							missionArchetypesToAdd.RemoveAt(i);
						}
						
					}
				}
				
				GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
				// At most one event starts per pass. The last finished or declined event is
				// dropped from the candidates, and one of the rest is chosen with Random.Range,
				// whose int form excludes the upper bound.
				if (eventsIdsToProcess.Count > 0 && gUser.ZooEventStateInfo.CanStartEvent()) {
					for (int j = eventsIdsToProcess.Count - 1; j >= 0; j--) {
						if (gUser.ZooEventStateInfo.LastEventId == eventsIdsToProcess [j]) {
							eventsIdsToProcess.RemoveAt (j);
						}
					}
					if (eventsIdsToProcess.Count > 0)
					{
						int index = UnityEngine.Random.Range (0, eventsIdsToProcess.Count);
						missionArchetypesToAdd.Add (eventsIdsToProcess [index]);
					}
				}
				
				// The ids join _missionArchetypeIdsToActivate before the task starts, so
				// IsMissionActive reports them and later passes do not queue them again.
				// _bActivationPending then holds off further passes until the callback.
				if (missionArchetypesToAdd.Count > 0)
				{
					missionGenerated = true;
					_missionArchetypeIdsToActivate.AddRange(missionArchetypesToAdd);
					ActivateMissionsTask activateMissionsTask = new ActivateMissionsTask(_missionArchetypeIdsToActivate);
					activateMissionsTask.OnTaskEnded += OnActivateMissionsTaskEnded;
					TaskManager.Instance.AddTask(activateMissionsTask);
					ScreenControllerServerLoading.Show ();
					_bActivationPending = true;
				}
			}
			return missionGenerated;
		}
		
		/// <summary>
		/// Finishes what CheckPendingMissions started. It adds the returned instances, clears their
		/// ids from the activation list, checks objectives, recomputes the dirty flag, notifies
		/// listeners, lifts the pending flag and replays one pass if any were lost. A result of
		/// another type adds nothing, but the pending flag is released in either case.
		/// </summary>
		void OnActivateMissionsTaskEnded (TaskResult result)
		{
			ScreenControllerServerLoading.Hide ();
			
			ActivateMissionsTaskResult activateMissionsTaskResult = result as ActivateMissionsTaskResult;
			if (activateMissionsTaskResult != null) {
				foreach (MissionInstance missionInstance in activateMissionsTaskResult.MissionInstances)
				{
					if (!_activeMissions.Contains (missionInstance)) {
						AddActiveMission (missionInstance);
					}
					
					_missionArchetypeIdsToActivate.Remove (missionInstance.ArchetypeID);
				}
			}
			
			bool updateMissions = false;
			// The out value is the tutorial-ended flag. Stats are uploaded only when a mission
			// completed and it was a tutorial or achievement, outside buy and edit modes.
			if (CheckMissionObjectives (out updateMissions) && updateMissions && !BoardBehaviour.Instance.IsVisitMode && BoardBehaviour.Instance.ZooState != eZooStates.Buy && BoardBehaviour.Instance.ZooState != eZooStates.BuildingEdition && BoardBehaviour.Instance.ZooState != eZooStates.PlaceFromInventory) {
				BoardBehaviour.Instance.UpdateServerZooStats (BoardBehaviour.Instance.ZooBoard.ZooStats, new List<ZooStats.eStat>());
            }
			
			_bDirty = UpdateDirtyState();

			if (OnMissionsUpdated != null)
				OnMissionsUpdated();

			_bActivationPending = false;
			
			if (_iLostUpdates > 0) {
				_iLostUpdates = 0;
				UpdateMissions ();
			}
		}
		
		/// <summary>
		/// Adds an instance to the active list and to both indexes, each without duplicates. An
		/// archetype id missing from the database makes it a no-op. An event instance becomes
		/// GameUser's current event only when none is set.
		/// </summary>
		private void AddActiveMission(MissionInstance instance)
		{
			MissionArchetype missionArch=null;
			_archetypeDB.Missions.TryGetValue (instance.ArchetypeID, out missionArch);
			if (missionArch != null) {
				if (!_activeMissions.Contains (instance)) {
					_activeMissions.Add (instance);
				}
				
				List<Guid> missionInstancesIdsList = new List<Guid> ();
				if (_activeMissionsByType.TryGetValue (missionArch.MissionType, out missionInstancesIdsList)) {
					if( !missionInstancesIdsList.Contains( instance.Id ) ) {
						missionInstancesIdsList.Add (instance.Id);
					}
					
				} else {
					missionInstancesIdsList = new List<Guid> ();
					missionInstancesIdsList.Add (instance.Id);
					_activeMissionsByType.Add (missionArch.MissionType, missionInstancesIdsList);
				}
				String responsibleId = (instance.Archetype as MissionArchetype).StartCharacterId;
				
				List<MissionInstance> responsibleList = new List<MissionInstance> ();
				if (_activeMissionsByResponsible.TryGetValue (responsibleId, out responsibleList)) {
					if( !responsibleList.Contains( instance ) ) {
						responsibleList.Add (instance);
					}
				} else {
					responsibleList = new List<MissionInstance> ();
					responsibleList.Add (instance);
					_activeMissionsByResponsible.Add (responsibleId, responsibleList);
				}

				if (missionArch.IsEvent) {
					GameUser gUser = DocumentService.Instance.GetDocument<GameUser> ("GameUser");
					if (gUser.ZooEventStateInfo.CurrentEvent == null) {
						gUser.ZooEventStateInfo.CurrentEvent = instance;
					}
				}
			}
		}

		/// <summary>
		/// Reverses AddActiveMission for the list and both indexes. The character entry is dropped
		/// when it empties, but the type entry is kept. GameUser's current event is left untouched.
		/// </summary>
		private void RemoveActiveMission(MissionInstance instance)
		{
			MissionArchetype missionArch=null;
			_archetypeDB.Missions.TryGetValue (instance.ArchetypeID, out missionArch);
			if (missionArch != null) {
				_activeMissions.Remove (instance);
				
				List<Guid> missionInstancesIdsList = new List<Guid> ();
				if (_activeMissionsByType.TryGetValue (missionArch.MissionType, out missionInstancesIdsList)) {
					missionInstancesIdsList.Remove (instance.Id);
				}

				String responsibleId = (instance.Archetype as MissionArchetype).StartCharacterId;
				
				List<MissionInstance> responsibleList = new List<MissionInstance> ();
				if (_activeMissionsByResponsible.TryGetValue (responsibleId, out responsibleList)) {
					responsibleList.Remove (instance);
					if (responsibleList.Count == 0) {
						_activeMissionsByResponsible.Remove (responsibleId);
					}
				}
			}
		}
		
		/// <summary>
		/// Tutorials have no reward step and are completed at once through the board's
		/// MissionManager. Other missions join the pending list and its type index; unlike
		/// AddActiveMission, there is no duplicate check.
		/// </summary>
		private void AddPendingRewardMission(MissionInstance instance)
		{
			MissionArchetype missionArch=null;
			_archetypeDB.Missions.TryGetValue (instance.ArchetypeID, out missionArch);
			if (missionArch != null) {

				if(missionArch.IsTutorial) {
					Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.CompleteTutorialMission(instance.Id);
				}else {
					_pendingRewardMissions.Add (instance);
					List<Guid> missionInstancesIdsList = new List<Guid> ();
					if (_pendingRewardMissionsByType.TryGetValue (missionArch.MissionType, out missionInstancesIdsList)) {
						missionInstancesIdsList.Add (instance.Id);
					}
					else {
						missionInstancesIdsList = new List<Guid> ();
						missionInstancesIdsList.Add (instance.Id);
						_pendingRewardMissionsByType.Add (missionArch.MissionType, missionInstancesIdsList);
					}
				}
			}
		}
		
		/// <summary>
		/// Removes the instance from the pending list and its type index when its archetype is
		/// known, and does nothing otherwise.
		/// </summary>
		private void RemovePendingRewardMission(MissionInstance instance)
		{

			MissionArchetype missionArch=null;
			_archetypeDB.Missions.TryGetValue (instance.ArchetypeID, out missionArch);
			if (missionArch != null) {
				_pendingRewardMissions.Remove (instance);
				List<Guid> missionInstancesIdsList = new List<Guid> ();
				if (_pendingRewardMissionsByType.TryGetValue (missionArch.MissionType, out missionInstancesIdsList)) {
					missionInstancesIdsList.Remove (instance.Id);
				}
			}
		}
		
		/// <summary>
		/// Moves every active mission whose objectives are met to pending reward. Removal waits for
		/// a second loop because the first one enumerates _activeMissions, and
		/// CompleteTutorialMission, reached through AddPendingRewardMission, searches that list.
		/// Returns true when any mission completed; the out flag reports a finished tutorial or
		/// achievement.
		/// </summary>
		bool CheckMissionObjectives (out bool bTutorialEnded)
		{
			bool missionCompleted = false;
			bTutorialEnded = false;
			var missionInstancesToRemove = new List<MissionInstance>();
			foreach (MissionInstance mInstance in _activeMissions)
			{
				if (mInstance.CheckObjectives())
				{
					missionInstancesToRemove.Add(mInstance);
					MissionArchetype mArchetype = _archetypeDB.Missions[mInstance.ArchetypeID];	
					AddPendingRewardMission(mInstance);
					missionCompleted = true;
					
					if (mArchetype.IsTutorial || mArchetype.IsAchievement)
					{
						bTutorialEnded = true;
					}
				}
			}
			
			foreach(MissionInstance mInstance in missionInstancesToRemove)
			{
				RemoveActiveMission(mInstance);
				MissionArchetype mArchetype = mInstance.Archetype as MissionArchetype;
				if(mArchetype.IsTutorial)
				{
					// A finished tutorial also marks its TutorialsToFinish ids as accomplished,
					// which runs another pass when that list is not empty.
					TutorialAccomplished(mArchetype.TutorialsToFinish);
				}
			}
			return missionCompleted;
		}
		//-----------------------------------------------
		

		
		void Clear()
		{
			// Replaces every mission list and index with an empty one and resets the activation
			// date. Stats, flags and the lost-update counter are kept.
			_pendingMissionQueue = new List<string>();
			_activeMissionsByType = new SerializableDictionary<MissionArchetype.eMissionType, List<Guid>>();
			_activeMissions = new List<MissionInstance>();
			_pendingRewardMissionsByType = new SerializableDictionary<MissionArchetype.eMissionType, List<Guid>>();
			_activeMissionsByResponsible = new Dictionary<string, List<MissionInstance>>();
			_pendingRewardMissions = new List<MissionInstance>();
			_completedMissions = new SerializableDictionary<MissionArchetype.eMissionType, List<String>>();
			_lastOverTimeMissionActivated = DateTime.MinValue;
			_missionArchetypeIdsToActivate = new List<String>();
		}
		
		/// <summary>
		/// Rebuilds the HybridationsUnlocked stats from the board's list of available hybridations:
		/// each id gets 1, and "AnyAnimal" gets the count. With bCalculateDirty it first compares
		/// that list with the stored stats and returns true on any change; a stored count of 3
		/// against 4 available returns true. Without it, the result is false.
		/// </summary>
		public bool UpdateHybridations(bool bCalculateDirty = false)
		{
			bool bUpdate = false;
			
			List<string> qHybridations = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.GetNumAvailableHybridations();
			if(bCalculateDirty){
				if(Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HybridationsUnlocked, "AnyAnimal") != qHybridations.Count)
				{
					bUpdate = true;
				}else{
					foreach(string aId in qHybridations){
						if(Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HybridationsUnlocked, aId) == 0)
						{
							bUpdate = true;
							break;
						}
					}
				}
			}
			
			Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.ClearHybridations();
			foreach(string aId in qHybridations){
				Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HybridationsUnlocked, aId, 1);
			} 
			Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.SetSpecificStat(ZooStats.eStat.HybridationsUnlocked, "AnyAnimal", qHybridations.Count);
			
			return bUpdate;
		}

	}
}
