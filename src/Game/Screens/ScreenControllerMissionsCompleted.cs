/*
 * Drives a popup for one mission, picked by MissionInstanceID, which callers set before the screen
 * activates. On activation SetupScreen looks the ID up first among active missions and then among
 * missions awaiting their reward. It fills the view through ShowActiveMission or
 * ShowPendingRewardMissionMission, and both of those share ShowBasicInfo and
 * ShowMissionObjectives. Claiming queues a MissionCompletedTask and shows a loading overlay until
 * the task's end callback closes the popup. A rewarded ad can grant the reward's coins once more.
 * Closing from here resets the ID to Guid.Empty, after which SetupScreen leaves the view as it is.
 */
using Framework.GUI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.Utils.Tasks;
using Framework.GUI.Controller;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Social;
using Game.Tasks;
using Game.Docs.Shared.Archetypes;
using Framework.Localize;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Strings;
using Framework.Utils;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using static Game.Docs.Shared.ZooStats;


namespace Game.Screens
{
    public class ScreenControllerMissionsCompleted : ScreenController
    {
        public ScreenControllerMissionsCompleted()
            : base()
        {
        }

        /// <summary>
        /// Cached in OnScreenLoaded by casting View; every handler below relies on it being set.
        /// </summary>
        private ScreenViewMissionsCompleted _view = null;
        /// <summary>
        /// Re-read from the DocumentService on each SetupScreen. It is used only for CleanDirty,
        /// while mission lookups go through BoardBehaviour's MissionManager.
        /// </summary>
        private MissionManager _missionManager = null;
        /// <summary>
        /// Guid.Empty means no mission is selected, and SetupScreen then changes nothing in the
        /// view.
        /// </summary>
        private Guid _missionInstanceID = Guid.Empty;
        /// <summary>
        /// Overwritten with the GameUser level on every activation, so the initial value matters
        /// only before the first activation.
        /// </summary>
        private int _currentLevel = 2;

        /// <summary>
        /// Set once a rewarded ad finishes; while true, ShowPendingRewardMissionMission keeps the
        /// duplicate-coins button hidden.
        /// </summary>
        private bool _duplicated_coins = false;

        #region ScreenController implementation

        /// <summary>
        /// Scene name the ScreenManager loads for this screen.
        /// </summary>
        override public string SceneName
        {
            get { return "Scr_MissionsCompleted"; }
        }

        override public ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.Default; }
        }

        override public string AudioName
        {
            // The completion jingle plays once (AudioLoop false) and replaces the current music
            // (AudioOverrides true).
            get { return "Assets/Game/Audio/Music/Zoo_Completar_Mision.wav"; }
        }

        override public bool AudioLoop
        {
            get { return false; }
        }

        override public bool AudioOverrides
        {
            get { return true; }
        }

        override public string WorldCameraName
        {
            get { return string.Empty; }
        }

        public static ScreenControllerMissionsCompleted Controller
        {
            get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerMissionsCompleted>(); }
        }

        public Guid MissionInstanceID
        {
            get { return _missionInstanceID; } 
            set { _missionInstanceID = value; }
        }

        /// <summary>
        /// Casts the loaded view and lets it initialise itself before any focus or activation
        /// handler touches it.
        /// </summary>
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
			
            _view = View as ScreenViewMissionsCompleted;

            // Setup the screen
            _view.SetupScreen();
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Each handler is removed before it is added, so repeated focus gains never subscribe
            // it twice and one click never fires it twice.
            if (bEnable)
            {
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
                _view.ClaimButton.OnInputClickEvent += OnClaimButtonClickCallback;

                _view.DuplicateCoinsButton.OnInputClickEvent -= OnDuplicateCoinsClickCallback;
                _view.DuplicateCoinsButton.OnInputClickEvent += OnDuplicateCoinsClickCallback;
            }
            else
            {
                // Losing focus removes only the claim handler; the duplicate-coins handler stays
                // subscribed.
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Refresh user lvl
            _currentLevel = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser").Level;

            SetupScreen();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }

        #endregion


        #region Handlers 
        /// <summary>
        /// Ignored while the ScreenManager is transitioning or loading, which keeps a second close
        /// from stacking on one in progress. It otherwise forgets the mission and closes the
        /// missions popup channel.
        /// </summary>
        private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Check if already in transition
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            _missionInstanceID = Guid.Empty;

            // Close missions
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMISSIONS, null, 0.0f);
        }

        /// <summary>
        /// Shares the mission when the Facebook proxy exists and is logged in, and reports share
        /// progress to the MissionManager. If the proxy exists but is logged out, it starts a login
        /// instead. With no proxy it does nothing.
        /// </summary>
        void OnShareButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if(FacebookProxy.Instance!=null && FacebookProxy.Instance.IsLoggedIn)
            {
				MissionInstance instance = Singleton<BoardBehaviour>.Instance.MissionManager.GetMission(_missionInstanceID);

                FacebookProxy.Instance.LaunchShareDialog(new FacebookShareParameters(
                    Singleton<LocalizeManager>.Instance.GetText("_HEADER_SHARE_TEXT_MISSION"),
					String.Format(Singleton<LocalizeManager>.Instance.GetText("_SHARE_TEXT_MISSION"), Singleton<LocalizeManager>.Instance.GetText(instance.Archetype.Name)),
                    "http://share.example/mission",
                    "https://cdn.example/Zoo/Facebook/Images/share_mission.jpg"));
				
				//PROGRESS
				Singleton<BoardBehaviour>.Instance.MissionManager.SocialShareProgress ();

            }
            else if(FacebookProxy.Instance!=null)
            {
                FacebookProxy.Instance.LaunchLogin(OnFacebookLoginEvent);
            }
        }
		
		/// <summary>
		/// Input is turned off and the loading overlay is shown before the ad starts, so nothing
		/// else can be clicked while the ad runs. OnAdsFinishedCallback undoes both.
		/// </summary>
		void OnDuplicateCoinsClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(false);

			ScreenControllerServerLoading.Show();
			GameAds.Show(GameAds.Zone.Rewarded, OnAdsFinishedCallback);

		}
		
		/// <summary>
		/// Only a finished ad grants coins. The overlay is hidden and input is restored whether or
		/// not the ad finished.
		/// </summary>
		void OnAdsFinishedCallback(bool finished)
		{

			if(finished) 
			{
				_duplicated_coins = true;

				// The mission is looked up among those awaiting reward, since this button is shown
				// only in the pending-reward state.
				MissionInstance instance = Singleton<BoardBehaviour>.Instance.MissionManager.GetPendingRewardMission(_missionInstanceID);
				MissionArchetype missionArchetype = Singleton<BoardBehaviour>.Instance.MissionManager.ArchetypeDB.Missions[instance.ArchetypeID];

				// Only Coins is filled in. A mission rewarding 500 coins queues a BuyResourcesTask
				// for a Currency with Coins = 500 and leaves food, premium coins and experience at
				// their defaults.
				Currency c = new Currency();
				c.Coins = missionArchetype.MissionReward.Coins;
				BuyResourcesTask task = new BuyResourcesTask(c);	
				Singleton<TaskManager>.Instance.AddTask(task);

				// Hiding the button straight away, together with _duplicated_coins, keeps the ad
				// reward to one grant.
				_view.DuplicateCoinsButton.gameObject.SetActive(false);			
			
			}
			
			ScreenControllerServerLoading.Hide();
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(true);	
		}

        /// <summary>
        /// A successful login links the account through the MissionManager; a failed one is
        /// ignored.
        /// </summary>
        void OnFacebookLoginEvent(bool success, string error)
        {
            if(success)
            {
				Singleton<BoardBehaviour>.Instance.MissionManager.SocialLinkAccount();
            }
        }

        /// <summary>
        /// Subscribes to OnTaskEnded before queuing the task, so the end callback is in place when
        /// the TaskManager runs it. The loading overlay stays up until
        /// OnMissionCompletedTaskEndedCallback hides it.
        /// </summary>
        void OnClaimButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
			MissionInstance missionInstance = Singleton<BoardBehaviour>.Instance.MissionManager.GetMission(_missionInstanceID);

            MissionCompletedTask missionCompletedTask = new MissionCompletedTask(missionInstance, missionInstance.Archetype as MissionArchetype, 0);
            missionCompletedTask.OnTaskEnded+=OnMissionCompletedTaskEndedCallback;

            Singleton<TaskManager>.Instance.AddTask(missionCompletedTask);

            ScreenControllerServerLoading.Show();
			
			// The rate-us popup is offered only while the RateUs stat is still 0, and only when
			// claiming either of the two archetype IDs listed below. It opens on the messages
			// channel without a transition, on top of the claim in progress.
			int rate = Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetGenericStat(ZooStats.eStat.RateUs);
			if(rate==0)
			{
				if(missionInstance.ArchetypeID=="Mission_Campaign_217" || missionInstance.ArchetypeID=="Mission_Campaign_226")
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					popup.ConfigureRateButtons(ScreenViewPopupGeneric.CharacterType.Manager);
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);				
				}
			}
        }

        /// <summary>
        /// The overlay is always hidden. Only a result with IsOK clears the mission and closes the
        /// popup; on failure the popup stays open with the same mission.
        /// </summary>
        void OnMissionCompletedTaskEndedCallback(TaskResult result)
        {
            ScreenControllerServerLoading.Hide();

            MissionCompletedTaskResult taskResult = result as MissionCompletedTaskResult;

            if (taskResult.IsOK)
            {
                // Clean
                _missionInstanceID = Guid.Empty;

                // Close missions
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMISSIONS, null, 0.0f);
            }
        }

        /// <summary>
        /// Handles the end of a time-skip task for one objective. StrInstanceGuid is parsed to find
        /// the objective, and only a successful result for an existing objective charges the
        /// mission's SkipCost in premium coins. For example, a SkipCost of 10 with 50 premium coins
        /// leaves 40. The objective is then marked Skipped and the missions are reloaded.
        /// </summary>
        void OnSkipTimeTaskTaskEndedCallback(TaskResult result)
        {
            // Parse the result
            SkipTimeTaskResult skipResult = result as SkipTimeTaskResult;

            // Parse mission instance
            MissionInstance missionInstance = Singleton<BoardBehaviour>.Instance.MissionManager.GetActiveMission(_missionInstanceID);
            MissionArchetype missionArchetype = Singleton<BoardBehaviour>.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];

            // Parse timer guid
            Guid objectiveId = Guid.Empty;
            if (GuidEx.TryParse(skipResult.StrInstanceGuid, out objectiveId))
            {
                // Parse objective from id
                Condition objective = missionInstance.GetObjective(objectiveId);
                if (objective != null && skipResult != null && skipResult.IsOK)
                {
                    GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
                    user.Currency.PremiumCoins -= missionArchetype.SkipCost;

                    objective.Skipped = true;

                    // Reload missions
                    Singleton<BoardBehaviour>.Instance.MissionManager.OnMissionsUpdated += OnMissionManagerOnMissionsUpdated;
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions();
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so each reload refreshes the screen only once, and then
        /// redraws the current mission.
        /// </summary>
        void OnMissionManagerOnMissionsUpdated()
        {
            Singleton<BoardBehaviour>.Instance.MissionManager.OnMissionsUpdated -= OnMissionManagerOnMissionsUpdated;
            SetupScreen();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Active missions are checked before pending-reward ones. If the ID is in neither list,
        /// the view keeps whatever it showed last.
        /// </summary>
        private void SetupScreen()
        {
            _missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");

            if (_missionInstanceID != Guid.Empty)
            {
                // Active missions
                MissionInstance instance = Singleton<BoardBehaviour>.Instance.MissionManager.GetActiveMission(_missionInstanceID);
                if (instance != null)
                {
                 	ShowActiveMission(instance);
                }
                else
                {
                    // Claimable missions
                    instance = Singleton<BoardBehaviour>.Instance.MissionManager.GetPendingRewardMission(_missionInstanceID);
                    if(instance != null)
                    {
                        ShowPendingRewardMissionMission(instance);
                    }
                }
            }
        }


        /// <summary>
        /// Shows a mission still in progress: its description, with no claim or duplicate button,
        /// no finished header, no character and no glow, on a 700-unit-high panel.
        /// </summary>
        void ShowActiveMission(MissionInstance missionInstance)
        {
            MissionArchetype missionArchetype = Singleton<BoardBehaviour>.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];

            ShowBasicInfo(missionInstance, missionArchetype);
            HideCharacter();

            // Mission missionText
            _view.MissionText.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.MissionDescription);

            _view.ClaimButton.gameObject.SetActive(false);
			_view.DuplicateCoinsButton.gameObject.SetActive(false);
            _view.MissionHeaderFinished.SetActive(false);

            // Only the height changes; the panel's width keeps its current sizeDelta.x.
            RectTransform r = _view.PanelBackground.GetComponent<RectTransform>();
            if (r != null)
            {
                r.sizeDelta = new Vector2(r.sizeDelta.x, 700);
            }

            _view.GlowRays.SetActive(false);
			// Clears the dirty state of the mission document after it has been shown. The
			// pending-reward path does not do this.
			_missionManager.CleanDirty();

        }

        /// <summary>
        /// Shows a mission ready to claim: the archetype's final character, the accomplished text,
        /// the claim button, the finished header and the glow rays, on an 800-unit-high panel.
        /// </summary>
        void ShowPendingRewardMissionMission(MissionInstance missionInstance)
        {
            MissionArchetype missionArchetype = Singleton<BoardBehaviour>.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];

            ShowBasicInfo(missionInstance, missionArchetype);
            ShowCharacter((missionInstance.Archetype as MissionArchetype).FinalCharacterId);

            // Mission missionText
            _view.MissionText.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.MissionAccomplishedText);

            _view.ClaimButton.gameObject.SetActive(true);
			
			// All three conditions must hold for the duplicate button to appear: no ad reward
			// taken yet, a mission that is not daily, and a user at level 3 or above. A level-2
			// user on a non-daily mission sees no button.
			if (!_duplicated_coins && !missionArchetype.IsDaily && Singleton<BoardBehaviour>.Instance.User.Level >= 3) {
				_view.DuplicateCoinsButton.gameObject.SetActive (true);
			}else {
				_view.DuplicateCoinsButton.gameObject.SetActive (false);
			}
			
            _view.MissionHeaderFinished.SetActive(true);

            RectTransform r = _view.PanelBackground.GetComponent<RectTransform>();
            if (r != null)
            {
                r.sizeDelta = new Vector2(r.sizeDelta.x, 800);
            }

            _view.GlowRays.SetActive(true);
        }
		
		/// <summary>
		/// Activates the character stored under characterId and deactivates every other entry, so
		/// exactly one character shows.
		/// </summary>
		void ShowCharacter(string characterId)
		{
            // Show sign and his corresponding character
            GameObject character = _view.Characters[characterId];
            character.SetActive(true);

            foreach (GameObject c in _view.Characters.Values)
            {
                if (c != character)
                    c.SetActive(false);
            }
		}

        /// <summary>
        /// Deactivates every character, used for missions that are not yet finished.
        /// </summary>
        void HideCharacter()
        {
            foreach (GameObject c in _view.Characters.Values)
            {
                c.SetActive(false);
            }
        }
		
        /// <summary>
        /// Sets the objectives and title, then each reward row. A row is shown only when its amount
        /// is above zero; a reward of 0 food hides the food row entirely. Amounts are cast to int
        /// before being formatted with StringEx.GetCurrencyFormat and 'M'.
        /// </summary>
        void ShowBasicInfo(MissionInstance missionInstance, MissionArchetype missionArchetype)
        {
            // Mission objectives
            ShowMissionObjectives(missionInstance);

            // Mission title
            _view.MissionTitle.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.Name);

            // Reward 
            // Food
            if (missionArchetype.MissionReward.Food > 0)
            {
                _view.MissionRewardFoodObject.SetActive(true);
                _view.MissionRewardFood.text = StringEx.GetCurrencyFormat((int)missionArchetype.MissionReward.Food, 'M');
            }
            else
            {
                _view.MissionRewardFoodObject.SetActive(false);
            }

            // GetCoins
            if (missionArchetype.MissionReward.Coins > 0)
            {
                _view.MissionRewardCoinsObject.SetActive(true);
                _view.MissionRewardCoins.text = StringEx.GetCurrencyFormat((int)missionArchetype.MissionReward.Coins, 'M');
            }
            else
            {
                _view.MissionRewardCoinsObject.SetActive(false);
            }

            // GetPremiumCoins
            if (missionArchetype.MissionReward.PremiumCoins > 0)
            {
                _view.MissionRewardPremiumObject.SetActive(true);
                _view.MissionRewardPremium.text = StringEx.GetCurrencyFormat((int)missionArchetype.MissionReward.PremiumCoins, 'M');
            }
            else
            {
                _view.MissionRewardPremiumObject.SetActive(false);
            }

            // XP
            if (missionArchetype.MissionReward.Experience > 0)
            {
                _view.MissionRewardXpObject.SetActive(true);
                _view.MissionRewardXp.text = StringEx.GetCurrencyFormat((int)missionArchetype.MissionReward.Experience, 'M');
            }
            else
            {
                _view.MissionRewardXpObject.SetActive(false);
            }
        }

        /// <summary>
        /// The view has three fixed objective slots, 0 to 2. For a mission with two objectives,
        /// slots 0 and 1 are filled and slot 2 is hidden. Objectives past the third are not shown.
        /// </summary>
        void ShowMissionObjectives(MissionInstance missionInstance)
        {
            for (int index = 0; index <= 2; ++index)
            {
                Condition obejctive = null;
                if (index < missionInstance.Objectives.Count)
                    obejctive = missionInstance.Objectives[index];

                if (obejctive != null)
                {
                    _view.Objectives[index].SetActive(true);

                    // Check if the condition is successfully done
                    bool isOk = obejctive.CheckCondition();
 
					if (isOk)
                    {
                        _view.ObjectiveTicks[index].SetActive(true);
                    }
                    else
                    {
                        MissionArchetype missionArchetype = Singleton<BoardBehaviour>.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];
                        _view.ObjectiveTicks[index].SetActive(false);
                    }

                    // The text is set whether or not the objective is met, so ticked objectives
                    // still show their description.
                    _view.ObjectiveTexts[index].text = obejctive.Print();
                }
                else
                {
                    _view.Objectives[index].SetActive(false);
                }
            }

        }

        #endregion


    }
}
