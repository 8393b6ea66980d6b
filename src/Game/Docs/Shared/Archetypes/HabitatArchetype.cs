/*
 * Defines a habitat archetype on top of PlaceableArchetype: its habitat type, a coin-cap increment
 * per level upgrade and a yielding modifier. It reports the Habitat kind, pairs with
 * HabitatInstance, and answers tag queries by archetype type or habitat type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Framework.Utils;
using Game.Docs.Shared.Archetypes;
using Framework.Localize;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class HabitatArchetype : PlaceableArchetype
    {
        #region Archetype Specific Constants        
        /// <summary>
        /// Public, unlike the other kind constants, so outside code can compare against the Habitat
        /// URL prefix without an instance.
        /// </summary>
        public const string HabitatKind = "Habitat";
        #endregion
        #region Archetype Specific Properties

        [SerializeField]
        HabitatType _habitatType;

        [SerializeField]
        int _capCoinIncrementBylvlUpgrade;
        [SerializeField]
        float _yieldingModifier;

        public HabitatType HabitatType { get { return _habitatType; } set { _habitatType = value; } }
        public int CapCoinIncrementBylvlUpgrade { get { return _capCoinIncrementBylvlUpgrade; } set { _capCoinIncrementBylvlUpgrade = value; } }
        public float YieldingModifier { get { return _yieldingModifier; } set { _yieldingModifier = value; } }
        #endregion
        #region Transition from server
        ///To support transition to the new json file stucture from the web. They come with the claims/archetypes prefix
        public override string GetArchetypeKind()
        {
            return HabitatKind;
        }
        #endregion
        #region Transition from game
        public override System.Type GetAssociatedInstanceType()
        {
            return typeof(HabitatInstance);
        }
        #endregion
        #region ITaggable
        /// <summary>
        /// True when ITaggableHelper matches either the Habitat archetype type or this habitat's
        /// own type, so a tag list can select every habitat or only one type.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return
                ITaggableHelper.TagMatch(eArchetypeType.Habitat, tags) ||
                ITaggableHelper.TagMatch(_habitatType, tags);
        }
        #endregion
    }
}
