/*
 * Base for archetypes that take up space on the board, built on top of the upgrade data it
 * inherits. It adds a footprint given by Width and Height, a placeable type and a coin cap. It
 * also holds road generation, maintenance and security blocking, an instance limit, and whether
 * the item can be moved to inventory.
 */
using System;
using Game.Docs.Shared.Archetypes;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
    public abstract class PlaceableArchetype : UpgradeableArchetype
    {
        /// <summary>
        /// Unity serializes this private field because it carries SerializeField.
        /// </summary>
        [SerializeField]
        private int _width;

        [SerializeField]
        private int _height;
		/// <summary>
		/// These four fields carry no SerializeField, so Unity's serializer leaves them out even
		/// though the fields around them are included.
		/// </summary>
		private bool _bBlockedByMaintenance;
        private bool _bBlockedBySecurity;
        private int _iMaxInstances;
        private bool _bMovableToInventory;

        /// <summary>
        /// Default prefab path, shared by every placeable archetype as a constant.
        /// </summary>
        public const string DefaultAssetBundle = "Assets/Game/Prefabs/Habitats/Default.prefab";


        [SerializeField]
        private ePlaceableType _placeableType;

        [SerializeField]
        private int _capCoins = 75; //default value overriden in archetype

        [SerializeField]
        private bool _generateRoads;
        public PlaceableArchetype()
        {
            // Road generation starts off. Data can turn it on through GenerateRoads.
            _generateRoads = false;
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public ePlaceableType PlaceableType
        {
            get { return _placeableType; }            
			set { _placeableType = value; }
        }

        public int CapCoins
        {
            get { return _capCoins; }
            set { _capCoins = value; }
        }

        public bool GenerateRoads
        {
            get { return _generateRoads; }
            set { _generateRoads = value; }
        }

        public bool BlockedByMaintenance
        {
            get { return _bBlockedByMaintenance; }
            set { _bBlockedByMaintenance = value; }
        }

        public bool BlockedBySecurity
        {
            get { return _bBlockedBySecurity; }
            set { _bBlockedBySecurity = value; }
        }

        public int MaxInstances
        {
            get { return _iMaxInstances; }
            set { _iMaxInstances = value; }
        }

        public bool MovableToInventory
        {
            get { return _bMovableToInventory; }
            set { _bMovableToInventory = value; }
        }
    }
}
