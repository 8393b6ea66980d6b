using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Framework.Audio;
using Game.Docs.Shared;
using UnityEngine;
using UnityEngine.UI;
using Framework.Utils.Tasks;
using Framework.Analytics;
using Framework.Containers;
using Framework.Network;
using Framework.IO.DocumentService;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Game.Tasks;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;

namespace Game.Screens
{
	/// <summary>
	/// Screen controller to handle the logic of the select bioma screen
	/// </summary>
	public class ScreenControllerSelectBioma : ScreenController
	{			
		#region Private members
		/// <summary>
		/// ScreenView reference
		/// </summary>
		private ScreenViewSelectBioma _view = null;
		
		public delegate void SelectBiomaDelegate(BiomaType bioma);
		
		/// <summary>
		/// Delegate handler
		/// </summary>
		private SelectBiomaDelegate _onSelectBioma;


		/// <summary>
		/// Buy mode or select for first time
		/// </summary>
		private bool _buyMode = false;

		/// <summary>
		/// User cancelled
		/// </summary>
		private bool _cancelled = false;
		
		/// <summary>
		/// Selected Bioma reference
		/// </summary>
		private BiomaType _biomaType = BiomaType.Jungle;
		#endregion
		
		#region Public properties
		
		/// <summary>
		/// Controller name in SceneLoader
		/// </summary>
		public override string SceneName
		{
			// Name of the scene this controller is loaded from.
			get
			{
				return "Scr_BiomaSelect";
			}
		}

		/// <summary>
		/// The persistence hint.
		/// </summary>
		public override ScreenManager.PersistenceHint Persistence
		{
			get
			{
				// The scene is unloaded whenever the screen closes, so the view and its state are
				// rebuilt on each Show.
				return ScreenManager.PersistenceHint.UnloadAlways;
			}
		}

		/// <summary>
		/// Gets the name of the audio.
		/// </summary>
		/// <value>
		/// The name of the audio.
		/// </value>
		public override string AudioName
		{
			get
			{
				return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
			}
		}

		/// <summary>
		/// Gets a value indicating whether [audio overrides].
		/// </summary>
		/// <value>
		/// <c>true</c> if [audio overrides]; otherwise, <c>false</c>.
		/// </value>
		public override bool AudioOverrides
		{
			get
			{
				// The store theme does not replace music that is already playing.
				return false;
			}
		}

		/// <summary>
		/// Gets the name of the world camera.
		/// </summary>
		/// <value>
		/// The name of the world camera.
		/// </value>
		public override string WorldCameraName
		{
			get
			{
				// An empty name means the screen uses no world camera.
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Singleton for easy access
		/// </summary>
		/// <value>
		/// The controller.
		/// </value>
		public static ScreenControllerSelectBioma Controller
		{
			get
			{		
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerSelectBioma>();
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Shows the select bioma screen
		/// </summary>
		/// <param name="onSelectBioma">OnSelectBioma delegate handler invoked</param>
		/// <param name="bBuyMode">If set to <c>true</c> buy mode.</param>
		public static void Show(SelectBiomaDelegate onSelectBioma, bool bBuyMode)
		{
			// Load and show
			ScreenControllerSelectBioma screenController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSelectBioma>();
			// Set before ShowScreen because OnScreenActivate reads it to decide which buttons are
			// shown.
			screenController._buyMode = bBuyMode;
			Singleton<ScreenManager>.Instance.ShowScreen(
				screenController, 
				new ScreenManager.ShowParameters(
					ScreenChannels.MENUSPOPUP, 
					0.0f, 
					0.0f, 
					false, 
					ScreenManager.ShowMode.Push, 
					ScreenTransitions.AlphaPopupDuration, 
					new ScreenTransitionAlpha()));

			// Intefaces
			screenController._onSelectBioma = onSelectBioma;
		}
		
		/// <summary>
		/// Gets called when all the dependencies are loaded and initializes the screen controller
		/// </summary>
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			
			// Get the screen elements reference
			_view = View as ScreenViewSelectBioma;
		}	

		/// <summary>
		/// Rebuilds the whole layout on every activation, because the same screen serves both
		/// first-time selection and paid change.
		/// </summary>
		public override void OnScreenActivate()
		{			
			// Reset on every activation, since a cancel from an earlier opening would otherwise
			// suppress the callback when the screen is shown again.
			_cancelled = false;
			_view.ConfirmationPanel.SetActive(false);

			_view.ButtonExit.gameObject.SetActive(_buyMode);

            // Welcome tips appear only on the first selection, pushed on their own tips channel
            // above this popup.
            if (!_buyMode)
            {
                // Show tips
                ScreenControllerCharacterTip screenController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerCharacterTip>();
                screenController.MissionArchetype = new MissionArchetype()
                {
                    TutorialDialogues = new List<string>()
                        { "_TUTORIAL_WELCOME_1", "_TUTORIAL_WELCOME_2", "_TUTORIAL_WELCOME_3" }
                };
                Singleton<ScreenManager>.Instance.ShowScreen(
                    screenController,
                    new ScreenManager.ShowParameters(
                        ScreenChannels.POPUPTIPS,
                        0.0f,
                        0.0f,
                        false,
                        ScreenManager.ShowMode.Push,
                        ScreenTransitions.AlphaPopupDuration,
                        new ScreenTransitionAlpha()));
            }
			// Fill with actual tariff
			if (Singleton<DocumentService>.Instance != null)
			{
				// Every bioma shows the same price, read from the global parameter for a bioma
				// change. If the document service or database is missing, the texts keep the
				// values set in the scene.
				ZooDatabase zooDatabase = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
				if (zooDatabase != null)
				{
					foreach (Text t in _view.BiomaPriceTexts)
					{
						t.text = ((int)zooDatabase.GlobalParams [GameConstants.StrChangeBiome]).ToString();
					}
				}
			}

			// Buy mode
			BiomaType currentBioma = BiomaType.None;
			// With no board there is no current bioma, so in buy mode all four buy buttons are
			// shown and enabled.
			if (Singleton<BoardBehaviour>.Instance != null)
			{
				currentBioma = Singleton<BoardBehaviour>.Instance.CurrentBioma;
			}

			// Adjust Gui
			_view.ButtonDesert.gameObject.SetActive(!_buyMode);
			_view.ButtonJungle.gameObject.SetActive(!_buyMode);
			_view.ButtonPolar.gameObject.SetActive(!_buyMode);
			_view.ButtonSabana.gameObject.SetActive(!_buyMode);

			// In buy mode the bioma the park already has gets no buy button; a frame marks it as
			// the current one instead.
			_view.ButtonDesertBuy.gameObject.SetActive(_buyMode && currentBioma != BiomaType.Desert);
			_view.ButtonJungleBuy.gameObject.SetActive(_buyMode && currentBioma != BiomaType.Jungle);
			_view.ButtonPolarBuy.gameObject.SetActive(_buyMode && currentBioma != BiomaType.Polar);
			_view.ButtonSabanaBuy.gameObject.SetActive(_buyMode && currentBioma != BiomaType.Savannah);
			
			_view.FrameBiomaDesert.gameObject.SetActive(_buyMode && currentBioma == BiomaType.Desert);
			_view.FrameBiomaJungle.gameObject.SetActive(_buyMode && currentBioma == BiomaType.Jungle);
			_view.FrameBiomaPolar.gameObject.SetActive(_buyMode && currentBioma == BiomaType.Polar);
			_view.FrameBiomaSavannah.gameObject.SetActive(_buyMode && currentBioma == BiomaType.Savannah);
			
			if (_buyMode)
			{
				// The current bioma's buy button is hidden above, and is also disabled and made
				// non-interactable.
				_view.ButtonDesertBuy.Enabled = currentBioma != BiomaType.Desert;
				_view.ButtonJungleBuy.Enabled = currentBioma != BiomaType.Jungle;
				_view.ButtonPolarBuy.Enabled = currentBioma != BiomaType.Polar;
				_view.ButtonSabanaBuy.Enabled = currentBioma != BiomaType.Savannah;
				
				ScreenView.SetInteractableButton(_view.ButtonDesertBuy.gameObject, currentBioma != BiomaType.Desert);
				ScreenView.SetInteractableButton(_view.ButtonJungleBuy.gameObject, currentBioma != BiomaType.Jungle);
				ScreenView.SetInteractableButton(_view.ButtonPolarBuy.gameObject, currentBioma != BiomaType.Polar);
				ScreenView.SetInteractableButton(_view.ButtonSabanaBuy.gameObject, currentBioma != BiomaType.Savannah);

                // Hides the free selection buttons a second time in buy mode.
                _view.ButtonJungle.GameObject.SetActive(false);
                _view.ButtonSabana.GameObject.SetActive(false);
                _view.ButtonPolar.GameObject.SetActive(false);
            }
        }
		
		/// <summary>
		/// Called each frame the state of the element has changed
		/// </summary>
		/// <param name="bEnable">If set to <c>true</c> invoke has been called.</param>
		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);
			
			if (bEnable) 
			{
				// Removing before adding keeps each handler subscribed once, even when focus is
				// gained more than once.
				_view.ButtonExit.OnInputClickEvent -= OnButtonExitClick;
				_view.ButtonExit.OnInputClickEvent += OnButtonExitClick;

				_view.ButtonDesert.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonDesert.OnInputClickEvent += OnSelectBiomaClick;

				_view.ButtonJungle.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonJungle.OnInputClickEvent += OnSelectBiomaClick;

				_view.ButtonPolar.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonPolar.OnInputClickEvent += OnSelectBiomaClick;

				_view.ButtonSabana.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonSabana.OnInputClickEvent += OnSelectBiomaClick;

				_view.ButtonDesertBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonDesertBuy.OnInputClickEvent += OnSelectBiomaClick;
				
				_view.ButtonJungleBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonJungleBuy.OnInputClickEvent += OnSelectBiomaClick;
				
				_view.ButtonPolarBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonPolarBuy.OnInputClickEvent += OnSelectBiomaClick;
				
				_view.ButtonSabanaBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonSabanaBuy.OnInputClickEvent += OnSelectBiomaClick;
				
				_view.ButtonConfirmation.OnInputClickEvent -= OnButtonConfirmationClick;
				_view.ButtonConfirmation.OnInputClickEvent += OnButtonConfirmationClick;

				_view.ButtonClose.OnInputClickEvent -= OnButtonCloseClick;
				_view.ButtonClose.OnInputClickEvent += OnButtonCloseClick;
			} 
			else 
			{
				// Handlers are removed while the screen is not focused, so a popup on top of it
				// cannot trigger its buttons.
				_view.ButtonExit.OnInputClickEvent -= OnButtonExitClick;
				_view.ButtonDesert.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonJungle.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonPolar.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonSabana.OnInputClickEvent -= OnSelectBiomaClick;
				
				_view.ButtonDesertBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonJungleBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonPolarBuy.OnInputClickEvent -= OnSelectBiomaClick;
				_view.ButtonSabanaBuy.OnInputClickEvent -= OnSelectBiomaClick;

				_view.ButtonConfirmation.OnInputClickEvent -= OnButtonConfirmationClick;

				_view.ButtonClose.OnInputClickEvent -= OnButtonCloseClick;
			}
		}
		
		/// <summary>
		/// Gets called when a transition in or out has finished
		/// </summary>
		/// <param name="isTransitionIn">If the transition was in <c>true</c></param>
		public override void OnTransitionEnd(bool isTransitionIn)
		{
			// Transition out finished
			if (!isTransitionIn)
			{
				// Call back caller to continue with binder
				if (_onSelectBioma != null && !_cancelled)
				{
					// Runs only after the transition out finishes and only if the player did not
					// exit, so the caller continues with the bioma confirmed in select mode. In
					// buy mode the confirm path reloads the park through the splash screen instead
					// of closing this popup.
					_onSelectBioma(_biomaType);
				}
			}
		}
		#endregion
		
		#region Private methods
		/// <summary>
		/// Member privado que se activa cuando se pulsa sobre un boton
		/// </summary>
		/// <param name="control">Reference to the control that received the pointer click and release event</param>
		/// <param name="eventData">Reference to the event data form the EventSystem</param>
		private void OnSelectBiomaClick(IControlInput controlInput, PointerEventData eventData)
		{
			// Free and paid buttons for the same bioma map to one value. If the sender matches no
			// button, the previous selection is kept, which starts as Jungle.
			if (controlInput == ((IControlInput)_view.ButtonDesert) || controlInput == ((IControlInput)_view.ButtonDesertBuy))
			{
				_biomaType = BiomaType.Desert;
			}
			else if (controlInput == ((IControlInput)_view.ButtonJungle) || controlInput == ((IControlInput)_view.ButtonJungleBuy))
			{
				_biomaType = BiomaType.Jungle;
			}
			else if (controlInput == ((IControlInput)_view.ButtonPolar) || controlInput == ((IControlInput)_view.ButtonPolarBuy))
			{
				_biomaType = BiomaType.Polar;
			}
			else if (controlInput == ((IControlInput)_view.ButtonSabana) || controlInput == ((IControlInput)_view.ButtonSabanaBuy))
			{
				_biomaType = BiomaType.Savannah;
			}

			// Only the confirmation for the chosen bioma is shown; nothing is committed until the
			// player confirms.
			_view.ConfirmationPanel.SetActive(true);
			_view.ConfirmationJungle.SetActive(_biomaType == BiomaType.Jungle);
			_view.ConfirmationDesert.SetActive(_biomaType == BiomaType.Desert);
			_view.ConfirmationSavannah.SetActive(_biomaType == BiomaType.Savannah);
			_view.ConfirmationPolar.SetActive(_biomaType == BiomaType.Polar);
		}
		
		/// <summary>
		/// Member privado que se activa cuando se pulsa sobre un boton
		/// </summary>
		/// <param name="control">Reference to the control that received the pointer click and release event</param>
		/// <param name="eventData">Reference to the event data form the EventSystem</param>
		private void OnButtonConfirmationClick(IControlInput controlInput, PointerEventData eventData)
		{	
			// Ignore if in screen transition
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				// Ignored during a transition or load so a repeated tap cannot close the popup
				// twice or queue a second paid change.
				return;
			}

			// In select mode confirming just closes the popup, and the choice reaches the caller
			// through OnTransitionEnd; nothing is charged.
			if (!_buyMode)
			{
                // Close menu
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null, 0.0f);
			}
			else
			{
				// Buy new Bioma
				ChangeBiomeTask changeBiomeTask = new ChangeBiomeTask(_biomaType);
				// Subscribe before queuing the task so the end callback cannot be missed.
				changeBiomeTask.OnTaskEnded += ChangeBiomeTaskEndedBallback;
				Singleton<TaskManager>.Instance.AddTask(changeBiomeTask);
				
				// Popup to block user
				ScreenControllerServerLoading.Show();
			}
		}

        /// <summary>
        /// Gets called when the buy bioma task has finished
        /// </summary>
        /// <param name="result">Task result.</param>
        private void ChangeBiomeTaskEndedBallback(TaskResult result)
		{	
			// Hidden before the result is examined so the blocking popup goes away on success, on
			// lack of money and on any other failure alike. Results that are not
			// ChangeBiomeTaskResult, and error codes other than UserHasNoMoneyError, get no
			// further handling, which leaves the confirmation panel open.
			ScreenControllerServerLoading.Hide();
			
			if (result is ChangeBiomeTaskResult)
			{
				ChangeBiomeTaskResult changeBiomeResult = result as ChangeBiomeTaskResult;
				// On success the order matters: the new server state is applied first, then every
				// screen is closed and dynamic objects are destroyed, and only then is the splash
				// screen loaded to rebuild the park from that state.
				if(changeBiomeResult.IsOK)
				{		
					// Update State
					Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(changeBiomeResult.NewServerUserState);
					
					// Close All Screens
					Singleton<ScreenManager>.Instance.CloseAllScreens();

					// Clear all dynamic
					Singleton<GameObjectManager>.Instance.DestroyAndClearAllDynamic();

					// Load Splash Screen to reconstruct the bioma
					ScreenControllerSplash screenSplash = Singleton<ScreenManager>.Instance.LoadScreen<ScreenControllerSplash>();
                    // False tells the splash screen this is a reload of an existing park rather
                    // than the first start of the game.
                    screenSplash.IsFirstLoad = false;
                    Singleton<ScreenManager>.Instance.ShowScreen(
                        screenSplash,
                        new ScreenManager.ShowParameters(
                            ScreenChannels.MENUS,
                            0.0f,
                            0.0f,
							false,
                            ScreenManager.ShowMode.Push));
					
					// Analytics
					Singleton<AppStatsManager>.Instance.NewEvent("Bioma", "ChangeBioma", _biomaType.ToString());
				}
				else if (changeBiomeResult.ResultCode == ChangeBiomeTaskResult.ResultCodeType.UserHasNoMoneyError)
				{
					// Desactivamos
					_view.ConfirmationPanel.SetActive(false);

					// Abrimos la ventana de no hay dinero y cambiamos a Diamantes
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);					
				}
			}
		}
		
		/// <summary>
		/// Member privado que se activa cuando se pulsa sobre un boton
		/// </summary>
		/// <param name="controlInput">Panel.</param>
		/// <param name="eventData">Event data.</param>
		private void OnButtonCloseClick(IControlInput controlInput, PointerEventData eventData)
		{
			// Deactivate panel
			_view.ConfirmationPanel.SetActive(false);
		}
		
		/// <summary>
		/// Member privado que se activa cuando se pulsa sobre un boton
		/// </summary>
		/// <param name="control">Reference to the control that received the pointer click and release event</param>
		/// <param name="eventData">Reference to the event data form the EventSystem</param>
		private void OnButtonExitClick(IControlInput controlInput, PointerEventData eventData)
		{	
			// Ignored during a transition or load so a tap cannot close a screen that is still
			// opening or already closing.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			// Set before closing so OnTransitionEnd skips the callback when the transition out
			// ends.
			_cancelled = true;

			// Close menu
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null, 0.0f);
		}
		#endregion
	}
}
