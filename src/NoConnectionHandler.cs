/*
 * Turns any network timeout or error reported by NetworkScheduler into one retry popup, and on
 * retry restarts the client from the splash screen. Start hooks both events. The retry path drops
 * pending messages, closes every screen, destroys dynamic objects and then shows the splash on the
 * menus channel, in that order.
 */
using Framework.Containers;
using Framework.Utils.Patterns;
using Framework.Localize;
using Framework.GUI;
using Framework.Network;
using Game.Screens;

public class NoConnectionHandler : Singleton<NoConnectionHandler>
{
    private void Start()
    {
        // Removing the handler before adding it keeps it from being subscribed twice to the same
        // event.
        Singleton<NetworkScheduler>.Instance.OnTimeoutStateEnter -= OnTimeout;
        Singleton<NetworkScheduler>.Instance.OnTimeoutStateEnter += OnTimeout;

        Singleton<NetworkScheduler>.Instance.OnErrorStateEnter -= OnError;
        Singleton<NetworkScheduler>.Instance.OnErrorStateEnter += OnError;
    }

    private void OnTimeout(NetworkMessage message)
    {
        ShowRestartPopup();
    }

    private void OnError(NetworkMessage message)
    {
        ShowRestartPopup();
    }

    private void ShowRestartPopup()
    {
        // The message channel is cleared first so the error popup replaces whatever message was
        // showing there.
        Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);

        var popup = ScreenControllerPopupGeneric.GetGlobal();
        popup.ConfigureError(
            Singleton<LocalizeManager>.Instance.GetText("_ERROR_SERVER_DOWN"),
            "_RETRY", this.Restart);
        popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
    }

    private void Restart()
    {
        Singleton<NetworkScheduler>.Instance.DropAllMessagesAndRunAgain();
        Singleton<ScreenManager>.Instance.CloseAllScreens();
        Singleton<GameObjectManager>.Instance.DestroyAndClearAllDynamic();

        var screenController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSplash>(false);
        screenController.IsFirstLoad = false;
        Singleton<ScreenManager>.Instance
            .ShowScreen(screenController, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
    }
}
