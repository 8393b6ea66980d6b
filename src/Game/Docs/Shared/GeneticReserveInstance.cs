/*
 * Extends a building with donation slots and parallel lists of requested animals and their prices.
 * A donated animal takes the first slot that is unlocked and has an empty animal id, and occupancy
 * counts the slots with a non-empty id. Default generation creates four slots, all unlocked.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Game.Docs.Shared
{
	/// <summary>
	/// Binding Document
	/// </summary>
	[System.Serializable]
	public class GeneticReserveInstance : BuildingInstance
	{
		public static readonly string[] k_Slot_Labels = {"SlotGeneticReserve0",
														 "SlotGeneticReserve1",
														 "SlotGeneticReserve2",
														 "SlotGeneticReserve3"};

		const int k_Max_Donations = 4;

		/// <summary>
		/// Capacity is four but the list has no elements, so a new instance has zero slots and
		/// AddDonateAnimalInstance returns false until GenerateDefaultSlots runs.
		/// </summary>
		private List<DonateSlot> _donateSlots = new List<DonateSlot>(k_Max_Donations);

		private List<AnimalInstance> _requestListAnimals = new List<AnimalInstance>();

		private List<Currency> _requestListPrices = new List<Currency>();

		public List<DonateSlot> DonateSlots
		{
			get { return _donateSlots; }
			set { _donateSlots = value; }
		}

		public int DonateSlotsOcuppied
		{
			get 
			{
				int ocuppied = 0;

				// A null list counts as zero occupied.
				if(_donateSlots == null)
					return 0;

                for(int i = 0; i < _donateSlots.Count; i++)
				{
					if(_donateSlots[i].AnimalInstanceId != System.Guid.Empty)
					{
						ocuppied++;
					}
				}
				return ocuppied;
			}
		}

		public List<AnimalInstance> RequestListAnimals
		{
			get { return _requestListAnimals; }
			set { _requestListAnimals = value; }
		}

		public List<Currency> RequestListPrices
		{
			get { return _requestListPrices; }
			set { _requestListPrices = value; }
		}

		/// <summary>
		/// Fills the first unlocked empty slot in list order; returns false when none is left.
		/// </summary>
		public bool AddDonateAnimalInstance(AnimalInstance animalInstance)
		{
			foreach(var donateSlot in _donateSlots)
			{
				if(donateSlot.bUnlocked && donateSlot.AnimalInstanceId == System.Guid.Empty)
				{
					donateSlot.AnimalInstanceId = animalInstance.Id;
					return true;
				}
			}
			return false;
		}

		public bool IsSlotFree()
		{
			foreach(var donateSlot in _donateSlots)
			{
				if(donateSlot.bUnlocked && donateSlot.AnimalInstanceId == System.Guid.Empty)
				{
					return true;
				}
			}
			return false;
		}

		public void GenerateDefaultSlots()
		{
			_donateSlots = new List<DonateSlot>(k_Max_Donations);

			for(int i = 0; i < k_Max_Donations; i++)
			{
				_donateSlots.Add(new DonateSlot());
			}
			
			_donateSlots[0].bUnlocked = true;
			_donateSlots[1].bUnlocked = true;
			_donateSlots[2].bUnlocked = true;
			_donateSlots[3].bUnlocked = true;
		}

		/// <summary>
		/// Runs after deserialization, as the attribute dictates; a missing list, or one whose
		/// count is not four, is replaced wholesale, so any slots it held are lost.
		/// </summary>
		[OnDeserialized]
		protected void OnDeserializing(StreamingContext context)
		{
			if( (_donateSlots == null) ||
				(_donateSlots.Count != k_Max_Donations) )
				GenerateDefaultSlots();
		}

	}
}
