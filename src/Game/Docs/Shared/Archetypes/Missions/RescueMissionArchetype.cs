/*
 * Describes a rescue mission's data: a duration, a fuel cost, a description and a list of rewards.
 * It also has helpers that return the first reward and turn the duration into a short label.
 */
using System;
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using Newtonsoft.Json;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes.Missions
{
	[Serializable]
	public class RescueMissionArchetype : Archetype
	{
		private int _duration;
		private int _fuelCost;
        private string _description;
        private List<RescueMissionReward> _rewards;
        public RescueMissionArchetype()
		{
			// Starts with an empty, non-null rewards list. The Rewards setter can still replace
			// it, including with null.
			_rewards = new List<RescueMissionReward>();
		}
        
		public int Duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		public int FuelCost
		{
			get { return _fuelCost; }
			set { _fuelCost = value; }
		}

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public List<RescueMissionReward> Rewards
        {
            get { return _rewards; }
            set { _rewards = value; }
        }		

        public override bool TagMatch(List<string> tags)
        {
            // Reports no match for any tag list.
            return false;
        }

        public RescueMissionReward GetReward()
        {
            // Returns the first reward. An empty list throws ArgumentOutOfRangeException.
            return _rewards[0];
        }

        public string GetDurationFormatted()
        {
            // Uses integer division. With Duration 5400, hours is 1 and the label is "1 h",
            // dropping the extra 30 minutes. With 150, hours is 0 and minutes is 2, giving "2 m".
            var hours = Duration / 3600;
            var minutes = Duration / 60;
            var seconds = Duration % 60;

            if (hours == 0)
                return minutes + " m";
            else
                return hours + " h";
        }

    }
}
