/*
 * Shows a popup filled from a ServerVersionResponse, including an icon decoded from its SmallPNG
 * bytes, and reports when its button is pressed. Show stores the response and the callback on the
 * controller from LoadOrGetScreen and pushes it on the MENUSPOPUP channel. OnScreenLoaded caches
 * the view, OnScreenActivate builds the texts and the icon from the stored response, and OnFocus
 * wires the click handler only while focused. A click opens the optional link, closes the popup
 * channel and then runs the callback.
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
    /// Server message popup with an icon made from the small PNG of the server response; otherwise
    /// the same as the generic server popup.
    /// </summary>
    public class ScreenControllerServerPopupGenericIcon : Framework.GUI.ScreenController
    {
        // Public
        public delegate void OnClosedHandler();

        // Private
        private ScreenViewServerPopupGenericIcon _view;
        /// <summary>
        /// Written by Show and read at activation and on click. It holds the response of the latest
        /// Show.
        /// </summary>
        private ServerVersionResponse _serverResponse;
        /// <summary>
        /// May be null; it is checked before the call.
        /// </summary>
        private OnClosedHandler _onClose;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_ServerPopupGenericIcon"; } }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence { get { return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        // --------------------------
        #region Show on Screen
        public static ScreenControllerServerPopupGenericIcon Controller { get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerPopupGenericIcon>(); } }

        public static void Show(ServerVersionResponse serverResponse, OnClosedHandler onClose)
        {
            // Both fields must be set before activation, because SetupScreen reads the response,
            // including SmallPNG, at that point.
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

            // The view must be a ScreenViewServerPopupGenericIcon. Otherwise the as cast leaves
            // _view null, and OnFocus and SetupScreen dereference it.
            _view = View as ScreenViewServerPopupGenericIcon;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                // Remove-then-add keeps exactly one subscription if focus is enabled repeatedly.
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
                _view.Button.OnInputClickEvent += OnButtonClickCallback;
            }
            else
            {
                // While unfocused, the button does not react to clicks.
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
            }
        }
        #endregion

        // --------------------------
        #region Activate/Deactivate
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            // Rebuilding on every activation means the icon and texts come from the latest Show.
            SetupScreen();
        }
        #endregion

        // --------------------------
        #region Button Callbacks
        private void OnButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // A null or empty ButtonURL skips the link; the popup still closes and the callback
            // still runs.
            if (!string.IsNullOrEmpty(_serverResponse.ButtonURL))
            {
                Application.OpenURL(_serverResponse.ButtonURL);
            }

            // Closes the MENUSPOPUP channel with zero duration before the callback, so the
            // callback runs after the close has been requested.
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
            // A null or empty Title hides the header entirely instead of showing an empty bar.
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

            // The placeholder texture's size only seeds the new texture. Texture2D.LoadImage
            // resizes it to the decoded image, so a 64x64 PNG loaded into a 128x128 start gives a
            // 64x64 texture.
            Texture2D texture = new Texture2D(_view.IconImage.sprite.texture.width, _view.IconImage.sprite.texture.height);
            texture.LoadImage(_serverResponse.SmallPNG);
            // Sprite.Create reuses the placeholder's rect, so the PNG must cover that rect: for a
            // 128x128 rect at 0,0 it needs at least 128x128 pixels. Setting overrideSprite leaves
            // the placeholder sprite in place, so it supplies the size and rect again on the next
            // show.
            _view.IconImage.overrideSprite = Sprite.Create(texture, _view.IconImage.sprite.rect, _view.IconImage.sprite.pivot);
        }
        #endregion
    }
}
