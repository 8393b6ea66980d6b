/*
 * Confirmation popup for starting a rescue mission. Before showing it, the caller must set the
 * mission archetype with SetMissionInfo and the accept action with SetAcceptDelegate. On
 * activation it fills in the duration, the localized title and description, and the reward. Accept
 * closes the popup and then runs the action; cancel only closes it.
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

namespace Game.Screens
{
	public class ScreenControllerRescueTeamPopUp : ScreenController
	{

        private ScreenViewRescueTeamPopUp _view;
        /// <summary>
        /// Run by the accept button with no null check, so it must be set before the popup is
        /// shown.
        /// </summary>
        private Action _acceptCallback;
        /// <summary>
        /// Read by SetUpScreen when the screen activates, so it must be set beforehand.
        /// </summary>
        private RescueMissionArchetype mission;

        public ScreenControllerRescueTeamPopUp() : base()
        {
            // constructor
        }

        public override string SceneName
        {
            get
            {
                return "Scr_RescueTeamPopUp";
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
                return string.Empty;
            }
        }

        public override bool AudioOverrides
        {
            get
            {
                return true;
            }
        }
        
        public override string WorldCameraName
        {
            get
            {
                return string.Empty;
            }
        }

        public static ScreenControllerRescueTeamPopUp Controller
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerRescueTeamPopUp>();
            }
        }

        #region METHODS

        public void SetMissionInfo(RescueMissionArchetype mission)
        {
            this.mission = mission;
        }

        public void SetAcceptDelegate(Action callback)
        {
            _acceptCallback = callback;
        }

        #endregion

        #region ScreenController METHODS

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            
            _view = this.View as ScreenViewRescueTeamPopUp;
        }

        public override void OnScreenActivate()
        {
        	base.OnScreenActivate();
            SetUpScreen();
        }

        /// <summary>
        /// Same remove-then-add pattern, which keeps each handler subscribed exactly once while the
        /// popup has focus.
        /// </summary>
        public override void OnFocus(bool bEnable)
        {
            // Required to call parent
            base.OnFocus(bEnable);

            if (bEnable)
            {
                _view.ButtonAccept.OnInputClickEvent -= OnButtomAcceptClickCallback;
                _view.ButtonAccept.OnInputClickEvent += OnButtomAcceptClickCallback;

                _view.ButtonCancel.OnInputClickEvent -= OnButtonCancelClickCallback;
                _view.ButtonCancel.OnInputClickEvent += OnButtonCancelClickCallback;
            }
            else
            {
                _view.ButtonAccept.OnInputClickEvent -= OnButtomAcceptClickCallback;
                _view.ButtonCancel.OnInputClickEvent -= OnButtonCancelClickCallback;
            }
        }

        #endregion

        #region METHODS

        private void SetUpScreen()
        {
            ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            _view.Time.text = mission.GetDurationFormatted();
            _view.Title.text = Singleton<LocalizeManager>.Instance.GetText(mission.Name);
            // An animal reward is shown as "AnimalRandom" with count 1; otherwise an empty id with
            // count 0 is passed. The currency part is shown in both cases.
            _view.Reward.SetupView(mission.GetReward().IsAnimalRewarded() ? "AnimalRandom" : string.Empty, 
                mission.GetReward().IsAnimalRewarded() ? 1 : 0,
                mission.GetReward().GetCurrency(),
                archDB);
            _view.Description.text = Singleton<LocalizeManager>.Instance.GetText(mission.Description);
        }

        #endregion

        #region VIEW CALLBACKS

        /// <summary>
        /// Ignored during transitions or loading; otherwise closes the popup channel without
        /// running the accept action.
        /// </summary>
        private void OnButtonCancelClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null, 0.0f);
        }

        private void OnButtomAcceptClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The popup is closed first, and the accept action runs only after that.
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null, 0.0f);

            _acceptCallback();
        }

        #endregion
	}
}
