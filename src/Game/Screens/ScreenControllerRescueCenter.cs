/*
 * Runs the rescue-center screen, where the player picks a mission, starts it, finishes it with
 * tickets or claims it when done, and buys fuel. Each activation queues a server task to refresh
 * the rescue team, builds one grid row per mission in the archetype database, marks the row of the
 * running mission as active and wires every row's buttons. Update then refreshes that row's timer
 * and the ticket label every frame. Starting, finishing and buying fuel each show the
 * server-loading overlay, queue a task, and hide the overlay in the task's end callback before
 * updating the view. _rescueMission and _rescueMissionIndex are set in SetupScreen and
 * StartMission and cleared only after a successful completion.
 */
using Framework.GUI;
using UnityEngine;
using Game.Docs.Shared;
using Framework.GUI.Controller;
using Game.Tasks;
using Framework.Utils.Tasks;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Strings;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Localize;
using System;
using Framework.Audio;

namespace Game.Screens
{
	/// <summary>
	/// Screen controller whose rows share one running mission: every claim and complete button acts
	/// on _rescueMission, not on the row that was clicked.
	/// </summary>
	public class ScreenControllerRescueCenter : ScreenController
	{

        /// <summary>
        /// Mission currently running on the board, or null when there is none. At most one mission
        /// runs at a time, because StartMission returns early while this is set.
        /// </summary>
        private RescueMissionInstance _rescueMission;
        /// <summary>
        /// Index into _view.RescueViews of the row showing _rescueMission; it only has meaning
        /// while _rescueMission is non-null, and -1 marks no active row after completion.
        /// </summary>
        private int _rescueMissionIndex;

        private ScreenViewRescueCenter _view;
        /// <summary>
        /// Rounded ticket count last written to the label, kept so the label text is rebuilt only
        /// when that count changes.
        /// </summary>
        private int _lastTickets;


        public ScreenControllerRescueCenter() : base()
        {
            // constructor
        }

        public override string SceneName
        {
            get
            {
                return "Scr_RescueCenter";
            }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return ScreenManager.PersistenceHint.UnloadAlways;
            }
        }

        public override string AudioName
        {
            get
            {
                return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
            }
        }

        public override bool AudioOverrides
        {
            get
            {
                return false;
            }
        }

        public override string WorldCameraName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Looks the screen up through the ScreenManager on each access rather than holding it in a
        /// field.
        /// </summary>
        public static ScreenControllerRescueCenter Controller
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerRescueCenter>();
            }
        }

        #region ScreenController METHODS

        /// <summary>
        /// Does nothing until OnScreenLoaded has cached the view.
        /// </summary>
        public override void Update()
        {
            if (_view == null)
                return;

            // update timer for each mission
            if (_rescueMission != null)
            {
                // Passes both the remaining time and the full duration to the active row each
                // frame so its timer can count down; this relies on _rescueMissionIndex pointing
                // at the row chosen in SetupScreen or StartMission.
                _view.RescueViews[_rescueMissionIndex].SetTimerActive(_rescueMission.GetTimeRemainingToComplete(), 
                                                                    _rescueMission.GetDurationInSeconds());
            }

            // update premium currency value
            int curTickets = Mathf.RoundToInt(Singleton<BoardBehaviour>.Instance.User.PremiumCoins);
            
            // PremiumCoins is rounded to an int before the comparison, so for example a change
            // from 12.2 to 12.3 keeps 12 and leaves the label untouched.
            if (_lastTickets != curTickets)
            {
                _lastTickets = curTickets;
                _view.TicketsValueText.text = StringEx.GetCurrencyFormat(curTickets, 'M');
            }

            // The base update runs after this screen's own refresh.
            base.Update();
        }

        /// <summary>
        /// Caches the view with an as-cast. A view of another type leaves _view null, and Update
        /// then skips its work.
        /// </summary>
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            
            _view = this.View as ScreenViewRescueCenter;
        }

        /// <summary>
        /// Removing each handler before adding it keeps it subscribed exactly once however often
        /// focus is regained. On losing focus all three are removed, so these buttons act only
        /// while the screen has focus.
        /// </summary>
        public override void OnFocus(bool bEnable)
        {
            // Required to call parent
            base.OnFocus(bEnable);

            if (bEnable)
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

                _view.FuelButton.OnInputClickEvent -= OnFuelButtonClickCallback;
                _view.FuelButton.OnInputClickEvent += OnFuelButtonClickCallback;

                _view.TicketsButton.OnInputClickEvent -= OnTicketButtonClickCallback;
                _view.TicketsButton.OnInputClickEvent += OnTicketButtonClickCallback;
            }
            else
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.FuelButton.OnInputClickEvent -= OnFuelButtonClickCallback;
                _view.TicketsButton.OnInputClickEvent -= OnTicketButtonClickCallback;
            }
        }

        /// <summary>
        /// Each activation rebuilds the whole screen through SetupScreen, including a fresh server
        /// refresh of the rescue team.
        /// </summary>
        public override void OnScreenActivate()
        {
        	base.OnScreenActivate();
            SetupScreen();
        }
        
        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }
        
        #endregion

        #region VIEW CALLBACKS

        /// <summary>
        /// Ignored while the screen manager is in a transition or loading; otherwise closes the top
        /// screen of the MENUS channel.
        /// </summary>
        private void OnExitButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0.0f);
        }

        private void OnFuelButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // k_maxFuel is the fuel capacity used throughout this screen; the purchase popup only opens
            // when the tank is not full.
            if(Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel < RescueTeamInstance.k_maxFuel)
                ShowFuelPopup();
        }

        /// <summary>
        /// Skipped during transitions. The cost worked out here is display text only; BuyFuel works
        /// it out again from the fuel at the moment the player confirms.
        /// </summary>
        private void ShowFuelPopup()
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                ScreenControllerPopupGeneric popUpScr = ScreenControllerPopupGeneric.GetGlobal();

                // The cost is k_ticketsPerBarrel (5) tickets per missing unit of fuel. For example, with 2 fuel left, 4
                // units are missing and the refill costs 20 tickets.
                int missingFuel = RescueTeamInstance.k_maxFuel - Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel;
                int ticketsCost = missingFuel * RescueTeamInstance.k_ticketsPerBarrel;
                // BuyFuel is passed as the confirm action, and the cost goes into the popup as a
                // string.
                popUpScr.ConfigurePaymentPop("_RESCUETEAM_FUEL_BUY",
                                                "_WAIT",
                                                ticketsCost.ToString(),
                                                false,
                                                null,
                                                BuyFuel,
                                                null,
                                                ScreenViewPopupGeneric.CharacterType.None);
                popUpScr.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
        }

        /// <summary>
        /// Opens the in-app purchase screen for premium coins unless a transition or load is
        /// running.
        /// </summary>
        private void OnTicketButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            
            ScreenControllerIAP.Show(eCurrencyType.premiumCoins);
        }

        #endregion

        #region TASK CALLBACKS

        /// <summary>
        /// End callback of the UpdateRescueTeamTask queued in SetupScreen. It hides the overlay
        /// first on every path. A result that is not an UpdadateRescueTeamResponse, null included,
        /// shows "???" as the fuel. Otherwise the label reads fuel over capacity; for example, fuel
        /// 3 shows "3/" followed by k_maxFuel. The _view checks keep a callback that ends without a
        /// view from touching it.
        /// </summary>
        private void OnUpdateRescueTeamTaskEndedCallback(TaskResult result)
        {
            ScreenControllerServerLoading.Hide();

            UpdadateRescueTeamResponse response = result as UpdadateRescueTeamResponse;
            if (response == null)
            {
                if (_view != null)
                {
                    _view.FuelValueText.text = "???";
                }
                return;
            }

            if (_view != null)
            {
                _view.FuelValueText.text = response.fuel + "/" + RescueTeamInstance.k_maxFuel;
            }
        }

        /// <summary>
        /// Finishes the running mission early for tickets, after a confirmation popup, or sends the
        /// player to the not-enough-resources screen.
        /// </summary>
        private void OnCompleteMissionButtonCallback()
        {
            if (_rescueMission != null)
            {
                // Remaining time is truncated to whole seconds before it is turned into a ticket
                // cost; for example, 90.8 s becomes 90.
                int seconds = (int)_rescueMission.GetTimeRemainingToComplete().TotalSeconds;
                int tickets = (int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(seconds);

                // The cost is captured in the accept lambda at this moment, and CompleteMission
                // checks it against the balance again when it runs.
                if (tickets <= Singleton<BoardBehaviour>.Instance.User.PremiumCoins)
                {
                    ScreenControllerPopupGeneric popUpScr = ScreenControllerPopupGeneric.GetGlobal();

                    popUpScr.Configure2Buttons(string.Format(Singleton<LocalizeManager>.Instance.GetText("_RESCUETEAM_COMPLETE_BUY"), tickets),
                                                Singleton<LocalizeManager>.Instance.GetText("_CANCEL"),
                                                Singleton<LocalizeManager>.Instance.GetText("_ACCEPT"),
                                                false,
                                                null,
                                                () => { CompleteMission(tickets); },
                                                null,
                                                ScreenViewPopupGeneric.CharacterType.None);

                    popUpScr.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
                else
                {
                    // Shown when the balance is below the cost, instead of the confirmation popup.
                    ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
                }
            }
        }

        /// <summary>
        /// Claims a finished mission with the default cost of 0 tickets.
        /// </summary>
        private void OnClaimMissionRewardButtonCallback()
        {
            if (_rescueMission != null)
            {
                CompleteMission();
            }
        }
        
        /// <summary>
        /// Handler for a row's mission button, bound to that row's key. With no mission running it
        /// opens the start popup if fuel covers the mission's FuelCost, and the fuel purchase popup
        /// otherwise. If another mission is running it shows the blocked notice. Clicking the
        /// running mission's own row does nothing.
        /// </summary>
        private void OnMissionPopUpButtonCallback(string missionID)
        {
            if (_rescueMission == null)
            {
                ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
                int fuel = Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel;

                // For example, fuel 2 against a FuelCost of 3 fails this test and opens the fuel
                // popup.
                if (fuel >= archDB.RescueMissions[missionID].FuelCost)
                {
                    ScreenControllerRescueTeamPopUp rescueTeamPopUp = Singleton<ScreenManager>
                                                                    .Instance.LoadOrGetScreen<ScreenControllerRescueTeamPopUp>(false);

                    // Mission info and the accept action are set before ShowScreen, because the
                    // popup reads mission when it activates.
                    rescueTeamPopUp.SetMissionInfo(archDB.RescueMissions[missionID]);

                    rescueTeamPopUp.SetAcceptDelegate(() => 
                    {
                        StartMission(missionID);
                    });

                    // Pushed onto the POPUPMESSAGES channel.
                    Singleton<ScreenManager>.Instance.ShowScreen(rescueTeamPopUp,
                                                                 new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES,
                                                                                                  0.0f,
                                                                                                  0.0f,
                                                                                                  false,
                                                                                                  ScreenManager.ShowMode.Push,
                                                                                                  0.0f,
                                                                                                  null,
                                                                                                  null));
                }
                else
                {
                    ShowFuelPopup();
                }
            }
            else if (_rescueMission.ArchetypeID != missionID)
            {
                // A second mission cannot start while one is running, so the player is only told
                // so.
                ScreenControllerPopupGeneric popUpScr = ScreenControllerPopupGeneric.GetGlobal();

                popUpScr.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_RESCUETEAM_MISSION_BLOCKED"), 
                                               Singleton<LocalizeManager>.Instance.GetText("_ACCEPT"),
                                               ScreenViewPopupGeneric.CharacterType.None);
                popUpScr.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Rebuilds the screen from the archetype database and the board state. The rescue-team
        /// refresh is queued first; its callback fills in the fuel label later, while the grid is
        /// built at once.
        /// </summary>
        private void SetupScreen()
        {
            ScreenControllerServerLoading.Show();
            UpdateRescueTeamTask updateRescueTeamTask = new UpdateRescueTeamTask();
            updateRescueTeamTask.OnTaskEnded += OnUpdateRescueTeamTaskEndedCallback;
            Singleton<TaskManager>.Instance.AddTask(updateRescueTeamTask);

            ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
             
            // Asks the view for one grid row per mission archetype; the loop below relies on
            // RescueViews then holding at least that many rows.
            _view.PopulateGrid(archDB.RescueMissions.Count, "main", "Assets/Game/Prefabs/Main/MissionRescueCenterPrefab.prefab", this.gameObject);

            // The running mission is read fresh from the board each time, so the rows always match
            // the board's state at activation.
            _rescueMission = Singleton<BoardBehaviour>.Instance.ZooBoard.CurrentRescueMission;

            // Row i is paired with the i-th key in the enumeration order of RescueMissions.Keys,
            // so the rows follow that order.
            int i = 0;
            foreach (string key in archDB.RescueMissions.Keys)
            {
                int fuel = archDB.RescueMissions[key].FuelCost;
                RescueMissionReward reward = archDB.RescueMissions[key].GetReward();
                string title = archDB.RescueMissions[key].Name;
                int time = archDB.RescueMissions[key].Duration;
                string spriteName = archDB.RescueMissions[key].AssetName;
                Sprite mainSprite = ResourceManager.GetSprite(archDB.RescueMissions[key]);

                // Every row except the running mission's gets the idle setup. The running row also
                // receives remaining time, end date and completion state, and its index is
                // recorded for Update.
                if (_rescueMission == null || _rescueMission.ArchetypeID != key)
                {
                    _view.RescueViews[i].SetupRescueMission(key, title, reward, fuel, time, mainSprite, archDB, false);
                }
                else
                {
                    _view.RescueViews[i].SetupActiveRescueMission(key,
												                   _rescueMission.GetTimeRemainingToComplete(),
                                                                   _rescueMission.DateEnd,
                                                                   _rescueMission.IsComplete(),
                                                                   title, 
                                                                   reward, 
                                                                   fuel, 
                                                                   time, 
                                                                   mainSprite, 
                                                                   archDB );

                    _rescueMissionIndex = i;
                }
                
                // Old listeners are cleared first, so repeated activations never stack callbacks
                // on the same button and make one click fire several times.
                _view.RescueViews[i].ClaimButton.onClick.RemoveAllListeners();
                _view.RescueViews[i].MissionCompleteButton.onClick.RemoveAllListeners();
                _view.RescueViews[i].MissionPopUpButton.onClick.RemoveAllListeners();

                _view.RescueViews[i].ClaimButton.onClick.AddListener(OnClaimMissionRewardButtonCallback);
                _view.RescueViews[i].MissionCompleteButton.onClick.AddListener(OnCompleteMissionButtonCallback);

                // Goes through AddMissionListener so each row's button reports its own key.
                AddMissionListener(_view.RescueViews[i].MissionPopUpButton, key);
                
                i++;
            }
        }

        /// <summary>
        /// The lambda captures the id parameter, so each button it is added to calls
        /// OnMissionPopUpButtonCallback with the key it was given.
        /// </summary>
        private void AddMissionListener(UnityEngine.UI.Button b, string id)
        {
            b.onClick.AddListener(() =>
            {
                OnMissionPopUpButtonCallback(id);
            });
        }

        /// <summary>
        /// Confirm action of the fuel popup. It works the cost out again from the current fuel. If
        /// the cost exceeds the balance it opens the store instead. If the tank is already full the
        /// cost is 0 and neither branch acts.
        /// </summary>
        private void BuyFuel()
        {
            int missingFuel = RescueTeamInstance.k_maxFuel - Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel;
            int ticketsCost = missingFuel * RescueTeamInstance.k_ticketsPerBarrel;

            if (ticketsCost > Singleton<BoardBehaviour>.Instance.User.PremiumCoins)
            {
                ScreenControllerIAP.Show(Game.Docs.Shared.eCurrencyType.premiumCoins);
            }
            else if (Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel < RescueTeamInstance.k_maxFuel)
            {
                // On success the label is set to capacity over capacity. On failure only the
                // overlay is hidden and the label stays as it was.
                ScreenControllerServerLoading.Show();

                BuyFuelTask buyFuelTask = new BuyFuelTask();
                buyFuelTask.OnTaskEnded += delegate (TaskResult result)
                {
                    ScreenControllerServerLoading.Hide();
                    if (result != null && result.IsOK)
                    {
                        _view.FuelValueText.text = RescueTeamInstance.k_maxFuel + "/" + RescueTeamInstance.k_maxFuel;
                    }
                };
                Singleton<TaskManager>.Instance.AddTask(buyFuelTask);
            }
        }

        /// <summary>
        /// Queues the start request for the mission key chosen in the start popup. The guard keeps
        /// a second mission from starting while one is running.
        /// </summary>
        private void StartMission(string missionArchetypeID)
        {
            if (_rescueMission != null)
                return;

            ScreenControllerServerLoading.Show();

            StartRescueMissionTask task = new StartRescueMissionTask(missionArchetypeID);
            // On success this updates the fuel label from the response, re-reads the running
            // mission from the board and activates the row whose MissionId matches. On failure it
            // only hides the overlay.
            task.OnTaskEnded += delegate (TaskResult result)
            {
                ScreenControllerServerLoading.Hide();

                if (result != null && result.IsOK)
                {
                    StartRescueMissionResponse response = result as StartRescueMissionResponse;

                    _view.FuelValueText.text = response.fuel + "/" + RescueTeamInstance.k_maxFuel;

                    _rescueMission = Singleton<BoardBehaviour>.Instance.ZooBoard.CurrentRescueMission;

                    for (int i = 0; i < _view.RescueViews.Length; i++)
                    {
                        if (missionArchetypeID == _view.RescueViews[i].MissionId)
                        {
                            _rescueMissionIndex = i;
                            _view.RescueViews[i].ActivateMission(true);
                        }
                    }
                }
            };
            Singleton<TaskManager>.Instance.AddTask(task);
        }

        /// <summary>
        /// Finishes the running mission. tickets is 0 for a claim and the quoted cost for an early
        /// finish, and the request is dropped if the balance no longer covers it.
        /// </summary>
        private void CompleteMission(int tickets = 0)
        {
            if (_rescueMission == null)
                return;

            if (tickets > Singleton<BoardBehaviour>.Instance.User.PremiumCoins)
                return;
            
            UnityEngine.Debug.Log("Completing mission for " + tickets + " tickets");

            // Captured before the task because the loop in the callback nulls _rescueMission once
            // it finds the matching row.
            string missionID = _rescueMission.ArchetypeID;
            
            ScreenControllerServerLoading.Show();

            // The ticket amount is sent with the request.
            CompleteRescueMissionTask task = new CompleteRescueMissionTask(tickets);
            task.OnTaskEnded += delegate (TaskResult result)
            {
                ScreenControllerServerLoading.Hide();
                
                if (result != null && result.IsOK)
                {
                    CompleteRescueMissionResult response = result as CompleteRescueMissionResult;
                    
                    // On success every row with the finished mission's key is deactivated, and the
                    // running-mission state is cleared.
                    for (int i = 0; i < _view.RescueViews.Length; i++)
                    {
                        if (missionID == _view.RescueViews[i].MissionId)
                        {
                            _rescueMissionIndex = -1;
                            _rescueMission = null;
                            _view.RescueViews[i].ActivateMission(false);
                        }
                    }

                    // A reward screen opens only when the response carries an animal. It is pushed
                    // onto MENUSPOPUP with an alpha transition.
                    if (response.animalReward != null)
                    {
                        ScreenControllerZooReward rewardScreen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerZooReward>(false);
                        rewardScreen.Prize = new ZooReward()
                        {
                            AnimalId = response.animalReward.ArchetypeID,
                            AnimalRewarded = response.animalReward,
                        };
                        rewardScreen.TypeReward = ScreenControllerZooReward.RewardType.RescueTeam;

                        Singleton<ScreenManager>.Instance.ShowScreen(rewardScreen,
                                                                        new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP,
                                                                                                        0.0f,
                                                                                                        0.0f,
                                                                                                        false,
                                                                                                        ScreenManager.ShowMode.Push,
                                                                                                        ScreenTransitions.AlphaPopupDuration,
                                                                                                        new ScreenTransitionAlpha(),
                                                                                                        null));
                    }
                }
            };
            Singleton<TaskManager>.Instance.AddTask(task);
        }

        #endregion
	}
}
