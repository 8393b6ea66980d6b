/*
 * Defines the data for a building element archetype: a Cost currency, an owning Building string,
 * event satisfaction points and an XP reward, plus three generic float values and a dependence
 * string. Its kind is BuildingElement, so GetURL produces BuildingElement/<id>, and it matches no
 * tag list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class BuildingElementArchetype : Archetype, ITaggable
    {
        #region Constants
        public const string DefaultAssetBundle = "Assets/Game/Prefabs/BuildingElements/Default.prefab";
        #endregion
        #region Prices & Rewards Properties
        [SerializeField]
        Currency _cost;
        public Currency Cost { get { return _cost; } set { _cost = value; } }
        #endregion
        #region Archetype Specific Properties
        [SerializeField]
        string _building;
        public string Building { get { return _building; } set { _building = value; } }

        [SerializeField]
        int _eventSatisfactionPoints;
        public int EventSatisfactionPoints { get { return _eventSatisfactionPoints; } set { _eventSatisfactionPoints = value; } }

        [SerializeField]
        float _xp;
        public float Xp { get { return _xp; } set { _xp = value; } }

        /// <summary>
        /// Unlike the fields above, the three values and _dependence carry no SerializeField, so
        /// Unity's serializer skips them and they are set only through their properties.
        /// </summary>
        private float _value1;
        public float Value1 { get { return _value1; } set { _value1 = value; } }

        private float _value2;
        public float Value2 { get { return _value2; } set { _value2 = value; } }

        private float _value3;
        public float Value3 { get { return _value3; } set { _value3 = value; } }

        private string _dependence = string.Empty;
        public string Dependence { get { return _dependence; } set { _dependence = value; } }
        #endregion
        #region Transition from server
        ///To support transition to the new json file stucture from the web. They come with the claims/archetypes prefix
        const string k_BuildingElementKind = "BuildingElement";
        public override string GetArchetypeKind()
        {
            return k_BuildingElementKind;
        }
        #endregion
        #region ITaggable
        /// <summary>
        /// Returns false for any list, so tag-based filtering never selects a building element.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
    }
}
