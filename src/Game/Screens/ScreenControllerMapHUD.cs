/*
 * Runs the map HUD: a personnel mission panel, a daily mission panel, an event button with stars,
 * progress bars and a countdown, and a back button for visitor mode. OnFocus attaches the HUD
 * button handlers and builds lookup tables from the archetype database and the active missions.
 * Each table maps a view button to an id, or an id to the panel, exclamation or selection marker
 * for that row. ShowPanelMissions and ShowPanelDailyMissions rebuild these tables before they
 * change visibility, so the click handlers must find every id they look up already registered.
 * Update polls the board on every call, and UpdateEventState compares the GameUser's current event
 * against the stored _currentEvent to detect when an event starts or ends.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace Game.Screens
{
    /// <summary>
    /// Controller for the scene named by SceneName; the static accessors below fetch it through the
    /// ScreenManager singleton.
    /// </summary>
    public class ScreenControllerMapHUD : ScreenController
    {
        /// <summary>
        /// Assigned only in OnScreenLoaded; Update and SetVisitorMode check it for null, while the
        /// other methods assume the screen has already loaded.
        /// </summary>
        private ScreenViewMapHUD _view;
        /// <summary>
        /// Written by ShowPanelMissions: it becomes true only when at least one personnel row had a
        /// mission to list, and the mission button uses it to decide whether a click opens or
        /// closes the panel.
        /// </summary>
        private bool _bShowingMissionPanel;
        /// <summary>
        /// Written by ShowPanelDailyMissions: it becomes true when at least one daily panel was
        /// registered, and it decides whether the daily button opens or closes the panel.
        /// </summary>
        private bool _bShowingDailyMissionPanel;
        /// <summary>
        /// Maps each personnel button to its character id; filled by LoadPjMissions and read by
        /// OnPersonnelButtonInputClickEvent to learn which character was clicked.
        /// </summary>
        private Dictionary<IControlInput, string> _buttonsForPersonnel = new Dictionary<IControlInput, string>();
        /// <summary>
        /// Maps each daily button to its mission archetype id; filled by LoadDailyMissions and read
        /// by OnDailyMissionButtonInputClickEvent.
        /// </summary>
        private Dictionary<IControlInput, string> _dailyButtons = new Dictionary<IControlInput, string>();
        /// <summary>
        /// Row panel per personnel character id; ShowPanelMissions walks these keys, so only
        /// characters with a view button are ever considered.
        /// </summary>
        private Dictionary<string, GameObject> _personnelForButtonPanel = new Dictionary<string, GameObject>();
        /// <summary>
        /// Panel per registered daily archetype id; ShowPanelDailyMissions turns every value here
        /// on.
        /// </summary>
        private Dictionary<string, GameObject> _dailyButtonPanels = new Dictionary<string, GameObject>();
        /// <summary>
        /// Exclamation marker per character, shown when that character's first listable mission is
        /// dirty in the mission manager.
        /// </summary>
        private Dictionary<string, GameObject> _personnelForExclamation = new Dictionary<string, GameObject>();
        /// <summary>
        /// Exclamation marker per daily archetype id; a daily click hides one, then the remaining
        /// ones decide the dirty daily icon.
        /// </summary>
        private Dictionary<string, GameObject> _dailyExclamations = new Dictionary<string, GameObject>();
        /// <summary>
        /// Selection highlight per character; every selection pass leaves at most the chosen
        /// character active.
        /// </summary>
        private Dictionary<string, GameObject> _personnelForSelected = new Dictionary<string, GameObject>();
        private Dictionary<string, GameObject> _dailySelecteds = new Dictionary<string, GameObject>();
        /// <summary>
        /// Event last seen on the GameUser; null means the event panel is hidden, and
        /// UpdateEventState compares it on every update to detect start and end.
        /// </summary>
        private MissionInstance _currentEvent;
        /// <summary>
        /// Recomputed by every LoadDailyMissions call; it stays false when no active daily mission
        /// has a view button, which makes ShowPanelDailyMissions(true) show the "all accomplished"
        /// popup.
        /// </summary>
        private bool _dailyMissionsAvailable = true;
        /// <summary>
        /// Written only by the daily mission click handler, and it becomes the visibility of the
        /// dirty daily icon.
        /// </summary>
        private bool _newDailyMissionsAvailable = true;

        /// <summary>
        /// Also passed as the screen name to MissionManager.ButtonPressed when a panel button opens
        /// its panel.
        /// </summary>
        public override string SceneName
        {
            get { return "Scr_MapHUD"; }
        }

        /// <summary>
        /// Asks the screen manager to keep this screen in the KeepAlways persistence mode.
        /// </summary>
        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.KeepAlways; }
        }

        /// <summary>
        /// An empty name means this screen brings no audio of its own.
        /// </summary>
        public override string AudioName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The screen does not override audio set by other screens.
        /// </summary>
        public override bool AudioOverrides
        {
            get { return false; }
        }

        /// <summary>
        /// An empty name means no world camera is tied to this screen.
        /// </summary>
        public override string WorldCameraName
        {
            get { return string.Empty; }
        }


        /// <summary>
        /// Returns the instance of this screen held by the ScreenManager singleton.
        /// </summary>
        public static ScreenControllerMapHUD Controller
        {
            get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerMapHUD>(); }
        }

        /// <summary>
        /// Returns every instance of this screen that the ScreenManager holds.
        /// </summary>
        public static ScreenControllerMapHUD[] Controllers
        {
            get { return Singleton<ScreenManager>.Instance.GetScreens<ScreenControllerMapHUD>(); }
        }

        /// <summary>
        /// Does nothing of its own until both the board singleton and the view exist; base.Update
        /// runs in every case.
        /// </summary>
        public override void Update()
        {
            if (Singleton<BoardBehaviour>.Instance != null && _view != null)
            {
                // The dirty missions icon mirrors MissionManager.IsDirty on every call.
                if (Singleton<BoardBehaviour>.Instance.MissionManager.IsDirty())
                {
                    _view.DirtyMissionsIcon.SetActive(true);
                }
                else
                {
                    _view.DirtyMissionsIcon.SetActive(false);
                }

                // The daily button shows only when all three conditions hold: for example, a level
                // 2 user never sees it, and a level 5 user does not see it during a tutorial or
                // while ZooState is not Normal.
                if (Singleton<BoardBehaviour>.Instance.User.Level >= 3 &&
                    !Singleton<BoardBehaviour>.Instance.MissionManager.IsTutorialActive() &&
                    Singleton<BoardBehaviour>.Instance.ZooState == eZooStates.Normal)
                {
                    _view.DailyMissionButton.gameObject.SetActive(true);
                }
                else
                {
                    _view.DailyMissionButton.gameObject.SetActive(false);
                }

                // The event button state is refreshed after the mission icons on every update.
                UpdateEventState();
            }

            base.Update();
        }

        /// <summary>
        /// Visitor mode hides the mission group and shows the back button, and non-visitor mode
        /// does the opposite; the call does nothing before the view is loaded.
        /// </summary>
        public void SetVisitorMode(bool bVisitor)
        {
            if (_view != null)
            {
                _view.GroupMissions.SetActive(!bVisitor);
                _view.BackVisitModeButton.gameObject.SetActive(bVisitor);
            }
        }


        /// <summary>
        /// Caches the typed view and hides the back button, so it stays hidden until
        /// SetVisitorMode(true) is called.
        /// </summary>
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            _view = View as ScreenViewMapHUD;
            _view.BackVisitModeButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// On gaining focus it attaches handlers and rebuilds the lookups; on losing focus it
        /// detaches only the three HUD button handlers.
        /// </summary>
        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing before adding leaves exactly one subscription even when focus is gained
                // several times in a row.
                _view.MissionButton.OnInputClickEvent -= OnMissionButtonClickCallback;
                _view.MissionButton.OnInputClickEvent += OnMissionButtonClickCallback;

                _view.DailyMissionButton.OnInputClickEvent -= OnDailyMissionButtonClickCallback;
                _view.DailyMissionButton.OnInputClickEvent += OnDailyMissionButtonClickCallback;

                _view.BackVisitModeButton.OnInputClickEvent -= OnBackVisitModeButtonClickCallback;
                _view.BackVisitModeButton.OnInputClickEvent += OnBackVisitModeButtonClickCallback;

                // The lookups are rebuilt before RefreshMissions is subscribed, so the click
                // handlers can index them as soon as focus is gained.
                LoadPjMissions();
                LoadDailyMissions();
                MissionManager missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
                // RefreshMissions unsubscribes itself when it runs, so it reloads at most once per
                // focus gain; the preceding removal stops a repeated focus from adding it twice.
                missionManager.OnMissionsUpdated -= RefreshMissions;
                missionManager.OnMissionsUpdated += RefreshMissions;

                // Focus always starts with both mission panels closed.
                _view.PanelMissions.SetActive(false);
                _view.PanelDailyMissions.SetActive(false);
            }
            else
            {
                // Per-character and daily button handlers and RefreshMissions stay attached here;
                // only the HUD buttons are detached.
                _view.MissionButton.OnInputClickEvent -= OnMissionButtonClickCallback;
                _view.DailyMissionButton.OnInputClickEvent -= OnDailyMissionButtonClickCallback;
                _view.BackVisitModeButton.OnInputClickEvent -= OnBackVisitModeButtonClickCallback;
            }
        }

        /// <summary>
        /// Clears the four personnel tables, then registers every Personnel-role archetype for
        /// which the view returns a button, together with its panel, exclamation and selection
        /// objects. Characters without a view button are skipped. Each character must map to a
        /// distinct button, because Dictionary.Add throws on a repeated key.
        /// </summary>
        public void LoadPjMissions()
        {
            ArchetypeDatabase archeTypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            _buttonsForPersonnel.Clear();
            _personnelForButtonPanel.Clear();
            _personnelForExclamation.Clear();
            _personnelForSelected.Clear();

            foreach (CharacterArchetype character in archeTypeDatabase.Characters.Values)
            {
                if (character.Role == eCharacterRole.Personnel)
                {
                    ControlInput button = _view.GetButtonForPersonnelId(character.Id);
                    if (button != null)
                    {
                        _buttonsForPersonnel.Add(button, character.Id);
                        // Buttons outlive the tables, so the handler is removed before it is added
                        // to keep one handler per button across reloads.
                        button.OnInputClickEvent -= OnPersonnelButtonInputClickEvent;
                        button.OnInputClickEvent += OnPersonnelButtonInputClickEvent;
                        GameObject missionPanel = _view.GetPanelForPersonnelId(character.Id);
                        _personnelForButtonPanel.Add(character.Id, missionPanel);
                        GameObject exclamation = _view.GetExclamationForPersonnelId(character.Id);
                        _personnelForExclamation.Add(character.Id, exclamation);
                        GameObject selected = _view.GetSelectedForPersonnelId(character.Id);
                        _personnelForSelected.Add(character.Id, selected);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the daily tables and rescans the active missions, registering each daily
        /// archetype that has a view button. The ContainsKey check makes two active instances of
        /// the same daily archetype register only once. The availability flag ends true only if at
        /// least one daily mission was registered.
        /// </summary>
        public void LoadDailyMissions()
        {
            ArchetypeDatabase archeTypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            _dailyButtons.Clear();
            _dailyButtonPanels.Clear();
            _dailyExclamations.Clear();
            _dailySelecteds.Clear();
            _dailyMissionsAvailable = false;

            foreach (MissionInstance instance in Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions)
            {
                // Every active mission's archetype is expected to be a MissionArchetype, since
                // IsDaily is read from the cast result without a null check.
                MissionArchetype missionArchetype = instance.Archetype as MissionArchetype;

                if (missionArchetype.IsDaily)
                {
                    ControlInput button = _view.GetButtonForDailyId(missionArchetype.Id);

                    if (button != null && !_dailyButtons.ContainsKey(button))
                    {
                        _dailyMissionsAvailable = true;
                        _dailyButtons.Add(button, missionArchetype.Id);
                        button.OnInputClickEvent -= OnDailyMissionButtonInputClickEvent;
                        button.OnInputClickEvent += OnDailyMissionButtonInputClickEvent;
                        GameObject missionPanel = _view.GetPanelForDailyId(missionArchetype.Id);
                        _dailyButtonPanels.Add(missionArchetype.Id, missionPanel);
                        GameObject exclamation = _view.GetExclamationForDailyId(missionArchetype.Id);
                        _dailyExclamations.Add(missionArchetype.Id, exclamation);
                        GameObject selected = _view.GetSelectedForDailyId(missionArchetype.Id);
                        _dailySelecteds.Add(missionArchetype.Id, selected);
                    }
                }
            }
        }

        /// <summary>
        /// Skipped silently when the view or the group is missing.
        /// </summary>
        public void ShowGroupMissions(bool show)
        {
            if (_view != null && _view.GroupMissions != null && _view.GroupMissions.gameObject != null)
            {
                _view.GroupMissions.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Reports the group's own active flag, not whether it is visible through its parents;
        /// returns false before the view loads.
        /// </summary>
        public bool IsGroupMissionsShown()
        {
            if (_view != null && _view.GroupMissions != null && _view.GroupMissions.gameObject != null)
            {
                return _view.GroupMissions.gameObject.activeSelf;
            }

            return false;
        }


        /// <summary>
        /// Decides which personnel rows appear, which character is highlighted and which
        /// exclamations show, then resizes the grid. With show false, the panel is hidden and the
        /// flag reset, but highlights and exclamations are still refreshed. An empty characterId
        /// clears every highlight.
        /// </summary>
        public void ShowPanelMissions(bool show, string characterId = "")
        {
            _bShowingMissionPanel = false;

            if (show)
            {
                LoadPjMissions();
                LoadDailyMissions();

                foreach (string character in _personnelForButtonPanel.Keys)
                {
                    List<MissionInstance> characterMissions = new List<MissionInstance>();

                    if (Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissionsByResponsible.TryGetValue(character, out characterMissions))
                    {
                        // The manager's list is copied so that the filtering below does not remove
                        // entries from it.
                        characterMissions = new List<MissionInstance>(characterMissions);
                        // Iterating backwards keeps RemoveAt from shifting entries that have not
                        // been visited yet.
                        for (int i = characterMissions.Count - 1; i >= 0; i--)
                        {
                            MissionArchetype missionArchetype = characterMissions[i].Archetype as MissionArchetype;

                            if (missionArchetype != null)
                            {
                                if (missionArchetype.IsEvent || missionArchetype.IsTutorial || missionArchetype.IsAchievement)
                                {
                                    characterMissions.RemoveAt(i);
                                }
                            }
                        }

                        if (characterMissions.Count > 0)
                        {
                            // A row shows only if something remains after event, tutorial and
                            // achievement missions are removed: for example, an event mission plus
                            // a daily one leaves a count of 1, so the row is shown. Entries whose
                            // archetype is not a MissionArchetype are kept and counted.
                            _personnelForButtonPanel[character].SetActive(true);
                            _bShowingMissionPanel = true;
                        }
                        else
                        {
                            _personnelForButtonPanel[character].SetActive(false);
                        }
                    }
                    else
                    {
                        _personnelForButtonPanel[character].SetActive(false);
                    }
                }
            }

            _view.PanelMissions.SetActive(_bShowingMissionPanel);

            // With no id, every highlight is cleared; otherwise only the matching character's
            // highlight is turned on.
            if (characterId == string.Empty)
            {
                foreach (GameObject selected in _personnelForSelected.Values)
                {
                    selected.SetActive(false);
                }
            }
            else
            {
                foreach (string character in _personnelForSelected.Keys)
                {
                    if (character == characterId)
                    {
                        _personnelForSelected[character].SetActive(true);
                    }
                    else
                    {
                        _personnelForSelected[character].SetActive(false);
                    }
                }
            }

            // An exclamation shows when GetMissionForCharacterId finds a mission and the manager
            // marks its archetype dirty; characters with no listable mission get none.
            foreach (string character in _personnelForExclamation.Keys)
            {
                MissionInstance missionInstance = GetMissionForCharacterId(character);

                if (missionInstance != null && Singleton<BoardBehaviour>.Instance.MissionManager.IsMissionDirty(missionInstance.Archetype as MissionArchetype))
                {
                    _personnelForExclamation[character].SetActive(true);
                }
                else
                {
                    _personnelForExclamation[character].SetActive(false);
                }
            }

            // The grid is resized last, after the rows have been switched on and off, so it fits
            // the rows that ended up visible.
            _view.MissionGridResize.ResizeMissionGrid();
        }

        /// <summary>
        /// Mirrors ShowPanelMissions for daily missions. With show true, the registered panels are
        /// the only ones turned on. If none are registered, the dirty daily icon is hidden and a
        /// notification popup is shown instead, and the panel stays closed.
        /// </summary>
        public void ShowPanelDailyMissions(bool show, string missionId = "")
        {
            _bShowingDailyMissionPanel = false;

            if (show)
            {
                LoadPjMissions();
                LoadDailyMissions();

                // Every daily panel in the view is hidden first, so panels for missions that are
                // no longer active do not stay on.
                foreach (GameObject missionPanel in _view.DailyMissionButtonPanels)
                {
                    missionPanel.SetActive(false);
                }

                foreach (GameObject missionPanel in _dailyButtonPanels.Values)
                {
                    missionPanel.SetActive(true);
                    _bShowingDailyMissionPanel = true;
                }

                // For example, when every active daily mission lacks a view button, or none is
                // active, LoadDailyMissions leaves the flag false and this branch runs.
                if (!_dailyMissionsAvailable)
                {
                    _view.DirtyDailyMissionsIcon.SetActive(false);
                    ScreenControllerPopupGeneric global = ScreenControllerPopupGeneric.GetGlobal();

                    global.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_DAILYMISSION_ALL_DAILY_ACCOMPLISHED"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                    global.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
            }

            _view.PanelDailyMissions.SetActive(_bShowingDailyMissionPanel);

            // An empty missionId clears all daily highlights; otherwise only that archetype's
            // highlight is turned on.
            if (missionId == string.Empty)
            {
                foreach (GameObject selected in _dailySelecteds.Values)
                {
                    selected.SetActive(false);
                }
            }
            else
            {
                foreach (string mission in _dailySelecteds.Keys)
                {
                    if (mission == missionId)
                    {
                        _dailySelecteds[mission].SetActive(true);
                    }
                    else
                    {
                        _dailySelecteds[mission].SetActive(false);
                    }
                }
            }

            _view.DailyMissionGridResize.ResizeMissionGrid();
        }

        /// <summary>
        /// Detaches itself first, then rebuilds both lookups; it does not change which panels are
        /// visible.
        /// </summary>
        void RefreshMissions()
        {
            MissionManager missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
            missionManager.OnMissionsUpdated -= RefreshMissions;
            LoadPjMissions();
            LoadDailyMissions();
        }

        /// <summary>
        /// Handles three cases. No stored event but one on the user means the event started, so the
        /// panel is shown. A stored event but none on the user means it ended, so the panel is
        /// hidden and cleared. Otherwise the panel is refreshed. Nothing happens when the GameUser
        /// document is missing.
        /// </summary>
        private void UpdateEventState()
        {
            GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

            if (gameUser != null)
            {
                if (_currentEvent == null)
                {
                    if (gameUser.ZooEventStateInfo.CurrentEvent != null)
                    {
                        _currentEvent = gameUser.ZooEventStateInfo.CurrentEvent;
                        ShowEventPanel(true);
                    }
                    else
                    {
                        UpdateEventPanel();
                    }
                }
                else if (gameUser.ZooEventStateInfo.CurrentEvent == null)
                {
                    // Hiding happens before _currentEvent is cleared, because ShowEventPanel
                    // returns early when no event is stored.
                    ShowEventPanel(false);
                    _currentEvent = null;
                }
                else
                {
                    UpdateEventPanel();
                }
            }
        }

        /// <summary>
        /// Returns early without an event. Otherwise it sets the button's visibility and, when
        /// showing, selects the icons and refreshes the stars from the stored event's archetype.
        /// </summary>
        private void ShowEventPanel(bool bVisible)
        {
            if (_currentEvent == null)
                return;

            // Button
            _view.ButtonEvent.OnInputClickEvent -= ButtonEvent_OnInputClickEvent;
            // The click handler is removed before the visibility change, so a hidden button has no
            // handler and a shown one gets exactly one.
            _view.ButtonEvent.gameObject.SetActive(bVisible);

            if (bVisible)
            {
                _view.ButtonEvent.OnInputClickEvent += ButtonEvent_OnInputClickEvent;

                MissionArchetype missionArchetype = _currentEvent.Archetype as MissionArchetype;

                // Event type icon
                foreach (var imageType in _view.EventImages)
                {
                    // The event type icon is chosen by matching each GameObject's name to the
                    // EventType enum name; every image whose name differs is hidden.
                    imageType.gameObject.SetActive(imageType.gameObject.name == missionArchetype.EventType.ToString());
                }

                // Character icon
                foreach (var imageCharacter in _view.CharacterImages)
                {
                    // Character images are matched by GameObject name against the archetype's
                    // StartCharacterId.
                    imageCharacter.gameObject.SetActive(imageCharacter.gameObject.name == missionArchetype.StartCharacterId);
                }

                // Stars
                UpdateCompletionStarsState(missionArchetype);
            }
        }

        /// <summary>
        /// Ignored during screen transitions. The event is read fresh from GameUser rather than
        /// from _currentEvent; the event screen is loaded before the check even when no event
        /// exists.
        /// </summary>
        private void ButtonEvent_OnInputClickEvent(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                ScreenControllerEvent screenEvent = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerEvent>(false);

                GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
                if (gameUser != null && gameUser.ZooEventStateInfo.CurrentEvent != null)
                {
                    screenEvent.SetEventInstance(gameUser.ZooEventStateInfo.CurrentEvent, false);
                    Singleton<ScreenManager>.Instance.ShowScreen(screenEvent, new ScreenManager.ShowParameters(ScreenChannels.POPUPMISSIONS, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
                }
            }
        }

        /// <summary>
        /// Lights stars 1 to 3 by comparing the scaled score with level-based thresholds, then sets
        /// the plain and bonus progress bars against the 3-star threshold. Does nothing without a
        /// GameUser.
        /// </summary>
        private void UpdateCompletionStarsState(MissionArchetype missionArchetype)
        {
            GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            if (gameUser == null)
                return;

            // The scaled score adds the scale factor as a bonus share: a CurrentScore of 100 with
            // a ScoreScaleFactor of 0.5 gives 150.
            float currentScore = _currentEvent.CurrentScore + (_currentEvent.CurrentScore * missionArchetype.ScoreScaleFactor);
            
            // Stars
            if (currentScore < missionArchetype.GetScore1StarByLevel(gameUser.Level))
            {
                // StarsOff and StarsOn are indexed 0 to 2, so each needs at least three entries.
                // With thresholds of 120, 200 and 300 and a scaled score of 150, only the first
                // star is on.
                _view.StarsOff[0].SetActive(true);
                _view.StarsOn[0].SetActive(false);
            }
            else
            {
                _view.StarsOff[0].SetActive(false);
                _view.StarsOn[0].SetActive(true);
            }

            if (currentScore < missionArchetype.GetScore2StarsByLevel(gameUser.Level))
            {
                _view.StarsOff[1].SetActive(true);
                _view.StarsOn[1].SetActive(false);
            }
            else
            {
                _view.StarsOff[1].SetActive(false);
                _view.StarsOn[1].SetActive(true);
            }

            if (currentScore < missionArchetype.GetScore3StarsByLevel(gameUser.Level))
            {
                _view.StarsOff[2].SetActive(true);
                _view.StarsOn[2].SetActive(false);
            }
            else
            {
                _view.StarsOff[2].SetActive(false);
                _view.StarsOn[2].SetActive(true);
            }

            // Progress bars
            float fillAmount = 1.0f;
            float fillAmountBonus = 1.0f;
            // The bars are computed only while the raw score is below the 3-star threshold;
            // otherwise both stay full. A threshold of zero therefore never reaches the division
            // for a non-negative score.
            if (_currentEvent.CurrentScore < missionArchetype.GetScore3StarsByLevel(gameUser.Level))
            {
                // The plain bar uses the raw score and the bonus bar the scaled score: with 100,
                // 150 and a 3-star threshold of 300, the bars are about 0.33 and 0.5.
                fillAmount = (float)_currentEvent.CurrentScore / (float)missionArchetype.GetScore3StarsByLevel(gameUser.Level);
                fillAmountBonus = currentScore / missionArchetype.GetScore3StarsByLevel(gameUser.Level);
            }

            _view.ProgressBar.fillAmount = fillAmount;
            _view.ProgressBarBonus.fillAmount = fillAmountBonus;
        }

        private void UpdateEventPanel()
        {
            // Refreshes the stars on each call, then shows either the joined state with its
            // countdown or the unjoined exclamation.
            if (_currentEvent == null)
                return;

            MissionArchetype missionArchetype = _currentEvent.Archetype as MissionArchetype;

            // Stars
            UpdateCompletionStarsState(missionArchetype);

            // Timer or exclamation
            if (_currentEvent.Joined)
            {
                // A joined event shows its info and timer and hides the exclamation.
                _view.EventInfo.SetActive(true);
                _view.Exclamation.SetActive(false);

                // Checking activeSelf first avoids calling SetActive on every update.
                if (!_view.EventTimer.gameObject.activeSelf)
                {
                    _view.EventTimer.gameObject.SetActive(true);
                }

                // With DateToEnd 90 seconds away, the timer shows GetTimeFormat(90).
                if (TimeSpanGame.Now() < _currentEvent.DateToEnd)
                {
                    TimeSpan time = _currentEvent.DateToEnd - TimeSpanGame.Now();
                    _view.EventTimer.text = Singleton<LocalizeManager>.Instance.GetTimeFormat((float)time.TotalSeconds, false);
                }
                else
                {
                    // Once the end time has passed, the timer shows zero and the mission manager
                    // is asked to update on every call, until the event disappears from GameUser
                    // and UpdateEventState hides the panel.
                    _view.EventTimer.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(0, false);
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions();
                }
            }
            else
            {
                _view.EventInfo.SetActive(false);
                _view.Exclamation.SetActive(true);
                _view.EventTimer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the first mission in the character's responsible list that is not a tutorial,
        /// event or achievement and is still in ActiveMissions, or null when no such mission
        /// exists.
        /// </summary>
        private MissionInstance GetMissionForCharacterId(string characterId)
        {
            MissionInstance result = null;

            List<MissionInstance> characterMissions = new List<MissionInstance>();
                    
            if (Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissionsByResponsible.TryGetValue(characterId, out characterMissions)
                && characterMissions.Count > 0)
            {
               // The result == null condition stops the loop at the first match.
               for(int i =0; i< characterMissions.Count && result == null; i++)
                {
                    MissionArchetype missionArchetype = characterMissions[i].Archetype as MissionArchetype;
                    // Unlike the filter in ShowPanelMissions, this one also requires membership in
                    // ActiveMissions and expects every archetype to cast to MissionArchetype.
                    if (!missionArchetype.IsTutorial 
                        && !missionArchetype.IsEvent 
                        && !missionArchetype.IsAchievement
                        && Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions.Contains(characterMissions[i]))
                    {
                        result = characterMissions[i];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Toggles the personnel mission panel, subject to several guards in order: a screen
        /// transition in progress, a running event, or the panel's entrance animation still
        /// playing. If the missions screen is open, a click only closes that screen.
        /// </summary>
        private void OnMissionButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            if (MissionManager.PlayingAnEvent)
            {
                return;
            }

            if (!_view.PanelMissions.activeSelf)
            {
                // The press is reported to the mission manager only when it would open the panel.
                Singleton<BoardBehaviour>.Instance.MissionManager.ButtonPressed(SceneName, controlInput.GameObject.name);
            }

            if (_view.PanelMissionsAnimator != null)
            {
                AnimatorStateInfo stateInfo = _view.PanelMissionsAnimator.GetCurrentAnimatorStateInfo(0);
                // A normalizedTime below 1 means the first run of the Entrance state has not
                // finished yet.
                if (stateInfo.IsName("Entrance") && stateInfo.normalizedTime < 1.0f)
                {
                    return;
                }
            }


            // When the missions screen is up, it is closed and the panel is left as it is.
            if (ScreenControllerMissions.Controller != null && ScreenControllerMissions.Controller.gameObject.activeSelf)
            {
                ScreenControllerMissions.Controller.CloseScreen();
                return;
            }

            MissionManager missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
            // The one-shot handler only detaches itself when OnMissionsUpdated is raised.
            missionManager.OnMissionsUpdated += OnMissionManagerOnMissionsUpdated;
            missionManager.UpdateMissions();

            // The toggle follows the flag from the last ShowPanelMissions call, not the panel's
            // active state; opening closes the daily panel first, so at most one of the two panels
            // is open.
            if (_bShowingMissionPanel)
            {
                ShowPanelMissions(false);
            }
            else
            {
                ShowPanelDailyMissions(false);
                ShowPanelMissions(true);
            }
        }

        /// <summary>
        /// Same guards and flow as the personnel mission button, applied to the daily panel.
        /// </summary>
        void OnDailyMissionButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            if (MissionManager.PlayingAnEvent)
            {
                return;
            }

            if (!_view.PanelDailyMissions.activeSelf)
            {
                Singleton<BoardBehaviour>.Instance.MissionManager.ButtonPressed(SceneName, controlInput.GameObject.name);
            }

            if (_view.PanelDailyMissionsAnimator != null)
            {
                AnimatorStateInfo stateInfo = _view.PanelDailyMissionsAnimator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.IsName("Entrance") && stateInfo.normalizedTime < 1.0f)
                {
                    return;
                }
            }

            if (ScreenControllerMissions.Controller != null && ScreenControllerMissions.Controller.gameObject.activeSelf)
            {
                ScreenControllerMissions.Controller.CloseScreen();
                return;
            }

            MissionManager missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
            missionManager.OnMissionsUpdated += OnMissionManagerOnMissionsUpdated;

            missionManager.UpdateMissions();

            // Opening the daily panel closes the personnel panel first; closing leaves the
            // personnel panel untouched.
            if (_bShowingDailyMissionPanel)
            {
                ShowPanelDailyMissions(false);
            }
            else
            {
                ShowPanelMissions(false);
                ShowPanelDailyMissions(true);
            }
        }

        void OnBackVisitModeButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Does nothing during a transition. Otherwise it restores the user's own board, pushes
            // the profile and social screens, ends the visit and closes the HUD channel, in that
            // order.
            if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                // The user's own board document, which the next step sets up in place of the
                // visited one.
                ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");

                // Setup board as own zoo
                Singleton<BoardBehaviour>.Instance.SetupBoard(zooBoard, false);

                // Show profile menu
                ScreenControllerProfile screenControllerProfile = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerProfile>(false);
                // The profile screen is pushed on the MENUS channel with an alpha transition.
                Singleton<ScreenManager>.Instance.ShowScreen(screenControllerProfile, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));

                // Show social panel
                ScreenControllerSocial screenControllerSocial = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSocial>(false);
                // The social screen is pushed on MENUSPOPUP with a zero duration and no transition
                // object.
                Singleton<ScreenManager>.Instance.ShowScreen(screenControllerSocial, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, 0.0f, null, null));
                // EndVisit runs after the social screen has been shown.
                screenControllerSocial.EndVisit();

                // Hide HUD
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
            }
        }

        /// <summary>
        /// Exists only to detach itself; it is subscribed by the two panel buttons before they call
        /// UpdateMissions.
        /// </summary>
        void OnMissionManagerOnMissionsUpdated()
        {
            MissionManager missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
            // Removing itself makes each subscription fire at most once.
            missionManager.OnMissionsUpdated -= OnMissionManagerOnMissionsUpdated;
        }

        /// <summary>
        /// Opens the missions screen on the clicked character's first listable mission, or
        /// retargets the screen when it is already open, then highlights that character and hides
        /// its exclamation. Nothing happens when the character has no listable mission.
        /// </summary>
        private void OnPersonnelButtonInputClickEvent(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            if (MissionManager.PlayingAnEvent)
            {
                return;
            }

            // The indexer throws if the button is not in the current lookup.
            string characterId = _buttonsForPersonnel[controlInput];
            MissionInstance missionInstanceToShow = GetMissionForCharacterId(characterId);

            if (missionInstanceToShow != null)
            {
                bool isMissionOpen = (ScreenControllerMissions.Controller != null && ScreenControllerMissions.Controller.gameObject.activeSelf);

                if (!isMissionOpen)
                {
                    // The screen is loaded before the static Controller is used, so the accessor
                    // can find it when the id is set.
                    ScreenControllerMissions screenMission = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerMissions>(false);
                    // The mission id is set before the screen is shown.
                    ScreenControllerMissions.Controller.SetMissionInstanceID(missionInstanceToShow.Id);
                    Singleton<ScreenManager>.Instance.ShowScreen(screenMission, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
                }
                else
                {
                    // While the screen is already visible, it is retargeted through the
                    // two-argument overload with true.
                    ScreenControllerMissions.Controller.SetMissionInstanceID(missionInstanceToShow.Id, true);
                }


                // Exactly one personnel highlight stays on: the clicked character's.
                foreach (string character in _personnelForSelected.Keys)
                {
                    if (character == characterId)
                    {
                        _personnelForSelected[character].SetActive(true);
                    }
                    else
                    {
                        _personnelForSelected[character].SetActive(false);
                    }
                }

                // Only the local marker is hidden; the next ShowPanelMissions recomputes it from
                // IsMissionDirty.
                _personnelForExclamation[characterId].SetActive(false);
            }
        }

        /// <summary>
        /// Resolves the clicked daily archetype to an active instance, then opens or retargets the
        /// missions screen, updates the highlights and clears that mission's exclamation.
        /// </summary>
        void OnDailyMissionButtonInputClickEvent(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            if (MissionManager.PlayingAnEvent)
            {
                return;
            }

            // The indexer throws if the button is not in the current lookup.
            string missionId = _dailyButtons[controlInput];
            MissionInstance missionInstanceToShow = null;

            foreach (MissionInstance instance in Singleton<BoardBehaviour>.Instance.MissionManager.ActiveMissions)
            {
                MissionArchetype missionArchetype = instance.Archetype as MissionArchetype;

                // The loop does not stop at the first match, so with two active instances of the
                // same archetype the last one is shown.
                if (missionArchetype.Id == missionId)
                {
                    missionInstanceToShow = instance;
                }
            }

            if (missionInstanceToShow != null)
            {
                bool isMissionOpen = (ScreenControllerMissions.Controller != null && ScreenControllerMissions.Controller.gameObject.activeSelf);

                if (!isMissionOpen)
                {
                    ScreenControllerMissions screenMission = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerMissions>(false);
                    ScreenControllerMissions.Controller.SetMissionInstanceID(missionInstanceToShow.Id);
                    Singleton<ScreenManager>.Instance.ShowScreen(screenMission, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
                }
                else
                {
                    ScreenControllerMissions.Controller.SetMissionInstanceID(missionInstanceToShow.Id, true);
                }


                // Exactly one daily highlight stays on: the clicked mission's.
                foreach (string mission in _dailySelecteds.Keys)
                {
                    if (mission == missionId)
                    {
                        _dailySelecteds[mission].SetActive(true);
                    }
                    else
                    {
                        _dailySelecteds[mission].SetActive(false);
                    }
                }

                // The clicked mission's exclamation is hidden before the remaining ones are
                // counted below.
                _dailyExclamations[missionId].SetActive(false);

                // Check if there is an unmarked daily mission left
                if (_view.DirtyDailyMissionsIcon.activeSelf)
                {
                    // The dirty daily icon is only ever turned off here: it stays on while any
                    // daily exclamation is still active. For example, with three exclamations of
                    // which two are already hidden, clicking the third hides the icon.
                    _newDailyMissionsAvailable = false;
                    foreach (GameObject newMissionPanel in _dailyExclamations.Values)
                    {
                        if (newMissionPanel.activeSelf)
                        {
                            _newDailyMissionsAvailable = true;
                            break;
                        }
                    }

                    _view.DirtyDailyMissionsIcon.SetActive(_newDailyMissionsAvailable);
                }
            }
        }
    }
}
