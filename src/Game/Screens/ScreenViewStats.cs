/*
 * Stats screen view. It holds the inspector references for an animal's detail panel, its help
 * popup, the name editing field and the per-stat rows, and exposes them through getters. It also
 * owns the rarity colour palette, which callers reach through GetRarityColor and GetShinyColor
 * rather than through properties. The view sets nothing on its own; texts, toggles and images are
 * updated by the code that reads these getters.
 */
namespace Game.Screens
{
    using Framework.GUI;
    using Framework.GUI.Controller;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScreenViewStats : ScreenView
    {
        #region Inspector

        /// <summary>
        /// The help popup object has its own close button, CloseHelpPopupButton, separate from the
        /// screen's CloseButton.
        /// </summary>
        [SerializeField]
        private GameObject _HelpPopupObject;

        [SerializeField]
        private GameObject _AnimalInfoObject;

        [SerializeField]
        private GameObject _PlusObject;

        [SerializeField]
        private GameObject _NameTextFieldObject;

        [SerializeField]
        private GameObject _NameTextObject;

        [SerializeField]
        private ControlInput _CloseHelpPopupButton;

        [SerializeField]
        private ControlInput _CloseButton;

        [SerializeField]
        private ControlInput _InvestigateButton;

        [SerializeField]
        private ControlInput _SelectAnimalButton;

        [SerializeField]
        private ControlInput _InfoButton;

        /// <summary>
        /// The InputField component and the two name GameObjects are exposed separately, and the
        /// view does not link them.
        /// </summary>
        [SerializeField]
        private InputField _NameTextField;

        [SerializeField]
        private Text _AnimalText;

        [SerializeField]
        private Text _AnimalLevelText;

        [SerializeField]
        private Text _AnimalRarityText;

        [SerializeField]
        private Text _CostText;

        [SerializeField]
        private Image _AnimalImage;

        /// <summary>
        /// An unset Color field is (0,0,0,0), fully transparent black, so each rarity colour must
        /// be chosen in the inspector to be visible.
        /// </summary>
        [SerializeField]
        private Color _commonColor;

        [SerializeField]
        private Color _uncommonColor;

        [SerializeField]
        private Color _rareColor;

        [SerializeField]
        private Color _mythicColor;

        [SerializeField]
        private Color _uniqueColor;

        [SerializeField]
        private Color _shinyColor;

        /// <summary>
        /// The stat arrays are sized in the inspector. The getters return the same array instances,
        /// so writing an element through a getter changes the view's own array.
        /// </summary>
        [SerializeField]
        private Text[] _FieldTexts;

        [SerializeField]
        private Text[] _ValuesText;

        [SerializeField]
        private Toggle[] _LockToggles;

        [SerializeField]
        private Image[] _StatBackgrounds;

        [SerializeField]
        private GameObject[] _LockGameObjects;
        #endregion

        #region Getters

        public GameObject HelpPopupObject
        {
            get { return _HelpPopupObject; }
        }

        public GameObject AnimalInfoObject
        {
            get { return _AnimalInfoObject; }
        }

        public GameObject PlusObject
        {
            get { return _PlusObject; }
        }

        public GameObject NameTextFieldObject
        {
            get { return _NameTextFieldObject; }
        }

        public GameObject NameTextObject
        {
            get { return _NameTextObject; }
        }

        public ControlInput CloseButton
        {
            get
            {
                return _CloseButton;
            }
        }

        public ControlInput SelectAnimalButton
        {
            get
            {
                return _SelectAnimalButton;
            }
        }

        public ControlInput InvestigateButton
        {
            get
            {
                return _InvestigateButton;
            }
        }

        public ControlInput InfoButton
        {
            get
            {
                return _InfoButton;
            }
        }

        public ControlInput CloseHelpPopupButton
        {
            get
            {
                return _CloseHelpPopupButton;
            }
        }

        public InputField NameTextField
        {
            get
            {
                return _NameTextField;
            }
        }

        public Text[] ValuesText
        {
            get { return _ValuesText; }
        }

        public Text[] FieldTexts
        {
            get { return _FieldTexts; }
        }

        public Toggle[] LockToggles
        {
            get { return _LockToggles; }
        }

        public GameObject[] LockGameObjects
        {
            get { return _LockGameObjects; }
        }

        public Image[] StatBackgrounds
        {
            get { return _StatBackgrounds; }
        }

        public Text AnimalLevelText
        {
            get { return _AnimalLevelText; }
        }

        public Text CostText
        {
            get { return _CostText; }
        }

        public Text AnimalText
        {
            get { return _AnimalText; }
        }

        public Text AnimalRarityText
        {
            get { return _AnimalRarityText; }
        }

        public Image AnimalImage
        {
            get { return _AnimalImage; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Shiny is kept apart from rarity: GetRarityColor never returns it, so callers pick this
        /// colour themselves.
        /// </summary>
        public Color GetShinyColor()
        {
            return _shinyColor;
        }

        /// <summary>
        /// Maps each of the five handled rarities to its serialized colour. For example, Rare
        /// returns _rareColor, and any other enum value falls to the default branch.
        /// </summary>
        public Color GetRarityColor(AnimalStat.RarityEnum rarity)
        {
            switch (rarity)
            {
                case AnimalStat.RarityEnum.Common:
                    return _commonColor;
                case AnimalStat.RarityEnum.Uncommon:
                    return _uncommonColor;
                case AnimalStat.RarityEnum.Rare:
                    return _rareColor;
                case AnimalStat.RarityEnum.Mythical:
                    return _mythicColor;
                case AnimalStat.RarityEnum.Unique:
                    return _uniqueColor;
                // Color.black is opaque, so a rarity outside the five cases still draws visibly,
                // unlike an unset serialized colour.
                default:
                    return Color.black;
            }
        }

        #endregion
    }
}
