/*
 * Shows a popup filled from a ServerVersionResponse and reports when its one button is pressed.
 * Show stores the response and the callback on the controller that LoadOrGetScreen returns, then
 * pushes it on the MENUSPOPUP channel. OnScreenLoaded caches the view, OnScreenActivate fills it
 * from the stored response, and OnFocus attaches the click handler only while the popup has focus.
 * A click opens the response's link if there is one, closes the popup channel and then runs the
 * stored callback.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Game.Docs.Shared;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Screens
{
    /// <summary>
    /// Server message popup with optional title and button text from the server response; its
    /// button opens the optional link, closes the popup and calls back.
    /// </summary>
    public class ScreenControllerServerPopupGeneric : Framework.GUI.ScreenController
    {
        // Public
        public delegate void OnClosedHandler();

        // Private
        private ScreenViewServerPopupGeneric _view;
        /// <summary>
        /// Set by Show and read by SetupScreen and the click handler. It keeps the value from the
        /// latest Show call.
        /// </summary>
        private ServerVersionResponse _serverResponse;
        /// <summary>
        /// May be null; the click handler checks it before calling.
        /// </summary>
        private OnClosedHandler _onClose;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_ServerPopupGeneric"; } }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence { get { return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        // --------------------------
        #region Show on Screen
        public static ScreenControllerServerPopupGeneric Controller { get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerPopupGeneric>(); } }

        public static void Show(ServerVersionResponse serverResponse, OnClosedHandler onClose)
        {
            // Both fields must be set before the screen activates, because SetupScreen reads
            // _serverResponse at activation. A null response would throw there.
            Controller._serverResponse = serverResponse;
            Controller._onClose = onClose;
            Singleton<ScreenManager>.Instance.ShowScreen(Controller, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDurationFast, new Framework.GUI.ScreenTransitionAlpha()));
        }
        #endregion

        // --------------------------
        #region Setup Screen
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The scene's view must be a ScreenViewServerPopupGeneric. The as cast gives null
            // otherwise, and OnFocus and SetupScreen dereference _view.
            _view = View as ScreenViewServerPopupGeneric;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                // Removing before adding keeps one subscription when focus is enabled twice in a
                // row, so a click runs the handler once.
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
                _view.Button.OnInputClickEvent += OnButtonClickCallback;
            }
            else
            {
                // With the handler removed, clicks do nothing while the popup lacks focus.
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
            }
        }
        #endregion

        // --------------------------
        #region Activate/Deactivate
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            // This runs on every activation, so the view shows the response stored by the latest
            // Show.
            SetupScreen();
        }
        #endregion

        // --------------------------
        #region Button Callbacks
        private void OnButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // The order is link, then close, then callback. A null or empty ButtonURL skips the
            // link.
            if (!string.IsNullOrEmpty(_serverResponse.ButtonURL))
            {
                Application.OpenURL(_serverResponse.ButtonURL);
            }

            // Closes by channel rather than by this controller, with a duration of 0.
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null, 0.0f);
            if (_onClose != null)
            {
                _onClose();
            }
        }
        #endregion

        #region Private Methods
        private void SetupScreen()
        {
            // A null or empty Title hides the whole header. Header text from an earlier show stays
            // in the hidden object.
            if (string.IsNullOrEmpty(_serverResponse.Title))
            {
                _view.Header.SetActive(false);
            }
            else
            {
                _view.Header.SetActive(true);
                _view.HeaderText.text = _serverResponse.Title;
            }

            _view.ContentText.text = _serverResponse.Message;

            // Without a button text from the server the button keeps the text of the scene.
            if (!string.IsNullOrEmpty(_serverResponse.ButtonText))
            {
                _view.ButtonText.text = _serverResponse.ButtonText;
            }
        }
        #endregion
    }
}
