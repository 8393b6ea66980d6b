/*
 * A popup on the achievement channel that announces either a newly started achievement or a
 * completed one. The static Show and AchievementCompleted methods store the archetype in static
 * fields and load and push the screen if it is not active. They update the view directly once it
 * exists. OnScreenActivate applies the stored archetype when the view is set up after the call,
 * preferring a new achievement over a completed one. Claiming opens the achievements menu and
 * closes both the map HUD and this popup.
 */
using Framework.GUI;
using UnityEngine.EventSystems;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;


namespace Game.Screens
{
    public class ScreenControllerNewAchievement : ScreenController
    {
        #region Public members
        #endregion
        #region Private members
        /// <summary>
        /// Static, so a value stored before the screen is loaded survives until OnScreenActivate
        /// reads it.
        /// </summary>
        private static  MissionArchetype _achievementArchetype = null;
        /// <summary>
        /// Set by AchievementCompleted; OnScreenActivate uses it only when _achievementArchetype is
        /// null.
        /// </summary>
        private static  MissionArchetype _achievementCompletedArchetype = null;

        private ScreenViewNewAchievement _view = null;
        #endregion

        #region ScreenController implementation
        override public string SceneName
        {
            get { return "Scr_PopUpNewAchievement"; }
        }

        override public ScreenManager.PersistenceHint Persistence
        {
            // UnloadAlways: the scene is unloaded on close, and the view is recreated on the next
            // show.
            get { return ScreenManager.PersistenceHint.UnloadAlways; }
        }

        override public string AudioName
        {
            get { return string.Empty; }
        }

        override public bool AudioOverrides
        {
            get { return false; }
        }

        override public string WorldCameraName
        {
            get { return string.Empty; }
        }

        public static ScreenControllerNewAchievement Controller
        {
            get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerNewAchievement>(); }
        }

        /// <summary>
        /// Shows the new achievement popup
        /// </summary>
        public static void Show(MissionArchetype achievementArchetype)
        {
            // New achievement
            if (_achievementArchetype != achievementArchetype)
            {
                _achievementArchetype = achievementArchetype;

                ScreenControllerNewAchievement controller = Controller;
                if (controller == null || !controller.isActiveAndEnabled)
                    Show();

                // Read again because the private Show may have just loaded the screen, so the
                // earlier value can be null. If the view is not loaded yet, OnScreenActivate sets
                // it up from the static field instead.
                controller = Controller;
                if (controller != null && controller._view != null)
                {
                    controller._view.Setup(achievementArchetype);
                }
            }
        }

        public static void Close()
        {
            // Skipped when the ScreenManager singleton is gone, so Close can be called safely from
            // any state.
            if(Singleton<ScreenManager>.Instance != null)
            {
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.ACHIEVEMENT);
            }
        }

        /// <summary>
        /// Toggles the controller's GameObject only when its active state differs, and does nothing
        /// when no controller exists.
        /// </summary>
        public static void SetActive(bool active)
        {
            ScreenControllerNewAchievement controller = Controller;
            if (controller != null)
            {
                if (controller.gameObject.activeSelf != active)
                    controller.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Stores the archetype unconditionally, even a repeat, then shows the popup if needed. If
        /// the view already exists, it switches the view to the completed state.
        /// </summary>
        public static void AchievementCompleted(MissionArchetype achievementArchetype)
        {
            _achievementCompletedArchetype = achievementArchetype;

            ScreenControllerNewAchievement controller = Controller;
            if (controller == null || !controller.isActiveAndEnabled)
                Show();

            controller = Controller;
            if (controller != null && controller._view != null)
            {
                controller.ShowAchievementCompleted(achievementArchetype);
            }
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewNewAchievement;
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Subscribed on every activation and removed on every deactivation, so the two calls
            // stay paired.
            _view.OnClaimButtonClickEvent+=OnClaimButtonClickCallback;

            if (_achievementArchetype != null)
            {

                _view.Setup(_achievementArchetype);
            }
            else if(_achievementCompletedArchetype != null)
            {
                _view.ShowAchievementCompleted(_achievementCompletedArchetype);
            }

        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            _view.OnClaimButtonClickEvent-=OnClaimButtonClickCallback;

            // Only the new-achievement archetype is cleared here; the completed archetype stays
            // set across activations.
            _achievementArchetype = null;
        }

        #endregion

        #region UI Callbacks

        /// <summary>
        /// Ignored during a screen transition or load. Otherwise it pushes the achievements screen
        /// on the menus channel with no transition, closes the map HUD channel, and then closes
        /// this popup.
        /// </summary>
        private void OnClaimButtonClickCallback()
        {
            // Check if already in transition
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            ScreenControllerAchievements achievementsController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerAchievements>();
            Singleton<ScreenManager>.Instance.ShowScreen(achievementsController, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f,
                                                                                                                  0f,
                                                                                                                  false,
                                                                                                                  ScreenManager.ShowMode.Push,
                                                                                                                  0f,
                                                                                                                  null));
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
            Close();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Loads the screen if needed and pushes it on the achievement channel with an alpha fade
        /// of ScreenTransitions.AlphaPopupDuration.
        /// </summary>
        private static void Show()
        {
            ScreenControllerNewAchievement screenController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerNewAchievement>();
            Singleton<ScreenManager>.Instance.ShowScreen(screenController, new ScreenManager.ShowParameters(ScreenChannels.ACHIEVEMENT, 0f,
                                                                                                            0f,
                                                                                                            false,
                                                                                                            ScreenManager.ShowMode.Push,
                                                                                                            ScreenTransitions.AlphaPopupDuration,
                                                                                                            new ScreenTransitionAlpha()));
        }

        private void ShowAchievementCompleted(MissionArchetype missionArchetype)
        {
            _view.ShowAchievementCompleted(missionArchetype);
        }

        #endregion



    }
}
