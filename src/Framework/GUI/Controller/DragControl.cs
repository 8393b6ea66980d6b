/*
 * Lets a UI element be dragged by listening to its ControlInput's drag events, and placed into a
 * DropControl. In Normal mode the element itself moves, reparented under _parentOnDrag while
 * dragging; in Copy mode a clone follows the pointer and is destroyed at the end. During a drag
 * the element stops blocking raycasts, so a drop target under the pointer can receive the drop.
 * The EventSystem delivers drop before end drag, so SetOnDropControl has already run when EndDrag
 * decides where a Normal element goes. The DragControl and its DropControl point at each other
 * once linked, and both links are cleared when a drag starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.GUI.Controller
{
    [RequireComponent(typeof(ControlInput))]
    public class DragControl : MonoBehaviour
    {
        public enum Mode
        {
            Normal,
            Copy
        }

        [SerializeField]
        private Transform _parentOnDrag;
        [SerializeField]
        private Transform _parentOnEndDrag;
        [SerializeField]
        private Mode _dragMode;
        [SerializeField]
        private bool _updateParentFromDropControl;

        /// <summary>
        /// Ids this control may drop into. A DropControl accepts it when any id here appears in its
        /// own list; both lists default to -1, so they match out of the box.
        /// </summary>
        [SerializeField]
        private List<int> _dropId = new List<int> { -1 };

        private ControlInput _controlInput;
        private RectTransform _transformToMove;
        private GameObject _copiedObject;
        private CanvasGroup _canvasGroup;
        private DropControl _dropControl;

        #region Properties
        // Is the parent to be attached when the control are dragging
        public Transform ParentOnDrag
        {
            set { _parentOnDrag = value; }
        }

        // Is the parent to be attached when the control ends draggin and is not contained in any control
        public Transform ParentOnEndDrag
        {
            set { _parentOnEndDrag = value; }
        }

        public Mode DragMode
        {
            get { return _dragMode; }
            set { _dragMode = value; }
        }

        public List<int> DropId
        {
            get { return _dropId; }
        }

        public DropControl DropControl
        {
            get { return _dropControl; }
        }

        /// <summary>
        /// Reference to any object need it.
        /// </summary>
        public object Tag
        {
            get { return _controlInput.Tag; }
            set { _controlInput.Tag = value; }
        }
        #endregion

        #region MonoBehaviours

        private void Awake()
        {
            _controlInput = gameObject.GetComponent<ControlInput>();
        }
        /// <summary>
        /// Removing each handler before adding it keeps a single subscription across repeated
        /// enables.
        /// </summary>
        private void OnEnable()
        {
            _controlInput.OnBeginDragEvent -= OnBeginDragCallback;
            _controlInput.OnBeginDragEvent += OnBeginDragCallback;

            _controlInput.OnDragEvent -= OnDragCallback;
            _controlInput.OnDragEvent += OnDragCallback;

            _controlInput.OnEndDragEvent -= OnEndDragCallback;
            _controlInput.OnEndDragEvent += OnEndDragCallback;
        }
        private void OnDisable()
        {
            _controlInput.OnBeginDragEvent -= OnBeginDragCallback;
            _controlInput.OnDragEvent -= OnDragCallback;
            _controlInput.OnEndDragEvent -= OnEndDragCallback;
        }
        #endregion

        public void SetOnDropControl(DropControl dropControl)
        {
            // Only Normal mode moves the element into the target; in Copy mode the target is just
            // recorded.
            _dropControl = dropControl;

            switch (_dragMode)
            {
                case Mode.Normal:
                    if (_updateParentFromDropControl)
                    {
                        // Later drags that end on no target return to this drop control instead of
                        // the inspector parent.
                        _parentOnEndDrag = _dropControl.transform;
                    }
                    // Keeping local values and then setting the world position puts the element
                    // exactly on the target's pivot.
                    transform.SetParent(dropControl.transform, false);
                    transform.position = dropControl.transform.position;

                    // Tells the drop control again, which matters when this method is called
                    // directly rather than from DropControl's drop handler.
                    _dropControl.SetDragControl(this);
                    break;
            }
        }
        public void RemoveDropControl()
        {
            _dropControl = null;
        }
        public void SetBlockRaycast(bool block)
        {
            // A CanvasGroup is found or added on first use and reused afterwards.
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            _canvasGroup.blocksRaycasts = block;
        }

        #region IControlInput Callbacks
        private void OnBeginDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            StartDrag(eventData);
        }

        private void OnDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            Drag(eventData);
        }

        private void OnEndDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            EndDrag();
        }
        #endregion

        #region DragControl Methods
        private void StartDrag(PointerEventData eventData)
        {
            // Picking the element up frees its slot on both sides, so the old target can accept
            // another drop.
            if (_dropControl != null)
            {
                _dropControl.RemoveDragControl();
                _dropControl = null;
            }
            switch (_dragMode)
            {
                case Mode.Copy:
                    _copiedObject = Instantiate(gameObject, transform.position, transform.rotation) as GameObject;
                    // The clone copies the whole GameObject, including its DragControl. Its
                    // raycasts are turned off so it never sits between the pointer and a drop
                    // target.
                    _copiedObject.GetComponent<DragControl>().SetBlockRaycast(false);
                    if (_parentOnDrag != null)
                    {
                        _copiedObject.transform.SetParent(_parentOnDrag, false);
                    }
                    else
                    {
                        _copiedObject.transform.SetParent(transform.parent, false);
                    }

                    _transformToMove = _copiedObject.transform as RectTransform;
                    break;
                case Mode.Normal:
                    if (_parentOnDrag != null)
                    {
                        transform.SetParent(_parentOnDrag, false);
                    }
                    _transformToMove = transform as RectTransform;
                    break;
            }

            Vector3 pos;
            // Snaps the moving transform to the pointer, projected onto this element's rectangle
            // plane; if the projection fails, the position is left as is.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform, eventData.position, eventData.pressEventCamera, out pos))
            {
                _transformToMove.position = pos;
            }

            // The original also stops blocking raycasts, so in Normal mode the element under the
            // pointer does not hide drop targets.
            SetBlockRaycast(false);
        }

        private void Drag(PointerEventData eventData)
        {
            if (_transformToMove != null)
            {
                // Moves by the pointer's per-event screen delta through Translate. Does nothing
                // before StartDrag or after EndDrag.
                _transformToMove.Translate(eventData.delta);
            }
        }

        private void EndDrag()
        {
            switch (_dragMode)
            {
                case Mode.Copy:
                    if (_copiedObject != null)
                    {
                        Destroy(_copiedObject);
                    }
                    break;
                case Mode.Normal:
                    // With no accepted drop, the element goes to the end-drag parent at its
                    // origin. With neither a drop nor that parent, it stays where it was released.
                    if (_dropControl == null && _parentOnEndDrag != null)
                    {
                        _transformToMove.SetParent(_parentOnEndDrag, false);
                        _transformToMove.localPosition = Vector3.zero;
                    }
                    break;
            }

            // Restores hit testing and clears the moving reference, so stray drag events are
            // ignored.
            SetBlockRaycast(true);
            _transformToMove = null;
        }
        #endregion

    }
}
