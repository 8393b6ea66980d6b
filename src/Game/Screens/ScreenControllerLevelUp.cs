/*
 * Shows the level-up popup. On activation it reads the player's level from the GameUser document
 * and fills the title, the scroll of newly unlocked items and the reward grid, and it passes the
 * animal archetypes to the view's render-texture controller. While the popup is active the board
 * camera is blocked, and its earlier state is restored on deactivation. The claim button closes
 * the popup channel and may open a rate prompt. The share button logs in to Facebook or opens a
 * share dialog, and a confirmed share can grant premium coins. `OnScreenLoaded` must run before
 * the focus and activation handlers, because they use the cached `_view`.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Framework.Localize;
using Framework.Utils;
using Framework.Utils.Tasks;
using Framework.IO.DocumentService;

using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using Game.Screens.Components;
using Framework.Analytics;
using Framework.Social;

namespace Game.Screens
{
    public class ScreenControllerLevelUp : ScreenController
    {
        private ScreenViewLevelUp _view;
        /// <summary>
        /// Holds the level being shown; the default is replaced by the user's level on each
        /// activation.
        /// </summary>
        private int _currentLevel = 2;
        /// <summary>
        /// Saved on activation and restored on deactivation. If the board or its camera is missing
        /// at either point, neither step happens.
        /// </summary>
        private ZooCameraBehaviour.State _currentCameraState;

        //Properties
        //-------------------------------------------
        public override string SceneName { get { return "Scr_LevelUp"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.Default; } }
        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Subida_Nivel.wav"; } }
        public override bool AudioLoop { get { return false; } }
        public override bool AudioOverrides { get { return true; } }
        public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerLevelUp Controller
        {
            // Looks up the registered instance through the `ScreenManager` singleton.
            get { return ScreenManager.Instance.GetScreen<ScreenControllerLevelUp>(); }
        }

        //Events
        //-------------------------------------------
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The cast gives null when the view is not a `ScreenViewLevelUp`, and every later
            // handler uses `_view` without a check.
            _view = View as ScreenViewLevelUp;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing a handler before adding it keeps one subscription per button even if
                // focus is enabled several times; removing a handler that is not subscribed does
                // nothing.
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
                _view.ClaimButton.OnInputClickEvent += OnClaimButtonClickCallback;
                _view.ShareButton.OnInputClickEvent -= OnShareButtonClickCallback;
                _view.ShareButton.OnInputClickEvent += OnShareButtonClickCallback;
            }
            else
            {
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
                _view.ShareButton.OnInputClickEvent -= OnShareButtonClickCallback;

            }

            // The scale and volume settings are copied from the view on every focus change,
            // whether focus is gained or lost.
            _view.LevelUpRenderTextureController.BigVolume = _view.BigVolume;
            _view.LevelUpRenderTextureController.BigScale = _view.BigAnimalScale;
            _view.LevelUpRenderTextureController.NormalScale = _view.NormalAnimalScale;
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            //Get user info
            GameUser _user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
            // The level is read again on every activation, so `SetupScreen` always reflects the
            // current level rather than an earlier one.
            _currentLevel = _user.Level;

            SetupScreen();

            if (BoardBehaviour.Instance != null && BoardBehaviour.Instance.CameraBehaviour != null) {
                _currentCameraState = BoardBehaviour.Instance.CameraBehaviour.CurrentState;
                // Blocks the board camera so it stays still while the popup is up.
                BoardBehaviour.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Block);
            }
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            if (BoardBehaviour.Instance != null && BoardBehaviour.Instance.CameraBehaviour != null) {
                BoardBehaviour.Instance.CameraBehaviour.SetState(_currentCameraState);
            }
        }

        private void OnClaimButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks during a screen transition or load are ignored, so a double tap cannot close
            // the popup twice.
            if (ScreenManager.Instance.IsInTransitionOrLoadingState())
                return;

            ScreenManager.Instance.CloseScreen(ScreenChannels.POPUPLEVELUP);

            int rateUsStat = BoardBehaviour.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.RateUs);

            // The rate prompt appears only if the RateUs stat is still 0 and the level is above 12
            // and a multiple of 4. Level 16 shows it; 12 does not, because it is not above 12; 14
            // does not, because it is not a multiple of 4.
            if (rateUsStat == 0 && _currentLevel > 12 && (_currentLevel % 4 == 0)){
                    ScreenControllerPopupGeneric controller = ScreenControllerPopupGeneric.GetGlobal();
                    controller.ConfigureRateButtons(ScreenViewPopupGeneric.CharacterType.Guide);
                    controller.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
        }

        /// <summary>
        /// Called by the share dialog. A failed or cancelled share changes nothing.
        /// </summary>
        private void ConfirmFacebookPostDelegate(bool success, string error, object tag)
        {
            if (success) {

                if (_view.ShareRewardSprite.enabled) {
                    ZooDatabase db = BoardBehaviour.Instance.ZooDatabase;
                    // The premium amount comes from the same global parameter that `SetupScreen`
                    // shows as the share reward.
                    BuyResourcesTask task = new BuyResourcesTask(new Currency {PremiumCoins = db.GetGlobalParam(GameConstants.StrSharePremiumReward)});
                    task.OnTaskEnded += (result) =>
                    {
                        BuyResourcesTaskResult opResult = result as BuyResourcesTaskResult;
                        if (opResult != null && opResult.IsOK)
                        {
                            
                        }
                    };
                    TaskManager.Instance.AddTask(task);

                    // Hiding the reward sprite makes the check above false, so a second confirmed
                    // share on this screen grants no more coins. It still counts for missions and
                    // analytics.
                    _view.ShareRewardSprite.enabled = false;
                    _view.ShareRewardValueText.enabled = false;

                    _view.ShareText.text = LocalizeManager.Instance.GetText("_SHARE");
                    _view.ShareText.fontSize = 40;
                    _view.ShareText.transform.localPosition = Vector3.zero;
                }

                // Mission progress and the confirmed-share event are recorded on every successful
                // share, whether or not a reward was granted.
                BoardBehaviour.Instance.MissionManager.SocialShareProgress();

                AppStatsManager.Instance.NewEvent ("Social", "Share", "LvlUp_Confirmed"); 
            }
        }

        private void OnShareButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // If no Facebook proxy exists, the button does nothing.
            if (FacebookProxy.Instance != null) {
                if (FacebookProxy.Instance.IsLoggedIn) {
                    FacebookProxy.OnFacebookShareDelegate del = ConfirmFacebookPostDelegate;
                    FacebookProxy.Instance.LaunchShareDialog(new FacebookShareParameters(LocalizeManager.Instance.GetText("_HEADER_SHARE_TEXT_LEVEL_UP"),
                        LocalizeManager.Instance.GetText("_SHARE_TEXT_LEVEL_UP"),
                        "http://links.example/zoo-app",
                        "https://images.example/Zoo/Facebook/Images/share_level.jpg"),
                        del);

                    // This event is logged when the dialog opens; the confirmed share logs a
                    // separate event in the callback.
                    AppStatsManager.Instance.NewEvent("Social", "Share", "LvlUp");
                } else {
                    // A successful login does not open the share dialog; the player has to press
                    // the button again.
                    FacebookProxy.Instance.LaunchLogin(OnFacebookLoginEvent);
                }
            }
        }


        private void OnFacebookLoginEvent(bool success, string error)
        {
            if (success) {
                BoardBehaviour.Instance.MissionManager.SocialLinkAccount();
            }
        }


        //Private Methods
        //-------------------------------------------

        private void SetupScreen()
        {
            //Configure title
            _view.TitleText.text = LocalizeManager.Instance.GetText("_LEVEL") + " " + _currentLevel.ToString();

            //Unlocked items
            ArchetypeDatabase _archetypesDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            // The loop below reads child `i` of the scroll content for each archetype, so the
            // content needs at least that many children after the resize.
            List<Archetype> _unlockedArchetypes = _archetypesDB.GetUnlockedArchetypes(_currentLevel);

            Scene.ResizeGridItems(_view.UnlockedItemScroll.content.gameObject, _unlockedArchetypes.Count);

            // Keyed by the item's position in the unlocked list. For example, a list of [facility,
            // animal] gives one entry with key 1.
            Dictionary<int, AnimalArchetype> animalArchetypes = new Dictionary<int, AnimalArchetype>();

            for (int i = 0; i < _unlockedArchetypes.Count; ++i)
            {
                Archetype archetype = _unlockedArchetypes[i];

                //Setup the view
                UnlockedItemView itemView = _view.UnlockedItemScroll.content.GetChild(i).GetComponent<UnlockedItemView>();

                itemView.SetupView(archetype);

                //Setup the animals/facilities
                if (archetype is AnimalArchetype)
                {
                    animalArchetypes.Add(i, archetype as AnimalArchetype);
                }
            }

            // With nothing unlocked, the panel height becomes 550, a maximum-reached text is shown
            // and the item scroll is hidden.
            if (_unlockedArchetypes.Count == 0) {
                _view.PanelRectTransform.sizeDelta = new Vector2(_view.PanelRectTransform.sizeDelta.x, 550f);
                _view.UnlockText.text = LocalizeManager.Instance.GetText("_UNLOCKED_MAX");
                _view.UnlockedItemScroll.gameObject.SetActive(false);
            }

            // With one to four items, each count has a fixed x offset and scrolling is turned off.
            // For zero items the position is left unchanged. Five or more items allow horizontal
            // scrolling.
            if (_unlockedArchetypes.Count < 5) {
                switch (_unlockedArchetypes.Count) {
                case 1:
                    _view.UnlockedItemScroll.transform.localPosition = new Vector3 (400f, 82f, 0);
                    break;
                case 2:
                    _view.UnlockedItemScroll.transform.localPosition = new Vector3 (275f, 82f, 0);
                    break;
                case 3:
                    _view.UnlockedItemScroll.transform.localPosition = new Vector3 (125f, 82f, 0);
                    break;
                case 4:
                    _view.UnlockedItemScroll.transform.localPosition = new Vector3 (0f, 82f, 0);
                    break;
                }
                _view.UnlockedItemScroll.horizontal = false;
            } else {
                _view.UnlockedItemScroll.horizontal = true;
            }

            // Resets the scroll to its start so a new showing does not open part-way through the
            // list.
            _view.UnlockedItemScroll.normalizedPosition = Vector2.zero;


            _view.LevelUpRenderTextureController.SetAnimalList(animalArchetypes);

            //Reward
            ZooDatabase _zooDB = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");

            // The reward grid is filled from this level's currency. Only positive amounts take a
            // slot.
            Currency _rewardCurrency = _zooDB.GetRewardPerLevel(_currentLevel);

            Scene.ResizeGridItems(_view.RewardItemGrid, _rewardCurrency.Count);

            // `child` moves on only when an amount is positive, so there are no gaps. For example,
            // coins 0, premium 5 and food 10 put premium in slot 0 and food in slot 1.
            int child = 0;
            if (_rewardCurrency.Coins > 0)
            {
                _view.RewardItemGrid.transform.GetChild(child).GetComponent<RewardItemView>()
                    .SetupView(eCurrencyType.coins, _rewardCurrency.Coins);

                child++;
            }

            if (_rewardCurrency.PremiumCoins > 0)
            {
                _view.RewardItemGrid.transform.GetChild(child).GetComponent<RewardItemView>()
                    .SetupView(eCurrencyType.premiumCoins, _rewardCurrency.PremiumCoins);

                child++;
            }

            if (_rewardCurrency.Food > 0)
            {
                _view.RewardItemGrid.transform.GetChild(child).GetComponent<RewardItemView>()
                    .SetupView(eCurrencyType.food, _rewardCurrency.Food);

                child++;
            }

            // Shows the same premium amount that `ConfirmFacebookPostDelegate` grants on a
            // confirmed share.
            _view.ShareRewardValueText.text = "+" + BoardBehaviour.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrSharePremiumReward ).ToString();
        }
    }
}
