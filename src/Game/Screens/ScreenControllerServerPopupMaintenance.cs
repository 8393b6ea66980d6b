/*
 * Shows a maintenance popup with a single button that restarts the client flow. Show closes every
 * open screen and pushes the popup on the popup channel, and focus wires up the button. A click
 * resets the network scheduler, closes all screens, destroys dynamic game objects and shows the
 * splash screen again as a non-first load. No data is passed in, so the popup shows only what its
 * scene already contains.
 */
using Framework.GUI;
using Framework.Utils.Patterns;
using UnityEngine.EventSystems;

namespace Game.Screens
{
    public class ScreenControllerServerPopupMaintenance: Framework.GUI.ScreenController
    {
        // Public
        public delegate void OnClosedHandler();

        // Private
        private ScreenViewServerPopupMaintenance _view;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_ServerPopupMaintenance"; } }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence { get { return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        // --------------------------
        #region Show on Screen
        public static ScreenControllerServerPopupMaintenance Controller { get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerPopupMaintenance>(); } }

        public static void Show()
        {
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.CloseAllScreens(false, null, 0.0f, true);
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.ShowScreen(Controller, new Framework.GUI.ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, Framework.GUI.ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDurationFast, new Framework.GUI.ScreenTransitionAlpha()));
        }
        #endregion

        // --------------------------
        #region Setup Screen
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // Cached once on load. OnFocus dereferences it, so the loaded view must be a
            // ScreenViewServerPopupMaintenance.
            _view = View as ScreenViewServerPopupMaintenance;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                // Removing before adding leaves one subscription however many times focus is
                // regained. Losing focus removes it, so the popup does not react to clicks while
                // unfocused.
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
        private void OnButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, PointerEventData eventData)
        {
            // The order is network scheduler reset, screens closed, dynamic objects destroyed,
            // then splash shown. The splash therefore starts with no screens open and no dynamic
            // objects left.
            Singleton<Framework.Network.NetworkScheduler>.Instance.DropAllMessagesAndRunAgain();
            Singleton<ScreenManager>.Instance.CloseAllScreens(false, null, 0.0f, true);
            Singleton<Framework.Containers.GameObjectManager>.Instance.DestroyAndClearAllDynamic();

            ScreenControllerSplash splashScreen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSplash>();
            // Set before ShowScreen so the flag is already false when the splash screen activates.
            splashScreen.IsFirstLoad = false;

            // Shown on the MENUS channel with zero duration and no transition object, unlike the
            // faded popup channel used by Show.
            Singleton<ScreenManager>.Instance.ShowScreen(splashScreen, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push, 0.0f));
        }
        #endregion

        #region Private Methods
        private void SetupScreen()
        {
        }
        #endregion
    }
}
