/*
 * Turns held mouse-button or touch input over a 3D object into pointer events. Each Update polls
 * the input, casts a ray from the camera through the pointer to see whether this object is hit,
 * and raises down and up events when a press starts and when it ends. The same handlers also serve
 * as the EventSystem-style interface methods. Each fires the per-instance event and, for down, up
 * and click, a static global event shared by all instances. A static flag, set through
 * OnConstrainInputDown and cleared through OnConstrainInputUp, silences up and click on every
 * instance while it is set. A press over the object starts a tap-and-hold timer that fires once if
 * the pointer stays down past the duration.
 */
using Framework.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.GUI.Controller
{
    public class ControlInput3D : MonoBehaviour, IControlInput
    {
        /// <summary>
        /// These static events are raised by every instance, before the matching instance event, so
        /// one subscriber can watch all 3D controls at once.
        /// </summary>
        public static event OnInputDownDelegate OnGlobalInputDown;
        public static event OnInputDownDelegate OnGlobalInputUp;
        public static event OnInputDownDelegate OnGlobalInputClick;

        public event OnBeginDragDelegate OnBeginDragEvent;
        public event OnDragDelegate OnDragEvent;
        public event OnEndDragDelegate OnEndDragEvent;
        public event OnDropDelegate OnDropEvent;

        public event OnInputDownDelegate OnInputDownEvent;
        public event OnInputUpDelegate OnInputUpEvent;
        public event OnInputClickDelegate OnInputClickEvent;
        public event OnInputTapAndHoldDelegate OnInputTapAndHoldEvent;

        public event OnInputEnterDelegate OnInputEnterEvent;
        public event OnInputExitDelegate OnInputExitEvent;

        public event OnUpdateSelectedDelegate OnUpdateSelectedEvent;
        public event OnSubmitDelegate OnSubmitEvent;

        [SerializeField]
        private object _tag;
        /// <summary>
        /// Awake replaces this with Camera.main, so an inspector value does not survive; set
        /// CameraRef after Awake to use another camera. When it is null, Intersection reports no
        /// hit and Update raises nothing.
        /// </summary>
        [SerializeField]
        private Camera _cameraRef;
        [SerializeField]
        private float _tapAndHoldDuration = 1.0f;
        [SerializeField]
        private int _depth;
        [SerializeField]
        private ButtonActionId _actionOnDown;
        [SerializeField]
        private ButtonActionId _actionOnClick;
        [SerializeField]
        private ButtonActionId _actionOnUp;

        /// <summary>
        /// Shared by all instances. While true, OnPointerUp and OnPointerClick do nothing at all,
        /// including the tap-and-hold reset, whereas OnPointerDown still runs.
        /// </summary>
        private static bool _constrainIsDown = false;

        /// <summary>
        /// Seconds accumulated since the press. It counts only while IsTapAndHold is set and a
        /// tap-and-hold handler exists.
        /// </summary>
        private float _stationaryTime;
        /// <summary>
        /// Event data handed to the tap-and-hold handler; when Update itself detects the press,
        /// this is null.
        /// </summary>
        private PointerEventData _tapAndHoldEventData;
        /// <summary>
        /// The previous frame's state. Update replaces it wholesale at the end of each frame and
        /// compares it with the new poll to find when a press starts and ends.
        /// </summary>
        private InputState _inputState;

        /// <summary>
        /// Holds the current input state
        /// </summary>
        struct InputState
        {
            public bool IsDragging;
            public bool IsTouchDown;
            public bool IsTapAndHold;
            public Vector2 TouchPosition;
        }

        #region Properties
        /// <summary>
        /// Check if this component is enabled
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        /// <summary>
        /// ref no for anything you need to attach
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public Camera CameraRef
        {
            get { return _cameraRef; }
            set { _cameraRef = value; }
        }

        public float TapAndHoldDuration
        {
            get { return _tapAndHoldDuration; }
            set { _tapAndHoldDuration = value; }
        }

        /// <summary>
        /// Checks if this instance is dragging
        /// </summary>
        public bool IsDragging
        {
            get { return _inputState.IsDragging; }
        }

        public int Depth
        {
            get { return _depth; }
            set { _depth = value; }
        }

        public ButtonActionId ActionOnDown
        {
            get { return _actionOnDown; }
            set { _actionOnDown = value; }
        }

        public ButtonActionId ActionOnUp
        {
            get { return _actionOnUp; }
            set { _actionOnUp = value; }
        }

        public ButtonActionId ActionOnClick
        {
            get { return _actionOnClick; }
            set { _actionOnClick = value; }
        }

        #endregion

        #region MonoBehaviour Functions

        private void Awake()
        {
            // Runs before any Update, so the first hit test already has a camera if the scene has
            // one tagged main.
            _cameraRef = Camera.main;
        }
        private void Update()
        {

            // A fresh state each frame drops IsDragging set by callbacks; the tap-and-hold flag
            // set by OnPointerDown is carried into this copy while input stays down.
            InputState stateCopy = new InputState();

            // Counts as held while the left mouse button or any touch is down.
            stateCopy.IsTouchDown = Input.GetMouseButton(0) || Input.touchCount > 0;
            stateCopy.IsDragging = false;
            stateCopy.IsTapAndHold = false;

            bool inBox = false;
            // The mouse takes precedence; with touches, only the first one's position is tested.
            // inBox stays false when nothing is held.
            if (Input.GetMouseButton(0))
            {
                stateCopy.TouchPosition = Input.mousePosition;
                inBox = Intersection(stateCopy.TouchPosition);
            }
            else if (Input.touchCount > 0)
            {
                stateCopy.TouchPosition = Input.GetTouch(0).position;
                inBox = Intersection(stateCopy.TouchPosition);
            }

            // A press starts when input is held now, was not held last frame, and the pointer hits
            // this object; a press that begins off the object and slides onto it never counts as
            // down. Handlers receive null as event data here.
            if (stateCopy.IsTouchDown && !_inputState.IsTouchDown && inBox)
            {
                OnPointerDown(null);
            }
            // On release neither the mouse button nor a touch is held, so no position is read
            // and the last held position is tested instead.
            if (!stateCopy.IsTouchDown && _inputState.IsTouchDown && Intersection(_inputState.TouchPosition))
            {
                OnPointerUp(null);
            }
            if (stateCopy.IsTouchDown && _inputState.IsTouchDown)
            {

            }

            // OnPointerDown above wrote IsTapAndHold into _inputState, so a flag set this frame is
            // carried into the new state; releasing input clears it.
            stateCopy.IsTapAndHold = _inputState.IsTapAndHold && stateCopy.IsTouchDown;
            _inputState = stateCopy;
            // Runs after the state swap so the timer sees the carried flag, starting from the
            // press frame itself.
            CheckTapAndHoldEvent();
        }

        #endregion

        #region IControlInput Implementation

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (enabled)
            {
                // Starting a drag cancels any pending tap-and-hold even when disabled, since the
                // reset below sits outside the enabled check.
                _inputState.IsDragging = true;
                if (OnBeginDragEvent != null)
                {
                    OnBeginDragEvent.Invoke(this, eventData);
                }

            }

            ResetTapAndHoldEventInfo();
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (enabled && OnDragEvent != null)
            {
                OnDragEvent.Invoke(this, eventData);
            }
        }
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (enabled)
            {
                _inputState.IsDragging = false;
                if (OnEndDragEvent != null)
                {
                    OnEndDragEvent.Invoke(this, eventData);
                }
            }
        }
        public virtual void OnDrop(PointerEventData eventData)
        {
            if (enabled && OnDropEvent != null)
            {
                OnDropEvent.Invoke(this, eventData);
            }
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (enabled)
            {
                // Arms the tap-and-hold timer from zero; a second press restarts it.
                _inputState.IsTapAndHold = true;
                _tapAndHoldEventData = eventData;
                _stationaryTime = 0f;
                // Global listeners run before instance listeners. Unlike up and click, a press is
                // not blocked by the constraint flag.
                if (OnGlobalInputDown != null)
                {
                    OnGlobalInputDown.Invoke(this, eventData);
                }
                if (OnInputDownEvent != null)
                {
                    OnInputDownEvent.Invoke(this, eventData);
                }
            }
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (!_constrainIsDown)
            {
                if (enabled)
                {
                    if (OnGlobalInputUp != null)
                    {
                        OnGlobalInputUp.Invoke(this, eventData);
                    }
                    if (OnInputUpEvent != null)
                    {
                        OnInputUpEvent.Invoke(this, eventData);
                    }
                }
                // Clearing here ends the hold when the pointer lifts, so a short press never fires
                // tap-and-hold.
                ResetTapAndHoldEventInfo();
            }
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!_constrainIsDown)
            {
                if (enabled)
                {
                    if (OnGlobalInputClick != null)
                    {
                        OnGlobalInputClick.Invoke(this, eventData);
                    }
                    if (OnInputClickEvent != null)
                    {
                        OnInputClickEvent.Invoke(this, eventData);
                    }
                }
            }
        }
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (enabled && OnInputEnterEvent != null)
            {
                OnInputEnterEvent.Invoke(this, eventData);
            }
        }
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (enabled && OnInputExitEvent != null)
            {
                OnInputExitEvent.Invoke(this, eventData);
            }
        }
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (enabled && OnUpdateSelectedEvent != null)
            {
                OnUpdateSelectedEvent.Invoke(this, eventData);
            }
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (enabled && OnSubmitEvent != null)
            {
                OnSubmitEvent.Invoke(this, eventData);
            }
        }

        public virtual void OnScroll(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnCancel(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
        public virtual void OnMove(AxisEventData eventData) { }

        /// <summary>
        /// The constraint argument is ignored. One flag covers all constraints, so the first up
        /// notice clears it even if another constraint is still down.
        /// </summary>
        public static void OnConstrainInputDown(IControlInputConstrains constrain)
        {
            _constrainIsDown = true;
        }
        public static void OnConstrainInputUp(IControlInputConstrains constrain)
        {
            _constrainIsDown = false;
        }
        #endregion

        #region Tap and Hold

        private void CheckTapAndHoldEvent()
        {
            // Nothing accumulates while no tap-and-hold handler is attached, so subscribing
            // mid-press starts counting from that moment. Example with the default 1.0 s at 60
            // fps: each frame adds about 0.0167 s, the sum passes 1.0 on roughly the 61st frame,
            // and the event fires once; the reset then stops further firing until the next press.
            if (OnInputTapAndHoldEvent != null && _inputState.IsTapAndHold)
            {
                _stationaryTime += Time.deltaTime;
                if (_stationaryTime > _tapAndHoldDuration)
                {
                    OnInputTapAndHoldEvent.Invoke(this, _tapAndHoldEventData);
                    ResetTapAndHoldEventInfo();
                }
            }
        }
        private void ResetTapAndHoldEventInfo()
        {
            _inputState.IsTapAndHold = false;
            _tapAndHoldEventData = null;
            _stationaryTime = 0f;
        }
        #endregion

        /// <summary>
        /// True only when a camera is set and the ray from it through the screen position hits this
        /// object according to Scene.ObjectContainsScreenPos.
        /// </summary>
        private bool Intersection(Vector2 position)
        {
            if (_cameraRef != null)
            {
                Ray ray = _cameraRef.ScreenPointToRay(position);
                if (Scene.ObjectContainsScreenPos(gameObject, ray))
                {
                    return true;
                }
            }
            else
            {

            }

            return false;
        }

    }
}
