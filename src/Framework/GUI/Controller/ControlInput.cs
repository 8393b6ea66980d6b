/*
 * Extends Unity's EventTrigger so each pointer, drag and selection callback first runs the base
 * handler, then raises a matching C# event while the component is enabled. Pointer down arms a
 * tap-and-hold timer that Update advances each frame; it fires once after the hold duration and is
 * cleared by pointer up or the start of a drag. Static global down, up and click events are raised
 * by every instance. A shared static flag set by OnConstrainInputDown suppresses the global up
 * event and all click events until OnConstrainInputUp clears it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Framework.GUI.Controller
{
    [Serializable]
    public class ControlInput : EventTrigger, IControlInput
    {
        [SerializeField]
        private object _tag = null;
        /// <summary>
        /// Seconds the pointer must stay down, with no drag and no release, before the tap-and-hold
        /// event fires.
        /// </summary>
        [SerializeField]
        private float _tapAndHoldDuration = 1.0f;
        [SerializeField]
        private int _depth = 0;
        [SerializeField]
        private ButtonActionId _actionOnDown = ButtonActionId.None;
        [SerializeField]
        private ButtonActionId _actionOnClick = ButtonActionId.None;
        [SerializeField]
        private ButtonActionId _actionOnUp = ButtonActionId.None;

        // UnityEngine.UI.Selectable 
        private Selectable _selectable;
        /// <summary>
        /// Seconds accumulated since pointer down; it only advances while the tap-and-hold event
        /// has subscribers.
        /// </summary>
        private float _stationaryTime = 0.0f;     // 静止时间
        private bool _isTapAndHold = false;
        private bool _isDragging = false;         // 是否拖切动作
        /// <summary>
        /// Event data captured at pointer down and handed to the tap-and-hold subscribers when the
        /// hold completes.
        /// </summary>
        private PointerEventData _tapAndHoldEventData = null;  
        private GameObject _gameObject = null;

        #region 变量与属性

        /// <summary>
        /// Static, so one constrain press affects every ControlInput at once.
        /// </summary>
        private static bool _constrainIsDown = false;
        // 事件声明
        public static event OnInputDownDelegate OnGlobalControlInputDownEvent;
        public static event OnInputUpDelegate OnGlobalControlInputUpEvent;
        public static event OnInputClickDelegate OnGlobalControlInputClickEvent;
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

        /// <summary>
        /// Keeps the Selectable's interactable state in step with this component's enabled state,
        /// so both turn off and on together.
        /// </summary>
        public bool Enabled
        {
            get { return base.enabled; }
            set
            {
                base.enabled = value;
                if (_selectable != null)
                {
                    _selectable.interactable = value;
                }
            }
        }

        public GameObject GameObject
        {
            get 
            {
                // Caches the gameObject reference on first access.
                if (_gameObject == null)
                {
                    _gameObject = base.gameObject;
                }
                return _gameObject;
            }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public float TapAndHoldDuration
        {
            get { return _tapAndHoldDuration; }
            set { _tapAndHoldDuration = value; }
        }

        public bool IsDragging
        {
            get { return _isDragging; }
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


        void Awake()
        {
            // Sets interactable to match the enabled state at load, since the Enabled setter only
            // syncs on later changes.
            _selectable = GetComponent<Selectable>();
            if (_selectable != null)
            {
                _selectable.interactable = base.enabled;
            }
        }

        void Update()
        {
            CheckTapAndHoldEvent();
        }

        #region 相关事件函数

        // ---------------------- PointerEventData ---------------------
        public override void OnBeginDrag(PointerEventData eventData)
        {
            // Runs the base first, so EventTrigger entries configured in the inspector run before
            // the C# events.
            base.OnBeginDrag(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                _isDragging = true;

                if (OnBeginDragEvent != null)
                    OnBeginDragEvent(this, eventData);
            }

            // Any drag cancels a pending tap-and-hold, even when disabled, so moving the pointer
            // never also counts as a hold.
            ResetTapAndHoldEventInfo();
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                if (OnDragEvent != null)
                    OnDragEvent(this, eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                _isDragging = false;

                if (OnEndDragEvent != null)
                    OnEndDragEvent(this, eventData);
            }
        }

        public override void OnDrop(PointerEventData eventData)
        {
            base.OnDrop(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                if (OnDropEvent != null)
                    OnDropEvent(this, eventData);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                // Arms the hold timer from zero; a second pointer down restarts it and replaces
                // the stored event data.
                _isTapAndHold = true;
                _tapAndHoldEventData = eventData;
                _stationaryTime = 0.0f;

                // Global subscribers are notified before this instance's own subscribers.
                if (OnGlobalControlInputDownEvent != null)
                    OnGlobalControlInputDownEvent(this, eventData);

                if (OnInputDownEvent != null)
                    OnInputDownEvent(this, eventData);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                // The global up event is skipped while a constrain input is held, but the
                // instance's own up event still fires.
                if (!_constrainIsDown && OnGlobalControlInputUpEvent != null)
                    OnGlobalControlInputUpEvent(this, eventData);

                if (OnInputUpEvent != null)
                    OnInputUpEvent(this, eventData);
            }

            // Releasing the pointer always clears the hold, so a quick tap never fires the
            // tap-and-hold event.
            ResetTapAndHoldEventInfo();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            // Do nothing if it's disabled
            if (!_constrainIsDown && base.enabled)
            {
                if (OnGlobalControlInputClickEvent != null)
                    OnGlobalControlInputClickEvent(this, eventData);

                if (OnInputClickEvent != null)
                    OnInputClickEvent(this, eventData);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                if (OnInputEnterEvent != null)
                    OnInputEnterEvent(this, eventData);

            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                if (OnInputExitEvent != null)
                    OnInputExitEvent(this, eventData);
            }
        }

        public override void OnUpdateSelected(BaseEventData eventData)
        {
            base.OnUpdateSelected(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                if (OnUpdateSelectedEvent != null)
                    OnUpdateSelectedEvent(this, eventData);
            }
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);

            // Do nothing if it's disabled
            if (base.enabled)
            {
                if (OnSubmitEvent != null)
                    OnSubmitEvent(this, eventData);
            }
        }

        /// <summary>
        /// These overrides only forward to EventTrigger and raise no C# event.
        /// </summary>
        public override void OnScroll(PointerEventData eventData)
        {
            base.OnScroll(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
        }

        public override void OnCancel(BaseEventData eventData)
        {
            base.OnCancel(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnMove(AxisEventData eventData)
        {
            base.OnMove(eventData);
        }

        #endregion

        /// <summary>
        /// Sets the shared flag that OnPointerUp and OnPointerClick check in every instance.
        /// </summary>
        public static void OnConstrainInputDown( IControlInputConstrains constrain)
        {
            _constrainIsDown = true;
        }

        public static void OnConstrainInputUp(IControlInputConstrains constrain)
        {
            _constrainIsDown = false;
        }

        /// <summary>
        /// Accumulates frame time only while armed and subscribed; e.g. with a 1.0 s duration at 60
        /// fps, about 0.0167 s per frame, it fires on roughly the 61st frame, because the check
        /// needs strictly more than the duration. The reset after firing keeps it to at most once
        /// per press.
        /// </summary>
        private void CheckTapAndHoldEvent()
        {
            if (OnInputTapAndHoldEvent != null && _isTapAndHold)
            {
                _stationaryTime += Time.deltaTime;
                if (_stationaryTime > _tapAndHoldDuration)
                {
                    OnInputTapAndHoldEvent(this, _tapAndHoldEventData);
                    ResetTapAndHoldEventInfo();
                }
            }
        }

        /// <summary>
        /// Clears all three fields together so stale event data is never reused for a later hold.
        /// </summary>
        private void ResetTapAndHoldEventInfo()
        {
            _isTapAndHold = false;
            _tapAndHoldEventData = null;
            _stationaryTime = 0.0f;
        }
    }
}
