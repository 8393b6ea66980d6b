/*
 * Shows a popup with server-supplied title and text taken from a LoginResult, chosen by the
 * device's system language. Show closes every open screen, stores the result on the controller,
 * then pushes the popup; OnScreenActivate fills the view from that stored result. The single
 * button stays inert for two seconds after focus. A later click closes the popup and, when the
 * login carried a daily reward, opens the daily rewards screen and records the reward in stats.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;


namespace Game.Screens
{
    public class ScreenControllerServerPopupInfo: Framework.GUI.ScreenController
    {
        // Public
        public delegate void OnClosedHandler();

        // Private
        private ScreenViewServerPopupInfo _view;
        /// <summary>
        /// Set by Show before the screen is shown. SetupScreen and the click handler both read it,
        /// so it must be non-null before activation.
        /// </summary>
        private LoginResult _loginResult;
        /// <summary>
        /// Starts true so clicks made right after the popup appears are ignored. Only the
        /// unlockInput coroutine clears it.
        /// </summary>
        private bool _inputLocked = true;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_ServerPopupInfo"; } }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence { get { return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        public LoginResult LoginResult { get { return _loginResult; } set { _loginResult = value; } }
        #endregion

        // --------------------------
        #region Show on Screen
        public static ScreenControllerServerPopupInfo Controller { get { return Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerPopupInfo>(); } }
        /// <summary>
        /// The result is assigned before ShowScreen because SetupScreen, run from OnScreenActivate,
        /// reads it. The Controller getter loads or returns the screen instance, which both calls
        /// then use.
        /// </summary>
        public static void Show(LoginResult result)
        {
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.CloseAllScreens(false, null, 0.0f, true);
            Controller.LoginResult = result;
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.ShowScreen(Controller, new Framework.GUI.ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, Framework.GUI.ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDurationFast, new Framework.GUI.ScreenTransitionAlpha()));
        }
        #endregion

        // --------------------------
        #region Setup Screen
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewServerPopupInfo;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                // Removing before adding keeps exactly one subscription when focus is gained more
                // than once.
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
                _view.Button.OnInputClickEvent += OnButtonClickCallback;
                
                // Runs on the TaskManager singleton rather than on this controller, and clears
                // _inputLocked two seconds later.
                Framework.Utils.Patterns.Singleton<Framework.Utils.Tasks.TaskManager>.Instance.StartCoroutine(unlockInput());
            }
            else
            {
                _view.Button.OnInputClickEvent -= OnButtonClickCallback;
            }
        }

        IEnumerator unlockInput()
        {
            yield return new WaitForSeconds(2);

            _inputLocked = false;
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
            // Clicks are dropped while any screen transition or load is in progress, and during
            // the two-second lock.
            if (Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.IsInTransitionOrLoadingState() || _inputLocked)
                return;

            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null, 0.0f);

            // The daily rewards screen and the stats call run only when DailyRewardDayRewarded is
            // not -1. The popup has already been closed either way.
            if (_loginResult.DailyRewardDayRewarded != -1)
            {
                ScreenControllerDailyRewards.Show(_loginResult.DailyRewardDayRewarded, _loginResult.DailyRewardMonthRewarded);
                GameAppStatsProxy.AddDailyReward(_loginResult);
            }
        }
        #endregion

        #region Private Methods
        private void SetupScreen()
        {
            string language = Application.systemLanguage.ToString();

            // Falls back to the "English" entry when the title map has no key for the system
            // language name, for example "French". The text map is then read with the same key, so
            // it must hold that key too.
            if (!_loginResult.ServerInfoPopupTitle.ContainsKey(language))
                language = "English";

            //Setup popup title
            _view.TitleText.text = _loginResult.ServerInfoPopupTitle[language];

            //Setup Popup message
            string message = _loginResult.ServerInfoPopupText[language];

            //Setup message field
            _view.ContentText.text = message;

            //Setup scroll rect
            int numBreaks = message.Split('\n').Length;
            // Estimates content height at 35 units per line: one line per 50 characters plus one
            // per newline-separated segment. For a 120-character message in 3 segments, (120 - 3)
            // / 50 = 2 by integer division, so 2 * 35 + 35 * 3 = 175.
            int lengthWithBreaks = (message.Length - numBreaks) / 50 * 35 + 35 * numBreaks;

            float height = lengthWithBreaks - _view.ScrollRect.content.rect.height;  

            // The height set here is the estimate minus the content's current rect height, and the
            // width delta is fixed at -10.
            _view.ScrollRect.content.sizeDelta = new Vector2(-10, height);
        }
        #endregion
    }
}
