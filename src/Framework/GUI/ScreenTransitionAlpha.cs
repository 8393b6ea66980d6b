/*
 * Fades a screen's canvases in or out, and the second class also scales them, with each transition
 * in two phases. BeginTransition gathers a CanvasGroup for every canvas of the controller's view,
 * adding one where it is missing. It then sets the start state: an incoming screen is activated
 * and made fully transparent, and an outgoing one starts opaque. DoTransition is then called once
 * per step with t and drives alpha, and scale in the second class, from t. On the last frame an
 * outgoing screen is deactivated. ScreenTransitionDelayed changes nothing on the way and only
 * switches the screen's activity on the last frame.
 */
using System.Collections.Generic;

using UnityEngine;

using Framework.Utils;

/// <summary>
/// Transition alpha screen.
/// </summary>
namespace Framework.GUI {
	public class ScreenTransitionAlpha : ScreenTransition {
		
		/// <summary>
		/// Holds the CanvasGroups found by the last BeginTransition, so DoTransition must not run
		/// before it.
		/// </summary>
		private List<CanvasGroup>		_canvasGroups = null;
		
		public ScreenTransitionAlpha() {
			_canvasGroups = new List<CanvasGroup>();		
		}

		public override void BeginTransition() {
			_canvasGroups.Clear();
			foreach (Canvas c in _screenController.View.GetCanvasList()) {
				CanvasGroup canvasGroup = c.gameObject.GetComponent<CanvasGroup>();
				// Alpha can only be set through a CanvasGroup, so a canvas without one gets one
				// added.
				if (canvasGroup == null ) {
					canvasGroup = c.gameObject.AddComponent<CanvasGroup>();
				}
				// The groups are collected afresh on each call, so only the current screen's
				// canvases are faded.
				_canvasGroups.Add(canvasGroup);
			}
		 
			if( _isTransitionIn ) {
                // The screen is switched on before its alpha is set to zero, so it can be seen
                // fading in from the first frame.
                _screenController.ActivateScreen(true);
				SetAlpha(0.0f);
			} else {
				SetAlpha(1.0f);
			}

			
		}

		public override void DoTransition( float t, bool lastFrame ) {
			SetAlpha(t);

			// The screen is only switched off on the last frame, which lets an outgoing screen
			// stay visible while it fades.
			if (lastFrame) {
				if(!_isTransitionIn) {
                    _screenController.ActivateScreen(false);
				}

				SetAlpha(1.0f);
            }
        }

		private void SetAlpha (float alpha) {
			foreach(CanvasGroup canvasGroup in _canvasGroups) {
				canvasGroup.alpha = alpha;
			}
		}
		
	}

    public class ScreenTransitionAlphaScale : ScreenTransition {
		
		private List<CanvasGroup>		_canvasGroups = null;
        /// <summary>
        /// The scale factor the canvases start from, which DoTransition lerps towards 1.
        /// </summary>
        private float _scale;

        public ScreenTransitionAlphaScale(float scale)
        {
			_canvasGroups = new List<CanvasGroup>();		
            _scale = scale;
		}

		public override void BeginTransition() {
			_canvasGroups.Clear();
			foreach (Canvas c in _screenController.View.GetCanvasList()) {
				CanvasGroup canvasGroup = c.gameObject.GetComponent<CanvasGroup>();
				if (canvasGroup == null ) {
					canvasGroup = c.gameObject.AddComponent<CanvasGroup>();
				}
				_canvasGroups.Add(canvasGroup);
			}
		
			if( _isTransitionIn ) {
				_screenController.ActivateScreen(true);
				SetAlpha(0.0f);
                SetScale(_scale);
			} else {
				SetAlpha(1.0f);
                SetScale(1.0f);
			}
		}

		public override void DoTransition( float t, bool lastFrame ) {
			SetAlpha(t);
            // With _scale 0.5, t = 0.5 gives a scaleFactor of Mathf.Lerp(0.5, 1, 0.5) = 0.75, and
            // t = 1 gives 1.
            SetScale(Mathf.Lerp(_scale, 1.0f, t));

			if (lastFrame) {
				if(!_isTransitionIn) {
                    _screenController.ActivateScreen(false);
				}
				SetAlpha(1.0f);
                SetScale(1.0f);
			}
		}
		
		private void SetAlpha (float alpha) {
			foreach(CanvasGroup canvasGroup in _canvasGroups) {
				canvasGroup.alpha = alpha;
			}
		}

        private void SetScale(float scale)
        {
			// Reads the canvas list from the view again on each call rather than using the
			// collected groups.
			foreach (Canvas c in _screenController.View.GetCanvasList()) {
				c.scaleFactor = scale;
			}
		}
	}

	public class ScreenTransitionDelayed : ScreenTransition {

		public ScreenTransitionDelayed() {
		}

		public override void BeginTransition() {
		}

		public override void DoTransition( float t, bool lastFrame ) {
			// Every earlier step does nothing, so the screen appears or disappears all at once on
			// the last frame.
			if (lastFrame) {
				_screenController.ActivateScreen(_isTransitionIn);
			}
		}
	}
}
