/*
 * Holds the inspector-wired widgets of one screen view, none of which this class drives: two tabs,
 * each with enabled and disabled variants and its own panel, an animal list and a breed scroll,
 * and info, description and free panels. It also holds Text and Image slots for one animal's
 * details, an array of habitat objects, and a set-free confirmation panel with confirm and cancel
 * buttons. Each reference is a private serialized field filled from the scene or prefab and handed
 * out through a property. The class adds no logic beyond these accessors, so showing, hiding and
 * filling the objects is left to the code that reads them.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Game.Screens.Components;
using Framework;

namespace Game.Screens
{
    public class ScreenViewAdnCenter : Framework.GUI.ScreenView
    {
		/// <summary>
		/// The fields are private but marked SerializeField, so Unity stores the references
		/// assigned in the inspector. Renaming a field drops its stored reference, and a slot left
		/// empty reads back as null through its property.
		/// </summary>
		[SerializeField]	private ControlInput _exitButton;
		[SerializeField]	private ScrollItemsCrossBehaviour _scrollItemsCrossBehaviour;
		[SerializeField]	private ControlInput _hybridTab;
		[SerializeField]	private ControlInput _adnCenterTab;
		/// <summary>
		/// Each tab has an enabled and a disabled variant, and below, its own panel. This class
		/// toggles none of them, so code that switches tabs has to set both variants and both
		/// panels itself.
		/// </summary>
		[SerializeField]	private GameObject _hybridTabEnabled;
		[SerializeField]	private GameObject _hybridTabDisabled;
        [SerializeField]	private GameObject _adnCenterTabEnabled;
		[SerializeField]	private GameObject _adnCenterTabDisabled;
		[SerializeField]	private GameObject _hybridPanel;
		[SerializeField]	private GameObject _adnCenterPanel;
		[SerializeField]	private GameObject _animalList;
		[SerializeField]	private ControlInput _infoButton;
		[SerializeField]	private ControlInput _infoPopupButton;
		[SerializeField]	private ControlInput _freeButton;
		[SerializeField]	private GameObject _infoPanel;
		[SerializeField]	private GameObject _descriptionPanel;
		[SerializeField]	private GameObject _freePanel;
		/// <summary>
		/// These two icons are held as GameObject rather than Image, so only their active state and
		/// transform can be reached without a GetComponent call.
		/// </summary>
		[SerializeField]	private GameObject _infoIconPanelImage;
		[SerializeField]	private GameObject _infoBackIconPanelImage;
		[SerializeField]	private ScrollRect _breedScroll;
		/// <summary>
		/// The animal name has two separate Text slots, exposed as AnimalNameInfo and
		/// AnimalNameDes, so a name shown in both places has to be written to each one.
		/// </summary>
		[SerializeField]	private Text _animalNameTextInfoPanel;
        [SerializeField]	private Text _animalNameTextDesPanel;
		[SerializeField]	private Text _animalDescription;
		[SerializeField]	private Text _animalHabitat;
        [SerializeField]	private Text _animalCoinsPerHour;
		[SerializeField]	private Text _animalLevelText;
		[SerializeField]	private Text _animalTotalADNText;
		[SerializeField]	private Text _animalADNBonusText;
		[SerializeField]	private Text _animalCurrentADNText;
		[SerializeField]	private Text _animalExtraADNText;
        /// <summary>
        /// Only the animal image can be swapped through its property; the coin and ticket icons are
        /// get-only.
        /// </summary>
        [SerializeField] 	private Image _animalImage;
		[SerializeField]	private Image _coinIcon;
		[SerializeField]	private Image _ticketIcon;
		/// <summary>
		/// The property returns this same array, so any change to its elements is seen by every
		/// reader.
		/// </summary>
		[SerializeField]	private GameObject[] _habitats;
		[SerializeField]	private GameObject _noAnimalText;
		[SerializeField]	private GameObject _panelConfirmationSetFree;
		[SerializeField]	private ControlInput _buttonConfirmationSetFree;
		[SerializeField]	private ControlInput _buttonCancelSetFree;

		public ControlInput ExitButton{ get{ return _exitButton; } }
		public ScrollItemsCrossBehaviour ScrollItemsCross{ get{ return _scrollItemsCrossBehaviour; } }
		public ControlInput HybridTab{ get{ return _hybridTab; } }
		public GameObject HybridTabEnabled{ get{ return _hybridTabEnabled; } }
		public GameObject HybridTabDisabled{ get{ return _hybridTabDisabled; } }
		public ControlInput AdnCenterTab{ get{ return _adnCenterTab; } }
		public GameObject AdnCenterTabEnabled{ get{ return _adnCenterTabEnabled; } }
		public GameObject AdnCenterTabDisabled{ get{ return _adnCenterTabDisabled; } }
		public GameObject HybridPanel{ get{ return _hybridPanel; } }
		public GameObject AdnCenterPanel{ get{ return _adnCenterPanel; } }
		public GameObject AnimalList { get { return _animalList;} }
		public ControlInput	InfoButton{ get{ return _infoButton; } }
		public ControlInput	InfoPopupButton{ get{ return _infoPopupButton; } }
		public ControlInput	FreeButton{ get{ return _freeButton; } }
		public GameObject   InfoPanel{ get{ return _infoPanel; } }
		public GameObject   DescriptionPanel{ get{ return _descriptionPanel; } }
		public GameObject   NoAnimalText{ get{ return _noAnimalText; } }
		public GameObject   FreePanel{ get{ return _freePanel; } }
		public GameObject   InfoIconPanelImage{ get{ return _infoIconPanelImage; } }
		public GameObject   InfoBackIconPanelImage{ get{ return _infoBackIconPanelImage; } }
		public ScrollRect BreedScroll{ get { return _breedScroll; } }
		/// <summary>
		/// The Text properties from here down, and AnimalImage, also have setters. A setter
		/// replaces the referenced component and does not change what that component displays; to
		/// update shown text, set .text on the returned component instead.
		/// </summary>
		public Text AnimalNameInfo { get{ return _animalNameTextInfoPanel; } set{ _animalNameTextInfoPanel = value; } }
		public Text AnimalNameDes { get{ return _animalNameTextDesPanel; } set{ _animalNameTextDesPanel = value; } }
		public Text AnimalDescription { get{ return _animalDescription; } set{ _animalDescription = value; } }
		public Text AnimalCoinsPerHour{ get{ return _animalCoinsPerHour; } set{ _animalCoinsPerHour = value; } }
		public Text AnimalHabitat { get{ return _animalHabitat; } set{ _animalHabitat = value; } }
		public Text AnimalLevel { get{ return _animalLevelText; } set{ _animalLevelText = value; } }
		public Text AnimalTotalADN { get{ return _animalTotalADNText; } set{ _animalTotalADNText = value; } }
		public Text AnimalBonusADN { get{ return _animalADNBonusText; } set{ _animalADNBonusText = value; } }
		public Text AnimalCurrentADN { get{ return _animalCurrentADNText; } set{ _animalCurrentADNText = value; } }
		public Text AnimalExtraADN { get{ return _animalExtraADNText; } set{ _animalExtraADNText = value; } }
		public Image AnimalImage { get{ return _animalImage; } set{ _animalImage = value; } }
		public Image CoinImage { get { return _coinIcon; } }
		public Image TicketImage { get { return _ticketIcon; } }
		public GameObject[] Habitats { get { return _habitats; } }
		public GameObject PanelConfirmationSetFree{ get { return _panelConfirmationSetFree; } }
		public ControlInput ButtonConfirmationSetFree{ get { return _buttonConfirmationSetFree; } }
		public ControlInput ButtonCancelSetFree{ get { return _buttonCancelSetFree; } }
	}
}
