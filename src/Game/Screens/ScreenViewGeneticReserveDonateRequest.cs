/*
 * Collects the Inspector-assigned references for a screen with a donate tab and a request tab.
 * Each tab has an animal card with front and back panels, and the screen also has a request
 * refresh panel, a scrollable grid of donate slots and a price slider. The per-slot roots, buttons
 * and texts are grouped in the serializable DonateSlot class so the Inspector can edit a list of
 * slots. Every field is exposed through a getter-only property, and the class shows, hides and
 * fills nothing itself, so all visible state comes from the code that reads these references.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Framework.GUI;
using Framework.GUI.Controller;

namespace Game.Screens
{
public class ScreenViewGeneticReserveDonateRequest : ScreenView 
{	
	/// <summary>
	/// The Serializable attribute lets Unity store DonateSlot instances inside _donateSlots and
	/// edit them in the Inspector. Without it, that list would not be serialized. The public fields
	/// of DonateSlot are serialized without needing SerializeField.
	/// </summary>
	[Serializable]
	public class DonateSlot
	{
		/// <summary>
		/// These are plain GameObject references. Nothing in this class activates or deactivates
		/// them, so keeping a slot's roots and images consistent is left to the reading code.
		/// </summary>
		public GameObject RootNoAnimal;
		public GameObject RootAnimal;
		public GameObject ImageLock;
		public GameObject ImageHelicopter;
		/// <summary>
		/// Each slot holds five separate button references, and any button left unassigned in the
		/// Inspector reads as Unity's null object.
		/// </summary>
		public ControlInput ButtonAvailable;
		public ControlInput ButtonCoins;
		public ControlInput ButtonTickets;
		public ControlInput ButtonClaim;
		public ControlInput ButtonPlace;
		public Text TextCoins;
		public Text TextTickets;
		
		/// <summary>
		/// Each slot has three panel roots. The text fields below are grouped by their Front and
		/// Back prefixes, followed by the timer text and the Transferring object.
		/// </summary>
		public GameObject FrontPanelRoot;
		public GameObject BackPanelRoot;
		public GameObject TimePanelRoot;
		
		public ControlInput ButtonDescription;
		public ControlInput ButtonCancel;
		
		public Image FrontImageAnimal;
		public Text FrontTextAnimalName;
		public Text FrontTextAnimalLevel;
		public Text FrontTextAnimalPrice;
		
		public Text BackTextAnimalName;
		public Text BackTextAnimalDescription;
		public Text BackTextAnimalHabitat;
		/// <summary>
		/// This array has no initializer. Its length and order are whatever each slot's Inspector
		/// entry holds, independent of the screen-level _habitatIMGs.
		/// </summary>
		public GameObject[] BackHabitatsIMGs;
		public Text BackTextAnimalHabitatSize;
		public Text BackTextAnimalProductionCoins;
		
		public Text TextAnimalSendingTime;
		public GameObject Transferring;
	}
	
	[SerializeField]	
	private ControlInput _exitButton; 
	
	[SerializeField]
	private GameObject _gridRoot; 
	
	[SerializeField]
	private GameObject _donateSlotsRoot; 

	[SerializeField]
	private GameObject _panelRoot;
	
	/// <summary>
	/// The donate tab and the request tab each have a button plus an enabled object and a disabled
	/// object. These are independent references, so nothing here keeps the two states of a tab in
	/// sync.
	/// </summary>
	[SerializeField]
	private ControlInput _donateTab;
	
	[SerializeField]
	private GameObject _donateTabEnabled; 
	
	[SerializeField]
	private GameObject _donateTabDisabled;
	
	[SerializeField]
	private ControlInput _requestTab;
	
	[SerializeField]
	private GameObject _requestTabEnabled; 
	
	[SerializeField]
	private GameObject _requestTabDisabled; 

	[SerializeField]
	private ControlInput _donateButton;
	
	[SerializeField]
	private ControlInput _donateInfoButton;
	
	/// <summary>
	/// This field and _donateBackIcn are exposed further down as DonateInfoIcon and DonateBackIcon.
	/// Search by those property names when tracing where they are used.
	/// </summary>
	[SerializeField]
	private GameObject _donateInfoIcn; 

	[SerializeField]
	private GameObject _donateBackIcn; 
	
	/// <summary>
	/// The donate panel parallels the request panel below it, with a root, a front part holding an
	/// image and level, name and price texts, and a back part holding description texts. Only the
	/// donate side has an additional-cost text and a money input.
	/// </summary>
	[SerializeField]
	private GameObject _donatePanel;
	
	[SerializeField]
	private GameObject _donatePanelFront;
	
	[SerializeField]
	private Image _donatePanelImage;
	
	[SerializeField]
	private Text _donatePanelAnimalLevel;
	
	[SerializeField]
	private Text _donatePanelAnimalName;
		
	[SerializeField]
	private Text _donatePanelAnimalPrice;
	
	[SerializeField]
	private Text _donatePanelAnimalAdditionalCost;
	
	[SerializeField]
	private ControlInput _donatePanelInputMoney;

	[SerializeField]
	private GameObject _donatePanelBack;
	
	[SerializeField]
	private Text _donatePanelAnimalBackName;
	
	[SerializeField]
	private Text _donatePanelAnimalBackDescription;
	
	[SerializeField]
	private Text _donatePanelAnimalBackHabitat;
	
	[SerializeField]
	private Text _donatePanelAnimalBackHabitatSize;
	
	[SerializeField]
	private Text _donatePanelAnimalBackCoinsPerHour;
	
	/// <summary>
	/// This shared habitat image array is separate from the BackHabitatsIMGs array in each
	/// DonateSlot, so the two can differ in length and order.
	/// </summary>
	[SerializeField]
	private GameObject[] _habitatIMGs;
	
	[SerializeField]	
	private ControlInput _requestButton; 
	
	[SerializeField]	
	private ControlInput _requestInfoButton;
	
	[SerializeField]
	private GameObject _requestInfoIcn; 
	
	[SerializeField]
	private GameObject _requestBackIcn; 
	
	[SerializeField]
	private GameObject _requestPanel;
	
	[SerializeField]
	private GameObject _requestPanelFront;
	
	[SerializeField]
	private Image _requestPanelImage;
	
	[SerializeField]
	private Text _requestPanelAnimalLevel;
	
	[SerializeField]
	private Text _requestPanelAnimalName;

	[SerializeField]
	private Text _requestPanelAnimalPrice;
	
	[SerializeField]
	private GameObject _requestPanelBack;
	
	[SerializeField]
	private Text _requestPanelAnimalBackName;
	
	[SerializeField]
	private Text _requestPanelAnimalBackDescription;
	
	[SerializeField]
	private Text _requestPanelAnimalBackHabitat;
	
	[SerializeField]
	private Text _requestPanelAnimalBackHabitatSize;
	
	[SerializeField]
	private Text _requestPanelAnimalBackCoinsPerHour;
	
	/// <summary>
	/// The refresh panel has timer, money and video roots, one price icon and two sprites. The
	/// class does not choose between the coin sprite and the premium coin sprite; it only holds
	/// both, so a caller can assign either one to _requestRefreshPanelPriceIcon.
	/// </summary>
	[SerializeField]
	private GameObject _requestRefreshPanelRoot;
	
	[SerializeField]
	private GameObject _requestRefreshTimerRoot;
	
	[SerializeField]
	private GameObject _requestRefreshMoneyRoot;
	
	[SerializeField]
	private GameObject _requestRefreshVideoRoot;
	
	[SerializeField]
	private Text _requestRefreshPanelTime;
	
	[SerializeField]
	private Text _requestRefreshPanelPrice;
	
	[SerializeField]
	private Image _requestRefreshPanelPriceIcon;
	
	[SerializeField]
	private Sprite _requestRefreshPanelPriceCoinSprite;
	
	[SerializeField]
	private Sprite _requestRefreshPanelPricePremiumCoinSprite;
	
	[SerializeField]
	private ControlInput _requestRefreshPanelButton;
	
	[SerializeField]
	private ControlInput _requestRefreshPanelButtonVideo;
	
	/// <summary>
	/// The list starts empty, and the serialized slots from the Inspector replace it on load.
	/// DonateSlots returns this list by reference, so changes made through the property alter the
	/// slots that every reader sees.
	/// </summary>
	[SerializeField]
	private List<DonateSlot> _donateSlots = new List<DonateSlot>();
	
	/// <summary>
	/// _scrollView and _scrollRect are assigned separately, and nothing checks that the ScrollRect
	/// belongs to this GameObject.
	/// </summary>
	[SerializeField]
	private GameObject _scrollView;
	
	[SerializeField]
	private ScrollRect _scrollRect;
	
	[SerializeField]
	private ControlInput _priceSlider;
	
	/// <summary>
	/// The info buttons list starts empty and comes from the Inspector. Like DonateSlots, it is
	/// returned by reference rather than copied.
	/// </summary>
	[SerializeField]
	private List<ControlInput> _infoButtons = new List<ControlInput>();
	
	/// <summary>
	/// The properties follow a different order from the fields, but each one simply returns its own
	/// field.
	/// </summary>
	public ControlInput PriceSlider
	{
		get 
		{ 
			return _priceSlider;
		}
	}
	
	public List<DonateSlot> DonateSlots
	{
		get 
		{ 
			return _donateSlots;
		}
	}
	
	public ControlInput ExitButton
	{
		get 
		{ 
			return _exitButton;
		}
	}
	
	public GameObject GridRoot
	{
		get 
		{ 
			return _gridRoot;
		}
	}
	
	public GameObject DonateSlotsRoot
	{
		get 
		{ 
			return _donateSlotsRoot;
		}
	}

	public GameObject PanelRoot
	{
		get 
		{ 
			return _panelRoot;
		}
	}
	
	public ControlInput DonateTab
	{
		get 
		{ 
			return _donateTab;
		}
	}

	public GameObject DonateTabEnabled
	{
		get 
		{ 
			return _donateTabEnabled;
		}
	}

	public GameObject DonateTabDisabled
	{
		get 
		{ 
			return _donateTabDisabled;
		}
	}

	public ControlInput RequestTab
	{
		get 
		{ 
			return _requestTab;
		}
	}

	public GameObject RequestTabEnabled
	{
		get 
		{ 
			return _requestTabEnabled;
		}
	}

	public GameObject RequestTabDisabled
	{
		get 
		{ 
			return _requestTabDisabled;
		}
	}

	public ControlInput DonateButton
	{
		get 
		{ 
			return _donateButton;
		}
	}

	public ControlInput DonateInfoButton
	{
		get 
		{ 
			return _donateInfoButton;
		}
	}

	public GameObject DonatePanel
	{
		get 
		{ 
			return _donatePanel;
		}
	}
	
	public GameObject DonatePanelFront
	{
		get 
		{ 
			return _donatePanelFront;
		}
	}
	
	public GameObject DonatePanelBack
	{
		get 
		{ 
			return _donatePanelBack;
		}
	}
	
	public Image DonatePanelImage
	{
		get 
		{ 
			return _donatePanelImage;
		}
	}

	public Text DonatePanelAnimalLevel
	{
		get 
		{ 
			return _donatePanelAnimalLevel;
		}
	}

	public Text DonatePanelAnimalName
	{
		get 
		{ 
			return _donatePanelAnimalName;
		}
	}

	public Text DonatePanelAnimalPrice
	{
		get 
		{ 
			return _donatePanelAnimalPrice;
		}
	}
	
	public Text DonatePanelAnimalAdditionalCost
	{
		get 
		{ 
			return _donatePanelAnimalAdditionalCost;
		}
	}
	
	public ControlInput DonatePanelInputMoney
	{
		get 
		{ 
			return _donatePanelInputMoney;
		}
	}
	
	public Text DonatePanelAnimalBackName
	{
		get 
		{ 
			return _donatePanelAnimalBackName;
		}
	}
	
	public Text DonatePanelAnimalBackDescription
	{
		get 
		{ 
			return _donatePanelAnimalBackDescription;
		}
	}
	
	public Text DonatePanelAnimalBackHabitat
	{
		get 
		{ 
			return _donatePanelAnimalBackHabitat;
		}
	}
	
	public Text DonatePanelAnimalBackHabitatSize
	{
		get 
		{ 
			return _donatePanelAnimalBackHabitatSize;
		}
	}
	
	public Text DonatePanelAnimalBackCoinsPerHour
	{
		get 
		{ 
			return _donatePanelAnimalBackCoinsPerHour;
		}
	}

	public ControlInput RequestButton
	{
		get 
		{ 
			return _requestButton;
		}
	}

	public ControlInput RequestInfoButton
	{
		get 
		{ 
			return _requestInfoButton;
		}
	}

	public GameObject RequestPanel
	{
		get 
		{ 
			return _requestPanel;
		}
	}
	
	public GameObject RequestPanelFront
	{
		get 
		{ 
			return _requestPanelFront;
		}
	}
	
	public GameObject RequestPanelBack
	{
		get 
		{ 
			return _requestPanelBack;
		}
	}
	
	public Image RequestPanelImage
	{
		get 
		{ 
			return _requestPanelImage;
		}
	}

	public Text RequestPanelAnimalLevel
	{
		get 
		{ 
			return _requestPanelAnimalLevel;
		}
	}

	public Text RequestPanelAnimalName
	{
		get 
		{ 
			return _requestPanelAnimalName;
		}
	}

	public Text RequestPanelAnimalPrice
	{
		get 
		{ 
			return _requestPanelAnimalPrice;
		}
	}
	
	public Text RequestPanelAnimalBackName
	{
		get 
		{ 
			return _requestPanelAnimalBackName;
		}
	}
	
	public Text RequestPanelAnimalBackDescription
	{
		get 
		{ 
			return _requestPanelAnimalBackDescription;
		}
	}
	
	public Text RequestPanelAnimalBackHabitat
	{
		get 
		{ 
			return _requestPanelAnimalBackHabitat;
		}
	}
	
	public Text RequestPanelAnimalBackHabitatSize
	{
		get 
		{ 
			return _requestPanelAnimalBackHabitatSize;
		}
	}
	
	public Text RequestPanelAnimalBackCoinsPerHour
	{
		get 
		{ 
			return _requestPanelAnimalBackCoinsPerHour;
		}
	}
	
	public GameObject RequestRefreshPanelRoot
	{
		get 
		{ 
			return _requestRefreshPanelRoot;
		}
	}
			
	public GameObject RequestRefreshTimerRoot
	{
		get 
		{ 
			return _requestRefreshTimerRoot;
		}
	}
	
	public GameObject RequestRefreshMoneyRoot
	{
		get 
		{ 
			return _requestRefreshMoneyRoot;
		}
	}
	
	public GameObject RequestRefreshVideoRoot
	{
		get 
		{ 
			return _requestRefreshVideoRoot;
		}
	}
		
	public Text RequestRefreshPanelTime
	{
		get 
		{ 
			return _requestRefreshPanelTime;
		}
	}
	
	public Text RequestRefreshPanelPrice
	{
		get 
		{ 
			return _requestRefreshPanelPrice;
		}
	}

	public Image RequestRefreshPanelPriceIcon
	{
		get 
		{ 
			return _requestRefreshPanelPriceIcon;
		}
	}	
	
	public Sprite RequestRefreshPanelPriceCoinSprite
	{
		get 
		{ 
			return _requestRefreshPanelPriceCoinSprite;
		}
	}
	
	public Sprite RequestRefreshPanelPricePremiumCoinSprite
	{
		get 
		{ 
			return _requestRefreshPanelPricePremiumCoinSprite;
		}
	}

	public ControlInput RequestRefreshPanelButton
	{
		get
		{
			return _requestRefreshPanelButton;
		}
	}
	
	public ControlInput RequestRefreshPanelButtonVideo
	{
		get
		{
			return _requestRefreshPanelButtonVideo;
		}
	}
	
	public GameObject ScrollView
	{
		get 
		{ 
			return _scrollView;
		}
	}
	
	/// <summary>
	/// C# allows a property to have the same name as its type, so this property is named ScrollRect
	/// and returns the ScrollRect component.
	/// </summary>
	public ScrollRect ScrollRect
	{
		get 
		{ 
			return _scrollRect;
		}
	}
	
	/// <summary>
	/// Exposes _donateInfoIcn under the name DonateInfoIcon. The back, request info and request
	/// back icons below are exposed the same way.
	/// </summary>
	public GameObject DonateInfoIcon
	{
		get 
		{ 
			return _donateInfoIcn;
		}
	}
		
	public GameObject DonateBackIcon
	{
		get 
		{ 
			return _donateBackIcn;
		}
	}
	
	public GameObject[] HabitatIMGs
	{
		get 
		{ 
			return _habitatIMGs;
		}
	}
	
	public List<ControlInput> InfoButtons
	{
		get 
		{ 
			return _infoButtons;
		}
	}

	public GameObject RequestInfoIcon
	{
		get 
		{ 
			return _requestInfoIcn;
		}
	}
	
	public GameObject RequestBackIcon
	{
		get 
		{ 
			return _requestBackIcn;
		}
	}

}
}
