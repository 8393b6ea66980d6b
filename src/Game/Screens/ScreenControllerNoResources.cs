/*
 * A popup telling the user they lack food, coins or premium coins, with an exit button and a shop
 * button. Show stores the resource type on the controller, refreshes an already loaded view, and
 * pushes the popup on the messages channel with a fast alpha fade. OnScreenLoaded also refreshes,
 * covering a first Show that ran before the scene existed. The shop button maps the stored type to
 * a currency and opens the IAP screen for it.
 */
using Framework.GUI;
using UnityEngine.EventSystems;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Framework.Sound;


namespace Game.Screens
{
    public class ScreenControllerNoResources : ScreenController
    {
        #region Public members
        /// <summary>
        /// Picks the icon, the message and the shop currency used by the popup.
        /// </summary>
        public enum ResourceType
        {
            Food,
            Coins,
            PremiumCoins,
        }
        #endregion
        #region Private members
        private ScreenViewNoResources _view = null;
        /// <summary>
        /// Set by Show before the view refreshes, and read by RefreshView and the shop button.
        /// </summary>
        private ResourceType _type = ResourceType.Food;
        #endregion

        #region ScreenController implementation
        override public string SceneName
        {
            get { return "Scr_NoResources"; }
        }

        override public ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.Default; }
        }

        override public string AudioName
        {
            get { return string.Empty; }
        }

        override public bool AudioOverrides
        {
            get { return false; }
        }

        override public string WorldCameraName
        {
            get { return string.Empty; }
        }

        public static ScreenControllerNoResources Controller
        {
            get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerNoResources>(); }
        }

        public static  void Show(ResourceType resourceType)
        {
            // The type is stored before any refresh, so both this call and OnScreenLoaded draw the
            // requested resource.
            ScreenControllerNoResources controller = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerNoResources>();
            controller._type = resourceType;
            if (controller._view != null)
                controller.RefreshView();
            Singleton<ScreenManager>.Instance.ShowScreen(controller, new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES,0f,
                                                                                                       0f,
                                                                                                       false, 
                                                                                                       ScreenManager.ShowMode.Push,
                                                                                                       ScreenTransitions.AlphaPopupDurationFast,
                                                                                                       new ScreenTransitionAlpha()));
        }

        /// <summary>
        /// Returns false when no controller exists; otherwise it reflects the GameObject's own
        /// active flag.
        /// </summary>
        public static  bool IsVisible()
        {
            if (Controller == null)
                return false;

            return Controller.gameObject.activeSelf;
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // Refreshes here as well, because on the first Show the view did not exist yet and
            // Show skipped RefreshView.
            _view = View as ScreenViewNoResources;

            RefreshView();
        }

        // Sets the icon and text for _type. Runs on scene load and from Show, since with
        // Persistence Default the screen may stay loaded between calls.
        private void RefreshView()
        {
            switch (_type)
            {
                case ResourceType.Food:
                    _view.ImageIcon.overrideSprite = _view.SpriteFood;
                    _view.TextError.text = Singleton<LocalizeManager>.Instance.GetText("_POPUP_RESOURCES_FOOD");
                    break;

                case ResourceType.Coins:
                    _view.ImageIcon.overrideSprite = _view.SpriteCoins;
                    _view.TextError.text = Singleton<LocalizeManager>.Instance.GetText("_POPUP_RESOURCES_COINS");
                    break;

                case ResourceType.PremiumCoins:
                    _view.ImageIcon.overrideSprite = _view.SpritePremiumCoins;
                    // Premium coins use the message key _POPUP_RESOURCES_TICKETS.
                    _view.TextError.text = Singleton<LocalizeManager>.Instance.GetText("_POPUP_RESOURCES_TICKETS");
                    break;

            }
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Removing before adding keeps each handler subscribed once across repeated focus
            // gains. Losing focus removes both handlers.
            if (bEnable)
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClick;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClick;

                _view.GoToShopButton.OnInputClickEvent -= OnGoToShopButtonClick;
                _view.GoToShopButton.OnInputClickEvent += OnGoToShopButtonClick;
            }
            else
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClick;
                _view.GoToShopButton.OnInputClickEvent -= OnGoToShopButtonClick;
            }
        }

        #endregion

        #region UI Callbacks

        /// <summary>
        /// Ignored during a transition or load; otherwise it closes the messages channel.
        /// </summary>
        private void OnExitButtonClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Check if already in transition
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
        }


        /// <summary>
        /// Ignored during a transition or load. Each resource type maps to its currency, for
        /// example PremiumCoins to eCurrencyType.premiumCoins. Any value outside the enum returns
        /// without closing the popup.
        /// </summary>
        private void OnGoToShopButtonClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Check if already in transition
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            eCurrencyType type = eCurrencyType.coins;
            switch(_type)
            {
                case ResourceType.Coins:
                    type = eCurrencyType.coins;
                    break;
                case ResourceType.PremiumCoins:
                    type = eCurrencyType.premiumCoins;
                    break;
                case ResourceType.Food:
                    type = eCurrencyType.food;
                    break;
                default:
                    return;
            }

            // The popup is closed before the IAP screen is shown, so the shop does not open on top
            // of it.
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
			ScreenControllerIAP.Show(type);
        }

        #endregion

        #region Private methods


        #endregion
    }
}
