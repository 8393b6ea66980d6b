/*
 * Drives the popup shown when a timed event mission ends: it reports whether the mission was
 * accomplished, which stars it earned, its rewards and the time left. A caller passes the mission
 * through SetEventInstance. When the screen activates it reads the user's level, locks the board
 * camera and fills the view through SetupScreen and UpdateCompletionStarsState. The Claim and OK
 * buttons both send a MissionCompletedTask to the TaskManager, and the popup closes once that task
 * ends. The Share button shares through the Facebook proxy, or asks the player to log in first.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.Audio;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Social;

namespace Game.Screens
{
    public class ScreenControllerEventCompleted : ScreenController
    {
        #region Private Fields

        /// <summary>
        /// Cast from View in OnScreenLoaded; every later handler and setup step dereferences it, so
        /// the screen must be loaded before it gets focus or is set up.
        /// </summary>
        ScreenViewEventCompleted _view;

        MissionManager _missionManager;
        /// <summary>
        /// The mission being shown; SetupScreen does nothing while it is null, and closing the
        /// screen or finishing the task clears it.
        /// </summary>
        MissionInstance _currentEvent;

        int _currentLevel = 2;

        Dictionary<IControlInput, Guid> _SkipButtonsObjectives = new Dictionary<IControlInput, Guid>();

        #endregion

        #region Contructor

        public override string SceneName
        {
            get
            {
                return "Scr_EventsCompleted";
            }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return ScreenManager.PersistenceHint.Default;
            }
        }
         

        public override string AudioName
        {
            get
            {
                return "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav";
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

        #endregion

        #region Public Properties

        /// <summary>
        /// Looks up the screen instance that the ScreenManager singleton has registered for this
        /// type, so other code can reach it without holding a reference.
        /// </summary>
        public static ScreenControllerEventCompleted Controller
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerEventCompleted>();
            }
        }

        #endregion

        #region ScreenController Methods

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewEventCompleted;
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // Each handler is removed before it is added, so gaining focus several times still
            // leaves one subscription per button and one task per click.
            if (bEnable)
            {
                _view.ClaimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
                _view.ClaimButton.OnInputClickEvent += OnClaimButtonClickCallback;

                _view.ShareButton.OnInputClickEvent -= OnShareButtonClickCallback;
                _view.ShareButton.OnInputClickEvent += OnShareButtonClickCallback;

                _view.OkButton.OnInputClickEvent -= OnOkButtonClickCallback;
                _view.OkButton.OnInputClickEvent += OnOkButtonClickCallback;
            }
            else
            {
                _view.OkButton.OnInputClickEvent -= OnOkButtonClickCallback;
                _view.OkButton.OnInputClickEvent += OnOkButtonClickCallback;
            }
        }


        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Stores the level from the GameUser document, then fills the view; the event must
            // already be set, or SetEventInstance must be called later with updateScreen true.
            GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            _currentLevel = user.Level;

            // Locks the board camera while the popup is open; OnScreenDeactivate puts it back to
            // Normal.
            Singleton<BoardBehaviour>.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Block);

            SetupScreen();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
            Singleton<BoardBehaviour>.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);
        }



        /// <summary>
        /// The instance is stored even when updateScreen is false, so it is used the next time the
        /// screen activates.
        /// </summary>
        public void SetEventInstance(MissionInstance currentEvent, bool updateScreen)
        {
            _currentEvent = currentEvent;

            if (updateScreen)
                SetupScreen();
        }



        /// <summary>
        /// Clears the event, closes the popup channel with no delay and hides the missions panel on
        /// the map HUD.
        /// </summary>
        public void CloseScreen()
        {
            _currentEvent = null;

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMISSIONS, null, 0f);

            ScreenControllerMapHUD.Controller.ShowPanelMissions(false, string.Empty);
        }

        #endregion

        #region Private Methods
        private void OnClaimButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Claim and OK send the same task: the mission, its archetype and its raw current
            // score, with the flag false. The loading overlay stays up until the task reports
            // back.
            MissionCompletedTask task = new MissionCompletedTask(_currentEvent, _currentEvent.Archetype as MissionArchetype, _currentEvent.CurrentScore, false);
            task.OnTaskEnded += OnMissionCompletedTaskEndedCallback;
            Singleton<TaskManager>.Instance.AddTask(task);

		    ScreenControllerServerLoading.Show();
        }
		
		private void OnOkButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            MissionCompletedTask task = new MissionCompletedTask(_currentEvent, _currentEvent.Archetype as MissionArchetype, _currentEvent.CurrentScore, false);
            task.OnTaskEnded += OnMissionCompletedTaskEndedCallback;
            Singleton<TaskManager>.Instance.AddTask(task);

		    ScreenControllerServerLoading.Show();
        }

        private void OnMissionCompletedTaskEndedCallback(TaskResult result)
        {
            // Hides the overlay from the click handler and closes the popup once the task ends,
            // whatever result it reports.
            ScreenControllerServerLoading.Hide();

            MissionCompletedTaskResult missionCompletedTaskResult = result as MissionCompletedTaskResult;
            if (missionCompletedTaskResult.IsOK == true)
            {
            }

            _currentEvent = null;

            CloseScreen();
        }

        private void OnShareButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Sharing needs a proxy, a logged-in player and an event. If a proxy exists but either
            // of the other two is missing, a login is launched instead.
            if (FacebookProxy.Instance != null && FacebookProxy.Instance.IsLoggedIn == true && _currentEvent != null)
            {
                // The share text is the localized event template with the localized archetype name
                // put in its placeholder.
                FacebookProxy.Instance.LaunchShareDialog(
                    new FacebookShareParameters(
                    Singleton<LocalizeManager>.Instance.GetText("_HEADER_SHARE_TEXT_EVENT"),
                    string.Format(Singleton<LocalizeManager>.Instance.GetText("_SHARE_TEXT_EVENT"), Singleton<LocalizeManager>.Instance.GetText(_currentEvent.Archetype.Name)),
                    "http://share.example/event",
                    "https://images.example/Zoo/Facebook/Images/share_mission.jpg"),
                    null, null);

                // After the dialog is launched, the share is counted as mission progress.
                BoardBehaviour.Instance.MissionManager.SocialShareProgress();

            }
            else if (FacebookProxy.Instance != null)
            {
                FacebookProxy.Instance.LaunchLogin(OnFacebookLoginEvent);
            }
        }

        private void OnFacebookLoginEvent(Boolean success, String error)
        {
            if (success == true)
            {
                // A successful login links the social account, but it does not retry the share;
                // the player has to press Share again.
                BoardBehaviour.Instance.MissionManager.SocialLinkAccount();
            }
        }

        private void SetupScreen()
        {
            if (_currentEvent == null)
                return;

            // Reloads the MissionManager document each time the screen is set up.
            _missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");


            MissionArchetype missionArchetype = _currentEvent.Archetype as MissionArchetype;
            if (missionArchetype != null)
            {
                _view.EventTitle.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.Name);

                GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

                if (user != null)
                {
                    // Whether the mission counts as accomplished depends on the raw score reaching
                    // the 1-star threshold at the user's level. The accomplished case shows Share
                    // and Claim and plays a sound; otherwise only OK is shown.
                    if (_currentEvent.CurrentScore >= missionArchetype.GetScore1StarByLevel(user.Level))
                    {
                        _view.EventText.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.MissionAccomplishedText);
                        _view.OkButton.gameObject.SetActive(false);
                        _view.ShareButton.gameObject.SetActive(true);
                        _view.ClaimButton.gameObject.SetActive(true);
                        Singleton<AudioManager>.Instance.CreateAudioAndPlay("main", "Assets/Game/Audio/UI/Animal_Cross.wav", AudioChannels.SOUNDFX, false, null);
                    }
                    else
                    {
                        _view.EventText.text = Singleton<LocalizeManager>.Instance.GetText(missionArchetype.MissionFailedText);
                        _view.OkButton.gameObject.SetActive(true);
                        _view.ShareButton.gameObject.SetActive(false);
                        _view.ClaimButton.gameObject.SetActive(false);
                    }
                }
                
                // Star state is based on the bonus-scaled score, so the stars can light up even
                // when the raw score did not mark the mission as accomplished.
                UpdateCompletionStarsState(missionArchetype);
                // Each reward comes from a different star tier: XP from the 1-star prize, coins
                // from 2 stars and premium coins from 3 stars, all at the user's level.
                _view.EventXp.text = StringEx.GetCurrencyFormat((int)missionArchetype.Get1StarXPPrize(user.Level), 'M');
                _view.EventCoins.text = StringEx.GetCurrencyFormat((int)missionArchetype.Get2StarCoinsPrize(user.Level), 'M');
                _view.EventPremiumCoins.text = StringEx.GetCurrencyFormat((int)missionArchetype.Get3StarCoinsPrize(user.Level), 'M');


                // Shows only the characters whose GameObject name contains the archetype's final
                // character id and hides the rest.
                foreach (GameObject character in _view.CharacterList)
                    character.SetActive(character.name.Contains(missionArchetype.FinalCharacterId));
            }

            // Shows the time left until DateToEnd; after the end it shows zero instead of a
            // negative span.
            if (TimeSpanGame.Now() < _currentEvent.DateToEnd)
            {
                TimeSpan time = (_currentEvent.DateToEnd - TimeSpanGame.Now());
                _view.EventTimer.text = Singleton<LocalizeManager>.Instance.GetTimeFormat((float)time.TotalSeconds, false);

            }
            else
            {
                _view.EventTimer.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(0, false);
            }
        }

        /// <summary>
        /// fill the completion bar acordingly and light up the stars if the threshold was made
        /// </summary>
        /// <param name="missionArchetype"></param>
        private void UpdateCompletionStarsState(MissionArchetype missionArchetype)
        {
            GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

            if (user == null)
                return;

            // The bonus score is the raw score multiplied by (1 + ScoreScaleFactor). For example,
            // a score of 100 with a factor of 0.2 gives 120.
            float currentScoreWithBonus = _currentEvent.CurrentScore + _currentEvent.CurrentScore * missionArchetype.ScoreScaleFactor;

            // Each star index is checked on its own, so star 0 lights at the 1-star threshold,
            // star 1 at 2 stars and star 2 at 3 stars; StarsOn and StarsOff must hold at least
            // three entries.
            if (currentScoreWithBonus < (missionArchetype.GetScore1StarByLevel(user.Level)))
            {
                _view.StarsOff[0].SetActive(true);
                _view.StarsOn[0].SetActive(false);
            }
            else
            {
                _view.StarsOff[0].SetActive(false);
                _view.StarsOn[0].SetActive(true);
            }
            if (currentScoreWithBonus < (missionArchetype.GetScore2StarsByLevel(user.Level)))
            {
                _view.StarsOff[1].SetActive(true);
                _view.StarsOn[1].SetActive(false);
            }
            else
            {
                _view.StarsOff[1].SetActive(false);
                _view.StarsOn[1].SetActive(true);
            }
            if (currentScoreWithBonus < (missionArchetype.GetScore3StarsByLevel(user.Level)))
            {
                _view.StarsOff[2].SetActive(true);
                _view.StarsOn[2].SetActive(false);
            }
            else
            {
                _view.StarsOff[2].SetActive(false);
                _view.StarsOn[2].SetActive(true);
            }

            // Both bars stay full once the raw score reaches the 3-star threshold.
            float completePercent = 1f;
            float completePercentWithBonus = 1f;

            if (_currentEvent.CurrentScore < (missionArchetype.GetScore3StarsByLevel(user.Level)))
            {
                // Both bars are measured against the 3-star threshold. With a threshold of 200, a
                // score of 100 and a bonus score of 120, the main bar fills to 0.5 and the bonus
                // bar to 0.6.
                completePercent = (float)_currentEvent.CurrentScore / (float)missionArchetype.GetScore3StarsByLevel(user.Level);
                completePercentWithBonus = (currentScoreWithBonus / (float)missionArchetype.GetScore3StarsByLevel(user.Level));
            }

            print("1 star: " + missionArchetype.GetScore1StarByLevel(user.Level) + "2 star: " + missionArchetype.GetScore2StarsByLevel(user.Level) + "3 stars" + missionArchetype.GetScore3StarsByLevel(user.Level));
            print("precent: " + completePercent + "percent with bonus: " + completePercentWithBonus + "scale factor: " + missionArchetype.ScoreScaleFactor + "current score" + (float)_currentEvent.CurrentScore);
            _view.ProgressBar.fillAmount = completePercent;
            _view.ProgressBarBonus.fillAmount = completePercentWithBonus;
        }

        #endregion
    }
}
