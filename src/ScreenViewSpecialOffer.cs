/*
 * Special offer screen view. It exposes close, cancel and buy buttons, the items panel, time and
 * price texts, and three LayoutItemsOfferBehaviour references through read-only getters. It
 * contains no logic of its own.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Game.Screens.Components;
using UnityEngine;
using UnityEngine.UI;

public class ScreenViewSpecialOffer : ScreenView
{
    #region Inspector

    [SerializeField]
    private ControlInput _closeButton;

    [SerializeField]
    private ControlInput _cancelButton;

    [SerializeField]
    private ControlInput _buyButton;

    [SerializeField]
    private GameObject _ItemsPanel;

    /// <summary>
    /// Only the Text components are exposed; callers format the remaining time and the price.
    /// </summary>
    [SerializeField]
    private Text _timeText;

    [SerializeField]
    private Text _priceText;

    /// <summary>
    /// Three separate layout references are kept, one per field. Choosing which layout to fill for
    /// an offer is left to the code that reads Layout_1_2, Layout_3 and Layout_4_6.
    /// </summary>
    [SerializeField]
    private LayoutItemsOfferBehaviour _layout_1_2;

    [SerializeField]
    private LayoutItemsOfferBehaviour _layout_3;

    [SerializeField]
    private LayoutItemsOfferBehaviour _layout_4_6;
    #endregion

    #region Getter
    public ControlInput CloseButton
    {
        get
        {
            return _closeButton;
        }
    }

    public ControlInput CancelButton
    {
        get
        {
            return _cancelButton;
        }
    }

    public ControlInput BuyButton
    {
        get
        {
            return _buyButton;
        }
    }

    public GameObject ItemsPanel
    {
        get
        {
            return _ItemsPanel;
        }
    }

    public Text TimeText
    {
        get
        {
            return _timeText;
        }
    }

    public Text PriceText
    {
        get
        {
            return _priceText;
        }
    }

    public LayoutItemsOfferBehaviour Layout_1_2
    {
        get
        {
            return _layout_1_2;
        }
    }

    public LayoutItemsOfferBehaviour Layout_3
    {
        get
        {
            return _layout_3;
        }
    }

    public LayoutItemsOfferBehaviour Layout_4_6
    {
        get
        {
            return _layout_4_6;
        }
    }
    #endregion
}
