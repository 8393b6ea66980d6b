namespace Game.Screens
{
	using System.Collections.Generic;
	using Framework.GUI;
	using Framework.GUI.Controller;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Map Screen View
	/// </summary>
	public class ScreenViewMapHUD : ScreenView
	{
	    /// <summary>
	    /// Gets or sets the mission grid resize.
	    /// </summary>
	    /// <value>The mission grid resize.</value>
	    public MissionGridResize MissionGridResize;

        /// <summary>
        /// The daily mission grid resize
        /// </summary>
	    public MissionGridResize DailyMissionGridResize;

	    /// <summary>
		/// The main screen mission button (open the mission panel)
		/// </summary>
		[SerializeField]
		private ControlInput _missionButton;

        /// <summary>
        /// The main screen daily mission button (open the mission panel)
        /// </summary>
        [SerializeField]
        private ControlInput _dailyMissionButton;

	    /// <summary>
		/// The panel on the main screen witch contain the missions button
		/// </summary>
		[SerializeField]
		private GameObject _groupMissions;

		/// <summary>
		/// The back visit mode button
		/// </summary>
		[SerializeField]
		private ControlInput _backVisitModeButton;

		/// <summary>
		/// Holds the dirty marker (Exclamation Mark) for the mission button
		/// </summary>
		[SerializeField]
		private GameObject _dirtyMissionsIcon;

		/// <summary>
		/// Holds the dirty marker (Exclamation Mark) for the daily mission button
		/// </summary>
		[SerializeField]
        private GameObject _dirtyDailyMissionsIcon;

		/// <summary>
		/// The panel witch contains all the mission buttons
		/// </summary>
		[SerializeField]
		private GameObject _panelMissions;

		/// <summary>
		/// The panel witch contains the daily mission buttons
		/// </summary>
		[SerializeField]
        private GameObject _panelDailyMissions;

        /// <summary>
        /// Animator for the missions panel
        /// </summary>
		[SerializeField]
        private Animator _panelMissionsAnimator;

        /// <summary>
        /// Animator for daily missions panel
        /// </summary>
        [SerializeField]
        private Animator _panelDailyMissionsAnimator;

		/// <summary>
		/// The event button
		/// </summary>
		[SerializeField]
		private ControlInput _buttonEvent;

		/// <summary>
		/// A list of panel gameobject witch contains the buttons for each missions
		/// </summary>
		[SerializeField]
		private List<GameObject> _missionButtonPanels = new List<GameObject>();

		/// <summary>
		/// A list of panel gameobject witch contains the buttons for each daily missions
		/// </summary>
		[SerializeField]
		private List<GameObject> _dailyMissionButtonPanels = new List<GameObject>();

		/// <summary>
		/// The list of buttons witch trigger the onClick action
		/// </summary>
		[SerializeField]
		private List<ControlInput> _missionButtons = new List<ControlInput>();

		/// <summary>
		/// The list of daily mission button
		/// </summary>
		[SerializeField]
        private List<ControlInput> _dailyMissionButtons = new List<ControlInput>();

		/// <summary>
		/// The list of exclamation mark witch shows if the mission is claimable
		/// </summary>
		[SerializeField]
		private List<GameObject> _missionPanelExclamations = new List<GameObject>();

		/// <summary>
		/// The list of daily missions exlamations
		/// </summary>
		[SerializeField]
        private List<GameObject> _dailyMissionPanelExclamations = new List<GameObject>();

		/// <summary>
		/// The list of selected object
		/// </summary>
		[SerializeField]
		private List<GameObject> _missionPanelSelected = new List<GameObject>();

		/// <summary>
		/// The list of daily mission selected item (cursor)
		/// </summary>
		[SerializeField]
        private List<GameObject> _dailyMissionPanelSelected = new List<GameObject>();

		/// <summary>
		/// the character images
		/// </summary>
		[SerializeField]
		private List<Image> _characterImages = new List<Image>();

		/// <summary>
		/// the event images.
		/// </summary>
		[SerializeField]
		private List<Image> _eventImages = new List<Image>();

		/// <summary>
		/// The stars on. to unlock
		/// </summary>
		[SerializeField]
		private List<GameObject> _starsOff = new List<GameObject>();

		/// <summary>
		/// The stars on. To show required level
		/// </summary>
		[SerializeField]
		private List<GameObject> _starsOn = new List<GameObject>();

		/// <summary>
		/// the text for time remaining
		/// </summary>
		[SerializeField]
		private Text _eventTimer;

		/// <summary>
		/// The progress bar for items collected.
		/// </summary>
		[SerializeField]
		private Image _progressBar;

	    /// <summary>
	    /// The progress bar for bonus items collected
	    /// </summary>
	    [SerializeField]
	    private Image _progressBarBonus;

	    /// <summary>
		/// The event drop info ui.
		/// </summary>
		[SerializeField]
		private GameObject _eventInfo;

		/// <summary>
		/// The exclamation.
		/// </summary>
		[SerializeField]
		private GameObject _exclamation;

		/// <summary>
		/// Gets the daily missions button
		/// </summary>
		/// <value>main screen mission button</value>
		public ControlInput DailyMissionButton
        {
            get
            {
                return _dailyMissionButton;
            }
        }

		/// <summary>
		/// Gets the missions button
		/// </summary>
		/// <value>main screen mission button</value>
		public ControlInput MissionButton
		{
			get
			{
				return _missionButton;
			}
		}

		/// <summary>
		/// Gets the group missions.
		/// </summary>
		/// <value>The group missions.</value>
		public GameObject GroupMissions
		{
			get
			{
				return _groupMissions;
			}
		}

		/// <summary>
		/// Gets the back from visit mode button
		/// </summary>
		/// <value>The back visit mode button</value>
		public ControlInput BackVisitModeButton
		{
			get
			{
				return _backVisitModeButton;
			}
		}

		/// <summary>
		/// Gets the dirty daily missions icon (Red Exlamation Mark)
		/// </summary>
		/// <value>The exclamation mark for the mission button</value>
		public GameObject DirtyDailyMissionsIcon
        {
            get
            {
                return _dirtyDailyMissionsIcon;
            }
        }

		/// <summary>
		/// Gets the dirty mission icon (Red Exlamation Mark)
		/// </summary>
		/// <value>The exlamation mark for the mission button</value>
		public GameObject DirtyMissionsIcon
		{
			get
			{
				return _dirtyMissionsIcon;
			}
		}

		/// <summary>
		/// Gets or sets the panel daily missions
		/// </summary>
		/// <value>The panel witch countains the daily mission buttons</value>
		public GameObject PanelDailyMissions
		{
			get
			{
				return _panelDailyMissions;
			}

			set
			{
				_panelDailyMissions = value;
			}
		}


        /// <summary>
		/// Gets or sets the panel mission
		/// </summary>
		/// <value>The panel witch contains the mission buttons</value>    
		public GameObject PanelMissions
		{
			get
			{
				return _panelMissions;
			}

			set
			{
				_panelMissions = value;
			}
		}

        /// <summary>
        /// Gets the panel missions animator.
        /// </summary>
        /// <value>The panel missions animator.</value>
		public Animator PanelDailyMissionsAnimator
		{
			get
			{
				return _panelDailyMissionsAnimator;
			}
		}

        /// <summary>
        /// Gets the panel missions animator.
        /// </summary>
        /// <value>The panel missions animator.</value>
        public Animator PanelMissionsAnimator
		{
			get
			{
				return _panelMissionsAnimator;
			}
		}

		/// <summary>
		/// Gets or sets the daily mission button panels
		/// </summary>
		/// <value>A list of daily missions panel</value>
		public List<GameObject> DailyMissionButtonPanels
		{
			get
			{
				return this._dailyMissionButtonPanels;
			}

			set
			{
				this._dailyMissionButtonPanels = value;
			}
		}

		/// <summary>
		/// Gets or sets the mission button panels list.
		/// </summary>
		/// <value>A list of panel for each missions</value>
		public List<GameObject> MissionButtonPanels
		{
			get
			{
				return this._missionButtonPanels;
			}

			set
			{
				this._missionButtonPanels = value;
			}
		}

		/// <summary>
		/// Gets or sets the daily mission buttons.
		/// </summary>
		/// <value>A list of daily mission button</value>
		public List<ControlInput> DailyMissionButtons
		{
			get
			{
				return this._dailyMissionButtons;
			}

			set
			{
				this._dailyMissionButtons = value;
			}
		}

		/// <summary>
		/// Gets or sets the mission buttons.
		/// </summary>
		/// <value>A list of all the button witch trigger the onClick</value>
		public List<ControlInput> MissionButtons
		{
			get
			{
				return this._missionButtons;
			}

			set
			{
				this._missionButtons = value;
			}
		}

		/// <summary>
		/// Gets or sets the daily mission panel exclamations
		/// </summary>
		/// <value>A list of daily mission exclamation</value>
		public List<GameObject> DailyMissionPanelExclamations
		{
			get
			{
				return this._dailyMissionPanelExclamations;
			}

			set
			{
				this._dailyMissionPanelExclamations = value;
			}
		}

		/// <summary>
		/// Gets or sets the mission panel exclamations.
		/// </summary>
		/// <value>A list of all the missions exclamations</value>
		public List<GameObject> MissionPanelExclamations
		{
			get
			{
				return this._missionPanelExclamations;
			}

			set
			{
				this._missionPanelExclamations = value;
			}
		}

		/// <summary>
        /// Gets or sets the daily mission panel selected
        /// </summary>
        /// <value>the cursor object of the daily mission button</value>
		public List<GameObject> DailyMissionPanelSelected
		{
			get
			{
				return this._dailyMissionPanelSelected;
			}

			set
			{
				this._dailyMissionPanelSelected = value;
			}
		}

		/// <summary>
		/// Gets or sets the mission panel selected.
		/// </summary>
		/// <value>The mission panel selected (cursors)</value>
		public List<GameObject> MissionPanelSelected
		{
			get
			{
				return this._missionPanelSelected;
			}

			set
			{
				this._missionPanelSelected = value;
			}
		}

		/// <summary>
        /// Gets or sets the event ControlInput Button
        /// </summary>
        /// <value>the ControlInput object witch triger the onClick</value>
		public ControlInput ButtonEvent
		{
			get
			{
				return _buttonEvent;
			}

			set
			{
				_buttonEvent = value;
			}
		}

		/// <summary>
		/// Gets or sets the character images.
		/// </summary>
		/// <value>The character images.</value>
		public List<Image> CharacterImages
		{
			get
			{
				return _characterImages;
			}

			set
			{
				_characterImages = value;
			}
		}

		/// <summary>
		/// Gets or sets the event images.
		/// </summary>
		/// <value>The event images.</value>
		public List<Image> EventImages
		{
			get
			{
				return _eventImages;
			}

			set
			{
				_eventImages = value;
			}
		}

		/// <summary>
		/// Gets or sets the stars off.
		/// </summary>
		/// <value>The stars off.</value>
		public List<GameObject> StarsOff
		{
			get
			{
				return _starsOff;
			}

			set
			{
				_starsOff = value;
			}
		}

		/// <summary>
		/// Gets or sets the stars on.
		/// </summary>
		/// <value>The stars on.</value>
		public List<GameObject> StarsOn
		{
			get
			{
				return _starsOn;
			}

			set
			{
				_starsOn = value;
			}
		}

		/// <summary>
		/// Gets or sets the event timer.
		/// </summary>
		/// <value>The event timer.</value>
		public Text EventTimer
		{
			get
			{
				return _eventTimer;
			}

			set
			{
				_eventTimer = value;
			}
		}

		/// <summary>
		/// Gets or sets the progress bar.
		/// </summary>
		/// <value>The progress bar.</value>
		public Image ProgressBar
		{
			get
			{
				return _progressBar;
			}

			set
			{
				_progressBar = value;
			}
		}

	    /// <summary>
	    /// Gets or sets the progress bar for bonus items collected
	    /// </summary>
	    /// <value>The progress bar for bonus items collected.</value>
	    public Image ProgressBarBonus
	    {
	        get
	        {
	            return _progressBarBonus;
	        }

	        set
	        {
	            _progressBarBonus = value;
	        }
	    }

		/// <summary>
		/// Gets or sets the event info.
		/// </summary>
		/// <value>The event info.</value>
		public GameObject EventInfo
		{
			get
			{
				return _eventInfo;
			}

			set
			{
				_eventInfo = value;
			}
		}

		/// <summary>
		/// Gets or sets the exclamation.
		/// </summary>
		/// <value>The exclamation.</value>
		public GameObject Exclamation
		{
			get
			{
				return _exclamation;
			}

			set
			{
				_exclamation = value;
			}
		}

		/// <summary>
		/// Gets the panel sample for the specific personnel
		/// </summary>
		/// <returns>The panel</returns>
		/// <param name="personnelId">Personnel identifier</param>
		public GameObject GetPanelForPersonnelId(string personnelId)
        {
            // Panels are matched by their own GameObject name, so each panel in the list must be
            // named exactly after the personnel id it represents; the first match wins, so
            // duplicate names make later panels unreachable.
            for (var i = 0; i < this._missionButtonPanels.Count; i++)
            {
                if (this._missionButtonPanels[i].name == personnelId)
                {
                    return this._missionButtonPanels[i];
                }
            }

            // Null means no panel carries this id, and callers must check for it before using the
            // result.
            return null;
        }

        /// <summary>
        /// Gets the daily mission panel for the specific id
        /// </summary>
        /// <returns>The panel object</returns>
        /// <param name="dailyId">dailys identifier</param>
        public GameObject GetPanelForDailyId(string dailyId)
        {
            // Daily panels follow the same naming rule as mission panels: the GameObject name must
            // equal the daily id, and the first panel with that name is returned.
            for (int i = 0; i < _dailyMissionButtonPanels.Count; i++)
            {
                if (_dailyMissionButtonPanels[i].name == dailyId)
                {
                    return _dailyMissionButtonPanels[i];
                }
            }

            // Null is returned when no daily panel is named after the id.
            return null;
        }

        /// <summary>
        /// Gets the button sample for the specific personnel
        /// </summary>
        /// <returns>The button ControlInput</returns>
        /// <param name="personnelId">Personnel identifier</param>
        public ControlInput GetButtonForPersonnelId(string personnelId)
        {
            // Buttons are matched by the name of their parent object, not their own, so each
            // button must sit directly under the panel named after the personnel id. A button with
            // no parent throws here.
            for (var i = 0; i < this._missionButtons.Count; i++)
            {
                // The match uses the immediate parent only, so nesting the button one level deeper
                // in the hierarchy breaks the lookup.
                var tempObject = this._missionButtons[i].transform.parent.gameObject;

                if (tempObject.name == personnelId)
                {
                    return this._missionButtons[i];
                }
            }

            // Null is returned when no button's parent carries the id.
            return null;
        }

        /// <summary>
        /// Gets the daily mission button controlinput
        /// </summary>
        /// <returns>Button ControlInput</returns>
        /// <param name="dailyId">Daily id</param>
        public ControlInput GetButtonForDailyId(string dailyId)
        {
            // Daily buttons are also matched by their immediate parent's name, so each must be a
            // direct child of the daily panel named after the id.
            for (int i = 0; i < _dailyMissionButtons.Count; i++)
            {
                var tempObject = _dailyMissionButtons[i].transform.parent.gameObject;
                if (tempObject.name == dailyId)
                {
                    return _dailyMissionButtons[i];
                }
            }

            // Null is returned when no daily button sits under a panel with this id.
            return null;
        }

        /// <summary>
        /// Gets the exclamation sample for the specific personnel id
        /// </summary>
        /// <returns>The exclamation object</returns>
        /// <param name="personnelId">Personnel identifier</param>
        public GameObject GetExclamationForPersonnelId(string personnelId)
        {
            // Exclamation marks are found through their parent's name, so each must be a direct
            // child of the mission panel whose name is the personnel id.
            for (var i = 0; i < this._missionPanelExclamations.Count; i++)
            {
                var tempObject = this._missionPanelExclamations[i].transform.parent.gameObject;
                if (tempObject.name == personnelId)
                {
                    return this._missionPanelExclamations[i];
                }
            }

            // Null is returned when no exclamation sits under a matching panel.
            return null;
        }

        /// <summary>
        /// Gets the exclamation object for the specified daily mission
        /// </summary>
        /// <returns>The exclamation object</returns>
        /// <param name="dailyId">The daily identifier</param>
        public GameObject GetExclamationForDailyId(string dailyId)
        {
            // This uses the same rule as the mission exclamations: the parent's name must equal
            // the daily id.
            for (int i = 0; i < _dailyMissionPanelExclamations.Count; i++)
            {
                var tempObject = _dailyMissionPanelExclamations[i].transform.parent.gameObject;
                if (tempObject.name == dailyId)
                {
                    return _dailyMissionPanelExclamations[i];
                }
            }

            // Null is returned when no daily exclamation is found.
            return null;
        }

		/// <summary>
		/// Gets the selected sample for the specific personnel id
		/// </summary>
		/// <returns>The selected sample.</returns>
		/// <param name="personnelId">Personnel identifier.</param>
		public GameObject GetSelectedForPersonnelId(string personnelId)
		{
			// Selection cursors are found by their direct parent's name, so each cursor must be a
			// child of the panel named after the personnel id.
			for (var i = 0; i < this._missionPanelSelected.Count; i++)
			{
				var tempObject = this._missionPanelSelected[i].transform.parent.gameObject;
				if (tempObject.name == personnelId)
				{
					return this._missionPanelSelected[i];
				}
			}

			// Null is returned when no cursor sits under a matching panel.
			return null;
		}

        /// <summary>
        /// Returns the selection cursor of the daily panel whose name equals the id, matched
        /// through the cursor's direct parent, or null when there is no match.
        /// </summary>
        public GameObject GetSelectedForDailyId(string dailyId)
        {
            for (int i = 0; i < _dailyMissionPanelSelected.Count; i++)
            {
                var tempObject = _dailyMissionPanelSelected[i].transform.parent.gameObject;
                if (tempObject.name == dailyId)
                {
                    return _dailyMissionPanelSelected[i];
                }
            }

            // Null is returned when no daily cursor sits under a matching panel.
            return null;
        }
	}
}
