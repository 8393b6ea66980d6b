/*
 * Holds the saved state of one habitat: a slot list of animal ids where Guid.Empty marks a freed
 * slot, the decorations that currently boost it, and cached yield, coin cap, XP cap and bonus
 * values. Instance methods fetch the ZooBoard and archetype documents from singletons, resolve ids
 * through them and pass the results to the static Calculate and RecalculateBonus methods, which do
 * the arithmetic. RebuildHabitatDecorationsAdjacency refreshes the decoration list from board
 * positions. CalculateYieldPerSec reads the stored Bonus, so RecalculateBonus must run first for
 * yield to reflect a changed decoration list. Watched video rewards raise yield by up to 100%
 * until CheckVideoAdsBonusTimeOut clears them after an hour.
 */
using System;
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Docs.Shared
{
	[Serializable]
	public class HabitatInstance : BuildingInstance
	{
	    #region Private Fields
	    /// <summary>
	    /// Slots of animal ids. A removed animal leaves Guid.Empty in its slot, so the other slots
	    /// keep their indexes, and AddAnimalInstance reuses the first empty slot before it appends.
	    /// </summary>
	    [NonSerialized()][SerializeField()]
		private List<System.Guid> _listAnimalIds = new List<System.Guid>();
		/// <summary>
		/// Ids of decorations boosting this habitat. AddDecorationImprovement keeps them unique,
		/// and RebuildHabitatDecorationsAdjacency rebuilds the list.
		/// </summary>
		private List<System.Guid> _decorationsImproving = new List<System.Guid>();
		private float _yieldPerSec;
		private float _capCoins;
		private float _xpCap;
		/// <summary>
		/// Fractional yield bonus; 0.25 adds 25% to the summed animal yield.
		/// </summary>
		private float _fBonus;
		/// <summary>
		/// -1 means RecalculateBonus has never run, so its first call always sets Dirty.
		/// </summary>
		private float _fFormerBonus = -1;
		/// <summary>
		/// Snapshot of the decoration list taken at the last RecalculateBonus, compared on the next
		/// call to detect changes.
		/// </summary>
		private List<System.Guid> _formerDecorationsImproving = new List<System.Guid>();
		private bool _bDirty;
	    /// <summary>
	    /// Count of watched video rewards; each adds 20% to yield, up to five.
	    /// </summary>
	    private int _currentVideoReward;
	    private DateTime _videoRewardStart;
    #endregion
    #region Public Properties
    public List<System.Guid> ListAnimalIds
		{
			get { return _listAnimalIds; }
			set { _listAnimalIds = value; }
		}

		/// <summary>
		/// Counts occupied slots, not list length: [a, Empty, b] gives 2 although Count is 3.
		/// </summary>
		[JsonIgnore()]
		public int ListAnimalIdsCount
		{
			get {
				int c = 0;
				foreach(var id in _listAnimalIds) {
					if (id != System.Guid.Empty)
					{
						c++;
					}
				}
				return c;
		    }
		}

		/// <summary>
		/// First occupied slot's id, or Guid.Empty when every slot is empty or the list has none.
		/// </summary>
		[JsonIgnore()]
		public System.Guid ListAnimalIdsFirst
		{
			get {
				foreach(var id in _listAnimalIds) {
					if (id != System.Guid.Empty)
					{
						return id;
					}
				}
				return System.Guid.Empty;
		    }
		}

		public List<System.Guid> DecorationsImproving
		{
			get { return _decorationsImproving; }
			set { _decorationsImproving = value; }
		}

		public float YieldPerSec
		{
			get { return _yieldPerSec; }
			set { _yieldPerSec = value; }
		}
		
		public float CapCoins
		{
			get { return _capCoins; }
			set { _capCoins = value; }
		}

		public float XPCap
		{
			get { return _xpCap; }
			set { _xpCap = value; }
		}

		public float Bonus
		{
			get { return _fBonus; }
			set { _fBonus = value; }
		}

		public int CurrentVideoReward
		{
			get { return _currentVideoReward; }
			set { _currentVideoReward = value; }
		}

	    public DateTime VideoRewardStart
	    {
	        get { return _videoRewardStart; }
	        set { _videoRewardStart = value; }
	    }

	    /// <summary>
	    /// Set by RecalculateBonus and kept out of the JSON document.
	    /// </summary>
	    [JsonIgnore()]
		public bool Dirty
		{
			get { return _bDirty; }
			set { _bDirty = value; }
		}
		#endregion

		#region Public Methods
        #region Animals

        /// <summary>
        /// Does nothing once occupied slots reach GameConstants.MaxAnimalsPerHabitat. It fills the
        /// first empty slot or appends, and does not check whether the id is already present.
        /// </summary>
        public void AddAnimalInstance(AnimalInstance animalInstance)
		{
			if (ListAnimalIdsCount < GameConstants.MaxAnimalsPerHabitat)
			{
                int iSlotPos;
				if (IsAnimalSlotFree(out iSlotPos))
				{
					_listAnimalIds[iSlotPos] = animalInstance.Id;
				}
				else
				{
					_listAnimalIds.Add(animalInstance.Id);
				}
			}
		}

		/// <summary>
		/// Blanks only the first matching slot instead of removing it, so the list length and other
		/// slot indexes stay fixed. A null list or an unknown id changes nothing.
		/// </summary>
		public void RemoveAnimalInstance(AnimalInstance animalInstance)
		{
			if (_listAnimalIds != null)
			{
                for (int i = 0; i < _listAnimalIds.Count; i++)
                {
                    if (_listAnimalIds[i].CompareTo(animalInstance.Id) == 0)
					{
						_listAnimalIds[i] = System.Guid.Empty;
						break;
					}
				}
			}
		}

	    /// <summary>
	    /// Gives the same count as ListAnimalIdsCount but returns 0 on a null list instead of
	    /// iterating it.
	    /// </summary>
	    public int AnimalCount()
	    {
	        int count = 0;
	        if (_listAnimalIds != null)
	        {
	            for (int i = 0; i < _listAnimalIds.Count; i++)
	            {
	                if (_listAnimalIds[i].CompareTo(System.Guid.Empty) != 0)
	                {
	                    ++count;
	                }
	            }
	        }
	        return count;
	    }

		/// <summary>
		/// On success iSlotPos is the first empty index. With no empty slot it returns false and
		/// iSlotPos equals Count, the index an appended id would take.
		/// </summary>
		public bool IsAnimalSlotFree(out int iSlotPos)
		{
			iSlotPos = _listAnimalIds.Count;
			int index = 0;
            foreach (Guid id in _listAnimalIds)
            {
                if (id == System.Guid.Empty)
				{
					iSlotPos = index;
					return true;
				}
				index++;
			}
			return false;
		}

		/// <summary>
		/// Returns one entry per slot in slot order, with null for empty slots and ids missing from
		/// the board, so indexes line up with ListAnimalIds. The live BoardBehaviour board replaces
		/// the stored document whenever that singleton exists.
		/// </summary>
		public List<AnimalInstance> GetListAnimals()
	    {
	        ZooBoard zooBoard = Singleton<Framework.IO.DocumentService.DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
	        if (Singleton<BoardBehaviour>.Instance != null)
	        {
	            zooBoard = Singleton<BoardBehaviour>.Instance.ZooBoard;
	        }
	        
            List<AnimalInstance> listAnimals = new List<AnimalInstance>();
            foreach (Guid id in _listAnimalIds)
            {
                AnimalInstance animal = null;
				
				if (zooBoard.AnimalInstances.TryGetValue(id, out animal))
                {
                    listAnimals.Add(animal);
                }
                else
                {
                    listAnimals.Add(null);
                }
            }
			return listAnimals;
		}

        /// <summary>
        /// Archetype of the first slot id found on the live board, or null if none resolve.
        /// Requires the BoardBehaviour singleton.
        /// </summary>
        public AnimalArchetype GetAnimalArchetype()
		{
			AnimalArchetype animalArchetype = null;

			foreach (Guid id in _listAnimalIds)
			{
				AnimalInstance animal = null;
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(id, out animal))
				{
					animalArchetype = animal.Archetype as AnimalArchetype;
					break;
				}
			}
			return animalArchetype;
		}

		#endregion
		#region Decorations

		/// <summary>
		/// The Contains check keeps each decoration id at most once.
		/// </summary>
		public void AddDecorationImprovement(DecorationInstance decorationInstance)
		{
		    if (!_decorationsImproving.Contains(decorationInstance.Id))
			{
				_decorationsImproving.Add(decorationInstance.Id);
				var decorationArchetype = (DecorationArchetype)decorationInstance.Archetype;
			}
		}

		public void RemoveDecorationImprovement(DecorationInstance decorationInstance)
		{
			if (_decorationsImproving.Contains(decorationInstance.Id))
			{
				_decorationsImproving.Remove(decorationInstance.Id);
				var decorationArchetype = (DecorationArchetype)decorationInstance.Archetype;
			}
		}

		#endregion
		#region Others

		/// <summary>
		/// Counts board decorations in this habitat's list that share the given instance's
		/// archetype, in list order, and returns false as soon as a second match appears. bIsFirst
		/// is set when the first match is the instance itself. A null instance returns true with
		/// bIsFirst false.
		/// </summary>
		private bool IsUniqueDecoration(DecorationInstance instance, out bool bIsFirst)
		{
			bIsFirst = false;
			if (instance != null)
			{
				var decorationArchetype = (DecorationArchetype)instance.Archetype;
				int iCount = 0;
				foreach (var id in _decorationsImproving)
				{
                    if (Singleton<BoardBehaviour>.Instance.ZooBoard.DecorationInstances.ContainsKey(id))
                    {
                        DecorationInstance myInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.DecorationInstances[id];
                        if (myInstance != null)
                        {
                            DecorationArchetype archetype = (DecorationArchetype)myInstance.Archetype;
                            if (archetype != null && archetype.Id == decorationArchetype.Id)
                            {
                                iCount++;
                                // Example: same-archetype decorations A then B in the list. For A,
                                // the first match is A, so bIsFirst is true before the count
                                // reaches 2. For B, bIsFirst stays false.
                                if (iCount == 1 && instance == myInstance)
                                {
                                    bIsFirst = true;
                                }
                                if (iCount > 1)
                                {
                                    return false;
                                }
                            }
                        }
                    }
				}
			}
			return true;
		}

		/// <summary>
		/// Only one decoration per archetype earns a bonus, the first in list order, as in
		/// RecalculateBonus. The result is the archetype's Bonus plus Value1/100 of the
		/// "Bonus"+ArchetypeID building element when that upgrade is bought: base 0.1 with Value1 5
		/// gives 0.15. Otherwise it returns 0.
		/// </summary>
		public float GetBonusFor(DecorationInstance instance)
		{
			bool bIsFirst;
            if (IsUniqueDecoration(instance, out bIsFirst) || bIsFirst)
            {
                ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            
				DecorationArchetype decorationArchetype = (DecorationArchetype)instance.Archetype;
				float extraBonus = 0;
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains("Bonus" + instance.ArchetypeID))
                {
                    BuildingElementArchetype bonusArchetype = null;
                    if (archDB.BuildingElements.TryGetValue("Bonus" + instance.ArchetypeID, out bonusArchetype))
                    {
                        extraBonus = bonusArchetype.Value1 / 100f;
                    }
                }
                return decorationArchetype.Bonus + extraBonus;
			}
            return 0f;
		}

		/// <summary>
		/// Returns false if any resolvable animal is breeding or being donated. Empty slots and
		/// unknown ids are skipped. Reads the board from the document service, not from
		/// BoardBehaviour.
		/// </summary>
		public bool CanMoveToInventory()
		{
		    ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
            foreach (var id in _listAnimalIds)
            {
				AnimalInstance animal = null;
                if (zooBoard.AnimalInstances.TryGetValue(id, out animal))
                {
					if (animal.IsBreeding || animal.IsBeingDonated)
					{
						return false;
					}
				}
			}
			return true;
		}

		#endregion
		#region Calculate methods

		/// <summary>
		/// Stores and returns base yield times (1 + video bonus): a base of 10 with three rewards
		/// gives 10 × 1.6 = 16. Uses the current Bonus, so call RecalculateBonus first when
		/// decorations have changed.
		/// </summary>
		public float CalculateYieldPerSec()
	    {
	        List<AnimalInstance> animals = GetListAnimals();
            ArchetypeDatabase docArchetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            ZooDatabase zooDBase = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
            YieldPerSec = CalculateYieldPerSec(animals, _fBonus, docArchetypes.Animals, zooDBase.GlobalParams)
                          * (1 + GetVideoAdsBonus());

            return YieldPerSec;
        }

        /// <summary>
        /// Returned without being stored; the CapCoins property is left unchanged.
        /// </summary>
        public float CalculateCoinsCap()
	    {
            ZooDatabase zooDBase = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");

            return CalculateCoinsCap((Archetype as HabitatArchetype), zooDBase.GlobalParams, Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades);
        }

        public float CalculateXPCap()
	    {
            List<AnimalInstance> animals = GetListAnimals();
            ArchetypeDatabase docArchetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            return CalculateXPCap(animals, docArchetypes.Animals);
		}

		/// <summary>
		/// Recomputes Bonus and sets Dirty when this is the first run, the bonus moved by more than
		/// 0.001, the decoration count changed, or a previous id disappeared. It then snapshots
		/// both values. Dirty is cleared first, so it reports only this call's change.
		/// </summary>
		public void RecalculateBonus()
		{
			_bDirty = false;
            ArchetypeDatabase docArchetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            Bonus = RecalculateBonus(docArchetypes.BuildingElements, (Archetype as HabitatArchetype), Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades, _decorationsImproving, Singleton<BoardBehaviour>.Instance.ZooBoard.DecorationInstances, docArchetypes.Decorations);

			if (_fFormerBonus < 0)
			{
				_bDirty = true;
			}
			else if (Mathf.Abs(Bonus - _fFormerBonus) > 0.001)
			{
				_bDirty = true;
			}
			else if (_formerDecorationsImproving.Count != _decorationsImproving.Count)
			{
				_bDirty = true;
			}
			else
			{
				// With equal counts, a former id missing from the current list means one
				// decoration was swapped for another.
				for (int i = 0; i < _formerDecorationsImproving.Count; i++)
				{
					if (!_decorationsImproving.Contains(_formerDecorationsImproving[i]))
					{
						_bDirty = true;
					}
				}
			}
			_fFormerBonus = Bonus;
			_formerDecorationsImproving = new List<Guid>(_decorationsImproving);
		}

        #endregion

        #region Static Methods
        /// <summary>
        /// Skips null, donated and breeding animals, sums per-animal yield, then applies the bonus:
        /// a sum of 10 with bonus 0.25 gives 12.5. The dictionary indexer throws when an animal's
        /// archetype id is absent.
        /// </summary>
        public static float CalculateYieldPerSec(List<AnimalInstance> animals, float fBonus, Dictionary<string, AnimalArchetype> animalArchetypes, Dictionary<string, float> globalParams)
        {
            var ret = 0.0f;
            foreach (var animal in animals)
            {
                if ((animal != null) && (!animal.IsBeingDonated) && (!animal.IsBreeding))
                {
                    ret += animal.CalculateYieldPerSec(globalParams, animalArchetypes[animal.ArchetypeID]);
                }
            }
            return ret + fBonus * ret;
        }

        /// <summary>
        /// Adds the CapCoin2 percentage when the "&lt;HabitatType&gt;_CapCoin2" upgrade is bought:
        /// CapCoins 1000 with CapCoin2 50 gives 1500.
        /// </summary>
        public static float CalculateCoinsCap(HabitatArchetype habitatArchetype, Dictionary<string, float> globalParams, List<string> boughtUpgrades)
        {
            float ret = habitatArchetype.CapCoins;
            if (boughtUpgrades.Contains(habitatArchetype.HabitatType.ToString() + "_CapCoin2"))
            {
                ret += habitatArchetype.CapCoins * globalParams["CapCoin2"] / 100f;
            }
            return ret;
        }

        /// <summary>
        /// Unlike yield, this counts every non-null animal, including breeding or donated ones.
        /// </summary>
        public static float CalculateXPCap(List<AnimalInstance> animals, Dictionary<string, AnimalArchetype> animalArchetypes)
        {
            var ret = 0.0f;
            foreach (var animal in animals)
            {
                if (animal != null)
                {
                    ret += animalArchetypes[animal.ArchetypeID].XP;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sums the "Yielding&lt;HabitatType&gt;" upgrade percentage and, for each operative
        /// decoration, its archetype Bonus plus any bought "Bonus"+ArchetypeID upgrade. Each
        /// decoration archetype counts once: a yielding Value1 of 10 plus two operative decorations
        /// of one archetype with Bonus 0.05 gives 0.15.
        /// </summary>
        public static float RecalculateBonus(Dictionary<string, BuildingElementArchetype> buildingElementArchetypes, HabitatArchetype habitatArchetype, List<string> boughtUpgrades,
            List<Guid> decorationsImproving, Dictionary<Guid, DecorationInstance> decorationInstances, Dictionary<String, DecorationArchetype> decorationArchetypes)
        {
            List<string> DecorationArchIds = new List<string>();

            var ret = 0.0f;
            if (boughtUpgrades.Contains("Yielding" + habitatArchetype.HabitatType.ToString()))
            {
                BuildingElementArchetype yieldingElement = null;
                if (buildingElementArchetypes.TryGetValue("Yielding" + habitatArchetype.HabitatType.ToString(), out yieldingElement))
                {
                    ret += yieldingElement.Value1 / 100f;
                }
            }
            foreach (var decorationImproving in decorationsImproving)
            {
                DecorationInstance myDecoInstance;
                if (decorationInstances.TryGetValue(decorationImproving, out myDecoInstance))
                {
                    if (myDecoInstance.ConstructionState == BuildingInstance.eConstructionState.Operative)
                    {
                        DecorationArchetype decorationArchetype = decorationArchetypes[myDecoInstance.ArchetypeID];
                        if (decorationArchetype != null)
                        {
                            if (!DecorationArchIds.Contains(decorationArchetype.Id))
                            {
                                DecorationArchIds.Add(decorationArchetype.Id);
                                float decoextraBonus = 0;
                                if (boughtUpgrades.Contains("Bonus" + myDecoInstance.ArchetypeID))
                                {
                                    BuildingElementArchetype decobonustBuildingElementArchetype = null;
                                    if (buildingElementArchetypes.TryGetValue("Bonus" + myDecoInstance.ArchetypeID, out decobonustBuildingElementArchetype))
                                    {
                                        decoextraBonus = decobonustBuildingElementArchetype.Value1 / 100f;
                                    }
                                }
                                ret += decorationArchetype.Bonus + decoextraBonus;
                                // Reports every counted archetype to the mission manager on each
                                // recalculation, so this static method still requires the
                                // BoardBehaviour singleton.
                                Singleton<BoardBehaviour>.Instance.MissionManager.DecorationImprovesHabitat(myDecoInstance.ArchetypeID);
                            }
                        }
                    }
                }
            }
            return ret;
        }
        
        #endregion
        /// <summary>
        /// Links this habitat with each decoration whose footprint, grown by Area on every side,
        /// contains it. A decoration at (5,5) with width 2, height 1 and area 1 tests the rectangle
        /// (4,4)-(7,6). Both sides are updated, and links are dropped when either building is gone
        /// from the board or no longer covered.
        /// </summary>
        public void RebuildHabitatDecorationsAdjacency(ZooBoard zooBoard, Dictionary<string, DecorationArchetype> decorationArchetypes)
        {
            // Cleared first, so afterwards the list holds only decorations found covering this
            // habitat in this pass.
            _decorationsImproving.Clear();
            foreach (DecorationInstance instance in zooBoard.DecorationInstances.Values)
            {
                DecorationArchetype decorationArchetype = null;
                if (decorationArchetypes.TryGetValue(instance.ArchetypeID, out decorationArchetype))
                {
                    int area = decorationArchetype.Area;
                    bool bCovers = ZooBoard.AreaContainsBuilding(new Vector2(instance.X - area, instance.Y - area), new Vector2(instance.X + decorationArchetype.Width + area - 1, instance.Y + decorationArchetype.Height + area - 1), this);
                    bool bDecorationAlive = zooBoard.Instances.ContainsKey(instance.Id);
                    bool bHabitatAlive = zooBoard.Instances.ContainsKey(Id);
                    if (!bHabitatAlive || !bDecorationAlive || (!bCovers && instance.HabitatsImproved.Contains(Id)))
                    {
                        RemoveDecorationImprovement(instance);
                        instance.RemoveHabitatImproved(this);
                    }
                    else if (bCovers)
                    {
                        AddDecorationImprovement(instance);
                        if (!instance.HabitatsImproved.Contains(Id))
                        {
                            instance.AddHabitatImproved(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Five rewards reach the maximum: 3 gives 0.6, and 7 is clamped to 1.
        /// </summary>
        public float GetVideoAdsBonus()
        {
            float result = CurrentVideoReward/5f;
            if (result < 0)
                result = 0;

            if (result > 1)
                result = 1;

            return result;
        }

        /// <summary>
        /// Returns true only when it has just reset an active reward, which happens once more than
        /// one hour has passed since VideoRewardStart. The elapsed time is measured against
        /// DateTime.UtcNow.
        /// </summary>
        public bool CheckVideoAdsBonusTimeOut()
        {
            if (CurrentVideoReward == 0)
                return false;

            TimeSpan elapsedTime = DateTime.UtcNow - VideoRewardStart;
            if (elapsedTime.TotalHours > 1)
            {
                CurrentVideoReward = 0;
                VideoRewardStart = new DateTime();

                return true;
            }

            return false;
        }

        #endregion
    }
}
