/*
 * Defines a decoration archetype on top of PlaceableArchetype, adding a decoration type used for
 * tag matching and Area, Bonus and BonusModifier values. It reports the Decoration kind and pairs
 * with DecorationInstance.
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
    public class DecorationArchetype : PlaceableArchetype
    {
        #region Archetype Specific Constants
        const string k_DecorationKind = "Decoration";
        #endregion
        #region Archetype Specific Properties

        [SerializeField]
        eDecorationType _decorationType;

        public eDecorationType DecorationType { get { return _decorationType; } set { _decorationType = value; } }
        #endregion
        #region Transition from game
        public override System.Type GetAssociatedInstanceType()
        {
            return typeof(DecorationInstance);
        }
        #endregion
        #region Transition from server
        ///To support transition to the new json file stucture from the web. They come with the claims/archetypes prefix
        public override string GetArchetypeKind()
        {
            return k_DecorationKind;
        }
        #endregion
        #region ITaggable
        /// <summary>
        /// Matches when ITaggableHelper accepts either the general Decoration archetype type or
        /// this item's own decoration type, so one tag list can select all decorations or only one
        /// type.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return
                ITaggableHelper.TagMatch(eArchetypeType.Decoration, tags) ||
                ITaggableHelper.TagMatch(_decorationType, tags);
        }
        #endregion

        /// <summary>
        /// Auto-properties with no SerializeField backing, so Unity's serializer does not store
        /// them.
        /// </summary>
        public int Area { get; set; }

        public float Bonus { get; set; }

        public float BonusModifier { get; set; }
    }
}
