/*
 * Acts as the central hub for input constraints and global taps. Each constraint registered with
 * AddConstrain receives the static down, up and click events from ControlInput. Its own down and
 * up notices are relayed to the static constraint flags of both ControlInput and ControlInput3D.
 * Separately, each Update reads the single-touch phase and raises this class's own down, up and
 * click events; a click is an up whose gesture never travelled past a fraction of the screen.
 * Start hooks the screen manager and the ControlInput events, so the fan-out only works after it
 * has run.
 */
using System;
using System.Collections.Generic;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.GUI.Controller
{

    /// <summary>
    /// It's the centre of all the input. Use it from access to all the ControlInput components
    /// like addinch or removing contraints and to the global input down callback.
    /// Throws events that listen all the components subscribed.
    /// </summary>
    public class ControlInputBindings : Singleton<ControlInputBindings>
    {
        public event Action OnGlobalInputDownEvent;
        public event Action OnGlobalInputClickEvent;
        public event Action OnGlobalInputUpEvent;

        /// <summary>
        /// Fraction of screen width or height, from 0 to 1, that a touch must travel from its start
        /// before the gesture counts as a move and loses its click.
        /// </summary>
        [SerializeField]
        private float _percentScreenToMove = 0.1f;

        private List<IControlInputConstrains> _constrains = new List<IControlInputConstrains>();
        /// <summary>
        /// Latched true once a gesture passes the threshold, and cleared only by OnUp.
        /// </summary>
        private bool _isMove;
        private Vector2 _startPosition;
        private Vector2 _distance;

        /// <summary>
        /// The list is created with the object, so constraints can be added before Start runs.
        /// </summary>
        public void AddConstrain(IControlInputConstrains c)
        {
            // Adding the same constraint twice subscribes its events twice and lists it twice;
            // each RemoveConstrain undoes one of each.
            c.OnConstrainInputDown += OnConstrainInputDown;
            c.OnConstrainInputUp += OnConstrainInputUp;
            _constrains.Add(c);
        }
        public void RemoveConstrain(IControlInputConstrains c)
        {
            c.OnConstrainInputDown -= OnConstrainInputDown;
            c.OnConstrainInputUp -= OnConstrainInputUp;
            _constrains.Remove(c);
        }

        #region MonoBehaviours

        private void Start()
        {
            // Kept if already created, so constraints registered before this runs are preserved.
            _constrains = _constrains ?? new List<IControlInputConstrains>();

            // ScreenManager.Instance is dereferenced here, so it must be available when Start
            // runs.
            ScreenManager.Instance.OnScreenTransitionBegin += OnInstanceOnScreenTransitionBegin;

            ControlInput.OnGlobalControlInputDownEvent += OnGlobalControlInputDownCallback;
            ControlInput.OnGlobalControlInputUpEvent += OnGlobalControlInputUpCallback;
            ControlInput.OnGlobalControlInputClickEvent += OnGlobalControlInputClickCallback;
        }

        private void Update()
        {
            CheckGlobalInput();
        }
        #endregion

        #region ControlInput Callbacks
        private void OnGlobalControlInputDownCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // A snapshot is iterated, so a constraint added or removed during the loop cannot
            // go out of range.
            IControlInputConstrains[] constrains = _constrains.ToArray();
            for (int index = 0, indexEnd = constrains.Length; index < indexEnd; index++)
            {
                constrains[index].OnGlobalControlInputDown(controlInput, eventData);
            }
        }
        private void OnGlobalControlInputUpCallback(IControlInput controlInput, PointerEventData eventData)
        {
            IControlInputConstrains[] constrains = _constrains.ToArray();
            for (int index = 0, indexEnd = constrains.Length; index < indexEnd; index++)
            {
                constrains[index].OnGlobalControlInputUp(controlInput, eventData);
            }
        }
        private void OnGlobalControlInputClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            IControlInputConstrains[] constrains = _constrains.ToArray();
            for (int index = 0, indexEnd = constrains.Length; index < indexEnd; index++)
            {
                constrains[index].OnGlobalControlInputClick(controlInput, eventData);
            }
        }
        #endregion

        #region Constrains
        private void OnConstrainInputDown(IControlInputConstrains constrain)
        {
            // Relays to both static flags, so a constraint blocks up and click on 2D and 3D
            // controls alike.
            ControlInput.OnConstrainInputDown(constrain);
            ControlInput3D.OnConstrainInputDown(constrain);
        }
        private void OnConstrainInputUp(IControlInputConstrains constrain)
        {
            ControlInput.OnConstrainInputUp(constrain);
            ControlInput3D.OnConstrainInputUp(constrain);
        }

        #endregion

        #region Screen Manager Callbacks
        private void OnInstanceOnScreenTransitionBegin(ScreenController screenController, bool isTransitionIn)
        {
            // Only a transition in triggers this, and only ControlInput gets the up notice, with
            // null as the constraint; ControlInput3D keeps its flag.
            if (isTransitionIn)
            {
                ControlInput.OnConstrainInputUp(null);
            }
        }
        #endregion

        #region Global Input Private Methods
        private void CheckGlobalInputInEditor()
        {
            if (Input.GetMouseButtonDown(0))
            {
                OnDown(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                OnUp();
            }
            else if (Input.GetMouseButton(0))
            {
                OnMove(Input.mousePosition);
            }
        }
        private void CheckGlobalInput()
        {
            // Reads input only when exactly one touch is present; with zero or several touches
            // nothing is raised, and the Stationary phase is ignored.
            if (Input.touchCount == 1)
            {
                TouchPhase phase = Input.GetTouch(0).phase;
                switch (phase)
                {
                    case TouchPhase.Began:
                        OnDown(Input.GetTouch(0).position);
                        break;
                    case TouchPhase.Moved:
                        OnMove(Input.GetTouch(0).position);
                        break;

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        OnUp();
                        break;
                    default:
                        break;
                }
            }
        }
        private void OnDown(Vector2 position)
        {
            // If the previous gesture is still marked as moving, the start point is kept, so
            // distance is still measured from the older press.
            if (!_isMove)
            {
                _startPosition = position;
                _distance = Vector2.zero;
            }
            if (OnGlobalInputDownEvent != null)
            {
                OnGlobalInputDownEvent();
            }
        }
        private void OnMove(Vector2 position)
        {
            if (_isMove)
                return;

            // InverseLerp gives the travel as a clamped fraction of the screen. On a
            // 1080-pixel-wide screen, a 120-pixel horizontal move gives about 0.111, which meets
            // the default 0.1 and latches the move.
            _distance.x = Mathf.InverseLerp(0, Screen.width, Mathf.Abs(position.x - _startPosition.x));
            _distance.y = Mathf.InverseLerp(0, Screen.height, Mathf.Abs(position.y - _startPosition.y));

            if (_distance.x >= _percentScreenToMove || _distance.y >= _percentScreenToMove)
            {
                _isMove = true;
            }
        }
        private void OnUp()
        {
            // Read and cleared before raising events, so listeners see a fresh state and the next
            // gesture starts unmoved. When a click is raised, it comes before up.
            bool move = _isMove;
            _isMove = false;

            if (!move)
            {
                if (OnGlobalInputClickEvent != null)
                {
                    OnGlobalInputClickEvent();
                }
            }
            if (OnGlobalInputUpEvent != null)
            {
                OnGlobalInputUpEvent();
            }
        }
        #endregion
    }
}
