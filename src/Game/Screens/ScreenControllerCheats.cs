/*
 * A debug cheat screen whose buttons unlock missions, open a load/save screen, delete the player's
 * server data, toggle tutorials and queue a resource purchase. OnScreenLoaded caches the typed
 * view, and every later step depends on that cache. OnFocus attaches all button handlers while the
 * screen has focus and detaches them when it loses focus. OnScreenActivate resets the mission
 * input field to "0". The handlers reach game state through the BoardBehaviour singleton,
 * ScreenManager, NetworkScheduler and TaskManager.
 */
#define PROTOTYPE

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using Framework.Utils.Patterns;

using Framework.Containers;
using Framework.Audio;
using Framework.GUI;
using Framework.GUI.Controller;

using Framework.Network;
using Game.UserPrefs;
using Iso = Game.Board;
using Framework.Utils;
using Framework.Utils.Tasks;
using Game.Tasks;

using Game.Docs.Shared;

using Game.Network;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Game.Screens
{
    public class ScreenControllerCheats : ScreenController
    {
        #region PUBLIC_METHODS

        public ScreenControllerCheats() : base()
        {
        }

        #endregion


        #region OVERRIDE_INTERFACE

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // The as cast yields null if View is not a ScreenViewCheats, and then every handler
            // except OnUpdateNameCallback would throw when it uses _view.
            _view = View as ScreenViewCheats;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable == true)
            {

                // Removing each handler before adding it keeps exactly one subscription per
                // button, even when OnFocus(true) arrives several times in a row.
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

                _view.MissionCheatButton.OnInputClickEvent -= OnMissionCheatButtonClickCallback;
                _view.MissionCheatButton.OnInputClickEvent += OnMissionCheatButtonClickCallback;

                _view.MissionCheatInputField.OnUpdateSelectedEvent -= OnUpdateNameCallback;
                _view.MissionCheatInputField.OnUpdateSelectedEvent += OnUpdateNameCallback;

                _view.LoadSaveButton.OnInputClickEvent -= OnLoadSaveButtonClickCallback;
                _view.LoadSaveButton.OnInputClickEvent += OnLoadSaveButtonClickCallback;

                _view.ResetProfileButton.OnInputClickEvent -= OnResetProfileButtonClick;
                _view.ResetProfileButton.OnInputClickEvent += OnResetProfileButtonClick;

                _view.TutorialOnOffButton.OnInputClickEvent -= OnToggleTutorialsButtonClick;
                _view.TutorialOnOffButton.OnInputClickEvent += OnToggleTutorialsButtonClick;

                _view.LevelUpButton.OnInputClickEvent -= LevelUpButton_OnInputClickEvent;
                _view.LevelUpButton.OnInputClickEvent += LevelUpButton_OnInputClickEvent;

            }
            else
            {
                // All seven handlers are detached here, so clicks reach nothing while another
                // screen holds focus.
                _view.MissionCheatInputField.OnUpdateSelectedEvent -= OnUpdateNameCallback;
                _view.MissionCheatButton.OnInputClickEvent -= OnMissionCheatButtonClickCallback;
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.LoadSaveButton.OnInputClickEvent -= OnLoadSaveButtonClickCallback;
                _view.ResetProfileButton.OnInputClickEvent -= OnResetProfileButtonClick;
                _view.TutorialOnOffButton.OnInputClickEvent -= OnToggleTutorialsButtonClick;
                _view.LevelUpButton.OnInputClickEvent -= LevelUpButton_OnInputClickEvent;

            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            SetupScreen(true);
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }

        public override void Update()
        {
            base.Update();
        }

        #endregion

        #region EVENTS

        private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks during a screen transition or load are ignored, so the close request cannot
            // overlap a screen change already in progress.
            if (ScreenManager.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            ScreenManager.Instance.CloseScreen(ScreenChannels.MENUS);
        }

        private void OnMissionCheatButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            
            InputField inputField = _view.MissionCheatInputField.GetComponent<InputField>();
            try
            {
                // Convert.ToInt16 throws on text that is not an integer or falls outside
                // -32768..32767. For example "5" unlocks with index 5, while "abc" or "40000"
                // throws, the catch swallows it, and no missions are unlocked.
                int missionIndex = System.Convert.ToInt16(inputField.text);
                ZooStats zooStatsMissions = Singleton<BoardBehaviour>.Instance.MissionManager.CheatUnlockMissions(missionIndex);
                // Only the MissionAccomplished stat is named, so this is the single key sent to
                // the server along with the stats that CheatUnlockMissions returns.
                List<ZooStats.eStat> zooStatKeys = new List<ZooStats.eStat>();
                zooStatKeys.Add(ZooStats.eStat.MissionAccomplished);
                Singleton<BoardBehaviour>.Instance.UpdateServerZooStats(zooStatsMissions, zooStatKeys);
            }
            catch (Exception)
            {
            }

            // This runs whether or not the parse succeeded: missions are refreshed and the menu
            // closes in both cases.
            Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
            ScreenManager.Instance.CloseScreen(ScreenChannels.MENUS);
        }

        private void OnLoadSaveButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // LoadOrGetScreen reuses an already loaded instance, and Push mode places it on the
            // MENUS channel above this screen with an alpha transition.
            var screen = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerLoadSaveScene>(false);
            ScreenManager.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
        }

        private void OnResetProfileButtonClick(IControlInput controlInput, PointerEventData eventData)
        {
            // The delete command is queued, and the outcome is handled later in
            // OnDeleteUserResponse.
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandDeleteUserData(), OnDeleteUserResponse, -1);
            // The stored user GUID is cleared at once, before the server answers.
            Registry.UserGuid = System.Guid.Empty;
        }

        private void OnDeleteUserResponse(NetworkMessage message)
        {
            // Any state other than HasResponse makes the scheduler retry.
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int code = message.JSONResponse["Result"].Value<int>();
                // A Result of 0 means the delete succeeded. Any other code leaves every screen as
                // it is.
                if (code == 0)
                {
                    // Every screen is closed and all dynamic objects are destroyed before the
                    // splash screen loads, so nothing from the deleted profile is left in the
                    // scene.
                    ScreenManager.Instance.CloseAllScreens(false);


                    GameObjectManager.Instance.DestroyAndClearAllDynamic();




                    var screen = ScreenManager.Instance.LoadScreen<ScreenControllerSplash>(false);
                    // IsFirstLoad is set to false so the splash screen knows it was reached
                    // through a reset and not through app start.
                    screen.IsFirstLoad = false;
                    ScreenManager.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
                }
                else
                {

                }
            }
            else
            {
                NetworkScheduler.Instance.Retry();
            }
        }

        private void LevelUpButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            // A BuyResourcesTask is built with a new Currency and a count of 1, and its end
            // handler checks whether the result is a BuyResourcesTaskResult.
            var buyTask = new BuyResourcesTask(new Currency(), 1);
            buyTask.OnTaskEnded += (result) =>
            {
                if (result is Game.Tasks.BuyResourcesTaskResult)
                {
                    var actualBuyResult = result as Game.Tasks.BuyResourcesTaskResult;
                    if (actualBuyResult.IsOK)
                    {
                    }
                }
            };

            // The end handler is attached before the task is queued.
            TaskManager.Instance.AddTask(buyTask);
        }

        private void OnToggleTutorialsButtonClick(IControlInput controlInput, PointerEventData eventData)
        {
            // This flips MissionManager's tutorial flag on each click: on becomes off, and off
            // becomes on.
            Singleton<BoardBehaviour>.Instance.MissionManager.ActiveTutorials = !Singleton<BoardBehaviour>.Instance.MissionManager.ActiveTutorials;
            return;
        }

        private void OnUpdateNameCallback(IControlInput controlInput, BaseEventData eventData)
        {
            if (_view != null)
            {
                InputField inputField = _view.MissionCheatInputField.GetComponent<InputField>();

            }
        }

        #endregion

        #region PRIVATE_METHODS

        private void SetupScreen(bool bSetupUnlocks)
        {
            // Called on each activation, so the mission field always opens at "0" no matter what
            // was typed last time.
            InputField inputField = _view.MissionCheatInputField.GetComponent<InputField>();
            inputField.text = "0";
        }

        #endregion


        #region PRIVATE_VARIABLES
        /// <summary>
        /// Set in OnScreenLoaded, and used by OnFocus, SetupScreen and the click handlers.
        /// </summary>
        private ScreenViewCheats _view;
        #endregion


        #region PROPERTIES

        public override string SceneName { get { return "Scr_Cheats"; } }
        /// <summary>
        /// UnloadAlways asks ScreenManager to unload this screen's scene each time it closes.
        /// </summary>
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }
        /// <summary>
        /// An empty name is returned, so no world camera is named for this screen.
        /// </summary>
        public override string WorldCameraName { get { return string.Empty; } }

        /// <summary>
        /// Each read asks ScreenManager for the current instance, and the controller itself keeps
        /// no static reference.
        /// </summary>
        public static ScreenControllerCheats Controller { get { return ScreenManager.Instance.GetScreen<ScreenControllerCheats>(); } }

        #endregion

    }

}
