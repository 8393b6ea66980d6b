/*
 * Holds a rescue mission's start and end times and derives its progress from them. The remaining
 * time is the end minus the game's current time converted to UTC. The mission counts as complete
 * once that value is zero or negative.
 */
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class RescueMissionInstance : ArchetypeInstance
    {    
        private System.DateTime _dateStart;
        private System.DateTime _dateEnd;

        public RescueMissionInstance() { }

        public System.DateTime DateStart 
        {
            get { return _dateStart; }
            set { _dateStart = value; }
        }

        public System.DateTime DateEnd
        {
            get { return _dateEnd; }
            set { _dateEnd = value; }
        }
        
        public bool IsComplete()
        {
            return GetTimeRemainingToComplete().Ticks <= 0;
        }

        public System.TimeSpan GetTimeRemainingToComplete()
        {
            System.TimeSpan duration = DateEnd - TimeSpanGame.Now().ToUniversalTime();
            return duration;
        }

        public int GetDurationInSeconds()
        {
            System.TimeSpan seconds = DateEnd - DateStart;
            // The cast drops the fraction, so a span of 90.9 seconds gives 90.
            return (int)seconds.TotalSeconds;
        }

    }
}
