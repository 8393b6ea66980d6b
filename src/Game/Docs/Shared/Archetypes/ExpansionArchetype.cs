/*
 * Holds an expansion's Cost, Time and Xp as serialized fields; it keeps the base Archetype URL
 * prefix and instance type and matches no tags.
 */
using System;
using System.Collections.Generic;
using Framework.Utils;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class ExpansionArchetype : Archetype, ITaggable
    {
        #region Prices & Rewards Properties
        [SerializeField]
        Currency _cost;
        public Currency Cost { get { return _cost; } set { _cost = value; } }
        #endregion
        #region Archetype Specific Properties        
        [SerializeField]
        float _time;
        public float Time { get { return _time; } set { _time = value; } }
        [SerializeField]
        float _xp;
        public float Xp { get { return _xp; } set { _xp = value; } }
        #endregion
        #region ITaggable
        /// <summary>
        /// Constant false: expansions never match a tag query.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
    }
}
