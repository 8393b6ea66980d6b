/*
 * Runs the startup sequence behind the splash screen. When its transition-in ends, it queues a
 * StartTask and feeds the task's download progress into two fill bars. The first time asset
 * bundles finish loading, it preloads music and binds sounds to button actions. When the task
 * ends, it loads the map and HUD screens, shows them, tries an interstitial ad and raises
 * OnLoadedFinishEvent. While the splash has focus, the device is kept from sleeping.
 */
using System;
using UnityEngine.EventSystems;
using Framework.Utils.Patterns;
using Framework.GUI;
using Framework.Localize;
using Framework.IO.DocumentService;
using Framework.GameServices.Tracking;
using Framework.GUI.Controller;
using Framework.Utils;
using Game.Tasks;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Framework.Audio;

namespace Game.Screens
{
	public class ScreenControllerSplash : ScreenController {
		#region Events
		/// <summary>
		/// Raised at the very end of OnTaskOnTaskEnded, after the map and HUD screens have been
		/// shown.
		/// </summary>
		public event Action OnLoadedFinishEvent; 
		#endregion

		#region Fields

		ScreenViewSplash	_view;

        #endregion

        #region Properties
        public override string SceneName { get { return "Scr_Splash"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
		public override string AudioName { get { return string.Empty; } }

		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerSplash Controller
        {
            get { return ScreenManager.Instance.GetScreen<ScreenControllerSplash>(); }
        }

        /// <summary>
        /// Defaults to false. A caller must set it to true before the bundles finish loading, or
        /// OnAssetBundlesLoadCompleted skips all audio setup.
        /// </summary>
        public bool IsFirstLoad { get; set; }
        #endregion

        #region ScreenController overrides
        public override void OnScreenLoaded() {
			base.OnScreenLoaded();
			// A direct cast, so a View of another type throws InvalidCastException here rather
			// than leaving _view null.
			_view = (ScreenViewSplash)View;

			// The download bars start hidden and empty until the first progress report arrives.
			_view.ProgressDownloadObject.SetActive(false);
			_view.ProgressDownloadImage.fillAmount = 0.0f;
			_view.ProgressUpdatesImage.fillAmount = 0.0f;
		}

		public override void OnTransitionEnd(bool isTransitionIn) {
			// Only a transition in starts work. Each transition in queues a new StartTask with its
			// own handlers.
			if (isTransitionIn) {
                StartTask startTask = new StartTask();
                startTask.OnDownloadProgressEvent += OnDownloadProgress;
                startTask.OnAssetBundlesLoadCompletedEvent += OnAssetBundlesLoadCompleted;
                startTask.OnTaskEnded += OnTaskOnTaskEnded;
                TaskManager.Instance.AddTask(startTask);

                // The assignment replaces any earlier onDownloadBundles handler instead of adding
                // to it.
                AssetBundleManager.Instance.onDownloadBundles = delegate {
                    _view.ShowDownloading();
                };
            }
		}

		public override void OnFocus(bool bEnable) {
			base.OnFocus(bEnable);
			if (bEnable) {
				_view.GlobalDownload.SetActive(true);
                // Unity's -1 (SleepTimeout.NeverSleep) keeps the screen awake while the splash has
                // focus. -2 (SleepTimeout.SystemSetting) hands control back to the device setting.
                UnityEngine.Screen.sleepTimeout = -1;
			} else {
				_view.GlobalDownload.SetActive(false);
				UnityEngine.Screen.sleepTimeout = -2;
            }
		}

		public override void OnScreenActivate() {
			base.OnScreenActivate();
            _view.ShowTip();
		}
        #endregion

        #region Request Callbacks
        /// <summary>
        /// The bar group is visible only while either value lies strictly between 0 and 1. For
        /// example, (1, 0.5) shows it, while (0, 0) and (1, 1) hide it.
        /// </summary>
        void OnDownloadProgress(float progress1, float progress2)
		{
			if ((progress1 > 0f && progress1 < 1f) || (progress2 > 0f && progress2 < 1f))
				_view.ProgressDownloadObject.SetActive(true);
			else
				_view.ProgressDownloadObject.SetActive(false);

			_view.ProgressDownloadImage.fillAmount = progress1;
			// Once the first value reaches 0.99, the second bar is drawn full whatever its own
			// value. For example, (0.995, 0.3) fills it to 1.
			_view.ProgressUpdatesImage.fillAmount = (progress1>=0.99f) ? 1f : progress2;
		}

        void OnAssetBundlesLoadCompleted()
        {
            if (!IsFirstLoad) {
                return;
            }

            // Cleared before the setup, so later completions return early. The setup runs once for
            // each time the flag is set to true.
            IsFirstLoad = false;

            AudioManager.Instance.PreLoadAudio("main", "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav");
            AudioManager.Instance.PreLoadAudio("main", "Assets/Game/Audio/Music/Zoo_Store_theme.wav");

            // Several actions share a clip. No, Close and Cancel all use Button_Close, and Generic
            // and Share both use Window_Pop_up.
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Generic, "main", "Assets/Game/Audio/UI/Window_Pop_up.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Select, "main", "Assets/Game/Audio/UI/Button_Select.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Yes, "main", "Assets/Game/Audio/UI/Button_Acept.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.No, "main", "Assets/Game/Audio/UI/Button_Close.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Close, "main", "Assets/Game/Audio/UI/Button_Close.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Cancel, "main", "Assets/Game/Audio/UI/Button_Close.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Claim, "main", "Assets/Game/Audio/UI/Claim_rewards.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Share, "main", "Assets/Game/Audio/UI/Window_Pop_up.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.CollectCoin, "main", "Assets/Game/Audio/UI/Collect_Coin.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.ExpendCoin, "main", "Assets/Game/Audio/UI/Expend_Coin.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.ExpendTicket, "main", "Assets/Game/Audio/UI/Expend_Ticket.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.FlipCard, "main", "Assets/Game/Audio/UI/Flip_Item_Card.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Skip, "main", "Assets/Game/Audio/UI/Button_Skip.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.TurnOn, "main", "Assets/Game/Audio/UI/Turn_on_tools.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.TurnOff, "main", "Assets/Game/Audio/UI/Turn_off_tools.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Slide, "main", "Assets/Game/Audio/UI/Path_delete.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.EventCollect, "main", "Assets/Game/Audio/UI/Collect_food.wav");
            AudioManagerBindings.Instance.AddButtonActionBind(ButtonActionId.Confirm, "main", "Assets/Game/Audio/UI/Building_save.wav");
        }

		/// <summary>
		/// The result is not inspected, so startup proceeds the same way whatever the task's
		/// outcome.
		/// </summary>
		void OnTaskOnTaskEnded(TaskResult result) {
            GameUser gameUser = DocumentService.Instance.GetDocument<GameUser>("GameUser");

            // The map, map HUD and HUD are all loaded or fetched before any is shown. The map HUD
            // is loaded but not shown here.
            ScreenManager.Instance.LoadOrGetScreen<ScreenControllerMap>(false);
			ScreenManager.Instance.LoadOrGetScreen<ScreenControllerMapHUD>(false);
            ScreenManager.Instance.LoadOrGetScreen<ScreenControllerHUD>(false);

			ScreenManager.Instance.DefaultPersistence = ScreenManager.PersistenceHint.UnloadAlways;

			// The map goes to the MENUS channel and the HUD to GAMEHUD.
			ScreenManager.Instance.ShowScreen(ScreenControllerMap.Controller, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
            ScreenManager.Instance.ShowScreen(ScreenControllerHUD.Controller, new ScreenManager.ShowParameters(ScreenChannels.GAMEHUD));

            AdsProxy.TryShowInsterstitial();

            // Checked for null because the event may have no subscribers.
            if (OnLoadedFinishEvent != null) {
                OnLoadedFinishEvent.Invoke();
            }
        }
        #endregion
    }
}
