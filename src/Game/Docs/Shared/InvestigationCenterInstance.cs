/*
 * Tracks a building's investigation slots and checks them against the investigations kept on the
 * board. A slot is free when it is unlocked and holds Guid.Empty; AddInvestigation and IsSlotFree
 * use that same test, so the first free slot in list order is the one filled.
 * GetInvestigationsToCollect and HasInvestigationReady look each slot's id up in
 * Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances and compare its DateToCollect
 * with TimeSpanGame.SecondsLeft. After deserialization the list is rebuilt when it is missing or
 * not exactly three long.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using System.Runtime.Serialization;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;

namespace Game.Docs.Shared
{
    public class InvestigationSlot
    {
        public bool bUnlocked = false;
        /// <summary>
        /// Guid.Empty marks a slot holding no investigation.
        /// </summary>
        public Guid InvestigationInstanceId = Guid.Empty;
    }

    [Serializable]
    public class InvestigationCenterInstance : BuildingInstance
    {
        public static readonly string[] k_Slot_Labels =
        {
            "SlotInvestigationCenter0",
            "SlotInvestigationCenter1",
            "SlotInvestigationCenter2"
        };

        const int k_Max_Investigations = 3;

        /// <summary>
        /// The constructor argument is only a capacity, so the list starts empty and gets its slots
        /// from deserialization or the setter.
        /// </summary>
        private List<InvestigationSlot> _investigationSlots = new List<InvestigationSlot>( k_Max_Investigations );
        public List<InvestigationSlot> InvestigationSlots { get { return _investigationSlots; } set { _investigationSlots = value; } }


        public bool AddInvestigation( InvestigationInstance investigationInstance )
        {
            foreach( var slot in _investigationSlots )
            {
                // Stops at the first match: with slots 0 and 1 both free, only slot 0 takes the
                // id.
                if( slot.bUnlocked && slot.InvestigationInstanceId == Guid.Empty )
                {
                    slot.InvestigationInstanceId = investigationInstance.Id;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// itemsFinished is always a new list, filled in slot order with the ids of investigations
        /// whose seconds left are zero or less.
        /// </summary>
        public void GetInvestigationsToCollect( bool bResetTime, out List<Guid> itemsFinished )
        {
            itemsFinished = new List<Guid>();

            ArchetypeDatabase DB = Framework.Utils.Patterns.Singleton<Framework.IO.DocumentService.DocumentService>.Instance.GetDocument<ArchetypeDatabase>( "ArchetypeDB" );

            foreach( var slot in _investigationSlots )
            {
                InvestigationInstance investigationInstance = null;

                // A slot whose id has no entry on the board, or whose entry is null, is skipped.
                if( !Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances.TryGetValue( slot.InvestigationInstanceId, out investigationInstance ) )
                    continue;

                if( null == investigationInstance )
                    continue;

                if( TimeSpanGame.SecondsLeft( investigationInstance.DateToCollect ) <= 0 )
                {
                    itemsFinished.Add( investigationInstance.Id );
                    // The id is added before the reset, so this call still reports it, and the
                    // reset changes the board's own instance.
                    if( bResetTime )
                        investigationInstance.DateToCollect = DateTime.MinValue;
                }
            }
        }

        public bool HasInvestigationReady()
        {
            foreach( var slot in InvestigationSlots )
            {
                InvestigationInstance investigationInstance = null;

                if( !Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances.TryGetValue( slot.InvestigationInstanceId, out investigationInstance ) )
                    continue;

                if( null == investigationInstance )
                    continue;

                // Returns on the first ready investigation without checking the remaining slots.
                if( TimeSpanGame.SecondsLeft( investigationInstance.DateToCollect ) <= 0 )
                    return true;
            }

            return false;
        }

        public bool IsSlotFree()
        {
            foreach( var slot in _investigationSlots )
            {
                if( slot.bUnlocked && slot.InvestigationInstanceId == Guid.Empty )
                {
                    return true;
                }
            }

            return false;
        }

        #region Serialization

        [OnDeserialized]
        protected void OnDeserializing( StreamingContext context )
        {
            // Rebuilding drops any ids held by a list of the wrong length and leaves three slots
            // with only slot 0 unlocked.
            if( null == _investigationSlots || _investigationSlots.Count != k_Max_Investigations )
            {
                _investigationSlots = new List<InvestigationSlot>( k_Max_Investigations );
                _investigationSlots.Add(new InvestigationSlot() );
                _investigationSlots[ 0 ].bUnlocked = true;

                _investigationSlots.Add( new InvestigationSlot() );
                _investigationSlots[ 1 ] = new InvestigationSlot();

                _investigationSlots.Add( new InvestigationSlot() );
                _investigationSlots[ 2 ] = new InvestigationSlot();
            }
        }

        #endregion
    }
}
