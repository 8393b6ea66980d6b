/*
 * Marks a UI element as a slot that holds at most one DragControl, driven by its ControlInput's
 * enter, exit and drop events. On enter it highlights its optional image if the dragged object
 * would be accepted. On drop it checks again, links itself with the DragControl (which in Normal
 * mode moves into it), and raises OnContainedControlEvent. The slot is free again once the
 * contained control starts another drag and calls RemoveDragControl.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.GUI.Controller
{
    [RequireComponent(typeof(ControlInput))]
    public class DropControl : MonoBehaviour
    {
        public delegate void OnContainedControlDelegate(DragControl dragControl, DropControl dropControl);

        /// <summary>
        /// This is a public delegate field rather than an event, so outside code can overwrite or
        /// invoke it. It is raised after the dragged control has been placed.
        /// </summary>
        public OnContainedControlDelegate OnContainedControlEvent;

        [SerializeField]
        private List<int> _id = new List<int> { -1 };
        [SerializeField]
        private UnityEngine.UI.Image _containerImage;
        [SerializeField]
        private Color _highlightColor = Color.white;

        /// <summary>
        /// Captured on each enable. OnDisable restores it first, so a highlight left on is never
        /// saved as the original.
        /// </summary>
        private Color _originalColor = Color.white;

        private ControlInput _controlInput;
        private DragControl _dragControl;

        #region Properties
        public DragControl DragControl
        {
            get { return _dragControl; }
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
        private void OnEnable()
        {
            _controlInput.OnInputEnterEvent -= OnInputEnterCallback;
            _controlInput.OnInputEnterEvent += OnInputEnterCallback;

            _controlInput.OnInputExitEvent -= OnInputExitCallback;
            _controlInput.OnInputExitEvent += OnInputExitCallback;

            _controlInput.OnDropEvent -= OnDropCallback;
            _controlInput.OnDropEvent += OnDropCallback;

            // Taken while the image shows its normal color, before any drag can highlight it.
            SaveContainerImageOriginalColor();
        }

        private void OnDisable()
        {
            _controlInput.OnInputEnterEvent -= OnInputEnterCallback;
            _controlInput.OnInputExitEvent -= OnInputExitCallback;
            _controlInput.OnDropEvent -= OnDropCallback;

            ResetContainerImageColor();
        }
        #endregion

        public void SetDragControl(DragControl dragControl)
        {
            _dragControl = dragControl;
        }

        public void RemoveDragControl()
        {
            _dragControl = null;
        }

        #region IControlInput Callbacks
        private void OnInputEnterCallback(IControlInput controlInput, PointerEventData eventData)
        {
            DragControlEnter(eventData);
        }
        private void OnInputExitCallback(IControlInput controlInput, PointerEventData eventData)
        {
            DragControlExit();
        }
        private void OnDropCallback(IControlInput controlInput, PointerEventData eventData)
        {
            DragControlDrop(eventData);
        }
        #endregion

        #region DragControl Methods
        private void DragControlEnter(PointerEventData eventData)
        {
            if (CanDragControlDrop(eventData))
            {
                SetContainerImageHighlightColor();
            }
        }
        private void DragControlExit()
        {
            ResetContainerImageColor();
        }
        private void DragControlDrop(PointerEventData eventData)
        {
            // The highlight is cleared whether or not the drop is accepted.
            ResetContainerImageColor();
            if (CanDragControlDrop(eventData))
            {
                // pointerDrag is non-null and has a DragControl here, since CanDragControlDrop
                // checked both.
                _dragControl = eventData.pointerDrag.GetComponent<DragControl>();
                _dragControl.SetOnDropControl(this);

                if (OnContainedControlEvent != null)
                {
                    OnContainedControlEvent(_dragControl, this);
                }
            }
        }

        private bool CanDragControlDrop(PointerEventData eventData)
        {
            // Refuses while a control is already held, when nothing is being dragged, or when the
            // dragged object has no DragControl. Example: drop ids {3, 5} and drag ids {1, 5}
            // match through 5; an empty drag id list never matches.
            if (_dragControl == null && eventData.pointerDrag != null)
            {
                DragControl dragControl = eventData.pointerDrag.GetComponent<DragControl>();
                if (dragControl != null)
                {
                    foreach (int id in dragControl.DropId)
                    {
                        if (_id.Contains(id))
                            return true;
                    }
                }
            }
            return false;
        }

        private void SaveContainerImageOriginalColor()
        {
            if (_containerImage != null)
            {
                _originalColor = _containerImage.color;
            }
        }
        private void SetContainerImageHighlightColor()
        {
            if (_containerImage != null)
            {
                _containerImage.color = _highlightColor;
            }
        }
        private void ResetContainerImageColor()
        {
            if (_containerImage != null)
            {
                _containerImage.color = _originalColor;
            }
        }
        #endregion
    }
}
