/*
 * Holds the saved state of one zoo board: its size, biome, roads, region unlocks, inventory, and
 * every placed archetype instance keyed by Guid, plus lookup tables derived from those instances.
 * The master dictionary Instances is the serialized store. The per-type dictionaries, the
 * per-archetype building counts and the single references such as GeneticReserve are marked
 * JsonIgnore and are rebuilt in OnDeserialized by replaying each stored instance through
 * AddInstance. During play, AddInstance and RemoveInstance keep the master and derived tables in
 * step, while GenerateDefault fills a fresh board with its starting buildings, roads and regions.
 * Roads are packed ints merged by ApplyRoadsValidate, and several members reach shared game state
 * through the BoardBehaviour and DocumentService singletons.
 */
using UnityEngine;
using IO = System.IO;
using System.Collections.Generic;
using System;
using Framework.IO.DocumentService;
using Framework.Utils;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;

namespace Game.Docs.Shared
{
	/// <summary>
	/// Board changes made during play should go through AddInstance and RemoveInstance, since
	/// writing only to Instances leaves the per-type dictionaries, the building counts and the
	/// single-building references out of step until the next deserialization rebuild.
	/// </summary>
	[Serializable]
	public class ZooBoard : Document
	{
		/// <summary>
		/// Sets both Width and Height to GameConstants.k_BoardSize, replacing the field defaults of
		/// 16; GenerateDefault relies on Width for its road tiles and region indices.
		/// </summary>
		public ZooBoard(BiomaType biomatype)
		{
			this._biomaType = biomatype;
			this.Width = GameConstants.k_BoardSize;
			this.Height = GameConstants.k_BoardSize;
		}

		/// <summary>
		/// Fetched from the DocumentService by the key "ZooStats" on every read, so it is never
		/// stored with the board and reflects whatever document the service holds at that moment.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public ZooStats ZooStats	{get {return Singleton<DocumentService>.Instance.GetDocument<ZooStats>("ZooStats");}}
		
		public int Version
		{
			get {
				return this._version;
			}
			set {
				this._version = value;
			}
		}
		

		public ZooInventory ZooInventory
		{
			get {
				return this._zooInventory;
			}
			set {
				this._zooInventory = value;
			}
		}
		
		public RegionMap RegionMap
		{
			get {
				return _regionMap;
			}
			set {
				_regionMap = value;
			}
		}

		public int Width
		{
			get {
				return _width;
			}
			set {
				_width = value;
			}
		}

		public int Height
		{
			get {
				return _height;
			}
			set {
				_height = value;
			}
		}

		public RoadType RoadsType 
		{
			get {
				return _roadType;
			}
			set {
				_roadType = value;
			}
		}
		public Game.Docs.Shared.Archetypes.BiomaType Bioma		{get {return _biomaType;}	set {_biomaType = value;	}}
		
		public string ZooName
		{
			get {
				return _zooName;
			}
			set {
				_zooName = value;
			}
		}

		/// <summary>
		/// The backing field has no initializer, so this returns null until something assigns it.
		/// </summary>
		public Dictionary<string, Game.Docs.Shared.Archetypes.AnimalAdn> AdnInfo
		{
			get {
				return _adnInfo;
			}
			set {
				_adnInfo = value;
			}
		}
		
		public OfferInstance OfferInstance
		{
			get {
				return this._offerInstance;
			}
			set {
				this._offerInstance = value;
			}
		}
		
		public bool ResetRoads
		{
			get {
				return _resetRoads;
			}
			set {
				_resetRoads = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public List<ArchetypeInstance> InstanceListHelper
		{
			get {
				return _instanceListHelper;
			}
			set {
				_instanceListHelper = value;
			}
		}

		/// <summary>
		/// Master table of every placed instance keyed by Id, and the only Guid-keyed table of this
		/// class not marked JsonIgnore; the JsonIgnore tables below are all derived from it.
		/// </summary>
		public Dictionary<Guid, ArchetypeInstance>	Instances 
		{
			get {
				return _instances;
			}
			set {
				_instances = value;
			}
		}

		/// <summary>
		/// Filled by AddInstance with HabitatInstance values, holding the same objects that
		/// Instances holds.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, HabitatInstance>	HabitatInstances
		{
			get {
				return _habitatInstances;
			}
			set {
				_habitatInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, AnimalInstance> AnimalInstances
		{
			get {
				return _animalInstances;
			}
			set {
				_animalInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, DecorationInstance> DecorationInstances
		{
			get {
				return _decorationInstances;
			}
			set {
				_decorationInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, CropInstance> CropInstances
		{
			get {
				return _cropInstances;
			}
			set {
				_cropInstances = value;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, InvestigationInstance> InvestigationInstances
		{
			get {
				return _investigationInstances;
			}
			set {
				_investigationInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, BreedInstance> BreedInstances
		{
			get {
				return _breedInstances;
			}
			set {
				_breedInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, MissionInstance> MissionInstances
		{
			get {
				return _missionInstances;
			}
			set {
				_missionInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, ShopInstance> ShopInstances
		{
			get {
				return _shopInstances;
			}
			set {
				_shopInstances = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<Guid, WonderInstance> WonderInstances
		{
			get {
				return _wonderInstances;
			}
			set {
				_wonderInstances = value;
			}
		}
		
		/// <summary>
		/// Each entry packs a tile key in its low 16 bits, which ApplyRoadsValidate matches on;
		/// entries added by the methods here never have bit 31 set.
		/// </summary>
		public List<int> Roads
		{
			get {
				return _roads;
			}
			set {
				_roads = value;
			}
		}

		/// <summary>
		/// AddBoughtUpgrade keeps entries unique, and HaveArchetype treats each entry as an
		/// archetype id.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public List<string> BoughtUpgrades
		{
			get {
				return _boughtUpgrades;
			}
			set {
				_boughtUpgrades = value;
			}
		}

		/// <summary>
		/// Number of instances per BuildingArchetype id, raised by AddInstance, lowered by
		/// RemoveInstance, and cleared and recounted in OnDeserialized.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public Dictionary<string, int> NumBuildingInstancesByArchetypeId
		{
			get {
				return _NumBuildingInstancesByArchetypeId;
			}
			set {
				_NumBuildingInstancesByArchetypeId = value;
			}
		}

		/// <summary>
		/// Set by AddInstance when a GeneticReserveInstance passes through it; GenerateDefault does
		/// not update it.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public GeneticReserveInstance GeneticReserve
		{
			get {
				return _geneticReserveInstance;
			}
			set {
				_geneticReserveInstance = value;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public BreedingCenterInstance BreedingCenter
		{
			get {
				return _breedingCenterInstance;
			}
			set {
				_breedingCenterInstance = value;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public WonderInstance Wonder
		{
			get {
				return _wonderInstance;
			}
			set {
				_wonderInstance = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public MailOfficeInstance MailOffice
		{
			get {
				return _mailOfficeInstance;
			}
			set {
				_mailOfficeInstance = value;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public RescueTeamInstance RescueTeam
		{
			get {
				return _rescueTeamInstance;
			}
			set {
				_rescueTeamInstance = value;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public RescueMissionInstance CurrentRescueMission
		{
			get {
				return _currentRescueMission;
			}
			set {
				_currentRescueMission = value;
			}
		}
		
		[Newtonsoft.Json.JsonIgnore]
		public HeadquartersInstance Headquarters
		{
			get {
				return _headquartersInstance;
			}
			set {
				_headquartersInstance = value;
			}
		}

		public AutoCollectInfo AutoCollect
		{
			get{
				return this._autoCollect;
			}
			set{
				this._autoCollect = value;
			}
		}

		/// <summary>
		/// True only while SecondsLeft is negative for the start date and positive for the stop
		/// date. It reads the AutoCollect of the board held by BoardBehaviour, not this instance's,
		/// so it reports that board's window even when called on another ZooBoard.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool AutoCollectEnabled
		{
			get{
				if (TimeSpanGame.SecondsLeft(Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStartDate) < 0.0f && 
				    TimeSpanGame.SecondsLeft(Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStopDate) > 0.0f)
				{
					return true;
				}
				return false;
			}
		}
			
		[Newtonsoft.Json.JsonIgnore]
		public float AutoCollectDuration
		{
			get{
				// Length of the window in seconds, taken from this board's own AutoCollect; it is
				// negative when the stop date precedes the start date, and the double is narrowed
				// to float.
				return (float)(AutoCollect.AutoCollectStopDate - AutoCollect.AutoCollectStartDate).TotalSeconds;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public float AutoCollectsSecondsLeft
		{
			get
			{
				// Like AutoCollectEnabled, this reads BoardBehaviour's board and returns whatever
				// SecondsLeft gives for its stop date.
				return TimeSpanGame.SecondsLeft(Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStopDate);
			}
		}


		/// <summary>
		/// Resets the board to its starting layout: default buildings, a strip of road tiles and
		/// four unlocked regions. It must run after the constructor, since road keys and region
		/// indices are computed from Width.
		/// </summary>
		public void GenerateDefault()
		{
			// Only the road list and the master table are cleared; the by-type dictionaries,
			// building counts, bought upgrades and region map keep their contents.
			_roads.Clear();
			_instances.Clear();

			// Create AdministrativeCenter
			BuildingInstance administrativeCenter = new BuildingInstance();
			administrativeCenter.Id = Guid.NewGuid();
			administrativeCenter.X = -14;
			administrativeCenter.Y = -1;
			administrativeCenter.PlacedInMap = true;
			administrativeCenter.PendingConstructionTime = 0;
			administrativeCenter.ArchetypeID = "AdministrativeCenter";
			administrativeCenter.ConstructionState = BuildingInstance.eConstructionState.Operative;
			// Added straight into _instances rather than through AddInstance, as are all the
			// defaults below, so this method does not update the by-type dictionaries, the
			// building counts or the GeneticReserve, Wonder and MailOffice references.
			_instances.Add(administrativeCenter.Id, administrativeCenter);

			int num_roads_default = 7;
			int y_roads_default = 8;
			
			for (int i=0; i<num_roads_default; i++)
			{
				int y = y_roads_default + i;
				// Multiplication binds tighter than |, so this is 65536 | (y * Width), the tile in
				// column 0 of row y. With Width 72 and y from 8 to 14, the low 16 bits run from 576
				// to 1008 and bit 16 is set, for example 66112 for y = 8. The low 16 bits are the
				// key ApplyRoadsValidate matches on.
				_roads.Add(65536 | y * Width);

			}
			// Create  GeneticReserve
			GeneticReserveInstance geneticReserve = new GeneticReserveInstance();
			geneticReserve.Id = Guid.NewGuid();
			geneticReserve.X = -14;
			geneticReserve.Y = 17;
			geneticReserve.PlacedInMap = true;
			geneticReserve.PendingConstructionTime = 0;
			geneticReserve.ArchetypeID = "GeneticReserve";
			// Called before the reserve is stored, so whatever it prepares is already in place
			// when the instance enters the board.
			geneticReserve.GenerateDefaultSlots();
			geneticReserve.ConstructionState = BuildingInstance.eConstructionState.Operative;
			_instances.Add(geneticReserve.Id, geneticReserve);

			// Create Wonder
			WonderInstance wonderInstance = new WonderInstance();
			wonderInstance.Id = Guid.NewGuid();
			wonderInstance.X = -23;
			wonderInstance.Y = -3;
			wonderInstance.PlacedInMap = true;
			wonderInstance.PendingConstructionTime = 0;
			wonderInstance.ArchetypeID = "WonderBuilding";
			wonderInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
			_instances.Add(wonderInstance.Id, wonderInstance);

			// Create Mail Office
			MailOfficeInstance mailOfficeInstance = new MailOfficeInstance();
			mailOfficeInstance.Id = Guid.NewGuid();
			// -25 + 4 evaluates to -21, the same X the rescue team gets in
			// CreateRescueTeamInstance.
			mailOfficeInstance.X = -25 + 4;
			mailOfficeInstance.Y = 17;
			mailOfficeInstance.PlacedInMap = true;
			mailOfficeInstance.PendingConstructionTime = 0;
			mailOfficeInstance.ArchetypeID = "MailOffice";
			mailOfficeInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
			_instances.Add(mailOfficeInstance.Id, mailOfficeInstance);

			//Create rescue team
			RescueTeamInstance rescueTeamInstance = CreateRescueTeamInstance();
			_instances.Add(rescueTeamInstance.Id, rescueTeamInstance);

			// Create Headquarters
			HeadquartersInstance headquartersInstance = CreateHeadquartersInstance();
			_instances.Add(headquartersInstance.Id, headquartersInstance);

			// Create Shop Main Gate
			ShopInstance shopInstance = new ShopInstance();
			shopInstance.Id = Guid.NewGuid();
			// -20 + 16 evaluates to -4.
			shopInstance.X = -20 + 16;
			shopInstance.Y = 9;
			shopInstance.PlacedInMap = true;
			shopInstance.PendingConstructionTime = 0;
			shopInstance.ArchetypeID = "Gate";
			shopInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
			shopInstance.CoinsAccumulated = 0.0f;
			// Coin accumulation is timed from the local clock at creation, with CoinsAccumulated
			// starting at 0.
			shopInstance.LastCoinsAccumDate = DateTimeOffset.Now.DateTime;
			_instances.Add(shopInstance.Id, shopInstance);
			
			// Unlock first regions
			_regionMap.UnlockRegion(0);
			_regionMap.UnlockRegion(1);
			// With Width 72 and a chunk size of 12, there are 6 regions per row, so regions 0, 1, 6
			// and 7 are unlocked. This depends on Width being set first, which the constructor does.
			_regionMap.UnlockRegion((0 + Width/GameConstants.k_TerrainChunkSize));
			_regionMap.UnlockRegion((1 + Width/GameConstants.k_TerrainChunkSize));
		}

		/// <summary>
		/// Builds an operative, placed rescue team at (-21, 27) with a fresh Guid and passes
		/// DateTime.UtcNow to its constructor; it does not add the instance to any table, so the
		/// caller must store it.
		/// </summary>
		public RescueTeamInstance CreateRescueTeamInstance()
		{
			RescueTeamInstance rescueTeamInstance = new RescueTeamInstance(DateTime.UtcNow);
			rescueTeamInstance.Id = Guid.NewGuid();
			rescueTeamInstance.X = -25 + 4;
			rescueTeamInstance.Y = 27;
			rescueTeamInstance.PlacedInMap = true;
			rescueTeamInstance.ArchetypeID = "RescueTeam";
			rescueTeamInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;

			return rescueTeamInstance;
		}

		/// <summary>
		/// Builds an operative, placed headquarters at (-14, 26) with a fresh Guid; like the rescue
		/// team factory, it returns the instance without storing it.
		/// </summary>
		public HeadquartersInstance CreateHeadquartersInstance()
		{
			HeadquartersInstance headquartersInstance = new HeadquartersInstance();
			headquartersInstance.Id = Guid.NewGuid();
			headquartersInstance.X = -14;
			headquartersInstance.Y = 26;
			headquartersInstance.PlacedInMap = true;
			headquartersInstance.ArchetypeID = "Headquarters";
			headquartersInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;

			return headquartersInstance;
		}
		
		/// <summary>
		/// Registers an instance in the master table and in whichever derived tables its runtime
		/// type calls for. OnDeserialized also uses this method to rebuild those tables from
		/// Instances.
		/// </summary>
		public void AddInstance(ArchetypeInstance archetypeInstance)
		{
			Archetype archetype = archetypeInstance.Archetype;
			// An instance whose Archetype resolves to null is dropped with no change, except
			// BreedInstance, InvestigationInstance and CropInstance, which are accepted without
			// one.
			if( archetype==null && archetypeInstance is BreedInstance==false && archetypeInstance is InvestigationInstance==false && archetypeInstance is CropInstance==false)
				return;
			
			ArchetypeInstance repeated = null;
			// An Id already present keeps its stored object; the passed object is not swapped in,
			// yet the building count is still raised and the single references below still point
			// at the passed object.
			if (_instances.TryGetValue(archetypeInstance.Id, out repeated) == false)
				_instances.Add(archetypeInstance.Id, archetypeInstance);
			
			// Only the first matching type test in this chain applies, so each instance lands in
			// at most one by-type dictionary; if one of these types derives from another, the
			// earlier test takes it.
			if( archetypeInstance is HabitatInstance )
			{
				if( HabitatInstances.ContainsKey(archetypeInstance.Id)==false )
					HabitatInstances.Add(archetypeInstance.Id, archetypeInstance as HabitatInstance);
			}
			else if( archetypeInstance is AnimalInstance )
			{
				if( AnimalInstances.ContainsKey(archetypeInstance.Id)==false )
					AnimalInstances.Add(archetypeInstance.Id, archetypeInstance as AnimalInstance);
			}
			else if( archetypeInstance is DecorationInstance )
			{
				if( DecorationInstances.ContainsKey(archetypeInstance.Id)==false )
					DecorationInstances.Add(archetypeInstance.Id, archetypeInstance as DecorationInstance);
			}
			else if( archetypeInstance is CropInstance )
			{
				if( CropInstances.ContainsKey(archetypeInstance.Id)==false )
					CropInstances.Add(archetypeInstance.Id, archetypeInstance as CropInstance);
			}
			else if( archetypeInstance is InvestigationInstance )
			{
				if( InvestigationInstances.ContainsKey(archetypeInstance.Id)==false )
					InvestigationInstances.Add(archetypeInstance.Id, archetypeInstance as InvestigationInstance);
			}
			else if( archetypeInstance is BreedInstance )
			{
				if( BreedInstances.ContainsKey(archetypeInstance.Id)==false )
					BreedInstances.Add(archetypeInstance.Id, archetypeInstance as BreedInstance);
			}
			else if( archetypeInstance is MissionInstance )
			{
				if( MissionInstances.ContainsKey(archetypeInstance.Id)==false )
					MissionInstances.Add(archetypeInstance.Id, archetypeInstance as MissionInstance);
			}
			else if( archetypeInstance is ShopInstance )
			{
				if( ShopInstances.ContainsKey(archetypeInstance.Id)==false )
					ShopInstances.Add(archetypeInstance.Id, archetypeInstance as ShopInstance);
			}
			else if( archetypeInstance is WonderInstance )
			{
				if( WonderInstances.ContainsKey(archetypeInstance.Id)==false )
					WonderInstances.Add(archetypeInstance.Id, archetypeInstance as WonderInstance);
			}

			// The count rises on every call with a building archetype, even when the Id was
			// already stored, which is why OnDeserialized clears the counts before replaying. For
			// example, two stored instances of one building archetype give a count of 2 after the
			// rebuild.
			if( archetype is BuildingArchetype )
			{
				int num;
				if( NumBuildingInstancesByArchetypeId.TryGetValue(archetype.Id, out num) )
				{
					NumBuildingInstancesByArchetypeId[archetype.Id] = num+1;
				}
				else
				{
					NumBuildingInstancesByArchetypeId.Add(archetype.Id, 1);
				}
			}
			
			// Only GeneticReserve, BreedingCenter, Wonder, MailOffice and OfferInstance are set
			// here, each pointing at the latest instance of its type passed in; RescueTeam,
			// Headquarters and CurrentRescueMission are not touched.
			if( archetypeInstance is GeneticReserveInstance )
			{
				this.GeneticReserve = archetypeInstance as GeneticReserveInstance;
			}
			else if( archetypeInstance is BreedingCenterInstance )
			{
				this.BreedingCenter = archetypeInstance as BreedingCenterInstance;
			}
			else if( archetypeInstance is WonderInstance )
			{
				this.Wonder = archetypeInstance as WonderInstance;
			}
			else if( archetypeInstance is MailOfficeInstance )
			{
				this.MailOffice = archetypeInstance as MailOfficeInstance;
			}
			else if( archetypeInstance is OfferInstance )
			{
				this.OfferInstance = archetypeInstance as OfferInstance;
			}
		}

		/// <summary>
		/// The archetype must be non-null, since its Id is read and passed to the string overload.
		/// </summary>
		public bool HaveArchetype(Archetype archetype)
		{
			return HaveArchetype(archetype.Id);
		}

		/// <summary>
		/// Returns true if any placed instance uses the id, then checks the bought upgrades, then
		/// the inventory. The instance and upgrade comparisons are ordinal and case-sensitive.
		/// </summary>
		public bool HaveArchetype(string id)
		{
			foreach(ArchetypeInstance instance in _instances.Values)
			{
				if (string.Equals(id, instance.ArchetypeID))
				{
					return true;
				}
			}
			for (int i = 0; i < BoughtUpgrades.Count; ++i)
			{
				if (BoughtUpgrades[i] == id)
				{
					return true;
				}
			}
			return HaveArchetypeInInventory(id);
		}

		public bool HaveArchetypeInInventory(Archetype archetype)
		{
			return HaveArchetypeInInventory(archetype.Id);
		}
		
		/// <summary>
		/// Checks the inventory's stored instances by ArchetypeID, then the DecorationItems keys;
		/// _zooInventory must be non-null, which its field initializer provides unless null is
		/// assigned through ZooInventory.
		/// </summary>
		public bool HaveArchetypeInInventory(string id)
		{
			foreach(ArchetypeInstance instance in _zooInventory.Instances.Values)
			{
				if (string.Equals(id, instance.ArchetypeID))
				{
					return true;
				}
			}
			if (_zooInventory.DecorationItems.ContainsKey(id))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Merges a batch of packed road values into existingRoads in place, matching entries on
		/// the low 16 bits. A value with bit 31 clear overwrites an entry with the same key, or is
		/// appended if there is none. A value with bit 31 set deletes the first entry with that key
		/// and is dropped if none matches. Example: with an existing entry 65541 (key 5), the value
		/// 131077 (key 5) replaces it, while 131077 | int.MinValue removes it.
		/// </summary>
		public static void ApplyRoadsValidate(List<int> existingRoads, List<int> toValidate)
		{
			foreach (int v in toValidate)
			{
				bool repeated = false;
				
				// The mask drops bit 31 as well as bits 16 to 30, so a removal request still
				// matches the entry it targets.
				int x1 = v & 0xffff;

				for (int i = 0; i < existingRoads.Count; i++)
				{
					int a = existingRoads[i];
					int x2 = a & 0xffff;

					if( x2==x1 ) 
					{
						if( (v & int.MinValue)!=0 )	// Removing
						{
							existingRoads.RemoveAt(i);
						}
						else
						{
							repeated = true;
							existingRoads[i] = v;
						}
						// Only the first entry with a matching key is handled, and breaking here
						// also stops the loop right after RemoveAt shifts the list.
						break;
					}
				}

				// Removal requests are never appended.
				if( repeated == false && (v & int.MinValue)==0 )
				{
					existingRoads.Add(v);
				}
			}
		}

		/// <summary>
		/// Undoes AddInstance for the master table, the one by-type dictionary the instance's type
		/// selects, and the building count; single references such as GeneticReserve or Wonder are
		/// left pointing at the removed object.
		/// </summary>
		public void RemoveInstance(ArchetypeInstance archetypeInstance)
		{
			ArchetypeInstance val = null;
			// A missing Id is tolerated, since each step checks before removing.
			if (_instances.TryGetValue(archetypeInstance.Id, out val))
			{
				_instances.Remove(archetypeInstance.Id);
			}
			
			if( archetypeInstance is HabitatInstance && HabitatInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				HabitatInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is AnimalInstance && AnimalInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				AnimalInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is DecorationInstance && DecorationInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				DecorationInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is CropInstance && CropInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				CropInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is InvestigationInstance && InvestigationInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				InvestigationInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is BreedInstance && BreedInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				BreedInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is MissionInstance && MissionInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				MissionInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is ShopInstance && ShopInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				ShopInstances.Remove(archetypeInstance.Id);
			}
			else if( archetypeInstance is WonderInstance && WonderInstances.ContainsKey(archetypeInstance.Id)==true )
			{
				WonderInstances.Remove(archetypeInstance.Id);
			}

			Archetype archetype = archetypeInstance.Archetype;
			// The count is lowered by one on every call with a building archetype, even when the
			// instance was not in Instances; it has no floor, and its key stays in the map at 0.
			if( archetype is BuildingArchetype )
			{
				int num;
				if( NumBuildingInstancesByArchetypeId.TryGetValue(archetype.Id, out num) )
				{
					NumBuildingInstancesByArchetypeId[archetype.Id] = num-1;
				}
			}
		}

		/// <summary>
		/// Tests overlap between an inclusive tile area and a building's footprint, which runs from
		/// (X, Y) to (X + Width - 1, Y + Height - 1) using the archetype's size. The building's
		/// Archetype must be a PlaceableArchetype, or reading its Width throws. Example: a building
		/// at (2, 3) with size 2 by 3 covers (2, 3) to (3, 5).
		/// </summary>
		public static bool AreaContainsBuilding(Vector2 areaStart, Vector2 areaEnd, ArchetypeInstance building)
		{
			PlaceableArchetype buildingArchetype = building.Archetype as PlaceableArchetype;
			Vector2 buildingStart = new Vector2(building.X, building.Y);
			Vector2 buildingEnd = new Vector2(building.X + buildingArchetype.Width - 1, building.Y + buildingArchetype.Height - 1);
			// The first four calls test the building's corners against the area and the last four
			// test the area's corners against the building, so one rectangle lying wholly inside
			// the other is still caught.
			if (AreaContainsTile(areaStart, areaEnd, buildingStart) ||
				AreaContainsTile(areaStart, areaEnd, buildingEnd) ||
				AreaContainsTile(areaStart, areaEnd, new Vector2(buildingStart.x, buildingEnd.y)) ||
				AreaContainsTile(areaStart, areaEnd, new Vector2(buildingEnd.x, buildingStart.y)) ||
			
				AreaContainsTile(buildingStart, buildingEnd, areaStart) ||
				AreaContainsTile(buildingStart, buildingEnd, areaEnd) ||
				AreaContainsTile(buildingStart, buildingEnd, new Vector2(areaStart.x, areaEnd.y)) ||
				AreaContainsTile(buildingStart, buildingEnd, new Vector2(areaEnd.x, areaStart.y)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// All four bounds are inclusive, and areaStart must be the lower corner on both axes. With
		/// areaStart (0, 0) and areaEnd (3, 3), tiles (0, 0) and (3, 3) are inside and (4, 0) is
		/// not; a reversed area contains no tile.
		/// </summary>
		public static bool AreaContainsTile(Vector2 areaStart, Vector2 areaEnd, Vector2 tile)
		{
			if (areaStart.x <= tile.x &&
				areaEnd.x >= tile.x &&
				areaStart.y <= tile.y &&
				areaEnd.y >= tile.y)
					return true;
			return false;
		}

		/// <summary>
		/// Records an upgrade once and tells the MissionManager only on that first addition; for an
		/// id already bought it returns false and sends nothing.
		/// </summary>
		public bool AddBoughtUpgrade(string archetypeID)
		{
			if (!BoughtUpgrades.Contains(archetypeID))
			{
				BoughtUpgrades.Add(archetypeID);
				Singleton<BoardBehaviour>.Instance.MissionManager.BoughtUpgrade(archetypeID);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Brings mission stats up to the buildings actually on the board. It counts instances per
		/// archetype as it iterates and asks the MissionManager to record one more deployment or
		/// completion whenever the stat lags the running count.
		/// </summary>
		public void CheckStats()
		{
			Debug.Log("CHecking stats ...");
			Dictionary<string,int> ReadyToDeployBuildingHolderStats = new Dictionary<string, int>();
			Dictionary<string,int> OperativeBuildingStats = new Dictionary<string, int>();
			// Stats come from the MissionManager's ZooStats, not from this board's ZooStats
			// property.
			ZooStats zooStats = Singleton<BoardBehaviour>.Instance.MissionManager.ZooStats;
			foreach (ArchetypeInstance instance in _instances.Values) {
				// Habitats, the wonder, mail office, genetic reserve, decorations, rescue team and
				// headquarters are skipped, and so is anything that is not a BuildingInstance.
				if (instance is BuildingInstance &&
				    !(instance is HabitatInstance) &&
				    !(instance is WonderInstance) &&
				    !(instance is MailOfficeInstance) &&
				    !(instance is GeneticReserveInstance) &&
				    !(instance is DecorationInstance)&&
				    !(instance is RescueTeamInstance) &&
				    !(instance is HeadquartersInstance)) {
					BuildingInstance building = instance as BuildingInstance;
					if (building.ConstructionState == BuildingInstance.eConstructionState.Operative) {
						if (!OperativeBuildingStats.ContainsKey(building.ArchetypeID)) {
							OperativeBuildingStats[building.ArchetypeID] = 1;
						} else {
							OperativeBuildingStats[building.ArchetypeID]++;
						}
						// With a stored BuildingsDeployed value of 1 and three operative instances
						// of one archetype, the first instance gives a count of 1, which is not
						// above 1, so nothing is sent. The second gives 2 and triggers
						// BuildingDeployed, and the third compares the stat, read again, against
						// 3.
						if (zooStats.GetSpecificStat(ZooStats.eStat.BuildingsDeployed,building.ArchetypeID) < OperativeBuildingStats[building.ArchetypeID]) {
							Debug.Log("Updating Operative Building Stats"+building.ArchetypeID);
							Singleton<BoardBehaviour>.Instance.MissionManager.BuildingDeployed(building.ArchetypeID);
						}
					} else if (building.ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy) {
						if (!ReadyToDeployBuildingHolderStats.ContainsKey(building.ArchetypeID)) {
							ReadyToDeployBuildingHolderStats[building.ArchetypeID] = 1;
						} else {
							ReadyToDeployBuildingHolderStats[building.ArchetypeID]++;
						}
						// The same catch-up applies to ReadyToDeploy buildings against
						// BuildingsCompleted, reported through BuildingCompleted.
						if (zooStats.GetSpecificStat(ZooStats.eStat.BuildingsCompleted, building.ArchetypeID) < ReadyToDeployBuildingHolderStats[building.ArchetypeID]) {
							Debug.Log("Updating ReadyToDeployBuilding Stats"+building.ArchetypeID);
							Singleton<BoardBehaviour>.Instance.MissionManager.BuildingCompleted(building.ArchetypeID);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Every decoration is reset before any habitat rebuilds, so no habitat's rebuild runs
		/// ahead of that reset; each habitat receives this board and the archetype map to find its
		/// adjacent decorations.
		/// </summary>
		public void RebuildHabitatDecorationsAdjacency(Dictionary<string, DecorationArchetype> decorationArchetypes)
		{
			foreach (DecorationInstance decoInstance in DecorationInstances.Values) {
				decoInstance.ClearHabitatsImproved();
			}
			foreach (HabitatInstance habitatInstance in HabitatInstances.Values) {
				habitatInstance.RebuildHabitatDecorationsAdjacency(this, decorationArchetypes);
			}
		}
		
		/// <summary>
		/// Looks for the exact upgrade id formed from the habitat type name, an underscore,
		/// GameConstants.AnimalCapStr and the suffix 2; an id with any other suffix does not match.
		/// </summary>
		public static bool HaveAnimalCapUpgrade(HabitatType habitatType, List<string> boughtUpgrades)
		{
			if (boughtUpgrades.Contains(habitatType.ToString() + "_" + GameConstants.AnimalCapStr + "2"))
				return true;
			return false;
		}

		/// <summary>
		/// Returns the first habitat, in dictionary order, whose first listed animal id belongs to
		/// an AnimalInstance of the given archetype, or null when none does. Habitats whose first
		/// id is Guid.Empty are skipped, and later animals in a habitat are not consulted. Each
		/// habitat scans every animal, so the cost grows with habitats times animals.
		/// </summary>
		public HabitatInstance GetHabitatByAnimalArchetype(AnimalArchetype archetype)
		{
			foreach (var habitatKV in _habitatInstances) {
				Guid guid = habitatKV.Value.ListAnimalIdsFirst;
				if (guid!=Guid.Empty) {
					foreach (var animalKV in _animalInstances) {
						if (guid == animalKV.Value.Id && animalKV.Value.ArchetypeID == archetype.Id) {
							return habitatKV.Value;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The serializer calls this after filling the object, so the JsonIgnore lookup tables are
		/// rebuilt from the deserialized Instances.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		protected void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			// Counts are cleared first because AddInstance increments them; the by-type
			// dictionaries need no clearing, since AddInstance skips Ids they already hold.
			_NumBuildingInstancesByArchetypeId.Clear();
			foreach(ArchetypeInstance archetypeInstance in _instances.Values)
			{
				// Every entry is already in _instances, so AddInstance only fills the derived
				// tables, counts and single references. An entry with a null Archetype that is not
				// a breed, investigation or crop instance stays in Instances but reaches no
				// derived table.
				AddInstance(archetypeInstance);
			}
		}

		#region PRIVATE_PARAMS
		
		[NonSerialized]
		[SerializeField]
		private RoadType _roadType;

		private ZooInventory _zooInventory = new ZooInventory();
		
		private int _version = 0;
		
		[NonSerialized]
		[SerializeField]
		private Game.Docs.Shared.Archetypes.BiomaType _biomaType = Game.Docs.Shared.Archetypes.BiomaType.Savannah;
	
		[NonSerialized]
		[SerializeField]
		private string _zooName = string.Empty;
		
		
		[NonSerialized]
		[SerializeField]
		private RegionMap _regionMap = new RegionMap();

		/// <summary>
		/// Overwritten by the constructor with GameConstants.k_BoardSize.
		/// </summary>
		[NonSerialized]
		[SerializeField]
		private int _width = 16;
		[NonSerialized]
		[SerializeField]
		private int _height = 16;
		
		[NonSerialized]
		[SerializeField]
		private List<ArchetypeInstance> _instanceListHelper = new List<ArchetypeInstance>();

		[NonSerialized]
		[SerializeField]
		private Dictionary<Guid, ArchetypeInstance> _instances = new Dictionary<Guid, ArchetypeInstance>(new Framework.Utils.GUID());

		[NonSerialized]
		[SerializeField]
		private Dictionary<Guid, HabitatInstance> _habitatInstances = new Dictionary<Guid, HabitatInstance>(new Framework.Utils.GUID());
		[NonSerialized]
		[SerializeField]
		private Dictionary<Guid, AnimalInstance> _animalInstances = new Dictionary<Guid, AnimalInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, DecorationInstance> _decorationInstances = new Dictionary<Guid, DecorationInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, CropInstance> _cropInstances = new Dictionary<Guid, CropInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, InvestigationInstance> _investigationInstances = new Dictionary<Guid, InvestigationInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, BreedInstance> _breedInstances = new Dictionary<Guid, BreedInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, MissionInstance> _missionInstances = new Dictionary<Guid, MissionInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, ShopInstance> _shopInstances = new Dictionary<Guid, ShopInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, WonderInstance> _wonderInstances = new Dictionary<Guid, WonderInstance>(new Framework.Utils.GUID());
		
		[NonSerialized]
		[SerializeField]
		private List<int> _roads = new List<int>();
		
		[NonSerialized]
		private List<string> _boughtUpgrades = new List<string>();
		
		[NonSerialized]
		private Dictionary<string, int> _NumBuildingInstancesByArchetypeId = new Dictionary<string, int>();
		
		[NonSerialized]
		private GeneticReserveInstance _geneticReserveInstance;
		
		[NonSerialized]
		private BreedingCenterInstance _breedingCenterInstance;
		
		[NonSerialized]
		private WonderInstance _wonderInstance;
		
		[NonSerialized]
		private MailOfficeInstance _mailOfficeInstance;
		
		[NonSerialized]
		private RescueTeamInstance _rescueTeamInstance;

		[NonSerialized]
		private RescueMissionInstance _currentRescueMission;

		[NonSerialized]
		private HeadquartersInstance _headquartersInstance;
		
		/// <summary>
		/// Starts null; AutoCollectDuration dereferences it without a check, so it must be assigned
		/// first.
		/// </summary>
		[NonSerialized]
		private AutoCollectInfo _autoCollect;
		
		[NonSerialized]
		private Dictionary<string, Game.Docs.Shared.Archetypes.AnimalAdn> _adnInfo;
		
		[NonSerialized]
		private OfferInstance _offerInstance;

		private bool _resetRoads = false;
		#endregion
	}

	/// <summary>
	/// Plain serializable record for one zoo level, made of public fields with no behavior; the
	/// list fields stay null unless whatever loads the record fills them.
	/// </summary>
	[Serializable]
	public class ZooLevelData
	{
		public int Level;
		public int XpNeeded;
		public int MaxDefaultRestaurant;
		public int MaxDefaultCuddlyShops;
		public int MaxDefaultSouvenirShop;
		public int MaxDefaultIceCreamShop;
		public int MaxDefaultBalloonShops;
		public int MaxDefaultTshirtShops;
		public int MaxDefaultHotHouse;
		public List<string> UnlockBuildings;
		public List<string> UnlockBuildingElements;
		public List<string> UnlockDecorations;
		public List<string> UnlockEvents;
		public List<string> UnlockCrop;
		public List<string> UnlockCarerCenter;
		public List<string> UnlockInvestigationTree;
		public int Coins;
		public int Tickets;
		public int Food;
		public float YieldPerSecZooGateBase;
		public int MaintenanceSatisfactionCap;
		public int SecuritySatisfactionCap;
		public int ShopSatisfactionCap;
		public int EntertainmentSatifactionCap;
		public int AnimalFeedSatisfactionCap;
		public float YieldPerSecMaintenanceSatisfactionCap;
		public float YieldPerSecSecuritySatisfactionCap;
		public float YieldPerSecShopSatisfactionCap;
		public float YieldPerSecEntertainmentSatifactionCap;
		public float YieldPerSecAnimalFeedSatisfactionCap;
	}

	/// <summary>
	/// Plain serializable record for one wonder level, with the amounts as public int fields and
	/// the bundle and asset names as strings.
	/// </summary>
	[Serializable]
	public class WonderLevelData
	{
        public int Level;
        public int RepopulationPointsRequired;
        public int Coins;
        public int Tickets;
        public int Food;
        public string BundleName;
        public string AssetName;
	}
}
