/*
 * Runs the services shop screen for a placed building. When the screen gains focus it wires the
 * close button and fills a scroll panel with that building's elements, sorted by unlock level and
 * then by price, and Update rebuilds the list whenever the user's level changes. A buy click
 * checks coins and premium coins against the item's cost. A building element is bought through a
 * server task that carries the ids of matching shops and habitats, while a whole building is
 * handed to the board's buy-building state. The source building must be set with SetFromShopId
 * before activation, because the title, the list and purchases all read it.
 */
namespace Game.Screens
{
	using Framework.GUI;
	using Framework.GUI.Controller;
	using Framework.IO.DocumentService;
	using Framework.Localize;
	using Framework.Utils;
	using Framework.Utils.Patterns;
	using Framework.Utils.Tasks;
	using Game.Docs.Shared;
	using Game.Docs.Shared.Archetypes;
	using Game.Tasks;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class ScreenControllerServices : ScreenController
	{
		#region Public Attributes and Properties

		public override string SceneName
		{
			get
			{
				return "Scr_Services";
			}
		}

		public override string AudioName
		{
			get
			{
				return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
			}
		}

		// Override if your screen controller has custom audio file (music)
		public override bool AudioOverrides
		{
			get
			{
				return true;
			}
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get
			{
				return ScreenManager.PersistenceHint.KeepAlways;
			}
		}

		// Override if your screen controller uses a custom camera in world space
		public override string WorldCameraName
		{
			get
			{
				return string.Empty;
			}
		}

		// Static, easy accessors
		public static ScreenControllerServices Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerServices>();
			}
		}

		public static ScreenControllerServices[] Controllers
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreens<ScreenControllerServices>();
			}
		}

		#endregion

		#region Runtime

		/// <summary>
		/// Stores the building whose services are listed. UpdateItemsShop does nothing while this
		/// is null, and the title is set from it when the screen activates.
		/// </summary>
		public void SetFromShopId(PlaceableBehaviour placeableBehaviour)
		{
			_fromPlaceableBehaviour = placeableBehaviour;
		}

		public override void Update()
		{
			// The _view check keeps a level change from rebuilding the list before OnScreenLoaded
			// has cast the view. For example, going from level 4 to 5 causes one refresh and
			// caches 5.
			if (_lastLevel != Singleton<BoardBehaviour>.Instance.User.Level && _view)
			{
				_lastLevel = Singleton<BoardBehaviour>.Instance.User.Level;
				RefreshShop();
			}
			base.Update();
		}

		#endregion

		#region Framework Events

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			// Casts to the concrete view so the close button, title label and scroll panel can be
			// reached.
			_view = View as ScreenViewServices;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);
			if (bEnable)
			{
				// Removing the handler before adding it keeps it from being subscribed twice when
				// focus is gained again, which would otherwise run the close handler twice per
				// click.
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;

				RefreshShop();
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();
			// Caching the level here means Update only refreshes on a later level change, because
			// OnFocus already fills the list.
			_lastLevel = Singleton<BoardBehaviour>.Instance.User.Level;
			if (_fromPlaceableBehaviour != null && _fromPlaceableBehaviour.BuildingInstance != null && _view.TitleLabel != null)
			{
				// The localization key is "_HEADER_" followed by the upper-cased archetype id, so
				// "IceCreamShop" looks up "_HEADER_ICECREAMSHOP".
				_view.TitleLabel.text = Singleton<LocalizeManager>.Instance.GetText("_HEADER_" + _fromPlaceableBehaviour.BuildingInstance.ArchetypeID.ToUpper());
			}
		}

		#endregion

		#region Private Attributes

		private ScreenViewServices _view;
		private int _lastLevel = 0;
		private PlaceableBehaviour _fromPlaceableBehaviour = null;

		#endregion

		#region GUI Events

		private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Clicks are ignored while the screen manager is changing or loading screens.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null);
		}

		private void OnBuyServiceButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;

			// The clicked control's Tag carries the offered archetype. A tag that is missing or is
			// not an Archetype ends the handler.
			Archetype archetype = controlInput.Tag as Archetype;

			if (archetype == null)
				return;

			if (archetype is BuildingElementArchetype)
			{
				BuildingElementArchetype buildingElementArchetype = (archetype as BuildingElementArchetype);
				GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				// Both currencies must cover the cost. With 500 coins and 0 premium coins, an item
				// costing 300 coins and 0 premium coins passes.
				if (gameUser.Currency.PremiumCoins >= buildingElementArchetype.Cost.PremiumCoins && gameUser.Currency.Coins >= buildingElementArchetype.Cost.Coins)
				{
					List<Guid> instanceGuids = new List<Guid>();
					// For a shop source, this collects every shop on the board whose building
					// archetype lists this element, and hands their ids to the task.
					if (_fromPlaceableBehaviour.BuildingInstance is ShopInstance)
					{
						List<ShopBehaviour> shopBehaviours = Singleton<BoardBehaviour>.Instance.GetShopList();
						for (int i = 0; i < shopBehaviours.Count; ++i)
						{
							BuildingArchetype buildingType = shopBehaviours[i].BuildingInstance.Archetype as BuildingArchetype;
							if (buildingType.BuildingElements.Contains(buildingElementArchetype.Id))
							{
								instanceGuids.Add(shopBehaviours[i].BuildingInstance.Id);
							}
						}
					}

					List<Guid> habitatInstanceGuids = new List<Guid>();
					// Ids containing "CapCoin" are split on the id separator. Only a two-part id
					// is handled, and its first part must name a HabitatType member, or Enum.Parse
					// throws. Habitats of that type are collected; with any other part count the
					// list stays empty.
					if (buildingElementArchetype.Id.Contains("CapCoin"))
					{
						List<HabitatBehaviour> habitatBehaviours = Singleton<BoardBehaviour>.Instance.GetHabitatList();
						string[] separatedId = buildingElementArchetype.Id.Split(GameConstants.IdSeparatorSplit);
						if (separatedId.Length == 2)
						{
							HabitatType habitatType = (HabitatType)Enum.Parse(typeof(HabitatType), separatedId[0]);
							for (int i = 0; i < habitatBehaviours.Count; ++i)
							{
								HabitatArchetype habitatArchetype = habitatBehaviours[i].BuildingInstance.Archetype as HabitatArchetype;
								if (habitatArchetype.HabitatType == habitatType)
								{
									habitatInstanceGuids.Add(habitatBehaviours[i].BuildingInstance.Id);
								}
							}
						}
					}

					// The loading overlay stays up until OnBuyServiceItemTaskEndedCallback hides
					// it.
					ScreenControllerServerLoading.Show();
					//Get the behaviour archetype id for analytics.
					String behaviourIdForAnalytics = String.Empty;
					if (_fromPlaceableBehaviour != null && _fromPlaceableBehaviour.BuildingInstance != null)
					{
						behaviourIdForAnalytics = _fromPlaceableBehaviour.BuildingInstance.ArchetypeID;
					}
					// The analytics id stays empty when there is no source building instance.
					BuyServiceItemTask buyServiceTask = new BuyServiceItemTask(archetype.Id, behaviourIdForAnalytics, instanceGuids,habitatInstanceGuids);

					// Subscribing before the task is queued means its end event is not missed.
					buyServiceTask.OnTaskEnded += OnBuyServiceItemTaskEndedCallback;
					Singleton<TaskManager>.Instance.AddTask(buyServiceTask);
				}
				else if (gameUser.Currency.PremiumCoins < buildingElementArchetype.Cost.PremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
				else if (gameUser.Currency.Coins < buildingElementArchetype.Cost.Coins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
			else if (archetype is BuildingArchetype)
			{
				BuildingArchetype buildingArchetype = (archetype as BuildingArchetype);
				// A building purchase is refused while this screen's channel is busy.
				if (Singleton<ScreenManager>.Instance.IsBusyScreenChannel(Singleton<ScreenManager>.Instance.GetScreenChannel(this)))
					return;

				GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				if (gameUser.Currency.PremiumCoins >= buildingArchetype.Cost.PremiumCoins && gameUser.Currency.Coins >= buildingArchetype.Cost.Coins)
				{
					// The menu channel is closed before the board enters the buy-building
					// placement state, which is tagged as coming from services and given an empty
					// Guid.
					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
					Singleton<BoardBehaviour>.Instance.PushStateBuyBuilding(BuyStateInfo.FromServices, Guid.Empty, archetype as PlaceableArchetype, null);
				}
				else if (gameUser.Currency.PremiumCoins < buildingArchetype.Cost.PremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
				else if (gameUser.Currency.Coins < buildingArchetype.Cost.Coins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
		}

		void OnBuyServiceItemTaskEndedCallback(TaskResult result)
		{
			// The overlay is hidden whatever the result; a failed result changes nothing else.
			ScreenControllerServerLoading.Hide();
			// User data is updated during the task result process
			BuyServiceItemTaskResult buyItemTaskResult = result as BuyServiceItemTaskResult;
				if (result.IsOK)
			{
				// Server state is applied first, then the upgrade is recorded on the board, and
				// only then is the list rebuilt so the items reflect the purchase. Ids containing
				// "Yielding" also trigger a recalculation of decoration bonuses.
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(buyItemTaskResult.NewServerUserState);
				Singleton<BoardBehaviour>.Instance.ZooBoard.AddBoughtUpgrade(buyItemTaskResult.ArchetypeID);
				UpdateItemsShop();
				// If is a critter yielding upgrade
				if (buyItemTaskResult.ArchetypeID.Contains("Yielding"))
				{
					Singleton<BoardBehaviour>.Instance.UpdateDecorationBonuses();
				}
			}
		}

		void RefreshShop()
		{
			UpdateItemsShop();
		}

		void UpdateItemsShop()
		{
			if (_fromPlaceableBehaviour != null)
			{
				ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				ArchetypeInstance archetypeInstance = _fromPlaceableBehaviour.BuildingInstance;
				if (archetypeInstance != null && archetypeInstance is BuildingInstance)
				{
					BuildingInstance buildingInstance = (archetypeInstance as BuildingInstance);
					List<BuildingElementArchetype> buildingElementArchetypes = new List<BuildingElementArchetype>();
					// Elements are looked up by the building's archetype id. If that id has no
					// entry, the panel is left as it was. The list allocated above is replaced by
					// the out value.
					if (archetypeDB.BuildingElementsByBuilding.TryGetValue(buildingInstance.ArchetypeID, out buildingElementArchetypes))
					{
						// The grid is resized to the element count so that child i exists for
						// every element set up below.
						Framework.Utils.Scene.ResizeGridItems(_view.PanelScroll, buildingElementArchetypes.Count);

						//SORT
						buildingElementArchetypes.Sort(
							delegate (BuildingElementArchetype a, BuildingElementArchetype b)
							{
								// Items with equal unlock levels are ordered by coins when a has a
								// coin cost, otherwise by premium coins, and fall through to a
								// level compare that returns 0 when a has neither. For example,
								// two level-3 items costing 200 and 100 coins put the 100-coin
								// item first. Items with different levels sort by ascending level
								// whatever they cost. The sort reorders the database's own list in
								// place.
								if (a.UnlockAtZooLvl == b.UnlockAtZooLvl)
								{
									if (a.Cost.Coins > 0)
										return a.Cost.Coins.CompareTo(b.Cost.Coins);

									if (a.Cost.PremiumCoins > 0)
										return a.Cost.PremiumCoins.CompareTo(b.Cost.PremiumCoins);
								}
								
								return a.UnlockAtZooLvl.CompareTo(b.UnlockAtZooLvl);
							}
						);
		
						for (int i = 0; i < buildingElementArchetypes.Count; ++i)
						{
							// Panel children are matched to elements by index, and a child without
							// an ItemServicesView is skipped.
							ItemServicesView itemServicesView = _view.PanelScroll.transform.GetChild(i).GetComponent<ItemServicesView>();
							if (itemServicesView != null)
							{
								itemServicesView.SetupView(buildingElementArchetypes[i], OnBuyServiceButtonClickCallback);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps the source building's archetype id to the matching mission manager notification for
		/// the bought archetype. Any other building id, or a missing building, causes no
		/// notification.
		/// </summary>
		void UpdateStat(PlaceableBehaviour placeableBehaviour, string archetypeID)
		{
			if (placeableBehaviour != null && placeableBehaviour.BuildingInstance != null)
			{
				switch (placeableBehaviour.BuildingInstance.ArchetypeID)
				{
					case "MaintenanceCenter": Singleton<BoardBehaviour>.Instance.MissionManager.MaintenanceElementUnlocked(archetypeID); break;
					case "EntertainmentCenter": Singleton<BoardBehaviour>.Instance.MissionManager.CostumeBought(archetypeID); break;
					case "CarerCenter": Singleton<BoardBehaviour>.Instance.MissionManager.HabitatUpgradeBought(archetypeID); break;
					case "SecurityCenter": Singleton<BoardBehaviour>.Instance.MissionManager.SecurityElementUnlocked(archetypeID); break;
					case "TShirtShop": Singleton<BoardBehaviour>.Instance.MissionManager.ShirtBought(archetypeID); break;
					case "IceCreamShop": Singleton<BoardBehaviour>.Instance.MissionManager.IceCreamBought(archetypeID); break;
					case "BalloonShop": Singleton<BoardBehaviour>.Instance.MissionManager.BalloonBought(archetypeID); break;
					case "RestaurantShop": Singleton<BoardBehaviour>.Instance.MissionManager.RestaurantFoodBought(archetypeID); break;
					case "SouvenirShop": Singleton<BoardBehaviour>.Instance.MissionManager.SouvenirBought(archetypeID); break;
					case "CuddlyShop": Singleton<BoardBehaviour>.Instance.MissionManager.CuddlyBought(archetypeID); break;
				}
			}
		}

		#endregion
	}
}
