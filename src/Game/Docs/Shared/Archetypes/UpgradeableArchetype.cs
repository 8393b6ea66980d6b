/*
 * Base for archetypes that can be upgraded. It holds cost, deploy time, XP and maximum level, all
 * kept by Unity through SerializeField.
 */
using System;
using Framework.IO.DocumentService;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
    public abstract class UpgradeableArchetype : Archetype 
    {        
        [SerializeField]
        private Currency _cost = new Currency();
        public Currency Cost
        {
            get { return _cost; }
            set { _cost = value; }
        }

        [SerializeField]
        private float _deployTime;
        public float DeployTime
        {
            get { return _deployTime; }
            set { _deployTime = value; }
        }

        [SerializeField]
	    private int _xp;        

        public int XP
        {
            get { return _xp; }
            set { _xp = value; }
        }

        [SerializeField]
        private int _maxLevel;

        public int MaxLevel
        {
            get { return _maxLevel; }
            set { _maxLevel = value; }
        }

    }    
}
