/*
 * Runs the screen where the player sees an animal's stats, locks up to four of them and pays to
 * investigate the animal. Loading the screen and picking an animal both go through Setup, which
 * clears the locks and fills the view. Toggling a lock changes both the lock flags and the counter
 * of locked stats, and the counter sets the cost shown. Investigating and renaming start server
 * tasks that show the loading screen, and their end callbacks hide it and redraw the view.
 */
using UnityEngine;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Framework.Analytics;
using Game.Docs.Shared;
using Framework.Localize;
using Game.Tasks;

using UnityEngine.EventSystems;

namespace Game.Screens
{
	/// <summary>
	/// Owns the stats screen state: the animal on display, which of its four stats are locked and
	/// how many.
	/// </summary>
	public class ScreenControllerStats : ScreenController
	{
		private ScreenViewStats _view;
		private AnimalInstance _selectedAnimal = null;
		/// <summary>
		/// One flag per stat slot, indexed like the lock toggles; it is passed as is to
		/// InvestigateAnimalTask.
		/// </summary>
		private bool[] _lockedStats = {false, false, false, false};

		/// <summary>
		/// Kept in step with the true entries of _lockedStats by OnLockValueChanged and set back to
		/// 0 by ResetLocks; it selects the cost in GetCost.
		/// </summary>
		private int _statsLockedCount;

		//---------------------------------------------------------
		// Instantiation / Dispose
		//---------------------------------------------------------
		public ScreenControllerStats() : base()
		{
		}

		//---------------------------------------------------------
		// Public Methods
		//---------------------------------------------------------
		public override string SceneName	{ get { return "Scr_Stats"; }  }

		public override ScreenManager.PersistenceHint Persistence	
		{
			get
			{
				return ScreenManager.PersistenceHint.Default;
			}
		}

		public override string AudioName 
		{
			get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; }
		}

		public override bool AudioOverrides 
		{ 
			get { return false; }
		}

		public override string WorldCameraName { get { return string.Empty; } }

		/// <summary>
		/// Returns the screen that the ScreenManager loads or already holds, so callers can reach
		/// it before it is shown.
		/// </summary>
		public static ScreenControllerStats Controller
		{
			get { return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerStats>(false); }
		}


		/// <summary>
		/// Only stores the animal; the view is filled from it later, when Setup runs from
		/// OnScreenLoaded.
		/// </summary>
		public void SetupSelectedAnimal(AnimalInstance animalInstance)
		{
			_selectedAnimal = animalInstance;
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			// The view must be cast before Setup, because every view method below reads _view.
			_view = View as ScreenViewStats;
			Setup();
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if(bEnable)
			{
				// Each handler is removed before it is added, so gaining focus more than once
				// still leaves a single subscription per button.
				_view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnExitButtonClickCallback;

				_view.SelectAnimalButton.OnInputClickEvent -= OnSelectAnimalButtonClickCallback;
				_view.SelectAnimalButton.OnInputClickEvent += OnSelectAnimalButtonClickCallback;

				_view.InfoButton.OnInputClickEvent -= OnInfoButtonClickCallback;
				_view.InfoButton.OnInputClickEvent += OnInfoButtonClickCallback;

				_view.CloseHelpPopupButton.OnInputClickEvent -= OnAcceptButtonPopup;
				_view.CloseHelpPopupButton.OnInputClickEvent += OnAcceptButtonPopup;

				_view.InvestigateButton.OnInputClickEvent -= OnInvestigateAnimalClickCallback;
				_view.InvestigateButton.OnInputClickEvent += OnInvestigateAnimalClickCallback;

				_view.NameTextField.onEndEdit.RemoveAllListeners();
				_view.NameTextField.onEndEdit.AddListener(SetAnimalInstanceNameEndedCallback);

				// Toggle i is bound to stat slot i, so LockToggles, _lockedStats, StatBackgrounds
				// and LockGameObjects share one index.
				for (int i = 0; i < _view.LockToggles.Length; ++i)
				{
					int id = i; //Closure doesn't make instances of variables inside a loop. Store the value.
					_view.LockToggles[i].onValueChanged.RemoveAllListeners();
					_view.LockToggles[i].onValueChanged.AddListener((active) => { OnLockValueChanged(active, id); });
				}
			} else {
				// Unsubscribing

				_view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.SelectAnimalButton.OnInputClickEvent -= OnSelectAnimalButtonClickCallback;
				_view.InfoButton.OnInputClickEvent -= OnInfoButtonClickCallback;
				_view.InvestigateButton.OnInputClickEvent -= OnInvestigateAnimalClickCallback;
				_view.NameTextField.onEndEdit.RemoveAllListeners();
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();
		}

		private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Ignores the click while screens are changing or loading.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
		}

		private void OnInvestigateAnimalClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (_selectedAnimal != null)
			{
				// The task gets the current lock flags, so the stats the player locked go with the
				// request. Its result comes back through InvestigateAnimalTaskEndedCallback.
				InvestigateAnimalTask investigateAnimalTask = new InvestigateAnimalTask(_selectedAnimal,_lockedStats);
				investigateAnimalTask.OnTaskEnded += InvestigateAnimalTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(investigateAnimalTask);
				
				Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
				// The loading screen stays up until the task's end callback hides it.
				ScreenControllerServerLoading.Show();
			}
		}

		private void OnInfoButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			_view.HelpPopupObject.SetActive(true);
		}

		private void OnAcceptButtonPopup(IControlInput controlInput, PointerEventData eventData)
		{
			_view.HelpPopupObject.SetActive(false);
		}


		private void OnSelectAnimalButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			ScreenControllerSelectAnimal selectAnimalScreen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSelectAnimal>(false);
			selectAnimalScreen.SetOnAnimalClickedCallback(OnAnimalButtonClickCallback);
			// The picker is pushed on the popup channel, and OnAnimalButtonClickCallback closes
			// that channel once an animal is picked.
			ScreenManager.ShowParameters showParameters = new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null);
			Singleton<ScreenManager>.Instance.ShowScreen(selectAnimalScreen, showParameters);
		}

		private void OnLockValueChanged(bool lockActive, int id)
		{
			// Background alpha and checkmark are updated first, then the flag and the counter. The
			// cost text is then recomputed from the new count.
			SetLockToogleVisible(lockActive, id);
			_lockedStats[id] = lockActive;
			if(lockActive){
				++_statsLockedCount;
			}else{
				--_statsLockedCount;
			}
			_view.CostText.text = GetCost(_statsLockedCount).ToString();

			//Show the locked fields if someone can see.
			if (_statsLockedCount == 3)
			{
				for (int i = 0; i < _view.LockGameObjects.Length; ++i)
				{
					_view.LockGameObjects[i].SetActive(_lockedStats[i]);
				}
			}else{
				SetLockersVisible(true);
			}
		}

		/// <summary>
		/// Method to disable the visibility in the locks options
		/// </summary>
		/// <param name="id"> id of the field to modify the alpha (visibility) </param>
		/// <param name="visible"> bool to signalize if it will be visible or not </param>
		private void SetLockToogleVisible(bool visible, int id)
		{
			// An unlocked slot gets 0.5 alpha and no checkmark. A locked slot gets 0.25 alpha and
			// a visible checkmark.
			if (visible == false)
			{
				_view.StatBackgrounds[id].color = new Color(1f, 1f, 1f, 0.5f);
				_view.LockToggles[id].graphic.enabled = false;
			}
			else
			{
				_view.StatBackgrounds[id].color = new Color(1f, 1f, 1f, 0.25f);
				_view.LockToggles[id].graphic.enabled = true;
			}
		}


		/// <summary>
		/// Callback method that a animal is selected in the list
		/// </summary>
		private void OnAnimalButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The picker popup is closed before the view is rebuilt.
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);

			//Update the selected animal
			ItemArchetypeView archetypeView = controlInput.Tag as ItemArchetypeView;
			// The picked entry carries its AnimalInstance on the clicked control's Tag. Setup then
			// clears any locks from the last animal.
			_selectedAnimal = archetypeView.AnimalInstance;

			//Setup the screen information.
			Setup();
		}

		private void InvestigateAnimalTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			if (result is InvestigateAnimalTaskResult)
			{
				InvestigateAnimalTaskResult investigateResult = result as InvestigateAnimalTaskResult;

				if (investigateResult.IsOK)
				{
					//Unlock the player ability to see all the values if is the first investigation.
					if(!_selectedAnimal.HasBeenIdentified())
					{
						SetLockersVisible(true);
					}

					// The task returns its own instance, and this screen shows that instance from
					// here on.
					_selectedAnimal = investigateResult.AnimalInstance;

					ShowAnimalSelectedStats();
					// The analytics event records the lock count and its cost at the time the task
					// ended.
					Singleton<AppStatsManager>.Instance.NewEvent("Other", "InvestigateAnimal", "Block " + _statsLockedCount.ToString(), GetCost(_statsLockedCount));
				}
				else
				{
					// Only NotEnoughCoins and NotEnoughPremiumCoins open an out-of-resources popup, for coins and
					// premium coins. Any other failure only hides the loader.
					if (investigateResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughCoins)
					{
						ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
					}
					else if (investigateResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins)
					{
						ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
					}
				}
			}
		}

		private void SetAnimalInstanceNameEndedCallback(string strName)
		{
			// Only a nick that is not empty and differs from the current one is saved; an
			// unchanged or empty entry sends no task.
			if(!string.IsNullOrEmpty(strName) && _selectedAnimal.Nick != strName)
			{
				_selectedAnimal.Nick = _view.NameTextField.text;
				SetAnimalInstanceNickTask task = new SetAnimalInstanceNickTask(_selectedAnimal);
				task.OnTaskEnded += SetAnimalInstanceNameCallback;
				Singleton<TaskManager>.Instance.AddTask(task);
				ScreenControllerServerLoading.Show();
			}
		}

		/// <summary>
		/// Whatever the result, the nick task only hides the loading screen.
		/// </summary>
		private void SetAnimalInstanceNameCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
		}


		/// <summary>
		/// Gets the cost of the cube of the stats.
		/// Hardcoded because there are a small number of options and this wont change.
		/// </summary>
		/// <returns>The cost of the requested cube.</returns>
		/// <param name="statsBlocked">Stats blocked.</param>
		private float GetCost(int statsBlocked)
		{
			// A count of 0 to 3 maps to its own global cost param, and any higher count falls back
			// to the 3-lock cost. For example, 2 locks reads StrCostIdentify2Lock.
			switch (statsBlocked) {
				case 0: return Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrCostIdentify0Lock);
				case 1: return Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrCostIdentify1Lock);
				case 2: return Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrCostIdentify2Lock);
				case 3: return Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrCostIdentify3Lock);
				default: return Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrCostIdentify3Lock);
			}
		}

		/// <summary>
		/// Sets the all the objects that hide the not locked values
		/// </summary>
		/// <param name="visible">Signalize if the object is visible.</param>
		private void SetLockersVisible(bool visible)
		{
			for (int i = 0; i < _view.LockGameObjects.Length; ++i)
			{
				_view.LockGameObjects[i].SetActive(visible);
			}
		}

		/// <summary>
		/// Update the screen with the information of the selected animal.
		/// </summary>
		private void Setup()
		{
			// Setup serves both an empty screen (no animal) and a full one, and is run again each
			// time a new animal is picked.
			bool isAnimalSelected = _selectedAnimal != null;

			// Locks are reset before the cost text is written, so the cost shown is always the
			// 0-lock cost.
			ResetLocks();
			ResetStatsColor();

			_view.PlusObject.SetActive(!isAnimalSelected);
			_view.AnimalInfoObject.SetActive(isAnimalSelected);

			_view.InvestigateButton.GameObject.SetActive(isAnimalSelected);
			_view.HelpPopupObject.SetActive(false);

			_view.CostText.text = GetCost(_statsLockedCount).ToString();

			if(isAnimalSelected)
			{
				_view.AnimalImage.sprite = ResourceManager.GetAnimalSprite(_selectedAnimal.Archetype as Game.Docs.Shared.Archetypes.AnimalArchetype);
				_view.AnimalText.text = GetAnimalNameLocalized(_selectedAnimal);
				_view.AnimalLevelText.text = _selectedAnimal.Level.ToString();
			}

			// Stats and lock covers are shown only for an identified animal; otherwise the values
			// read "???" and the covers are hidden.
			if (isAnimalSelected && _selectedAnimal.HasBeenIdentified())
			{
				//Animal has been identified.
				ShowAnimalSelectedStats();
				SetLockersVisible(true);
			}
			else
			{
				//Animal hasn't been identified OR no animal is selected.
				ShowAnimalWithoutStats();
			}
		} 

		/// <summary>
		/// Show the screen when no animal is selected
		/// </summary>
		private void ShowAnimalWithoutStats()
		{
			_view.NameTextFieldObject.SetActive(false);
			_view.NameTextObject.SetActive(true);

			// The loop length comes from FieldTexts but it writes ValuesText, so both arrays
			// follow the same stat index.
			for (int i = 0; i < _view.FieldTexts.Length; ++i)
			{
				_view.ValuesText[i].text = "???";
			}

			SetLockersVisible(false);
		}

		/// <summary>
		/// Fill in all the information about the selected animal.
		/// </summary>
		private void ShowAnimalSelectedStats()
		{
			_view.NameTextFieldObject.SetActive(true);
			_view.NameTextObject.SetActive(false);


			// A null nick leaves the text field empty.
			if (_selectedAnimal.Nick != null)
			{
				_view.NameTextField.text = _selectedAnimal.Nick;
			}
			else
			{
				_view.NameTextField.text = string.Empty;
			}

			LocalizeManager localizeManager = Singleton<LocalizeManager>.Instance;

			// Shiny takes the place of the stats rarity for both the color and the text.
			if (_selectedAnimal.IsShiny())
			{
				_view.AnimalRarityText.color = _view.GetShinyColor();
				_view.AnimalRarityText.text = "Shiny";
			}
			else
			{
				_view.AnimalRarityText.color = _view.GetRarityColor(_selectedAnimal.GetStatsRarity());
				_view.AnimalRarityText.text = localizeManager.GetText("_" + _selectedAnimal.GetStatsRarity().ToString().ToUpper());
			}

			Singleton<BoardBehaviour>.Instance.UpdateAnimalSkin(_selectedAnimal.Id);

			// A slot whose stat is null keeps the text it already had.
			for (int i = 0; i < _view.FieldTexts.Length; ++i)
			{
				if (_selectedAnimal.Stats[i] != null)
				{
					//Update field name.
					_view.FieldTexts[i].text = localizeManager.GetText(_selectedAnimal.Stats[i].GetVerbKey());
					//Update field color.
					_view.ValuesText[i].color = _view.GetRarityColor(_selectedAnimal.Stats[i].Rarity);
					//Update field value.
					_view.ValuesText[i].text = localizeManager.GetText(_selectedAnimal.Stats[i].GetValueKey());
				}
			}
		}

		/// <summary>
		/// Resets the locks to start a new block process.
		/// </summary>
		private void ResetLocks()
		{
			// If listeners are attached, turning a toggle off fires OnLockValueChanged, which
			// decrements the counter. Setting the counter to 0 after this loop undoes that.
			for (int i = 0; i < _view.LockToggles.Length; ++i)
			{
				_view.LockToggles[i].isOn = false;
			}
			// A new array is assigned instead of clearing the old one.
			_lockedStats = new bool[4];
			_statsLockedCount = 0;
		}

		private void ResetStatsColor()
		{
			// Rarity text and value colors return to Common before any animal data is applied.
			_view.AnimalRarityText.text =  Singleton<LocalizeManager>.Instance.GetText("_" + AnimalStat.RarityEnum.Common.ToString().ToUpper());
			_view.AnimalRarityText.color = _view.GetRarityColor(AnimalStat.RarityEnum.Common);

			for (int i = 0; i < _view.FieldTexts.Length; ++i)
			{
				_view.ValuesText[i].color =  _view.GetRarityColor(AnimalStat.RarityEnum.Common);
			}
		}

		/// <summary>
		/// Return the animal in the current language. 
		/// </summary>
		/// <returns>The animal name localized.</returns>
		/// <param name="animalInstance">Animal instance.</param>
		public static string GetAnimalNameLocalized(AnimalInstance animalInstance)
		{
			// The key is "_" plus the upper-cased archetype ID, so an ID of lion would look up
			// "_LION".
			return Singleton<LocalizeManager>.Instance.GetText("_" + animalInstance.ArchetypeID.ToString().ToUpper());
		}
	}
}
