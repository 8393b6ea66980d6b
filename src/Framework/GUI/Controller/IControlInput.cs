/*
 * Contracts of the input layer: the action ids a press can carry, the handler signatures for
 * pointer, drag, selection and submit events, the read-only view of a pressable object, and the
 * constraint that can hold back global input. Each handler receives the IControlInput that raised
 * the event along with the event system's data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.GUI.Controller
{
    /// <summary>
    /// Sound and action bound to a button press; AudioManagerBindings plays the sound bound to it.
    /// </summary>
    public enum ButtonActionId
    {
        None,
        Generic,
        Select,
        Yes,
        No,
        Close,
        Cancel,
        Claim,
        Confirm,
        CollectCoin,
        ExpendCoin,
        ExpendTicket,
        EventCollect,
        FlipCard,
        Share,
        Skip,
        Slide,
        TurnOn,
        TurnOff
    }

    /// <summary>
    /// Pointer and drag handlers get PointerEventData, which carries the pointer's position and
    /// button.
    /// </summary>
    public delegate void OnInputDownDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnInputUpDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnInputClickDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnInputTapAndHoldDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnInputEnterDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnInputExitDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnBeginDragDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnDragDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnEndDragDelegate(IControlInput input, PointerEventData eventData);
    public delegate void OnDropDelegate(IControlInput input, PointerEventData eventData);
    /// <summary>
    /// Selection and submit events come from the event system without a pointer, so these handlers
    /// take BaseEventData.
    /// </summary>
    public delegate void OnUpdateSelectedDelegate(IControlInput input, BaseEventData eventData);
    public delegate void OnSubmitDelegate(IControlInput input, BaseEventData eventData);

    /// <summary>
    /// Passes the constraint itself, so one listener can follow several constraints.
    /// </summary>
    public delegate void ConstrainInputDownDelegate(IControlInputConstrains constrain);
    public delegate void ConstrainInputUpDelegate(IControlInputConstrains constrain);

    /// <summary>
    /// A pressable object, on the UI (ControlInput) or in the world (ControlInput3D).
    /// </summary>
    public interface IControlInput
    {
        GameObject GameObject { get; }
        object Tag { get; set; }
        bool Enabled { get; set; }
        int Depth { get; }
        /// <summary>
        /// One id per phase lets a button carry a different action on press, release and click.
        /// </summary>
        ButtonActionId ActionOnDown { get; }
        ButtonActionId ActionOnUp { get; }
        ButtonActionId ActionOnClick { get; }
    }

    /// <summary>
    /// Something that, while held (a camera scroll), keeps global input events from going out.
    /// </summary>
    public interface IControlInputConstrains
    {
        event ConstrainInputDownDelegate OnConstrainInputDown;
        event ConstrainInputUpDelegate OnConstrainInputUp;

        /// <summary>
        /// The constraint receives global down, up and click events through these methods.
        /// </summary>
        void OnGlobalControlInputDown(IControlInput controlInput, PointerEventData eventData);
        void OnGlobalControlInputUp(IControlInput controlInput, PointerEventData eventData);
        void OnGlobalControlInputClick(IControlInput controlInput, PointerEventData eventData);
    }
}
