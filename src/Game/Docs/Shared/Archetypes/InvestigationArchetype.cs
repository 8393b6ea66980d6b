/*
 * Extends the building element data with a SkipCost and a Time, keeping the inherited Cost,
 * Building and Xp. Overriding GetArchetypeKind gives it its own Investigation URL prefix instead
 * of BuildingElement, and it pairs with InvestigationInstance.
 */
using System;
using System.Collections.Generic;
using Framework.Utils;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class InvestigationArchetype : BuildingElementArchetype, ITaggable
    {
        #region Archetype Specific Constants

        const string k_InvestigationKind = "Investigation";

        #endregion

        #region Prices & Rewards Properties
        [SerializeField]
        Currency _skipCost;
        [SerializeField]
        float _time;

        public Currency SkipCost { get { return _skipCost; } set { _skipCost = value; } }
        public float Time { get { return _time; } set { _time = value; } }
        #endregion
        #region Transition from game
        /// <summary>
        /// BuildingElementArchetype keeps the base ArchetypeInstance, so this override is what
        /// gives investigations InvestigationInstance.
        /// </summary>
        public override System.Type GetAssociatedInstanceType()
        {
            return typeof(InvestigationInstance);
        }
        #endregion
        #region Transition from server
        ///To support transition to the new json file stucture from the web. They come with the claims/archetypes prefix
        public override string GetArchetypeKind()
        {
            return k_InvestigationKind;
        }
        #endregion
        #region ITaggable
        /// <summary>
        /// Still returns false for every tag list.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
    }
}
