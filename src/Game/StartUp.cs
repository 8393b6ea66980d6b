/*
 * Boot sequence for the game scene. Awake enables multi-touch. Start points the NetworkScheduler
 * at the environment's URL, pushes the splash screen onto the menus channel, and applies the saved
 * or system language. It then initializes push notifications and cancels existing ones, and in
 * Publishing mode asks the server whether this client version may use production. When the splash
 * finishes loading, pending in-app purchases are requested and confirmed through a task. On every
 * resume while a board exists, the server time is fetched again to resync TimeSpanGame.
 */
namespace Game
{
    using System.Collections.ObjectModel;
    using Framework.GUI;
    using Framework.Network;
    using Framework.Localize;
    using Framework.Utils;
    using Framework.Utils.Patterns;
    using Framework.GameServices.IAP;
    using Game.Screens;
    using Framework.Utils.Tasks;
    using Game.Tasks;
    using UnityEngine;
    using Newtonsoft.Json.Linq;

    public class StartUp : MonoBehaviour
    {
        private void Awake()
        {
            Input.multiTouchEnabled = true;
        }

        private void Start()
        {
            Singleton<NetworkScheduler>.Instance.ServerURL = Singleton<ApplicationVersion>.Instance.GetEnvironment().ApplicationURL;

            ScreenControllerSplash splashController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSplash>(false);
            splashController.IsFirstLoad = true;
            // Removing the handler before adding it keeps exactly one subscription; removing a
            // handler that is not attached does nothing.
            splashController.OnLoadedFinishEvent -= ScreenControllerSplash_OnLoadedFinishEvent;
            splashController.OnLoadedFinishEvent += ScreenControllerSplash_OnLoadedFinishEvent;
            Singleton<ScreenManager>.Instance.ShowScreen(splashController, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, ScreenManager.ShowMode.Push, 0f, null, null));

            SetLanguage();

            Singleton<PushNotificationsProxy>.Instance.Initialize();
            Singleton<PushNotificationsProxy>.Instance.CancellNotifications();

            // The permission check is sent only in Publishing mode; other modes keep the URL set
            // above.
            if (Singleton<ApplicationVersion>.Instance.DevMode == ApplicationVersion.EnvironmentType.Publishing)
                Singleton<NetworkScheduler>.Instance.ScheduleMessage(Game.Network.CommandBuilder.BuildCommandCheckServerProductionPermission(CurrentVersion.version),
                                                                 OnCheckServerProductionPermission, 10f);
        }

        // Server Request
        void OnGetServerTimeTaskEnded(TaskResult result)
        {
            // Both checks must pass, and the as-cast skips setup when the result is not a
            // GetServerTimeTaskResult.
            if (result.IsOK && result.ResultCode == 0)
            {
                GetServerTimeTaskResult _taskResult = result as GetServerTimeTaskResult;
                if (_taskResult != null)
                    TimeSpanGame.Setup(_taskResult.DateTimeServer);
            }
        }

        private void OnApplicationPause(bool paused)
        {
            // Unity passes false when the application resumes. The resync is skipped while no
            // BoardBehaviour instance exists.
            if (paused == false)
            {
                if (Singleton<BoardBehaviour>.Instance != null)
                {
                    GetServerTimeTask task = new GetServerTimeTask();
                    task.OnTaskEnded += OnGetServerTimeTaskEnded;
                    Singleton<TaskManager>.Instance.AddTask(task);
                }
            }
        }

        void OnCheckServerProductionPermission(NetworkMessage message)
        {
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                // Success
                if ((int)message.JSONResponse["Result"] == 0)
                {
                    bool hasClientPermissions = (bool)message.JSONResponse["ClientVersion"];
                    Debug.Log("I have permissions for production?" + hasClientPermissions);

                    // On refusal, ReleaseMode becomes Testing and ServerURL is re-read afterwards,
                    // so later messages go to whatever URL GetEnvironment reports after the
                    // change.
                    if (hasClientPermissions == false)
                    {
                        Singleton<ApplicationVersion>.Instance.ReleaseMode = ApplicationVersion.EnvironmentType.Testing;
                        Singleton<NetworkScheduler>.Instance.ServerURL = Singleton<ApplicationVersion>.Instance.GetEnvironment().ApplicationURL;
                    }
                }
            }
        }

        private void ScreenControllerSplash_OnLoadedFinishEvent()
        {
            Singleton<IAPProxy>.Instance.OnRequestPendingTransactionEvent -= OnRequestPendingTransactionCallback;
            Singleton<IAPProxy>.Instance.OnRequestPendingTransactionEvent += OnRequestPendingTransactionCallback;
            Singleton<IAPProxy>.Instance.LaunchRequestPendingTransaction();
        }

        private void OnRequestPendingTransactionCallback(bool success, ReadOnlyCollection<PurchaseInfo> purchases)
        {
            if (success)
            {
                // A null collection queues nothing, but an empty non-null collection still queues
                // a ConfirmIAPTask.
                if (purchases != null)
                {
                    ConfirmIAPTask task = new ConfirmIAPTask(purchases);
                    Singleton<TaskManager>.Instance.AddTask(task);
                }
            }
        }

        /// <summary>
        /// Example: with no saved language and a French system, the code gets "French", and applies
        /// and saves it only if LocalizeManager lists it. A saved language that is not available is
        /// not applied and does not fall back to the system language.
        /// </summary>
        private void SetLanguage()
        {
            string userLanguage = Game.UserPrefs.Registry.UserLanguage;
            if (string.IsNullOrEmpty(userLanguage))
            {
                userLanguage = Application.systemLanguage.ToString();
            }

            if (Singleton<LocalizeManager>.Instance.GetAvailableLanguages().Contains(userLanguage))
            {
                Singleton<LocalizeManager>.Instance.SetLanguage(userLanguage);
                Game.UserPrefs.Registry.UserLanguage = userLanguage;
            }
        }
    }
}
