/*
 * Base for screen animations: the manager binds a screen and a direction through
 * ConfigureTransition, then calls BeginTransition, then calls DoTransition each frame with t
 * rising for in and falling for out, passing bLastFrame true on the final call.
 */
using UnityEngine;

namespace Framework.GUI
{
    public abstract class ScreenTransition
    {
        public ScreenController ScreenControl { get { return _screenController; } }
        public bool IsTransitionIn { get { return _isTransitionIn; } }

        protected ScreenController _screenController;
        protected bool _isTransitionIn;

        public abstract void BeginTransition();
        public abstract void DoTransition(float t, bool bLastFrame);

        public void ConfigureTransition(ScreenController screenController, bool isTransitionIn)
        {
            _screenController = screenController;
            _isTransitionIn = isTransitionIn;
        }
    }
}
