/*
 * Drives the shop screen. It keeps a ScreenViewShop item scroll in step with the board's current
 * biome, the player's level and the selected category tab. It turns a buy request from that scroll
 * into a board placement state or a server purchase task. OnScreenLoaded caches the view,
 * precaches images for BiomaToPrecache and fills the list, and OnScreenActivate restores the last
 * tab from the PlayerPrefs key that OnScreenDeactivate writes. OnFocus attaches or detaches the
 * button, toggle and scroll handlers as focus changes, and each list change made here is followed
 * by ApplyBlockInputs on the view.
 */
using System;
using System.Collections.Generic;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens.Components;
using Game.Tasks;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
	
namespace Game.Screens
{
	public class ScreenControllerShop : ScreenController
	{
		
		public override string SceneName { get { return "Scr_Shop"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
		public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
		public override bool AudioOverrides { get { return true; } }
		public override string WorldCameraName { get { return string.Empty; } }
		public static ScreenControllerShop Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerShop>(); } }
		public static ScreenControllerShop[] Controllers { get { return Singleton<ScreenManager>.Instance.GetScreens<ScreenControllerShop>(); } }
		// Biome to precache
		public static BiomaType BiomaToPrecache { get; set; }
		
	#region Internal Data
		/// <summary>
		/// Set from View in OnScreenLoaded, or in Precache if that runs first; most handlers use it
		/// without a null check, so they need one of those two to have run.
		/// </summary>
		private ScreenViewShop _view;
		/// <summary>
		/// Level at the last rebuild; OnScreenActivate sets it to the current level, so opening the
		/// screen does not also trigger the level-change rebuild in Update.
		/// </summary>
		private int _lastLevel;
	#endregion
		
		
	#region Unity / Overrides
		public override void Update()
		{
			if (BoardBehaviour.Instance != null && BoardBehaviour.Instance.User != null)
			{
				// The view and its scroll must exist, and _lastLevel only advances when a rebuild
				// happens, so a change seen before load is not lost; e.g. level 4 becomes 5 while
				// open: one RefreshShop, then the values match again.
				if (_lastLevel != BoardBehaviour.Instance.User.Level && _view && _view.ScrollItemsShopBehaviour)
				{
					_lastLevel = BoardBehaviour.Instance.User.Level;
					RefreshShop();
				}
			}
			base.Update();	
		}
		
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();			
			_view = View as ScreenViewShop;		

			// Precache biome images
			_view.ScrollItemsShopBehaviour.Precache(BiomaToPrecache);
			// Fills the list for the board's current biome right after precaching.
			RefreshShop();
		}
		
		public override void OnScreenClose()
		{
			base.OnScreenClose();
			// _view is still null if the screen closes before OnScreenLoaded assigned it.
			if (_view != null)
			{
				_view.ScrollItemsShopBehaviour.RemoveItemsShop();
			}
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				// Remove-then-add leaves exactly one subscription even if OnFocus(true) runs twice
				// in a row.
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;

				// Toggles
				_view.AnimalsToggle.interactable = true;
				// RemoveAllListeners clears every script-added listener on the toggle, not only
				// this controller's, before the single handler is added back.
				_view.AnimalsToggle.onValueChanged.RemoveAllListeners();
				_view.AnimalsToggle.onValueChanged.AddListener(OnAnimalsToggleValueChangeCallback);

				_view.BuildingsToggle.interactable = true;
				_view.BuildingsToggle.onValueChanged.RemoveAllListeners();
				_view.BuildingsToggle.onValueChanged.AddListener(OnBuildingsToggleValueChangeCallback);

				_view.DecorationsToggle.interactable = true;
				_view.DecorationsToggle.onValueChanged.RemoveAllListeners();
				_view.DecorationsToggle.onValueChanged.AddListener(OnDecorationsToggleValueChangeCallback);

				_view.SpecialToggle.interactable = true;
				_view.SpecialToggle.onValueChanged.RemoveAllListeners();
				_view.SpecialToggle.onValueChanged.AddListener(OnSpecialToggleValueChangeCallback);

				// Tiles
				_view.ScrollItemsShopBehaviour.OnItemBoughtEvent -= OnItemBoughtCallback;
				_view.ScrollItemsShopBehaviour.OnItemBoughtEvent += OnItemBoughtCallback;

				_view.ScrollItemsShopBehaviour.OnItemInfoEvent -= OnItemInfoClickCallback;
				_view.ScrollItemsShopBehaviour.OnItemInfoEvent += OnItemInfoClickCallback;				
				
				// RenderTex 
				_view.ScrollItemsShopBehaviour.RenderTexController.NormalScale = _view.NormalAnimalScale;
				_view.ScrollItemsShopBehaviour.RenderTexController.BigScale = _view.BigAnimalScale;
				_view.ScrollItemsShopBehaviour.RenderTexController.BigVolume = _view.BigVolume;

				// Rebuilds on each focus gain, so the list reflects state changed while another
				// screen had focus.
				RefreshShop();
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;

				// Toggles become non-interactable and lose their listeners, so tab changes do
				// nothing while the screen is unfocused.
				_view.AnimalsToggle.interactable = false;
				_view.AnimalsToggle.onValueChanged.RemoveAllListeners();

				_view.BuildingsToggle.interactable = false;
				_view.BuildingsToggle.onValueChanged.RemoveAllListeners();

				_view.DecorationsToggle.interactable = false;
				_view.DecorationsToggle.onValueChanged.RemoveAllListeners();

				_view.SpecialToggle.interactable = false;
				_view.SpecialToggle.onValueChanged.RemoveAllListeners();

				// Tiles
				_view.ScrollItemsShopBehaviour.OnItemBoughtEvent -= OnItemBoughtCallback;
			}
		}
		
		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// PlayerPrefs.GetInt returns 0 for a missing key, and that value is cast straight to
			// ItemShopType.
			ItemShopType itemShopType = (ItemShopType) PlayerPrefs.GetInt("ShopIndex");
			_view.ScrollItemsShopBehaviour.CurrentItemShop = itemShopType;
			
			// At most one toggle ends up on; a stored value matching none of the four types leaves
			// them all off.
			_view.AnimalsToggle.isOn = itemShopType == ItemShopType.Animals;
			_view.BuildingsToggle.isOn = itemShopType == ItemShopType.Buildings;
			_view.DecorationsToggle.isOn = itemShopType == ItemShopType.Decorations;
			_view.SpecialToggle.isOn = itemShopType == ItemShopType.Special;
			
			// Unlike Update, this reads User without a null check, so activation requires the
			// board user to exist.
			_lastLevel = BoardBehaviour.Instance.User.Level;
			
			_view.ApplyBlockInputs();
		}
		
		public override void OnScreenDeactivate()
		{
			// Saves the current category as an int under the key OnScreenActivate reads back.
			PlayerPrefs.SetInt("ShopIndex", (int)_view.ScrollItemsShopBehaviour.CurrentItemShop);
		}
	#endregion
		
	#region Button Callbacks
		private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Close clicks are ignored while the screen manager is transitioning or loading.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{			
				return;
			}
			
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
		}
		
		//--------------------------------------------------------------------
		// OnAnimalsToggleValueChangeCallback
		//--------------------------------------------------------------------
		private void OnAnimalsToggleValueChangeCallback(bool isOn)
		{
			// Only a change to on rebuilds; a false value is ignored, so a toggle turning off
			// never rebuilds the list.
			if (isOn)
			{
				_view.ScrollItemsShopBehaviour.SetItemsShopScroll(ItemShopType.Animals, BoardBehaviour.Instance.CurrentBioma);
				_view.ApplyBlockInputs();

				
			}
		}
	
		//--------------------------------------------------------------------
		// OnBuildingsToggleValueChangeCallback
		//--------------------------------------------------------------------
		private void OnBuildingsToggleValueChangeCallback(bool isOn)
		{
			if (isOn)
			{
				_view.ScrollItemsShopBehaviour.SetItemsShopScroll(ItemShopType.Buildings, BoardBehaviour.Instance.CurrentBioma);
				_view.ApplyBlockInputs();

			}
		}
	
		//--------------------------------------------------------------------
		// OnDecorationsToggleValueChangeCallback
		//--------------------------------------------------------------------
		private void OnDecorationsToggleValueChangeCallback(bool isOn)
		{
			if (isOn)
			{
				_view.ScrollItemsShopBehaviour.SetItemsShopScroll(ItemShopType.Decorations, BoardBehaviour.Instance.CurrentBioma);
				_view.ApplyBlockInputs();

			}
		}
	
		//--------------------------------------------------------------------
		// OnSpecialToggleValueChangeCallback
		//--------------------------------------------------------------------
		private void OnSpecialToggleValueChangeCallback(bool isOn)
		{
			if (isOn)
			{
				_view.ScrollItemsShopBehaviour.SetItemsShopScroll(ItemShopType.Special, BoardBehaviour.Instance.CurrentBioma);
				_view.ApplyBlockInputs();
			}
		}
	#endregion		
		
	#region ScrollItemsShopBehaviour Callbacks
		private void OnItemBoughtCallback(Archetype archetype)
		{
			// Buy requests are dropped while the channel this screen is shown on is busy.
			if (Singleton<ScreenManager>.Instance.IsBusyScreenChannel(Singleton<ScreenManager>.Instance.GetScreenChannel(this)))
			{
				return;
			}
			
			// Check CanBuy
			if (archetype is UpgradeableArchetype)
			{
				// Only upgradeable archetypes are price-checked. Animals swap in their own price:
				// Cost when not shown in store, common-biome or owned-biome, otherwise
				// OtherBiomaCost.
				Currency currency = (archetype as UpgradeableArchetype).Cost;
				if (archetype is AnimalArchetype)
				{
					GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					AnimalArchetype animalArchetype = archetype as AnimalArchetype;
					
					if (!animalArchetype.ShowInStore || animalArchetype.IsCommonBioma || animalArchetype.CheckIsOwnBioma(gameUser))
						currency = animalArchetype.Cost;
					else
						currency = animalArchetype.OtherBiomaCost;
				}

				// Coins are checked before premium coins; e.g. with a cost of 100 coins and 5
				// premium, and a balance of 80 coins and 0 premium, only the coins popup shows and
				// the buy stops.
				if (BoardBehaviour.Instance.User.Coins < currency.Coins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
					return;
				}

				if (BoardBehaviour.Instance.User.PremiumCoins < currency.PremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
					return;
				}
			}
			
			// The menus channel is closed before branching, so the shop is gone even when the
			// already-building popup then appears.
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
			if (archetype is BuildingArchetype) 
			{
			GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			
				// A new building enters placement only when none is in progress; otherwise the
				// already-building popup is loaded and shown on the popup channel.
				if (!gameUser.IsBuilding)
				{								
					BoardBehaviour.Instance.PushStateBuyBuilding(BuyStateInfo.FromShop, Guid.Empty, archetype as PlaceableArchetype, null);
				}
				else
				{
					ScreenControllerAlreadyBuildingPopUp screenControllerAlreadyBuildingPopUp = Singleton<ScreenManager>.Instance.LoadScreen<ScreenControllerAlreadyBuildingPopUp>(false);
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerAlreadyBuildingPopUp, new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES));
					return;
				}
			}
			else if (archetype is DecorationArchetype)
			{
				// Decorations go straight to placement, with no in-progress check.
				BoardBehaviour.Instance.PushStateBuyBuilding(BuyStateInfo.FromShop, Guid.Empty, archetype as PlaceableArchetype, null);
			}
			else if (archetype is AnimalArchetype)
			{
				AnimalArchetype animalArchetype = archetype as AnimalArchetype;
				PlaceableBehaviour lastCreateAnimal = null;
				
				// If a habitat already holds this animal, the buy is sent to the server as a task
				// and a loading overlay stays up until its callback. Otherwise the player places a
				// new habitat looked up by the animal's HabitatID, and the animal is passed along
				// with it.
				bool bHabitatExist = BoardBehaviour.Instance.HasHabitatWithAnimal(animalArchetype);
				if (bHabitatExist)
				{				
					BuyAnimalShopTask task = new BuyAnimalShopTask(animalArchetype, Guid.Empty.ToString());
					task.OnTaskEnded += OnBuyAnimalShopTaskEndedCallback;
					Singleton<TaskManager>.Instance.AddTask(task);
					ScreenControllerServerLoading.Show();
				} 
				else
				{
					ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					lastCreateAnimal = BoardBehaviour.Instance.PushStateBuyBuilding(BuyStateInfo.FromShop, Guid.Empty, archetypeDB.Habitats[animalArchetype.HabitatID], animalArchetype);
				}
			
			}
		}

		private void OnItemInfoClickCallback(Archetype archetype)
		{
		}
		
		private void OnBuyAnimalShopTaskEndedCallback(TaskResult result)
		{
			// The overlay is hidden for any result; only a NotEnoughCurrency failure gives
			// feedback, and it always uses the coins popup.
			ScreenControllerServerLoading.Hide();
			if (result is BuyAnimalShopTaskResult)
			{
				var buyAnimalShopTaskResult = result as BuyAnimalShopTaskResult;
				if (buyAnimalShopTaskResult.IsOK)
				{
				}
				else if (buyAnimalShopTaskResult.Result == AnimalResult.NotEnoughCurrency)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
		}

		private void OnFiltersValueChangedCallback(List<int> filters)
		{
			// Rebuilds the list from a filter list instead of a category, then reapplies input
			// blocking.
			_view.ScrollItemsShopBehaviour.SetItemsShopScrollByFilter(filters, BoardBehaviour.Instance.CurrentBioma);
			_view.ApplyBlockInputs();
		}
	#endregion

	#region Operations
		public void Precache()
		{
			// May run before OnScreenLoaded, so it fetches the view itself when needed.
			if (_view == null) 
			{				
				_view = View as ScreenViewShop;
			}
			
			// Precache biome images
			_view.ScrollItemsShopBehaviour.Precache(BiomaToPrecache);
		}

		private void RefreshShop()
		{
			// Rebuilds for BoardBehaviour.Instance.CurrentBioma; this runs on load, on focus gain
			// and on level changes.
			_view.ScrollItemsShopBehaviour.UpdateItemsShop(BoardBehaviour.Instance.CurrentBioma);
			_view.ApplyBlockInputs();
		}
	#endregion
	}
}
