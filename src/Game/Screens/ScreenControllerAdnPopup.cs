/*
 * Shows a popup offering to buy DNA for two animals with premium currency. A caller passes the two
 * animal ids and their DNA amounts through SetAnimals. On activation, SetUpScreen reads those
 * fields to fill sprites, amounts and prices, so they must be set before the screen activates.
 * While the popup has focus, each buy button queues a BuyDnaTask behind a loading overlay. On
 * success the popup channel closes and the DNA center reloads its hybrids; on a coin shortage a
 * no-resources popup opens.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Localize;
using UnityEngine.UI;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Utils.Tasks;
using Game.Tasks;
using Framework.Analytics;
using Framework.GUI.Controller;

namespace Game.Screens
{
    public class ScreenControllerAdnPopup : ScreenController
    {
		#region Fields

		/// <summary>
		/// Cast of the base View, set in OnScreenLoaded; SetUpScreen and OnFocus read it without a
		/// null check.
		/// </summary>
		private ScreenViewAdnPopup _view;
		private string _animalId1;
		private string _animalId2;
		/// <summary>
		/// DNA amount offered for each animal; zero or below disables that animal's buy button in
		/// SetUpScreen.
		/// </summary>
		private int _animalAdn1;
		private int _animalAdn2;

		#endregion


		#region Properties

		public override string SceneName
		{
			get 
			{ 
				return "Scr_AdnPopup"; 
			}
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get 
			{ 
				return ScreenManager.PersistenceHint.UnloadAlways; 
			}
		}
		public override string AudioName
		{
			get
			{
				return string.Empty; 
			}
		}
		public override bool AudioOverrides
		{
			get 
			{ 
				return true; 
			}
		}
		public override string WorldCameraName
		{
			get
			{
				return string.Empty; 
			}
		}

		/// <summary>
		/// Static shortcut to the instance ScreenManager holds for this type.
		/// </summary>
		public static ScreenControllerAdnPopup Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerAdnPopup>();
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Only stores the values and redraws nothing, so calling it while the popup is already
		/// active leaves the shown numbers stale until the next activation runs SetUpScreen.
		/// </summary>
		public void SetAnimals(string animalID1, string animalID2, int animalAdn1, int animalAdn2)
		{
			_animalId1 = animalID1;
			_animalId2 = animalID2;
			_animalAdn1 = animalAdn1;
			_animalAdn2 = animalAdn2;
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			// `as` yields null if the loaded view is of another type, and the later unguarded
			// _view accesses would then throw.
			_view = this.View as ScreenViewAdnPopup;
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			SetUpScreen();
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			// Removing before adding keeps exactly one subscription per button even if focus is
			// gained several times in a row; losing focus detaches them so the handlers stop
			// running.
			if (bEnable)
			{
				_view.ControlInputBuyAdn1.OnInputClickEvent -= this.OnButtonBuyAnimal1;
				_view.ControlInputBuyAdn1.OnInputClickEvent += this.OnButtonBuyAnimal1;

				_view.ControlInputBuyAdn2.OnInputClickEvent -= this.OnButtonBuyAnimal2;
				_view.ControlInputBuyAdn2.OnInputClickEvent += this.OnButtonBuyAnimal2;

				_view.Buttonclose.OnInputClickEvent -= OnButtonClose;
				_view.Buttonclose.OnInputClickEvent += OnButtonClose;
			}
			else
			{
				_view.ControlInputBuyAdn1.OnInputClickEvent -= this.OnButtonBuyAnimal1;
				_view.ControlInputBuyAdn2.OnInputClickEvent -= this.OnButtonBuyAnimal2;

				_view.Buttonclose.OnInputClickEvent -= OnButtonClose;
			}
		}

		private void SetUpScreen()
		{
			ArchetypeDatabase archeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			// Each sprite comes from the animal's archetype, looked up in the document fetched by
			// the key ArchetypeDB.
			_view.Animal1.sprite = ResourceManager.GetAnimalSprite(archeDB.GetAnimalArchetype(_animalId1));	
			_view.Animal2.sprite = ResourceManager.GetAnimalSprite(archeDB.GetAnimalArchetype(_animalId2));	

			// One conversion factor, read once per setup, prices both animals.
			float dnaToTicketConversion = Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrDnaToTicketConversion);

			// For an amount of 3 the label reads "+3" and the price is what GetPremiumCoinsForDna
			// returns for 3 and the factor; for 0 the label shows "-", the price is blank and the
			// button is not interactable.
			if(_animalAdn1 > 0)
			{
				_view.Adn1.text = "+" + _animalAdn1;
				_view.ButtonBuyAdn1.interactable = true;
				_view.CoinsAdn1.text = AnimalAdn.GetPremiumCoinsForDna(_animalAdn1, dnaToTicketConversion).ToString();
			}
			else
			{
				_view.Adn1.text = "-";
				_view.CoinsAdn1.text = string.Empty;
				_view.ButtonBuyAdn1.interactable = false;
			}
			if(_animalAdn2 > 0)
			{
				_view.Adn2.text = "+" + _animalAdn2;
				_view.ButtonBuyAdn2.interactable = true;
				_view.CoinsAdn2.text = AnimalAdn.GetPremiumCoinsForDna(_animalAdn2, dnaToTicketConversion).ToString();
			}
			else
			{
				_view.Adn2.text = "-";
				_view.CoinsAdn2.text = string.Empty;
				_view.ButtonBuyAdn2.interactable = false;
			}

		}

		private void OnButtonBuyAnimal1(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// The overlay is shown before the task is queued and hidden first in the callback, on
			// success and failure alike.
			ScreenControllerServerLoading.Show();

			BuyDnaTask task = new BuyDnaTask(_animalId1, _animalAdn1);
			// The callback reads _animalAdn1 when the task ends, not when the button was pressed,
			// and recomputes the ticket cost from the current conversion factor for the analytics
			// event.
			task.OnTaskEnded += delegate(TaskResult result) 
			{
				ScreenControllerServerLoading.Hide();

				if (result.IsOK)
				{
					float dnaToTicketConversion = Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrDnaToTicketConversion);
					Singleton<AppStatsManager>.Instance.NewEvent("Other", "BuyAnimalDNA", "Tickets", AnimalAdn.GetPremiumCoinsForDna(_animalAdn1, dnaToTicketConversion));
					// Closing the popup channel dismisses this popup; the DNA center then reloads
					// its hybrids.
					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
					ScreenControllerAdnCenter.Controller.ReloadHybrids();
				}
				else {
                    // NotEnoughCoins opens the no-resources popup for coins and NotEnoughPremiumCoins opens it for
                    // premium coins. Any other failure closes the overlay and shows nothing.
                    if (result.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughCoins) {
							ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
                    } else if (result.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins) {
							ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
                    }
                }
			};
			Singleton<TaskManager>.Instance.AddTask(task);
		}

		/// <summary>
		/// Same flow as OnButtonBuyAnimal1 for the second animal, using _animalId2 and _animalAdn2
		/// throughout.
		/// </summary>
		private void OnButtonBuyAnimal2(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			ScreenControllerServerLoading.Show();

			BuyDnaTask task = new BuyDnaTask(_animalId2, _animalAdn2);
			task.OnTaskEnded += delegate(TaskResult result) 
			{
				ScreenControllerServerLoading.Hide();

				if (result.IsOK)
				{
					float dnaToTicketConversion = Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrDnaToTicketConversion);
					Singleton<AppStatsManager>.Instance.NewEvent("Other", "BuyAnimalDNA", "Tickets", AnimalAdn.GetPremiumCoinsForDna(_animalAdn2, dnaToTicketConversion));
					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
					ScreenControllerAdnCenter.Controller.ReloadHybrids();
				}
				else {
                    if (result.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughCoins) {
							ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
                    } else if (result.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins) {
							ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
                    }
                }
			};
			Singleton<TaskManager>.Instance.AddTask(task);
		}

		private void OnButtonClose(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Clicks during a screen transition or load are dropped, not queued.
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
		}

		#endregion

	}
}
