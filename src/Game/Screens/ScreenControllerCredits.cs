/*
 * Auto-scroll is driven by two fields: the start delay still left and whether the scroll is being
 * touched. Activation puts the scroll back at the top and restarts the delay. Update counts the
 * delay down by frame time, then lowers the normalized vertical position. Touching freezes both,
 * and releasing restarts the delay.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Screens
{
    /// <summary>
    /// Credits opened from the options screen. After the view's start delay the credits scroll down
    /// by themselves at the view's speed; touching the scroll stops that until it is released, when
    /// the delay starts again.
    /// </summary>
    public class ScreenControllerCredits : Framework.GUI.ScreenController
    {
        // Private
        private ScreenViewCredits _view;
        /// <summary>
        /// Seconds still to wait before scrolling starts. It counts down only while untouched and
        /// may end slightly below zero, which just ends the wait.
        /// </summary>
        private float _fDelayLeft;
        /// <summary>
        /// True from input down to input up on the scroll area; while it is set, Update neither
        /// counts down nor scrolls, so the user's drag is left alone.
        /// </summary>
        private bool _bTouching;

        // --------------------------
        #region Configuration
        public override string SceneName { get { return "Scr_Credits"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        // --------------------------
        #region Setup Screen
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewCredits;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Input
            if (bEnable)
            {
                // Each handler is removed before it is added, so a repeated focus does not
                // subscribe it twice.
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;
                _view.ScrollInput.OnInputDownEvent -= OnScrollInputDownCallback;
                _view.ScrollInput.OnInputDownEvent += OnScrollInputDownCallback;
                _view.ScrollInput.OnInputUpEvent -= OnScrollInputUpCallback;
                _view.ScrollInput.OnInputUpEvent += OnScrollInputUpCallback;
            }
            else
            {
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.ScrollInput.OnInputDownEvent -= OnScrollInputDownCallback;
                _view.ScrollInput.OnInputUpEvent -= OnScrollInputUpCallback;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // The credits start from the top.
            _view.ScrollCredits.normalizedPosition = new Vector2(_view.ScrollCredits.normalizedPosition.x, 1.0f);
            _fDelayLeft = _view.StartDelay;
            _bTouching = false;
        }

        public override void Update()
        {
            base.Update();

            if (_view == null || _bTouching)
            {
                return;
            }

            if (_fDelayLeft > 0.0f)
            {
                // With a StartDelay of 2 at 60 frames per second, about 120 frames pass here; the
                // frame that crosses zero still returns, so scrolling begins on the next one.
                _fDelayLeft -= Time.deltaTime;
                return;
            }

            // The scroll position clamps at 0, so the credits stop at their end.
            Vector2 position = _view.ScrollCredits.normalizedPosition;
            // ScrollSpeed is in normalized units per second: at 0.05 the credits take about 20
            // seconds from top (1) to bottom (0), whatever their height.
            _view.ScrollCredits.normalizedPosition = new Vector2(position.x, position.y - _view.ScrollSpeed * Time.deltaTime);
        }
        #endregion

        // --------------------------
        #region Button Callbacks
        private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0.0f);
        }

        private void OnScrollInputDownCallback(IControlInput controlInput, PointerEventData eventData)
        {
            _bTouching = true;
        }

        private void OnScrollInputUpCallback(IControlInput controlInput, PointerEventData eventData)
        {
            _bTouching = false;
            // Releasing restarts the full delay, so scrolling picks up from where the user left it
            // only after that pause.
            _fDelayLeft = _view.StartDelay;
        }
        #endregion
    }
}
