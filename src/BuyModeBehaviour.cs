using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows accept and cancel buttons while an item bought in the shop is being placed.
/// </summary>
public class BuyModeBehaviour : MonoBehaviour
{
  [SerializeField]
  private ControlInput _buttonBuyCancel;
  [SerializeField]
  private ControlInput _buttonBuyAccept;

  private void Start()
  {
    // Starts hidden; the map shows it while the board is in the Buy state.
    this.gameObject.SetActive(false);
  }

  void OnEnable()
  {
    // Removing before adding keeps a handler from being registered twice across repeated enables.
    Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnInstanceOnMoveInstance;
    Singleton<BoardBehaviour>.Instance.OnMoveInstance += OnInstanceOnMoveInstance;

    _buttonBuyAccept.OnInputClickEvent -= OnButtonAcceptClick;
    _buttonBuyAccept.OnInputClickEvent += OnButtonAcceptClick;
    _buttonBuyCancel.OnInputClickEvent -= OnButtonCancelClick;
    _buttonBuyCancel.OnInputClickEvent += OnButtonCancelClick;
  }

  void OnDisable()
  {
    Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnInstanceOnMoveInstance;
    _buttonBuyAccept.OnInputClickEvent -= OnButtonAcceptClick;
    _buttonBuyCancel.OnInputClickEvent -= OnButtonCancelClick;
  }

  void OnInstanceOnMoveInstance(PlaceableBehaviour instance, bool purchased, bool goodPlace)
  {
    // Accept is only offered while the item sits on a valid spot.
    _buttonBuyAccept.gameObject.SetActive(goodPlace);
  }

  void OnButtonAcceptClick(IControlInput controlInput, PointerEventData eventData)
  {
    Singleton<BoardBehaviour>.Instance.AcceptBuyBuilding();
    // Both buttons pop the board state after acting, ending buy mode.
    Singleton<BoardBehaviour>.Instance.PopState();
  }

  void OnButtonCancelClick(IControlInput controlInput, PointerEventData eventData)
  {
    Singleton<BoardBehaviour>.Instance.CancelBuyingBuilding();
    Singleton<BoardBehaviour>.Instance.PopState();
  }
}
