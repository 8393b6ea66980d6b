/*
 * Packages the edits made in the board's editing mode for the server. The constructor reduces
 * moved, stored, taken-out and freed instances to position records of id and coordinates. For most
 * of these it also keeps the full instances in JsonIgnore fields, so they stay reachable in memory
 * but are left out of the JSON payload. Habitats and animal-to-habitat maps are sent as given, and
 * the road type is read from the board during construction.
 */
using System.Collections.Generic;
using Framework.Containers;
using Game.Network.CommandData;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
    /// <summary>
    /// Class with all the information expected by the server to update the edition mode.
    /// </summary>
    public class UpdateEditionModeTaskSendInfo
    {
        /// <summary>
        /// Not a constructor argument; it is taken from the board's current road type.
        /// </summary>
        public RoadType _roadType;

        public List<MapItemPosition> _archetypeInstances = new List<MapItemPosition>();
        /// <summary>
        /// JsonIgnore keeps the full instances out of the payload, so only the position records
        /// above are sent.
        /// </summary>
        [JsonIgnore]
        public List<ArchetypeInstance> _archetypeInstancesCopy = new List<ArchetypeInstance>();
        public List<int> _tiles = new List<int>();
        public List<MapItemPosition> _elementsToInventory = new List<MapItemPosition>();
        [JsonIgnore]
        public List<ArchetypeInstance> _elementsToInventoryCopy = new List<ArchetypeInstance>();
        public List<MapItemPosition> _elementsFromInventory = new List<MapItemPosition>();
        [JsonIgnore]
        public List<ArchetypeInstance> _elementsFromInventoryCopy = new List<ArchetypeInstance>();
        /// <summary>
        /// Habitats, unlike the moved items, are sent as full instances rather than position
        /// records.
        /// </summary>
        public List<ArchetypeInstance> _createdHabitats = new List<ArchetypeInstance>();
        public List<ArchetypeInstance> _deletedHabitats = new List<ArchetypeInstance>();
        /// <summary>
        /// The constructor replaces these empty initial dictionaries with new ones built from the
        /// caller's.
        /// </summary>
        public SerializableDictionary<System.Guid, System.Guid> _animalsAddedToHabitats = new SerializableDictionary<System.Guid, System.Guid>();
        public SerializableDictionary<System.Guid, System.Guid> _animalsRemovedFromHabitats = new SerializableDictionary<System.Guid, System.Guid>();
        public List<MapItemPosition> _animalsSetFree = new List<MapItemPosition>();
        [JsonIgnore]
        public List<ArchetypeInstance> _animalsSetFreeCopy = new List<ArchetypeInstance>();
        /// <summary>
        /// Unlike the other collections this one has no initializer, so it is null after the
        /// parameterless constructor.
        /// </summary>
        public SerializableDictionary<System.Guid, List<System.Guid>> _decorationsInprovingHabitats;
        public List<MapItemPosition> _decorationsFromInventory = new List<MapItemPosition>();
        

        public UpdateEditionModeTaskSendInfo()
        {
        }

        /// <summary>
        /// The list arguments must not be null, because each one is either passed to a List copy
        /// constructor or enumerated.
        /// </summary>
        public UpdateEditionModeTaskSendInfo(List<ArchetypeInstance> archetypeInstances,
                                             List<int> tiles,
                                             List<ArchetypeInstance> elementsToInventory,
                                             List<ArchetypeInstance> elementsFromInventory,
                                             List<ArchetypeInstance> createdHabitats,
                                             List<ArchetypeInstance> deletedHabitats,
                                             SerializableDictionary<System.Guid, System.Guid> animalsAddedToHabitats,
                                             SerializableDictionary<System.Guid, System.Guid> animalsRemovedFromHabitats,
                                             List<ArchetypeInstance> animalsSetFree,
                                             SerializableDictionary<System.Guid, List<System.Guid>> decorationsInprovingHabitats,
                                             List<ArchetypeInstance> decorationsFromInventory
            )
        {
            // A shallow copy: a new list holding the same instance objects. Changes to the
            // caller's list do not affect it, but changes to an instance do.
            this._archetypeInstancesCopy = new List<ArchetypeInstance>(archetypeInstances);
            foreach (ArchetypeInstance instance in archetypeInstances)
            {
                // The fourth position field is left empty here; only decorations fill it, with the
                // archetype ID.
                _archetypeInstances.Add(new MapItemPosition(instance.Id.ToString(), instance.X, instance.Y,string.Empty));
            }

            this._tiles = new List<int>(tiles);

            this._elementsToInventoryCopy = new List<ArchetypeInstance>(elementsToInventory);
            foreach (ArchetypeInstance instance in elementsToInventory)
            {
                _elementsToInventory.Add(new MapItemPosition(instance.Id.ToString(), instance.X, instance.Y, string.Empty));
            }
            
            this._elementsFromInventoryCopy = new List<ArchetypeInstance>(elementsFromInventory);
            foreach (ArchetypeInstance instance in elementsFromInventory)
            {
                _elementsFromInventory.Add(new MapItemPosition(instance.Id.ToString(), instance.X, instance.Y, string.Empty));
            }

            this._createdHabitats = new List<ArchetypeInstance>(createdHabitats);
            this._deletedHabitats = new List<ArchetypeInstance>(deletedHabitats);            
            this._animalsAddedToHabitats = new SerializableDictionary<System.Guid, System.Guid>(animalsAddedToHabitats);
            this._animalsRemovedFromHabitats = new SerializableDictionary<System.Guid, System.Guid>(animalsRemovedFromHabitats);
            
            this._animalsSetFreeCopy = new List<ArchetypeInstance>(animalsSetFree);
            foreach (ArchetypeInstance instance in animalsSetFree)
            {
                _animalsSetFree.Add(new MapItemPosition(instance.Id.ToString(), instance.X, instance.Y, string.Empty));
            }

            this._decorationsInprovingHabitats = new SerializableDictionary<System.Guid, List<System.Guid>>(decorationsInprovingHabitats);
            // Decorations are also appended to the from-inventory copy list. That list then holds
            // both inventory elements and decorations, while the serialized positions keep the two
            // apart.
            foreach (ArchetypeInstance instance in decorationsFromInventory)
            {
                _decorationsFromInventory.Add(new MapItemPosition(instance.Id.ToString(), instance.X, instance.Y, instance.ArchetypeID));
                _elementsFromInventoryCopy.Add(instance);
            }


            // Reads the static board instance, so the board must be available before this
            // constructor runs.
            _roadType = BoardBehaviour.Instance.CurrentRoadType;
        }
    }
}
