/*
 * Holds every archetype definition in one serialized, id-keyed dictionary and builds typed lookup
 * tables from it. Only _archetypes is persisted. The per-kind dictionaries, the building-element
 * grouping and the rescue team are non-serialized and JSON-ignored, so OnDeserialized rebuilds
 * them by passing each stored archetype through AddArchetype. AddArchetype is also how archetypes
 * are added at runtime, which keeps the master dictionary and the typed indexes in step. Lookups
 * by id return null for unknown ids, and GetUnlockedArchetypes filters by an exact unlock level
 * and by the player's bioma.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Framework.Containers;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;

namespace Game.Docs.Shared
{
	[Serializable]
	public class ArchetypeDatabase : Document
	{
        /// <summary>
        /// Ids of the special buildings that screens look up by name.
        /// </summary>
        public enum eBuilding
        {
            SecurityCenter,
            MaintenanceCenter,
            Hothouse
        }

        [Newtonsoft.Json.JsonIgnore]
        public static ArchetypeDatabase ArchetypeDB = null;

		/// <summary>
		/// This is the only archetype store that is saved; every typed dictionary below is derived
		/// from it. An entry placed only in a typed dictionary is therefore lost on the next save
		/// and load.
		/// </summary>
		[SerializeField]
		private SerializableDictionary<string, Archetype> _archetypes = new SerializableDictionary<string, Archetype>();
        public SerializableDictionary<string, Archetype> Archetypes
        {
            get { return _archetypes; }
            set { _archetypes = value; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public List<Archetype> ArchetypesHelper = new List<Archetype>();

        /// <summary>
        /// Typed index of habitat archetypes, keyed by archetype Id. Like the other non-serialized
        /// dictionaries below, it is filled only through AddArchetype.
        /// </summary>
        [NonSerialized]
		private SerializableDictionary<string, HabitatArchetype> _habitats = new SerializableDictionary<string, HabitatArchetype>();
        [Newtonsoft.Json.JsonIgnore]
		public SerializableDictionary<string, HabitatArchetype> Habitats
		{
			get { return _habitats; }
			set { _habitats = value; }
		}
        
        [NonSerialized]
        private SerializableDictionary<string, DecorationArchetype> _decorations = new SerializableDictionary<string, DecorationArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, DecorationArchetype> Decorations
        {
            get { return _decorations; }
            set { _decorations = value; }
        }
        
        [NonSerialized]
        private SerializableDictionary<string, BuildingArchetype> _buildings = new SerializableDictionary<string, BuildingArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, BuildingArchetype> Buildings
        {
            get { return _buildings; }
            set { _buildings = value; }
        }
        
        [NonSerialized]
        private SerializableDictionary<string, ObstacleArchetype> _obstacles = new SerializableDictionary<string, ObstacleArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, ObstacleArchetype> Obstacles
        {
            get { return _obstacles; }
            set { _obstacles = value; }
        }
        
        [NonSerialized]
        private SerializableDictionary<string, AnimalArchetype> _animals = new SerializableDictionary<string, AnimalArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, AnimalArchetype> Animals
        {
            get { return _animals; }
            set { _animals = value; }
        }
        
        [NonSerialized]
        private SerializableDictionary<string, CharacterArchetype> _characters = new SerializableDictionary<string, CharacterArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, CharacterArchetype> Characters
        {
            get { return _characters; }
            set { _characters = value; }
        }
        
        [NonSerialized]
        private SerializableDictionary<string, CropsArchetype> _crops = new SerializableDictionary<string, CropsArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, CropsArchetype> Crops
        {
            get { return _crops; }
            set { _crops = value; }
        }

        [NonSerialized]
        private SerializableDictionary<string, InvestigationArchetype> _investigations = new SerializableDictionary<string, InvestigationArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, InvestigationArchetype> Investigations
        {
            get { return _investigations; }
            set { _investigations = value; }
        }

        [NonSerialized]
        private SerializableDictionary<string, ExpansionArchetype> _expansions = new SerializableDictionary<string, ExpansionArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, ExpansionArchetype> Expansions
        {
            get { return _expansions; }
            set { _expansions = value; }
        }

        [NonSerialized]
        private SerializableDictionary<string, BuildingElementArchetype> _buildingElements = new SerializableDictionary<string, BuildingElementArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, BuildingElementArchetype> BuildingElements
        {
            get { return _buildingElements; }
            set { _buildingElements = value; }
        }

        [NonSerialized]
        private SerializableDictionary<string, UpgradeArchetype> _upgrades = new SerializableDictionary<string, UpgradeArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, UpgradeArchetype> Upgrades
        {
            get { return _upgrades; }
            set { _upgrades = value; }
        }

        [NonSerialized] 
        private SerializableDictionary<string, EventArchetype> _events = new SerializableDictionary<string, EventArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, EventArchetype> Events
        {
            get { return _events; }
            set { _events = value; }
        }
        
        [NonSerialized] 
        private SerializableDictionary<string, MissionArchetype> _missions = new SerializableDictionary<string, MissionArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, MissionArchetype> Missions
        {
            get { return _missions; }
            set { _missions = value; }
        }
        
        [NonSerialized] 
        private SerializableDictionary<string, OfferArchetype> _offers = new SerializableDictionary<string, OfferArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, OfferArchetype> Offers
        {
            get { return _offers; }
            set { _offers = value; }
        }
        
        [NonSerialized]
        private SerializableDictionary<string, RescueMissionArchetype> _rescueMissions = new SerializableDictionary<string, RescueMissionArchetype>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, RescueMissionArchetype> RescueMissions
        {
            get { return _rescueMissions; }
            set { _rescueMissions = value; }
        }
        
        /// <summary>
        /// Holds one rescue team rather than a dictionary. Each RescueTeamArchetype passed to
        /// AddArchetype replaces the previous one, so the last one added wins.
        /// </summary>
        [NonSerialized] 
        private RescueTeamArchetype _rescueTeam = new RescueTeamArchetype();
        [Newtonsoft.Json.JsonIgnore]
        public RescueTeamArchetype RescueTeam
        {
            get { return _rescueTeam; }
            set { _rescueTeam = value; }
        }

        /// <summary>
        /// Groups building elements, including investigations, by the value of their Building
        /// property. Each list keeps the order in which AddArchetype received its elements.
        /// </summary>
        [NonSerialized] 
        private SerializableDictionary<string, List<BuildingElementArchetype>> _buildingElementsByBuilding = new SerializableDictionary<string, List<BuildingElementArchetype>>();
        [Newtonsoft.Json.JsonIgnore]
        public SerializableDictionary<string, List<BuildingElementArchetype>> BuildingElementsByBuilding
        {
            get { return _buildingElementsByBuilding; }
            set { _buildingElementsByBuilding = value; }
        }

        /// <summary>
        /// Checks the master dictionary first, so an unknown id yields null instead of a
        /// missing-key error. The typed getters below follow the same pattern on their own index.
        /// </summary>
        public Archetype GetArchetype(string archetypeID)
		{
			if (_archetypes.ContainsKey(archetypeID))
			{
				return _archetypes[archetypeID];
			}
			return null;
		}

        /// <summary>
        /// Non-animal archetypes always pass the bioma filter. An animal passes only when its bioma
        /// is the player's own (exactly one compatible bioma, matching the user's) or common (as
        /// many compatible biomas as GameConstants.NumBiomas). An animal whose single bioma differs
        /// from the player's is left out. So is one compatible with two or more, but not all,
        /// biomas.
        /// </summary>
        public List<Archetype> GetUnlockedArchetypes(int _currentLevel)
        {
            List<Archetype> lstToReturn = new List<Archetype>();
            foreach (KeyValuePair<string, Archetype> kvp in _archetypes)
            {
                // The unlock level must match exactly: an archetype unlocked at level 3 is
                // returned only for _currentLevel 3. A caller wanting everything up to a level
                // must query each level.
                if (kvp.Value.UnlockAtZooLvl == _currentLevel)
                {
                    // IsOwnBioma fetches the GameUser document on every read, so this runs once
                    // per animal at the requested level.
                    if (((kvp.Value is AnimalArchetype && ((AnimalArchetype)kvp.Value).IsOwnBioma) || (kvp.Value is AnimalArchetype && ((AnimalArchetype)kvp.Value).IsCommonBioma)) || !(kvp.Value is AnimalArchetype))
                    {
                        lstToReturn.Add(kvp.Value);
                    }
                }
            }
            return lstToReturn;
        }

		/// <summary>
		/// Searches only the animal index, so it returns null both for unknown ids and for ids that
		/// belong to another kind of archetype.
		/// </summary>
		public AnimalArchetype GetAnimalArchetype(string archetypeID)
		{
			if (_animals.ContainsKey(archetypeID))
			{
				return _animals[archetypeID];
			}
			return null;
		}

        public CropsArchetype GetCropArchetype(string archetypeID)
        {
            if (_crops.ContainsKey(archetypeID))
            {
                return _crops[archetypeID];
            }
            return null;
        }

        /// <summary>
        /// Investigations are also stored in the building-element index, but this getter reads only
        /// _investigations.
        /// </summary>
        public InvestigationArchetype GetInvestigationArchetype(string archetypeID)
        {
            if (_investigations.ContainsKey(archetypeID))
            {
                return _investigations[archetypeID];
            }
            return null;
        }

        public void AddArchetype(string Id, Archetype archetype)
        {
            Archetype archetypeToFind = null; 
            // Skipping an id that is already present lets OnDeserialized feed stored entries back
            // through this method without touching the master dictionary. The typed indexes below
            // have no such check.
            if (!_archetypes.TryGetValue(archetype.Id, out archetypeToFind))
            {
                _archetypes.Add(archetype.Id, archetype);
            }
            // Matching uses exact type equality, not inheritance, so a subclass of any listed type
            // falls through to the exception at the end.
            Type myArchetype = archetype.GetType();
            if (myArchetype == typeof (HabitatArchetype))
            {
                _habitats.Add(archetype.Id, (HabitatArchetype) archetype);
            } else if (myArchetype == typeof (DecorationArchetype))
            {
                _decorations.Add(archetype.Id, (DecorationArchetype) archetype);
            } else if (myArchetype == typeof (BuildingArchetype))
            {
                _buildings.Add(archetype.Id, (BuildingArchetype) archetype);
            } 
            else if (myArchetype == typeof (ObstacleArchetype))
            {
                _obstacles.Add(archetype.Id, (ObstacleArchetype) archetype);
            }
            else if(myArchetype == typeof(AnimalArchetype))
            {
                _animals.Add(archetype.Id, (AnimalArchetype)archetype);
            }
            else if (myArchetype == typeof(CharacterArchetype))
            {
                _characters.Add(archetype.Id, (CharacterArchetype)archetype);
            }  else if (myArchetype == typeof(CropsArchetype))
            {
                _crops.Add(archetype.Id, (CropsArchetype)archetype);
            } else if(myArchetype == typeof(OfferArchetype))
            {
                _offers.Add(archetype.Id, (OfferArchetype)archetype);
            } else if (myArchetype == typeof(ExpansionArchetype))
            {
                _expansions.Add(archetype.Id, (ExpansionArchetype)archetype);
            } else if (myArchetype == typeof(BuildingElementArchetype) || myArchetype == typeof (InvestigationArchetype))
            {
                _buildingElements.Add(archetype.Id, (BuildingElementArchetype)archetype);
                if (myArchetype == typeof(InvestigationArchetype))
                {
                    _investigations.Add(archetype.Id, (InvestigationArchetype) archetype);
                }
                List<BuildingElementArchetype> lstBuildingElements = new List<BuildingElementArchetype>();
                // Appends to the building's existing list, or creates the list the first time that
                // building is seen. For example, two elements whose Building is "X" end up in one
                // list of two.
                if (_buildingElementsByBuilding.TryGetValue(((BuildingElementArchetype)archetype).Building, out lstBuildingElements))
                {
                    lstBuildingElements.Add(archetype as BuildingElementArchetype);
                }
                else
                {
                    lstBuildingElements = new List<BuildingElementArchetype>();
                    lstBuildingElements.Add(archetype as BuildingElementArchetype);
                    _buildingElementsByBuilding.Add(((BuildingElementArchetype) archetype).Building, lstBuildingElements);
                }
            } else if (myArchetype == typeof (UpgradeArchetype))
            {
                _upgrades.Add(archetype.Id, (UpgradeArchetype) archetype);
            } else if (myArchetype == typeof (EventArchetype))
            {
                _events.Add(archetype.Id, (EventArchetype) archetype);
            } else if (myArchetype == typeof (MissionArchetype))
            {
                _missions.Add(archetype.Id, (MissionArchetype) archetype);
            } else if (myArchetype == typeof (RescueMissionArchetype))
            {
                _rescueMissions.Add(archetype.Id, (RescueMissionArchetype) archetype);
            } else if (myArchetype == typeof(RescueTeamArchetype))
            {
                _rescueTeam = (RescueTeamArchetype) archetype;
            }
            else
            {
                // This point is reached after the archetype has already been added to the master
                // dictionary, so an unknown type still leaves its entry there.
                throw new Exception("Unknown archetype " + myArchetype + "!");
            }
        }

        /// <summary>
        /// Returns a flat array built from the master dictionary's values, so the typed indexes add
        /// nothing extra.
        /// </summary>
        public override object[] GetElements()
        {
            return Archetypes.Values.ToArray<Archetype>();
        }

        /// <summary>
        /// Runs after deserialization for serializers that honor OnDeserializedAttribute, and
        /// rebuilds every derived index. Enumerating _archetypes.Values while calling AddArchetype
        /// works only while each entry's key equals its Id. In that case the existing-id check
        /// skips the add, and the dictionary is not modified mid-enumeration.
        /// </summary>
        [OnDeserialized()]
        protected void OnDeserialized(StreamingContext context)
        {
            foreach (Archetype archetype in _archetypes.Values)
            {
                AddArchetype(archetype.Id, archetype);
            }
        }
    }
}
