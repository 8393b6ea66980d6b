/*
 * Base state for buildings. It holds a construction stage that starts at InConstruction and an
 * inauguration date that starts at DateTime.MaxValue. It also holds accumulated coins with the
 * date they were last added, and a pending deploy flag. Deploy moves the building to Operative and
 * clears that flag, and subclasses can extend it because it is virtual.
 */
using System;
using Newtonsoft.Json;


namespace Game.Docs.Shared
{
	[Serializable]
	public class BuildingInstance : ArchetypeInstance
    {
        public enum eConstructionState
        {
            NotPlaced,
            InConstruction,
            ReadyToDeploy,
            Operative
        }

		private DateTime  _lastCoinsAccumDate;

		private float     _coinsAccumulated;

        private bool _bPendingDeploy;

        private DateTime  _dateToInaugurate = DateTime.MaxValue;
        private eConstructionState _constructionState = eConstructionState.InConstruction;

        public BuildingInstance()
		{
		}

        public DateTime DateToInaugurate
        {
            get { return _dateToInaugurate; }
            set { _dateToInaugurate = value; }
        }

        public eConstructionState ConstructionState
        {
            get { return _constructionState; }
            set{ _constructionState = value; }
        }

        public DateTime LastCoinsAccumDate
		{
			get{ return _lastCoinsAccumDate; }
			set{ _lastCoinsAccumDate = value; }
		}

		public float CoinsAccumulated
		{
			get{ return _coinsAccumulated; }
			set{ _coinsAccumulated = value; }
		}

        /// <summary>
        /// JsonIgnore keeps this flag out of JSON, so it is neither saved nor restored that way.
        /// </summary>
        [JsonIgnore]
        public bool PendingDeploy
        {
            get { return _bPendingDeploy; }
            set { _bPendingDeploy = value; }
        }

		public virtual void Deploy()
		{
			ConstructionState = eConstructionState.Operative;
			_bPendingDeploy = false;
		}
	}
}
