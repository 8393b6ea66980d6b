namespace Game.Screens
{
	using Framework.GUI;
	using Framework.GUI.Controller;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using UnityEngine;
	using Game.Docs.Shared;
	using Game.Docs.Shared.Archetypes;
	using Framework.IO.DocumentService;
	using Framework.Utils.Patterns;

	/// <summary>
	/// Missions Completed Screen View
	/// Shows after all objectives have been completed.
	/// </summary>
	public class ScreenViewMissionsCompleted : ScreenView
	{
		#region Serialized Variables

		/// <summary>
		/// The mission title.
		/// </summary>
		[SerializeField]
		private Text _missionTitle;
		
		/// <summary>
		/// the reward food field.
		/// </summary>
		[SerializeField]
		private Text _missionRewardFood;
		
		/// <summary>
		/// The reward coins field.
		/// </summary>
		[SerializeField]
		private Text _missionRewardCoins;

		/// <summary>
		/// The reward premium field.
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
		/// The claim reward button
		/// </summary>
		[SerializeField]
		private ControlInput _claimButton;

		/// <summary>
		/// The x duplicate coin button
		/// </summary>
		[SerializeField]
		private ControlInput _duplicateCoins;

		/// <summary>
		/// The Description
		/// </summary>
		[SerializeField]
		private Text _missionText;

		/// <summary>
		/// The y header
		/// </summary>
		[SerializeField]
		private GameObject _missionHeaderFinished;

		/// <summary>
		/// The y Panel background
		/// </summary>
		[SerializeField]
		private GameObject _panelBackground;

		/// <summary>
		/// The y glow rays that are just needed in completed panel but made generic
		/// </summary>
		[SerializeField]
		private GameObject _glowRays;

		/// <summary>
		/// The character root for the characters images
		/// </summary>
		[SerializeField]
		private GameObject _charactersRoot;

		/// <summary>
		/// The characters.
		/// </summary>
		[SerializeField]
		private Dictionary<string, GameObject> _characters;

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
		#endregion

		#region Getters/Setters

		/// <summary>
		/// Gets the mission title text field.
		/// /// </summary>
		/// <value>The messsion title.</value>
		public Text MissionTitle
		{
			get
			{
				return _missionTitle;
			}
		}

		/// <summary>
		/// Gets the food feild of the Mission reward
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
		/// Gets the coin feild of the Mission reward
		/// </summary>
		/// <value>The coin reward premium</value>
		public Text MissionRewardPremium
		{
			get
			{
				return _missionRewardPremium;
			}
		}

		/// <summary>
		/// PGets the xp field of the mission reward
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
		/// Gets the mission reward coins object.
		/// </summary>
		/// <value>The mission reward coins object.</value>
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
		/// Gets the mission reward xp object.
		/// </summary>
		/// <value>The mission rward xp object.</value>
		public GameObject MissionRewardXpObject
		{
			get
			{
				return _missionRewardXpObject;
			}
		}

		/// <summary>
		/// Gets the claim button.
		/// </summary>
		/// <value>The claim reward button.</value>
		public ControlInput ClaimButton
		{
			get
			{
				return _claimButton;
			}
		}

		/// <summary>
		/// Gets the mission text field
		/// </summary>
		/// <value>The mission description text field.</value>
		public Text MissionText
		{
			get
			{
				return _missionText;
			}
		}

		/// <summary>
		/// Gets the duplciate coins control button
		/// </summary>
		/// <value>The duplicate coins control input button</value>
		public ControlInput DuplicateCoinsButton
		{
			get
			{
				return _duplicateCoins;
			}
		}

		/// <summary>
		/// Gets the y header.
		/// </summary>
		/// <value>The y header.</value>
		public GameObject MissionHeaderFinished
		{
			get
			{
				return _missionHeaderFinished;
			}
		}

		/// <summary>
		/// Gets the y Panel background.
		/// </summary>
		/// <value>The y Panel background.</value>
		public GameObject PanelBackground
		{
			get
			{
				return _panelBackground;
			}
		}

		/// <summary>
		/// Gets the y Glow Rays.
		/// </summary>
		/// <value>The y Glow Rays.</value>
		public GameObject GlowRays
		{
			get
			{
				return _glowRays;
			}
		}

		/// <summary>
		/// Gets the characters root gameobject.
		/// </summary>
		/// <value>The characters root.</value>
		public GameObject CharactersRoot
		{
			get
			{
				return _charactersRoot;
			}
		}

		/// <summary>
		/// Gets the characters.
		/// </summary>
		/// <value>The characters.</value>
		[HideInInspector]
		public Dictionary<string, GameObject> Characters
		{
			get
			{
				return _characters;
			}
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Setups the screen.
		/// </summary>
		public void SetupScreen()
		{
			//get all personnel images by their archtypeId
			this._characters = new Dictionary<string, GameObject>();
			// Without a root there are no character images to index, so the dictionary stays empty
			// but is not null.
			if (this.CharactersRoot != null)
			{
				// Character images are indexed from the archetype document named "ArchetypeDB";
				// this lookup runs only when a root is assigned.
				var db = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

				foreach (var archetype in db.Characters.Values)
				{
					// Only personnel archetypes are indexed; characters with any other role never
					// get an entry.
					if (archetype.Role == eCharacterRole.Personnel)
					{
						// Characters are found by the archetype id, which must equal the name of a
						// direct child of the root; archetypes without a matching child are
						// skipped.
						var charObject = this.CharactersRoot.transform.FindChild(archetype.Id);

						if (charObject != null)
						{
							// Dictionary.Add throws if the same id is added twice, so two
							// personnel archetypes sharing an id would make setup fail.
							this.Characters.Add(archetype.Id, charObject.gameObject);
						}
					}
				}
			}
		}
		#endregion
	}
}
