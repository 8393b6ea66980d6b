/*
 * Shows in-app purchase packages in a scroll list and reports clicks outward. SetIAPProductScroll
 * sizes the list to the packages and gives each slot's view its package plus a shared callback.
 * That callback and the exit button both surface as events, and the exit subscription is active
 * only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Framework.Utils;
using Framework.GUI;
using Framework.Localize;
using Framework.GUI.Controller;
using Game.Docs.Shared;

namespace Game.Screens
{
    public class ScreenViewIAP : ScreenView
    {
        [SerializeField] private ControlInput _exitButton;
        [SerializeField] Text _headerText;

        [SerializeField] ScrollRect _scroll;

        public event Action OnClickExitButtonEvent;
        public event Action<IAPDocument.Package> OnClickIAPButtonEvent;

        /// <summary>
        /// Builds a localization key by appending a suffix for coins, premium coins or food to
        /// "_IAP_HEADER_"; any other currency type leaves the bare prefix as the key. A missing
        /// header text returns before any lookup.
        /// </summary>
        public void SetHeaderText(eCurrencyType currencyType)
        {
            if (_headerText == null)
            {
                return;
            }

            string headerText = "_IAP_HEADER_";
            switch (currencyType)
            {
                case eCurrencyType.coins: headerText += "COINS"; break;
                case eCurrencyType.premiumCoins: headerText += "TICKETS"; break;
                case eCurrencyType.food: headerText += "FOOD"; break;
            }

            _headerText.text = Framework.Utils.Patterns.Singleton<LocalizeManager>.Instance.GetText(headerText);
        }

        /// <summary>
        /// A null list returns early and leaves existing slots as they were. Otherwise the grid is
        /// resized to the package count from the slot prefab, then child i gets packageList[i].
        /// Children lacking ItemIAPPackageView are skipped, and the loop relies on the resize
        /// leaving at least that many children.
        /// </summary>
        public void SetIAPProductScroll(List<IAPDocument.Package> packageList, GameObject sceneRoot)
        {
            if (packageList == null)
            {
                return;
            }

            int numPackage = packageList.Count;
            Framework.Utils.Scene.ResizeGridItems(_scroll.content.gameObject, numPackage, "main", "Assets/Game/Prefabs/Main/IAPPackage_Slot.prefab", sceneRoot, false);

            for (int i = 0; i < numPackage; i++)
            {
                ItemIAPPackageView package = _scroll.content.GetChild(i).GetComponent<ItemIAPPackageView>();
                if (package != null)
                {
                    package.SetupView(packageList[i], OnClickIAPButtonCallback);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }
        /// <summary>
        /// Subscribing here and removing the handler in OnDisable keeps one handler per enabled
        /// period, so enable/disable cycles don't stack duplicate exit callbacks.
        /// </summary>
        private void OnEnable()
        {
            _exitButton.OnInputClickEvent += OnClickExitButtonCallback;
        }

        private void OnDisable()
        {
            _exitButton.OnInputClickEvent -= OnClickExitButtonCallback;
        }

        private void OnClickExitButtonCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (OnClickExitButtonEvent != null)
            {
                OnClickExitButtonEvent();
            }
        }

        /// <summary>
        /// Handed to every package view, so all package clicks funnel into one
        /// OnClickIAPButtonEvent; with no subscribers the click is dropped.
        /// </summary>
        private void OnClickIAPButtonCallback(IAPDocument.Package package)
        {
            if (OnClickIAPButtonEvent != null)
            {
                OnClickIAPButtonEvent(package);
            }
        }
    }
}
