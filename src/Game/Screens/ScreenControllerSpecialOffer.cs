/*
 * Shows the board's current special offer and lets the player buy it through an IAP task. On
 * activation the controller reads the offer from the board and looks up its IAP package and store
 * price. It picks one of three layouts by item count and starts a countdown to the offer's end,
 * which Update refreshes every frame. Gaining or losing focus attaches or detaches the button
 * handlers. Buying shows a loading screen, queues a BuyIAPTask and closes this screen; the task's
 * result then decides whether the board state is updated, a popup is shown or the shortage screen
 * opens.
 */
using System;
using Framework.GUI.Controller;
using UnityEngine.EventSystems;
using Framework.Utils.Patterns;
using Framework.GUI;
using Game.Tasks;
using Game.Docs.Shared;
using Framework.Utils.Tasks;
using Framework.Localize;
using Framework.GameServices.IAP;
using Framework.IO.DocumentService;
using Framework.Utils;

namespace Game.Screens
{
    public class ScreenControllerSpecialOffer : ScreenController
    {
        public delegate void OnReclaimDelegate();
        public event OnReclaimDelegate OnReclaim;

        private ScreenViewSpecialOffer _view;

        private OfferInstance _activeOffer;
        /// <summary>
        /// End of the offer, copied from the offer's EndDate at activation. UpdateTimeText compares
        /// it with DateTime.UtcNow, so it is treated as a UTC time.
        /// </summary>
        private DateTime _offerTime;
        /// <summary>
        /// IAP package whose ID matches the offer's archetype ID; it is handed to BuyIAPTask when
        /// the player buys.
        /// </summary>
        private IAPDocument.Package _packageActive;

        public override string SceneName { get { return "Scr_SpecialOffer"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerSpecialOffer Controller
        {
            get { return ScreenManager.Instance.GetScreen<ScreenControllerSpecialOffer>(); }
        }

        #region ScreenController overrides
        public override void Update()
        {
            base.Update();
            // Refreshes the countdown every frame. Before OnScreenLoaded has set _view,
            // UpdateTimeText does nothing.
            UpdateTimeText();
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // With as, a View of another type leaves _view null. UpdateTimeText checks for that,
            // but OnFocus and OnScreenActivate use _view directly.
            _view = View as ScreenViewSpecialOffer;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);
            // Multi-touch is turned off while this screen has focus and back on when it loses
            // focus.
            UnityEngine.Input.multiTouchEnabled = !bEnable;

            if (bEnable) {
                // Removing before adding keeps each handler attached once, even if OnFocus(true)
                // runs twice without a false in between. Close and Cancel share one handler.
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;

                _view.CancelButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.CancelButton.OnInputClickEvent += OnCloseButtonClickCallback;

                _view.BuyButton.OnInputClickEvent -= OnBuyButtonClickCallback;
                _view.BuyButton.OnInputClickEvent += OnBuyButtonClickCallback;
            } else {
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.CancelButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.BuyButton.OnInputClickEvent -= OnBuyButtonClickCallback;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // The offer may be null. In that case the layouts, price and countdown target keep
            // their previous state and only the inputs are re-enabled below.
            _activeOffer = BoardBehaviour.Instance.ZooBoard.OfferInstance;

            IAPDocument iapDoc = DocumentService.Instance.GetDocument<IAPDocument>("IAP");

            if (_activeOffer != null) {
                // The offer's archetype ID keys both the IAP package here and the store product
                // data further down.
                _packageActive = iapDoc.GetPackageByID(_activeOffer.Archetype.Id);
                _offerTime = _activeOffer.EndDate;

                UpdateTimeText();

                // The item count picks the layout. 1 or 2 items use Layout_1_2 and 3 items use
                // Layout_3. Any other count, including 0 or more than 6, falls to Layout_4_6. For
                // example, 5 items show Layout_4_6 and hide the other two.
                switch (_activeOffer.Items.Count) {
                    case 1:
                    case 2:
                        _view.Layout_1_2.gameObject.SetActive(true);
                        _view.Layout_3.gameObject.SetActive(false);
                        _view.Layout_4_6.gameObject.SetActive(false);
                        _view.Layout_1_2.SetupLayout(_activeOffer, 1f);
                        break;

                    case 3:
                        _view.Layout_1_2.gameObject.SetActive(false);
                        _view.Layout_3.gameObject.SetActive(true);
                        _view.Layout_4_6.gameObject.SetActive(false);
                        _view.Layout_3.SetupLayout(_activeOffer, 1f);
                        break;

                    case 4:
                    case 5:
                    case 6:
                    default:
                        _view.Layout_1_2.gameObject.SetActive(false);
                        _view.Layout_3.gameObject.SetActive(false);
                        _view.Layout_4_6.gameObject.SetActive(true);
                        _view.Layout_4_6.SetupLayout(_activeOffer, 1f);
                        break;
                }

                var iap = IAPProxy.Instance;
                var productData = iap.GetProductDataByKey(_activeOffer.Archetype.Id);
                _view.PriceText.text = productData.Price;
            }

            // Inputs are recomputed and enabled whether or not an offer exists.
            _view.RecomputeRegisteredControlInputs();
            _view.SetControlsInputActive(true);
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }
        #endregion

        /// <summary>
        /// Drops every subscriber of OnReclaim at once.
        /// </summary>
        public void ClearOnCloseAndReclaimDelegates()
		{
			OnReclaim = null;
		}

        #region Event Callbacks
        void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks that arrive while ScreenManager is in a transition or loading state are
            // ignored, so no close is requested in the middle of one. Both Close and Cancel close
            // the MENUSPOPUP channel.
            if (ScreenManager.Instance.IsInTransitionOrLoadingState()) {
                return;
            }

			ScreenManager.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
        }

        void OnBuyButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Without an active offer the buy click does nothing. _packageActive was set in the
            // same activation as _activeOffer.
            if (_activeOffer == null) {
                return;
            }

            // The loading screen is shown before the task is queued. OnBuyIAPTaskEnded hides it
            // for every result.
            ScreenControllerServerLoading.Show();

            var buyIAPTask = new BuyIAPTask(_packageActive);
            buyIAPTask.OnTaskEnded += OnBuyIAPTaskEnded;
            TaskManager.Instance.AddTask(buyIAPTask);

            // The screen closes at once while the purchase is still running. The result is handled
            // later through the task's OnTaskEnded subscription.
            ScreenManager.Instance.CloseScreen(ScreenManager.Instance.GetScreenChannel(this));
        }
        #endregion

        #region Request Callbacks

        void OnBuyIAPTaskEnded(TaskResult result)
        {
            ScreenControllerServerLoading.Hide();

            // A result of another type is null here. The success branch and the later ResultCode
            // checks are all skipped.
            var buyIAPTaskResult = result as BuyIAPTaskResult;

            if (buyIAPTaskResult != null && buyIAPTaskResult.IsOK) {
                ScreenControllerMap.Controller.HideOfferButton();
                // Clears the offer on success so the board no longer offers it. IAPAlreadyProcessed below
                // applies the state but leaves the offer set.
                BoardBehaviour.Instance.ZooBoard.OfferInstance = null;
                BoardBehaviour.Instance.ApplyNewServerUserState(buyIAPTaskResult.NewServerUserState);

                // The inventory popup and mission updates happen only for more than one animal.
                // For example, 2 rewarded animals give one popup and two AnimalAdded calls, while
                // exactly 1 gives neither.
                if (buyIAPTaskResult.NewAnimalsRewarded != null && buyIAPTaskResult.NewAnimalsRewarded.Count > 1) {
                    ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                    popup.ConfigureNotification(LocalizeManager.Instance.GetText("_TO_INVENTORY"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                    popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);

                    foreach(AnimalInstance animal in buyIAPTaskResult.NewAnimalsRewarded) {
                        // Each rewarded animal is reported to the mission manager by its archetype
                        // ID.
                        BoardBehaviour.Instance.MissionManager.AnimalAdded(animal.ArchetypeID, false, false);
                    }
                }
            } else if (buyIAPTaskResult == null) {
                return;
            } else if (buyIAPTaskResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_IAPDocumentNotFound ||
                       buyIAPTaskResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_IAPPackageNotFound ||
                       buyIAPTaskResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_IAPServerFailed) {
                
            } else if (buyIAPTaskResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_IAPAlreadyProcessed) {
                // IAPAlreadyProcessed applies the returned user state like a success but leaves OfferInstance
                // and the missions unchanged.
                ScreenControllerMap.Controller.HideOfferButton();
                BoardBehaviour.Instance.ApplyNewServerUserState(buyIAPTaskResult.NewServerUserState);

                if (buyIAPTaskResult.NewAnimalsRewarded != null && buyIAPTaskResult.NewAnimalsRewarded.Count > 1) {
                    ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                    popup.ConfigureNotification(LocalizeManager.Instance.GetText("_TO_INVENTORY"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                    popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
            } else if (buyIAPTaskResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins) {
                // NotEnoughPremiumCoins sends the player to the premium-coin shortage screen.
                ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
            }
        }
        #endregion

        /// <summary>
        /// Remaining seconds are EndDate minus UtcNow, clamped at 0 so an expired offer shows zero.
        /// For example, an end 90 s ahead formats 90. If no offer was ever set, _offerTime is
        /// DateTime.MinValue, the difference is negative and the display shows 0.
        /// </summary>
        void UpdateTimeText()
        {
            if (_view != null) {
                TimeSpan time = _offerTime.Subtract(DateTime.UtcNow);
                _view.TimeText.text = LocalizeManager.Instance.GetTimeFormat(Math.Max((float)time.TotalSeconds, 0f), false);
            }
        }
    }
}
