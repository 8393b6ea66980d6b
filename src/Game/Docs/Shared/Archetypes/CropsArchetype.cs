/*
 * Holds a crop definition: growing Time, Food yield, a Cost and a SkipCost, and the hothouse level
 * required plus a hothouse food modifier. It maps to CropInstance at runtime and to the Crop URL
 * prefix, and matches no tags.
 */
using System;
using System.Collections.Generic;
using Framework.Utils;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class CropsArchetype : Archetype, ITaggable
    {
        #region Archetype Specific Constants
        public const string DefaultAssetBundle = "Assets/Game/Prefabs/Main/CropsData/Default.prefab";
        #endregion 
        #region Prices & Rewards Properties
        [SerializeField]
        Currency _cost;
        /// <summary>
        /// Has no SerializeField, so Unity does not store it, unlike _cost just above; it must be
        /// assigned through SkipCost.
        /// </summary>
        Currency _skipCost;
        public Currency Cost { get { return _cost; } set { _cost = value; } }
        public Currency SkipCost { get { return _skipCost; } set { _skipCost = value; } }
        #endregion
        #region Archetype Specific Properties 
        [SerializeField]
        float _time;
        [SerializeField]
        float _food;

        public float Time { get { return _time; } set { _time = value; } }
        public float Food { get { return _food; } set { _food = value; } }

        /// <summary>
        /// Stored as given with no range check; how the level requirement and the food modifier are
        /// applied is up to the code that reads them.
        /// </summary>
        [SerializeField]
        int _hotHouseLevelRequired;
        public int HotHouseLevelRequired
        {
            get { return _hotHouseLevelRequired; }
            set { _hotHouseLevelRequired = value; }
        }

        [SerializeField]
        float _hotHouseFoodModifier;
        public float HotHouseFoodModifier
        {
            get { return _hotHouseFoodModifier; }
            set { _hotHouseFoodModifier = value; }
        }

        #endregion
        #region Transition from game
        /// <summary>
        /// Lets callers build a CropInstance for this archetype instead of the base
        /// ArchetypeInstance.
        /// </summary>
        public override System.Type GetAssociatedInstanceType()
        {
            return typeof(CropInstance);
        }
        #endregion
        #region Transition from server
        ///To support transition to the new json file stucture from the web. They come with the claims/archetypes prefix. 
        const string k_CropKind = "Crop";
        public override string GetArchetypeKind()
        {
            return k_CropKind;
        }
        #endregion
        #region ITaggable
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
    }
}
