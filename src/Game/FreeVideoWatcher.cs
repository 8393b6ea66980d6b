/*
 * Decides whether a free video is offered, drawing from a pool that refills on a timer. Until the
 * "ZooDB" document can be fetched, each Update call only retries loading it. Once the document
 * loads, Update reads the pool size and refill period, starts with a full pool, and later resets
 * the pool to full whenever the period has passed. GetFreeVideo spends one unit per success, and
 * only when the pool is positive and at least one crop has been seeded.
 */
using UnityEngine;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using System;

namespace Game
{
    public class FreeVideoWatcher : Singleton<FreeVideoWatcher>
    {
        #region private members
        bool _bInit = false;

        int _iFreeVideoPoolSize = -1;
        /// <summary>
        /// Stays -1 until initialization, so GetFreeVideo's pool &gt; 0 check fails before the
        /// database has loaded.
        /// </summary>
        int _iFreeVideoPool = -1;

        DateTime _lastFreeVideoPoolUpdate = DateTime.MinValue;
        int _FreeVideoTimer = -1;

        #endregion

        #region public members
      
        #endregion

        #region constructor/destructor
        public override void Awake()
        {
            base.Awake();
        }

        #endregion

        #region public methods

        void Update()
        {
            if (!_bInit)
            {
                var zooGlobals = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
                if (zooGlobals != null)
                {
                    _iFreeVideoPoolSize = (int)zooGlobals.GetGlobalParam(GameConstants.StrFreeVideoPoolSize);
                    _iFreeVideoPool = (int)zooGlobals.GetGlobalParam(GameConstants.StrFreeVideoPoolSize);
                    _lastFreeVideoPoolUpdate = TimeSpanGame.Now();
                    _FreeVideoTimer = (int)zooGlobals.GetGlobalParam(GameConstants.StrFreeVideoTimer);
                    _bInit = true;
                }
            }
            else
            {
                // Refills to the full size rather than adding one. With a FreeVideoTimer of 300,
                // the pool is restored once more than 300 seconds have passed since the last
                // refill.
                if ( TimeSpanGame.Now() > _lastFreeVideoPoolUpdate + TimeSpan.FromSeconds(_FreeVideoTimer) )
                {
                    _iFreeVideoPool = _iFreeVideoPoolSize;
                    _lastFreeVideoPoolUpdate = TimeSpanGame.Now();
                }
            }
        }

        public bool GetFreeVideo()
        {
            ZooStats zooStats = Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats;
            if ( _iFreeVideoPool > 0 && zooStats.GetSpecificStat(ZooStats.eStat.CropSeeded, GameConstants.AnyCropStatId) > 0 ) 
            {
                var zooGlobals = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
                // Random.Range with int arguments excludes the upper bound, so iRoll is 0 to 99. A
                // probability of 30 succeeds on the 30 rolls 0 to 29.
                int iRoll = UnityEngine.Random.Range(0, 100);
                if (iRoll < (int)zooGlobals.GetGlobalParam(GameConstants.StrFreeVideoProbability))
                {
                    _iFreeVideoPool--;
                    return true;
                }
            }
            return false;
        }
   
        #endregion

        #region protected methods
        #endregion

        #region private methods
        #endregion
    }
}
