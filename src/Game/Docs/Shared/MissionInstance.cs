/*
 * A mission in progress. It holds its own Condition copies of the archetype's objectives, along
 * with a score, an end date and joined and declined flags. InstanceMission builds a new instance
 * from a MissionArchetype. UpdateMissionInstance rebuilds the objectives after the archetype
 * changes and carries over earlier progress. CheckObjectives reports completion and hands event
 * missions to the ZooEventWatcher singleton. GetObjective finds a condition by its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Docs.Shared
{
	[Serializable]
	public class MissionInstance : ArchetypeInstance
	{
        /// <summary>
        /// Left out of serialization, and this property has no setter.
        /// </summary>
        [NonSerialized]
        private ZooBoard _zooBoard;

        [JsonIgnore]
        public ZooBoard ZooBoard
        {
            get { return _zooBoard; }
        }


		private int _currentScore;

        private bool _bJoined;
        private bool _bDeclined;
        
        [SerializeField]
		private List<Condition> _objectives = new List<Condition>();
        public List<Condition> Objectives
        {
            get { return _objectives; }
        }


		private DateTime _dateToEnd = DateTime.MinValue;

        /// <summary>
        /// JsonIgnore on this property and the next three keeps the score, end date and joined and
        /// declined flags out of JSON.
        /// </summary>
        [JsonIgnore]
        public int CurrentScore
        {
            get { return _currentScore; }
            set { _currentScore = value; }
        }

        [JsonIgnore]
		public DateTime DateToEnd
		{
			get { return _dateToEnd; }
			set { _dateToEnd = value; }
		}		

        [JsonIgnore]
        public bool Joined
        {
            get { return _bJoined; }
            set { _bJoined = value; }
        }

        [JsonIgnore]
        public bool Declined
        {
            get { return _bDeclined; }
            set { _bDeclined = value; }
        }


        public string Print()
        {
            // Builds debug text such as "Mission <ArchetypeID> ||| A --- B --- ", with a separator
            // after every objective, including the last.
            string result = "Mission " + ArchetypeID + " ||| ";

            foreach (var objective in _objectives)
            {
                result += objective.Print() + " --- ";                
            }

            return result;
        }

        public static MissionInstance InstanceMission(MissionArchetype missionArchetype)
        {
            var instance = new MissionInstance();

            instance.Id = Guid.NewGuid();
            instance.ArchetypeID = missionArchetype.Id;

            foreach (var objective in missionArchetype.Objectives)
            {
                // Each objective gets its own Condition and a new Guid, so two instances built
                // from one archetype get distinct condition Ids. UpdateZooStats runs before the
                // condition is stored.
                var condition = new Condition(objective);
                condition.Id = Guid.NewGuid();
                condition.UpdateZooStats();
                instance._objectives.Add(condition);
            }

            return instance;
        }


        public MissionInstance UpdateMissionInstance(MissionArchetype missionArchetype)
        {
            var lNewObjectives = new List<Condition>();

            foreach (var objective in missionArchetype.Objectives)
            {
                var newCondition = new Condition(objective);
                // Every condition gets a new Id here, so Ids taken from GetObjective before an
                // update no longer match afterwards.
                newCondition.Id = Guid.NewGuid();

                //this mission instance contains the objective
                if (_objectives.Contains(objective))
                {
                    //find the previous condition
                    var previousCondition = _objectives.FirstOrDefault(t => t.StatLabel == newCondition.StatLabel);
                    // Carrying over needs two checks to pass: Contains on the old list and a
                    // StatLabel match. When Contains succeeds but no label matches, the new
                    // condition gets neither the old stats nor a new UpdateZooStats call.
                    if (previousCondition != null)
                    {
                        //copy the data to the new condition
                        newCondition.ZooStats = previousCondition.ZooStats;
                        newCondition.Skipped = previousCondition.Skipped;
                    }
                }
                else
                {
                    newCondition.UpdateZooStats();
                }
                
                lNewObjectives.Add(newCondition);
                
            }

            // Objectives follow the archetype's order, and any the archetype no longer has are
            // dropped. The method returns this for chaining.
            _objectives = lNewObjectives;
            return this;
        }

		

        private void InstanceObjectives()
        {

        }


        public bool CheckObjectives()
        {            
            // Without the watcher the mission counts as incomplete, whatever its objectives say.
            if (Singleton<ZooEventWatcher>.Instance == null)
            {                
                return false;
            }

            if ((Archetype as MissionArchetype).IsEvent)
            {                
                return Singleton<ZooEventWatcher>.Instance.IsEventFinished(ArchetypeID);
            }

            var bComplete = true;

            // Every condition is checked, even after one fails. An empty objective list counts as
            // complete.
            foreach (var condition in _objectives)
            {                
                if (!condition.CheckCondition())                    
                {                    
                    bComplete = false;
                }
            }

            return bComplete;

            
        }


        public Condition GetObjective(Guid conditionId)
        {
            foreach (var condition in _objectives)
            {
                if (condition.Id == conditionId)
                {
                    return condition;
                }
            }
            // A linear search that returns null when no condition has that Id.
            return null;
        }
    }
}
