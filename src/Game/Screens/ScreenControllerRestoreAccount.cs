/*
 * Shows a popup comparing a local and a cloud GameUser so the player can keep one of them. Show
 * stores both users on the controller before showing it on the popup channel, because activation
 * fills the view's biome, level and date texts from those fields. Keeping the current account
 * queues a FacebookID_Override task and, on Success, writes the Facebook ID into the local
 * "GameUser" document. Choosing the cloud account queues a FacebookID_Revert task and, if it
 * succeeds, clears all screens and dynamic objects, switches the saved user GUID to the cloud
 * user's and reloads through the splash screen. A loading screen covers each request until its
 * task ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


using Framework.Utils;
using Framework.GUI;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Debug;
using Framework.Audio;
using Framework.IO.DocumentService;
using Framework.Containers;

using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Tasks;

namespace Game.Screens
{
	public class ScreenControllerRestoreAccount : ScreenController
	{
		/// <summary>
		/// Set in OnScreenLoaded and used without null checks by OnFocus and SetupScreen, so those
		/// run only after the scene has loaded.
		/// </summary>
		private ScreenViewRestoreAccount _view = null;

		/// <summary>
		/// Assigned only by Show; SetupScreen reads both users, and the revert callback reads the
		/// cloud user's UserGuid.
		/// </summary>
		GameUser _userDataLocal;
		GameUser _userDataCloud;

		public override string SceneName
		{
			get { return "Scr_RestoreAccount"; }
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get { return ScreenManager.PersistenceHint.UnloadAlways; }
		}

		public override string AudioName
		{
			get { return string.Empty; }
		}
		public override bool AudioOverrides
		{
			get { return false; }
		}

		public override string WorldCameraName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Only looks up a screen that is already registered, while Show uses LoadOrGetScreen and
		/// so can load it.
		/// </summary>
		public static ScreenControllerRestoreAccount Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerRestoreAccount>();
			}
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			_view = View as ScreenViewRestoreAccount;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				// Removing each handler before adding it leaves exactly one subscription per
				// button, even when focus is enabled several times.
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

				_view.ButtonSelectCurrent.OnInputClickEvent -= OnSelectCurrentButtonClickCallback;
				_view.ButtonSelectCurrent.OnInputClickEvent += OnSelectCurrentButtonClickCallback;

				_view.ButtonSelectCloud.OnInputClickEvent -= OnSelectCloudButtonClickCallback;
				_view.ButtonSelectCloud.OnInputClickEvent += OnSelectCloudButtonClickCallback;
			}
			else
			{
				
				// With focus off, the handlers are detached so the buttons no longer reach this
				// controller.
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ButtonSelectCurrent.OnInputClickEvent -= OnSelectCurrentButtonClickCallback;
				_view.ButtonSelectCloud.OnInputClickEvent -= OnSelectCloudButtonClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// Fills the view from the users stored by Show, so Show must have set them before
			// activation.
			SetupScreen();
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();
		}

		public static void Show(GameUser userDataLocal, GameUser userDataCloud)
		{
			ScreenControllerRestoreAccount controller = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerRestoreAccount>();
			// Both users are stored before ShowScreen so that the activation it triggers finds
			// them set.
			controller._userDataLocal = userDataLocal;
			controller._userDataCloud = userDataCloud;

			Singleton<ScreenManager>.Instance.ShowScreen(controller, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP));
		}

		void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Clicks during a screen transition or load are ignored.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			// Closes the menu channel as well as this popup.
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
		}

		void OnSelectCurrentButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			// The request carries the current Facebook user ID, and the end callback is attached
			// before the task is queued.
			SetSocialInfoTask setSocialInfoTask = new SetSocialInfoTask(new SocialSetInfoRequest(SocialSetInfoRequest.RequestType.FacebookID_Override, 
                                                                                                 Singleton<Framework.Social.FacebookProxy>.Instance.UserInfo.Id));
			setSocialInfoTask.OnTaskEnded += SetSocialInfoTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(setSocialInfoTask);

			// Hidden again in SetSocialInfoTaskEndedCallback.
			ScreenControllerServerLoading.Show();
		}

		void SetSocialInfoTaskEndedCallback(TaskResult result)
		{
			// The loading screen is hidden first, whatever the result.
			ScreenControllerServerLoading.Hide();

            // Results of any other type skip the ID update and only close the popup.
            if (result is SetSocialInfoTaskResult)
			{
				SetSocialInfoTaskResult setSocialInfoTaskResult = result as SetSocialInfoTaskResult;

                // Only a Success (0) result code copies the social ID onto the local GameUser document;
                // on any other result the popup still closes below.
                if (setSocialInfoTaskResult.ResultCode == (int)SocialSetInfoResponse.Result.Success)
				{
					GameUser localUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					localUser.FacebookID = Singleton<Framework.Social.FacebookProxy>.Instance.UserInfo.Id;
				}
			}

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
		}

		void OnSelectCloudButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			// set server as current and reload
			SetSocialInfoTask setSocialInfoTask = new SetSocialInfoTask(new SocialSetInfoRequest(SocialSetInfoRequest.RequestType.FacebookID_Revert, 
                                                                                                 Singleton<Framework.Social.FacebookProxy>.Instance.UserInfo.Id));
			// Uses its own end callback, which rebuilds the session from the splash screen instead
			// of just closing the popup.
			setSocialInfoTask.OnTaskEnded += SetSocialInfoRevertTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(setSocialInfoTask);

			ScreenControllerServerLoading.Show();
		}

		void SetSocialInfoRevertTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			// On failure only the loading screen goes away, and this popup stays open for another
			// choice.
			if (result.IsOK)
			{
				// Clear environment
				Singleton<ScreenManager>.Instance.CloseAllScreens(false);
				Singleton<GameObjectManager>.Instance.DestroyAndClearAllDynamic();

				ScreenControllerSplash controller = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSplash>();
				// The splash controller is told this is not the first load before it is shown.
				controller.IsFirstLoad = false;

				// The cloud user's GUID is saved before the splash screen shows, so the reload
				// runs as that user.
				Game.UserPrefs.Registry.UserGuid = _userDataCloud.UserGuid;
				Singleton<ScreenManager>.Instance.ShowScreen(controller, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
			}
		}

		private void SetupScreen()
		{
			_view.TextBiomaCurrent.text = GetBiomaLocalizedText(_userDataLocal.BiomaType);
			_view.TextBiomaCloud.text = GetBiomaLocalizedText(_userDataCloud.BiomaType);

			// Example: a localized "_LEVEL" text plus a space and level 12 gives that text
			// followed by " 12".
			_view.TextLevelCurrent.text = Singleton<LocalizeManager>.Instance.GetText("_LEVEL") + " " + _userDataLocal.Level;
			_view.TextLevelCloud.text = Singleton<LocalizeManager>.Instance.GetText("_LEVEL") + " " + _userDataCloud.Level;

			// The localized "_DATE" format gets day, month and year as arguments 0, 1 and 2; only
			// the cloud user's last login is shown.
			_view.TextDate.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_DATE"), _userDataCloud.LastLoginDate.Day,
                                                                                                      _userDataCloud.LastLoginDate.Month,
                                                                                                      _userDataCloud.LastLoginDate.Year);
			// The view also receives the raw biome values, not only their texts.
			_view.BiomaCurrent = _userDataLocal.BiomaType;
			_view.BiomaCloud = _userDataCloud.BiomaType;
		}
	
		/// <summary>
		/// Maps the four known biomes to localized names; any other value gives an empty string.
		/// </summary>
		private string GetBiomaLocalizedText(BiomaType biomaType)
		{
			switch (biomaType)
			{
				case BiomaType.Desert:
					return Singleton<LocalizeManager>.Instance.GetText("_BIOMASELECT_DESERT");
				case BiomaType.Jungle:
					return Singleton<LocalizeManager>.Instance.GetText("_BIOMASELECT_JUNGLE");
				case BiomaType.Savannah:
					return Singleton<LocalizeManager>.Instance.GetText("_BIOMASELECT_SAVANNAH");
				case BiomaType.Polar:
					return Singleton<LocalizeManager>.Instance.GetText("_BIOMASELECT_POLAR");
			}

			return string.Empty;
		}
	}
}
