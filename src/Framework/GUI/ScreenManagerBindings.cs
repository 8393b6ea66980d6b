/*
 * Subscribes at Start to the screen manager's transition-end event and, for each screen that
 * finishes coming in, records its scene name as a new page with the app statistics manager.
 */
using UnityEngine;
using Framework.Utils.Patterns;
using Framework.Analytics;

namespace Framework.GUI
{
    public class ScreenManagerBindings : MonoBehaviour
    {
        public void Start()
        {
            if (ScreenManager.Instance != null)
            {
                // Removing the handler first keeps a single subscription if Start is called again.
                ScreenManager.Instance.OnScreenTransitionEnd -= OnScreenTransitionEndCallback;
                ScreenManager.Instance.OnScreenTransitionEnd += OnScreenTransitionEndCallback;
            }
        }

        private void OnScreenTransitionEndCallback(ScreenController screenController, bool isTransitionIn)
        {
            if (isTransitionIn && AppStatsManager.Instance != null)
            {
                AppStatsManager.Instance.NewPage(screenController.SceneName);
            }
        }
    }
}
