/*
 * Shows a server-driven promotion popup built from a ServerVersionResponse: an optional header, a
 * message, an optional button and an optional PNG image. Unlike the info and maintenance popups,
 * Show leaves existing screens open and pushes this one on top, storing the response and a close
 * callback first. Clicking the button opens ButtonURL when one is present. Only when AllowAccess
 * is true does the click also close the popup and run the callback; otherwise the popup stays up.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Game.Docs.Shared;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.IO;

namespace Game.Screens
{
    public class ScreenControllerServerPopupPromotion : Framework.GUI.ScreenController
    {
        // Public
        public delegate void OnClosedHandler();

        // Private
        private ScreenViewServerPopupPromotion _view;
        private ServerVersionResponse _serverResponse;
        /// <summary>
        /// Invoked after the popup closes on a click that AllowAccess permits. It may be null,
        /// which the click handler checks.
        /// </summary>
        private OnClosedHandler _onClose;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_ServerPopupPromotion"; } }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence { get { return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        // --------------------------
        #region Show on Screen
        public static ScreenControllerServerPopupPromotion Controller { get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerPopupPromotion>(); } }

        public static void Show(ServerVersionResponse serverResponse, OnClosedHandler onClose)
        {
            // Both fields go through the Controller getter, which loads or returns the screen.
            // They are set before ShowScreen so SetupScreen sees them on activation.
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

            _view = View as ScreenViewServerPopupPromotion;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
                _view.Button.OnInputClickEvent += OnButtonClickCallback;
            }
            else
            {
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
            }
        }
        #endregion

        // --------------------------
        #region Activate/Deactivate
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            SetupScreen();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }
        #endregion

        // --------------------------
        #region Button Callbacks
        private void OnButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Opening the URL does not depend on AllowAccess; it happens on every click that has a
            // non-empty URL.
            if (!string.IsNullOrEmpty(_serverResponse.ButtonURL))
            {
                Application.OpenURL(_serverResponse.ButtonURL);
            }

            // Closing and the callback are tied to AllowAccess. When it is false, the click leaves
            // this popup on screen and _onClose never runs.
            if (_serverResponse.AllowAccess)
            {
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null, 0.0f);
                if (_onClose != null)
                {
                    _onClose();
                }
            }
        }
        #endregion

        #region Private Methods
        private void SetupScreen()
        {
            // A null or empty title hides the whole header object rather than showing blank text.
            if (string.IsNullOrEmpty(_serverResponse.Title))
            {
                _view.Header.SetActive(false);
            }
            else
            {
                _view.Header.SetActive(true);
                _view.HeaderText.text = _serverResponse.Title;
            }

            if (string.IsNullOrEmpty(_serverResponse.Message))
            {
                _view.ContentText.text = string.Empty;
            }
            else
            {
                _view.ContentText.text = _serverResponse.Message;
            }

            // Without button text the button object is hidden, so no click can reach
            // OnButtonClickCallback while this popup is shown.
            if (string.IsNullOrEmpty(_serverResponse.ButtonText))
            {
                _view.Button.gameObject.SetActive(false);
                _view.ContentText.text = _serverResponse.Message;
            }
            else
            {
                _view.Button.gameObject.SetActive(true);
                _view.ButtonText.text = _serverResponse.ButtonText;
            }

            // The image is replaced only when PNG bytes exist and the view has an image. Otherwise
            // the image object is hidden, and if the view has no image nothing is touched.
            if (_serverResponse.BigPNG != null && _serverResponse.BigPNG.Length > 0 && _view.BigImage != null)
            {
                _view.BigImage.gameObject.SetActive(true);
                // The texture starts at the current sprite texture's size. LoadImage then replaces
                // its contents with the decoded PNG.
                Texture2D texture = new Texture2D(_view.BigImage.sprite.texture.width, _view.BigImage.sprite.texture.height);
                texture.LoadImage(_serverResponse.BigPNG);
                // The new sprite reuses the placeholder sprite's rect and pivot. It is applied as
                // overrideSprite, so the image's own sprite field is left unchanged.
                Sprite sprite = Sprite.Create(texture, _view.BigImage.sprite.rect, _view.BigImage.sprite.pivot);
                _view.BigImage.overrideSprite = sprite;
            }
            else if (_view.BigImage != null)
                _view.BigImage.gameObject.SetActive(false);
        }
        #endregion
    }
}
