/*
 * Holds the inventory screen's references and returns each unchanged through a getter. These are
 * close, place and delete buttons, three category toggles, the item scroll, an empty-list text,
 * and a selected-item panel with level, production, nickname, name and image parts. It also holds
 * a volume value and two scale vectors for callers to read.
 */
using UnityEngine;
using UnityEngine.UI;


using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;

namespace Game.Screens
{
    public class ScreenViewInventory : ScreenView
    {
        [SerializeField]
        private ControlInput _closeButton;
        [SerializeField]
        private ControlInput _placeButton;
        [SerializeField]
        private ControlInput _deleteButton;
        /// <summary>
        /// One toggle per category; this class doesn't group them or react to their changes, so any
        /// one-at-a-time behaviour comes from their scene setup or from callers.
        /// </summary>
        [SerializeField]
        private Toggle _animalsToggle;
        [SerializeField]
        private Toggle _buildingsToggle;
        [SerializeField]
        private Toggle _decorationsToggle;
        [SerializeField]
        private ScrollRect _scrollInventoryItems;
        /// <summary>
        /// _noItemsText is a GameObject rather than a Text, so callers can only show or hide it.
        /// </summary>
        [SerializeField]
        private GameObject _noItemsText;
        [SerializeField]
        private GameObject _selectedItemPanel;
        [SerializeField]
        private GameObject _selectedItemLevel;
        /// <summary>
        /// Production has two sibling objects, one for coins and one for tickets, plus a shared
        /// production text.
        /// </summary>
        [SerializeField]
        private GameObject _selectedItemProduction;
        [SerializeField]
        private GameObject _selectedItemProductionCoins;
        [SerializeField]
        private GameObject _selectedItemProductionTickets;
        [SerializeField]
        private GameObject _selectedItemNick;
        [SerializeField]
        private Text _selectedItemName;
        [SerializeField]
        private Text _selectedItemLevelText;
        [SerializeField]
        private Text _selectedItemProductionText;
        [SerializeField]
        private Text _selectedItemNickText;
        [SerializeField]
        private Image _selectedItemImage;

        // Scales
        [SerializeField]
        private float _bigVolume = 6;
        /// <summary>
        /// Both scale vectors default to (1, 1, 1), since new Vector3(1,1,1) equals Vector3.one.
        /// Until the inspector sets them, BigAnimalScale and NormalAnimalScale are identical;
        /// _bigVolume above defaults to 6.
        /// </summary>
        [SerializeField]
        private Vector3 _BigAnimalsScale = Vector3.one;
        [SerializeField]
        private Vector3 _NormalAnimalsScale = new Vector3(1,1,1);

        public ControlInput CloseButton
        {
            get
            {
                return _closeButton;
            }
        }

        public ControlInput PlaceButton
        {
            get
            {
                return _placeButton;
            }
        }

        public ControlInput DeleteButton
        {
            get
            {
                return _deleteButton;
            }
        }

        public Toggle AnimalsToggle
        {
            get
            {
                return _animalsToggle;
            }
        }

        public Toggle BuildingsToggle
        {
            get
            {
                return _buildingsToggle;
            }
        }

        public Toggle DecorationsToggle
        {
            get
            {
                return _decorationsToggle;
            }
        }

        public ScrollRect ScrollItemsInventory
        {
            get
            {
                return _scrollInventoryItems;
            }
        }

        public float BigVolume
        {
            get
            {
                return _bigVolume;
            }
        }

        /// <summary>
        /// Vector3 getters return copies, so editing the returned scale doesn't change the stored
        /// one.
        /// </summary>
        public Vector3 BigAnimalScale
        {
            get
            {
                return _BigAnimalsScale;
            }
        }

        public Vector3 NormalAnimalScale
        {
            get
            {
                return _NormalAnimalsScale;
            }
        }

        public GameObject NoItemsText 
        {
            get{
                return _noItemsText;
            }
        }

        public GameObject SelectedItemPanel 
        {
            get{
                return _selectedItemPanel;
            }
        }

        public GameObject SelectedItemLevel
        {
            get
            {
                return _selectedItemLevel;
            }
        }

        public GameObject SelectedItemProduction
        {
            get
            {
                return _selectedItemProduction;
            }
        }

        public GameObject SelectedItemProductionCoins
        {
            get{
                return _selectedItemProductionCoins;
            }
        }

        public GameObject SelectedItemProductionTickets
        {
            get{
                return _selectedItemProductionTickets;
            }
        }

        public Text SelectedItemName
        {
            get
            {
                return _selectedItemName;
            }
        }

        public GameObject SelectedItemNick
        {
            get{
                return _selectedItemNick;
            }
        }

        public Text SelectedItemNickText
        {
            get{
                return _selectedItemNickText;
            }
        }

        public Text SelectedItemLevelText
        {
            get
            {
                return _selectedItemLevelText;
            }
        }

        public Text SelectedItemProductionText
        {
            get
            {
                return _selectedItemProductionText;
            }
        }

        public Image SelectedItemImage
        {
            get
            {
                return _selectedItemImage;
            }
        }
    }
}
