using System;
namespace Game.Docs.Shared
{
    /// <summary>
    /// Auto collect status with the info necessary to sync with the auto collect timer.
    /// </summary>
    [System.Serializable]
    public class AutoCollectInfo
    {
        /// <summary>
        /// Start and end of the auto-collect period, used to sync the timer.
        /// </summary>
        private DateTime _autoCollectStartDate;
        private DateTime _autoCollectStopDate;

        public AutoCollectInfo()
        {
        }

        public DateTime AutoCollectStartDate
        {
            get { return _autoCollectStartDate; }
            set { _autoCollectStartDate = value; }
        }

        public DateTime AutoCollectStopDate
        {
            get { return _autoCollectStopDate; }
            set { _autoCollectStopDate = value; }
        }
    }
}
