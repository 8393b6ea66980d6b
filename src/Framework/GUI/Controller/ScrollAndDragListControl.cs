/*
 * Extends ScrollRect so child DragControl items can be pulled out of the list. Normally the items'
 * raycasts are switched off every frame so the list itself scrolls, and at drag start a raycast
 * finds the item under the pointer. If the pointer then moves across the scroll axis farther than
 * _distanceForStartDrag, the list stops scrolling and hands the gesture to that item, which
 * receives the rest of the drag. When the item's drag ends, its raycasts are switched off again if
 * it stayed in the content.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Framework.GUI.Controller
{
    public class ScrollAndDragListControl : ScrollRect
    {

        [SerializeField]
        private float _distanceForStartDrag = 20f;

        private DragControl _currentDragControl;

        private bool _canDrag;

        public float DistanceForStartDrag
        {
            get { return _distanceForStartDrag; }
            set { _distanceForStartDrag = value; }
        }

        protected override void Start()
        {
            base.Start();

            // Forces a single scroll axis: horizontal wins if both are set, and horizontal is
            // chosen if neither is.
            if (horizontal)
            {
                vertical = false;
            }
            else if (vertical)
            {
                horizontal = false;
            }
            else
            {
                horizontal = true;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        private void Update()
        {
            // Runs every frame in play mode, undoing the raycast blocking that DragControl.EndDrag
            // turns back on.
            if (Application.isPlaying)
            {
                SetDragControlsBlockRaycast(false);
            }
        }
        public override void OnBeginDrag(PointerEventData eventData)
        {

            base.OnBeginDrag(eventData);

            // Raycasts are enabled only around the hit test so the items can be found, then
            // switched off again.
            SetDragControlsBlockRaycast(true);
            CheckDragControlHit(eventData);
            SetDragControlsBlockRaycast(false);

            // Lets this gesture either scroll or hand off once; cleared after the hand-off.
            _canDrag = true;
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (_canDrag)
            {
                base.OnDrag(eventData);
                if (_currentDragControl != null)
                {
                    float distance = 0f;
                    // Distance is measured across the scroll axis. For a horizontal list, a press
                    // at y=300 that is now at y=325 gives 25, which exceeds the default 20 and
                    // starts the item drag.
                    if (horizontal)
                    {
                        distance = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);
                    }
                    else
                    {
                        distance = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
                    }

                    if (distance > _distanceForStartDrag)
                    {
                        _canDrag = false;
                        // Assigning pointerDrag makes the EventSystem send later drag and end-drag
                        // events to the item instead of the list.
                        eventData.pointerDrag = _currentDragControl.gameObject;
                        ExecuteEvents.Execute<IBeginDragHandler>(_currentDragControl.gameObject, eventData, ExecuteEvents.beginDragHandler);
                        // Removed before added so the end-drag callback is attached only once.
                        _currentDragControl.GetComponent<ControlInput>().OnEndDragEvent -= OnCurrentDragControlEndDragCallback;
                        _currentDragControl.GetComponent<ControlInput>().OnEndDragEvent += OnCurrentDragControlEndDragCallback;
                        // Calls the base end drag rather than this override, so
                        // _currentDragControl survives until the item's end-drag callback.
                        base.OnEndDrag(eventData);
                    }
                }
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            _currentDragControl = null;
        }

        private void OnCurrentDragControlEndDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // An item that returned to the content stops blocking raycasts, so it does not
            // intercept the list's next drag.
            if (_currentDragControl.transform.parent == content)
            {
                SetDragControlBlockRaycast(_currentDragControl, false);
            }

            _currentDragControl.GetComponent<ControlInput>().OnEndDragEvent -= OnCurrentDragControlEndDragCallback;
            _currentDragControl = null;
        }
        private void SetDragControlsBlockRaycast(bool block)
        {
            DragControl[] dragControls = GetComponentsInChildren<DragControl>();
            foreach (DragControl dragControl in dragControls)
            {
                SetDragControlBlockRaycast(dragControl, block);
            }
        }
        private void SetDragControlBlockRaycast(DragControl dragControl, bool block)
        {
            dragControl.SetBlockRaycast(block);
        }
        private void CheckDragControlHit(PointerEventData eventData)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            // Stops at the first hit that is a DragControl or whose direct parent has one; if an
            // item is still set from before, no search happens.
            for (int index = 0; index < results.Count && _currentDragControl == null; index++)
            {
                RaycastResult r = results[index];
                if (r.gameObject.GetComponent<DragControl>() != null)
                {
                    _currentDragControl = r.gameObject.GetComponent<DragControl>();
                }
                else if (r.gameObject.transform.parent != null && r.gameObject.transform.parent.GetComponent<DragControl>())
                {
                    _currentDragControl = r.gameObject.transform.parent.GetComponent<DragControl>();
                }
            }
        }
    }
}
