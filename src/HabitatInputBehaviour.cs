/*
 * Runs a floating panel over a selected habitat with feed, breed and collect buttons; BoardToUI
 * pins it to the building, and Update shows the live coin count each frame. Show picks the
 * currency icon, recalculates the yield and decides whether breeding is offered. Feeding pushes a
 * board state and zooms the camera in, then zooms back out by the same amount when the feed screen
 * finishes; the state is popped only when that zoom-out ends. Two one-shot flags stop the global
 * click that opened the panel, or that pressed collect, from hiding it again.
 */
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Strings;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Board;
using Game.Docs.Shared;
using Game.Screens;
using Game.Tasks;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework.GUI;

public class HabitatInputBehaviour : MonoBehaviour
{
    /// <summary>
    /// Global parameter key read in Show for the level at which an animal counts as adult.
    /// </summary>
    private const string AdultLevelParamKey = "AdultAnimalLevel";

    private const int MinimunAnimalCountForBreeding = 2;

    [SerializeField]
    private ControlInput _infoButton;

    [SerializeField]
    private ControlInput _feedButton;

    [SerializeField]
    private ControlInput _breedButton;

    [SerializeField]
    private ControlInput _collectButton;

    [SerializeField]
    private Text _textCoins;

    [SerializeField]
    private GameObject _coinImage;

    [SerializeField]
    private GameObject _premiumImage;

    [SerializeField]
    private RectTransform _coinLabelTransform;

    /// <summary>
    /// Building the panel was last shown for; Show casts it to HabitatBehaviour and uses the result
    /// without a null check.
    /// </summary>
    private PlaceableBehaviour _placeableBehaviour;

    /// <summary>
    /// Zoom to apply after feeding, the negated zoom-in delta.
    /// </summary>
    private float _zoomOnFeedFinished;

    /// <summary>
    /// Set by Show and cleared by the next global click, so that click does not hide the panel it
    /// just opened.
    /// </summary>
    private bool isShowing;

    /// <summary>
    /// Set by a collect press so that the same click's global callback keeps the panel open.
    /// </summary>
    private bool _hascollectButtonBeenPressed;

    private bool _isBreedingAllowed;

    public bool IsBreedingAllowed
    {
        get
        {
            return _isBreedingAllowed;
        }
        // Setter also shows or hides the breed button, so the flag and the button stay in step.
        private set
        {
            _isBreedingAllowed = value;
            _breedButton.gameObject.SetActive(value);
        }
    }

    private void Start()
    {
        // Panel starts hidden; the background-grid subscription is made here and removed only in
        // OnDestroy, outside the enable cycle.
        base.gameObject.SetActive(false);
        RegionInputBehaviour.OnBackgroundGridClickEvent += OnBackgroundGridClickCallback;
    }

    private void OnEnable()
    {
        // Removing before adding keeps a single handler per event across repeated enables.
        _infoButton.OnInputClickEvent -= OnInfoButtonClickCallback;
        _infoButton.OnInputClickEvent += OnInfoButtonClickCallback;
        _feedButton.OnInputClickEvent -= OnFeedButtonClickCallback;
        _feedButton.OnInputClickEvent += OnFeedButtonClickCallback;
        _breedButton.OnInputClickEvent -= OnBreedButtonClickCallback;
        _breedButton.OnInputClickEvent += OnBreedButtonClickCallback;
        _collectButton.OnInputClickEvent -= OnCollectButtonClickCallback;
        _collectButton.OnInputClickEvent += OnCollectButtonClickCallback;
        // OnDisable does not remove this camera handler, so the zoom-out end can still pop the
        // feeding state after Hidden has deactivated the panel.
        Singleton<BoardBehaviour>.Instance.CameraBehaviour.OnZoomOverTimePostEnd -= OnFeedZoomOverTimePostEnd;
        Singleton<BoardBehaviour>.Instance.CameraBehaviour.OnZoomOverTimePostEnd += OnFeedZoomOverTimePostEnd;
        if (Singleton<global::Framework.GUI.Controller.ControlInputBindings>.Instance != null)
        {
            Singleton<global::Framework.GUI.Controller.ControlInputBindings>.Instance.OnGlobalInputClickEvent += OnGlobalInputClickCallback;
        }
    }

    private void OnDisable()
    {
        _infoButton.OnInputClickEvent -= OnInfoButtonClickCallback;
        _feedButton.OnInputClickEvent -= OnFeedButtonClickCallback;
        _breedButton.OnInputClickEvent -= OnBreedButtonClickCallback;
        _collectButton.OnInputClickEvent -= OnCollectButtonClickCallback;
        if (Singleton<global::Framework.GUI.Controller.ControlInputBindings>.Instance != null)
        {
            Singleton<global::Framework.GUI.Controller.ControlInputBindings>.Instance.OnGlobalInputClickEvent -= OnGlobalInputClickCallback;
        }
    }

    private void Update()
    {
        // Coin label is refreshed every frame from the habitat's projected coins, truncated to
        // whole coins.
        if (_textCoins != null && _placeableBehaviour is HabitatBehaviour)
        {
            _textCoins.text = ((int)(_placeableBehaviour as HabitatBehaviour).CoinsGen).GetCurrencyFormat();
        }
    }

    private void OnDestroy()
    {
        RegionInputBehaviour.OnBackgroundGridClickEvent -= OnBackgroundGridClickCallback;
    }

    public void Show(PlaceableBehaviour placeableBehaviour)
    {
        isShowing = true;
        _placeableBehaviour = placeableBehaviour;
        base.gameObject.SetActive(true);
        BoardToUI boardToUI = base.GetComponent<BoardToUI>();
        if (boardToUI == null)
        {
            boardToUI = base.gameObject.AddComponent<BoardToUI>();
        }
        HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
        // Premium habitats swap the icon and move the coin label to a different height.
        if (habitatBehaviour.CurrencyType == eCurrencyType.premiumCoins)
        {
            _coinImage.SetActive(false);
            _premiumImage.SetActive(true);
            _coinLabelTransform.anchoredPosition = new Vector2(0f, 65f);
        }
        else
        {
            _coinImage.SetActive(true);
            _premiumImage.SetActive(false);
            _coinLabelTransform.anchoredPosition = new Vector2(0f, 29f);
        }
        // Breeding Center Config
        HabitatInstance habitatInstance = habitatBehaviour.BuildingInstance as HabitatInstance;
        if (habitatInstance != null)
        {
            // Yield is recalculated on each open; this is skipped when the building is not a
            // HabitatInstance.
            habitatInstance.CalculateYieldPerSec();
        }
        int adultLevel = (int)Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(AdultLevelParamKey);
        // Breeding needs an operative breeding center, at least two animal ids, and at least two
        // non-null animals that are adult at the configured level; the id count alone does not
        // decide it.
        IsBreedingAllowed = (habitatInstance != null && Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter != null && Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter.ConstructionState == BuildingInstance.eConstructionState.Operative && habitatInstance.ListAnimalIdsCount >= MinimunAnimalCountForBreeding && (habitatInstance.GetListAnimals().Count((AnimalInstance a) => a != null && a.IsAdult(adultLevel)) >= MinimunAnimalCountForBreeding));
        Vector3 offset = Vector3.zero;
        // Panel is pushed back along z by the scaled half-diagonal of the footprint: width 6 and
        // height 4 give about 2.72 and 1.81, so z is about -3.26.
        float maxW = 0.90509665f * ((float)placeableBehaviour.Width / 2f);
        float maxH = 0.90509665f * ((float)placeableBehaviour.Height / 2f);
        offset.z -= Mathf.Sqrt(maxW * maxW + maxH * maxH);
        boardToUI.Setup(placeableBehaviour.gameObject, offset);
    }

    public void Hidden()
    {
        base.gameObject.SetActive(false);
    }

    private void OnBackgroundGridClickCallback(TerrainTile tileClick)
    {
        Hidden();
    }

    private void OnInfoButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
    }

    private void OnFeedButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
        {
            return;
        }
        // FeedingAnimal is pushed here and popped only in OnFeedZoomOverTimePostEnd, once the
        // zoom-out finishes.
        Singleton<BoardBehaviour>.Instance.PushState(eZooStates.FeedingAnimal);
        Singleton<BoardBehaviour>.Instance.CameraBehaviour.CenterOverTime(_placeableBehaviour.gameObject.transform.position, Vector3.forward);
        float targetOrthographicSize = GetTargetOrthographicSizeBySize();
        float zoomDelta = targetOrthographicSize - Singleton<BoardBehaviour>.Instance.CameraBehaviour.Camera.orthographicSize;
        // Stored negated so the zoom-out undoes the zoom-in: a current size of 5 and width 7 give
        // a target of 3.8, a delta of -1.2 and an undo of 1.2.
        _zoomOnFeedFinished = 0f - zoomDelta;
        Singleton<BoardBehaviour>.Instance.CameraBehaviour.ZoomOverTime(true, zoomDelta);
        ScreenControllerHabitat screenControllerHabitat = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerHabitat>();
        screenControllerHabitat.SetAnimals(_placeableBehaviour, _placeableBehaviour.BuildingInstance as HabitatInstance);
        // Removing before adding avoids a duplicate handler when the same screen instance is
        // returned again.
        screenControllerHabitat.OnFeedAnimalFinished -= OnFeedAnimalFinishedCallback;
        screenControllerHabitat.OnFeedAnimalFinished += OnFeedAnimalFinishedCallback;
        Singleton<ScreenManager>.Instance.ShowScreen(screenControllerHabitat, new ScreenManager.ShowParameters(ScreenChannels.HABITATOVERLAY));
        Hidden();
    }

    private void OnBreedButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
        {
            return;
        }
        
        // Without a breeding center nothing opens.
        PlaceableBehaviour breedingCenter = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId("BreedingCenter");
        if (breedingCenter != null)
        {
            ScreenControllerBreedingCenter screenControllerBreedingCenter = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerBreedingCenter>();
            screenControllerBreedingCenter.SetPlaceableBehaviour(breedingCenter);
            HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
            if (habitatBehaviour != null && habitatBehaviour.BuildingInstance is HabitatInstance habitatInstance)
            {
                // Preselects this habitat in the breeding screen when the building is a
                // HabitatInstance.
                screenControllerBreedingCenter.SetFromHabitat(habitatInstance);
            }
            Singleton<ScreenManager>.Instance.ShowScreen(screenControllerBreedingCenter, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
        }
    }

    private void OnCollectButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        // Flag is set even when the building is not a collector, so the panel stays open for this
        // click.
        _hascollectButtonBeenPressed = true;
        if (_placeableBehaviour != null && _placeableBehaviour is CollectorBehaviour)
        {
            (_placeableBehaviour as CollectorBehaviour).DoCollect();
        }
    }

    private void OnFeedAnimalFinishedCallback()
    {
        Singleton<BoardBehaviour>.Instance.CameraBehaviour.ZoomOverTime(false, _zoomOnFeedFinished);
    }

    private void OnFeedZoomOverTimePostEnd(bool isZoomIn)
    {
        // Zoom-in ends are ignored; only the zoom-out that follows feeding ends the state.
        if (!isZoomIn)
        {
            Singleton<BoardBehaviour>.Instance.PopState(eZooStates.FeedingAnimal);
        }
    }

    private void OnGlobalInputClickCallback()
    {
        // Hides on outside clicks, except the click that opened the panel or pressed collect, and
        // never while a tutorial or event is running.
        if (!isShowing && !_hascollectButtonBeenPressed && Singleton<BoardBehaviour>.Instance != null && Singleton<BoardBehaviour>.Instance.MissionManager != null && !Singleton<BoardBehaviour>.Instance.MissionManager.IsTutorialActive() && !MissionManager.PlayingAnEvent)
        {
            Hidden();
        }
        // Both flags reset after every global click, so each guards a single click only.
        isShowing = false;
        _hascollectButtonBeenPressed = false;
    }

    private float GetTargetOrthographicSizeBySize()
    {
        // Widths 5 to 10 map to 3 plus 0.4 per tile above 5; any other width gives 6.
        switch (_placeableBehaviour.Width)
        {
            case 5:
                return 3f;
            case 6:
                return 3.4f;
            case 7:
                return 3.8f;
            case 8:
                return 4.2f;
            case 9:
                return 4.6f;
            case 10:
                return 5f;
            default:
                return 6f;
        }
    }
}
