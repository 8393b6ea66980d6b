/*
 * Runs the accept, cancel, push-to-inventory and open-inventory buttons of the building edition
 * panel. The panel hides itself in Start, and its button and board-move handlers are attached only
 * while it is enabled. Each frame, Update shows the push button only for a selected, operative
 * building whose archetype can move to the inventory and which sits in a valid spot; a habitat
 * must also pass CanMoveToInventory. Board move events turn the accept button on or off and record
 * whether the spot is valid. Accept submits the changes and then pops the board state, while
 * cancel only pops it.
 */
using UnityEngine;
using Game.Board;
using Framework.GUI.Controller;
using UnityEngine.EventSystems;
using Game.Docs.Shared;
using Framework.Sound;
using Game.Screens;
using Framework.GUI;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;

public class EditionModeBehaviour : MonoBehaviour
{
    [SerializeField]
    private ControlInput _buttonEditCancel;

    [SerializeField]
    private ControlInput _buttonEditAccept;

    [SerializeField]
    private ControlInput _buttonEditPush;

    [SerializeField]
    private ControlInput _buttonEditPop;


    /// <summary>
    /// Starts true, so the push button can show before any move event has arrived.
    /// </summary>
    private bool _selectedBuildingInGoodPlace = true;

    public ControlInput ButtonEditCancel
    {
        get { return _buttonEditCancel; }
        set { _buttonEditCancel = value; }
    }

    public ControlInput ButtonEditAccept
    {
        get { return _buttonEditAccept; }
        set { _buttonEditAccept = value; }
    }

    public ControlInput ButtonEditPush
    {
        get { return _buttonEditPush; }
        set { _buttonEditPush = value; }
    }

    public ControlInput ButtonEditPop
    {
        get { return _buttonEditPop; }
        set { _buttonEditPop = value; }
    }

    

	private void Start ()
    {
        // Deactivating here also runs OnDisable, which detaches the handlers OnEnable just
        // attached, until the panel is shown again.
        gameObject.SetActive( false );

        RegionInputBehaviour.OnBackgroundGridClickEvent += OnBackgroundGridClickCallback;
	}

    private void OnEnable()
    {
        // Remove-then-add keeps a single subscription across repeated enables.
        Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnInstanceOnMoveInstance;
        Singleton<BoardBehaviour>.Instance.OnMoveInstance += OnInstanceOnMoveInstance;

        _buttonEditAccept.OnInputClickEvent -= OnButtonAcceptClick;
        _buttonEditAccept.OnInputClickEvent += OnButtonAcceptClick;

        _buttonEditCancel.OnInputClickEvent -= OnButtonCancelClick;
        _buttonEditCancel.OnInputClickEvent += OnButtonCancelClick;

        _buttonEditPush.OnInputClickEvent -= OnButtonPushClick;
        _buttonEditPush.OnInputClickEvent += OnButtonPushClick;

        _buttonEditPop.OnInputClickEvent -= OnButtonPopClick;
        _buttonEditPop.OnInputClickEvent += OnButtonPopClick;
    }

    private void OnDisable()
    {
        Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnInstanceOnMoveInstance;

        _buttonEditAccept.OnInputClickEvent -= OnButtonAcceptClick;
        _buttonEditCancel.OnInputClickEvent -= OnButtonCancelClick;
        _buttonEditPush.OnInputClickEvent -= OnButtonPushClick;
        _buttonEditPop.OnInputClickEvent -= OnButtonPopClick;
    }

    private void Update()
    {
        BoardBehaviour board = Singleton<BoardBehaviour>.Instance;
        if( board.SelectedInstance != null
            && (board.SelectedInstance as BuildingInstance).ConstructionState == BuildingInstance.eConstructionState.Operative
            && (board.SelectedInstance.Archetype as PlaceableArchetype).MovableToInventory )
        {
            HabitatInstance habitat = board.SelectedInstance as HabitatInstance;

            // The first two branches show the button for a non-habitat in a valid spot, or for a
            // habitat that allows moving; the activeSelf checks only avoid redundant SetActive
            // calls.
            if (_selectedBuildingInGoodPlace && habitat == null && _buttonEditPush.gameObject.activeSelf == false)
            {
                _buttonEditPush.gameObject.SetActive(true);
            }
            else if (_selectedBuildingInGoodPlace && habitat != null && habitat.CanMoveToInventory() && _buttonEditPush.gameObject.activeSelf == false)
            {
                _buttonEditPush.gameObject.SetActive(true);
            }
            else if(!_selectedBuildingInGoodPlace || ( habitat != null && !habitat.CanMoveToInventory() ))
            {
                if (_buttonEditPush.gameObject.activeSelf == true)
                {
                    _buttonEditPush.gameObject.SetActive(false);
                }
            }
        }        
        else if (board.SelectedInstance == null
            || (board.SelectedInstance as BuildingInstance).ConstructionState != BuildingInstance.eConstructionState.Operative
            || !(board.SelectedInstance.Archetype as PlaceableArchetype).MovableToInventory )
        {                
            if (_buttonEditPush.gameObject.activeSelf == true)
            {
                _buttonEditPush.gameObject.SetActive(false);
            }
        }
    }

    private void OnInstanceOnMoveInstance(PlaceableBehaviour instance, bool purchased, bool goodPlace)
    {        
        // The accept button is hidden while the building sits in an invalid spot, so only valid
        // placements can be submitted.
        _buttonEditAccept.gameObject.SetActive(goodPlace);
        _selectedBuildingInGoodPlace = goodPlace;
    }

	private void OnBackgroundGridClickCallback(TerrainTile tileClick) 
	{ 

	}

    private void OnButtonAcceptClick(IControlInput controlInput, PointerEventData eventData)
    {
        // Changes are submitted before the state is popped, so they are committed while still in
        // edition mode.
        Singleton<BoardBehaviour>.Instance.SubmitChanges(null);
        Singleton<BoardBehaviour>.Instance.PopState();
    }

    private void OnButtonCancelClick(IControlInput controlInput, PointerEventData eventData)
    {
        // Leaves the state without submitting the pending changes.
        Singleton<BoardBehaviour>.Instance.PopState();
    }

    private void OnButtonPushClick(IControlInput controlInput, PointerEventData eventData)
    {
        // Clicks are ignored while a screen transition or load is in progress.
        if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
        {
            return;
        }

        Singleton<BoardBehaviour>.Instance.PushIntoInventory();
    }

    private void OnButtonPopClick(IControlInput controlInput, PointerEventData eventData)
    {
        if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
        {
            return;
        }

        // The inventory screen is marked as opened from edition mode and pushed on the MENUS
        // channel with an alpha transition. The map HUD is then closed.
        ScreenControllerInventory screenInventory = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerInventory>(false);
        screenInventory.FromEditionMode = true;
        Singleton<ScreenManager>.Instance.ShowScreen(screenInventory, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, Framework.GUI.ScreenManager.ShowMode.Push, Game.Screens.ScreenTransitions.AlphaPopupDuration, new Framework.GUI.ScreenTransitionAlpha(), null));
        Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD, null, 0);
    }
}
