/*
 * Shows and hides the server waiting screen through two static calls. Show fetches the controller
 * from the ScreenManager singleton and shows it on the SERVERLOADING channel, and Hide closes that
 * channel.
 */
using Framework.GUI;
using Framework.Utils.Patterns;

namespace Game.Screens
{
    /// <summary>
    /// The waiting screen shown above everything while a request to the server is answered.
    /// </summary>
    public class ScreenControllerServerLoading : ScreenController
    {
        #region Configuration
        public override string SceneName { get { return "Scr_ServerLoading"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }
        #endregion

        public static ScreenControllerServerLoading Controller { get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServerLoading>(); } }

        public static void Show()
        {
            // Show passes Replace mode and zero durations. Nothing here counts calls, so a single
            // Hide after two Shows closes the screen while the second request may still be
            // pending.
            Singleton<ScreenManager>.Instance.ShowScreen(Controller, new ScreenManager.ShowParameters(ScreenChannels.SERVERLOADING, 0.0f, 0.0f, false, ScreenManager.ShowMode.Replace));
        }

        public static void Hide()
        {
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.SERVERLOADING);
        }
    }
}
