/*
 * Runs the reward screen that follows a mailbox or rescue reward. SetupScreen picks buttons from
 * the reward type and the prize contents and starts the roulette, and Update keeps every button
 * hidden until the roulette's finished callback sets _showButtons. Click handlers attached in
 * OnFocus add the prize to the zoo inventory (claim or place), share through the Facebook proxy
 * for a premium-coin bonus, or buy another freemium or premium mailbox. A retry stores the current
 * prize and queues a BuyMailBoxTask; its completion makes the result the new prize and calls
 * OnScreenActivate again, so the screen replays. Prize and TypeReward must be set before
 * activation, since SetupScreen reads them.
 */
using System;
using System.Collections.Generic;
using Framework.Audio;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Social;
using Framework.Strings;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using Framework.Localize;
using UnityEngine;
using Game.UserPrefs;
using Framework.Analytics;
using Framework.Utils.Tasks;

namespace Game.Screens {

    /// <summary>
    /// Other code reaches the registered instance through the static Controller property.
    /// </summary>
    public class ScreenControllerZooReward : ScreenController {

        /// <summary>
        /// Values are explicit. Premium and RescueTeam share the premium roulette setup, while
        /// Daily and Freemium fall into the default branch of both switches in SetupScreen.
        /// </summary>
        [SerializeField]
        public enum RewardType {
                    Daily = 0,
                    Freemium = 1,
                    Premium = 2,
                    RescueTeam = 3
                }

        /// <summary>
        /// Serialized so it can be set in the scene, and overwritten through TypeReward; it selects
        /// the buttons and the roulette variant in SetupScreen.
        /// </summary>
        [SerializeField]
        RewardType _rewardType;

        ScreenViewZooReward _view = null;

        /// <summary>
        /// Read by SetupScreen and by the claim, place and retry handlers; when it is null,
        /// SetupScreen leaves the buttons and the roulette untouched.
        /// </summary>
        ZooReward _prize;

        /// <summary>
        /// Gates all button visibility in Update: false from each activation until
        /// OnRouletteFinished fires.
        /// </summary>
        bool _showButtons = false;
        /// <summary>
        /// Chooses between Claim and Place: when set, Update shows Place and never turns Claim on.
        /// </summary>
        bool _bShowPlaceButton = false;
        /// <summary>
        /// True only for premium rewards; it also turns on the premium retry and keeps the freemium
        /// retry off in Update.
        /// </summary>
        bool _bShowShareButton = false;
        /// <summary>
        /// Set for rescue-team rewards to keep the freemium retry hidden; with share also false,
        /// such a reward gets no retry button.
        /// </summary>
        bool _bShowOnlyPlaceButton = false;

        /// <summary>
        /// Write-only; the retry completion also assigns it with the purchased reward before
        /// reactivating the screen.
        /// </summary>
        public ZooReward Prize {
            set { _prize = value; }
        }

        /// <summary>
        /// Write-only; takes effect at the next SetupScreen.
        /// </summary>
        public RewardType TypeReward{
            set { _rewardType = value; }
        }

        #region Unity methods
        public override string SceneName {
            get { return "Scr_MailOfficeReward"; }
        }

        /// <summary>
        /// The scene named above is unloaded after every use of this screen.
        /// </summary>
        public override ScreenManager.PersistenceHint Persistence {
            get { return ScreenManager.PersistenceHint.UnloadAlways; }
        }

        public override string AudioName {
            get {
                return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
            }
        }

        public override bool AudioOverrides {
            get {
                return false;
            }
        }

        public override string WorldCameraName {
            get { return string.Empty; }
        }
        #endregion
        #region ScreenController overrides

        /// <summary>
        /// View is cast once here; every other method dereferences _view, and Update returns early
        /// while it is still null.
        /// </summary>
        public override void OnScreenLoaded() {
            base.OnScreenLoaded();            
            _view = (ScreenViewZooReward)View;
        }

        public override void OnFocus(bool bEnable) {
            base.OnFocus(bEnable);
            // Removing before adding keeps each handler attached at most once, even when focus is
            // gained repeatedly without a loss in between.
            if (bEnable) {
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
                _view.ClaimButton.OnInputClickEvent += OnClaimButtonClickCallback;

                _view.PlaceButton.OnInputClickEvent -= OnPlaceButtonClickCallback;
                _view.PlaceButton.OnInputClickEvent += OnPlaceButtonClickCallback;

                _view.ShareButton.OnInputClickEvent -= OnShareButtonClickCallback;
                _view.ShareButton.OnInputClickEvent += OnShareButtonClickCallback;

                _view.RetryFreemiumButton.OnInputClickEvent -= OnRetryFreemiumClickCallback;
                _view.RetryFreemiumButton.OnInputClickEvent += OnRetryFreemiumClickCallback;

                _view.RetryPremiumButton.OnInputClickEvent -= OnRetryPremiumClickCallback;
                _view.RetryPremiumButton.OnInputClickEvent += OnRetryPremiumClickCallback;
            } else {
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
                _view.PlaceButton.OnInputClickEvent -= OnPlaceButtonClickCallback;
                _view.ShareButton.OnInputClickEvent -= OnShareButtonClickCallback;
                _view.RetryFreemiumButton.OnInputClickEvent -= OnRetryFreemiumClickCallback;
                _view.RetryPremiumButton.OnInputClickEvent -= OnRetryPremiumClickCallback;
            }
        }

        /// <summary>
        /// Also re-entered from OnBuyMailBoxOnTaskEnded after a retry, so setup, the level-up sound
        /// and the button reset run again for the new prize.
        /// </summary>
        public override void OnScreenActivate() {
            base.OnScreenActivate();
            SetupScreen();

            AudioManager.Instance.CreateAudioAndPlay(
                "main",
                "Assets/Game/Audio/Music/Zoo_Subida_Nivel.wav",
                AudioChannels.SOUNDFX, false);
            // Reset after SetupScreen, so the buttons it just enabled are hidden by the next
            // Update until the roulette ends.
            _showButtons = false;
        }

        public override void OnScreenDeactivate() {
            base.OnScreenDeactivate();
        }

        /// <summary>
        /// Runs each frame and only calls SetActive when a button's state differs from its target.
        /// </summary>
        public override void Update() {
            if (_view == null) return;
            // While the roulette spins, every button is forced off, whatever SetupScreen enabled.
            if (!_showButtons) {
                if (_view.ClaimButton.GameObject.activeSelf)
                    _view.ClaimButton.GameObject.SetActive(false);
                if (_view.PlaceButton.GameObject.activeSelf)
                    _view.PlaceButton.GameObject.SetActive(false);
                if (_view.ShareButton.GameObject.activeSelf)
                    _view.ShareButton.GameObject.SetActive(false);
                if (_view.RetryFreemiumButton.GameObject.activeSelf)
                    _view.RetryFreemiumButton.GameObject.SetActive(false);
                if (_view.RetryPremiumButton.GameObject.activeSelf)
                    _view.RetryPremiumButton.GameObject.SetActive(false);
            }
            else {
                // These checks only switch buttons on. Example: a premium animal whose habitat has
                // room has both _bShowPlaceButton and _bShowShareButton true, so Place, Share and
                // Retry Premium appear, and Claim and Retry Freemium stay off.
                if (!_view.ClaimButton.GameObject.activeSelf && !_bShowPlaceButton)
                    _view.ClaimButton.GameObject.SetActive(true);
                if (!_view.PlaceButton.GameObject.activeSelf && _bShowPlaceButton)
                    _view.PlaceButton.GameObject.SetActive(true);
                if (!_view.ShareButton.GameObject.activeSelf && _bShowShareButton)
                    _view.ShareButton.GameObject.SetActive(true);
                if (!_view.RetryFreemiumButton.GameObject.activeSelf && !_bShowShareButton && !_bShowOnlyPlaceButton)
                    _view.RetryFreemiumButton.GameObject.SetActive(true);
                if (!_view.RetryPremiumButton.GameObject.activeSelf && _bShowShareButton)
                    _view.RetryPremiumButton.GameObject.SetActive(true);
            }
            base.Update();
        }

        #endregion

        #region Metodes auxiliars
        /// <summary>
        /// Static accessor that returns the registered instance from ScreenManager.
        /// </summary>
        static public ScreenControllerZooReward Controller {
            get { return ScreenManager.Instance.GetScreen<ScreenControllerZooReward>(); }
        }

        /// <summary>
        /// Share-dialog callback that does nothing on failure. The bonus is granted only while
        /// ShareRewardSprite is enabled, and the sprite is disabled right after queuing, so later
        /// shares skip the bonus while it stays off.
        /// </summary>
        void ConfirmFacebookPostDelegate(bool success, string error, object tag) {
            if (success) {
                if (_view.ShareRewardSprite.enabled) {
                    // The bonus amount is the global param StrSharePremiumReward, the same value
                    // SetupScreen shows in ShareRewardValueText.
                    var premiumShareTask = new BuyResourcesTask(new Currency { PremiumCoins = Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrSharePremiumReward)}, 0);
                    premiumShareTask.OnTaskEnded += (result) => {
                        var buyResult = result as BuyResourcesTaskResult;
                        if (buyResult != null && buyResult.IsOK) {
                        }
                    };
                    Framework.Utils.Patterns.Singleton<Framework.Utils.Tasks.TaskManager>.Instance.AddTask(premiumShareTask);

                    // The share button is then restyled to a plain localized share label, centred
                    // where the reward sprite and value were.
                    _view.ShareRewardSprite.enabled = false;
                    _view.ShareRewardValueText.enabled = false;
                    _view.ShareText.text = Framework.Utils.Patterns.Singleton<LocalizeManager>.Instance.GetText("_SHARE");
                    _view.ShareText.fontSize = 40;
                    _view.ShareText.transform.localPosition = Vector3.zero;
                }
                // Mission progress and the confirmed analytics event are recorded on every
                // successful share, with or without the bonus.
                Singleton<BoardBehaviour>.Instance.MissionManager.SocialShareProgress();
                Singleton<AppStatsManager>.Instance.NewEvent("Social", "Share", "PremiumGift_Confirmed", null);
            }
        }

        /// <summary>
        /// Logged-in users get the share dialog, with ConfirmFacebookPostDelegate as its callback.
        /// Otherwise, if the proxy exists, a login is launched, and the user must press Share again
        /// to post. With no proxy instance the click does nothing.
        /// </summary>
        private void OnShareButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData) {
            if (Singleton<FacebookProxy>.Instance != null && Singleton<FacebookProxy>.Instance.IsLoggedIn)
            {
                FacebookProxy.OnFacebookShareDelegate shareDelegate = new FacebookProxy.OnFacebookShareDelegate(ConfirmFacebookPostDelegate);

                Singleton<FacebookProxy>.Instance.LaunchShareDialog(
                new FacebookShareParameters(
                    title: LocalizeManager.Instance.GetText("_HEADER_SHARE_TEXT_ANIMAL"),
                    description: Singleton<LocalizeManager>.Instance.GetText("_SHARE_TEXT_ANIMAL"),
                    contentUrl: "http://link.zoo-game.example/share",
                    imageUrl: "https://cdn.zoo-game.example/Zoo/Facebook/Images/share_level.jpg"),
                    shareDelegate,
                    null
                );
                // This event marks the dialog being opened; the confirmed event comes from
                // ConfirmFacebookPostDelegate.
                Singleton<AppStatsManager>.Instance.NewEvent("Social", "Share", "PremiumGift", null);
            }
            else if (Singleton<FacebookProxy>.Instance != null) {
                Singleton<FacebookProxy>.Instance.LaunchLogin(OnFacebookLoginEvent);
            }
        }

        /// <summary>
        /// Buys another freemium mailbox with soft coins.
        /// </summary>
        private void OnRetryFreemiumClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData) {

            // The current prize goes to the inventory first, because a successful purchase
            // replaces _prize.
            StorePrize();

            var gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            var mailOfficeDocument = Singleton<DocumentService>.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

            // Affordable when the cost is at most the balance. Example: a cost of 500 with 500
            // coins passes, while 499 coins opens the no-resources screen for Coins.
            if (mailOfficeDocument.FreemiumCost <= gameUser.Coins) {
                int cost = mailOfficeDocument.FreemiumCost;
                // Tells the completion handler which next-free timer to update.
                _lastType = eMailBoxType.Freemium;
                var buyMailBoxTask = new BuyMailBoxTask(eMailBoxType.Freemium, cost, false);
                buyMailBoxTask.OnTaskEnded += OnBuyMailBoxOnTaskEnded;
                Singleton<TaskManager>.Instance.AddTask(buyMailBoxTask);

                // The loading screen stays up and this view's inputs stay off until
                // OnBuyMailBoxOnTaskEnded hides it and re-enables them.
                ScreenControllerServerLoading.Show();

                // Recomputed first so SetControlsInputActive acts on the current set of controls.
                _view.RecomputeRegisteredControlInputs();
                _view.SetControlsInputActive(false);
            }
            else {
                ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
            }
        }

        /// <summary>
        /// Same flow as the freemium retry, but paid in premium coins and tagged Premium; too small
        /// a balance opens the no-resources screen for PremiumCoins.
        /// </summary>
        private void OnRetryPremiumClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData){
            StorePrize();

            var gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            var mailOfficeDocument = Singleton<DocumentService>.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

            if (mailOfficeDocument.PremiumCost <= gameUser.PremiumCoins) {
                int cost = mailOfficeDocument.PremiumCost;
                var buyMailBoxTask = new BuyMailBoxTask(eMailBoxType.Premium, cost, false);
                _lastType = eMailBoxType.Premium;
                buyMailBoxTask.OnTaskEnded += OnBuyMailBoxOnTaskEnded;
                Singleton<TaskManager>.Instance.AddTask(buyMailBoxTask);

                ScreenControllerServerLoading.Show();

                _view.RecomputeRegisteredControlInputs();
                _view.SetControlsInputActive(false);
            } else {
                ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
            }
        }

        /// <summary>
        /// Set by the retry handlers before the task is queued, and read when it ends.
        /// </summary>
        eMailBoxType _lastType;

        /// <summary>
        /// Completion for both retry purchases. On success it applies the server user state,
        /// updates the matching next-free timer, adds the rewarded animal or building to the
        /// inventory, sets the new prize and reward type, and counts the box opening for missions.
        /// On failure it skips all of that but still hides the loading screen, re-enables inputs
        /// and reactivates the screen with the previous prize.
        /// </summary>
        private void OnBuyMailBoxOnTaskEnded(TaskResult result){
            var buyResult = result as BuyMailBoxTaskResult;
            if (buyResult != null && buyResult.IsOK) {
                Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(buyResult.NewServerUserState);

                var gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				if (_lastType == eMailBoxType.Freemium) {
                    gameUser.NextFreeFreemiumBoxDate = buyResult.NewTimer;
                } else if (_lastType == eMailBoxType.Premium) {
                    gameUser.NextFreePremiumBoxDate = buyResult.NewTimer;
                }

                if (buyResult.reward.AnimalRewarded != null)
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(buyResult.reward.AnimalRewarded);
                }

                if (buyResult.reward.BuildingRewarded != null)
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(buyResult.reward.BuildingRewarded);
                }

                // Prize and TypeReward are set before OnScreenActivate below so SetupScreen
                // rebuilds from the purchased reward; a result type other than Freemium or Premium
                // leaves the reward type unchanged.
                Prize = buyResult.reward;
                if (buyResult.type == eMailBoxType.Freemium)
                {
                    TypeReward = RewardType.Freemium;
                    Singleton<BoardBehaviour>.Instance.MissionManager.OpenSurpriseBox(eMailBoxType.Freemium.ToString());                    
                }
                else if (buyResult.type == eMailBoxType.Premium)
                {
                    TypeReward = RewardType.Premium;
                    Singleton<BoardBehaviour>.Instance.MissionManager.OpenSurpriseBox(eMailBoxType.Premium.ToString());
                }
            }
           
            ScreenControllerServerLoading.Hide();

            _view.RecomputeRegisteredControlInputs();
            _view.SetControlsInputActive(true);
            // Reactivation reruns SetupScreen, the sound and the button reset, so the roulette
            // plays again.
            OnScreenActivate();
        }

        /// <summary>
        /// Adds the current prize's animal and building to the zoo inventory, both if both are set;
        /// coins and food are not handled here. Requires _prize to be non-null.
        /// </summary>
        void StorePrize() {
            if(_prize.AnimalRewarded!=null) {
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(_prize.AnimalRewarded);
            }

            if (_prize.BuildingRewarded != null) {
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(_prize.BuildingRewarded);
            }
        }

        /// <summary>
        /// Called after a login started from the share button; on success it only records mission
        /// progress for linking the account.
        /// </summary>
        private void OnFacebookLoginEvent(bool success, string error) {
            if (success) {
                Singleton<BoardBehaviour>.Instance.MissionManager.SocialLinkAccount();
            }
        }

        /// <summary>
        /// Ignored while the screen manager is in transition or loading. Otherwise it closes the
        /// popup channel and adds the prize to the inventory. For an animal it also shows the
        /// _TO_INVENTORY_NO_SPACE notification, since SetupScreen offers Claim for an animal only
        /// when its habitat is full.
        /// </summary>
        private void OnClaimButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData) {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);

            if(_prize.AnimalRewarded!=null) {
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(_prize.AnimalRewarded);
                ScreenControllerPopupGeneric popUpController = ScreenControllerPopupGeneric.GetGlobal();
                popUpController.ConfigureNotification(Framework.Utils.Patterns.Singleton<LocalizeManager>.Instance.GetText("_TO_INVENTORY_NO_SPACE"), "_ACCEPT");
                popUpController.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }

            if(_prize.BuildingRewarded!=null) {
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(_prize.BuildingRewarded);
            }
        }

        /// <summary>
        /// Ignored during transitions or loading. Otherwise it closes the popup channel, and also
        /// the MENUS channel when the mail office or rescue center is visible, then adds each
        /// rewarded element to the inventory and pushes the board state that places it from the
        /// inventory.
        /// </summary>
        private void OnPlaceButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData) {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);

            // Case mail office or rescue center open
            if (Singleton<ScreenManager>.Instance.IsScreenVisible<ScreenControllerMailOffice>() || Singleton<ScreenManager>.Instance.IsScreenVisible<ScreenControllerRescueCenter>())
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);

            if (_prize.AnimalRewarded != null) {
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(_prize.AnimalRewarded);
                Singleton<BoardBehaviour>.Instance.PushStatePlaceUniqueElementFromInventory(_prize.AnimalRewarded, false);
            }

            if (_prize.BuildingRewarded != null) {
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(_prize.BuildingRewarded);
                Singleton<BoardBehaviour>.Instance.PushStatePlaceUniqueElementFromInventory(_prize.BuildingRewarded, false);
            }
        }
        #endregion

        /// <summary>
        /// Runs on each activation. It shows the user guid and the current short date; then, only
        /// when a prize is set, it decides the button flags and initial visibility, fills the share
        /// bonus text and starts the roulette.
        /// </summary>
        private void SetupScreen() {
            _view.UserGuidText.text = Registry.UserGuid.ToString()+" "+DateTime.Now.ToShortDateString();
            
            if (_prize != null) {
                var archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");                
                var mailOfficeDocument = Singleton<DocumentService>.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

			    // The retry price label always shows the premium cost, whatever the reward type.
			    _view.RetryValueText.text = mailOfficeDocument.PremiumCost.GetCurrencyFormat();
                _bShowOnlyPlaceButton = false;
                // This switch sets the share and retry buttons by reward type; the chain below
                // sets Claim or Place by prize contents.
                switch (_rewardType){
                    case RewardType.Premium:
                        _bShowShareButton = true;
                        _view.ShareButton.GameObject.SetActive(true);
                        _view.RetryPremiumButton.GameObject.SetActive(true);
                        _view.RetryFreemiumButton.GameObject.SetActive(false);
                        break;
                    case RewardType.RescueTeam:
                        _bShowShareButton = false;
                        _view.ShareButton.GameObject.SetActive(false);
                        _view.RetryPremiumButton.GameObject.SetActive(false);
                        _view.RetryFreemiumButton.GameObject.SetActive(false);
                        _bShowOnlyPlaceButton = true;
                        break;
                    // Daily and Freemium land here: a freemium retry only, with no share.
                    default:
                        _bShowShareButton = false;
                        _view.ShareButton.GameObject.SetActive(false);
                        _view.RetryPremiumButton.GameObject.SetActive(false);
                        _view.RetryFreemiumButton.GameObject.SetActive(true);
                        break;
                }


                // Checked in order (coins, food, building, animal), so a prize with coins always
                // gets Claim, even if it also carries an element.
                if (_prize.Coins>0){
                    _view.ClaimButton.gameObject.SetActive(true);
                    _view.PlaceButton.gameObject.SetActive(false);
                    _bShowPlaceButton = false;
                } else if (_prize.Food>0){
                    _view.ClaimButton.gameObject.SetActive(true);
                    _view.PlaceButton.gameObject.SetActive(false);
                    _bShowPlaceButton = false;
                } else if (_prize.BuildingRewarded!=null) {
                    _view.ClaimButton.gameObject.SetActive(false);
                    _view.PlaceButton.gameObject.SetActive(true);
                    _bShowPlaceButton = true;
                } else if (_prize.AnimalRewarded != null) {
                    // An analytics event is sent only for these two animal ids.
                    if (_prize.AnimalId == "Vakypandy" || _prize.AnimalId == "Trotoman")
                    {
                        Singleton<AppStatsManager>.Instance.NewEvent("Mail", "Animal", _prize.AnimalId, null);
                    }

                    bool habitatExists = false;
                    bool fullHabitat = false;
                    // The habitat is looked up on the board by the animal archetype's HabitatID;
                    // the as-cast yields null when no HabitatBehaviour comes back.
                    var habitatBehaviour = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId((_prize.AnimalRewarded.Archetype as AnimalArchetype).HabitatID) as HabitatBehaviour;
                    habitatExists = habitatBehaviour != null;
                    if (habitatExists){
                        // A habitat counts as full at exactly MaxAnimalsPerHabitat (4) animal ids.
                        fullHabitat = (habitatBehaviour.BuildingInstance as HabitatInstance).ListAnimalIdsCount == GameConstants.MaxAnimalsPerHabitat;
                    }
                    // Place is offered when the habitat is missing or has room; only a full
                    // existing habitat falls back to Claim.
                    if((habitatExists && !fullHabitat) || !habitatExists) { // Mostrar retry i place
                        _view.ClaimButton.gameObject.SetActive(false);
                        _view.PlaceButton.gameObject.SetActive(true);
                        _bShowPlaceButton = true;
                    }
                    else { // mostrar retry i claim
                        _view.ClaimButton.gameObject.SetActive(true);
                        _view.PlaceButton.gameObject.SetActive(false);
                        _bShowPlaceButton = false;
                    }
                    Dictionary<int, AnimalArchetype> listAnimalsToShow = new Dictionary<int, AnimalArchetype>();
                    listAnimalsToShow.Add(1, archetypeDB.GetAnimalArchetype(_prize.AnimalRewarded.ArchetypeID));
                }

                // Shows the share bonus with a leading plus sign; the same global param is granted
                // in ConfirmFacebookPostDelegate.
                _view.ShareRewardValueText.text = "+"+ Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrSharePremiumReward);
			
			    // Premium and rescue-team rewards build the roulette from the animal archetype, so
			    // those prizes need AnimalRewarded set; other types build it from the whole prize.
			    switch (_rewardType) {
				    case RewardType.Premium :
				    case RewardType.RescueTeam :
                        _view.Roulette.SetupPremiumRewards(_prize.AnimalRewarded.Archetype as AnimalArchetype);
					    break;
				    default :
						_view.Roulette.SetupFreeRewards(_prize);
					    break;
			    }                
                _view.Roulette.StartAnimation();
                // OnRouletteFinished is what lets Update reveal the buttons; OnNewCenterReward
                // keeps the reward label in step with the centred item.
                _view.Roulette.OnNewCenterReward = OnNewCenterReward;
                _view.Roulette.OnRouletteFinished = OnRouletteFinished;
            }
        }

        /// <summary>
        /// The roulette passes the index of the item now centred, which indexes
        /// Roulette.RewardsTexts.
        /// </summary>
        private void OnNewCenterReward(int reward) {
            _view.RewardText.text = _view.Roulette.RewardsTexts[reward];
        }

        private void OnRouletteFinished() {
            _showButtons = true;
        }
    }
}
