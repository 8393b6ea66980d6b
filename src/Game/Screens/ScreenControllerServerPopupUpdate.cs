/*
 * Shows an update prompt whose single button opens the ButtonURL of a ServerVersionResponse. Show
 * stores the response on the controller and pushes the popup on the popup channel over the screens
 * already open. The click handler never closes the popup, so it stays on screen after the link is
 * opened.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Game.Docs.Shared;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Screens
{
    public class ScreenControllerServerPopupUpdate : Framework.GUI.ScreenController
    {
        // Private
        private ScreenViewServerPopupUpdate _view;
        /// <summary>
        /// Set by Show before the popup is shown, and read only by the click handler.
        /// </summary>
        private ServerVersionResponse _serverResponse;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_ServerPopupUpdate"; } }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence { get { return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        // --------------------------
        #region Show on Screen
        public static ScreenControllerServerPopupUpdate Controller { get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerPopupUpdate>(); } }

        public static void Show(ServerVersionResponse serverResponse)
        {
            // Assigned through the Controller getter, which loads or returns the same screen
            // instance that ShowScreen then receives.
            Controller._serverResponse = serverResponse;
            Singleton<ScreenManager>.Instance.ShowScreen(Controller, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDurationFast, new Framework.GUI.ScreenTransitionAlpha()));
        }
        #endregion

        // --------------------------
        #region Setup Screen
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewServerPopupUpdate;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                // Removing before adding keeps one subscription across repeated focus gains.
                // Losing focus removes the handler entirely.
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
            // Opens ButtonURL on every click. The popup remains open, so it can be clicked again.
            Application.OpenURL(_serverResponse.ButtonURL);
        }
        #endregion

        #region Private Methods
        private void SetupScreen()
        {
        }
        #endregion
    }
}
