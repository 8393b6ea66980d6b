/*
 * Groups the user state a server returns: currency, level, the server's clock, and the habitat,
 * shop and wonder instances that changed. The three lists start empty, so they can be iterated
 * even when nothing changed, but the setters may replace them with null. The currency field has no
 * initializer.
 */
using System;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class ServerUserState
    {
        public ServerUserState()
        {
            
        }

        private Currency _currency;
        private int _level;        
        private DateTime _serverDateTime;
        /// <summary>
        /// Each list is created along with the object, so an untouched category reads as empty
        /// rather than null.
        /// </summary>
        private List<HabitatInstance> _listHabitatsModified = new List<HabitatInstance>();
        private List<ShopInstance> _listShopsModified = new List<ShopInstance>();
        private List<WonderInstance> _listWondersModified = new List<WonderInstance>();

        /// <summary>
        /// User currency.
        /// </summary>
        public Currency UserCurrency
        {
            get { return _currency; }
            set { _currency = value; }
        }

        /// <summary>
        /// User level.
        /// </summary>
        public int UserLevel
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Server Date Time.
        /// </summary>
        public DateTime ServerDateTime
        {
            get {return _serverDateTime;}
            set {_serverDateTime = value;}
        }        

        public List<HabitatInstance> HabitatsModified
        {
            get { return _listHabitatsModified; }
            set { _listHabitatsModified = value; }
        }

        public List<ShopInstance> ShopsModified
        {
            get { return _listShopsModified; }
            set { _listShopsModified = value; }
        }
        
        public List<WonderInstance> WondersModified
        {
            get { return _listWondersModified; }
            set { _listWondersModified = value; }
        }
    }
}
