/*
 * Runs a two-tab screen. The donate tab puts adult animals into a fixed set of donate slots at a
 * price the player chooses. The request tab buys animals from a list the server supplies. Data
 * lives on the board's GeneticReserve and on the GameUser document. The controller keeps only the
 * current selection (selected animals, slot indices and donation cost) between a click and the
 * matching task callback. Each action queues a task on TaskManager and shows the server loading
 * overlay. Its TaskEnded callback hides the overlay, applies the result to local currency, slots
 * or inventory, and calls SetUpScreen again to rebuild the view. Update refreshes the slot
 * countdowns and the request refresh panel on every frame once a view exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Strings;
using Framework.Localize;
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Audio;
using Framework.GUI;
using Framework.Utils.Tasks;
using Framework.GUI.Controller;
using Framework.Containers;

using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using Game.Network;
using Newtonsoft.Json.Linq;

namespace Game.Screens
{
	/// <summary>
	/// Screen controller obtained through ScreenManager.LoadOrGetScreen. Its persistence hint asks
	/// the manager to keep it, so field values such as StartInRequest and the selection fields can
	/// survive between openings.
	/// </summary>
	public class ScreenControllerGeneticReserveDonateRequest : ScreenController
	{
		/// <summary>
		/// Set in OnScreenLoaded by an "as" cast. Most handlers dereference it without a check, so
		/// they rely on the screen having loaded first.
		/// </summary>
		ScreenViewGeneticReserveDonateRequest _view;
		/// <summary>
		/// Read only in OnScreenActivate. True opens the request tab and starts the availability
		/// check. False opens the donate tab on its slot view.
		/// </summary>
		bool _bStartInRequest;
		/// <summary>
		/// Maps each grid item's ControlInput to the animal it shows. PopulateGridWithAnimals
		/// clears and refills it, so the click handlers can only resolve buttons from the grid
		/// currently on screen.
		/// </summary>
		Dictionary<IControlInput, AnimalInstance> _animalButtonIds = new Dictionary<IControlInput, AnimalInstance>();
		
		/// <summary>
		/// Animal shown in the donate info panel, or null when none is selected.
		/// ShowDonateAnimalInfoPanel sets it, and OnDonateButtonClickCallback reads it to find the
		/// habitat and build the DonateAnimalTask.
		/// </summary>
		AnimalInstance _selectedDonateAnimalInstance;
		/// <summary>
		/// Animal shown in the request info panel. OnRequestButtonClickCallback buys it, and it is
		/// removed from the price map and cleared after a successful purchase.
		/// </summary>
		AnimalInstance _selectedRequestAnimalInstance;
		/// <summary>
		/// Donation price in coins. ShowDonateAnimalInfoPanel computes a default, and every slider
		/// move overwrites it. It is sent with the DonateAnimalTask and read again in the callback
		/// to fill the slot's Coins.
		/// </summary>
		int _nDonationCost;
		/// <summary>
		/// Coin price of the request animal last shown in the info panel, copied from
		/// _listAnimalsToRequestPrices.
		/// </summary>
		int _nRequestAnimalCost;
		/// <summary>
		/// Empty slot the player picked to donate into, or -1 before any pick. Set by
		/// OnSlotAvailableButtonClick and passed to DonateAnimalTask.
		/// </summary>
		int _selectedDonateSlot = -1;
		/// <summary>
		/// Slot whose cancel button was pressed. It is kept from the click until the confirmation
		/// popup's yes callback runs.
		/// </summary>
		int _selectedCancelSlot = -1;
		
		/// <summary>
		/// Request price keyed by animal instance and paired by index from RequestListAnimals and
		/// RequestListPrices. ShowRequestAnimalInfoPanel hides the panel for any animal missing
		/// from it, so removing a bought animal also stops its panel from showing.
		/// </summary>
		Dictionary<AnimalInstance, Currency> _listAnimalsToRequestPrices = new Dictionary<AnimalInstance, Currency>();
		/// <summary>
		/// Animator of the card or panel flipped most recently. It is fetched again on every flip.
		/// </summary>
		Animator _animator;
		/// <summary>
		/// Board behaviour of a habitat that a donation left empty. It is captured before the
		/// edition-mode task and destroyed in that task's callback once the server accepts the
		/// removal.
		/// </summary>
		PlaceableBehaviour _placeableBehaviourToDestroy;
		
		// Cancellation
		AnimalInstance _animalDonationCancelled;

		public override string SceneName {
			get { 
				return "Scr_GeneticReserveDonateRequest"; 
			}
		}

		public override ScreenManager.PersistenceHint Persistence {
			get {
				return ScreenManager.PersistenceHint.KeepAlways;
			}
		}
		
		public override string AudioName {
			get {
				return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
			}
		}
		
		public override bool AudioOverrides {
			get {
				return false;
			}
		}

		public override string WorldCameraName {
			get { 
				return string.Empty; 
			}
		}
		
		#region Public properties
		
		/// <summary>
		/// Returns the screen instance, loading it through ScreenManager when needed. Callers can
		/// set StartInRequest on it before the screen activates.
		/// </summary>
		public static ScreenControllerGeneticReserveDonateRequest Controller {
			get {
				return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerGeneticReserveDonateRequest>();
			}
		}
		
		/// <summary>
		/// Takes effect only if assigned before OnScreenActivate, because that is the only place it
		/// is read.
		/// </summary>
		public bool StartInRequest {
			get { 
				return _bStartInRequest; 
			} set {
				_bStartInRequest = value;
			}
		}
		
		#endregion
		
		#region Public methods
		
		/// <summary>
		/// Runs every frame. The null check matters because the view exists only after
		/// OnScreenLoaded. Both updates rewrite text each frame, and UpdateRequestRefreshPanel
		/// returns early unless its panel is visible.
		/// </summary>
		public override void Update()
		{
			if (_view != null)
			{
				UpdateSlotTimes();
				
				// Request refresh time
				UpdateRequestRefreshPanel();
			}
			
			base.Update();
		}

		/// <summary>
		/// Shows the donate tab on its slot view. It needs the view to be loaded, because
		/// SetUpScreen touches it directly.
		/// </summary>
		public void GoToDonateSlots()
		{
			SetUpScreen(true, true);
		}
		
		#endregion
		
		#region Implementation of ScreenController
		
		public override void OnScreenLoaded ()
		{
			base.OnScreenLoaded ();
			// The "as" cast gives null if the loaded view has another type. Update then does
			// nothing, but the other handlers would fail.
			_view = View as ScreenViewGeneticReserveDonateRequest;
		}

		/// <summary>
		/// Subscribes every button handler when focus is gained and removes them all when it is
		/// lost, so clicks are handled only while the screen has focus.
		/// </summary>
		public override void OnFocus (bool bEnable)
		{
			base.OnFocus (bEnable);
			
			if (bEnable)
			{
				// Callbacks
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				// Each "-=" before the matching "+=" keeps repeated focus events from stacking
				// duplicate subscriptions, which would run a handler twice per click.
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;
				_view.DonateTab.OnInputClickEvent -= OnDonateTabClickCallback;
				_view.DonateTab.OnInputClickEvent += OnDonateTabClickCallback;
				_view.RequestTab.OnInputClickEvent -= OnRequestTabClickCallback;
				_view.RequestTab.OnInputClickEvent += OnRequestTabClickCallback;
				
				_view.DonateButton.OnInputClickEvent -= OnDonateButtonClickCallback;
				_view.DonateButton.OnInputClickEvent += OnDonateButtonClickCallback;
				_view.DonateInfoButton.OnInputClickEvent -= OnDonateInfoButtonClickCallback;
				_view.DonateInfoButton.OnInputClickEvent += OnDonateInfoButtonClickCallback;
	
				_view.RequestButton.OnInputClickEvent -= OnRequestButtonClickCallback;
				_view.RequestButton.OnInputClickEvent += OnRequestButtonClickCallback;
				_view.RequestInfoButton.OnInputClickEvent -= OnRequestInfoButtonClickCallback;
				_view.RequestInfoButton.OnInputClickEvent += OnRequestInfoButtonClickCallback;
				
				_view.PriceSlider.OnUpdateSelectedEvent -= OnUpdateMoneyCallback;
				_view.PriceSlider.OnUpdateSelectedEvent += OnUpdateMoneyCallback;
				
				// Every slot's buttons share one handler per role. Each handler recovers the slot
				// index by comparing the sender with that button on every slot.
				for (int i = 0; i < _view.DonateSlots.Count; i++)
				{
					_view.DonateSlots[i].ButtonCoins.OnInputClickEvent -= OnSlotUnlockButtonClick;
					// Both the coin and the ticket unlock buttons lead to the same handler. Which
					// currency is charged is decided by the unlock task's result, not here.
					_view.DonateSlots[i].ButtonCoins.OnInputClickEvent += OnSlotUnlockButtonClick;
					
					_view.DonateSlots[i].ButtonTickets.OnInputClickEvent -= OnSlotUnlockButtonClick;
					_view.DonateSlots[i].ButtonTickets.OnInputClickEvent += OnSlotUnlockButtonClick;

					_view.DonateSlots[i].ButtonAvailable.OnInputClickEvent -= OnSlotAvailableButtonClick;
					_view.DonateSlots[i].ButtonAvailable.OnInputClickEvent += OnSlotAvailableButtonClick;
					
					_view.DonateSlots[i].ButtonDescription.OnInputClickEvent -= OnSlotDescriptionClick;
					_view.DonateSlots[i].ButtonDescription.OnInputClickEvent += OnSlotDescriptionClick;
					
					_view.DonateSlots[i].ButtonCancel.OnInputClickEvent -= OnSlotCancelClick;
					_view.DonateSlots[i].ButtonCancel.OnInputClickEvent += OnSlotCancelClick;
					
					_view.DonateSlots[i].ButtonClaim.OnInputClickEvent -= OnSlotClaimClick;
					_view.DonateSlots[i].ButtonClaim.OnInputClickEvent += OnSlotClaimClick;

					_view.DonateSlots[i].ButtonPlace.OnInputClickEvent -= OnSlotPlaceClick;
					_view.DonateSlots[i].ButtonPlace.OnInputClickEvent += OnSlotPlaceClick;
				}
				
				_view.RequestRefreshPanelButton.OnInputClickEvent -= OnRequestRefreshButtonClicked;
				_view.RequestRefreshPanelButton.OnInputClickEvent += OnRequestRefreshButtonClicked;
				_view.RequestRefreshPanelButtonVideo.OnInputClickEvent -= OnRequestRefreshButtonVideoClicked;
				_view.RequestRefreshPanelButtonVideo.OnInputClickEvent += OnRequestRefreshButtonVideoClicked;
			}
			else
			{
				// Removes the same set of handlers that the enable branch added.
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.DonateTab.OnInputClickEvent -= OnDonateTabClickCallback;
				_view.RequestTab.OnInputClickEvent -= OnRequestTabClickCallback;
				
				_view.DonateButton.OnInputClickEvent -= OnDonateButtonClickCallback;
				_view.DonateInfoButton.OnInputClickEvent -= OnDonateInfoButtonClickCallback;
	
				_view.RequestButton.OnInputClickEvent -= OnRequestButtonClickCallback;
				_view.RequestInfoButton.OnInputClickEvent -= OnRequestInfoButtonClickCallback;
				
				_view.PriceSlider.OnUpdateSelectedEvent -= OnUpdateMoneyCallback;
				
				for (int i = 0; i < _view.DonateSlots.Count; i++)
				{
					_view.DonateSlots[i].ButtonCoins.OnInputClickEvent -= OnSlotUnlockButtonClick;
					_view.DonateSlots[i].ButtonTickets.OnInputClickEvent -= OnSlotUnlockButtonClick;

					_view.DonateSlots[i].ButtonAvailable.OnInputClickEvent -= OnSlotAvailableButtonClick;
					_view.DonateSlots[i].ButtonDescription.OnInputClickEvent -= OnSlotDescriptionClick;
					_view.DonateSlots[i].ButtonCancel.OnInputClickEvent -= OnSlotCancelClick;
					_view.DonateSlots[i].ButtonClaim.OnInputClickEvent -= OnSlotClaimClick;
					_view.DonateSlots[i].ButtonPlace.OnInputClickEvent -= OnSlotPlaceClick;
				}
				
				_view.RequestRefreshPanelButton.OnInputClickEvent -= OnRequestRefreshButtonClicked;
				_view.RequestRefreshPanelButtonVideo.OnInputClickEvent -= OnRequestRefreshButtonVideoClicked;
			}
		}
		
		/// <summary>
		/// Rebuilds the price map from the board's request lists on every activation, because those
		/// lists may have been replaced while the screen was closed. It then opens the chosen tab
		/// and enables input. That re-enables input that OnRequestRefreshButtonVideoClicked may
		/// have switched off.
		/// </summary>
		public override void OnScreenActivate ()
		{
			base.OnScreenActivate ();
			
			_listAnimalsToRequestPrices = new Dictionary<AnimalInstance, Currency>();
			// The loop stops at the shorter list. For example, 5 animals and 4 prices give 4
			// entries. Dictionary.Add throws if the same instance appears twice.
			for (int i = 0; i < Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals.Count && i < Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListPrices.Count; i++)
			{
				_listAnimalsToRequestPrices.Add(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals[i], Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListPrices[i]);
			}
			// isSlots takes its default of true, so the donate tab always opens on the slot view
			// rather than the animal grid.
			SetUpScreen(!_bStartInRequest);
			
			if (_bStartInRequest)
			{
				UpdateAlreadyBoughtRequestGrid();
			}

			// Runs after the grids are built, so the item buttons just created by
			// PopulateGridWithAnimals are registered before input is enabled.
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(true);
		}
		
		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate ();
			
			// Hides the loading overlay so one shown by a task still in flight does not stay on
			// screen after the screen goes away.
			ScreenControllerServerLoading.Hide();
		}
		
		#endregion
		
		#region Private methods
		
		/// <summary>
		/// Finds which slot owns the pressed coin or ticket button and sends an UnlockSlotTask for
		/// that slot index. The overlay stays visible until OnUnlockSlotTaskTaskEndedCallback runs.
		/// </summary>
		private void OnSlotUnlockButtonClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if ((ControlInput)controlInput == _view.DonateSlots[i].ButtonCoins || (ControlInput)controlInput == _view.DonateSlots[i].ButtonTickets)
				{
					UnlockSlotTask unlockSlotTask = new UnlockSlotTask(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve,
						NetworkConstantsZoo.eUnlockSlotParam.UnlockSlotGeneticReserve, i);
					unlockSlotTask.OnTaskEnded += OnUnlockSlotTaskTaskEndedCallback;
					Singleton<TaskManager>.Instance.AddTask(unlockSlotTask);
					ScreenControllerServerLoading.Show();
				}
			}
		}
		
		/// <summary>
		/// On failure, shows the no-resources screen for the coin or premium-coin result codes; any
		/// other failure code shows nothing. On success, subtracts the returned cost from local
		/// currency, marks the slot unlocked and redraws the slots.
		/// </summary>
		private void OnUnlockSlotTaskTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			UnlockSlotTaskResult unlockSlotTaskResult = result as UnlockSlotTaskResult;
			
			if (!unlockSlotTaskResult.IsOK)
			{
				if (unlockSlotTaskResult.ResultCode == (int)NetworkConstantsZoo.eResultTypes.NotSufficientCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
				
				else if (unlockSlotTaskResult.ResultCode == (int)NetworkConstantsZoo.eResultTypes.NotSufficientPremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
			}
			
			else if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve != null && unlockSlotTaskResult != null && unlockSlotTaskResult.IsOK)
			{
				// Update user currency
				GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				// Local balances are reduced by the cost the task reports. For example, 10000
				// coins with a cost of 2500 coins leaves 7500.
				gameUser.Currency.SetCoins(gameUser.Currency.Coins - unlockSlotTaskResult.Cost.Coins);
				gameUser.Currency.SetPremiumCoins(gameUser.Currency.PremiumCoins - unlockSlotTaskResult.Cost.PremiumCoins);

				// Update donate slot state
				Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[unlockSlotTaskResult.SlotNumber].bUnlocked = true;
				SetupDonateSlots();
			}
		}
		
		/// <summary>
		/// Shared by the paid refresh and the rewarded-video refresh. It hides the overlay and
		/// re-enables the input that the video path turned off before it checks the result.
		/// </summary>
		void OnRequestAnimalsTaskEndedCallback(TaskResult result)
		{
			if (_view == null)
			{
				return;
			}
			
			ScreenControllerServerLoading.Hide();
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(true);
			
			RequestGeneticReserveAnimalsTaskResult requestAnimalsResult = result as RequestGeneticReserveAnimalsTaskResult;
			
			// On failure, only the two not-enough-currency flags produce feedback.
			if (!requestAnimalsResult.IsOK)
			{
				if (requestAnimalsResult.NotEnoughCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
				
				else if (requestAnimalsResult.NotEnoughPremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
			}
			
			else if (requestAnimalsResult != null && requestAnimalsResult.IsOK)
			{
				// Set the request list
				Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals = requestAnimalsResult.AnimalInstances;
				// The board lists are replaced as a whole, and the price map is rebuilt below from
				// the same index pairing that OnScreenActivate uses.
				Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListPrices = requestAnimalsResult.AnimalPrices;
				
				// Populate the animal/price dictionary
				_listAnimalsToRequestPrices = new Dictionary<AnimalInstance, Currency>();
				for (int i = 0; i < requestAnimalsResult.AnimalInstances.Count && i < requestAnimalsResult.AnimalPrices.Count; i++)
				{
					_listAnimalsToRequestPrices.Add(requestAnimalsResult.AnimalInstances[i], requestAnimalsResult.AnimalPrices[i]);
				}
				
				// Update user currency
				GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				// Deducts the refresh cost reported by the result from local coins and premium
				// coins.
				gameUser.Currency.SetCoins(gameUser.Currency.Coins - requestAnimalsResult.ProcedureCost.Coins);
				gameUser.Currency.SetPremiumCoins(gameUser.Currency.PremiumCoins - requestAnimalsResult.ProcedureCost.PremiumCoins);

				// Notify when no new animals are available
				if ((gameUser.GeneticRefreshCounter != 0 && gameUser.GeneticRefreshCounter == requestAnimalsResult.RefreshCounter) || (gameUser.GeneticRefreshCounter == 0 && requestAnimalsResult.RefreshCounter != 1))
				{
					ScreenControllerPopupGeneric control = ScreenControllerPopupGeneric.GetGlobal();
					
					control.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_GENETIC_RESERVE_NO_AVAILABLE"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);

					control.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}

				// Set data
				gameUser.GeneticRefreshCounter = requestAnimalsResult.RefreshCounter;
				gameUser.GeneticRefreshExpirationDate = requestAnimalsResult.ExpirationDate;							
				
				if (_view != null && _view.DonateTabEnabled != null && _view.DonateSlotsRoot != null)
				{
					// Rebuilds whichever tab is currently shown, read from the active state of the
					// tab objects. For example, while the request tab is up, DonateTabEnabled is
					// inactive, so the request grid is rebuilt.
					SetUpScreen(_view.DonateTabEnabled.activeSelf, _view.DonateSlotsRoot.activeSelf);
				}
			}
		}
		
		/// <summary>
		/// Records the empty slot that was pressed and switches the donate tab to the animal grid
		/// so an animal can be picked for that slot.
		/// </summary>
		private void OnSlotAvailableButtonClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if ((ControlInput)controlInput == _view.DonateSlots[i].ButtonAvailable)
				{
					_selectedDonateSlot = i;
					SetUpScreen(true, false);
				}
			}
		}
		
		/// <summary>
		/// Flips a slot card between front and back. The back hides the cancel, claim and place
		/// buttons. The front recomputes them: cancel while the slot runs without a claim, claim
		/// when a claim is pending, and place once it has expired without a claim.
		/// </summary>
		private void OnSlotDescriptionClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if ((ControlInput)controlInput == _view.DonateSlots[i].ButtonDescription)
				{				
					// The animator is taken from the slot at the sender's position in InfoButtons,
					// while the panels below use the loop index i.
					int auxIndex = _view.InfoButtons.IndexOf((ControlInput)controlInput);

					if (_view.DonateSlots[i].FrontPanelRoot.activeSelf)
					{
						_animator = _view.DonateSlots[auxIndex].RootNoAnimal.GetComponentInParent<Animator>();
						_animator.SetTrigger("Rotate");
						
						_view.DonateSlots[i].ButtonDescription.transform.GetChild(0).gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonDescription.transform.GetChild(1).gameObject.SetActive(true);
	
						_view.DonateSlots[i].FrontPanelRoot.SetActive(false);
						_view.DonateSlots[i].BackPanelRoot.SetActive(true);
						
						_view.DonateSlots[i].ButtonCancel.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonClaim.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonPlace.transform.parent.gameObject.SetActive(false);
					}
					else
					{
						_animator = _view.DonateSlots[auxIndex].RootNoAnimal.GetComponentInParent<Animator>();
						_animator.SetTrigger("Rotate");

						_view.DonateSlots[i].ButtonDescription.transform.GetChild(0).gameObject.SetActive(true);
						_view.DonateSlots[i].ButtonDescription.transform.GetChild(1).gameObject.SetActive(false);
	
						_view.DonateSlots[i].FrontPanelRoot.SetActive(true);
						_view.DonateSlots[i].BackPanelRoot.SetActive(false);
						
						_view.DonateSlots[i].ButtonCancel.transform.parent.gameObject.SetActive(!IsSlotExpired(i) && !SlotHasClaim(i));
						_view.DonateSlots[i].ButtonClaim.transform.parent.gameObject.SetActive(SlotHasClaim(i));
						
						_view.DonateSlots[i].ButtonPlace.transform.parent.gameObject.SetActive(IsSlotExpired(i) && !SlotHasClaim(i));
					}
				}
			}
		}
		
		/// <summary>
		/// Stores the slot index and opens a yes/no confirmation. Only the yes button has a
		/// callback, so choosing no leaves everything unchanged.
		/// </summary>
		private void OnSlotCancelClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if ((ControlInput)controlInput == _view.DonateSlots[i].ButtonCancel)
				{
					_selectedCancelSlot = i;

					ScreenControllerPopupGeneric control = ScreenControllerPopupGeneric.GetGlobal();
					control.Configure2Buttons(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATECANCEL_CONFIRM"),
						Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATECANCEL_NO"), Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATECANCEL_YES"),
						false, null, OnDonateCancelYes, null, ScreenViewPopupGeneric.CharacterType.None);
					control.ShowWithoutTransition(ScreenChannels.MENUSPOPUP);
				}
			}
		}

		/// <summary>
		/// Looks up the slot's animal among the board's animal instances and returns silently if it
		/// is not found. Otherwise it remembers the animal for the callback and sends a cancel task
		/// with the animal id and slot index.
		/// </summary>
		void OnDonateCancelYes()
		{
			Guid animalId = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[_selectedCancelSlot].AnimalInstanceId;
			AnimalInstance animalInstance = null;
			Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(animalId, out animalInstance);

			if (animalInstance == null)
			{
				return;
			}
			else
			{
				_animalDonationCancelled = animalInstance;
			}
			
			CancelAnimalDonationTask cancelAnimalDonationTask = new CancelAnimalDonationTask(animalId, _selectedCancelSlot);
			cancelAnimalDonationTask.OnTaskEnded += OnSlotCancelTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(cancelAnimalDonationTask);
			ScreenControllerServerLoading.Show();
		}
				
		/// <summary>
		/// Also handles the place flow. On Ok, it clears the donating flag, returns the animal to
		/// inventory, empties the slot, closes the menus and starts placing the animal. For the
		/// already-sold or deleted codes it shows a popup and redraws the slots. Other codes show
		/// nothing.
		/// </summary>
		void OnSlotCancelTaskEndedCallback(TaskResult result)
		{			
			ScreenControllerServerLoading.Hide();
			
			if (result != null)
			{
				CancelAnimalDonationTaskResult cancelAnimalDonationTaskResult = result as CancelAnimalDonationTaskResult;
				if (cancelAnimalDonationTaskResult != null)
				{
					if (cancelAnimalDonationTaskResult.ResultCode == (int)NetworkConstantsZoo.eResultTypes.Ok)
					{
						if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve == null)
						{
							return;
						}
						else if (_animalDonationCancelled != null)
						{
							_animalDonationCancelled.IsBeingDonated = false;
							Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(_animalDonationCancelled.Id);
						}
						
						// The inventory lookup uses the slot's animal id, so it must run before
						// the slot is emptied just below.
						Guid animalId = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[cancelAnimalDonationTaskResult.slot].AnimalInstanceId;
						AnimalInstance animalInstance;
						Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AnimalInstances.TryGetValue(animalId, out animalInstance);
						if (animalInstance != null)
						{
							animalInstance.IsBeingDonated = false;
						}
						
						// Clear the slot
						Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[cancelAnimalDonationTaskResult.slot].AnimalInstanceId = Guid.Empty;
						// Close the screen and place the animal from the inventory
						Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null);
						// Placement starts only after the menu screen is closed. The animal is
						// whatever the inventory lookup above returned.
						Singleton<BoardBehaviour>.Instance.PushStatePlaceUniqueElementFromInventory(animalInstance, false);
						Singleton<GeneticReserveWatcher>.Instance.RemoveExpiration(animalInstance);
					}
					else if (cancelAnimalDonationTaskResult.ResultCode == (int)NetworkConstantsZoo.eResultTypes.DonateSlotAlreadySold || cancelAnimalDonationTaskResult.ResultCode == (int)NetworkConstantsZoo.eResultTypes.DonateSlotDeleted)
					{
						ScreenControllerPopupGeneric control = ScreenControllerPopupGeneric.GetGlobal();
						control.Configure1Button(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_ALREADYSOLD"),
							Singleton<LocalizeManager>.Instance.GetText("_ACCEPT"),
							false, null, null, ScreenViewPopupGeneric.CharacterType.None);
						control.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
						
						// Refresh slots to fix errors
						SetupDonateSlots();
					}
				}
			}
		}
		
		/// <summary>
		/// Sends a claim task for the animal in the pending claim that the watcher holds for this
		/// slot. If the slot has no claim, the click does nothing.
		/// </summary>
		private void OnSlotClaimClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if ((ControlInput)controlInput == _view.DonateSlots[i].ButtonClaim)
				{
					GeneticReservePendingClaim pendingClaim = Singleton<GeneticReserveWatcher>.Instance.GetClaimFromSlot(i);
					
					if (pendingClaim != null)
					{
						ClaimGeneticReserveCoinsTask claimTask = new ClaimGeneticReserveCoinsTask(pendingClaim.Animal);
						claimTask.OnTaskEnded += OnClaimGeneticReserveCoinsTaskResult;
						Singleton<TaskManager>.Instance.AddTask(claimTask);
						ScreenControllerServerLoading.Show();
					}
				}
			}
		}
		
		/// <summary>
		/// On success, only redraws the donate slots; no local currency change is made here. A
		/// failed claim gives no feedback.
		/// </summary>
		private void OnClaimGeneticReserveCoinsTaskResult(Framework.Utils.Tasks.TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			ClaimGeneticReserveCoinsTaskResult claimResult = result as ClaimGeneticReserveCoinsTaskResult;
			
			if (claimResult.IsOK)
			{
				// Refresh the donation slots
				SetUpScreen(true, true);
			}
		}
		
		/// <summary>
		/// Handles the place button on an expired slot. Unlike cancel, it clears the donating flag,
		/// moves the animal to inventory and removes the watcher expiration before the server
		/// replies. The shared cancel callback repeats the inventory steps when the reply is Ok.
		/// </summary>
		private void OnSlotPlaceClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if ((ControlInput)controlInput == _view.DonateSlots[i].ButtonPlace)
				{
					Guid animalId = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].AnimalInstanceId;
					AnimalInstance animalInstance;
					Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(animalId, out animalInstance);

					// Disable animal
					if (animalInstance == null)
					{
						return;
					}
					else
					{
						_animalDonationCancelled = animalInstance;
						animalInstance.IsBeingDonated = false;
						Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(animalInstance.Id);
					}
					
					CancelAnimalDonationTask cancelAnimalDonationTask = new CancelAnimalDonationTask(animalId, i);
					cancelAnimalDonationTask.OnTaskEnded += OnSlotCancelTaskEndedCallback;
					Singleton<TaskManager>.Instance.AddTask(cancelAnimalDonationTask);
					ScreenControllerServerLoading.Show();
					
					// Remove watcher
					Singleton<GeneticReserveWatcher>.Instance.RemoveExpiration(animalInstance);
				}
			}
		}
		
		/// <summary>
		/// Ignored while ScreenManager is mid-transition or loading. When the donate tab is showing
		/// its animal grid, exit steps back to the slot view. In every other state it closes the
		/// menu.
		/// </summary>
		private void OnExitButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
			if (_view.GridRoot.activeSelf && _view.DonateTabEnabled.activeSelf)
			{
				SetUpScreen(true, true);
			}
			else
			{
				Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
			}
		}
		
		private void OnDonateTabClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Rebuilds the donate tab on its slot view unless the donate info panel is currently
			// visible.
			if (!_view.DonatePanel.activeSelf)
			{
				SetUpScreen(true, true);
			}
		}
		
		private void OnRequestTabClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Rebuilds the request grid, then asks the server which animals are still unsold. The
			// reply repopulates the grid with sold markers.
			if (!_view.RequestPanel.activeSelf)
			{
				SetUpScreen(false, true);
				UpdateAlreadyBoughtRequestGrid();
			}
		}
		
		/// <summary>
		/// Rounds the slider value before using it. For example, 1234.6 becomes 1235, which is
		/// shown as the price and becomes the donation cost, and the commission text is updated.
		/// </summary>
		private void OnUpdateMoneyCallback(IControlInput controlInput, UnityEngine.EventSystems.BaseEventData eventData)
		{
			if (_view != null)
			{
				Slider slider = _view.PriceSlider.GetComponent<Slider>();
				int sliderValue = Mathf.RoundToInt(slider.value);
				_view.DonatePanelAnimalPrice.text = sliderValue.ToString();
				SetDonateAnimalCost(sliderValue);
			}
		}

		/// <summary>
		/// Finds the habitat that holds the selected animal: one whose archetype matches the
		/// animal's HabitatID and whose ListAnimalIds contains the animal's id. With no match, it
		/// shows the connection-lost error instead of sending the task.
		/// </summary>
		private void OnDonateButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			Guid habitatId = Guid.Empty;
			HabitatInstance habitatInstance = null;

			// If several habitats match, the last one found during enumeration is used.
			foreach (HabitatInstance iteHabitatInstance in Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances.Values)
			{
				if (iteHabitatInstance.ArchetypeID.Equals(((AnimalArchetype)_selectedDonateAnimalInstance.Archetype).HabitatID))
				{
					for (int i = 0; i < iteHabitatInstance.ListAnimalIds.Count; i++)
					{
						if (iteHabitatInstance.ListAnimalIds[i] == _selectedDonateAnimalInstance.Id)
						{
							habitatInstance = iteHabitatInstance;
						}
					}
				}
			}

			if (habitatInstance != null)
			{
				// Sends the chosen slot and the current _nDonationCost. The overlay stays up until
				// OnDonateAnimalTaskEndedCallback runs.
				DonateAnimalTask donateAnimalTask = new DonateAnimalTask(habitatInstance, _selectedDonateAnimalInstance, _selectedDonateSlot, _nDonationCost);
				donateAnimalTask.OnTaskEnded += OnDonateAnimalTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(donateAnimalTask);
				ScreenControllerServerLoading.Show();
			}
			else
			{
				ScreenControllerPopupGeneric control = ScreenControllerPopupGeneric.GetGlobal();

				control.ConfigureError(Singleton<LocalizeManager>.Instance.GetText("_ERROR_CONEXIONLOST"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
				control.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
			}
		}
		
		/// <summary>
		/// On success, charges the procedure cost and fills the slot. It marks the animal as being
		/// donated, redraws the slots and removes the animal from its habitat on the board. If the
		/// habitat is left empty, that is sent as an edition-mode update. On failure, only the
		/// not-enough-coins case gives feedback.
		/// </summary>
		private void OnDonateAnimalTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			DonateAnimalTaskResult donateAnimalTaskTaskResult = result as DonateAnimalTaskResult;
			GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			
			if (donateAnimalTaskTaskResult.IsOK)
			{
				// Uses Currency subtraction of the whole procedure cost, where the unlock and
				// refresh callbacks subtract coins and premium coins field by field.
				gameUser.SetCurrency(gameUser.Currency - donateAnimalTaskTaskResult.ProcedureCost);
				
				// Set slot data
				Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[donateAnimalTaskTaskResult.SlotIndex].AnimalInstanceId = donateAnimalTaskTaskResult.Animal.Id;
				// Reads the controller's current _nDonationCost rather than a price from the
				// result, so the slot shows whatever cost is held when the reply arrives.
				Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[donateAnimalTaskTaskResult.SlotIndex].Coins = _nDonationCost;
				Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[donateAnimalTaskTaskResult.SlotIndex].TimeExpires = donateAnimalTaskTaskResult.ExpirationDate;
				AnimalInstance animalInstance;
				Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(donateAnimalTaskTaskResult.Animal.Id, out animalInstance);
				// TryGetValue leaves animalInstance null when the id is not on the board, and this
				// line dereferences it.
				animalInstance.IsBeingDonated = true;

				// Instance disposal
				SetUpScreen(true, true);
				HabitatBehaviour habitatBehaviour = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId(donateAnimalTaskTaskResult.Habitat.Id) as HabitatBehaviour;
				
				// Stays true unless the donated animal's id is found in the habitat's list from
				// the result. RemoveAnimal receives that list index.
				bool removeFailed = true;
				if (donateAnimalTaskTaskResult.Habitat.ListAnimalIds != null)
				{
					for (int i = 0; i < donateAnimalTaskTaskResult.Habitat.ListAnimalIds.Count; i++)
					{
						if (donateAnimalTaskTaskResult.Habitat.ListAnimalIds[i] == donateAnimalTaskTaskResult.Animal.Id)
						{
							removeFailed = false;
							
							// Remove the animal from the board
							Singleton<BoardBehaviour>.Instance.RemoveAnimal(habitatBehaviour, i);
						}
					}
				}
				
				if (removeFailed)
				{
					ScreenControllerPopupGeneric control = ScreenControllerPopupGeneric.GetGlobal();
					
					control.ConfigureError(Singleton<LocalizeManager>.Instance.GetText("_ERROR_CONEXIONLOST"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
					control.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}

				// Remove the habitat from the board when it has no animals left
				if (donateAnimalTaskTaskResult.Habitat.AnimalCount() == 0)
				{
					// Captures the habitat's behaviour so Task_UpdateSetFreeEditionOnTaskEnded can
					// destroy its visual once the server accepts the update.
					_placeableBehaviourToDestroy = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId(donateAnimalTaskTaskResult.Habitat.Id);
					
					// This pushed state is popped in Task_UpdateSetFreeEditionOnTaskEnded, so the
					// two must stay paired.
					Singleton<BoardBehaviour>.Instance.PushState(eZooStates.SilentEdition);
					List<int> deletedHabitatsIndexes = Singleton<BoardBehaviour>.Instance.RemoveHabitatExternal(_placeableBehaviourToDestroy);
					
					List<ArchetypeInstance> habitatList = new List<ArchetypeInstance>();
					habitatList.Add(donateAnimalTaskTaskResult.Habitat);
					
					// Only the deleted-habitat indexes, the emptied habitat and the decorations
					// that improve habitats carry data. Every other collection is sent empty.
					UpdateEditionModeTaskSendInfo updateNestsEditionSendInfo = new UpdateEditionModeTaskSendInfo(new List<ArchetypeInstance>(), deletedHabitatsIndexes, new List<ArchetypeInstance>(),
						new List<ArchetypeInstance>(), new List<ArchetypeInstance>(), habitatList, new SerializableDictionary<System.Guid, System.Guid>(), new SerializableDictionary<System.Guid, System.Guid>(),
						new List<ArchetypeInstance>(), Singleton<BoardBehaviour>.Instance.GetDecorationsImprovingHabitats(), new List<ArchetypeInstance>());
					UpdateEditionModeTask updateEditionModeTask = new UpdateEditionModeTask(updateNestsEditionSendInfo);
					updateEditionModeTask.OnTaskEnded += Task_UpdateSetFreeEditionOnTaskEnded;
					Singleton<TaskManager>.Instance.AddTask(updateEditionModeTask);
					ScreenControllerServerLoading.Show();
				}
			}
			else
			{
				if (donateAnimalTaskTaskResult.NotEnoughCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
		}
		
		/// <summary>
		/// Pops the SilentEdition state whatever the result is. On success it takes the first
		/// deleted habitat, passes the result to OnSubmitUpdateBuildings, removes the habitat
		/// instance from the board and destroys its building visual.
		/// </summary>
		private void Task_UpdateSetFreeEditionOnTaskEnded(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			Singleton<BoardBehaviour>.Instance.PopState();
			
			UpdateEditionModeTaskResult updateEditionModeTaskResult = result as UpdateEditionModeTaskResult;
			if (updateEditionModeTaskResult != null && updateEditionModeTaskResult.IsOK)
			{
				// Expects deletedHabitats to hold at least one entry.
				HabitatInstance habitatInstance = updateEditionModeTaskResult.deletedHabitats[0] as HabitatInstance;
				Singleton<BoardBehaviour>.Instance.OnSubmitUpdateBuildings(result);
				if (habitatInstance != null)
				{
					Singleton<BoardBehaviour>.Instance.ZooBoard.RemoveInstance(habitatInstance);
					if (_placeableBehaviourToDestroy != null)
					{
						ObjectFactory.DestroyVisualBuilding(_placeableBehaviourToDestroy.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Clears the request panel first so only the donate panel shows. The indexer throws if the
		/// control is not in the current grid map.
		/// </summary>
		private void OnDonateAnimalButtonClicked(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{		
			ShowRequestAnimalInfoPanel(null);
			ShowDonateAnimalInfoPanel(_animalButtonIds[controlInput]);
		}
		
		/// <summary>
		/// Starts a drag on the scroll rect and makes it the drag target, so a swipe that begins on
		/// an item scrolls the grid instead.
		/// </summary>
		private void OnDonateAnimalButtonDragged(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Delegate the scroll when dragging
			_view.ScrollRect.OnBeginDrag(eventData);
			eventData.pointerDrag = _view.ScrollRect.gameObject;
		}

		/// <summary>
		/// Flips the donate info panel between front and back, plays the Rotate trigger and swaps
		/// the info and back icons to match.
		/// </summary>
		private void OnDonateInfoButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (_view.DonatePanelFront.activeSelf)
			{
				_animator = _view.DonatePanel.GetComponent<Animator>();
				_animator.SetTrigger("Rotate");
				
				_view.DonateInfoIcon.SetActive(false);
				_view.DonateBackIcon.SetActive(true);
				
				_view.DonatePanelFront.SetActive(false);
				_view.DonatePanelBack.SetActive(true);
			}
			else
			{
				_animator = _view.DonatePanel.GetComponent<Animator>();
				_animator.SetTrigger("Rotate");
				
				_view.DonateInfoIcon.SetActive(true);
				_view.DonateBackIcon.SetActive(false);
				
				_view.DonatePanelFront.SetActive(true);
				_view.DonatePanelBack.SetActive(false);
			}
		}
		#endregion
		
		/// <summary>
		/// Buys the selected request animal through BuyAnimalShopTask, passing Guid.Empty as a
		/// string along with the instance. A selection must exist, because the archetype is read
		/// from it.
		/// </summary>
		private void OnRequestButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Request animal
			AnimalArchetype animalArchetype = _selectedRequestAnimalInstance.Archetype as AnimalArchetype;
			BuyAnimalShopTask buyAnimalTask = new BuyAnimalShopTask(animalArchetype, Guid.Empty.ToString(), _selectedRequestAnimalInstance);
			buyAnimalTask.OnTaskEnded += OnBuyAnimalShopTaskEndedCallback;					
			Singleton<TaskManager>.Instance.AddTask(buyAnimalTask);
			ScreenControllerServerLoading.Show();
		}
		
		/// <summary>
		/// On success, removes the animal from the price map, clears the selection, rebuilds the
		/// current tab, closes the menu and starts placing the bought animal. On failure, it shows
		/// the no-coins screen or the already-sold popup; no local currency is deducted here.
		/// </summary>
		private void OnBuyAnimalShopTaskEndedCallback(TaskResult result)
		{			
			ScreenControllerServerLoading.Hide();

			BuyAnimalShopTaskResult buyAnimalResult = (result as BuyAnimalShopTaskResult);

			if (buyAnimalResult.IsOK)
			{
				_listAnimalsToRequestPrices.Remove(_selectedRequestAnimalInstance);
				_selectedRequestAnimalInstance = null;
				
				SetUpScreen(_view.DonateTabEnabled.activeSelf, _view.DonateSlotsRoot.activeSelf);
				
				Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
				
				Singleton<BoardBehaviour>.Instance.PushStatePlaceUniqueElementFromInventory(buyAnimalResult.AnimalInstance, false);
			}
			else
			{
				if (buyAnimalResult.Result == (int)NetworkConstantsZoo.eResultTypes.NotSufficientCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
				else if (buyAnimalResult.Result == (int)NetworkConstantsZoo.eResultTypes.GeneticReserveAnimalsAlreadySold)
				{
					ScreenControllerPopupGeneric control = ScreenControllerPopupGeneric.GetGlobal();
					control.Configure1Button(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_ALREADYSOLD"),
						Singleton<LocalizeManager>.Instance.GetText("_ACCEPT"),
						false, null, null, ScreenViewPopupGeneric.CharacterType.None);
					control.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
		}
		
		/// <summary>
		/// Clears the donate panel, then shows the request panel for the animal mapped to the
		/// pressed grid item.
		/// </summary>
		private void OnRequestAnimalButtonClicked(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{		
			ShowDonateAnimalInfoPanel(null);
			ShowRequestAnimalInfoPanel(_animalButtonIds[controlInput]);
		}
		
		/// <summary>
		/// Same scroll hand-off as OnDonateAnimalButtonDragged, used for the request grid.
		/// </summary>
		private void OnRequestAnimalButtonDragged(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Delegate the scroll when dragging
			_view.ScrollRect.OnBeginDrag(eventData);
			eventData.pointerDrag = _view.ScrollRect.gameObject;
		}

		/// <summary>
		/// Same front/back flip as OnDonateInfoButtonClickCallback, applied to the request panel.
		/// </summary>
		private void OnRequestInfoButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (_view.RequestPanelFront.activeSelf)
			{
				_animator = _view.RequestPanel.GetComponent<Animator>();
				_animator.SetTrigger("Rotate");
				
				_view.RequestInfoIcon.SetActive(false);
				_view.RequestBackIcon.SetActive(true);
				
				_view.RequestPanelFront.SetActive(false);
				_view.RequestPanelBack.SetActive(true);
			}
			else
			{
				_animator = _view.RequestPanel.GetComponent<Animator>();
				_animator.SetTrigger("Rotate");
				
				_view.RequestInfoIcon.SetActive(true);
				_view.RequestBackIcon.SetActive(false);
				
				_view.RequestPanelFront.SetActive(true);
				_view.RequestPanelBack.SetActive(false);
			}
		}

		/// <summary>
		/// Paid refresh. The server result carries the cost, and OnRequestAnimalsTaskEndedCallback
		/// deducts it locally.
		/// </summary>
		private void OnRequestRefreshButtonClicked(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			RequestGeneticReserveAnimalsTask requestAnimalsTask = new RequestGeneticReserveAnimalsTask();
			requestAnimalsTask.OnTaskEnded += OnRequestAnimalsTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(requestAnimalsTask);
			ScreenControllerServerLoading.Show();
		}

		/// <summary>
		/// Rewarded-video refresh. Input stays off until the ad callback or the refresh callback
		/// turns it back on.
		/// </summary>
		private void OnRequestRefreshButtonVideoClicked(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Disable input
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(false);

			ScreenControllerServerLoading.Show();
			
			// Do not use dev coupon for this bonus
			GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			// A counter of 0 makes UpdateRequestRefreshPanel treat the refresh as free. It also
			// changes the no-new-animals test in OnRequestAnimalsTaskEndedCallback. The counter is
			// not restored if the ad is not finished.
			gameUser.GeneticRefreshCounter = 0;
			
			// Display the ads
			GameAds.Show(GameAds.Zone.Rewarded, OnAdsFinishedCallback);
		}
		
		/// <summary>
		/// A finished ad sends the same refresh task as the paid button. The overlay shown earlier
		/// stays up until that task's callback hides it. Otherwise, the overlay is hidden and input
		/// is restored here.
		/// </summary>
		private void OnAdsFinishedCallback(bool finished)
		{		
			// If the ad was finished, request refresh, standard callback
			if (finished)
			{
				RequestGeneticReserveAnimalsTask requestAnimalsTask = new RequestGeneticReserveAnimalsTask();
				requestAnimalsTask.OnTaskEnded += OnRequestAnimalsTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(requestAnimalsTask);
			}
		
			// If it fails or it wasn't finished, just hide the loading
			else
			{
				ScreenControllerServerLoading.Hide();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(true);
			}
		}

        /// <summary>
        /// An empty slot is never expired. An occupied one is expired once its seconds left reach
        /// zero or below, so exactly 0 already counts as expired.
        /// </summary>
        private bool IsSlotExpired(int slotIndex)
        {
            DonateSlot donateSlot = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[slotIndex];
            
            if (donateSlot.AnimalInstanceId == Guid.Empty)
            {
                return false;
            }
            
            if (TimeSpanGame.SecondsLeft(donateSlot.TimeExpires) <= 0.0f)
            {
                return true;
            }
            
            return false;
        }
		
		/// <summary>
		/// True when any pending claim in the watcher names this slot index. It returns false when
		/// the watcher or its claim map is null.
		/// </summary>
		bool SlotHasClaim(int slotIndex)
		{
			if (Singleton<GeneticReserveWatcher>.Instance != null && Singleton<GeneticReserveWatcher>.Instance.PendingClaims != null)
			{
				foreach (KeyValuePair<Guid, GeneticReservePendingClaim> pendingClaim in Singleton<GeneticReserveWatcher>.Instance.PendingClaims)
				{
					if (pendingClaim.Value.Slot == slotIndex)
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Hides both info panels and sets the tab art. Then it shows the donate slots, the donate
		/// animal grid or the request grid. isSlots is only read on the donate side, where true
		/// shows slots and false shows the grid of animals that can be picked.
		/// </summary>
		private void SetUpScreen(bool isDonate, bool isSlots = true)
		{
			// Sets up the screen in tab request or donate mode
			_view.DonatePanel.SetActive(false);
			_view.RequestPanel.SetActive(false);
			
			_view.DonateTabEnabled.SetActive(isDonate);
			_view.DonateTabDisabled.SetActive(!isDonate);
			_view.RequestTabEnabled.SetActive(!isDonate);
			_view.RequestTabDisabled.SetActive(isDonate);
			
			// Donate or request
			if (isDonate)
			{
				// Set availability
				_view.GridRoot.SetActive(!isSlots);
				_view.PanelRoot.SetActive(!isSlots);
				_view.DonateSlotsRoot.SetActive(isSlots);
				_view.RequestRefreshPanelRoot.SetActive(false);
				
				if (isSlots)
				{
					SetupDonateSlots();
				}
				else
				{
					// Get the adult animal level from the DB
					int adultAnimalLevel = (int)Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam("AdultAnimalLevel");

					// Get the counts for animal IDs
					List<AnimalInstance> listOfAnimalInstances = new List<AnimalInstance>();
			
					// Keeps animals at or above the adult level that are in no donate slot, are
					// not breeding, and whose archetype is shown in the store and is not special.
					// For example, with an adult level of 3, a level-2 animal is left out.
					foreach (AnimalInstance animalInstance in Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.Values)
					{
						// Check if the slot is busy
						bool isAnimalPlacedOnDonateSlot = false;
						for (int i = 0; i < Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots.Count; i++)
						{
							if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].AnimalInstanceId == animalInstance.Id)
							{
								isAnimalPlacedOnDonateSlot = true;
							}
						}
						
						if (animalInstance.Level >= adultAnimalLevel && !isAnimalPlacedOnDonateSlot && !animalInstance.IsBreeding && animalInstance.Archetype.ShowInStore && !animalInstance.Archetype.IsSpecial)
						{
							// Add element for populating the grid
							listOfAnimalInstances.Add(animalInstance);
						}
					}
					
					// Set data on panel
					ShowDonateAnimalInfoPanel(null);
					
					// Passing no prices hides each item's price label and skips sorting. Passing
					// no availability list hides every sold marker.
					PopulateGridWithAnimals(listOfAnimalInstances, null, null, 4, OnDonateAnimalButtonClicked, OnDonateAnimalButtonDragged);
				}
			}
			else
			{
				// Set availability
				_view.GridRoot.SetActive(true);
				_view.DonateSlotsRoot.SetActive(false);
				_view.PanelRoot.SetActive(true);
				_view.RequestRefreshPanelRoot.SetActive(true);
				
				ShowRequestAnimalInfoPanel(null);
				
				List<AnimalInstance> listOfAnimalInstances = new List<AnimalInstance>();
				List<Currency> listOfCurrency = new List<Currency>();

				// Uses the same index i to read RequestListPrices, so that list must be at least
				// as long as RequestListAnimals.
				for (int i = 0; i < Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals.Count; i++)
				{
					AnimalInstance animalInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals[i];
					if (animalInstance.Archetype.ShowInStore && !animalInstance.Archetype.IsSpecial)
					{
						Currency price = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListPrices[i];
						// Add element for populating the grid
						listOfAnimalInstances.Add(animalInstance);
						listOfCurrency.Add(price);
					}
				}
				
				// No availability list is given here, so nothing shows as sold until the server
				// check in UpdateAlreadyBoughtRequestGrid repopulates the grid.
				PopulateGridWithAnimals(listOfAnimalInstances, listOfCurrency, null, 4, OnRequestAnimalButtonClicked, OnRequestAnimalButtonDragged);
			
				// Set time and level
				UpdateRequestRefreshPanel(); 
			}
		}
		
		/// <summary>
		/// Sorts the lists, resizes the scroll view to one row object per nRowItems animals, then
		/// resizes each row to its item count. It then fills each item's sprite, level, price and
		/// sold marker and wires a fresh input component to the given handlers.
		/// </summary>
		private void PopulateGridWithAnimals(List<AnimalInstance> listAnimals, List<Currency> listPrices, List<Guid> listAnimalsAvailable, int nRowItems, OnInputClickDelegate onAnimalClick, OnBeginDragDelegate onAnimalDrag)
		{
			// Cleared first, so buttons from an earlier population no longer resolve to animals.
			_animalButtonIds.Clear();

			// Sort lists by price
			SortAnimalList(listAnimals, listPrices);
			
			// Calculate numberOfCells required
			int numberOfItems = listAnimals.Count / nRowItems;
			// Rounds the row count up. For example, 9 animals at 4 per row give 2 full rows plus 1
			// extra, so 3 rows; an empty list gives 0 rows and the loop below does not run.
			int extraRow = (listAnimals.Count % nRowItems != 0) ? 1 : 0;
			int numberOfCells = numberOfItems + extraRow;
			Scene.ResizeGridItems(_view.ScrollView, numberOfCells, "main", "Assets/Game/Prefabs/Main/Breed_AnimalsSlots.prefab", gameObject, true);
			
			// Fill each row
			for (int i = 0; i < numberOfCells; i++)
			{
				GameObject slotObject = _view.ScrollView.transform.GetChild(i).gameObject;
				GameObject rowRoot = slotObject.transform.FindChild("Panel_Item").gameObject;
				if (rowRoot != null)
				{
					int offset = i * nRowItems;
					// Items left from this row's offset, capped at nRowItems. For 9 animals, row 2
					// has offset 8 and gets 1 item. The lower bound of 1 is never needed, because
					// only rows with items are counted.
					int itemsInRow = Mathf.Clamp(listAnimals.Count - (offset), 1, nRowItems);
					Scene.ResizeGridItems(rowRoot, itemsInRow, "main", "Assets/Game/Prefabs/Main/GR_AnimalSlot.prefab", gameObject);
					
					ArchetypeDatabase archetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					
					// Fill items
					for (int j = 0; j < itemsInRow; j++)
					{
						AnimalInstance animalInstance = listAnimals[offset + j];
						Archetype archetype = archetypes.Archetypes[animalInstance.ArchetypeID];
						// Every visual fetched here is handed back through ReleaseVisualObject at
						// the end of the item iteration, including when it is null.
						GameObject animalVisual = ResourceManager.GetVisualObject(archetype);

						if (animalVisual != null)
						{
							Transform itemRoot = rowRoot.transform.GetChild(j).transform;
							if (itemRoot != null)
							{
								// Animal image
								Transform imageAnimal = itemRoot.FindChild("Image_Animal");
								if (imageAnimal != null)
								{
									Image uiImage = imageAnimal.gameObject.GetComponent<Image>();

									Image animalImage = animalVisual.transform.FindChild("Image_Animal").gameObject.GetComponent<Image>();

									if (animalImage != null)
									{
										uiImage.overrideSprite = animalImage.overrideSprite;
									}
								}
								
								// Input callback
								ControlInput inputButton = itemRoot.GetComponent<ControlInput>();
								if (inputButton != null)
								{
									// Replacing the component drops the handlers from the previous
									// population. Object.Destroy takes effect at the end of the
									// frame.
									GameObject.Destroy(inputButton);
									inputButton = itemRoot.gameObject.AddComponent<ControlInput>();
									_animalButtonIds.Add(inputButton, animalInstance);

									inputButton.OnInputClickEvent -= onAnimalClick;
									inputButton.OnInputClickEvent += onAnimalClick;
									inputButton.OnBeginDragEvent -= onAnimalDrag;
									inputButton.OnBeginDragEvent += onAnimalDrag;

									Text levelText = itemRoot.transform.FindChild("Image_Level").transform.FindChild("Text").GetComponent<Text>();
									if (levelText != null)
									{
										levelText.text = animalInstance.Level.ToString();
									}
									
									GameObject priceObject = Scene.SearchForChildByGameObject(itemRoot.gameObject, "Price");
									
									// Simple price coins
									if (listPrices != null)
									{
										// offset + j points to the same position in both lists,
										// because SortAnimalList reorders them together.
										Currency price = listPrices[(offset + j)];

										priceObject.SetActive(true);
										
										GameObject text = Scene.SearchForChildByGameObject(priceObject, "TextPrice");
										if (text == null)
										{
											text = Scene.SearchForChildByGameObject(priceObject, "Text");
										}
										if (text != null)
										{
											Text priceText = text.GetComponent<Text>();
											
											if (priceText != null)
											{
												// Only the coin part of the price is shown,
												// truncated to int.
												priceText.text = StringEx.GetCurrencyFormat((int)price.Coins);
											}
										}
									}
									else
									{
										priceObject.SetActive(false);
									}
								}

								Transform soldItem = itemRoot.FindChild("Image_Sold");
								if (soldItem != null)
								{
									if (listAnimalsAvailable == null)
									{
										soldItem.gameObject.SetActive(false);
									}
									else
									{
										// An item is marked sold when its id is missing from the
										// available list. For example, with available ids A and B,
										// an item with id C shows the sold image.
										soldItem.gameObject.SetActive(!listAnimalsAvailable.Contains(animalInstance.Id));
									}
								}
							}
						}

						ResourceManager.ReleaseVisualObject(animalVisual, archetype);
					}
				}
			}
		}
		
		/// <summary>
		/// Sorts the two parallel lists in place together, but only when both are non-null and the
		/// same length; otherwise they are left unchanged. Order: coins ascending, then higher
		/// level first, then ArchetypeID ascending. For example, (100 coins, level 3), (100, level
		/// 5), (50, level 1) becomes 50/L1, 100/L5, 100/L3.
		/// </summary>
		private void SortAnimalList(List<AnimalInstance> listAnimals, List<Currency> listPrices)
		{
			if (listAnimals != null && listPrices != null && (listAnimals.Count == listPrices.Count))
			{
				var listToOrder = new List<KeyValuePair<Currency, AnimalInstance>>();
				
				for (int i = 0; i < listAnimals.Count; ++i)
				{
					listToOrder.Add(new KeyValuePair<Currency, AnimalInstance>(listPrices[i],listAnimals[i]));
				}
				 
				listToOrder.Sort(delegate(KeyValuePair<Currency, AnimalInstance> a, KeyValuePair<Currency, AnimalInstance> b)
				{
					if (a.Key.Coins == b.Key.Coins)
					{
						if (a.Value.Level == b.Value.Level)
						{
							return a.Value.ArchetypeID.CompareTo(b.Value.ArchetypeID);
						}
						else
						{
							return b.Value.Level.CompareTo(a.Value.Level);
						}
					}
					else
					{
						return a.Key.Coins.CompareTo(b.Key.Coins);
					}
				});
				
				// Writes back into the caller's lists, so the caller sees the new order without a
				// return value.
				for (int i = 0; i < listAnimals.Count; ++i)
				{
					listAnimals[i] = listToOrder[i].Value;
					listPrices[i] = listToOrder[i].Key;
				}
			}
		}

		/// <summary>
		/// Sends the availability check only when a non-empty request list exists. Its response
		/// rebuilds the request grid with sold markers.
		/// </summary>
		private void UpdateAlreadyBoughtRequestGrid()
		{
			if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals != null && Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals.Count > 0)
			{
				ScreenControllerServerLoading.Show();
				Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandCheckGeneticReserveAnimalsAvailable(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals), OnCheckGeneticReserveAnimalsAvailableResponse);
			}
		}
		
		/// <summary>
		/// Hides the overlay, then acts only on a response whose Result is 0. AnimalsAvailableGR
		/// holds a serialized list of id strings, which is parsed into Guids. The grid is rebuilt
		/// with the same filter as SetUpScreen plus the sold markers. Any other response leaves the
		/// grid as it was.
		/// </summary>
		private void OnCheckGeneticReserveAnimalsAvailableResponse(NetworkMessage message)
		{
			ScreenControllerServerLoading.Hide();

			if (message.State == NetworkMessage.MessageState.HasResponse && message.JSONResponse["Result"].Value<int>() == 0)
			{
				List<string> listUnboughtAnimalIdsString = CommandBuilder.Deserialize<List<string>>(message.JSONResponse["AnimalsAvailableGR"].Value<string>(), null);
				List<Guid> listUnboughtAnimalIds = new List<Guid>();
				foreach (string animalIdString in listUnboughtAnimalIdsString)
				{
					// The Guid constructor throws FormatException on a malformed id string.
					listUnboughtAnimalIds.Add(new Guid(animalIdString));
				}

				List<AnimalInstance> listOfAnimalInstances = new List<AnimalInstance>();
				List<Currency> listOfCurrency = new List<Currency>();

				for (int i = 0; i < Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals.Count; i++)
				{
					AnimalInstance animalInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals[i];
					if (animalInstance.Archetype.ShowInStore && !animalInstance.Archetype.IsSpecial)
					{
						Currency price = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListPrices[i];
						// Add element for populating the grid
						listOfAnimalInstances.Add(animalInstance);
						listOfCurrency.Add(price);
					}
				}

				PopulateGridWithAnimals(listOfAnimalInstances, listOfCurrency, listUnboughtAnimalIds, 4, OnRequestAnimalButtonClicked, OnRequestAnimalButtonDragged);
			}
		}
		
		/// <summary>
		/// Called every frame, and returns unless the refresh panel is visible. When the counter is
		/// 0 or the expiry has passed, the refresh is free through the video button. Otherwise it
		/// shows the countdown and the next paid tier: counter 1 uses RefreshCost1 in coins, 2 uses
		/// RefreshCost2 in coins, and any other value uses RefreshCost3 with the premium icon.
		/// </summary>
		private void UpdateRequestRefreshPanel()
		{
			if (!_view.RequestRefreshPanelRoot.activeSelf)
			{
				return;
			}
			
			GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			ZooDatabase zooDatabase = Singleton<BoardBehaviour>.Instance.ZooDatabase;
			
			// Uses a strict "< 0" test, while slot expiry in IsSlotExpired and UpdateSlotTimes
			// uses "<= 0".
			bool isExpired = (user.GeneticRefreshCounter == 0 || TimeSpanGame.SecondsLeft(user.GeneticRefreshExpirationDate) < 0.0f);
			
			if (isExpired)
			{
				_view.RequestRefreshPanelTime.gameObject.SetActive(false);
				_view.RequestRefreshPanelPrice.text = Singleton<LocalizeManager>.Instance.GetText("_FREE");
				_view.RequestRefreshVideoRoot.SetActive(true);
				_view.RequestRefreshMoneyRoot.SetActive(false);
				_view.RequestRefreshTimerRoot.SetActive(false);
				return;
			}
			
			_view.RequestRefreshVideoRoot.SetActive(false);
			_view.RequestRefreshMoneyRoot.SetActive(true);
			_view.RequestRefreshTimerRoot.SetActive(true);
			
			int days;
			int hours;
			int minutes;
			int seconds;

			TimeSpanGame.DaysHoursMinutesSecondsLeft(user.GeneticRefreshExpirationDate, out days, out hours, out minutes, out seconds);
			// The localized format receives days, hours and minutes only.
			string maxCdTime = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_MAXTIME"), days, hours, minutes);

			_view.RequestRefreshPanelTime.gameObject.SetActive(true);
			_view.RequestRefreshPanelTime.text = maxCdTime;
			
			
			// Cost/currencies
			
			int firstRefreshCost = (int)zooDatabase.GetGlobalParam("RefreshCost1");
			int secondRefreshCost = (int)zooDatabase.GetGlobalParam("RefreshCost2");
			int thirdRefreshCost = (int)zooDatabase.GetGlobalParam("RefreshCost3");
			
			if (user.GeneticRefreshCounter == 1)
			{
				_view.RequestRefreshPanelPriceIcon.overrideSprite = _view.RequestRefreshPanelPriceCoinSprite;
				_view.RequestRefreshPanelPrice.text = StringEx.GetCurrencyFormat(firstRefreshCost);
			}
			else if (user.GeneticRefreshCounter == 2)
			{
				_view.RequestRefreshPanelPriceIcon.overrideSprite = _view.RequestRefreshPanelPriceCoinSprite;
				_view.RequestRefreshPanelPrice.text = StringEx.GetCurrencyFormat(secondRefreshCost);
			}
			else
			{
				_view.RequestRefreshPanelPriceIcon.overrideSprite = _view.RequestRefreshPanelPricePremiumCoinSprite;
				_view.RequestRefreshPanelPrice.text = StringEx.GetCurrencyFormat(thirdRefreshCost);
			}
		}

		/// <summary>
		/// Stores the selection; null hides the donate panel. Otherwise it fills the front and back
		/// of the panel, computes the default donation cost and sets the price slider's range and
		/// start value around it.
		/// </summary>
		private void ShowDonateAnimalInfoPanel(AnimalInstance animalInstance)
		{
			_selectedDonateAnimalInstance = animalInstance;

			if (animalInstance == null)
			{
				_view.DonatePanel.SetActive(false);
				_view.DonatePanelFront.SetActive(false);
				_view.DonatePanelBack.SetActive(false);
			}
			else
			{
				// Show panels by default
				_view.DonateInfoIcon.SetActive(true);
				_view.DonateBackIcon.SetActive(false);
				
				_view.DonatePanel.SetActive(true);
				_view.DonatePanelFront.SetActive(true);
				_view.DonatePanelBack.SetActive(false);
			
				ArchetypeDatabase archetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				AnimalArchetype animalArchetype = archetypes.Archetypes[animalInstance.ArchetypeID] as AnimalArchetype;
				_view.DonatePanelImage.overrideSprite = ResourceManager.GetSprite(animalArchetype);
				_view.DonatePanelAnimalLevel.text = animalInstance.Level.ToString();
				_view.DonatePanelAnimalName.text = GetAnimalNameLocalized(animalInstance);
				
				ZooDatabase zooDatabase = Singleton<BoardBehaviour>.Instance.ZooDatabase;
				int defaultDonateAnimalCost = (int)zooDatabase.GetGlobalParam(GameConstants.StrDefaultDonateAnimalCost);
				float animalLevelCostPercent = zooDatabase.GetGlobalParam(GameConstants.StrAnimalLevelCostPercent) / 100.0f;
				float premiumAnimalPriceMultiplier = zooDatabase.GetGlobalParam(GameConstants.StrMultiplierPricePremiumAnimal);
				// Coin cost if non-zero, else the premium cost times the multiplier, else the
				// default, and then a level bonus is added. For example, 1000 coins at level 5
				// with a 10 percent parameter gives 1000 + (int)(1000 × 0.1 × 5) = 1500. With 0
				// coins, 20 premium and a multiplier of 50, the base is 1000.
				_nDonationCost = animalArchetype.Cost.Coins != 0 ? (int)animalArchetype.Cost.Coins : (int)(animalArchetype.Cost.PremiumCoins * premiumAnimalPriceMultiplier);
				_nDonationCost = _nDonationCost == 0 ? defaultDonateAnimalCost : _nDonationCost;
				_nDonationCost += (int)(_nDonationCost * animalLevelCostPercent * animalInstance.Level);
				SetDonateAnimalAdditionalCost(_nDonationCost);
				
				// The slider spans 60 to 140 percent of the default, rounded. For a default of
				// 1500, that is 900 to 2100.
				int donateAnimalSliderMinValue = Mathf.RoundToInt(_nDonationCost * 0.6f);
				int donateAnimalSliderMaxValue = Mathf.RoundToInt(_nDonationCost * 1.4f);
				Slider slider = _view.PriceSlider.GetComponent<Slider>();				
				slider.minValue = donateAnimalSliderMinValue;
				slider.maxValue = donateAnimalSliderMaxValue;
				
				// Set initial price
				slider.value = _nDonationCost;
				_view.DonatePanelAnimalPrice.text = Mathf.RoundToInt(_nDonationCost).ToString();
				SetDonateAnimalCost(_nDonationCost);
				
				HabitatArchetype habitatArchetype = archetypes.Archetypes[animalArchetype.HabitatID] as HabitatArchetype;
				_view.DonatePanelAnimalBackName.text = _view.DonatePanelAnimalName.text;
				_view.DonatePanelAnimalBackDescription.text = GetAnimalDescriptionLocalized(animalInstance);
				_view.DonatePanelAnimalBackHabitat.text = GetHabitatNameLocalized(habitatArchetype);
				for (int i = 0; i < _view.HabitatIMGs.Length; i++)
				{
					// Turns on only the habitat images whose GameObject name contains the habitat
					// type's enum name.
					if (_view.HabitatIMGs[i].name.Contains(habitatArchetype.HabitatType.ToString()))
					{
						_view.HabitatIMGs[i].SetActive(true);
					}
					else
					{
						_view.HabitatIMGs[i].SetActive(false);
					}
				}
				_view.DonatePanelAnimalBackHabitatSize.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_HABITATSIZE"), habitatArchetype.Width, habitatArchetype.Height);
				// Yield per second times 3600, truncated to an int.
				int hourlyProductionCoins = (int)(animalInstance.CalculateYieldPerSec() * 3600);
				_view.DonatePanelAnimalBackCoinsPerHour.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATEYIELDPERHOUR"), StringEx.GetCurrencyFormat(hourlyProductionCoins));
			}
		}
		
		/// <summary>
		/// Redraws every slot in the view from the board slot at the same index, so the board's
		/// slot list must be at least as long as the view's. A locked slot shows its unlock price.
		/// An unlocked slot shows the animal from a pending claim or from the board, or else the
		/// empty "available" state.
		/// </summary>
		private void SetupDonateSlots()
		{
			// Set up donate slots when opening
			ZooDatabase zooDatabase = Singleton<BoardBehaviour>.Instance.ZooDatabase;
			ArchetypeDatabase archetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			
			// With no genetic reserve data, all slot roots are hidden and nothing else is drawn.
			if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve == null)
			{
				for (int i = 0; i < _view.DonateSlots.Count; i++)
				{
					_view.DonateSlots[i].RootAnimal.SetActive(false);
					_view.DonateSlots[i].RootNoAnimal.SetActive(false);
					_view.DonateSlots[i].TimePanelRoot.SetActive(false);
				}
				return;
			}
			
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				// Locked slot
				if (!Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].bUnlocked)
				{
					// Set availability
					_view.DonateSlots[i].RootAnimal.SetActive(false);
					_view.DonateSlots[i].RootNoAnimal.SetActive(true);
					_view.DonateSlots[i].TimePanelRoot.SetActive(false);
					
					int lockCoins;
					int lockTickets;
					
					// The unlock prices come from per-slot global parameters, keyed through
					// GameConstants by slot index.
					lockCoins = (int)zooDatabase.GetGlobalParam(GameConstants.GetGeneticReserveUnlockSlotCoins(i));
					lockTickets = (int)zooDatabase.GetGlobalParam(GameConstants.GetGeneticReserveUnlockSlotTickets(i));
					
					_view.DonateSlots[i].ButtonAvailable.transform.parent.gameObject.SetActive(false);
					_view.DonateSlots[i].ImageHelicopter.SetActive(false);
					_view.DonateSlots[i].ImageLock.SetActive(true);
					
					// A locked slot with both prices at zero is drawn like an open slot, with the
					// available button and helicopter image. Pressing it goes straight to choosing
					// an animal.
					if (lockCoins == 0 && lockTickets == 0)
					{
						_view.DonateSlots[i].ButtonCoins.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonTickets.transform.parent.gameObject.SetActive(false);
	
						_view.DonateSlots[i].ButtonAvailable.transform.parent.gameObject.SetActive(true);
						
						_view.DonateSlots[i].TextCoins.text = StringEx.GetCurrencyFormat(lockCoins);

						_view.DonateSlots[i].ImageHelicopter.SetActive(true);
						_view.DonateSlots[i].ImageLock.SetActive(false);
					}
					else if (lockCoins > 0)
					{
						_view.DonateSlots[i].ButtonCoins.transform.parent.gameObject.SetActive(true);
						_view.DonateSlots[i].ButtonTickets.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].TextCoins.text = StringEx.GetCurrencyFormat(lockCoins);
					}
					else if (lockTickets > 0)
					{
						_view.DonateSlots[i].ButtonCoins.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonTickets.transform.parent.gameObject.SetActive(true);
						_view.DonateSlots[i].TextTickets.text = StringEx.GetCurrencyFormat(lockTickets);
					}
					
					_view.DonateSlots[i].ButtonCancel.transform.parent.gameObject.SetActive(false);
					_view.DonateSlots[i].ButtonClaim.transform.parent.gameObject.SetActive(false);
					_view.DonateSlots[i].ButtonPlace.transform.parent.gameObject.SetActive(false);
				}
				else
				{
					_view.DonateSlots[i].ButtonCoins.transform.parent.gameObject.SetActive(false);
					_view.DonateSlots[i].ButtonTickets.transform.parent.gameObject.SetActive(false);
					
					// Find the animal in the slot
					Guid animalId = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].AnimalInstanceId;
					AnimalInstance animalInstance = null;
					GeneticReservePendingClaim pendingClaim = null;
					
					// An animal from a pending claim for this slot takes precedence over the board
					// lookup below. If several claims name the slot, the last one enumerated wins.
					if (Singleton<GeneticReserveWatcher>.Instance != null && Singleton<GeneticReserveWatcher>.Instance.PendingClaims != null)
					{
						foreach (KeyValuePair<Guid, GeneticReservePendingClaim> pendingClaimPair in Singleton<GeneticReserveWatcher>.Instance.PendingClaims)
						{
							if (pendingClaimPair.Value.Slot == i)
							{
								animalInstance = pendingClaimPair.Value.Animal;
								pendingClaim = pendingClaimPair.Value;
							}
						}
					}
					
					if (animalInstance == null && animalId != Guid.Empty)
					{
						Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(animalId, out animalInstance);
					}
										
					if (animalInstance != null)
					{
						AnimalInstance animal = animalInstance;
						Archetype animalArchetype = archetypes.Archetypes[animal.ArchetypeID];
						HabitatArchetype habitatArchetype = archetypes.Archetypes[((AnimalArchetype)animalArchetype).HabitatID] as HabitatArchetype;
					
						// Set availability
						_view.DonateSlots[i].RootAnimal.SetActive(true);
						_view.DonateSlots[i].RootNoAnimal.SetActive(false);
						// The countdown panel is hidden while a claim is pending.
						_view.DonateSlots[i].TimePanelRoot.SetActive(pendingClaim == null);
						
						_view.DonateSlots[i].ButtonAvailable.transform.parent.gameObject.SetActive(true);
						_view.DonateSlots[i].ButtonDescription.transform.GetChild(0).gameObject.SetActive(true);
						_view.DonateSlots[i].ButtonDescription.transform.GetChild(1).gameObject.SetActive(false);
	
						_view.DonateSlots[i].BackPanelRoot.SetActive(false);
						_view.DonateSlots[i].FrontPanelRoot.SetActive(true);
						_view.DonateSlots[i].ButtonDescription.gameObject.SetActive(true);
						// Button states: a running slot without a claim shows cancel and the
						// transferring marker. An expired slot without a claim shows place. Any
						// slot with a pending claim shows only claim.
						_view.DonateSlots[i].ButtonCancel.transform.parent.gameObject.SetActive(!IsSlotExpired(i) && pendingClaim == null);
						_view.DonateSlots[i].ButtonClaim.transform.parent.gameObject.SetActive(pendingClaim != null);
						_view.DonateSlots[i].ButtonPlace.transform.parent.gameObject.SetActive(IsSlotExpired(i) && pendingClaim == null);
						_view.DonateSlots[i].Transferring.SetActive(!IsSlotExpired(i) && pendingClaim == null);
						
						// Set data
						int coins = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].Coins;
						int hourlyProductionCoins = (int)(animal.CalculateYieldPerSec() * 3600);
						
						_view.DonateSlots[i].FrontImageAnimal.overrideSprite = ResourceManager.GetAnimalSprite(animalArchetype as AnimalArchetype);
						_view.DonateSlots[i].FrontTextAnimalName.text = GetAnimalNameLocalized(animal);
						_view.DonateSlots[i].FrontTextAnimalLevel.text = animalInstance.Level.ToString();
						_view.DonateSlots[i].FrontTextAnimalPrice.text = StringEx.GetCurrencyFormat(coins);
						_view.DonateSlots[i].BackTextAnimalDescription.text = GetAnimalDescriptionLocalized(animalInstance);
						_view.DonateSlots[i].BackTextAnimalName.text = _view.DonateSlots[i].FrontTextAnimalName.text;
						_view.DonateSlots[i].BackTextAnimalHabitat.text = GetHabitatNameLocalized(habitatArchetype);
						for (int j = 0; j < _view.DonateSlots[i].BackHabitatsIMGs.Length; j++)
						{
							if (_view.DonateSlots[i].BackHabitatsIMGs[j].name.Contains(habitatArchetype.HabitatType.ToString()))
							{
								_view.DonateSlots[i].BackHabitatsIMGs[j].SetActive(true);
							}
							else
							{
								_view.DonateSlots[i].BackHabitatsIMGs[j].SetActive(false);
							}
						}
						_view.DonateSlots[i].BackTextAnimalHabitatSize.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_HABITATSIZE"), habitatArchetype.Width, habitatArchetype.Height);
						_view.DonateSlots[i].BackTextAnimalProductionCoins.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATEYIELDPERHOUR"), StringEx.GetCurrencyFormat(hourlyProductionCoins));
							
						// Update slot times
						UpdateSlotTimes();
					}
					else
					{
						// Set availability
						_view.DonateSlots[i].RootAnimal.SetActive(false);
						_view.DonateSlots[i].RootNoAnimal.SetActive(true);
						_view.DonateSlots[i].TimePanelRoot.SetActive(false);
						
						_view.DonateSlots[i].ButtonAvailable.transform.parent.gameObject.SetActive(true);
						_view.DonateSlots[i].ImageHelicopter.SetActive(true);
						_view.DonateSlots[i].ImageLock.SetActive(false);
						_view.DonateSlots[i].BackPanelRoot.SetActive(false);
						_view.DonateSlots[i].FrontPanelRoot.SetActive(false);
						_view.DonateSlots[i].ButtonDescription.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonCancel.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonClaim.transform.parent.gameObject.SetActive(false);
						_view.DonateSlots[i].ButtonPlace.transform.parent.gameObject.SetActive(false);
					}
				}
			}
		}
		
		/// <summary>
		/// Stores the selection even when the animal is not in the price map, but hides the panel
		/// in that case or when it is null; that happens right after a purchase removes the animal.
		/// Otherwise it fills the panel, including the coin price from the map.
		/// </summary>
		private void ShowRequestAnimalInfoPanel(AnimalInstance animalInstance)
		{
			_selectedRequestAnimalInstance = animalInstance;

			if (animalInstance == null || !_listAnimalsToRequestPrices.ContainsKey(animalInstance))
			{
				_view.RequestPanel.SetActive(false);
				_view.RequestPanelFront.SetActive(false);
				_view.RequestPanelBack.SetActive(false);
			}
			else
			{
				_view.RequestPanel.SetActive(true);
				_view.RequestPanelFront.SetActive(true);
				_view.RequestPanelBack.SetActive(false);
				
				ArchetypeDatabase archetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				Archetype animalArchetype = archetypes.Archetypes[animalInstance.ArchetypeID];
				_view.RequestPanelImage.overrideSprite = ResourceManager.GetSprite(animalArchetype);
				_view.RequestPanelAnimalLevel.text = animalInstance.Level.ToString();
				_view.RequestPanelAnimalName.text = GetAnimalNameLocalized(animalInstance);

				int animalCost = (int)_listAnimalsToRequestPrices[animalInstance].Coins;
				_nRequestAnimalCost = animalCost;
				
				_view.RequestPanelAnimalPrice.text = StringEx.GetCurrencyFormat(animalCost);				
				
				HabitatArchetype habitatArchetype = archetypes.Archetypes[((AnimalArchetype)animalArchetype).HabitatID] as HabitatArchetype;
				_view.RequestPanelAnimalBackName.text = _view.RequestPanelAnimalName.text;
				_view.RequestPanelAnimalBackDescription.text = GetAnimalDescriptionLocalized(animalInstance);
				_view.RequestPanelAnimalBackHabitat.text = GetHabitatNameLocalized(habitatArchetype);
				_view.RequestPanelAnimalBackHabitatSize.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_HABITATSIZE"), habitatArchetype.Width, habitatArchetype.Height);
				int hourlyProductionCoins = (int)(animalInstance.CalculateYieldPerSec() * 3600);
				// The hourly figure is passed to the format as a raw int, without the currency
				// formatting used in the donate panel.
				_view.RequestPanelAnimalBackCoinsPerHour.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATEYIELDPERHOUR"), hourlyProductionCoins);
			}
		}
		
		/// <summary>
		/// Writes the text of occupied slots only. Expired slots get the expired label and running
		/// ones a days/hours/minutes countdown, while empty slots keep their previous text. It
		/// returns when the reserve data or the view is missing.
		/// </summary>
		private void UpdateSlotTimes()
		{
			if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve == null || _view == null)
			{
				return;
			}
			
			for (int i = 0; i < _view.DonateSlots.Count; i++)
			{
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].AnimalInstanceId != Guid.Empty)
				{
					if (TimeSpanGame.SecondsLeft(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].TimeExpires) <= 0.0f)
					{
						_view.DonateSlots[i].TextAnimalSendingTime.text = Singleton<LocalizeManager>.Instance.GetText("_EXPIRED");
					}
					else
					{
						int days;
						int hours;
						int minutes;
						int seconds;
						TimeSpanGame.DaysHoursMinutesSecondsLeft(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots[i].TimeExpires, out days, out hours, out minutes, out seconds);
						string maxCdTime = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_MAXTIME"), days, hours, minutes);
						_view.DonateSlots[i].TextAnimalSendingTime.text = maxCdTime;
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the key from the part of the habitat Id before the first underscore, upper-cased
		/// and prefixed with an underscore. For example, an Id of "forest_small" gives "_FOREST".
		/// </summary>
		private string GetHabitatNameLocalized(HabitatArchetype habitatArchetype)
		{
			string[] keySplit = habitatArchetype.Id.Split('_');
			return Singleton<LocalizeManager>.Instance.GetText("_" + keySplit[0].ToUpper());
		}
		
		public static string GetAnimalNameLocalized(AnimalInstance animalInstance)
		{
			// The key is an underscore plus the upper-cased ArchetypeID. For example, "lion" gives
			// "_LION".
			return Singleton<LocalizeManager>.Instance.GetText("_" + animalInstance.ArchetypeID.ToString().ToUpper());
		}

		public string GetAnimalDescriptionLocalized(AnimalInstance animalInstance)
		{
			// Same key as GetAnimalNameLocalized with "_INFO" appended.
			return Singleton<LocalizeManager>.Instance.GetText("_" + animalInstance.ArchetypeID.ToString().ToUpper() + "_INFO");
		}

		/// <summary>
		/// Keeps _nDonationCost and the commission text in step; it is used by both the slider and
		/// the panel setup.
		/// </summary>
		private void SetDonateAnimalCost(int cost)
		{
			_nDonationCost = cost;
			SetDonateAnimalAdditionalCost(_nDonationCost);
		}

		/// <summary>
		/// Shows the commission as a percentage of _nDonationCost, not of the parameter, though
		/// both call sites pass that same value. For example, 1500 at 10 percent shows 150.
		/// </summary>
		private void SetDonateAnimalAdditionalCost(int animalCost)
		{
			float commissionPercentage = Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrAnimalCenterCommission);
			// A parameter of 0 counts as unset and falls back to
			// GameConstants.DefaultAnimalCenterCommission.
			commissionPercentage = commissionPercentage != 0.0f ? commissionPercentage : GameConstants.DefaultAnimalCenterCommission;
			commissionPercentage /= 100;
			_view.DonatePanelAnimalAdditionalCost.text = StringEx.GetCurrencyFormat((int)(_nDonationCost * commissionPercentage));
		}
	}
}
