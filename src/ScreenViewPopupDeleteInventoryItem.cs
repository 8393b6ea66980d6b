using UnityEngine;
using UnityEngine.UI;
using Framework.GUI;
using Framework.GUI.Controller;

/// <summary>
/// Popup for choosing how many units of an inventory item to delete. It only exposes its controls,
/// so the slider range and text must be set by the caller.
/// </summary>
public class ScreenViewPopupDeleteInventoryItem : ScreenView
{
    /// <summary>
    /// The cancel button
    /// </summary>
    [SerializeField]
    private ControlInput _cancelButton;

    /// <summary>
    /// The button used to confirm the currently selected inventory amount for deletion
    /// </summary>
    [SerializeField]
    private ControlInput _confirmButton;

    /// <summary>
    /// The control input for the deletion amount slider
    /// </summary>
    [SerializeField]
    private ControlInput _amountSliderControlInput;

    /// <summary>
    /// The slider for choosing the amount of the inventory item to delete
    /// </summary>
    [SerializeField]
    private Slider _amountSlider;

    /// <summary>
    /// Text for the sliders value
    /// </summary>
    [SerializeField]
    private Text _sliderText;

    /// <summary>
    /// Text for the descrition 
    /// </summary>
    [SerializeField]
    private Text _descriptionText;

    /// <summary>
    /// Gets the cancel button.
    /// </summary>
    /// <value>
    /// The cancel button.
    /// </value>
    public ControlInput CancelButton
    {
        get { return _cancelButton; }
    }

    /// <summary>
    /// Gets the confirm button.
    /// </summary>
    /// <value>
    /// The confirm button.
    /// </value>
    public ControlInput ConfirmButton
    {
        get { return _confirmButton; }
    }

    /// <summary>
    /// Gets the amount slider controlinput
    /// </summary>
    /// <value>
    /// The amount slider controlinput.
    /// </value>
    public ControlInput AmountSliderControlInput
    {
        get { return _amountSliderControlInput; }
    }

    /// <summary>
    /// Gets the amount slider.
    /// </summary>
    /// <value>
    /// The amount slider.
    /// </value>
    public Slider AmountSlider
    {
        get { return _amountSlider; }
    }

    /// <summary>
    /// Gets the slider text.
    /// </summary>
    /// <value>
    /// The slider text.
    /// </value>
    public Text SliderText
    {
        get { return _sliderText; }
    }

    /// <summary>
    /// Gets the decription text.
    /// </summary>
    /// <value>
    /// The decription text.
    /// </value>
    public Text DecriptionText
    {
        // The property name is spelled Decription, and callers have to use that spelling.
        get { return _descriptionText; }
    }

}
