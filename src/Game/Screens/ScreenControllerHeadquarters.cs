/*
 * Runs a headquarters shop screen. On each activation it asks the server to update the
 * headquarters, fills the view's item slots from the current offers, and counts down to the next
 * refresh, which is due 8 hours after the last one. Offers are regenerated locally and then saved
 * through a task in three cases: when the server says so, when the countdown expires, or when the
 * player pays premium coins to reset early. A purchase runs a server task, applies the response to
 * the board (inventory, DNA or fuel) and redraws the slots. Each step is chained through a
 * TaskManager task's OnTaskEnded callback, with the loading overlay shown before the chain and
 * hidden by its last step.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using Framework.Utils.Patterns;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;

using Framework.IO.DocumentService;

using Game.Tasks;
using Framework.Utils.Tasks;

namespace Game.Screens
{
	public class ScreenControllerHeadquarters : Framework.GUI.ScreenController
	{
		/// <summary>
		/// Set in OnScreenLoaded; every later method reads it.
		/// </summary>
		private ScreenViewHeadquarters _view = null;
		
		/// <summary>
		/// Gates the countdown in Update. It becomes true only after a server task succeeds, and
		/// false on setup or when the countdown runs out.
		/// </summary>
		private bool _updateClock = false;
		
		/// <summary>
		/// Re-read from the board on every SetupView; offers and LastOfferRefresh come from it.
		/// </summary>
		private HeadquartersInstance _headquatersInstance = null;
		
		/// <summary>
		/// Premium coin price sent with ResetHeadquartersTask. It is set by the reset button and
		/// briefly zeroed by the automatic refresh in Update.
		/// </summary>
		private int _resetCost = 0;
		
		public ScreenControllerHeadquarters():base()
		{

		}
		
		
		public override string SceneName 
		{
			get { return "Scr_Headquarters"; }
		}
		
		public override Framework.GUI.ScreenManager.PersistenceHint Persistence
		{
			get { return Framework.GUI.ScreenManager.PersistenceHint.Default; }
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
			get { return false; }
		}
		
		public override string WorldCameraName 
		{
			get { return string.Empty; }
		}


		public static ScreenControllerHeadquarters Controller
		{
			get 
			{ 
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerHeadquarters>(); 
			}
		}
		
		
		public override void OnScreenLoaded ()
		{
			base.OnScreenLoaded ();
			// The cast yields null if the view is another type.
			_view = View as ScreenViewHeadquarters;
		}
		
		public override void OnScreenActivate ()
		{
			base.OnScreenActivate ();
			// Running setup on every activation re-syncs with the server each time the screen is
			// shown.
			SetupView();
		}


		public override void OnFocus (bool bEnable)
		{
			base.OnFocus (bEnable);

			if (bEnable)
			{
				// Removing before adding keeps a handler from being attached twice when focus is
				// regained repeatedly.
				_view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnExitButtonClickCallback;
				
				_view.ResetButton.OnInputClickEvent -= OnResetButtonClickCallback;
				_view.ResetButton.OnInputClickEvent += OnResetButtonClickCallback;
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
			}
		}
		
		public override void Update ()
		{
			base.Update ();
			
			if(_updateClock)
			{
				DateTime now = TimeSpanGame.Now().ToUniversalTime();
				
				// Example: with a last refresh at 10:00 UTC and now at 15:30 UTC, end is 18:00 and
				// diff is 2h30m.
				DateTime end = _headquatersInstance.LastOfferRefresh.AddHours(8d);
				
				TimeSpan diff = end - now;
				
				if(diff.TotalMilliseconds < 0)
				{
					// Clearing the flag first stops a new reset from starting every frame while
					// the task is pending; SaveOffers turns the clock back on.
					_updateClock = false;
					_view.ClockText.text = string.Empty;
					// An automatic refresh is free; the quoted cost is kept for a pay popup that
					// may still be open.
					int quotedCost = _resetCost;
					_resetCost = 0;
					ResetOffers();
					_resetCost = quotedCost;
				}
				else
				{
					_view.UpdateClock(diff);
				}
			}
		}
		
		private void SetupView()
		{
			_updateClock = false;
			_view.ClockText.text = string.Empty;
			
			_headquatersInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.Headquarters;
			
			// Hidden in the callback below, or by SaveOffers when new offers must be created.
			ScreenControllerServerLoading.Show();
			
			UpdateHeadquartersTask task = new UpdateHeadquartersTask(_headquatersInstance.Id.ToString());
			
			// The clock only starts once the server answers OK. On failure the loading overlay is
			// hidden here.
			task.OnTaskEnded += delegate(Framework.Utils.Tasks.TaskResult result) 
			{
				if (result.IsOK) 
				{
					_updateClock = true;
					
					UpdateHeadquartersResult res = result as UpdateHeadquartersResult;
					
					// In this branch the overlay stays up until SaveOffers finishes.
					if(res.createOffers)
					{
						CreateOffers();
					}
					else
					{
						ScreenControllerServerLoading.Hide();
					}
				}
				else
				{
					ScreenControllerServerLoading.Hide();
				}
			};
			
			Singleton<TaskManager>.Instance.AddTask(task);
			
			// Draws the local offers at once without waiting for the task; if offers are
			// regenerated, SaveOffers redraws them.
			SetupOffers();
		}
		
		private void SetupOffers()
		{
			ArchetypeDatabase db = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			
			// Offers and _view.Items are matched by index. The index i is handed to Setup and
			// comes back as the control's Tag in OnBuyButtonClickCallback.
			for(int i = 0; i < _headquatersInstance.Offers.Count; i++)
			{
				HeadquartersOffer offer = _headquatersInstance.Offers[i];
				HeadquartersItemView item = _view.Items[i];
				
				// A consumed offer hides its slot instead of being drawn.
				if(offer.consumed)
				{
					item.gameObject.SetActive(false);
					continue;
				}
				
				item.gameObject.SetActive(true);
				
				Currency cost = new Currency();
				Currency originalCost = new Currency();
				Sprite itemSprite = null;
				Sprite costSprite = null;
				string itemId = string.Empty;
				
				originalCost = offer.GetBaseCost();
				cost = offer.GetCost();
				
				if(offer.offerType == HeadquartersOffer.OfferType.Animal)
				{
					AnimalArchetype animalArchetype = db.Archetypes[offer.ID] as AnimalArchetype;
					
					// Example: an archetype id "lion" gives the item id "_LION".
					itemId = "_"+animalArchetype.Id.ToUpper();
					
					itemSprite = ResourceManager.GetAnimalSprite(animalArchetype);
				}
				else if(offer.offerType == HeadquartersOffer.OfferType.Decoration)
				{
					DecorationArchetype decorationArchetype = db.Archetypes[offer.ID] as DecorationArchetype;
					
					itemId = "_"+decorationArchetype.Id.ToUpper();
					
					itemSprite = ResourceManager.GetSprite(decorationArchetype);
				}
				else if(offer.offerType == HeadquartersOffer.OfferType.Dna)
				{
					Archetype archetype = db.Archetypes[offer.ID];
					
					itemSprite = ResourceManager.GetSprite(archetype);
					
					// Only DNA offers show a cost sprite; the other types pass null.
					costSprite = _view.DnaSprite;
					
					itemId = "_ADN";
				}
				else if(offer.offerType == HeadquartersOffer.OfferType.Fuel)
				{
					// Fuel needs no archetype lookup, so its sprite comes from the view.
					itemId = "_FUEL";
					
					itemSprite = _view.FuelSprite;
				}
				
				item.Setup(itemId, cost, originalCost, offer.quantity, itemSprite, costSprite,  OnBuyButtonClickCallback, i);
			}
		}
		
		private void CreateOffers()
		{
			// Replaces the offers locally; SaveOffers then sends them to the server.
			_headquatersInstance.GenerateOffers();
			
			SaveOffers();
		}
		
		private void SaveOffers()
		{
			UpdateHeadquartersOffersTask task = new UpdateHeadquartersOffersTask();
			
			task.OnTaskEnded += delegate(Framework.Utils.Tasks.TaskResult result) 
			{
				if (result.IsOK) 
				{
					// Success restarts the countdown and redraws the slots from the saved offers.
					_updateClock = true;
					SetupOffers();
				}
				else
				{
					// A failed save is sent again at once with a new task, repeating until one
					// succeeds.
					SaveOffers();
				}
				// Runs after every attempt, failed ones included.
				ScreenControllerServerLoading.Hide();
			};
			
			Singleton<TaskManager>.Instance.AddTask(task);
		}
		
		private void GiveAnimal(HeadquartersBuyOfferResponse response)
		{
			BoardBehaviour boardBehaviour = Singleton<BoardBehaviour>.Instance;
			
			// Animal and decoration purchases follow the same steps: store the created instance,
			// then start placing it on the map.
			boardBehaviour.ZooBoard.ZooInventory.AddInstancePublic(response.instanceCreated);
			
			PlaceElementOnMap(response);
		}
		
		private void GiveDecoration(HeadquartersBuyOfferResponse response)
		{
			BoardBehaviour boardBehaviour = Singleton<BoardBehaviour>.Instance;
			
			boardBehaviour.ZooBoard.ZooInventory.AddInstancePublic(response.instanceCreated);
			
			PlaceElementOnMap(response);
		}
		
		private void GiveDna(HeadquartersBuyOfferResponse response)
		{
			BoardBehaviour boardBehaviour = Singleton<BoardBehaviour>.Instance;
			AnimalAdn animalAdn;
			
			// The server's final DNA total replaces the local points. An entry is created if the
			// archetype has none yet.
			if(boardBehaviour.ZooBoard.AdnInfo.TryGetValue(response.dnaArchetypeId, out animalAdn))
			{
				animalAdn.AdnPoints = response.finalDna;
			}
			else
			{
				animalAdn = new AnimalAdn();
				animalAdn.ArchetypeID = response.dnaArchetypeId;
				animalAdn.AdnPoints = response.finalDna;
				
				boardBehaviour.ZooBoard.AdnInfo.Add(animalAdn.ArchetypeID, animalAdn);
			}
		}
		
		private void GiveFuel(HeadquartersBuyOfferResponse response)
		{
			BoardBehaviour boardBehaviour = Singleton<BoardBehaviour>.Instance;
			
			// Fuel is set to the server's final value, not incremented.
			boardBehaviour.ZooBoard.RescueTeam.Fuel = response.finalFuel;
		}
		
		
		private void PlaceElementOnMap(HeadquartersBuyOfferResponse response)
		{
			// Closes the menus channel so the player can place the element on the board;
			// BlockInput keeps this view from taking clicks meanwhile.
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0f);
			
			BoardBehaviour boardBehaviour = Singleton<BoardBehaviour>.Instance;
			
			boardBehaviour.PushStatePlaceUniqueElementFromInventory(response.instanceCreated, false);
			
			_view.BlockInput();
		}
		
		
		#region callbacks
		
		private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Clicks during a screen transition or load are ignored.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
			
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0f);
		}

		
		private void OnResetButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			DateTime now = TimeSpanGame.Now().ToUniversalTime();
				
			DateTime end = _headquatersInstance.LastOfferRefresh.AddHours(8d);
			
			TimeSpan diff = end - now;
			
			// The price is half the ticket cost for the remaining seconds, truncated to an int.
			// Example: a ticket cost of 25 gives a reset cost of 12.
			_resetCost = (int)(Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime((float)diff.TotalSeconds)/2);
			
			if(Singleton<BoardBehaviour>.Instance.User.Currency.PremiumCoins >= _resetCost)
			{
				ScreenControllerPopupGeneric popUpScreen = ScreenControllerPopupGeneric.GetGlobal();
				// If the player accepts, the popup calls ResetOffers, which reads _resetCost when
				// it runs.
				popUpScreen.ConfigurePaymentPop("_HEADQUARTERS_CONFIRM_RESET","_WAIT", _resetCost.ToString(),false,null, ResetOffers, null, ScreenViewPopupGeneric.CharacterType.None);
				popUpScreen.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
			}
			else
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
			}
		}
		
		
		private void ResetOffers()
		{
			ScreenControllerServerLoading.Show();
			
			// The cost is sent with the task; the automatic refresh sends 0.
			ResetHeadquartersTask task = new ResetHeadquartersTask(_resetCost);
			
			task.OnTaskEnded += delegate(Framework.Utils.Tasks.TaskResult result) 
			{
				if (result.IsOK) 
				{
					// Success regenerates and saves the offers, and SaveOffers hides the overlay.
					CreateOffers();
				}
				else
				{
					ScreenControllerServerLoading.Hide();
				}
			};
			
			Singleton<TaskManager>.Instance.AddTask(task);
		}
		
		private void OnBuyButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The Tag holds the slot index given to Setup in SetupOffers.
			int offerIndex = (int)controlInput.Tag;
			
			Currency cost = _headquatersInstance.Offers[offerIndex].GetCost();
			
			// Compares the player's whole currency against the offer cost; the task is only sent
			// when the player can afford it.
			if(Singleton<BoardBehaviour>.Instance.User.Currency >= cost)
			{
				BuyHeadquartersOfferTask task = new BuyHeadquartersOfferTask(offerIndex);
				
				task.OnTaskEnded += delegate(Framework.Utils.Tasks.TaskResult result) 
				{
					if (result.IsOK) 
					{
						BuyHOfferResult customRes = (BuyHOfferResult)result;
						
				        // The reward is applied according to the offer type in the response, then
				        // all slots are redrawn so the consumed offer disappears.
				        if(customRes.response.tOffer == HeadquartersOffer.OfferType.Animal )
				        {
				        	GiveAnimal(customRes.response);
				        }
				        else if(customRes.response.tOffer == HeadquartersOffer.OfferType.Decoration)
				        {
				        	GiveDecoration(customRes.response);
				        }
				        else if(customRes.response.tOffer == HeadquartersOffer.OfferType.Dna)
				        {
				        	GiveDna(customRes.response);
				        }
				        else if(customRes.response.tOffer == HeadquartersOffer.OfferType.Fuel)
				        {
				        	GiveFuel(customRes.response);
				        }
				        
				        SetupOffers();
					}
					
					// Whatever the result, input is re-enabled and the overlay hidden.
					_view.RecomputeRegisteredControlInputs();
					_view.SetControlsInputActive(true);
					ScreenControllerServerLoading.Hide();
				};
				
				Singleton<TaskManager>.Instance.AddTask(task);
				
				_view.RecomputeRegisteredControlInputs();
				// Input stays disabled while the purchase is pending, so no second buy can start.
				_view.SetControlsInputActive(false);
				
				ScreenControllerServerLoading.Show();
			}
			else
			{

				// The popup shown depends on the cost's default currency; other currency types
				// show nothing.
				if(cost.DefaultCurrencyType == eCurrencyType.premiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
				
				if(cost.DefaultCurrencyType == eCurrencyType.coins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
		}
		
		#endregion
	}
}
