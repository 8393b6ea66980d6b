/*
 * Shows one mission instance as an event popup: SetEventInstance stores the instance, and
 * SetupScreen fills the title, texts, level-scaled prizes, stars and progress bars from it when
 * the screen activates or when asked. Update then refreshes the timer each frame while both the
 * view and an instance are set. Join marks the instance joined, computes its end time from the
 * archetype's duration, stores both in PlayerPrefs and closes the POPUPMISSIONS channel. Decline
 * marks it declined and runs a MissionCompletedTask; the popup closes and the instance is cleared
 * only when that task ends. OnScreenLoaded must run before focus or activation, since they use the
 * view it casts.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Screens
{
    /// <summary>
    /// Popup of the current zoo event, opened from the map HUD. The player joins the event, which
    /// starts its timer, or declines it, which is sent to the server as a declined mission.
    /// </summary>
    public class ScreenControllerEvent : ScreenController
    {
        #region Private Fields

        /// <summary>
        /// Cast from View in OnScreenLoaded; it is null if View is not a ScreenViewEvent.
        /// </summary>
        ScreenViewEvent _view;

        /// <summary>
        /// Event being shown. It is null until SetEventInstance is called and again after a decline
        /// finishes, which stops the timer updates and makes join and decline return early.
        /// </summary>
        MissionInstance _currentEvent;

        #endregion

        #region Configuration

        public override string SceneName { get { return "Scr_Event"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.Default; } }
        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }

        #endregion

        #region ScreenController Methods

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            // Cast once here. The other methods, apart from Update, read _view without checking
            // it.
            _view = View as ScreenViewEvent;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Each handler is removed before it is added, so repeated focus never subscribes it
            // twice and a click never fires it twice.
            if (bEnable)
            {
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;
                _view.JoinButton.OnInputClickEvent -= OnJoinButtonClickCallback;
                _view.JoinButton.OnInputClickEvent += OnJoinButtonClickCallback;
                _view.DeclineButton.OnInputClickEvent -= OnDeclineButtonClickCallback;
                _view.DeclineButton.OnInputClickEvent += OnDeclineButtonClickCallback;
            }
            else
            {
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.JoinButton.OnInputClickEvent -= OnJoinButtonClickCallback;
                _view.DeclineButton.OnInputClickEvent -= OnDeclineButtonClickCallback;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Fills the screen only when an instance was set beforehand; SetupScreen returns early
            // otherwise.
            SetupScreen();
        }

        public override void Update()
        {
            base.Update();

            // Update can run before the view is cast or after a decline cleared the event, so both
            // are checked before UpdateTimer.
            if (_view != null && _currentEvent != null)
            {
                UpdateTimer();
            }
        }

        /// <summary>
        /// The instance must be set before the screen activates, or with updateScreen set.
        /// </summary>
        public void SetEventInstance(MissionInstance currentEvent, bool updateScreen)
        {
            _currentEvent = currentEvent;

            // Without updateScreen, the new instance fills the screen only at the next activation,
            // though Update starts refreshing its timer on the next frame.
            if (updateScreen)
                SetupScreen();
        }

        #endregion

        #region Private Methods

        private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks during a screen transition or load are ignored, here and in the other
            // handlers.
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMISSIONS, null, 0f);
            }
        }

        /// <summary>
        /// Joining starts the event's time; joined flag and end date are kept in PlayerPrefs like
        /// the score, so the map HUD and the event watcher find them after a restart.
        /// </summary>
        private void OnJoinButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState() || _currentEvent == null)
            {
                return;
            }

            MissionArchetype missionArchetype = _currentEvent.Archetype as MissionArchetype;
            _currentEvent.Joined = true;
            // End time is now plus the duration in seconds; with EventDuration 3600 the event ends
            // an hour after the click.
            _currentEvent.DateToEnd = TimeSpanGame.Now().AddSeconds(missionArchetype.EventDuration);

            PlayerPrefs.SetInt(GameConstants.EventJoinedStr, 1);
            // The end date is stored as its ToString text, so anything reading the key must parse
            // that same format.
            PlayerPrefs.SetString(GameConstants.EventDateToEndStr, _currentEvent.DateToEnd.ToString());
            // Save writes the keys out now instead of waiting for the application to quit.
            PlayerPrefs.Save();

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMISSIONS, null, 0f);
        }

        private void OnDeclineButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState() || _currentEvent == null)
            {
                return;
            }

            // Declined is set locally before the server answers; the popup stays open behind the
            // loading screen until the task ends.
            _currentEvent.Declined = true;

            // The decline is reported through the same MissionCompletedTask, carrying the
            // instance, its archetype, the current score and a trailing true flag.
            MissionCompletedTask task = new MissionCompletedTask(_currentEvent, _currentEvent.Archetype as MissionArchetype, _currentEvent.CurrentScore, true);
            task.OnTaskEnded += OnMissionCompletedTaskEndedCallback;
            Singleton<TaskManager>.Instance.AddTask(task);

            // The loading screen stays up until OnMissionCompletedTaskEndedCallback hides it.
            ScreenControllerServerLoading.Show();
        }

        private void OnMissionCompletedTaskEndedCallback(TaskResult result)
        {
            // Runs whatever the result, so a failed request also closes the popup and drops the
            // event.
            ScreenControllerServerLoading.Hide();

            // Clearing the event stops the timer in Update and makes further join or decline
            // clicks return early.
            _currentEvent = null;
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMISSIONS, null, 0f);
        }

        private void SetupScreen()
        {
            if (_currentEvent == null)
                return;

            MissionArchetype missionArchetype = _currentEvent.Archetype as MissionArchetype;
            GameUser user = Singleton<BoardBehaviour>.Instance.User;

            _view.EventTitle.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.Name);
            _view.EventText1.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.MissionDescription);
            _view.EventText2.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.GameplayTextId);

            // Prizes are computed for the user's current level, cast to int and formatted with the
            // 'M' code of GetCurrencyFormat.
            _view.EventXp.text = StringEx.GetCurrencyFormat((int)missionArchetype.Get1StarXPPrize(user.Level), 'M');
            _view.EventCoins.text = StringEx.GetCurrencyFormat((int)missionArchetype.Get2StarCoinsPrize(user.Level), 'M');
            _view.EventPremiumCoins.text = StringEx.GetCurrencyFormat((int)missionArchetype.Get3StarCoinsPrize(user.Level), 'M');

            // Stars are lit from the bonus-scaled score, as on the map HUD.
            float currentScoreWithBonus = _currentEvent.CurrentScore + _currentEvent.CurrentScore * missionArchetype.ScoreScaleFactor;
            // Thresholds for one, two and three stars at the user's level, in that order; index 2,
            // the three-star score, is also the full mark of both progress bars.
            int[] starScores = { missionArchetype.GetScore1StarByLevel(user.Level), missionArchetype.GetScore2StarsByLevel(user.Level), missionArchetype.GetScore3StarsByLevel(user.Level) };
            for (int i = 0; i < starScores.Length; ++i)
            {
                // A star is lit once the bonus score reaches its threshold, so exactly one of its
                // Off and On objects is active; score 100 with factor 0.5 gives 150, which lights
                // a star whose threshold is 150.
                _view.StarsOff[i].SetActive(currentScoreWithBonus < starScores[i]);
                _view.StarsOn[i].SetActive(currentScoreWithBonus >= starScores[i]);
            }

            // Both bars stay full unless the raw score is below the three-star score. Example:
            // score 50, three-star score 200, factor 0.5 gives a plain bar of 0.25 and a bonus bar
            // of 75 / 200 = 0.375.
            float completePercent = 1f;
            float completePercentWithBonus = 1f;
            if (_currentEvent.CurrentScore < starScores[2])
            {
                completePercent = (float)_currentEvent.CurrentScore / (float)starScores[2];
                // The check uses the raw score, so this ratio can pass 1; Image.fillAmount clamps
                // it to a full bar.
                completePercentWithBonus = currentScoreWithBonus / (float)starScores[2];
            }
            _view.ProgressBar.fillAmount = completePercent;
            _view.ProgressBarBonus.fillAmount = completePercentWithBonus;

            // Join and decline are offered only until the player has joined.
            _view.JoinButton.gameObject.SetActive(!_currentEvent.Joined);
            _view.DeclineButton.gameObject.SetActive(!_currentEvent.Joined);

            // Sets the timer text at once instead of waiting a frame for Update.
            UpdateTimer();
        }

        /// <summary>
        /// A joined event shows its time left, never below zero; before joining, the event's
        /// duration.
        /// </summary>
        private void UpdateTimer()
        {
            // Starts from the full duration, which is what an event not yet joined shows.
            float seconds = (_currentEvent.Archetype as MissionArchetype).EventDuration;
            if (_currentEvent.Joined)
            {
                // Time left is DateToEnd minus now; an end two minutes past gives -120, shown as
                // 0.
                seconds = Mathf.Max(0f, (float)(_currentEvent.DateToEnd - TimeSpanGame.Now()).TotalSeconds);
            }
            _view.EventTimer.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(seconds, false);
        }

        #endregion
    }
}
