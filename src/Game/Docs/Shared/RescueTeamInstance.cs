/*
 * Extends a building instance with a rescue team's fuel, the time of its last reset and the
 * identifier of its current mission.
 */
using System;
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class RescueTeamInstance : BuildingInstance
    {
        [System.NonSerializedAttribute]
        public const int k_maxFuel = 6;

        [System.NonSerializedAttribute]
        public const int k_ticketsPerBarrel = 5;

        private int _fuel;
        private DateTime _lastReset;
        private string _currentMissionId;

        /// <summary>
        /// A new team starts at the maximum of six fuel, takes the given time as its last reset and
        /// has no mission, shown by an empty identifier. The Fuel setter itself applies no limit.
        /// </summary>
        public RescueTeamInstance(DateTime now) : base() 
        {
            _fuel = k_maxFuel;
            _lastReset = now;
            _currentMissionId = string.Empty;
        }

        public int Fuel 
        {
            get { return _fuel; }
            set { _fuel = value; }
        }

        public DateTime LastReset
        {
            get { return _lastReset; }
            set { _lastReset = value; }
        }

        public string CurrentMissionId
        {
            get { return _currentMissionId; }
            set { _currentMissionId = value; }
        }
    }
}
