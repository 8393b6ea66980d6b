/*
 * Adds an end date and a list of offer items to the shared archetype instance state.
 */
using System;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;
using UnityEngine;

namespace Game.Docs.Shared
{    
    [System.Serializable]
    public class OfferInstance : ArchetypeInstance
    {
        [SerializeField]
        private DateTime _endDate;

        /// <summary>
        /// No initializer and no constructor assignment, so the list stays null until the property
        /// is set.
        /// </summary>
        private List<OfferItem> _items;

        public OfferInstance()
        {
        }

        public DateTime EndDate 
        {
            get { return _endDate; }
            set { _endDate = value; }
        }
        public List<OfferItem> Items 
        {
            get { return _items; }
            set { _items = value; }
        }
    }
}
