/*
 * Lists the player's saved zoos from the server and lets the player save the current zoo under a
 * typed name, load a saved one or delete one. Each button sends a command through NetworkScheduler
 * and shows the server-loading overlay. The matching response handler hides the overlay and checks
 * the Result code. It then acts, shows an error popup with the code, or hands a message that has
 * no response back to the scheduler with Retry. After a successful save or delete the list is
 * requested again, and each list response rebuilds the row grid through SetupScreen.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Network;
using Framework.Strings;
using Framework.Utils;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Game.UserPrefs;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Framework.Containers;

namespace Game.Screens
{
	public class ScreenControllerLoadSaveScene : ScreenController
	{
		/// <summary>
		/// Cast from View in OnScreenLoaded. The focus, activate and setup code dereference it
		/// without a null check, so they rely on the screen having been loaded first.
		/// </summary>
		private ScreenViewLoadSaveScene _view;

		/// <summary>
		/// Last list returned by the server, keyed by zoo Guid with the display name as the value.
		/// It is replaced on every successful list response and read by SetupScreen to fill the
		/// rows.
		/// </summary>
		private SavedZooData _zoos;

		/// <summary>
		/// Name sent with the save command. It is set to the input field's text on activation and
		/// on each selection update of that field.
		/// </summary>
		private string _sceneName;

		#region PROPERTIES
		public override string SceneName { get { return Scenes.Scr_LoadSaveScene.ToString(); } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
		public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }
		public static ScreenControllerLoadSaveScene Controller { get { return ScreenManager.Instance.GetScreen<ScreenControllerLoadSaveScene>(); } }

		#endregion
		#region SCREEN FUNCTIONS
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewLoadSaveScene;
		}

		/// <summary>
		/// Each handler is removed before it is added, so gaining focus more than once still leaves
		/// a single subscription per control.
		/// </summary>
		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

				_view.ButtonSaveScene.OnInputClickEvent -= OnSaveSceneButtonClickCallback;
				_view.ButtonSaveScene.OnInputClickEvent += OnSaveSceneButtonClickCallback;

				_view.ButtonRefresh.OnInputClickEvent -= OnRefreshButtonClickCallback;
				_view.ButtonRefresh.OnInputClickEvent += OnRefreshButtonClickCallback;

				_view.SceneNameInputField.OnUpdateSelectedEvent -= OnUpdateSceneNameCallback;
				_view.SceneNameInputField.OnUpdateSelectedEvent += OnUpdateSceneNameCallback;
			}
			else
			{
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ButtonSaveScene.OnInputClickEvent -= OnSaveSceneButtonClickCallback;
				_view.SceneNameInputField.OnUpdateSelectedEvent -= OnUpdateSceneNameCallback;
			}
		}

		/// <summary>
		/// Copies the InputField text into _sceneName. The guard covers an event that arrives
		/// before OnScreenLoaded has set _view.
		/// </summary>
		private void OnUpdateSceneNameCallback(IControlInput controlInput, UnityEngine.EventSystems.BaseEventData eventData)
		{
			if (_view != null)
			{
				InputField text = _view.SceneNameInputField.GetComponent<InputField>();
				_sceneName = text.text;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// The field is reset to placeholder text on every activation, so saving without
			// editing sends that placeholder as the zoo name.
			InputField text = _view.SceneNameInputField.GetComponent<InputField>();
			text.text = "Set Scene Name";
			_sceneName = text.text;

			// The saved list is requested on every activation, and OnGetZoosResponse fills the
			// grid when it arrives.
			NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetSavedZoos(), OnGetZoosResponse);
			ScreenControllerServerLoading.Show();
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();
		}

		public override void Update()
		{
			base.Update();
		}
		#endregion
		#region PRIVATE
		private void OnExitButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Clicks are ignored while the screen manager is transitioning or loading, so the menu
			// channel is not closed in the middle of a screen change.
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
				return;

			ScreenManager.Instance.CloseScreen(ScreenChannels.MENUS);
		}

		private void OnSaveSceneButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandSaveZoo(_sceneName), OnSaveZooResponse);

			ScreenControllerServerLoading.Show();
		}

		private void OnRefreshButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetSavedZoos(), OnGetZoosResponse);
			ScreenControllerServerLoading.Show();
		}

		private void OnLoadSceneButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// The clicked button is a child of a row object carrying ButtonLoadDeleteScene.
			// SetupScreen stored that row's SceneGuid, which is sent as a string.
			ButtonLoadDeleteScene save = controlInput.GameObject.transform.parent.gameObject.GetComponent<ButtonLoadDeleteScene>();
			NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandLoadZoo(save.SceneGuid.ToString()), OnLoadZooResponse);

			ScreenControllerServerLoading.Show();
		}

		private void OnDeleteSceneButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			ButtonLoadDeleteScene save = controlInput.GameObject.transform.parent.gameObject.GetComponent<ButtonLoadDeleteScene>();
			NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandDeleteZoo(save.SceneGuid.ToString()), OnDeleteZooResponse);

			ScreenControllerServerLoading.Show();
		}
		#endregion
		#region SETUPS
		/// <summary>
		/// Sizes the grid to one child per saved zoo, then fills the children by index in
		/// dictionary enumeration order. For example, three saved zoos give children 0, 1 and 2
		/// their Guid and name. Rows are reused across refreshes, so handlers are removed before
		/// being added to avoid stacking duplicate subscriptions.
		/// </summary>
		private void SetupScreen()
		{
			Framework.Utils.Scene.ResizeGridItems(_view.ScrollScenes.content.gameObject, _zoos.Zoos.Count);
			var count = 0;
			foreach (KeyValuePair<System.Guid, string> pair in _zoos.Zoos)
			{
				ButtonLoadDeleteScene button = _view.ScrollScenes.content.GetChild(count).GetComponent<ButtonLoadDeleteScene>();
				button.SceneGuid = pair.Key;
				button.SceneName.text = pair.Value;

				button.ButtonDelete.OnInputClickEvent -= OnDeleteSceneButtonClickCallback;
				button.ButtonDelete.OnInputClickEvent += OnDeleteSceneButtonClickCallback;
				button.ButtonLoad.OnInputClickEvent -= OnLoadSceneButtonClickCallback;
				button.ButtonLoad.OnInputClickEvent += OnLoadSceneButtonClickCallback;

				count++;
			}
		}
		#endregion
		#region RESPONSES
		/// <summary>
		/// On Result 0 the current session is torn down: all screens close, dynamic objects are
		/// destroyed, Registry.UserGuid takes the ZooUserGuid from the response, and a splash
		/// screen marked as not the first load is pushed on the menu channel.
		/// </summary>
		private void OnLoadZooResponse(NetworkMessage message)
		{
			ScreenControllerServerLoading.Hide();

			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int infoResult = message.JSONResponse["Result"].Value<int>();
				if (infoResult == 0)
				{
					string zooGuid = message.JSONResponse["ZooUserGuid"].Value<string>();

					ScreenManager.Instance.CloseAllScreens(false, null, 0.0f, true);

					GameObjectManager.Instance.DestroyAndClearAllDynamic();

					ScreenControllerSplash splash = ScreenManager.Instance.LoadScreen<ScreenControllerSplash>(false);
					splash.IsFirstLoad = false;

					// The Guid is assigned before ShowScreen, so it is already in the registry
					// when the splash screen is shown.
					Registry.UserGuid = new System.Guid(zooGuid);
					ScreenManager.Instance.ShowScreen(splash, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push, 0.0f, null, null));
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					popup.ConfigureError("Error duplicating zoo for load: " + infoResult, "OK", ScreenViewPopupGeneric.CharacterType.None);
					popup.ShowWithoutTransition(ScreenChannels.MENUSPOPUP);
				}
			}
			else
			{
				NetworkScheduler.Instance.Retry();
			}
		}

		/// <summary>
		/// Deserializes the SavedZoos string into _zoos. An empty list shows a popup but still runs
		/// SetupScreen, which then resizes the grid with a count of 0.
		/// </summary>
		private void OnGetZoosResponse(NetworkMessage message)
		{
			ScreenControllerServerLoading.Hide();

			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int infoResult = message.JSONResponse["Result"].Value<int>();
				if (infoResult == 0)
				{
					string data = message.JSONResponse["SavedZoos"].Value<string>();
					_zoos = CommandBuilder.Deserialize<SavedZooData>(data);

					if (_zoos.Zoos.Count == 0)
					{
						ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
						popup.ConfigureError("No available zoos to load", "OK", ScreenViewPopupGeneric.CharacterType.None);
						popup.ShowWithoutTransition(ScreenChannels.MENUSPOPUP);
					}

					SetupScreen();
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					popup.ConfigureError("Error retrieving saved zoo list: " + infoResult, "OK", ScreenViewPopupGeneric.CharacterType.None);
					popup.ShowWithoutTransition(ScreenChannels.MENUSPOPUP);
				}
			}
			else
			{
				NetworkScheduler.Instance.Retry();
			}
		}

		private void OnSaveZooResponse(NetworkMessage message)
		{
			ScreenControllerServerLoading.Hide();

			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int infoResult = message.JSONResponse["Result"].Value<int>();
				if (infoResult == 0)
				{
					// The list is fetched again so the new save appears. Unlike the other list
					// requests, this call passes an extra 30 to ScheduleMessage.
					NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetSavedZoos(), OnGetZoosResponse, 30);
					ScreenControllerServerLoading.Show();
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					popup.ConfigureError("Error saving zoo: " + infoResult, "OK", ScreenViewPopupGeneric.CharacterType.None);
					popup.ShowWithoutTransition(ScreenChannels.MENUSPOPUP);
				}
			}
			else
			{
				NetworkScheduler.Instance.Retry();
			}
		}

		private void OnDeleteZooResponse(NetworkMessage message)
		{
			ScreenControllerServerLoading.Hide();

			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int infoResult = message.JSONResponse["Result"].Value<int>();
				if (infoResult == 0)
				{
					// After a delete the list is fetched again, and SetupScreen resizes the grid
					// to the new count.
					NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetSavedZoos(), OnGetZoosResponse);
					ScreenControllerServerLoading.Show();
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					popup.ConfigureError("Error deleting zoo: " + infoResult, "OK", ScreenViewPopupGeneric.CharacterType.None);
					popup.ShowWithoutTransition(ScreenChannels.MENUSPOPUP);
				}
			}
			else
			{
				NetworkScheduler.Instance.Retry();
			}
		}
		#endregion
	}
}
