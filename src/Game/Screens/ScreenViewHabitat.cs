/*
 * Holds the habitat screen's scene references and hands them out through read-only properties.
 * These cover buttons, texts, habitat-type objects, video progress widgets, currency icons, the
 * food-truck feeding effects, and the animal info and confirmation panels. Nothing here reacts to
 * input or changes state: callers read a property and then drive the returned object themselves.
 * Each serialized field is filled from the scene or prefab, so the initializers below are only
 * defaults for a freshly added component. Arrays and lists come back as the same instances the
 * view holds, so callers share them, while the Vector3 and float properties return copies.
 */
using UnityEngine;

using System.Collections.Generic;

using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;
using Game.Screens.Components;

using UnityEngine.UI;
using Game.Docs.Shared;

namespace Game.Screens
{
    public class ScreenViewHabitat : ScreenView
    {
        /// <summary>
        /// ControlInput exposes OnInputClickEvent, as the IAP view uses it, so callers hook clicks
        /// on the object returned by ExitButton or LockedButton; this class forwards no clicks
        /// itself.
        /// </summary>
        [SerializeField] private ControlInput _exitButton;
        [SerializeField] private ControlInput _lockedButton;
        /// <summary>
        /// The two habitat texts are written by callers through TextHabitatYieldPerHour and
        /// TextHabitatBonus; this view never formats them.
        /// </summary>
        [SerializeField] private Text _textHabitatYieldPerHour;
        [SerializeField] private Text _textHabitatBonus;

        /// <summary>
        /// Seven separate habitat-type objects, each with its own getter; no field here records
        /// which one is current, so any choice between them is made by whoever toggles them.
        /// </summary>
        [SerializeField] private GameObject _habitaTypeSavannah;
        [SerializeField] private GameObject _habitaTypeJungle;
        [SerializeField] private GameObject _habitaTypeMountain;
        [SerializeField] private GameObject _habitaTypeForest;
        [SerializeField] private GameObject _habitaTypeAquatic;
        [SerializeField] private GameObject _habitaTypeDesert;
        [SerializeField] private GameObject _habitaTypePolar;

        /// <summary>
        /// _panelVideoObject and _panelVideo are distinct references with separate getters,
        /// PanelVideoObject and PanelVideo; the progress bar and percentage text beside them are
        /// left for callers to fill.
        /// </summary>
        [SerializeField] private GameObject _panelVideoObject;
        [SerializeField] private GameObject _panelVideo;
        [SerializeField] private Image _videoProgressBar;
        [SerializeField] private Text _percentageVideoText;
        /// <summary>
        /// _getMoreButton is a ControlInput while _getMoreChildButton is a plain GameObject, so the
        /// child can be shown or hidden but carries no click event of its own here.
        /// </summary>
        [SerializeField] private ControlInput _getMoreButton;
		[SerializeField] private GameObject _getMoreChildButton;

        /// <summary>
        /// Premium and coin icons come in matching triples for per-hour, caps and animal popup,
        /// giving each spot one premium and one coin variant.
        /// </summary>
        [SerializeField] private GameObject _iconPremiumPerHour;
        [SerializeField] private GameObject _iconPremiumCaps;
        [SerializeField] private GameObject _iconPremiumAnimalPopup;

        [SerializeField] private GameObject _iconCoinPerHour;
        [SerializeField] private GameObject _iconCoinCaps;
        [SerializeField] private GameObject _iconCoinAnimalPopup;

        /// <summary>
        /// Read-only with no setter, so the button can only be replaced through the serialized
        /// field.
        /// </summary>
        public ControlInput ExitButton
        {
            get
            {
                return _exitButton;
            }
        }

        /// <summary>
        /// The four-element array is only the default for a new component; the serialized array
        /// from the scene or prefab replaces it, so its length is whatever the inspector holds, not
        /// necessarily four.
        /// </summary>
        [SerializeField] private AnimalFeedPanelView[] _feedAnimalsPanel = new AnimalFeedPanelView[4];
        /// <summary>
        /// Returns the view's own array, so assigning an element through FeedAnimalsPanel changes
        /// what this view holds.
        /// </summary>
        public AnimalFeedPanelView[] FeedAnimalsPanel
        {
            get
            {
                return _feedAnimalsPanel;
            }
        }

        /// <summary>
        /// Food-truck references and tuning values; the floats and vectors are plain data handed to
        /// callers, and this class applies none of them.
        /// </summary>
        [SerializeField] private GameObject _foodTruck;
        [SerializeField] private GameObject _chunkSource;
        [SerializeField] private GameObject _foodRoad;
        /// <summary>
        /// Exposed below as FoofTruckAnimator, which is the name callers must use.
        /// </summary>
        [SerializeField] private Animator _foodTruckAnim;
        /// <summary>
        /// No initializer, so a new component starts at Vector3.zero until the inspector sets it.
        /// </summary>
        [SerializeField] private Vector3 _foodTruckCameraPosition;
        /// <summary>
        /// Defaults to Vector3.forward, that is (0, 0, 1).
        /// </summary>
        [SerializeField] private Vector3 _foodTruckLocalLookAt = Vector3.forward;
        [SerializeField] private float _foodTruckScale = 1f;
        /// <summary>
        /// The enter and exit distances have no initializer, so both default to 0 until set in the
        /// inspector.
        /// </summary>
        [SerializeField] private float _foodTruckDistanceEnter;
        [SerializeField] private float _foodTruckDistanceExit;
        /// <summary>
        /// Defaults are 0.5 and 0.3; the getters return these floats unchanged, so any unit is
        /// fixed by the code that uses them.
        /// </summary>
        [SerializeField] private float _foodTruckZoomWait = 0.5f;
        [SerializeField] private float _foodTruckTranslationDuration = 0.3f;
        /// <summary>
        /// _foodChunkZ defaults to 2 and _foodChunkScale to 1.
        /// </summary>
        [SerializeField] private float _foodChunkZ = 2f;
        [SerializeField] private float _foodChunkScale = 1f;
        [SerializeField] private GameObject[] _foodChunks;
        /// <summary>
        /// Two particle systems and two animators for the feeding and level-up effects; the getters
        /// hand them over without playing or resetting them.
        /// </summary>
        [SerializeField] private ParticleSystem _animalFeed;
        [SerializeField] private ParticleSystem _animalLevelUp;
        [SerializeField] private Animator _animalLevelUpText;
        [SerializeField] private Animator _foodChunkAnimator;

        public GameObject FoodTruck
        {
            get
            {
                return _foodTruck;
            }
        }

        public GameObject ChunkSource
        {
            get
            {
                return _chunkSource;
            }
        }

        public GameObject FoodRoad
        {
            get
            {
                return _foodRoad;
            }
        }

        public Animator FoofTruckAnimator
        {
            get
            {
                return _foodTruckAnim;
            }
        }

        /// <summary>
        /// Vector3 is a struct, so FoodTruckCameraPosition returns a copy; changing the returned
        /// value leaves _foodTruckCameraPosition untouched.
        /// </summary>
        public Vector3 FoodTruckCameraPosition
        {
            get
            {
                return _foodTruckCameraPosition;
            }
        }

        public Vector3 FoodTruckLocalLookAt
        {
            get
            {
                return _foodTruckLocalLookAt;
            }
        }

        public float FoodTruckScale
        {
            get
            {
                return _foodTruckScale;
            }
        }

        public float FoodTruckDistanceEnter
        {
            get
            {
                return _foodTruckDistanceEnter;
            }
        }

        public float FoodTruckDistanceExit
        {
            get
            {
                return _foodTruckDistanceExit;
            }
        }

        public float FoodTruckZoomWait
        {
            get
            {
                return _foodTruckZoomWait;
            }
        }

        public float FoodTruckTranslationDuration
        {
            get
            {
                return _foodTruckTranslationDuration;
            }
        }

        public float FoodChunkZ
        {
            get
            {
                return _foodChunkZ;
            }
        }

        public float FoodChunkScale
        {
            get
            {
                return _foodChunkScale;
            }
        }

        /// <summary>
        /// Returns this same array, so callers see the chunks in their serialized order and share
        /// any element changes.
        /// </summary>
        public GameObject[] FoodChunks
        {
            get
            {
                return _foodChunks;
            }
        }

        public ParticleSystem AnimalFeedFx
        {
            get
            {
                return _animalFeed;
            }
        }

        public ParticleSystem AnimalLevelUpFx
        {
            get
            {
                return _animalLevelUp;
            }
        }

        public Animator AnimalLevelUpTextAnimator
        {
            get
            {
                return _animalLevelUpText;
            }
        }

        public Animator FoodChunkAnimator
        {
            get
            {
                return _foodChunkAnimator;
            }
        }

        /// <summary>
        /// Seven header lists are filled separately in the inspector, and nothing here ties their
        /// lengths or order together. Element i of one list matches element i of another only if
        /// both were entered in the same order.
        /// </summary>
        [SerializeField] private List<ControlInput> _headerAnimalPanels = new List<ControlInput>();

        [SerializeField] private List<GameObject> _headerAnimalEmptyPanels = new List<GameObject>();

        [SerializeField] private List<GameObject> _headerAnimalLockPanels = new List<GameObject>();

        [SerializeField] private List<Image> _headerAnimalImages = new List<Image>();

        [SerializeField] private List<Text> _headerAnimalLevelTexts = new List<Text>();

        [SerializeField] private List<GameObject> _headerAnimalHearts = new List<GameObject>();

        [SerializeField] private List<ItemAnimalRarityView> _headerAnimalRarityView = new List<ItemAnimalRarityView>();


        //animal info stuff
        [SerializeField] private GameObject _animalInfoPanel;
        /// <summary>
        /// Three confirmation panels, each paired with a confirm button and a cancel button below,
        /// for fusion, set free and max level.
        /// </summary>
        [SerializeField] private GameObject _panelConfirmationFusion;
        [SerializeField] private GameObject _panelConfirmationSetFree;
        [SerializeField] private GameObject _panelConfirmationMaxLevel;
        [SerializeField] private ControlInput _buttonConfirmationSetFree;
        [SerializeField] private ControlInput _buttonConfirmationFusion;
        [SerializeField] private ControlInput _buttonCancelSetFree;
        [SerializeField] private ControlInput _buttonCancelFusion;
        [SerializeField] private ControlInput _buttonConfirmationMaxLevel;
        [SerializeField] private ControlInput _buttonCancelMaxLevel;
        /// <summary>
        /// Of the four action buttons on the info panel, only _moveToInventoryButton has no
        /// matching confirmation panel here.
        /// </summary>
        [SerializeField] private ControlInput _fusionButton;
        [SerializeField] private ControlInput _moveToInventoryButton;
        [SerializeField] private ControlInput _setFreeButton;
        [SerializeField] private ControlInput _maxLevelButton;

        /// <summary>
        /// Info-panel texts, the image and the colour transforms are exposed as they are; callers
        /// set their content.
        /// </summary>
        [SerializeField] private Text _animalInfoMaxLevel;
        [SerializeField] private Text _animalInfoMaxLevelCost;
        [SerializeField] private Text _animalName;
        [SerializeField] private Text _animalRevenue;
        [SerializeField] private ControlInput _closeAnimalInfoPanelButton;
        [SerializeField] private Text _animalInfoLabel;
        [SerializeField] private Text _animalInfoLevelText;
        [SerializeField] private Image _animalInfoImage;
        /// <summary>
        /// Both colour objects are typed as Transform, so their getters give callers a transform to
        /// work from rather than a graphic.
        /// </summary>
        [SerializeField] private Transform _animalInfoColorObject;
        [SerializeField] private Transform _animalInfoLevelColorObject;
        [SerializeField] private ItemAnimalRarityView _animalInfoRarityView;
        

        /// <summary>
        /// Info-panel getters return references, so enabling a panel or changing a text through one
        /// alters the live scene object.
        /// </summary>
        public ControlInput ButtonConfirmationFusion
        {
            get
            {
                return _buttonConfirmationFusion;
            }
        }
        public Text AnimalName
        {
            get
            {
                return _animalName;
            }
        }

        public ControlInput ButtonMaxLevel
        {
            get
            {
                return _maxLevelButton;
            }
        }

        public GameObject AnimalInfoPanel
        {
            get
            {
                return _animalInfoPanel;
            }
        }
        public GameObject PanelConfirmationMaxLevel
        {
            get
            {
                return _panelConfirmationMaxLevel;
            }
        }

        public Text AnimalInfoMaxLevel
        {
            get
            {
                return _animalInfoMaxLevel;
            }
        }

        public ControlInput ButtonConfirmationMaxLevel
        {
            get
            {
                return _buttonConfirmationMaxLevel;
            }
        }
        public ControlInput ButtonCancelMaxLevel
        {
            get
            {
                return _buttonCancelMaxLevel;
            }
        }

        public ControlInput ButtonCancelFusion
        {
            get
            {
                return _buttonCancelFusion;
            }
        }

        public GameObject PanelConfirmationSetFree
        {
            get
            {
                return _panelConfirmationSetFree;
            }
        }

        public GameObject PanelConfirmationFusion
        {
            get
            {
                return _panelConfirmationFusion;
            }
        }

        public ControlInput ButtonConfirmationSetFree
        {
            get
            {
                return _buttonConfirmationSetFree;
            }
        }
        public ControlInput ButtonCancelSetFree
        {
            get
            {
                return _buttonCancelSetFree;
            }
        }

        public ControlInput FusionButton
        {
            get
            {
                return _fusionButton;
            }
        }

        public ControlInput MoveToInventoryButton
        {
            get
            {
                return _moveToInventoryButton;
            }
        }

        public ControlInput SetFreeButton
        {
            get
            {
                return _setFreeButton;
            }
        }

        public Text AnimalInfoMaxLevelCost
        {
            get
            {
                return _animalInfoMaxLevelCost;
            }
        }

        public Text AnimalRevenue
        {
            get
            {
                return _animalRevenue;
            }
        }

        public ControlInput CloseAnimalInfoPanelButton
        {
            get
            {
                return _closeAnimalInfoPanelButton;
            }
        }

        public Text AnimalInfoLabel
        {
            get
            {
                return _animalInfoLabel;
            }
        }

        public Text AnimalInfoLevelText
        {
            get
            {
                return _animalInfoLevelText;
            }
        }

        public Image AnimalInfoImage
        {
            get
            {
                return _animalInfoImage;
            }
        }

        public Transform AnimalInfoColorObject
        {
            get
            {
                return _animalInfoColorObject;
            }
        }
        public Transform AnimalInfoLevelColorObject
        {
            get
            {
                return _animalInfoLevelColorObject;
            }
        }

        public ItemAnimalRarityView AnimalInfoRarityView
        {
            get
            {
                return _animalInfoRarityView;
            }
        }


        /// <summary>
        /// Returns the list itself; adding or removing entries through HeaderAnimalPanels changes
        /// the list this view holds.
        /// </summary>
        public List<ControlInput> HeaderAnimalPanels
        {
            get
            {
                return _headerAnimalPanels;
            }
        }

        public ControlInput LockedButton
        {
            get
            {
                return _lockedButton;
            }
        }

        public List<GameObject> HeaderAnimalEmptyPanels
        {
            get
            {
                return _headerAnimalEmptyPanels;
            }
        }

        public List<GameObject> HeaderAnimalLockPanels
        {
            get
            {
                return _headerAnimalLockPanels;
            }
        }

        public List<Image> HeaderAnimalImages
        {
            get
            {
                return _headerAnimalImages;
            }
        }

        public List<Text> HeaderAnimalLevelTexts
        {
            get
            {
                return _headerAnimalLevelTexts;
            }
        }

        public List<GameObject> HeaderAnimalHearts
        {
            get{
                return _headerAnimalHearts;
            }
        }

        /// <summary>
        /// Returns the stored list of rarity views in the order the inspector holds them.
        /// </summary>
        public List<ItemAnimalRarityView> HeaderAnimalRarityView
        {
            get{
                return _headerAnimalRarityView;
            }
        }

        public Text TextHabitatYieldPerHour
        {
            get
            {
                return _textHabitatYieldPerHour;
            }
        }

        public Text TextHabitatBonus
        {
            get
            {
                return _textHabitatBonus;
            }
        }

        /// <summary>
        /// The habitat-type getters read the _habitaType fields.
        /// </summary>
        public GameObject HabitatTypeSavannah
        {
            get
            {
                return _habitaTypeSavannah;
            }
        }
        public GameObject HabitatTypeJungle
        {
            get
            {
                return _habitaTypeJungle;
            }
        }
        public GameObject HabitatTypeMountain
        {
            get
            {
                return _habitaTypeMountain;
            }
        }
        public GameObject HabitatTypeForest
        {
            get
            {
                return _habitaTypeForest;
            }
        }
        public GameObject HabitatTypeAquatic
        {
            get
            {
                return _habitaTypeAquatic;
            }
        }
        public GameObject HabitatTypeDesert
        {
            get
            {
                return _habitaTypeDesert;
            }
        }
        public GameObject HabitatTypePolar
        {
            get
            {
                return _habitaTypePolar;
            }
        }

        /// <summary>
        /// Video-panel getters; callers update VideoProgressBar and PercentageVideoText themselves,
        /// and nothing here keeps the two in step.
        /// </summary>
        public GameObject PanelVideo
        {
            get
            {
                return _panelVideo;
            }
        }

        public GameObject PanelVideoObject
        {
            get
            {
                return _panelVideoObject;
            }
        }

        public Image VideoProgressBar
        {
            get
            {
                return _videoProgressBar;
            }
        }

        public Text PercentageVideoText
        {
            get
            {
                return _percentageVideoText;
            }
        }

        public ControlInput GetMoreButton
        {
            get
            {
                return _getMoreButton;
            }
        }

        public GameObject GetMoreChildButton
        {
            get
            {
                return _getMoreChildButton;
            }
        }

        /// <summary>
        /// Currency icon getters each return a single object, so showing the coin icon does not by
        /// itself hide its premium counterpart.
        /// </summary>
        public GameObject IconCoinPerHour
        {
            get{
                return _iconCoinPerHour;
            }
        }

        public GameObject IconCoinCaps
        {
            get{
                return _iconCoinCaps;
            }
        }

        public GameObject IconCoinAnimalPopup
        {
            get{
                return _iconCoinAnimalPopup;
            }
        }

        public GameObject IconPremiumCaps
        {
            get{
                return _iconPremiumCaps;
            }
        }

        public GameObject IconPremiumPerHour
        {
            get{
                return _iconPremiumPerHour;
            }
        }
        public GameObject IconPremiumAnimalPopup
        {
            get{
                return _iconPremiumAnimalPopup;
            }
        }
    }
}
