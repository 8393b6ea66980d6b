/*
 * Runs the mission detail popup for one mission instance, whose ID is set through
 * SetMissionInstanceID before the screen opens or together with a redraw. On activation it reads
 * the user's level, blocks the board camera and builds the view. An active mission shows its
 * description, objectives and skip buttons; a mission waiting for its reward shows accomplished
 * text and glow rays, with no exit button. A skip click looks up the objective tied to that
 * button, checks premium coins against the archetype's skip cost and queues a SkipTimeTask. When
 * that task ends, the coins are deducted, the objective is marked skipped and the mission manager
 * refreshes, after which the screen closes or redraws.
 */
using System;
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using Game.Network;
using Game.Tasks;

namespace Game.Screens
{
    public class ScreenControllerMissions : ScreenController
    {
        private ScreenViewMissions _view;
        private MissionManager _missionManager;

        /// <summary>
        /// Overwritten with the user's level from the GameUser document on every activation.
        /// </summary>
        private int _currentLevel = 2;

        /// <summary>
        /// Guid.Empty means no mission is selected, and SetupScreen then leaves the view as it is.
        /// CloseScreen resets the ID to this value.
        /// </summary>
        private Guid _missionInstanceID = Guid.Empty;

        /// <summary>
        /// Maps each skip button to the ID of the objective it would skip. ShowMissionObjectives
        /// rebuilds it on every redraw and adds entries only for unfulfilled objectives, so clicks
        /// on buttons with no entry do nothing.
        /// </summary>
        private Dictionary<IControlInput, Guid> _SkipButtonsObjectives = new Dictionary<IControlInput, Guid>();

        #region ScreenController

        public ScreenControllerMissions()
        {
            
        }

        public override string SceneName
        {
            get { return "Scr_Missions"; }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.Default; }
        }

        public override string AudioName
        {
            get { return "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav"; }
        }

        public override bool AudioOverrides
        {
            get { return false; }
        }

        public override string WorldCameraName
        {
            get { return string.Empty; }
        }
        
        /// <summary>
        /// Looks the live instance up through the ScreenManager, so other screens can reach this
        /// controller without holding a reference.
        /// </summary>
        public static ScreenControllerMissions Controller
        {
            get { return ScreenManager.Instance.GetScreen<ScreenControllerMissions>(); }
        }

        public Guid MissionInstanceID
        {
            get { return _missionInstanceID; }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // The cast yields null if the view is of another type, and OnFocus and the Show
            // methods would then fail on their first access to _view.
            _view = View as ScreenViewMissions;
            
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);
   
            if (bEnable)
            {
                // Removing before adding keeps one handler per button however often focus is
                // regained, so each click fires the callback once.
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

                foreach (var objSkipButton in _view.ObjectiveSkipButtons)
                {
                    objSkipButton.OnInputClickEvent -= OnSkipButtonClickCallback;
                    objSkipButton.OnInputClickEvent += OnSkipButtonClickCallback;
                }
            }
            else
            {
                // Only the exit handler is detached on losing focus; the skip handlers stay
                // attached, and the remove-then-add on refocus still leaves one per button.
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
           }
        }
        
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            _currentLevel = DocumentService.Instance.GetDocument<GameUser>("GameUser").Level;
            // The camera stays in Block while the popup is active and is set back to Normal in
            // OnScreenDeactivate.
            BoardBehaviour.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Block);
            SetupScreen();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            BoardBehaviour.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);
        }

        #endregion ScreenController

        /// <summary>
        /// With updateScreen false the new ID is only stored and is shown at the next activation;
        /// true redraws the open screen at once.
        /// </summary>
        public void SetMissionInstanceID(Guid id, bool updateScreen = false)
        {
            _missionInstanceID = id;
            if (updateScreen)
            {
                SetupScreen();
            }
            
        }

        public void CloseScreen()
        {
            // Clearing the ID first means a later open without a new ID shows nothing instead of
            // the previous mission.
            _missionInstanceID = Guid.Empty;

            ScreenManager.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null, 0f);
            // Both HUD mission panels are hidden as well as the popup channel being closed.
            ScreenControllerMapHUD.Controller.ShowPanelMissions(false, string.Empty);
            ScreenControllerMapHUD.Controller.ShowPanelDailyMissions(false, string.Empty);
        }
        
        #region Callbacks

        private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks that arrive while screens are changing or loading are ignored, so the popup
            // is not closed in the middle of a transition.
            if (ScreenManager.Instance.IsInTransitionOrLoadingState()) return;

            CloseScreen();
        }

        private void OnClaimButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            var mission = BoardBehaviour.Instance.MissionManager.GetMission(_missionInstanceID);
            
            // The server loading overlay shown below stays up until
            // OnMissionCompletedTaskEndedCallback hides it.
            var missionCompletedTask = new MissionCompletedTask (mission, mission.Archetype as MissionArchetype, 0, false);
            missionCompletedTask.OnTaskEnded += OnMissionCompletedTaskEndedCallback;
            TaskManager.Instance.AddTask(missionCompletedTask);
            ScreenControllerServerLoading.Show();
        }
        
        private void OnMissionCompletedTaskEndedCallback(TaskResult result)
        {
            ScreenControllerServerLoading.Hide();
            
            var missionTaskResult = result as MissionCompletedTaskResult;
            if (missionTaskResult.IsOK)
            {
                
            }
            // The screen closes whatever the task result was; the IsOK branch does nothing.
            CloseScreen();
        }
        
        private void OnSkipButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            var missionInstance = BoardBehaviour.Instance.MissionManager.GetActiveMission(_missionInstanceID);
            if (missionInstance != null)
            {
                var ma = BoardBehaviour.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];

                Guid objectiveID;
                // Buttons with no entry are ignored; only unfulfilled objectives are mapped.
                if (_SkipButtonsObjectives.TryGetValue(controlInput, out objectiveID))
                {
                    var objective = missionInstance.GetObjective(objectiveID);
                    var gameUser = DocumentService.Instance.GetDocument<GameUser>("GameUser");
                    // For example, with 40 premium coins and a skip cost of 50 the no-resources
                    // screen opens; with 60 the task is queued. Coins are not taken here, only
                    // after the server answers.
                    if (gameUser.Currency.PremiumCoins >= ma.SkipCost)
                    {
                        ScreenControllerServerLoading.Show();            
                        var skipTimeTask = new SkipTimeTask(objective, ma.Id, NetworkConstantsZoo.eSkipTimeParam.SkipMissionObjective, ma.SkipCost);
                        skipTimeTask.OnTaskEnded += OnSkipTimeTaskTaskEndedCallback;
                        TaskManager.Instance.AddTask(skipTimeTask);                      
                    }
                    else
                    {
                        ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
                    }
                }
            }
        }

        private void OnSkipTimeTaskTaskEndedCallback(TaskResult result)
        {
            // The cast yields null if the result is of another type; the later null check on it
            // comes after its string field has already been read.
            var skipTimeTaskResult = result as SkipTimeTaskResult;
            var missionInstance = BoardBehaviour.Instance.MissionManager.GetActiveMission(_missionInstanceID);
            ScreenControllerServerLoading.Hide();
            // The server returns the skipped objective's ID as a string; it is parsed and matched
            // back against the current active mission.
            Guid insatnceId = Guid.Empty;
            if (GuidEx.TryParse(skipTimeTaskResult.StrInstanceGuid, out insatnceId) && missionInstance != null)
            {
                var condition = missionInstance.GetObjective(insatnceId);
                if (condition != null && skipTimeTaskResult != null && skipTimeTaskResult.IsOK)
                {
                    var gameUser = DocumentService.Instance.GetDocument<GameUser>("GameUser");
                    // The amount deducted is the cost reported by the server result, not the
                    // archetype's SkipCost checked before sending.
                    gameUser.Currency.PremiumCoins -= skipTimeTaskResult.SkipTimeCost;
                    condition.Skipped = true;
                    // Subscribing before UpdateMissions ensures the refresh notification reaches
                    // this screen; the handler unsubscribes itself, so it runs once per skip.
                    BoardBehaviour.Instance.MissionManager.OnMissionsUpdated += OnMissionManagerOnMissionsUpdated;
                    BoardBehaviour.Instance.MissionManager.UpdateMissions(false);
                }
            }
        }

        private void OnMissionManagerOnMissionsUpdated()
        {
            // Detaching first makes this a one-shot handler tied to a single skip.
            BoardBehaviour.Instance.MissionManager.OnMissionsUpdated -= OnMissionManagerOnMissionsUpdated;

            var missionInstance = BoardBehaviour.Instance.MissionManager.GetActiveMission(_missionInstanceID);
            if (missionInstance == null)
            {
                 // After the update a completed mission can move from active to pending reward, so
                 // that list is tried next.
                 missionInstance = BoardBehaviour.Instance.MissionManager.GetPendingRewardMission(_missionInstanceID);                
            }

            if (missionInstance != null)
            {
                // With every objective now satisfied the popup closes; otherwise it redraws to
                // show the skipped objective as done.
                if (missionInstance.CheckObjectives())
                {
                    CloseScreen();
                }
                else
                {
                    SetupScreen();
                }
            }
        }
        
        
        #endregion Callbacks

        private void SetupScreen()
        {
            // Stored for ShowActiveMission, which calls CleanDirty on it after drawing.
            _missionManager = DocumentService.Instance.GetDocument<MissionManager>("MissionManager");
            if (_missionInstanceID != Guid.Empty)
            {
                var missionInstance = BoardBehaviour.Instance.MissionManager.GetActiveMission(_missionInstanceID);
                if (missionInstance != null)
                {
                    ShowActiveMission(missionInstance);
                }
                else
                {
                    missionInstance = BoardBehaviour.Instance.MissionManager.GetPendingRewardMission(_missionInstanceID);
                   
                    if (missionInstance != null)
                    {
                        ShowPendingRewardMissionMission (missionInstance);
                    }
                }
            }

            // Only active missions are marked as viewed; a mission waiting for its reward is not.
            var missionAux = BoardBehaviour.Instance.MissionManager.GetActiveMission(_missionInstanceID);
            if (missionAux != null)
            {
                BoardBehaviour.Instance.MissionManager.MissionViewed(missionAux);
            }
        }
        
        private void ShowActiveMission(MissionInstance missionInstance)
        {
            var missionArchetype = BoardBehaviour.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];

            ShowBasicInfo(missionInstance, missionArchetype);
            
            
            _view.MissionText.text = LocalizeManager.Instance.GetText(missionArchetype.MissionDescription);
            
            _view.ExitButton.gameObject.SetActive(true);
            
            
            _view.MissionHeader.SetActive(true);
            var rectTransform = _view.PanelBackground.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Active missions use a 700-unit panel height, keeping the current width; the
                // pending-reward layout uses 800.
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 700);
            }
            _view.GlowRays.SetActive(false);

            // Runs after the view is filled, so the manager's dirty state is cleared once the
            // mission has been shown.
            _missionManager.CleanDirty();
        }
        
        private void ShowPendingRewardMissionMission(MissionInstance missionInstance)
        {
            var missionArchetype = BoardBehaviour.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];

            ShowBasicInfo(missionInstance, missionArchetype);

            _view.MissionText.text = LocalizeManager.Instance.GetText(missionArchetype.MissionAccomplishedText);
            // The exit button is hidden for a pending reward, so the exit callback cannot close
            // this layout.
            _view.ExitButton.gameObject.SetActive(false);
            _view.MissionHeader.SetActive(false);
            var rectTransform = _view.PanelBackground.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 800);
            }
            _view.GlowRays.SetActive(true);

        }

        private void ShowBasicInfo(MissionInstance missionInstance, MissionArchetype missionArchetype)
        {
            ShowMissionObjectives(missionInstance);

            _view.MissionTitle.text = LocalizeManager.Instance.GetText(missionArchetype.Name);
            
            // Each reward row appears only for a positive value, and the value is truncated to int
            // before formatting, so a food reward of 1500.7 is shown as 1500 with the 'M' format.
            if (missionArchetype.MissionReward.Food > 0f)
            {
                _view.MissionRewardFoodObject.SetActive(true);
                _view.MissionRewardFood.text = ((int)missionArchetype.MissionReward.Food).GetCurrencyFormat('M');
            }
            else
            {
                _view.MissionRewardFoodObject.SetActive(false);
            }
            
            if (missionArchetype.MissionReward.Coins > 0f)
            {
                _view.MissionRewardCoinsObject.SetActive(true);
                _view.MissionRewardCoins.text = ((int)missionArchetype.MissionReward.Coins).GetCurrencyFormat('M');
            }
            else
            {
                _view.MissionRewardCoinsObject.SetActive(false);
            }
            
            if (missionArchetype.MissionReward.PremiumCoins > 0f)
            {
                _view.MissionRewardPremiumObject.SetActive(true);
                _view.MissionRewardPremium.text = ((int)missionArchetype.MissionReward.PremiumCoins).GetCurrencyFormat('M');
            }
            else
            {
                _view.MissionRewardPremiumObject.SetActive(false);
            }
            
            if (missionArchetype.MissionReward.Experience > 0f)
            {
                _view.MissionRewardXpObject.SetActive(true);
                _view.MissionRewardXp.text = ((int)missionArchetype.MissionReward.Experience).GetCurrencyFormat('M');
            }
            else
            {
                _view.MissionRewardXpObject.SetActive(false);
            }
        }

        private void ShowMissionObjectives(MissionInstance missionInstance)
        {
            _SkipButtonsObjectives.Clear();
            
            // The view has three objective slots, 0 to 2; objectives past the third are not shown
            // and slots with no objective are hidden.
            for (var i = 0; i <= 2; i++)
            {
                Condition objective = null;
                if (i < missionInstance.Objectives.Count)
                {
                    objective = missionInstance.Objectives[i];
                }

                if (objective != null)
                {
                    _view.Objectives[i].SetActive(true);
                    
                    var objectiveFulfilled = objective.CheckCondition();

                    // A fulfilled objective shows its tick, hides the skip button and gets no map
                    // entry.
                    if (objectiveFulfilled)
                    {
                        _view.ObjectiveSkipButtons[i].gameObject.SetActive(false);
                        _view.ObjectiveTicks[i].SetActive(true);
                    }
                    else
                    {
                        var ma = BoardBehaviour.Instance.MissionManager.ArchetypeDB.Missions[missionInstance.ArchetypeID];
                        // A non-skippable objective has its button hidden, yet it is still mapped
                        // and its cost text is still set.
                        _view.ObjectiveSkipButtons[i].gameObject.SetActive(objective.Skippable);
                        _view.ObjectiveTicks[i].SetActive(false);
                        
                        // Dictionary.Add throws on a repeated key; the Clear at the start of this
                        // method stops entries from an earlier redraw from clashing.
                        _SkipButtonsObjectives.Add(_view.ObjectiveSkipButtons[i], objective.Id);
                        _view.ObjectiveSkipButtonTexts[i].text = ma.SkipCost.GetCurrencyFormat('M');
                    }
                    
                    // The objective text is written for fulfilled and unfulfilled objectives
                    // alike.
                    _view.ObjectiveTexts[i].text = objective.Print();
                }
                else
                {
                    _view.Objectives[i].SetActive(false);
                }
            }
        }
    }
}
