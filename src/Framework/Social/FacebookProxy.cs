/*
 * Wraps the Prime31 Facebook plugin as a singleton. Awake subscribes to the plugin's static
 * manager events, and the public Launch methods start login, logout, share, invite and picture URL
 * requests. When a session opens, the user's profile and the first page of friends are fetched
 * once and cached. Their arrival is announced through OnFacebookGetUserInfoEvent and
 * OnFacebookGetFriendsInfoEvent. Logout clears this cache, so the next session fetches again.
 * Login and share each keep a single pending callback, which a later call replaces.
 */
using Framework.Utils.Patterns;
using Prime31;
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Social
{
	public class FacebookProxy : Singleton<FacebookProxy>
	{
		#region Declarations
		public delegate void OnFacebookGetFriendsInfoDelegate(bool success, FacebookFriendData friendData, bool isPaged);
		public delegate void OnFacebookGetPictureUrlDelegate(string pictureUrl);
		public delegate void OnFacebookGetUserInfoDelegate(bool success, FacebookUserInfo userInfo);
		public delegate void OnFacebookLoginDelegate(bool success, string error);
		public delegate void OnFacebookShareDelegate(bool success, string error, object tag);
		#endregion // Declarations

		#region Events
		public event OnFacebookGetUserInfoDelegate	OnFacebookGetUserInfoEvent;
		public event OnFacebookGetFriendsInfoDelegate OnFacebookGetFriendsInfoEvent;
		#endregion // Events
		#region Variables
		[SerializeField]
		private string			_appLinkUrl			= "https://fb.me/***************";
		[SerializeField]
		private string			_previewImageAppLinkUrl = "http://domain.com/***************.png";
		[SerializeField]
		private string[]		_readPermissions	= {"email","user_friends"};
		[SerializeField]
		private string[]		_publishPermissions = {"publish_actions"};

		// Callback delegate variables.
		private	OnFacebookLoginDelegate _onFacebookLoginCallback;
		/// <summary>
		/// Each share call overwrites this callback and the tag, so only the latest request's
		/// callback and tag get the dialog result.
		/// </summary>
		private	OnFacebookShareDelegate _onFacebookShareCallback;
		private Dictionary<string, FacebookGetPictureUrlWrapper>	_onFacebookGetPictureUrlCallbackDict= new Dictionary<string, FacebookGetPictureUrlWrapper>();
		
		// Facebook result variables.
		private	object					_shareTag;
		/// <summary>
		/// Non-null once a profile fetch has returned a result. OnSessionOpenedCallback uses it to
		/// decide whether to fetch again.
		/// </summary>
		private	FacebookMeResult		_facebookMeResult;
		private	FacebookFriendsResult	_facebookFriendResult;

		// Facebook properties
		public bool						IsLoggedIn			{ get { return FacebookCombo.isSessionValid(); }}
		/// <summary>
		/// Empty until the profile fetch has produced user info.
		/// </summary>
		public string					FacebookId			{ get { return _userInfo != null ? _userInfo.Id : string.Empty; }}
		
		private FacebookUserInfo		_userInfo;
		private	FacebookFriendData		_friendData;
		public FacebookUserInfo			UserInfo			{ get { return _userInfo; } }
		public FacebookFriendData		FriendData			{ get { return _friendData; } }
		#endregion // Variables
		#region Functions.
		#region Callbacks.
		/// <summary>
		/// On the first session open, or the first after logout, starts the profile and friends
		/// requests. Later opens raise the user info event again with cached data. Either way, the
		/// login callback reports success right away, before any requested data has arrived.
		/// </summary>
		private void OnSessionOpenedCallback()
		{
			if (_facebookMeResult == null)
			{
				Facebook.instance.getMe(OnGetMeCallback);
				Facebook.instance.getFriends(OnGetFriendsCallback);
			}
			else
			{
				if (OnFacebookGetUserInfoEvent != null)
				{
					OnFacebookGetUserInfoEvent(_userInfo != null ? true : false, _userInfo);
				}
			}

			if (_onFacebookLoginCallback != null)
			{
				_onFacebookLoginCallback(true, null);
			}
		}
		
		/// <summary>
		/// Reports failure to the stored login callback, with the plugin error's text as the
		/// message.
		/// </summary>
		private void OnLoginFailedCallback(P31Error obj)
		{
			if (_onFacebookLoginCallback != null)
			{
				_onFacebookLoginCallback(false, obj.ToString());
			}
		}

		private	void OnGetMeCallback(string error, FacebookMeResult facebookMeResult)
		{
			// Stored even when error is set, so a non-null result in that case still stops later
			// session opens from fetching again.
			_facebookMeResult = facebookMeResult;

			if (string.IsNullOrEmpty(error))
			{
				if (facebookMeResult != null)
				{
					_userInfo = new FacebookUserInfo(_facebookMeResult.id, _facebookMeResult.name);
				}
				else
				{
				}
			}
			else
			{
				// On error the user info is dropped, and the event below reports failure with
				// null.
				_userInfo = null;
			}

			if (OnFacebookGetUserInfoEvent != null)
			{
				OnFacebookGetUserInfoEvent(_userInfo != null ? true : false, _userInfo);
			}
		}

		private	void OnGetFriendsCallback(string error, FacebookFriendsResult facebookFriendResult)
		{
			_facebookFriendResult = facebookFriendResult;

			if (string.IsNullOrEmpty(error))
			{
				if (facebookFriendResult != null)
				{
					string previousPaging = null;
					string nextPaging = null;

					if (facebookFriendResult.paging != null)
					{
						previousPaging = facebookFriendResult.paging.previous;
						nextPaging = facebookFriendResult.paging.next;
					}

					// Each successful call replaces the previous page entirely instead of adding
					// to it.
					_friendData = new FacebookFriendData(previousPaging, nextPaging);

					foreach (var friend in facebookFriendResult.data)
					{
						_friendData.AddFriend(friend.id, friend.name);
					}
				}
				else
				{
				}
			}
			else
			{
				// Only the raw result is cleared here. _friendData keeps any page from an earlier
				// call, and the event below reports on that page.
				_facebookFriendResult = null;
			}
			
			
			if (OnFacebookGetFriendsInfoEvent != null)
			{
				// isPaged is true only when the stored page has a non-empty next link.
				OnFacebookGetFriendsInfoEvent(_friendData != null ? true : false, _friendData, _friendData != null && !string.IsNullOrEmpty(_friendData.NextPaging) ? true : false);
			}
		}

		private	void OnGraphRequestCompletedCallback(object obj)
		{
		}

		private	void OnFacebookComposerCompletedCallback(bool obj)
		{
		}

		private	void OnFacebookCustomRequestFailedCallback(P31Error obj)
		{
		}

		private	void OnShareDialogSucceededCallback(string obj)
		{
			if (_onFacebookShareCallback != null)
			{
				_onFacebookShareCallback(true, null, _shareTag);
			}
		}

		private	void OnShareDialogFailedCallback(P31Error obj)
		{
			if (_onFacebookShareCallback != null)
			{
				_onFacebookShareCallback(false, obj.ToString(), _shareTag);
			}
		}
		
		private	void OnGameDialogSucceededCallback(Dictionary<string,object> obj)
		{
		}
		
		private	void OnGameDialogFailedCallback(P31Error obj)
		{
		}
		
		
		/// <summary>
		/// Removes the finished request's entry if there is one for that id.
		/// </summary>
		private void OnGetPictureUrlWrapperInvokedCallback(string id)
		{
			if (_onFacebookGetPictureUrlCallbackDict.ContainsKey(id))
			{
				_onFacebookGetPictureUrlCallbackDict.Remove(id);
			}
		}
		#endregion // Callbacks.
		#region Unity.
		/// <summary>
		/// Subscribing here means plugin callbacks are caught from the first login onwards.
		/// </summary>
		public override void Awake ()
		{
			base.Awake ();
			RegisterEvents();
		}
		#endregion // Unity.
		#region Public methods.
		/// <summary>
		/// After the plugin is initialised, an already valid session runs the session-open path
		/// directly, so user data is fetched without LaunchLogin.
		/// </summary>
		public void Init()
		{
			FacebookCombo.init();

			// Check if the player is already logged in.
			if (IsLoggedIn)
			{
				OnSessionOpenedCallback();
			}
		}

		/// <summary>
		/// If no session exists, the result comes later through the session-opened or login-failed
		/// event, and either one calls the stored callback.
		/// </summary>
		public void LaunchLogin(OnFacebookLoginDelegate onFacebookLoginCallback)
		{
			_onFacebookLoginCallback = onFacebookLoginCallback;
			if (IsLoggedIn)
			{
				OnSessionOpenedCallback();
			}
			else
			{
				FacebookCombo.loginWithReadPermissions(_readPermissions);
			}
		}

		/// <summary>
		/// Clearing _facebookMeResult makes the next session open fetch the profile and friends
		/// again.
		/// </summary>
		public void LaunchLogout()
		{
			_facebookMeResult		= null;
			_facebookFriendResult	= null;
			_userInfo				= null;
			_friendData				= null;

			FacebookCombo.logout();
		}
		
		public	void LaunchShareDialog(FacebookShareParameters parameters, OnFacebookShareDelegate onFacebookShareCallback = null, object tag = null)
		{
			_onFacebookShareCallback = onFacebookShareCallback;
			_shareTag = tag;

			FacebookCombo.showFacebookShareDialog(parameters.ToDictionary());
		}

		public	void LaunchAppInviteDialog()
		{
			FacebookCombo.showAppInviteDialog(_appLinkUrl, _previewImageAppLinkUrl);
		}

		/// <summary>
		/// redirect=false asks the Graph API for JSON describing the picture instead of the image
		/// itself; the wrapper reads it as data.url. Each call gets its own wrapper, so overlapping
		/// requests keep their callbacks apart.
		/// </summary>
		public	void LaunchGetPictureUrlById(string id, PictureSize size, OnFacebookGetPictureUrlDelegate onFacebookGetPictureUrlCallback)
		{
			FacebookGetPictureUrlWrapper wrapper = new FacebookGetPictureUrlWrapper(id, onFacebookGetPictureUrlCallback, OnGetPictureUrlWrapperInvokedCallback);
			string requestUrl = id + "/picture?redirect=false&type=" + size.ToString();
			
			Facebook.instance.graphRequest(requestUrl, wrapper.OnGetPictureUrlCallback);
		}
		
		/// <summary>
		/// Searches the stored page by id, one friend at a time. Returns an empty string when no
		/// friends are loaded or the id is not on the page. Each access to Friends copies the list.
		/// </summary>
		public string GetFriendName(string strFacebookID)
		{
			if (_friendData == null)
				return string.Empty;

			for (int i = 0; i < _friendData.Friends.Count; i++)
			{
				if (_friendData.Friends[i].Id == strFacebookID)
				{
					return _friendData.Friends[i].Name;
				}
			}

			return string.Empty;
		}
		#endregion // Public methods.
		#region Private methods.
		/// <summary>
		/// Each handler is removed before it is added, so calling this again does not add a second
		/// subscription.
		/// </summary>
		private void RegisterEvents()
		{
			FacebookManager.sessionOpenedEvent		-= OnSessionOpenedCallback;
			FacebookManager.sessionOpenedEvent		+= OnSessionOpenedCallback;

			FacebookManager.loginFailedEvent		-= OnLoginFailedCallback;
			FacebookManager.loginFailedEvent		+= OnLoginFailedCallback;
			
			FacebookManager.graphRequestCompletedEvent -= OnGraphRequestCompletedCallback;
			FacebookManager.graphRequestCompletedEvent += OnGraphRequestCompletedCallback;
			
			FacebookManager.graphRequestFailedEvent -= OnFacebookCustomRequestFailedCallback;
			FacebookManager.graphRequestFailedEvent += OnFacebookCustomRequestFailedCallback;
			
			FacebookManager.facebookComposerCompletedEvent -= OnFacebookComposerCompletedCallback;
			FacebookManager.facebookComposerCompletedEvent += OnFacebookComposerCompletedCallback;
			
			FacebookManager.shareDialogSucceededEvent -= OnShareDialogSucceededCallback;
			FacebookManager.shareDialogSucceededEvent += OnShareDialogSucceededCallback;
			
			FacebookManager.shareDialogFailedEvent -= OnShareDialogFailedCallback;
			FacebookManager.shareDialogFailedEvent += OnShareDialogFailedCallback;
			
			FacebookManager.gameDialogSucceededEvent -= OnGameDialogSucceededCallback;
			FacebookManager.gameDialogSucceededEvent += OnGameDialogSucceededCallback;
			
			FacebookManager.gameDialogFailedEvent -= OnGameDialogFailedCallback;
			FacebookManager.gameDialogFailedEvent += OnGameDialogFailedCallback;
		}
		#endregion // Private methods.
		#endregion // Functions.
	} // class FacebookProxy
} // namespace Framework.Social
