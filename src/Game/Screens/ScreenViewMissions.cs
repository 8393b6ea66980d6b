namespace Game.Screens
{
	using System.Collections.Generic;
	using Framework.GUI;
	using Framework.GUI.Controller;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Missions Screen View
	/// after purchasing a personnel
	/// </summary>
	public class ScreenViewMissions : ScreenView
	{
		#region Variables
		/// <summary>
		/// The mission background raw image.
		/// </summary>
		[SerializeField]
		private RawImage _backgroundRawImage;

		/// <summary>
		/// The mission title.
		/// </summary>
		[SerializeField]
		private Text _missionTitle;

		/// <summary>
		/// the reward food feild.
		/// </summary>
		[SerializeField]
		private Text _missionRewardFood;

		/// <summary>
		/// The reward coins feild.
		/// </summary>
		[SerializeField]
		private Text _missionRewardCoins;

		/// <summary>
		/// The reward premium field
		/// </summary>
		[SerializeField]
		private Text _missionRewardPremium;

		/// <summary>
		/// The reward xp field.
		/// </summary>
		[SerializeField]
		private Text _missionRewardXp;

		/// <summary>
		/// The reward food object.
		/// </summary>
		[SerializeField]
		private GameObject _missionRewardFoodObject;

		/// <summary>
		/// The reward coins object.
		/// </summary>
		[SerializeField]
		private GameObject _missionRewardCoinsObject;

		/// <summary>
		/// The reward premium object.
		/// </summary>
		[SerializeField]
		private GameObject _missionRewardPremiumObject;

		/// <summary>
		/// The reward xp object.
		/// </summary>
		[SerializeField]
		private GameObject _missionRewardXpObject;

		/// <summary>
		/// The exit button
		/// </summary>
		[SerializeField]
		private ControlInput _exitButton;

		/// <summary>
		/// The Description
		/// </summary>
		[SerializeField]
		private Text _missionText;

		/// <summary>
		/// The y header
		/// </summary>
		[SerializeField]
		private GameObject _missionHeader;

		/// <summary>
		/// The panel background
		/// </summary>
		[SerializeField]
		private GameObject _panelBackground;

		/// <summary>
		/// The y glow rays that are just needed in completed panel but made generic
		/// </summary>
		[SerializeField]
		private GameObject _glowRays;

		/// <summary>
		/// The list of Objectives.
		/// </summary>
		public List<GameObject> Objectives = new List<GameObject>();

		/// <summary>
		/// The list of Objective ticks.
		/// </summary>
		public List<GameObject> ObjectiveTicks = new List<GameObject>();

		/// <summary>
		/// The list of Objective texts.
		/// </summary>
		public List<Text> ObjectiveTexts = new List<Text>();

		/// <summary>
		/// The list of Objective skip buttons.
		/// </summary>
		public List<ControlInput> ObjectiveSkipButtons = new List<ControlInput>();

		/// <summary>
		/// The list of Objective skip button texts.
		/// </summary>
		public List<Text> ObjectiveSkipButtonTexts = new List<Text>();
		#endregion

	    #region Getters/Setters
		/// <summary>
		/// Gets the messsion title
		/// </summary>
		/// <value>The mission title.</value>
		public Text MissionTitle
		{
			get
			{
				return _missionTitle;
			}
		}

		/// <summary>
		/// Gets the mission reward food.
		/// </summary>
		/// <value>The mission reward food.</value>
		public Text MissionRewardFood
		{
			get
			{
				return _missionRewardFood;
			}
		}

		/// <summary>
		/// Gets the mission reward coins.
		/// </summary>
		/// <value>The mission reward coins.</value>
		public Text MissionRewardCoins
		{
			get
			{
				return _missionRewardCoins;
			}
		}

		/// <summary>
		/// Gets the mission reward premium
		/// </summary>
		/// <value>The mission reward premium</value>
		public Text MissionRewardPremium
		{
			get
			{
				return _missionRewardPremium;
			}
		}

		/// <summary>
		/// Gets the misson reward xp.
		/// </summary>
		/// <value>The mission reward xp.</value>
		public Text MissionRewardXp
		{
			get
			{
				return _missionRewardXp;
			}
		}

		/// <summary>
		/// Gets the mission reward food object.
		/// </summary>
		/// <value>The mission reward food object.</value>
		public GameObject MissionRewardFoodObject
		{
			get
			{
				return _missionRewardFoodObject;
			}
		}

		/// <summary>
		/// Gets the mision reward coins object.
		/// </summary>
		/// <value>The misson reward coins object.</value>
		public GameObject MissionRewardCoinsObject
		{
			get
			{
				return _missionRewardCoinsObject;
			}
		}

		/// <summary>
		/// Gets the mission reward premium object
		/// </summary>
		/// <value>The mission reward premium object</value>
		public GameObject MissionRewardPremiumObject
		{
			get
			{
				return _missionRewardPremiumObject;
			}
		}

		/// <summary>
		/// Gets the miston reward xp object.
		/// </summary>
		/// <value>The mission reward xp object.</value>
		public GameObject MissionRewardXpObject
		{
			get
			{
				return _missionRewardXpObject;
			}
		}

		/// <summary>
		/// Gets the exit button.
		/// </summary>
		/// <value>The exit button.</value>
		public ControlInput ExitButton
		{
			get
			{
				return _exitButton;
			}
		}

		/// <summary>
		/// Gets the mission description text
		/// </summary>
		/// <value>The mission text.</value>
		public Text MissionText
		{
			get
			{
				return _missionText;
			}
		}

		/// <summary>
		/// Gets the mission header background.
		/// </summary>
		/// <value>The mission header.</value>
		public GameObject MissionHeader
		{
			get
			{
				return _missionHeader;
			}
		}

		/// <summary>
		/// Gets the mission Panel background.
		/// </summary>
		/// <value>The mission Panel background.</value>
		public GameObject PanelBackground
		{
			get
			{
				return _panelBackground;
			}
		}

		/// <summary>
		/// Gets the mission Glow Rays.
		/// </summary>
		/// <value>The mission Glow Rays.</value>
		public GameObject GlowRays
		{
			get
			{
				return _glowRays;
			}
		}

		/// <summary>
		/// Gets the background raw image
		/// </summary>
		/// <value>The background raw image.</value>
		public RawImage BackgroundRawImage
		{
			get
			{
				return _backgroundRawImage;
			}
		}
		#endregion
	}
}
