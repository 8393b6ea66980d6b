/*
 * Runs the profile menu screen. On focus it hooks the view's buttons, the zoo-name field and the
 * Facebook user-info event to handlers, and on losing focus it unhooks them. On activation it
 * either starts a Facebook login or fills the name and picture from Facebook user info or the
 * stored zoo board. Server changes go through SetSocialInfoTask on the TaskManager: the loading
 * overlay is shown when a task is queued, and the task-ended callback hides it and updates the
 * GameUser or ZooBoard documents. SetupScreen refreshes the header every Update and builds the
 * next-level unlock list only on activation.
 */
using System;
using Framework.Localize;
using Framework.Social;
using UnityEngine.EventSystems;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using UnityEngine;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using UnityEngine.UI;
using Game.Docs.Shared.Archetypes;
using System.Collections.Generic;
using Framework.Utils.Tasks;
using Game.Tasks;
using Framework.Utils;

namespace Game.Screens
{
	public class ScreenControllerProfile : ScreenController
	{
		/// <summary>
		/// One-shot flag: when true, the next OnScreenActivate clears it and starts a Facebook
		/// login instead of filling in the name, picture and ID check.
		/// </summary>
		public bool automaticLogIn;
		/// <summary>
		/// Set by the cast in OnScreenLoaded, and null if View is not a ScreenViewProfile; Update
		/// checks for null because it can run before this is assigned.
		/// </summary>
		private ScreenViewProfile _view;

		private Guid _cloudGuid;

		#region Properties
		public override string SceneName
		{
			get
			{
				return ("Scr_Profile"
				);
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

		public static ScreenControllerProfile Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerProfile>();
			}
		}
		#endregion
		//---------------------------------------------------------------------

		#region public methods
		public void LogInFacebook()
		{
			// LinkAccount work happens twice on a successful login: SocialLinkAccount is called
			// right away on the next line, without waiting for the result, and again from
			// OnFacebookLoginEvent when the login succeeds.
			Singleton<FacebookProxy>.Instance.LaunchLogin(this.OnFacebookLoginEvent);
			Singleton<BoardBehaviour>.Instance.MissionManager.SocialLinkAccount();

		}
		#endregion
		//---------------------------------------------------------------------

		#region protected methods
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			_view = View as ScreenViewProfile;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);
			if(bEnable)
			{
				// Each handler is removed before it is added, so focusing twice does not stack
				// duplicate subscriptions; in C#, removing a delegate that is not subscribed does
				// nothing.
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;
				_view.FacebookLinkButton.OnInputClickEvent -= OnFacebookLinkButtonClickCallback;
				_view.FacebookLinkButton.OnInputClickEvent += OnFacebookLinkButtonClickCallback;
				_view.RateUsButton.OnInputClickEvent -= OnRateUsButtonClickCallback;
				_view.RateUsButton.OnInputClickEvent += OnRateUsButtonClickCallback;
				_view.SocialButton.OnInputClickEvent -= OnSocialButtonClickCallback;
				_view.SocialButton.OnInputClickEvent += OnSocialButtonClickCallback;
				_view.ChangeBiomeButton.OnInputClickEvent -= OnChangeBiomeButtonClickCallback;
				_view.ChangeBiomeButton.OnInputClickEvent += OnChangeBiomeButtonClickCallback;
				_view.LeaderboardButton.OnInputClickEvent -= OnLeaderboardButtonClickCallback;
				_view.LeaderboardButton.OnInputClickEvent += OnLeaderboardButtonClickCallback;
				_view.CollectionsButton.OnInputClickEvent -= OnCollectionsButtonClickCallback;
				_view.CollectionsButton.OnInputClickEvent += OnCollectionsButtonClickCallback;
				// RemoveAllListeners clears every onEndEdit listener on the field, including any
				// added from elsewhere, before this screen's callback is attached.
				_view.ZooNameInputField.onEndEdit.RemoveAllListeners();
				_view.ZooNameInputField.onEndEdit.AddListener(SetZooNameEditEndedCallback);
				_view.CheatButton.OnInputClickEvent -= this.OnCheatScreenCallback;
				_view.CheatButton.OnInputClickEvent += this.OnCheatScreenCallback;
				// This is an event on a long-lived singleton, so it is unsubscribed on unfocus to
				// stop user-info results from reaching this screen while it is in the background.
				Singleton<FacebookProxy>.Instance.OnFacebookGetUserInfoEvent -= this.OnFacebookGetUserInfoEvent;
				Singleton<FacebookProxy>.Instance.OnFacebookGetUserInfoEvent += this.OnFacebookGetUserInfoEvent;
			}
			else
			{
				_view.ZooNameInputField.onEndEdit.RemoveAllListeners();
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.SocialButton.OnInputClickEvent -= OnSocialButtonClickCallback;
				_view.ChangeBiomeButton.OnInputClickEvent -= OnChangeBiomeButtonClickCallback;
				_view.LeaderboardButton.OnInputClickEvent -= OnLeaderboardButtonClickCallback;
				_view.CollectionsButton.OnInputClickEvent -= OnCollectionsButtonClickCallback;
				_view.RateUsButton.OnInputClickEvent -= OnRateUsButtonClickCallback;
				_view.CheatButton.OnInputClickEvent -= this.OnCheatScreenCallback;
				Singleton<FacebookProxy>.Instance.OnFacebookGetUserInfoEvent -= this.OnFacebookGetUserInfoEvent;
			}
		}

		void SetZooNameEditEndedCallback(string strName)
		{
			// No request is sent for an empty name or an unchanged one. For example, if the stored
			// ZooName is "Savanna" and editing ends with "Savanna", the method returns here.
			if(string.IsNullOrEmpty(strName) || Singleton<BoardBehaviour>.Instance.ZooBoard.ZooName == strName)
			{
				return;
			}

			// The request takes the name from the input field's current text, not from strName,
			// and passes an empty string as the second argument.
			SetSocialInfoTask task = new SetSocialInfoTask(new SocialSetInfoRequest(SocialSetInfoRequest.RequestType.ZooName, string.Empty, _view.ZooNameInputField.text));
			task.OnTaskEnded += new ITask.OnTaskEndedDelegate(SetZooNameTaskEndedCallback);
			Singleton<TaskManager>.Instance.AddTask(task);
			// The overlay stays up until SetZooNameTaskEndedCallback hides it.
			ScreenControllerServerLoading.Show();
		}

		void SetZooNameTaskEndedCallback(TaskResult result)
		{
			// The overlay is hidden first, so it closes whatever result type or code comes back.
			ScreenControllerServerLoading.Hide();
			if(result is SetSocialInfoTaskResult)
			{
				SetSocialInfoTaskResult sResult = result as SetSocialInfoTaskResult;
				if (sResult.ResultCode == (int) SocialSetInfoResponse.Result.Success)
				{
	                // The name is saved to the local ZooBoard only after the server reports
	                // success. It is read from the field at callback time, not copied from the
	                // value that was sent.
	                ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard"
	                );
	                zooBoard.ZooName = _view.ZooNameInputField.text;
	                Singleton<DocumentService>.Instance.StoreDocument<ZooBoard>("ZooBoard", zooBoard);
				}
			}
		}

		void OnCheatScreenCallback(IControlInput controlInput, PointerEventData eventData)
		{
			ScreenControllerCheatPopUp.Show();
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			if(automaticLogIn)
			{
				automaticLogIn = false;
				LogInFacebook();
			}
			else
			{
				// The profile picture is loaded only when the view has an image and Facebook user
				// info is available.
				if(_view.ImageProfile != null && Singleton<FacebookProxy>.Instance.UserInfo != null)
				{
					FacebookPictureComponent.SetFacebookPicture(_view.ImageProfile.gameObject, Singleton<FacebookProxy>.Instance.UserInfo.Id, PictureSize.normal, _view.ImageProfile);
				}
				if (Singleton<FacebookProxy>.Instance.UserInfo != null)
				{
					// When Facebook info is present, the Facebook name replaces the zoo name and
					// the name editor is disabled.
					_view.ZooNameInputField.text = Singleton<FacebookProxy>.Instance.UserInfo.Name;
					_view.EnableTextNameEditor(false);
				}
				else
				{
					_view.EnableTextNameEditor(true);
					// An empty stored zoo name falls back to the localized "_DEFAULT_ZOO_NAME"
					// text; a name such as "Savanna" is shown as it is.
					_view.ZooNameInputField.text = (Singleton<BoardBehaviour>.Instance.ZooBoard.ZooName.Length > 0) ? Singleton<BoardBehaviour>.Instance.ZooBoard.ZooName : Singleton<LocalizeManager>.Instance.GetText("_DEFAULT_ZOO_NAME");
				}

				GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				// An override request goes out only when logged in, user info is loaded, and its
				// Id differs from the FacebookID stored in the GameUser document.
				if (Singleton<FacebookProxy>.Instance.IsLoggedIn && Singleton<FacebookProxy>.Instance.UserInfo != null && 
					Singleton<FacebookProxy>.Instance.UserInfo.Id != user.FacebookID) // we have force an override FB Id
				{
					SetSocialInfoTask task = new SetSocialInfoTask(new SocialSetInfoRequest(SocialSetInfoRequest.RequestType.FacebookID_Override, Singleton<FacebookProxy>.Instance.UserInfo.Id));
					task.OnTaskEnded += new ITask.OnTaskEndedDelegate(OverrideSocialInfoTaskEndedCallback);
					Singleton<TaskManager>.Instance.AddTask(task);
					ScreenControllerServerLoading.Show();
				}
			}
			// Runs after either branch. Passing true also rebuilds the unlock list, which Update
			// never does.
			SetupScreen(true);
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();
		}

		public override void Update()
		{
			// Refreshes the header every frame, so the link label, XP bar and reward marker follow
			// login and XP changes without explicit calls.
			if(_view != null)
			{
				SetupScreen(false);
			}
			base.Update();
		}
		
		#endregion
		//---------------------------------------------------------------------

		#region event handling methods
		void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Clicks are ignored while the ScreenManager is in a transition or loading, so the
			// menu is not closed in the middle of one.
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()){ return; }
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
		}
		
		void OnFacebookLinkButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// When logged in, the button asks for confirmation before unlinking; otherwise it
			// starts a login.
			if(Singleton<FacebookProxy>.Instance.IsLoggedIn)
			{
				ScreenControllerPopupGeneric popupGeneric = ScreenControllerPopupGeneric.GetGlobal();
				// The confirm action logs out, clears FacebookID in the GameUser document, and
				// makes the zoo name editable again with the stored or default name.
				popupGeneric.Configure2Buttons("_FB_DISCONNECT_WARNING", "_FB_DISCONNECT_YES", "_FB_DISCONNECT_NO", false, () => {
					Singleton<FacebookProxy>.Instance.LaunchLogout();
					GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					user.FacebookID = string.Empty;
					
					_view.EnableTextNameEditor(true);
					_view.ZooNameInputField.text = (Singleton<BoardBehaviour>.Instance.ZooBoard.ZooName.Length > 0) ? Singleton<BoardBehaviour>.Instance.ZooBoard.ZooName : Singleton<LocalizeManager>.Instance.GetText("_DEFAULT_ZOO_NAME");

				}, null);
				popupGeneric.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
			}
			else
			{
				LogInFacebook();
			}

			// Runs right away, before the popup is answered or the login finishes; the later state
			// is picked up by the per-frame refresh in Update.
			SetupScreen(false);
		}

		void OnRateUsButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
		    RateTask task = new RateTask();
	        Singleton<TaskManager>.Instance.AddTask(task);
		}

		/// <summary>
		/// The error string is ignored, and nothing happens on failure.
		/// </summary>
		void OnFacebookLoginEvent(bool success, string error)
		{
			if(success)
			{
				Singleton<BoardBehaviour>.Instance.MissionManager.SocialLinkAccount();
			}
		}

		/// <summary>
		/// Does the same name and picture fill as activation, then registers the Facebook Id and
		/// name with the server. A failed user-info result changes nothing.
		/// </summary>
		void OnFacebookGetUserInfoEvent(bool success, FacebookUserInfo userInfo)
		{
			if(success)
			{
				if(Singleton<FacebookProxy>.Instance.UserInfo != null && _view.ImageProfile != null)
				{
					FacebookPictureComponent.SetFacebookPicture(_view.ImageProfile.gameObject, Singleton<FacebookProxy>.Instance.UserInfo.Id, PictureSize.normal, _view.ImageProfile);
				}
				if (Singleton<FacebookProxy>.Instance.UserInfo != null)
				{
					_view.ZooNameInputField.text = Singleton<FacebookProxy>.Instance.UserInfo.Name;
					_view.EnableTextNameEditor(false);
				}
				else
				{
					_view.EnableTextNameEditor(true);
				}
				if (Singleton<FacebookProxy>.Instance.UserInfo != null)
				{
				    SetSocialInfoTask task = new SetSocialInfoTask(new SocialSetInfoRequest(SocialSetInfoRequest.RequestType.FacebookID, 
						Singleton<FacebookProxy>.Instance.UserInfo.Id, Singleton<FacebookProxy>.Instance.UserInfo.Name));
					task.OnTaskEnded += new ITask.OnTaskEndedDelegate(SetSocialInfoTaskEndedCallback);
					Singleton<TaskManager>.Instance.AddTask(task);
					ScreenControllerServerLoading.Show();
				}
				SetupScreen(false);
			}
		}
		/// <summary>
		/// On Success the Facebook Id is stored in the GameUser document. On Restore the
		/// restore-account screen opens with the user and the progress already on the server. Any
		/// other code only hides the overlay.
		/// </summary>
		void SetSocialInfoTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			if(result is SetSocialInfoTaskResult)
			{
				SetSocialInfoTaskResult sResult = result as SetSocialInfoTaskResult;
				if (sResult.ResultCode == (int) SocialSetInfoResponse.Result.Success)
				{
					GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					user.FacebookID = Singleton<FacebookProxy>.Instance.UserInfo.Id;
				}
				else if (sResult.ResultCode == (int) SocialSetInfoResponse.Result.Restore)
				{
					GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					ScreenControllerRestoreAccount.Show(user, sResult.Response.AlreadyExistingProgress);
				}
			}
		}
		/// <summary>
		/// Only Success is handled here; a Restore code from an override request is not acted on.
		/// </summary>
		void OverrideSocialInfoTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			if (result is SetSocialInfoTaskResult)
			{
				SetSocialInfoTaskResult sResult = result as SetSocialInfoTaskResult;
				if (sResult.ResultCode == (int) SocialSetInfoResponse.Result.Success)
				{
					GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					user.FacebookID = Singleton<FacebookProxy>.Instance.UserInfo.Id;
				}
			}
		}

		void OnSocialButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()){ return; }
			ScreenControllerSocial screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSocial>();
			// Social, Collections and Leaderboard are all pushed on the MENUSPOPUP channel and are
			// blocked during transitions, the same as the exit button.
			Singleton<ScreenManager>.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, 0)
			{
			});
		}
		
		void OnChangeBiomeButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			ScreenControllerSelectBioma.Show(null, true);
		}
		
		void OnCollectionsButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()){ return; }
			ScreenControllerCollection screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerCollection>();
			Singleton<ScreenManager>.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, 0)
			{
			});
		}
		
		void OnLeaderboardButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()){ return; }
			ScreenControllerLeaderboard screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerLeaderboard>();
			Singleton<ScreenManager>.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, 0)
			{
			});
		}
		#endregion
		//---------------------------------------------------------------------

		#region Private methods
		private void SetupScreen(bool bSetupUnlocks)
		{
			// The link button label follows the current login state. When logged out, any Facebook
			// picture on the profile image is reset to its original graphic.
			if(Singleton<FacebookProxy>.Instance.IsLoggedIn)
			{
				_view.FacebookLinkButtonText.text = Singleton<LocalizeManager>.Instance.GetText("_UNLINKACCOUNT");
			}
			else
			{
				_view.FacebookLinkButtonText.text = Singleton<LocalizeManager>.Instance.GetText("_LINKACCOUNT");
				FacebookPictureComponent fComponent = _view.ImageProfile.gameObject.GetComponent<FacebookPictureComponent>();
				if (fComponent)
				{
					FacebookPictureComponent.ResetToOriginalGraphic(fComponent.gameObject);
				}
			}
			
			// The exclamation mark is shown only while leaderboard rewards are pending.
			_view.ExclamationMark.gameObject.SetActive(Singleton<BoardBehaviour>.Instance.User.LeaderboardRewardsPending);
			
			_view.TextLevel.text = Singleton<BoardBehaviour>.Instance.User.Level.ToString();
			
			ZooDatabase zooDB = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
			int level = Singleton<BoardBehaviour>.Instance.User.Level;
			// The bar fills between the XP thresholds of the current and next level, and level 1
			// starts from 0. For example, at level 3 with thresholds 500 and 900 and 700 XP,
			// InverseLerp gives (700-500)/(900-500) = 0.5. Values outside the range are clamped to
			// 0..1.
			float experienceForCurrentLevel = (level == 1) ? 0 : zooDB.GetExperiencePerLevel(level);
			int experienceForNextLevel = zooDB.GetExperiencePerLevel(level + 1);
			float userExperience = Singleton<BoardBehaviour>.Instance.User.XP;
			
			_view.ImageExperienceFilled.fillAmount = Mathf.InverseLerp(experienceForCurrentLevel, experienceForNextLevel, userExperience);

			if(bSetupUnlocks)
			{
                ArchetypeDatabase aDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				// Lists the archetypes that the next level unlocks, for preview.
				List<Archetype> archetypes = aDB.GetUnlockedArchetypes(level + 1);
				
				// The grid is resized to exactly the archetype count first, so GetChild(i) exists
				// for each index in the loop.
				Framework.Utils.Scene.ResizeGridItems(_view.ScrollUnlocks.content.gameObject, archetypes.Count);
				
				Dictionary<int, AnimalArchetype> animals = new Dictionary<int, AnimalArchetype>();
				
				for(int i = 0; i < archetypes.Count; i++)
				{
					Archetype archetype = archetypes[i];
					_view.ScrollUnlocks.content.GetChild(i).GetComponent<UnlockedItemView>().SetupView(archetype);
					
					if(archetype is AnimalArchetype)
					{
						// Animals are keyed by their grid index, so the render-texture controller
						// can match each animal to its slot.
						animals.Add(i, archetype as AnimalArchetype);
					}
				}
				
				// Scrolling is turned off for fewer than 5 items; for example, 3 items give a
				// fixed list and 5 or more can scroll.
				if (archetypes.Count < 5)
				{
					_view.ScrollUnlocks.enabled = false;
				}
				else
				{
					_view.ScrollUnlocks.enabled = true;
				}
				// The scroll position is reset to its origin on each rebuild, so it does not keep
				// the offset from an earlier activation.
				_view.ScrollUnlocks.normalizedPosition = Vector2.zero;
				
				_view.LevelUpRenderTextureController.SetAnimalList(animals);
			}
		}
		#endregion
		//---------------------------------------------------------------------
	}
}
