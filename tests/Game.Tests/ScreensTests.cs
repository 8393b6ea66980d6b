/*
 * Shows the maintenance popup through the ScreenManager and follows it: not loaded on the first
 * call, then loaded and visible, its view a child of the controller, on the MENUSPOPUP channel;
 * closing that channel hides it and its channel reads -1.
 */
using Framework.GUI;
using Game.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScreensTests : EngineTest
    {
        [Fact]
        public void ScreenLoadsItsSceneShowsOnItsChannelAndCloses()
        {
            ScreenManager screens = Put<ScreenManager>();

            ScreenControllerServerPopupMaintenance.Show();
            ScreenControllerServerPopupMaintenance controller = screens.GetScreen<ScreenControllerServerPopupMaintenance>();
            // Show only starts the load, so the screen is not finished loading right after the
            // call.
            Assert.False(screens.HasScreenFinishedLoading(controller));

            RunUntil(() => screens.HasScreenFinishedLoading(controller) && screens.IsScreenVisible<ScreenControllerServerPopupMaintenance>());
            Assert.IsType<ScreenViewServerPopupMaintenance>(controller.View);
            Assert.Same(controller.gameObject, controller.View.transform.parent.gameObject);
            Assert.Equal(ScreenChannels.MENUSPOPUP, screens.GetScreenChannel(controller));

            // The close is repeated until CloseScreen returns true.
            RunUntil(() => screens.CloseScreen(ScreenChannels.MENUSPOPUP));
            RunUntil(() => !screens.IsScreenVisible<ScreenControllerServerPopupMaintenance>());
            // A screen that is on no channel reads -1.
            Assert.Equal(-1, screens.GetScreenChannel(controller));
        }
    }
}
