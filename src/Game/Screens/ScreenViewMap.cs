using UnityEngine;
using Framework.Utils.Patterns;
using Framework.GUI;
using Framework.GUI.Controller;
using Game.Screens.Components;
using UnityEngine.UI;

namespace Game.Screens
{
	/// <summary>
	/// Screen view map.
	/// </summary>
	public class ScreenViewMap : ScreenView
	{
		/// <summary>
		/// The board to UI panel.
		/// </summary>
		[SerializeField] private RectTransform _boardToUIPanel;
		/// <summary>
		/// The menu object.
		/// </summary>
		[SerializeField] private GameObject _menuObject;
		/// <summary>
		/// The menu button objects.
		/// </summary>
		[SerializeField] private GameObject _menuButtonObjects;
		/// <summary>
		/// The menu animator.
		/// </summary>
		[SerializeField] private Animator _menuAnimator;
		/// <summary>
		/// The menu button.
		/// </summary>
		[SerializeField] private ControlInput _menuButton;
		/// <summary>
		/// The video rewards button.
		/// </summary>
		[SerializeField] private ControlInput _videoRewardsButton;
		/// <summary>
		/// The profile button.
		/// </summary>
		[SerializeField] private ControlInput _profileButton;
		/// <summary>
		/// The edit button.
		/// </summary>
		[SerializeField] private ControlInput _editButton;
		/// <summary>
		/// The inventory button.
		/// </summary>
		[SerializeField] private ControlInput _inventoryButton;
		/// <summary>
		/// The special shop button.
		/// </summary>
		[SerializeField] private ControlInput _specialShopButton;
		/// <summary>
		/// The achievements button.
		/// </summary>
		[SerializeField] private ControlInput _achievementsButton;
		/// <summary>
		/// The settings button.
		/// </summary>
		[SerializeField] private ControlInput _settingsButton;
		/// <summary>
		/// The button road1.
		/// </summary>
		[SerializeField] private ControlInput _buttonRoad1;
		/// <summary>
		/// The button road2.
		/// </summary>
		[SerializeField] private ControlInput _buttonRoad2;
		/// <summary>
		/// The button road3.
		/// </summary>
		[SerializeField] private ControlInput _buttonRoad3;
		/// <summary>
		/// The shop button.
		/// </summary>
		[SerializeField] private ControlInput _shopButton;
		/// <summary>
		/// The special offer button.
		/// </summary>
		[SerializeField] private ControlInput _specialOfferButton;
		/// <summary>
		/// The _special offer object.
		/// </summary>
		private GameObject _specialOfferGameObject;
		/// <summary>
		/// The external decoration.
		/// </summary>
		private GameObject _externalDecoration;
		/// <summary>
		/// The group habitat.
		/// </summary>
		[SerializeField] private HabitatInputBehaviour _groupHabitat;
		/// <summary>
		/// The building skip.
		/// </summary>
		[SerializeField] private BuildingSkipInputBehaviour _buildingSkip;
		/// <summary>
		/// The group edition mode.
		/// </summary>
		[SerializeField] private GameObject _groupEditionMode;
		/// <summary>
		/// The progess view.
		/// </summary>
		[SerializeField] private GameObject _progessView;
		/// <summary>
		/// The group buy mode.
		/// </summary>
		[SerializeField] private GameObject _groupBuyMode;
		/// <summary>
		/// The group place from inventory mode.
		/// </summary>
		[SerializeField] private GameObject _groupPlaceFromInventoryMode;
		/// <summary>
		/// The spawn pedestrian.
		/// </summary>
		[SerializeField] private GameObject _spawnPedestrian;
		/// <summary>
		/// The progress view parent.	
		/// </summary>
		[SerializeField] private GameObject _progressViewParent;
		/// <summary>
		/// The unlock region buttons parent.
		/// </summary>
		[SerializeField] private GameObject _unlockRegionButtonsParent;

		/// <summary>
		/// The exclamation mark arrow.
		/// </summary>
		[SerializeField] private Image _exclamationMarkArrow;
		/// <summary>
		/// The exclamation mark profile.
		/// </summary>
		[SerializeField] private Image _exclamationMarkProfile;

		/// <summary>
		/// The maintenance icon.
		/// </summary>
		[SerializeField] GameObject _maintenanceIcon;
		/// <summary>
		/// The maintenance date.
		/// </summary>
		[SerializeField] Text _maintenanceDate;

		/// <summary>
		/// Gets the board to UI panel.
		/// </summary>
		/// <value>The board to UI panel.</value>
		public RectTransform BoardToUIPanel{get{ return _boardToUIPanel; } }
		/// <summary>
		/// Gets the menu object.
		/// </summary>
		/// <value>The menu object.</value>
		public GameObject MenuObject{get{ return _menuObject; } }
		/// <summary>
		/// Gets the menu button objects.
		/// </summary>
		/// <value>The menu button objects.</value>
		public GameObject MenuButtonObjects{get{ return _menuButtonObjects; } }
		/// <summary>
		/// Gets the menu animator.
		/// </summary>
		/// <value>The menu animator.</value>
		public Animator MenuAnimator{get{ return _menuAnimator; } }
		/// <summary>
		/// Gets the menu button.
		/// </summary>
		/// <value>The menu button.</value>
		public ControlInput MenuButton{get{ return _menuButton; } }
		/// <summary>
		/// Gets the video rewards button.
		/// </summary>
		/// <value>The video rewards button.</value>
		public ControlInput VideoRewardsButton{get{ return _videoRewardsButton; } }
		/// <summary>
		/// Gets the profile button.
		/// </summary>
		/// <value>The profile button.</value>
		public ControlInput ProfileButton{get{ return _profileButton; } }
		/// <summary>
		/// Gets the edit button.
		/// </summary>
		/// <value>The edit button.</value>
		public ControlInput EditButton{get{ return _editButton; } }
		/// <summary>
		/// Gets the inventory button.
		/// </summary>
		/// <value>The inventory button.</value>
		public ControlInput InventoryButton{get{ return _inventoryButton; } }
		/// <summary>
		/// Gets the special shop button.
		/// </summary>
		/// <value>The special shop button.</value>
		public ControlInput SpecialShopButton{get{ return _specialShopButton; } }
		/// <summary>
		/// Gets the achievements button.
		/// </summary>
		/// <value>The achievements button.</value>
		public ControlInput AchievementsButton{get { return _achievementsButton; } }
		/// <summary>
		/// Gets or sets the settings button.
		/// </summary>
		/// <value>The settings button.</value>
		public ControlInput SettingsButton{get { return _settingsButton; } set { _settingsButton = value; } }

		/// <summary>
		/// Gets the shop button.
		/// </summary>
		/// <value>The shop button.</value>
		public ControlInput ShopButton {get{ return _shopButton; } }

		/// <summary>
		/// Gets the special offer button.
		/// </summary>
		/// <value>The special offer button.</value>
		public ControlInput SpecialOfferButton {get{ return _specialOfferButton; } }
		/// <summary>
		/// Gets the special offer game object.
		/// </summary>
		/// <value>The special offer game object.</value>
		public GameObject SpecialOfferGameObject{ get{ if(_specialOfferGameObject == null){ _specialOfferGameObject = _specialOfferButton.gameObject; } return _specialOfferGameObject;} }
		/// <summary>
		/// Gets or sets the button road1.
		/// </summary>
		/// <value>The button road1.</value>
		public ControlInput ButtonRoad1 {get{ return _buttonRoad1; } set { _buttonRoad1 = value; } }
		/// <summary>
		/// Gets or sets the button road2.
		/// </summary>
		/// <value>The button road2.</value>
		public ControlInput ButtonRoad2 {get{ return _buttonRoad2; } set { _buttonRoad2 = value; } }
		/// <summary>
		/// Gets or sets the button road3.
		/// </summary>
		/// <value>The button road3.</value>
		public ControlInput ButtonRoad3 {get{ return _buttonRoad3; } set { _buttonRoad3 = value; } }
		/// <summary>
		/// Gets the progess view.
		/// </summary>
		/// <value>The progess view.</value>
		public GameObject ProgessView {get{ return _progessView; } set { _progessView = value; } }
		/// <summary>
		/// Gets the group habitat.
		/// </summary>
		/// <value>The group habitat.</value>
		public HabitatInputBehaviour GroupHabitat {get{ return _groupHabitat; } }
		/// <summary>
		/// Gets the building skip.
		/// </summary>
		/// <value>The building skip.</value>
		public BuildingSkipInputBehaviour BuildingSkip {get {return _buildingSkip; } }

		/// <summary>
		/// Gets the group edition mode.
		/// </summary>
		/// <value>The group edition mode.</value>
		public GameObject GroupEditionMode { get { return _groupEditionMode; } }

		/// <summary>
		/// Gets the group buy mode.
		/// </summary>
		/// <value>The group buy mode.</value>
		public GameObject GroupBuyMode { get { return _groupBuyMode; } }
		/// <summary>
		/// Gets the group place from inventory mode.
		/// </summary>
		/// <value>The group place from inventory mode.</value>
		public GameObject GroupPlaceFromInventoryMode { get { return _groupPlaceFromInventoryMode; } }

		/// <summary>
		/// Gets or sets the spawn pedestrian.
		/// </summary>
		/// <value>The spawn pedestrian.</value>
		public GameObject SpawnPedestrian {get{ return _spawnPedestrian; } set { _spawnPedestrian = value; } }
		/// <summary>
		/// Gets the progress view parent.
		/// </summary>
		/// <value>The progress view parent.</value>
		public GameObject ProgressViewParent {get{ return _progressViewParent; } }
		/// <summary>
		/// Gets the unlock region buttons parent.
		/// </summary>
		/// <value>The unlock region buttons parent.</value>
		public GameObject UnlockRegionButtonsParent {get{ return _unlockRegionButtonsParent; } }

		/// <summary>
		/// Gets the exclamation mark arrow.
		/// </summary>
		/// <value>The exclamation mark arrow.</value>
		public Image ExclamationMarkArrow { get { return _exclamationMarkArrow; } }
		/// <summary>
		/// Gets the exclamation mark profile.
		/// </summary>
		/// <value>The exclamation mark profile.</value>
		public Image ExclamationMarkProfile { get { return _exclamationMarkProfile; } }

		/// <summary>
		/// Gets or sets the maintenance icon.
		/// </summary>
		/// <value>The maintenance icon.</value>
		public GameObject MaintenanceIcon { get{ return _maintenanceIcon; } set{ _maintenanceIcon = value; } }
		/// <summary>
		/// Gets or sets the maintenance date.
		/// </summary>
		/// <value>The maintenance date.</value>
		public Text MaintenanceDate { get { return _maintenanceDate; } set { _maintenanceDate = value; } }

		/// <summary>
		/// Gets or sets the external decoration.
		/// </summary>
		/// <value>The external decoration.</value>
		public GameObject ExternalDecoration{get{ return _externalDecoration; } set{ _externalDecoration = value; } }

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			// Awake only defers to the base screen view; the special offer object is not cached
			// here but lazily on first read of SpecialOfferGameObject, which throws if the special
			// offer button is unassigned at that point.
			base.Awake();
		}

		/// <summary>
		/// Raises the block object event.
		/// </summary>
		/// <param name="order">Order.</param>
		/// <param name="obj">Object.</param>
		public override void OnBlockObject(string order, GameObject obj)
		{
			// Only the "Center" order is handled, compared by exact, case-sensitive string; any
			// other order is ignored without calling the base implementation.
			if(order == "Center") 
			{
				// Moves the board camera over time to the blocked object's world position, passing
				// a zero vector as the second argument. This assumes the BoardBehaviour singleton
				// and its camera exist and that obj is not null; any of those missing throws here.
				Singleton<BoardBehaviour>.Instance.CameraBehaviour.CenterOverTime(obj.transform.position, Vector3.zero);
			}
		}
	}
}
