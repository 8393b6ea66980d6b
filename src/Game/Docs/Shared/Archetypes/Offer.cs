/*
 * Defines a purchasable offer. OfferArchetype holds a list of OfferItem entries, each naming an
 * archetype id, an amount and a currency type. It also holds the offer's cost, its time in hours,
 * the first day it is available, a priority and a condition string. Instances of it are created as
 * OfferInstance, and tag matching goes through the shared Offer archetype type.
 */
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
    public class OfferItem
    {
        /// <summary>
        /// A float, so amounts need not be whole numbers. It is protected, so subclasses can set it
        /// directly.
        /// </summary>
        protected float _amount;
        public float Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        private string _archetypeId;
        public string ArchetypeId 
		{ 
			get { return _archetypeId; }
			set { _archetypeId = value; }
		}

        /// <summary>
        /// Stored as a plain int rather than an enum.
        /// </summary>
        private int _currencyType;
        public int CurrencyType { 
			get { return _currencyType; }
			set { _currencyType = value; }
		}
    }


    [Serializable]
    public class OfferArchetype : Archetype
    {
        /// <summary>
        /// Starts as an empty list, so a newly built offer can be iterated. The setter can still
        /// assign null.
        /// </summary>
        private List<OfferItem> _items = new List<OfferItem>();
        private string _condition;
        private float _cost;
        private int _timeHours;
        private int _availableFromDay;
        private int _priority;

        public List<OfferItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public int TimeHours
        {
            get { return _timeHours; }
            set { _timeHours = value; }
        }

        public int AvailableFromDay
        {
            get { return _availableFromDay; }
            set { _availableFromDay = value; }
        }

        public float OfferCost
        {
            get { return _cost; }
            set { _cost = value; }
        }
        public string Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }		

        public override Type GetAssociatedInstanceType()
        {
            // Tells callers which instance type to create for this archetype.
            return typeof(OfferInstance);
        }

        public override bool TagMatch(List<string> tags)
        {
            return ITaggableHelper.TagMatch(eArchetypeType.Offer, tags);
        }
    }
}
