/*
 * Keeps zoo items taken off the board. Non-decoration instances stay whole in _instances, keyed by
 * Guid and mirrored into per-type maps. Decorations collapse into per-archetype counts in
 * DecorationItems. The move methods shift items between this inventory and
 * BoardBehaviour.Instance.ZooBoard, and OnDeserialized rebuilds the JsonIgnore type maps from
 * Instances after loading.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Framework.Utils;
using Framework.IO.DocumentService;

using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Game.Docs.Shared
{
	/// <summary>
	/// Count of one decoration archetype held in inventory; the parameterless constructor sets an
	/// empty id and a zero count.
	/// </summary>
	[Serializable]
	public class DecorationInventoryItem : Document
	{
		private  string _archetypeID;
		private int _count;

		public DecorationInventoryItem(string archetypeId, int count)
        {
			this._archetypeID = archetypeId;
			this._count = count;
        }

		public DecorationInventoryItem()
        {
			this._archetypeID = string.Empty;
			this._count = 0;
		}

		public string ArchetypeID
        {
            get { return _archetypeID; }
            set { _archetypeID = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
	    }
    }

	[Serializable]
	public class ZooInventory : Document
	{
		/// <summary>
		/// Every Guid-keyed map here uses Framework.Utils.GUID as its key comparer.
		/// </summary>
		private Dictionary<Guid, ArchetypeInstance> _instances = new Dictionary<Guid, ArchetypeInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, AnimalInstance> _animalInstances = new Dictionary<Guid, AnimalInstance>(new Framework.Utils.GUID());
		private	Dictionary<Guid, DecorationInstance> _decorationInstances = new Dictionary<Guid, DecorationInstance>(new Framework.Utils.GUID());
		private	Dictionary<Guid, ShopInstance> _shopInstances = new Dictionary<Guid, ShopInstance>(new Framework.Utils.GUID());
		private Dictionary<Guid, BuildingInstance> _buildingInstances = new Dictionary<Guid, BuildingInstance>(new Framework.Utils.GUID());
		private Dictionary<string, DecorationInventoryItem> _decorationItems = new Dictionary<string, DecorationInventoryItem>();

		public	Dictionary<string, DecorationInventoryItem> DecorationItems
        {
			get {
				return _decorationItems;
			}
			set {
				_decorationItems = value;
			}
        }

		public Dictionary<Guid, ArchetypeInstance> Instances
		{
			get { return _instances; }
			set { _instances = value; }
		}

		[JsonIgnore]
		public Dictionary<Guid, AnimalInstance> AnimalInstances
		{
			get { return _animalInstances; }
			set { _animalInstances = value; }
		}

		[JsonIgnore]
		public Dictionary<Guid, BuildingInstance> BuildingInstances
		{
			get { return _buildingInstances; }
			set { _buildingInstances = value; }
		}

		/// <summary>
		/// Checks only Instances and the decoration counts, not the per-type maps.
		/// </summary>
		public bool IsEmpty()
		{
			return (Instances.Count == 0) && (_decorationItems.Count == 0);
		}

		/// <summary>
		/// Returns false when the id is not on the board. A decoration is reduced to a count by
		/// archetype id and loses its instance identity, while other instances keep their Guid. The
		/// board entry is removed after the inventory add.
		/// </summary>
		public bool MoveToInventory(Guid idInstance)
        {
			ZooBoard zooBoard = BoardBehaviour.Instance.ZooBoard;

			ArchetypeInstance instance = null;

			if (zooBoard.Instances.TryGetValue(idInstance, out instance))
			{
				if(instance is DecorationInstance)
                {
					AddDecoration(instance.ArchetypeID);
				}
                else
                {
					AddInstance(instance);
				}

				zooBoard.RemoveInstance(instance);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Finds only instances held in Instances, so decorations cannot return through here. It
		/// adds the same object to the board, drops it from the inventory maps and returns it, or
		/// returns null when absent.
		/// </summary>
		public ArchetypeInstance MoveFromInventory(Guid idInstance)
		{
			ZooBoard zooBoard = BoardBehaviour.Instance.ZooBoard;

			ArchetypeInstance instance = null;

			if (Instances.TryGetValue(idInstance, out instance))
			{
				zooBoard.AddInstance(instance);
				RemoveInstance(instance);
				return instance;
			}

			return null;
		}

		/// <summary>
		/// Does nothing unless a count exists for the instance's archetype; otherwise one unit is
		/// spent and the caller-supplied instance goes onto the board.
		/// </summary>
		public	void MoveDecorationFromInventory(ArchetypeInstance instance)
        {
			if (_decorationItems.ContainsKey(instance.ArchetypeID))
			{
				ZooBoard zooBoard = BoardBehaviour.Instance.ZooBoard;

				RemoveDecoration(instance.ArchetypeID);
				zooBoard.AddInstance(instance);
			}
		}

		/// <summary>
		/// Same routing as MoveToInventory, without touching the board.
		/// </summary>
		public void AddInstancePublic(ArchetypeInstance instance)
        {
			if (instance is DecorationInstance)
			{
				AddDecoration(instance.ArchetypeID);
			}
			else
			{
				AddInstance(instance);
			}
		}

		/// <summary>
		/// Removes one unit and drops the entry once the count reaches 0; unknown ids are ignored.
		/// </summary>
		public	void	RemoveDecoration(string archetypeID)
        {
			if (_decorationItems.ContainsKey(archetypeID))
			{
				_decorationItems[archetypeID].Count--;

				if (_decorationItems[archetypeID].Count == 0)
                {
					_decorationItems.Remove(archetypeID);
				}
			}
		}

		/// <summary>
		/// Clamps at zero, then drops the entry. Example: count 3 minus 5 gives -2, clamped to 0,
		/// so the entry is removed.
		/// </summary>
		public	void	RemoveDecoration(string archetypeID, int amount)
        {
			if (_decorationItems.ContainsKey(archetypeID))
			{
				int newAmount = _decorationItems[archetypeID].Count - amount;

				if(newAmount < 0) { newAmount = 0; }

				_decorationItems[archetypeID].Count = newAmount;

				if (_decorationItems[archetypeID].Count == 0)
				{
					_decorationItems.Remove(archetypeID);
				}
			}
		}

		/// <summary>
		/// Passes every loaded instance back through AddInstance. Each id is already in _instances,
		/// so nothing is added there during the loop and only the per-type maps are filled.
		/// </summary>
		[OnDeserialized]
		protected void OnDeserialized(StreamingContext context)
		{
			foreach (ArchetypeInstance instance in _instances.Values)
			{
				this.AddInstance(instance);
			}
		}


		/// <summary>
		/// The first unit of an archetype creates an entry with count 1.
		/// </summary>
		private void AddDecoration(string archetypeID)
        {
            if (_decorationItems.ContainsKey(archetypeID))
            {
				_decorationItems[archetypeID].Count++;
            }
            else
            {
                DecorationInventoryItem newDecoration = new DecorationInventoryItem(archetypeID, 1);
                _decorationItems.Add(newDecoration.ArchetypeID, newDecoration);
            }
        }

		private void AddInstance(ArchetypeInstance archetypeInstance)
		{
			// Decorations exist only as counts, never in _instances.
			if(archetypeInstance is DecorationInstance) { return; }

			ArchetypeInstance instance = null;

			if (!_instances.TryGetValue(archetypeInstance.Id, out instance))
			{
				_instances.Add(archetypeInstance.Id, archetypeInstance);
			}

            // A HabitatInstance stops here and is kept in _instances alone, with no type map.
            if (archetypeInstance is HabitatInstance) { }
            else if (archetypeInstance is AnimalInstance) {
                if (_animalInstances.ContainsKey(archetypeInstance.Id) == false) {
                    _animalInstances.Add(archetypeInstance.Id, archetypeInstance as AnimalInstance);
                }
            }
            else if (archetypeInstance is BuildingInstance) {
                if (_buildingInstances.ContainsKey(archetypeInstance.Id) == false) {
                    _buildingInstances.Add(archetypeInstance.Id, archetypeInstance as BuildingInstance);
                }
            }
            else if (archetypeInstance is ShopInstance) {
                if (_shopInstances.ContainsKey(archetypeInstance.Id) == false) {
                    _shopInstances.Add(archetypeInstance.Id, archetypeInstance as ShopInstance);
                }
            }
        }

		/// <summary>
		/// Removes the id from _instances and from the first type map whose type matches and holds
		/// it.
		/// </summary>
		private void RemoveInstance(ArchetypeInstance archetypeInstance)
		{
			ArchetypeInstance instance = null;

			if (_instances.TryGetValue(archetypeInstance.Id, out instance))
			{
				_instances.Remove(archetypeInstance.Id);
			}


            if (archetypeInstance is AnimalInstance && _animalInstances.ContainsKey(archetypeInstance.Id)) {
                _animalInstances.Remove(archetypeInstance.Id);
            }
            else if (archetypeInstance is DecorationInstance && _decorationInstances.ContainsKey(archetypeInstance.Id)) {
                _decorationInstances.Remove(archetypeInstance.Id);
            }
            else if (archetypeInstance is ShopInstance && _shopInstances.ContainsKey(archetypeInstance.Id)) {
                _shopInstances.Remove(archetypeInstance.Id);
            }
            else if (archetypeInstance is BuildingInstance && _buildingInstances.ContainsKey(archetypeInstance.Id)) {
                _buildingInstances.Remove(archetypeInstance.Id);
            }
        }
	}
}
