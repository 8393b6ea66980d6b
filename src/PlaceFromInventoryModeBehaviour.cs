/*
 * Shows the accept and cancel buttons for placing an item from inventory on the board. Show stores
 * the item and activates the object, and enabling it hooks the board's move event and both button
 * clicks. The accept button is visible only while the board reports a good spot. Either button
 * tells the board to accept or cancel the placement, then pops the board state.
 */
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlaceFromInventoryModeBehaviour : MonoBehaviour
{
  [SerializeField]
  private ControlInput _buttonEditCancel;
  [SerializeField]
  private ControlInput _buttonEditAccept;
  private PlaceableBehaviour _placeableBehaviour;

  public ControlInput ButtonEditCancel
  {
    get
    {
      return _buttonEditCancel;
    }
    set
    {
      _buttonEditCancel = value;
    }
  }

  public ControlInput ButtonEditAccept
  {
    get
    {
      return _buttonEditAccept;
    }
    set
    {
      _buttonEditAccept = value;
    }
  }

  /// <summary>
  /// Starts hidden until Show is called; the background-grid subscription is made once here, not on
  /// each enable.
  /// </summary>
  private void Start()
  {
    this.gameObject.SetActive(false);
    RegionInputBehaviour.OnBackgroundGridClickEvent += OnBackgroundGridClickCallback;
  }

  void OnEnable()
  {
    // Removing before adding leaves one subscription per handler even when the object is enabled
    // repeatedly.
    Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnInstanceOnMoveInstance;
    Singleton<BoardBehaviour>.Instance.OnMoveInstance += OnInstanceOnMoveInstance;

    _buttonEditAccept.OnInputClickEvent -= OnButtonAcceptClick;
    _buttonEditAccept.OnInputClickEvent += OnButtonAcceptClick;
    _buttonEditCancel.OnInputClickEvent -= OnButtonCancelClick;
    _buttonEditCancel.OnInputClickEvent += OnButtonCancelClick;
  }

  void OnDisable()
  {
    Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnInstanceOnMoveInstance;
    _buttonEditAccept.OnInputClickEvent -= OnButtonAcceptClick;
    _buttonEditCancel.OnInputClickEvent -= OnButtonCancelClick;
  }

  public void Show(PlaceableBehaviour placeableBehaviour)
  {
    _placeableBehaviour = placeableBehaviour;
    this.gameObject.SetActive(true);
  }

  public void Hidden()
  {
    this.gameObject.SetActive(false);
  }

  void OnInstanceOnMoveInstance(PlaceableBehaviour instance, bool purchased, bool goodPlace)
  {
    _buttonEditAccept.gameObject.SetActive(goodPlace);
  }

  void OnBackgroundGridClickCallback(Game.Board.TerrainTile tileClick)
  {
  }

  void OnButtonAcceptClick(IControlInput controlInput, PointerEventData eventData)
  {
    Singleton<BoardBehaviour>.Instance.AcceptPlaceFromInventory(null);
    Singleton<BoardBehaviour>.Instance.PopState();
  }

  void OnButtonCancelClick(IControlInput controlInput, PointerEventData eventData)
  {
    Singleton<BoardBehaviour>.Instance.CancelPlaceFromInventory();
    Singleton<BoardBehaviour>.Instance.PopState();
  }
}
