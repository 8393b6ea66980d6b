/*
 * Funnels pointer input from many buildings into one set of events. AddItem subscribes five
 * private handlers to a building's ControlInput. Each handler turns the sender back into its
 * PlaceableBehaviour and raises the matching public event. RemoveItem, Clear or End detach them
 * again, and Init must run first because it creates the list the other methods use.
 */
using System.Collections.Generic;
using Framework.GUI.Controller;
using UnityEngine.EventSystems;

namespace Game.Board
{
    public class BoardInputHandler
    {
        public delegate void OnTapDelegate(PlaceableBehaviour building, PointerEventData eventData);
        public delegate void OnDownDelegate(PlaceableBehaviour building, PointerEventData eventData);
        public delegate void OnClickDelegate(PlaceableBehaviour building, PointerEventData eventData);
        public delegate void OnBeginDragDelegate(PlaceableBehaviour building, PointerEventData eventData);
        public delegate void OnDragDelegate(PlaceableBehaviour building, PointerEventData eventData);
        public delegate void OnEndDragDelegate(PlaceableBehaviour building, PointerEventData eventData);

        /// <summary>
        /// Each event passes the building and the unchanged pointer data; raising is skipped when
        /// nothing listens.
        /// </summary>
        public event OnDownDelegate OnDown;
        public event OnClickDelegate OnClick;
        public event OnBeginDragDelegate OnBeginDrag;
        public event OnDragDelegate OnDrag;
        public event OnEndDragDelegate OnEndDrag;

        /// <summary>
        /// Holds the inputs whose events are subscribed. Clear and End unsubscribe every input and
        /// empty the list.
        /// </summary>
        private List<ControlInput> _inputs;


        public BoardInputHandler()
        {                      
        }

        /// <summary>
        /// Creates an empty list with room for 128 inputs. AddItem, RemoveItem, Clear and End all
        /// use it, so it must run before any of them.
        /// </summary>
        public void Init()
        {
            _inputs = new List<ControlInput>(128);
        }

        /// <summary>
        /// Does the same as Clear: it detaches every tracked input and leaves the list empty but
        /// usable, so AddItem can follow without a new Init.
        /// </summary>
        public void End()
        {
            foreach (ControlInput controlInput in _inputs)
            {
                Unsubscribe(controlInput);
            }
            _inputs.Clear();
        }

        public void Clear()
        {
            foreach (ControlInput controlInput in _inputs)
            {
                Unsubscribe(controlInput);
            }
            _inputs.Clear();
        }

        /// <summary>
        /// Buildings without a ControlInput are skipped. Adding the same building twice stores it
        /// twice and subscribes twice, so each of its events is raised twice until it is removed
        /// twice.
        /// </summary>
        public void AddItem(PlaceableBehaviour building)
        {
            ControlInput controlInput = building.gameObject.GetComponent<ControlInput>();

            if (controlInput != null)
            {
                _inputs.Add(controlInput);
                controlInput.OnInputDownEvent += OnDownBuilding;
                controlInput.OnInputClickEvent += OnClickBuilding;
                controlInput.OnBeginDragEvent += OnBeginDragBuilding;
                controlInput.OnDragEvent += OnDragBuilding;
                controlInput.OnEndDragEvent += OnEndDragBuilding;
            }
        }

        /// <summary>
        /// All handlers of the removed building are unsubscribed, so its events no longer reach
        /// the listeners.
        /// </summary>
        public void RemoveItem(PlaceableBehaviour building)
        {
            ControlInput controlInput = building.gameObject.GetComponent<ControlInput>();

            if (controlInput != null)
            {
                Unsubscribe(controlInput);
                // List.Remove drops only the first matching entry.
                _inputs.Remove(controlInput);
            }
        }

        /// <summary>
        /// Detaches the same five handlers that AddItem attaches; removing the list entry is left
        /// to the caller.
        /// </summary>
        private void Unsubscribe(ControlInput controlInput)
        {
            controlInput.OnInputDownEvent -= OnDownBuilding;
            controlInput.OnInputClickEvent -= OnClickBuilding;
            controlInput.OnBeginDragEvent -= OnBeginDragBuilding;
            controlInput.OnDragEvent -= OnDragBuilding;
            controlInput.OnEndDragEvent -= OnEndDragBuilding;
        }

        /// <summary>
        /// Looks up the PlaceableBehaviour on the sender's GameObject and drops input from an
        /// object without one; the four handlers below follow the same pattern for their own event.
        /// </summary>
        private void OnDownBuilding(IControlInput controlInput, PointerEventData eventData)
        {
            PlaceableBehaviour building = controlInput.GameObject.GetComponent<PlaceableBehaviour>();

            if (building != null)
            {
                if (OnDown != null)
                {
                    OnDown(building, eventData);
                }
            }
        }

        private void OnClickBuilding(IControlInput controlInput, PointerEventData eventData)
        {
            PlaceableBehaviour building = controlInput.GameObject.GetComponent<PlaceableBehaviour>();

            if (building != null)
            {
                if (OnClick != null)
                {
                    OnClick(building, eventData);
                }
            }
        }

        private void OnBeginDragBuilding(IControlInput controlInput, PointerEventData eventData)
        {
            PlaceableBehaviour building = controlInput.GameObject.GetComponent<PlaceableBehaviour>();

            if (building != null)
            {
                if (OnBeginDrag != null)
                {
                    OnBeginDrag(building, eventData);
                }
            }
        }

        private void OnDragBuilding(IControlInput controlInput, PointerEventData eventData)
        {
            PlaceableBehaviour building = controlInput.GameObject.GetComponent<PlaceableBehaviour>();

            if (building != null)
            {
                if (OnDrag != null)
                {
                    OnDrag(building, eventData);
                }
            }
        }

        private void OnEndDragBuilding(IControlInput controlInput, PointerEventData eventData)
        {
            PlaceableBehaviour building = controlInput.GameObject.GetComponent<PlaceableBehaviour>();

            if (building != null)
            {
                if (OnEndDrag != null)
                {
                    OnEndDrag(building, eventData);
                }
            }
        }
    }
}
