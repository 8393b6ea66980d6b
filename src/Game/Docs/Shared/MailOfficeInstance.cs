/*
 * Manages a building's four donation slots, each of which can hold an animal id. A slot is free
 * when it is unlocked and holds Guid.Empty, the test shared by AddDonateAnimalInstance and
 * IsSlotFree, so the first free slot in list order is the one filled. GenerateDefaultSlots builds
 * the default layout and also runs after deserialization whenever the list is missing or not four
 * long.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Game.Docs;
using Framework.IO.DocumentService;


namespace Game.Docs.Shared
{
    [Serializable]
    public class MailOfficeInstance : BuildingInstance
    {
        public static readonly string[] k_Slot_Labels =
        {
            "SlotGeneticReserve0",
            "SlotGeneticReserve1",
            "SlotGeneticReserve2",
            "SlotGeneticReserve3"
        };

        const int k_Max_Donations = 4;

        private List<DonateSlot> _donateSlots = new List<DonateSlot>( k_Max_Donations );
        public List<DonateSlot> DonateSlots { get { return _donateSlots; } set { _donateSlots = value; } }


        public bool AddDonateAnimalInstance( AnimalInstance animalInstance )
        {
            foreach( var slot in _donateSlots )
            {
                if( slot.bUnlocked && slot.AnimalInstanceId == Guid.Empty )
                {
                    // Only the id is stored, and false is returned when no unlocked slot is empty.
                    slot.AnimalInstanceId = animalInstance.Id;
                    return true;
                }
            }

            return false;
        }

        public bool IsSlotFree()
        {
            foreach( var slot in _donateSlots )
            {
                if( slot.bUnlocked && slot.AnimalInstanceId == Guid.Empty )
                {
                    return true;
                }
            }

            return false;
        }

        public void GenerateDefaultSlots()
        {
            _donateSlots = new List<DonateSlot>( k_Max_Donations );
            for( int i = 0; i < k_Max_Donations; i++ )
            {
                _donateSlots.Add( new DonateSlot() );
            }

            // Only slot 0 starts unlocked, and slots 1 to 3 stay locked.
            _donateSlots[ 0 ].bUnlocked = true;
        }

        #region Serialization

        [OnDeserialized]
        protected void OnDeserializing( StreamingContext context )
        {
            // Regenerating replaces the whole list, so any ids held by a list of the wrong length
            // are lost.
            if( null == _donateSlots || _donateSlots.Count != k_Max_Donations )
            {
                GenerateDefaultSlots();
            }
        }

        #endregion
    }
}
