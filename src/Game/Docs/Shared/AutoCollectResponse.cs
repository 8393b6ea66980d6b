/*
 * Result of an auto collect. It holds the updated server user state, the Currency spent and the
 * Currency collected, the habitat and shop instances that changed, and the start and stop times of
 * the auto collect. Every member is a plain get/set pair with no checks, so the sender decides
 * which members are filled in.
 */
using System;
using System.Collections.Generic;


namespace Game.Docs.Shared
{
    [Serializable]
    public class AutoCollectResponse
    {
        private ServerUserState _newServerUserState;
        private Currency _cost;
        private Currency _collected;
        /// <summary>
        /// Both lists start as null rather than empty and stay null until they are assigned.
        /// </summary>
        private List<HabitatInstance> _habitatsModified;
        private List<ShopInstance> _shopsModified;
        /// <summary>
        /// Both dates are DateTime.MinValue until they are assigned.
        /// </summary>
        private DateTime _dateStartAutoCollect;
        private DateTime _dateStopAutoCollect;

        public ServerUserState NewServerUserState
        {
        	get{ return _newServerUserState; }
            set{ _newServerUserState = value; }
        }

        public Currency Cost
        {
            get { return _cost; }
            set { _cost = value; }
        }

        public Currency Collected
        {
            get { return _collected; }
            set { _collected = value; }
        }

        public List<HabitatInstance> HabitatsModified
        {
            get { return _habitatsModified; }
            set { _habitatsModified = value; }
        }

        public List<ShopInstance> ShopsModified
        {
            get { return _shopsModified; }
            set { _shopsModified = value; }
        }

        public DateTime DateStartAutoCollect
        {
        	get { return _dateStartAutoCollect; }
        	set { _dateStartAutoCollect = value; }
        }

        public DateTime DateStopAutoCollect
        {
            get { return _dateStopAutoCollect; }
            set { _dateStopAutoCollect = value; }
        }
    }
}
