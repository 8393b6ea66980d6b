/*
 * Popup that takes a typed code and acts on it, shown on the POPUPMESSAGES channel through Show.
 * On focus it hides the error text and attaches the exit and cheat handlers. The cheat button
 * compares the field text with two literals. One literal tears down all screens and dynamic
 * objects and returns to the splash with the user guid reset. The other pushes every board item
 * into inventory, then sends the code as a CheatCodeTask and reloads the splash on success. Any
 * other text is sent as a CheatCodeTask behind the server loading screen: a result code of 0
 * closes the popup, and anything else shows the error text.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Framework.Containers;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Network;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;

using Game.Tasks;
using Game.UserPrefs;

namespace Game.Screens
{
    public class ScreenControllerCheatPopUp : ScreenController
    {
        private ScreenViewCheatPopUp _view = null;
        private System.Guid _cloudGuid;


        public override string SceneName { get { return "Scr_CheatPopUp"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }

        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }

        public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerCheatPopUp Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerCheatPopUp>(); } }

        public static void Show()
        {
            ScreenControllerCheatPopUp controllerScreen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerCheatPopUp>(false);
            Singleton<ScreenManager>.Instance.ShowScreen(controllerScreen,
                new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES, 0f, 0f, false));
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewCheatPopUp;
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Hidden on each focus gain so an error from an earlier attempt is not shown for a
                // new one.
                _view.ErrorCodeText.SetActive(false);
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

                _view.CheatButton.OnInputClickEvent -= OnCheatButtonClickCallback;
                _view.CheatButton.OnInputClickEvent += OnCheatButtonClickCallback;
            }
            else
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.CheatButton.OnInputClickEvent -= OnCheatButtonClickCallback;
            }
        }

        #region Callbacks

        private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null);
        }

        private void OnCheatButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;
            // Exact, case-sensitive comparison with the literal, checked before any server task is
            // created.
            if (_view.CheatInputField.text == "resetresetreset") {
                _view.ErrorCodeText.SetActive(false);
                // All screens are closed and dynamic objects destroyed before the splash is shown.
                // IsFirstLoad is set to false, and Registry.UserGuid is reset before the splash
                // appears.
                Singleton<ScreenManager>.Instance.CloseAllScreens(false, null, 0f, true);
                Singleton<GameObjectManager>.Instance.DestroyAndClearAllDynamic();

                ScreenControllerSplash splashController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSplash>(false);
                splashController.IsFirstLoad = false;
                Registry.UserGuid = System.Guid.Empty;
                Singleton<ScreenManager>.Instance.ShowScreen(splashController,
                    new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false));
            } else if (_view.CheatInputField.text == "Street Fix") {
				// The loading screen shown here is hidden by OnPushAllToInventory or
				// OnServerFixZoo on failure. On success it goes away when OnServerFixZoo closes
				// all screens.
				ScreenControllerServerLoading.Show();
				Singleton<BoardBehaviour>.Instance.PushAllIntoInventory(OnPushAllToInventory);
            } else {
				// Launch code task
				CheatCodeTask cheatCodeTask = new CheatCodeTask(_view.CheatInputField.text);
				// The end handler is attached before the task is queued with TaskManager.
				cheatCodeTask.OnTaskEnded += OnCheatCodeTaskEndedCallback;
				
				Singleton<TaskManager>.Instance.AddTask(cheatCodeTask);
				
                // Hidden again in OnCheatCodeTaskEndedCallback, whatever the outcome.
                ScreenControllerServerLoading.Show();
            }
        }

		/// <summary>
		/// On failure nothing is sent, and the loading screen shown before the push is hidden
		/// here.
		/// </summary>
		void OnPushAllToInventory(TaskResult result)
		{
			if (!result.IsOK)
				ScreenControllerServerLoading.Hide();
			if (result.IsOK )
			{
				// Launch code task
				CheatCodeTask cheatCodeTask = new CheatCodeTask(_view.CheatInputField.text);
				cheatCodeTask.OnTaskEnded += OnServerFixZoo;
				
				Singleton<TaskManager>.Instance.AddTask(cheatCodeTask);
				
			}
				
		}

		/// <summary>
		/// Runs when the server task sent after the inventory push ends. Success does the same
		/// teardown and splash reload as the reset literal, but leaves Registry.UserGuid untouched.
		/// </summary>
		void OnServerFixZoo(TaskResult result)
		{
			if ( result.IsOK )
			{
				_view.ErrorCodeText.SetActive(false);
				Singleton<ScreenManager>.Instance.CloseAllScreens(false, null, 0f, true);
				Singleton<GameObjectManager>.Instance.DestroyAndClearAllDynamic();
				
				ScreenControllerSplash splashController = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSplash>(false);
				splashController.IsFirstLoad = false;
				Singleton<ScreenManager>.Instance.ShowScreen(splashController,
				                                             new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false));
				
				// Static flag set after the splash is shown, for BoardBehaviour to read when the
				// board is built again.
				BoardBehaviour.regenerateRoads = true;
			} else {
				ScreenControllerServerLoading.Hide();
			}
			
		}
		
		private void OnCheatCodeTaskEndedCallback(TaskResult result)
        {
            // Hidden first, so the loading screen goes away on success and on failure alike.
            ScreenControllerServerLoading.Hide();

            CheatCodeTaskResult cheatResult = result as CheatCodeTaskResult;

            // Two outcomes keep the popup open with the error text visible, so the user can edit
            // and retry: a task that did not succeed, or one that succeeded with a nonzero
            // ResultCode. Only ResultCode 0 closes the popup.
            if (cheatResult.IsOK)
            {
                if( cheatResult.ResultCode == 0 )
                {
                    _view.ErrorCodeText.SetActive(false);
                    Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null);
                }
                else
                {
                    _view.ErrorCodeText.SetActive(true);
                }
            }
            else
            {
                _view.ErrorCodeText.SetActive(true);
            }
        }

        #endregion Callbacks
    }
}
