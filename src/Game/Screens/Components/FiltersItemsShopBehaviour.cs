/*
 * Drives a shop filter dropdown. A select button toggles a panel of filter buttons built from
 * values and names, plus an All entry at the top. Picking a filter stores it in Filters, empty for
 * All, updates the select button's label and tag, closes the panel and raises
 * OnFiltersValueChangedEvent. RegisterButtons must be called for the select button to respond.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Utils;
using Framework.Utils.Patterns;

namespace Game.Screens.Components
{
    public class FiltersItemsShopBehaviour : MonoBehaviour
    {
        private const string FilterPrefixName = "_FILTER_";
        /// <summary>
        /// Tag value of the All entry; it is never added to _filters, so an empty list means no
        /// filtering.
        /// </summary>
        private const int AllValue = -1;

        /// <summary>
        /// Handlers receive the live _filters list itself, which the next selection clears and
        /// refills.
        /// </summary>
        public delegate void OnFiltersValueChangedDelegate(List<int> filters);

        [SerializeField]
        private ControlInput _selectFilterButton;

        [SerializeField]
        private Text _selectFilterText;

        [SerializeField]
        private GameObject _filtersPanel;

        private List<ControlInput> _filtersButtons = new List<ControlInput>();
        public OnFiltersValueChangedDelegate OnFiltersValueChangedEvent;
        private List<int> _filters = new List<int>();
        public List<int> Filters { get { return _filters; } }

        private void Start()
        {
            SetSelectFilterButton(AllValue, LocalizeManager.Instance.GetText("_ALL"));
        }

        /// <summary>
        /// The panel starts closed each time the object is enabled.
        /// </summary>
        void OnEnable()
        {
            ShowFilters(false);
        }

        /// <summary>
        /// Registers the buttons callbacks events.
        /// </summary>
        public void RegisterButtons()
        {
            // Removing before adding keeps repeated calls from subscribing twice.
            _selectFilterButton.OnInputClickEvent -= OnSelectFilterButtonClickCallback;
            _selectFilterButton.OnInputClickEvent += OnSelectFilterButtonClickCallback;
        }

        /// <summary>
        /// Unregisters the buttons callbacks events.
        /// </summary>
        public void UnregisterButtons()
        {
            _selectFilterButton.OnInputClickEvent -= OnSelectFilterButtonClickCallback;
        }

        /// <summary>
        /// values and names are read in parallel, so names needs at least as many entries as
        /// values, and each value must convert to an int.
        /// </summary>
        public void SetFiltersItemsShop(Array values, Array names)
        {
            SetSelectFilterButton(AllValue, LocalizeManager.Instance.GetText("_ALL"));

            // One grid item per value plus the All item at child 0; four values give five items,
            // with value i going to child i+1.
            _filtersPanel.gameObject.ResizeGridItems(values.Length + 1);
            SetFilterItemShop(AllValue, "_ALL", _filtersPanel.transform.GetChild(0));
            
            for (int i = 0; i < values.Length; i++)
            {
                int value = Convert.ToInt32(values.GetValue(i));
                string valueName = Convert.ToString(names.GetValue(i));

                SetFilterItemShop(value, FilterPrefixName + valueName, _filtersPanel.transform.GetChild(i + 1));
            }
        }

        private void SetFilterItemShop(int iValue, string nameKey, Transform transform)
        {
            // The item's label is expected as its first child.
            Text textChild = transform.GetChild(0).GetComponent<Text>();
            if (textChild != null)
            {
                textChild.text = LocalizeManager.Instance.GetText(nameKey);
            }

            _filtersButtons.Clear();
            ControlInput buttonControl = transform.GetComponent<ControlInput>();
            if (buttonControl != null)
            {
                _filtersButtons.Add(buttonControl);
                // The Tag carries the filter value that OnFilterButtonClickCallback reads back.
                buttonControl.Tag = iValue;
                // Unsubscribing first keeps a rebuilt panel from stacking handlers on reused grid
                // items.
                buttonControl.OnInputClickEvent -= OnFilterButtonClickCallback;
                buttonControl.OnInputClickEvent += OnFilterButtonClickCallback;
            }
        }

        private void OnSelectFilterButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            ShowFilters(!_filtersPanel.activeSelf);
        }

        void OnFilterButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Controls whose Tag is not an int are ignored.
            if (controlInput.Tag is int)
            {
                int value = (int)controlInput.Tag;
                _filters.Clear();

                if (value != AllValue)
                {
                    _filters.Add(value);
                }

                // The chosen button's label, already localized, becomes the select button's text.
                SetSelectFilterButton(value, controlInput.GameObject.GetComponentInChildren<Text>().text);
                ShowFilters(false);
                
                if (OnFiltersValueChangedEvent != null)
                {
                    OnFiltersValueChangedEvent(_filters);
                }
            }
        }

        void ShowFilters(bool show)
        {
            _filtersPanel.SetActive(show);
        }

        private void SetSelectFilterButton(int filterValue, string text)
        {
            _selectFilterButton.Tag = filterValue;
            _selectFilterText.text = text;
        }
    }
}
