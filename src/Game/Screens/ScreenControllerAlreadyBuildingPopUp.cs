/*
 * Shows a popup when a building is already under construction or waiting to be deployed. When the
 * scene loads, it finds the first such building in the scene, remembers it and fills the texts. A
 * building under construction gets a ticket price to finish now plus an accelerate button; a
 * ready-to-deploy one gets only a back label. While focused, the wait button closes the popup and
 * the accelerate button has the map's skip behaviour finish the remembered building before
 * closing.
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
    public class ScreenControllerAlreadyBuildingPopUp : ScreenController
    {
		#region Fields

		private ScreenViewAlreadyBuildingPopUp _view;
		/// <summary>
		/// Building picked in OnScreenLoaded; stays null if no placeable in the scene is in either
		/// state.
		/// </summary>
		private PlaceableBehaviour _placeableBehaviour;

		#endregion


		#region Properties

		public override string SceneName
		{
			get 
			{ 
				return "Scr_AlreadyBuildingPopUp"; 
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
				return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; 
			}
		}
		public override bool AudioOverrides
		{
			get 
			{ 
				return false; 
			}
		}
		public override string WorldCameraName
		{
			get
			{
				return string.Empty; 
			}
		}

		public static ScreenControllerAlreadyBuildingPopUp Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerAlreadyBuildingPopUp>();
			}
		}

		#endregion

		#region Methods

		public static void Show()
		{
			ScreenControllerAlreadyBuildingPopUp controller = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerAlreadyBuildingPopUp>(false);
			// The popup goes on the POPUPMESSAGES channel, which is why the callbacks close that
			// channel to dismiss it.
			Singleton<ScreenManager>.Instance.ShowScreen(controller, new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES, 0));
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = this.View as ScreenViewAlreadyBuildingPopUp;

			// FindObjectsOfType returns active PlaceableBehaviours in the scene; since the loop
			// stops at the first match, their order decides which building is chosen when several
			// qualify.
			PlaceableBehaviour[] placeableBehaviours = GameObject.FindObjectsOfType<PlaceableBehaviour>();
			for (int i = 0; i < placeableBehaviours.Length; i++) 
			{
				if(placeableBehaviours[i].BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.InConstruction
					|| placeableBehaviours[i].BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy)
				{
					if(placeableBehaviours[i].BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.InConstruction)
					{
						_placeableBehaviour = placeableBehaviours[i];
						
						// Remaining time is truncated to whole seconds, so 90.7 seconds left
						// becomes 90; the board turns that into a ticket cost, itself cast to int.
						int secondsToPass = (int)(_placeableBehaviour.BuildingInstance.DateToInaugurate - TimeSpanGame.Now()).TotalSeconds; 
						int numTickets = (int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(secondsToPass);
						
						_view.AccelerateButton.gameObject.SetActive(true);
						_view.BodyText.text = Singleton<LocalizeManager>.Instance.GetText("_ALREADY_BUILDING_TICKETS");
						_view.WaitText.text = Singleton<LocalizeManager>.Instance.GetText("_WAIT");
						_view.Tickets.text = numTickets.ToString();
					}
					else {
						// ReadyToDeploy: nothing to speed up, so the accelerate button is hidden
						// and the wait button gets the back label.
						_placeableBehaviour = placeableBehaviours[i];

					    _view.AccelerateButton.gameObject.SetActive(false);
						_view.BodyText.text = Singleton<LocalizeManager>.Instance.GetText("_ALREADY_BUILDING");
						_view.WaitText.text = Singleton<LocalizeManager>.Instance.GetText("_BACK");
					}
					break;
				}
			}
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				_view.WaitButton.OnInputClickEvent -= OnWaitButtonClickCallback;
				_view.WaitButton.OnInputClickEvent += OnWaitButtonClickCallback;

				_view.AccelerateButton.OnInputClickEvent -= OnAccelerateButtonClickCallback;
				_view.AccelerateButton.OnInputClickEvent += OnAccelerateButtonClickCallback;

			}
			else
			{
				_view.WaitButton.OnInputClickEvent -= OnWaitButtonClickCallback;
				_view.AccelerateButton.OnInputClickEvent -= OnAccelerateButtonClickCallback;
			}
		}

		private void OnWaitButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
		}

		private void OnAccelerateButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;

			// Skips the remembered building through the map screen's skip behaviour, then closes
			// the popup; neither happens during a transition.
			ScreenControllerMap.Controller.BuildingSkipInputBehaviour.SkipWithPlaceableBehaviour(_placeableBehaviour);
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);
		}

		#endregion
	}
}
