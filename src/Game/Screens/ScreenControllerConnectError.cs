/*
 * Connection error screen shown on its own CONNECTIONERROR channel through Show, with a single
 * retry button. The retry handler is attached only while the screen has focus. A click first asks
 * NetworkScheduler to retry, then closes the error channel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Network;
using Framework.Utils;
using Framework.Utils.Patterns;

using Game.Tasks;
using Game.UserPrefs;

namespace Game.Screens
{
    public class ScreenControllerConnectError : ScreenController
    {
        private ScreenViewConnectError _view = null;


        public override string SceneName { get { return "Scr_ConectError"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }

        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }

        public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerConnectError Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerConnectError>(); } }

        public static void Show()
        {
            ScreenControllerConnectError controllerScreen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerConnectError>(false);
            Singleton<ScreenManager>.Instance.ShowScreen(controllerScreen,
                new ScreenManager.ShowParameters(ScreenChannels.CONNECTIONERROR, 0f, 0f, false));
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewConnectError;
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing before adding keeps repeated focus gains from attaching the retry
                // handler twice, which would trigger two retries per click.
                _view.RetryButton.OnInputClickEvent -= OnRetryButtonClick;
                _view.RetryButton.OnInputClickEvent += OnRetryButtonClick;
            }
            else
            {
                _view.RetryButton.OnInputClickEvent -= OnRetryButtonClick;
            }
        }


        #region Callbacks

        /// <summary>
        /// The retry is requested before the screen closes. The close call clears every screen on
        /// the CONNECTIONERROR channel, not only this one.
        /// </summary>
        private void OnRetryButtonClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Try to reconnect
            Singleton<NetworkScheduler>.Instance.Retry();

            // Close this error screen
            Singleton<ScreenManager>.Instance.CloseAllScreens(ScreenChannels.CONNECTIONERROR, true, null, 0f);
        }

        #endregion Callbacks

    }
}
