/*
 * Tracks breeding. BreedInstance records one pairing of two animals with its compatibility,
 * cross-breed flag, breeding time, resulting child and collection date. BreedingCenterInstance
 * owns three slots that point at breeds by Guid. AddBreedInstance fills the slots and IsSlotFree
 * checks them. HasBreedReady looks up slot ids in the board's BreedInstances dictionary to see
 * whether any collection date has passed. After deserialization, the slot list is rebuilt if it
 * does not hold exactly three entries.
 */
using System;
using System.Collections.Generic;
using Framework.IO;
using UnityEngine;
using System.Xml.Serialization;
using Framework.Utils.Patterns;

namespace Game.Docs.Shared
{
	[Serializable]
	public class BreedInstance : ArchetypeInstance
	{
        [SerializeField]
        private DateTime _dateToCollect;
        
        private Guid _animal1Id;
        private Guid _animal2Id;
		private int _iCompatibility;
		private bool _bIsCrossBreed;
		private int _iTimeToBreed;
		private string _childId;
        private bool _bHasFeedingBottle;

        public DateTime DateToCollect
        {
            get { return _dateToCollect; }
            set { _dateToCollect = value; }
        }

        public Guid Animal1Id
        {
        	get { return _animal1Id; }
        	set { _animal1Id = value; }
        }

        public Guid Animal2Id
        {
        	get { return _animal2Id; }
        	set { _animal2Id = value; }
        }

		public int Compatibility
		{
			get { return _iCompatibility; }
			set { _iCompatibility = value; }
		}

		public bool IsCrossBreed
		{
			get { return _bIsCrossBreed; }
			set { _bIsCrossBreed = value; }
		}

		public int TimeToBreed
		{
			get { return _iTimeToBreed; }
			set { _iTimeToBreed = value; }
		}

		public string ChildId //Animal Id
		{
			get { return _childId; }
			set { _childId = value; }
		}

        public bool HasFeedingBottle
        {
            get { return _bHasFeedingBottle; }
            set { _bHasFeedingBottle = value; }
        }		
	}
	
	public class BreedSlot
    {
		public bool bUnlocked;
		public Guid BreedInstanceId = Guid.Empty;
	}

    [Serializable]
	public class BreedingCenterInstance : BuildingInstance
	{
		private const int k_Max_Breeds = 3;
		/// <summary>
		/// This sets capacity only, so the list starts empty. A newly constructed instance has no
		/// slots until deserialization rebuilds them or BreedSlots is assigned.
		/// </summary>
		private List<BreedSlot> _breedSlots = new List<BreedSlot>(k_Max_Breeds);
        
        public BreedingCenterInstance()
		{
		}

		public List<BreedSlot> BreedSlots
		{
			get { return _breedSlots; }
			set { _breedSlots = value; }
		}

		//returns true if the breed could be set
		public bool AddBreedInstance(BreedInstance breedInstance)
		{
			foreach(var slot in _breedSlots)
            {
				if (slot.bUnlocked && slot.BreedInstanceId == Guid.Empty)
                {
					// Only the Id is stored, and other slots are not checked, so adding the same
					// breed twice fills two slots.
					slot.BreedInstanceId = breedInstance.Id;					
					return true;
				}
			}
			return false;
		}

        //returns if breedings are ready
        public bool HasBreedReady()
        {
            foreach (var slot in BreedSlots)
            {
                BreedInstance breed = null;
                // Every slot is looked up, including locked and empty ones. A slot whose id is not
                // in the board's dictionary is skipped. This requires the BoardBehaviour singleton
                // to exist.
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(slot.BreedInstanceId, out breed))
                {
                    if (breed != null)
                    {
                        // SecondsLeft at or below zero means the collection date has been reached.
                        // The first such breed ends the search.
                        if (TimeSpanGame.SecondsLeft(breed.DateToCollect) <= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool IsSlotFree()
        {
            foreach (var slot in _breedSlots)
            {
                // Uses the same test as AddBreedInstance, so this returns true exactly when adding
                // a breed would succeed.
                if (slot.bUnlocked && slot.BreedInstanceId == Guid.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        

		/// <summary>
		/// One label for each slot index, 0 to 2.
		/// </summary>
		public static readonly string[] k_Slot_Labels = { "SlotBreedingCenter0", "SlotBreedingCenter1", "SlotBreedingCenter2" };

		[System.Runtime.Serialization.OnDeserializedAttribute]
		protected void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
		{
			// For example, a save with two slots, or with none, is replaced by three new slots.
			// Slot 0 is unlocked, and slots 1 and 2 are locked and empty. Unlock flags and breed
			// ids from the old list are not kept.
			if(_breedSlots == null || _breedSlots.Count != k_Max_Breeds) 
			{
				_breedSlots = new List<BreedSlot>(k_Max_Breeds);
				_breedSlots.Add(new BreedSlot());
				_breedSlots[0].bUnlocked = true;
				_breedSlots.Add(new BreedSlot());
				_breedSlots[1] = new BreedSlot();
				_breedSlots.Add(new BreedSlot());
				_breedSlots[2] = new BreedSlot();
			}
		}
	}
}
