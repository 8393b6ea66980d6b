/*
 * Presents a store screen for one currency, listing that currency's packages from the "IAP"
 * document, and starts either a rewarded ad or a purchase task when a package is clicked. Show
 * stores the mode and picks a screen channel based on which other screen is active. SetupScreen
 * then fills the view once the view has been loaded. Activation hides the map HUD's mission group
 * and deactivation restores its earlier state. The button callbacks are wired only while the
 * screen has focus, and each callback closes the screen after queuing its ad or task.
 */
using System;
using System.Collections.Generic;
using P31RestKit;
using Game.Docs.Shared;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Framework.Strings;
using Framework.Utils.Tasks;
using Framework.Localize;
using Framework.IO.DocumentService;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Game.Screens
{
    public class ScreenControllerIAP : ScreenController
    {
        /// <summary>
        /// Null until OnScreenLoaded casts the loaded View, which is why SetIAPMode checks it
        /// before rebuilding.
        /// </summary>
        private ScreenViewIAP _view;
        /// <summary>
        /// Currency whose packages are listed; SetIAPMode never leaves experience or satisfaction
        /// here.
        /// </summary>
        private eCurrencyType _IAPMode;
        /// <summary>
        /// The free package that was clicked, kept so OnFreeIAPTaskEnded can read its currency and
        /// reward when the ad callback arrives later.
        /// </summary>
        private IAPDocument.Package _freePackage;
        /// <summary>
        /// Visibility of the HUD mission group at activation, written back on deactivation.
        /// </summary>
        private bool _missionsShown;
        /// <summary>
        /// Set only when a HUD existed to hide, so deactivation restores visibility only in that
        /// case.
        /// </summary>
        private bool _restoreMissions;

        #region ScreenController

        public override string SceneName 
        { 
            get { return "Scr_IAP"; }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.Default; }
        }

        public override string AudioName
        {
            get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; }
        }

        public override bool AudioOverrides
        {
            get { return false; }
        }

        public override string WorldCameraName
        {
            get { return string.Empty; }
        }

        #endregion ScreenController

        public static ScreenControllerIAP Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerIAP>(); } }

        #region Static functions

        /// <summary>
        /// The mode is set before ShowScreen, so the SetupScreen run by activation already uses the
        /// requested currency.
        /// </summary>
        public static void Show(eCurrencyType currencyType)
        {
            ScreenControllerIAP controller = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerIAP>(false);
            controller.SetIAPMode(currencyType);

            // The checks run in order, so the first match wins; for example, with both Habitat and
            // Missions active the channel is MENUSPOPUP.
            int channel = ScreenChannels.MENUS;
            
            if (ScreenControllerHabitat.Controller != null && ScreenControllerHabitat.Controller.gameObject.activeSelf)
            {
                channel = ScreenChannels.MENUSPOPUP;
            }
            else if( (ScreenControllerSelectBioma.Controller != null && ScreenControllerSelectBioma.Controller.gameObject.activeSelf) ||
                    (ScreenControllerZooReward.Controller != null && ScreenControllerZooReward.Controller.gameObject.activeSelf))
            {
                channel = ScreenChannels.POPUPTIPS;
            }
            else if (ScreenControllerMissions.Controller != null && ScreenControllerMissions.Controller.gameObject.activeSelf)
            {
                channel = ScreenChannels.POPUPTIPS;
            }

            Singleton<ScreenManager>.Instance.ShowScreen(controller, new ScreenManager.ShowParameters(channel));
        }

        public static bool IsVisible()
        {
            if (Controller == null) return false;
            return Controller.gameObject.activeSelf;
        }

        #endregion Static functions

        /// <summary>
        /// Experience and satisfaction map to coins, so Show(eCurrencyType.experience) lists coin
        /// packages.
        /// </summary>
        public void SetIAPMode(eCurrencyType mode)
        {            
            _IAPMode = mode;

            if (mode == eCurrencyType.experience ||
                mode == eCurrencyType.satisfaction)
            {
                _IAPMode = eCurrencyType.coins;
            }

            // SetupScreen dereferences _view, so before load only the mode is stored and
            // OnScreenActivate builds the list later.
            if(_view != null)
            {
                SetupScreen();
            }
        }

        #region ScreenController

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewIAP;
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Reset each time so a flag from an earlier activation cannot trigger a restore when
            // no HUD is present now.
            _restoreMissions = false;

            if (ScreenControllerMapHUD.Controller != null)
            {
                _missionsShown = ScreenControllerMapHUD.Controller.IsGroupMissionsShown();
                ScreenControllerMapHUD.Controller.ShowGroupMissions(false);
                _restoreMissions = true;
            }

            SetupScreen();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            if(_restoreMissions)
            {
                if (ScreenControllerMapHUD.Controller != null)
                {
                    ScreenControllerMapHUD.Controller.ShowGroupMissions(_missionsShown);
                }
            }

            SetupScreen();
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Removing before adding keeps a single subscription per event even when focus is
            // granted repeatedly.
            if (bEnable)
            {
                _view.OnClickExitButtonEvent -= OnClickExitButtonCallback;
                _view.OnClickExitButtonEvent += OnClickExitButtonCallback;

                _view.OnClickIAPButtonEvent -= OnClickIAPPackageButtonCallback;
                _view.OnClickIAPButtonEvent += OnClickIAPPackageButtonCallback;
            }
            else
            {
                _view.OnClickExitButtonEvent -= OnClickExitButtonCallback;
                _view.OnClickIAPButtonEvent -= OnClickIAPPackageButtonCallback;
            }
        }

        #endregion ScreenController

        #region Events Callbacks

        private void OnClickExitButtonCallback()
        {
            // Clicks during a screen transition or load are ignored.
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()) return;

            Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));
        }


        private void OnClickIAPPackageButtonCallback(IAPDocument.Package package)
        {
            if (package == null)
            {
                return;
            }

            // A package counts as free when it is not a purchase and costs 0 tickets. It can be
            // claimed when no watch time is stored or more than 3600 seconds have passed; for
            // example, a watch 40 minutes ago gives 2400 seconds, so the click does nothing and
            // the screen stays open.
            if(!package.IsPurchase && package.TicketCost == 0)
            {
                if(BoardBehaviour.Instance.dailyAdsData.DateFreeCoinsWatched == null || 
                (DateTime.Now - BoardBehaviour.Instance.dailyAdsData.DateFreeCoinsWatched.Value).TotalSeconds > 3600)
                {
                    _freePackage = package;
                    ScreenControllerServerLoading.Show();
                    // The time is saved before the ad plays, so the hour-long wait applies even if
                    // OnFreeIAPTaskEnded later reports false.
                    BoardBehaviour.Instance.dailyAdsData.DateFreeCoinsWatched = DateTime.Now;
                    BoardBehaviour.Instance.dailyAdsData.SaveToPlayerPrefs();
                    GameAds.Show(GameAds.Zone.Rewarded,OnFreeIAPTaskEnded);

                    // The screen closes at once, while the loading overlay stays up until the ad
                    // callback hides it.
                    Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));
                }
            }
            else 
            {
            
                // Paid or ticket-priced packages go through a task whose result arrives in
                // OnBuyIAPTaskEnded after this screen has closed.
                Game.Tasks.BuyIAPTask task = new Game.Tasks.BuyIAPTask(package);
                task.OnTaskEnded += OnBuyIAPTaskEnded;

                Singleton<TaskManager>.Instance.AddTask(task);
                Singleton<ScreenManager>.Instance.CloseScreen(Singleton<ScreenManager>.Instance.GetScreenChannel(this));
            }
        }
        /// <summary>
        /// Hides the overlay that OnFreeIAPTaskEnded showed before queuing the grant.
        /// </summary>
        private void OnBuyResourcesTaskEnded(TaskResult result)
        {
            ScreenControllerServerLoading.Hide();
            var taskResult = result as Game.Tasks.BuyResourcesTaskResult;
            if (taskResult != null && taskResult.IsOK)
            {
            }
        }


        /// <summary>
        /// A returned server user state is applied whatever the result code. Without one, only
        /// INSUFFICIENT_RESOURCES leads to the premium-coin no-resources screen.
        /// </summary>
        private void OnBuyIAPTaskEnded(TaskResult result)
        {
            var taskResult = result as Game.Tasks.BuyIAPTaskResult;

            if (taskResult != null && taskResult.NewServerUserState != null)
            {
                BoardBehaviour.Instance.ApplyNewServerUserState(taskResult.NewServerUserState);
            }
            else if (taskResult == null)
            {
            }
            else if (taskResult.ResultCode == (int)P31RestKit.Util.BillingErrorCode.ERROR_RESULT || taskResult.ResultCode == (int)P31RestKit.Util.BillingErrorCode.NOT_SUPPORTED_RESULT || taskResult.ResultCode == (int)P31RestKit.Util.BillingErrorCode.SERVICE_ERROR_RESULT || taskResult.ResultCode == (int)P31RestKit.Util.BillingErrorCode.INITIALIZATION_ERROR_RESULT)
            {
            }
            else if (taskResult.ResultCode == (int)P31RestKit.Util.BillingErrorCode.INSUFFICIENT_RESOURCES)

            {
                ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
            }
        }


        /// <summary>
        /// b reports the ad outcome. On true, the saved package's reward is granted through a
        /// BuyResourcesTask with a second argument of 0, and the overlay stays up until
        /// OnBuyResourcesTaskEnded. On false, only the overlay is hidden.
        /// </summary>
        private void OnFreeIAPTaskEnded(bool b)
        {
            ScreenControllerServerLoading.Hide();
            if(b)
            {
                var currency = new Currency();
                currency.SetValueByCurrencyType(_freePackage.CurrencyType,_freePackage.Reward);
                Game.Tasks.BuyResourcesTask buyResources = new Game.Tasks.BuyResourcesTask( currency , 0 );
                buyResources.OnTaskEnded += OnBuyResourcesTaskEnded;
                Singleton<TaskManager>.Instance.AddTask(buyResources);
                ScreenControllerServerLoading.Show();
            }
        }
        #endregion Events Callbacks

        #region Private functions

        /// <summary>
        /// The document is fetched on every call, so the header and the product list always follow
        /// the current _IAPMode.
        /// </summary>
        private void SetupScreen()
        {
            //Set up header
            _view.SetHeaderText(_IAPMode);

            var iapDoc = Singleton<DocumentService>.Instance.GetDocument<IAPDocument>("IAP");
          
            List<IAPDocument.Package> products = iapDoc.GetAvailableIAPData(_IAPMode);

            _view.SetIAPProductScroll(products, gameObject);
        }

        #endregion Private functions
    }
}
