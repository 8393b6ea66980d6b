/*
 * Runs the social screen. It lists players from a friends tab or a general tab in the view's
 * SocialScroll, shows how many zoo visits are left today, and starts or ends visits to other
 * players' boards. Each list or visit action is posted to TaskManager, and its OnTaskEnded
 * callback updates the view. A list request hides the list behind LoadingObject until
 * SetSocialSlots shows it again. _bInputLocked blocks buttons while a visit request or visit is
 * active, and _dontUpdateSocialUser stops tab refreshes while EndVisit's request is pending.
 */
using System;
using System.Collections.Generic;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens.Components;
using Game.Tasks;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Framework.Social;
using Framework.Utils.Tasks;
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Screens
{
	public class ScreenControllerSocial : ScreenController
	{
		public override string SceneName { get { return "Scr_Social"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
		public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }
		public static ScreenControllerSocial Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerSocial>(); } }
		
		/// <summary>
		/// Hides the list behind the loading object, blocks tab refreshes and posts
		/// EndVisitUserTask; EndVisitUserTaskEndedCallback undoes all three. The view steps are
		/// skipped when the view is not set.
		/// </summary>
		public void EndVisit()
		{
			if (_view != null && _view.SocialScroll != null && _view.SocialScroll.ItemsScroll && _view.SocialScroll.gameObject != null)
				_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(false);
			
			if (_view != null && _view.LoadingObject != null)
				_view.LoadingObject.SetActive(true);
			
			// Set before the task is posted, so a tab activation during the request returns early
			// from GetSocialFriends or GetSocialGeneral.
			_dontUpdateSocialUser = true;
			EndVisitUserTask endVisitUserTask = new EndVisitUserTask();
			endVisitUserTask.OnTaskEnded += EndVisitUserTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(endVisitUserTask);
		}
		
	#region Internal Data
		private ScreenViewSocial _view;
		/// <summary>
		/// Player chosen by the last visit click; a board response is applied only if its Guid
		/// matches this, and the exit button uses it to decide whether to restore the home board.
		/// </summary>
		private UserInfo _currentUserFriendInfo;
		private bool _dontUpdateSocialUser = false;
		/// <summary>
		/// Set on a visit click and left set after a successful board load; cleared on activation,
		/// on a failed board load, or when EndVisit's task ends.
		/// </summary>
		private bool _bInputLocked = false;
	#endregion
		
	#region Unity / Overrides

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();			
			// The visit handler is handed to SocialScroll once per load, not rewired in OnFocus
			// like the buttons.
			_view = View as ScreenViewSocial;
		
			// SocialScroll 
			_view.SocialScroll.Setup(OnFriendVisitButtonClickCallback);
		}
		
		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);
			
			if (bEnable)
			{
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;
				
				_view.InviteButton.OnInputClickEvent -= OnInviteButtonClickCallback;
				_view.InviteButton.OnInputClickEvent += OnInviteButtonClickCallback;
				// The invite button shows only while FacebookProxy reports a login, checked again
				// on each focus gain.
				_view.InviteButton.gameObject.SetActive(FacebookProxy.Instance.IsLoggedIn);

			}
			else
			{
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.InviteButton.OnInputClickEvent -= OnInviteButtonClickCallback;
			}
			
			// The tabs receive focus changes in both directions.
			_view.TabsFriendAndGeneral.OnFocus(bEnable);			
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();
			// SetupScreen redraws the visit count and sets up the tabs with General as the
			// starting tab before input is unlocked.
			SetupScreen();
			_bInputLocked = false;
		}
		
		public override void OnScreenDeactivate()
		{			
			base.OnScreenDeactivate();
		}
		
		public override void Update()
		{
			// Compares today's date with the last zoo visit date field by field; e.g. last visit
			// on the 31st and now the 1st of the next month differ by day. When they differ and
			// the view is set, the visited list is replaced with an empty one, the count is
			// redrawn and the visit buttons are refreshed. This happens on every frame for which
			// the dates differ.
			DateTime utcNow = TimeSpanGame.Now();
		
			GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			if (utcNow.Day != gameUser.VisitInformation.LastZooVisitDate.Day ||
			    utcNow.Month != gameUser.VisitInformation.LastZooVisitDate.Month ||
			    utcNow.Year != gameUser.VisitInformation.LastZooVisitDate.Year)
			{			
				if (_view != null)
				{
					gameUser.VisitInformation.UsersVisited = new List<Guid>();
					SetVisitCount();
					_view.SocialScroll.UpdateVisitButtons();
				}
			}
			
			base.Update();	
		}
	#endregion
		
	#region Button Callbacks
		private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (_bInputLocked)
			{
				return;
			}
			
			// Closes the popup channel first, then decides whether the home board must come back.
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP); // Close Screen
			
			//If Friends board active But exit i n screen 
			if (_currentUserFriendInfo != null)
			{
				Guid tempUserGuid = Guid.Empty;
				// The home board is restored from the ZooBoard document only when the last pick
				// has a non-empty Guid that differs from the local user's own Guid; the pick is
				// cleared first.
				if (!tempUserGuid.Equals(_currentUserFriendInfo.UserGuid))
				{
					if (!Game.UserPrefs.Registry.UserGuid.Equals(_currentUserFriendInfo.UserGuid))
					{
						_currentUserFriendInfo = null;
						ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
						Singleton<BoardBehaviour>.Instance.SetupBoard(zooBoard);
					}
				}
			}			
		}
	
		private void OnInviteButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{	
			if (_bInputLocked)
			{
				return;
			}

			if (FacebookProxy.Instance.IsLoggedIn)
			{
				FacebookProxy.Instance.LaunchAppInviteDialog ();
				// An invite dialog launch also counts toward the friend-invite mission.
				BoardBehaviour.Instance.MissionManager.SocialInviteFriends();
			} 
		}
	#endregion


		//--------------------------------------------------------------------
		// OnActiveFriendTabCallback
		//--------------------------------------------------------------------
		private void OnActiveFriendTabCallback()
		{
			GetSocialFriends();
		}

		//--------------------------------------------------------------------
		// OnActiveGeneralTabCallback
		//--------------------------------------------------------------------
		private void OnActiveGeneralTabCallback()
		{
			GetSocialGeneral();
		}
	
		//-------------
		// Delegates //
		//-------------
		
		//--------------------------------------------------------------------
		// OnGetSocialFriendTaskEnd
		//--------------------------------------------------------------------
		private void OnGetSocialFriendTaskEnded(TaskResult result)
		{
			if (result is GetSocialFriendTaskResult)
			{
				GetSocialFriendTaskResult friendResult = result as GetSocialFriendTaskResult;
				SetSocialFriends(friendResult);
			}
		}

		//--------------------------------------------------------------------
		// OnGetSocialGeneralTaskEnd
		//--------------------------------------------------------------------
		private void OnGetSocialGeneralTaskEnded(TaskResult result)
		{
			if (result is GetSocialGeneralTaskResult)
			{
				GetSocialGeneralTaskResult generalResult = result as GetSocialGeneralTaskResult;
				SetSocialGeneral(generalResult);
			}
		}

		//-------------
		// Operations - Internal
		
		//--------------------------------------------------------------------
		// SetupScreen
		//--------------------------------------------------------------------
		private void SetupScreen()
		{
			SetVisitCount();
			_view.TabsFriendAndGeneral.Setup(OnActiveFriendTabCallback, OnActiveGeneralTabCallback, TabsFriendAndGeneralBehaviour.Tabs.General);
		}
	
		//--------------------------------------------------------------------
		// SetVisitCount
		//--------------------------------------------------------------------
		private void SetVisitCount()
		{
			if (BoardBehaviour.Instance != null && BoardBehaviour.Instance.User != null && 
			   BoardBehaviour.Instance.User.VisitInformation != null && _view != null )
			{
				// The limit is a float from GlobalParams and is rounded by adding 0.5 before the
				// int cast: 4.6 gives 5 and 4.4 gives 4. The shown value is the limit minus
				// UsersVisitedCount.
				int MAX_VISITS_PER_DAY = (int)(BoardBehaviour.Instance.ZooDatabase.GlobalParams[GameConstants.StrVisitLimitPerDay] + 0.5f);
				_view.VisitCountText.text = (MAX_VISITS_PER_DAY - BoardBehaviour.Instance.User.VisitInformation.UsersVisitedCount).ToString();
			}
		}

		//--------------------------------------------------------------------
		// GetSocialFriends
		//--------------------------------------------------------------------
		private void GetSocialFriends()
		{		
			// Skipped while EndVisit's request is pending.
			if (_dontUpdateSocialUser)
			{
				return;
			}
			
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(false);
			List<string> facebookFriendIds = new List<string>();
			facebookFriendIds = GetFacebookFriendIds();
			// A request is posted only when at least one Facebook friend ID exists; with none, the
			// list stays hidden and no loading indicator appears. The other two ID lists passed
			// are always empty.
			if (facebookFriendIds.Count > 0)
			{
				GetSocialFriendTask newTask = new GetSocialFriendTask(GetFacebookFriendIds(), GetGooglePlayFriendIds(), GetGameCenterFriendIds());
				newTask.OnTaskEnded += OnGetSocialFriendTaskEnded;
				Singleton<TaskManager>.Instance.AddTask(newTask);
				_view.LoadingObject.SetActive(true);
			}
		}
		
		//--------------------------------------------------------------------
		// SetSocialFriends
		//--------------------------------------------------------------------
		private void SetSocialFriends(GetSocialFriendTaskResult getSocialFriendTaskResult)
		{
			SetSocialSlots(getSocialFriendTaskResult.FriendsInformationResponse);
		}

		//--------------------------------------------------------------------
		// GetSocialGeneral
		//--------------------------------------------------------------------
		private void GetSocialGeneral()
		{
			if (_dontUpdateSocialUser)
			{
				return;
			}
			
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(false);
			_view.LoadingObject.SetActive(true);
			GetSocialGeneralTask newTask = new GetSocialGeneralTask();
			newTask.OnTaskEnded += OnGetSocialGeneralTaskEnded;
			Singleton<TaskManager>.Instance.AddTask(newTask);
		}
		
		//--------------------------------------------------------------------
		// SetSocialGeneral
		//--------------------------------------------------------------------
		private void SetSocialGeneral(GetSocialGeneralTaskResult getSocialGeneralTaskResult)
		{
			SetSocialSlots(getSocialGeneralTaskResult.FriendsInformationResponse);
		}
		
		//--------------------------------------------------------------------
		// SetSocialSlots
		//--------------------------------------------------------------------
		private void SetSocialSlots(FriendsInformationResponse friendsInformationResponse)
		{
			// Shows the list and hides the loading indicator, then fills slots from the response
			// with the slot prefab under this GameObject, using the Exp leaderboard type.
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(true);
			_view.LoadingObject.SetActive(false);
			
			_view.SocialScroll.SetItemsSocialScroll(
				friendsInformationResponse.FriendsInformation, 
			    "main", 
				"Assets/Game/Prefabs/Main/Social_Slot.prefab", 
				gameObject, 
				LeaderboardRewards.LeaderboardType.Exp
			);
			
		}
	      
	    private List<string> GetGameCenterFriendIds()
	    {
	        var result = new List<string>();
	        return result;
	    }

		private List<string> GetGooglePlayFriendIds()
	    {
	        var result = new List<string>();
	
			return result;
		}

		private List<string> GetFacebookFriendIds()
		{
			List<string> facebookIds = new List<string>();
			
			// Returns an empty list when FriendData is null; otherwise one Id per friend, in
			// order.
			if (FacebookProxy.Instance.FriendData != null)
			{
				for(int i = 0; i < FacebookProxy.Instance.FriendData.Friends.Count; i++)
				{
					facebookIds.Add(FacebookProxy.Instance.FriendData.Friends[i].Id);
				}			
			}
			
			return facebookIds;
		}


		//CALLBACKS
		private void OnGetFriendBoardTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			bool isOk = result.ResultCode == (int) TaskResult.ResultType.OK;
			// The lock follows success: a loaded visit keeps buttons locked, and a failure unlocks
			// them so another player can be chosen.
			_bInputLocked = isOk;

			if (result is GetForeignerBoardTaskResult)
			{
				GetForeignerBoardTaskResult boardResult = result as GetForeignerBoardTaskResult;
				if (isOk)
				{
					// The board is applied only when it is non-null and its ForeignerGuid matches
					// the current pick, so a response for an earlier pick is ignored; then both
					// menu channels close.
					if (boardResult.Board != null && _currentUserFriendInfo != null && boardResult.ForeignerGuid.Equals(_currentUserFriendInfo.UserGuid))
					{
						BoardBehaviour.Instance.SetupBoard(boardResult.Board, true, _currentUserFriendInfo);
						Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP); // Close Screen
						Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS); // Close Screen
					}
				}
				else if (boardResult.ResultCode == FriendResult.MaximumVisitsReached)
				{
					var screen = ScreenControllerPopupGeneric.GetGlobal();
					screen.Configure1Button("_MAX_VISITS_REACHED", "_ACCEPT");
					screen.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
				else if (boardResult.ResultCode == FriendResult.AlreadyVisited)
				{
					var screen = ScreenControllerPopupGeneric.GetGlobal();
					screen.Configure1Button("_ZOO_ALREADY_VISITED", "_ACCEPT");
					screen.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
		}
	
		private void EndVisitUserTaskEndedCallback(TaskResult result)
		{
			// Unlocks and restores the list for any result type; only an EndVisitUserTaskResult
			// replaces the user's VisitInformation and redraws the count.
			_bInputLocked = false;
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(true);
			_view.LoadingObject.SetActive(false);
				
			_dontUpdateSocialUser = false;
			if (result is EndVisitUserTaskResult)
			{
				EndVisitUserTaskResult endVisitResult = result as EndVisitUserTaskResult;				
				BoardBehaviour.Instance.User.VisitInformation = endVisitResult.VisitInfo;
				SetVisitCount();
			}
			
			_view.SocialScroll.UpdateVisitButtons();
		}
		
		private void OnFriendVisitButtonClickCallback(UserInfo friendInfo)
		{
			if (_bInputLocked)
			{
				return;
			}
			
			// The pick is stored before the null check, so a null friend clears the previous pick
			// without starting a request.
			_currentUserFriendInfo = friendInfo;
			if (friendInfo == null)
			{
				return;
			}

			ScreenControllerServerLoading.Show();
			GetForeignerBoardTask task = new GetForeignerBoardTask(friendInfo.UserGuid);
			task.OnTaskEnded += OnGetFriendBoardTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(task);

			// The visit mission is counted when the request is posted, before the board arrives.
			BoardBehaviour.Instance.MissionManager.SocialVisitFriends();

			// Locked after posting, so further visit, exit and invite clicks are ignored until the
			// response.
			_bInputLocked = true;
		}
	}
}
