/*
 * Drives the leaderboard menu. Three board types are picked by toggles, and each shows as the
 * general or friends board through TabsFriendAndGeneral, whose Setup receives
 * GetLeaderboardFriends and GetLeaderboardGeneral as its loaders. _leaderboardType is the shared
 * state that every request and row setup reads; changing it through a toggle reloads the board of
 * the open tab. Requests run as tasks, and their callbacks fill the scroll and the player's own
 * row; for the general board they also start the countdown that Update lowers each frame. Claiming
 * rewards and the info and lock popups read the per-board LeaderboardRewards documents through
 * GetRewards.
 */
using System.Collections.Generic;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Social;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Screens
{
	/// <summary>
	/// Leaderboards of experience, coins earned and animals released, among all players or among
	/// the Facebook friends. The general board shows the reward of each place and the time until
	/// the boards close; pending rewards are claimed here. A board opens from its zoo level.
	/// </summary>
	public class ScreenControllerLeaderboard : ScreenController
	{
		public override string SceneName { get { return "Scr_Leaderboard"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
		public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }
		/// <summary>
		/// Asks the ScreenManager for the screen on every read; nothing is cached.
		/// </summary>
		public static ScreenControllerLeaderboard Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerLeaderboard>(); } }

		private ScreenViewLeaderboard _view;
		/// <summary>
		/// Board shown now; every request and row setup reads it, and each activation resets it to
		/// Exp.
		/// </summary>
		private LeaderboardRewards.LeaderboardType _leaderboardType = LeaderboardRewards.LeaderboardType.Exp;
		/// <summary>
		/// Seconds until the boards close, from the last general board received.
		/// </summary>
		private float _fSecondsToFinish;

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			_view = View as ScreenViewLeaderboard;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			// Every handler and toggle listener is removed first and re-added only on gaining
			// focus, so nothing is registered twice.
			_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
			_view.ClaimRewardsButton.OnInputClickEvent -= OnClaimRewardsButtonClickCallback;
			_view.InfoRewardsXPButton.OnInputClickEvent -= OnInfoRewardsButtonClickCallback;
			_view.InfoRewardsCoinsButton.OnInputClickEvent -= OnInfoRewardsButtonClickCallback;
			_view.InfoRewardsReleaseButton.OnInputClickEvent -= OnInfoRewardsButtonClickCallback;
			_view.CloseInfoPopup.OnInputClickEvent -= OnCloseInfoPopupClickCallback;
			_view.LockButtonRewardsXP.OnInputClickEvent -= OnLockButtonClickCallback;
			_view.LockButtonRewardsCoins.OnInputClickEvent -= OnLockButtonClickCallback;
			_view.LockButtonRewardsAnimalsRelease.OnInputClickEvent -= OnLockButtonClickCallback;
			_view.ExpToggle.onValueChanged.RemoveListener(OnExpToggleValueChangedCallback);
			_view.CoinToggle.onValueChanged.RemoveListener(OnCoinToggleValueChangedCallback);
			_view.AnimalsReleasedToggle.onValueChanged.RemoveListener(OnAnimalsReleasedToggleValueChangedCallback);

			if (bEnable)
			{
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;
				_view.ClaimRewardsButton.OnInputClickEvent += OnClaimRewardsButtonClickCallback;
				_view.InfoRewardsXPButton.OnInputClickEvent += OnInfoRewardsButtonClickCallback;
				_view.InfoRewardsCoinsButton.OnInputClickEvent += OnInfoRewardsButtonClickCallback;
				_view.InfoRewardsReleaseButton.OnInputClickEvent += OnInfoRewardsButtonClickCallback;
				_view.CloseInfoPopup.OnInputClickEvent += OnCloseInfoPopupClickCallback;
				_view.LockButtonRewardsXP.OnInputClickEvent += OnLockButtonClickCallback;
				_view.LockButtonRewardsCoins.OnInputClickEvent += OnLockButtonClickCallback;
				_view.LockButtonRewardsAnimalsRelease.OnInputClickEvent += OnLockButtonClickCallback;
				_view.ExpToggle.onValueChanged.AddListener(OnExpToggleValueChangedCallback);
				_view.CoinToggle.onValueChanged.AddListener(OnCoinToggleValueChangedCallback);
				_view.AnimalsReleasedToggle.onValueChanged.AddListener(OnAnimalsReleasedToggleValueChangedCallback);
			}

			// The tabs get the same focus change, so their own handlers follow this screen's.
			_view.TabsFriendAndGeneral.OnFocus(bEnable);
		}

		/// <summary>
		/// Opens on the experience board among all players.
		/// </summary>
		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			GameUser user = Singleton<BoardBehaviour>.Instance.User;
			_view.UserGuidText.text = user.UserGuid.ToString();
			_view.InfoRewardPanel.SetActive(false);
			// The countdown stays hidden until a general board arrives.
			_view.LeaderboardTimerGameObject.SetActive(false);
			_view.ActivateRewardButton(user.LeaderboardRewardsPending);

			// A board stays locked while the user's level is below its UnlockAtZooLvl; at exactly
			// that level it is open.
			_view.SetLeaderboardLock(LeaderboardRewards.LeaderboardType.Exp, user.Level < GetRewards(LeaderboardRewards.LeaderboardType.Exp).UnlockAtZooLvl);
			_view.SetLeaderboardLock(LeaderboardRewards.LeaderboardType.CoinsEarned, user.Level < GetRewards(LeaderboardRewards.LeaderboardType.CoinsEarned).UnlockAtZooLvl);
			_view.SetLeaderboardLock(LeaderboardRewards.LeaderboardType.AnimalsReleased, user.Level < GetRewards(LeaderboardRewards.LeaderboardType.AnimalsReleased).UnlockAtZooLvl);

			// The type is set first, so the toggle turning on does not ask for the board again.
			_leaderboardType = LeaderboardRewards.LeaderboardType.Exp;
			_view.ExpToggle.isOn = true;
			// Passes both loaders and starts on the General tab.
			_view.TabsFriendAndGeneral.Setup(GetLeaderboardFriends, GetLeaderboardGeneral, TabsFriendAndGeneralBehaviour.Tabs.General);
		}

		public override void Update()
		{
			// Counts down locally from the server's value using frame time; at zero it stops,
			// leaving the last text shown.
			if (_view != null && _fSecondsToFinish > 0f)
			{
				_fSecondsToFinish = Mathf.Max(0f, _fSecondsToFinish - Time.deltaTime);
				_view.LeaderboardTimer.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(_fSecondsToFinish, false);
			}

			base.Update();
		}

		#region Button Callbacks

		private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
			}
		}

		/// <summary>
		/// Only pending rewards are claimed; the rewards popup then shows what was paid.
		/// </summary>
		private void OnClaimRewardsButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The pending flag is read from the local user; when nothing is pending the click does
			// nothing.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState() || !Singleton<BoardBehaviour>.Instance.User.LeaderboardRewardsPending)
			{
				return;
			}

			ScreenControllerServerLoading.Show();
			ClaimLeaderboardRewardTask task = new ClaimLeaderboardRewardTask();
			task.OnTaskEnded += OnClaimLeaderboardRewardTaskEnded;
			Singleton<TaskManager>.Instance.AddTask(task);
		}

		private void OnInfoRewardsButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The three info buttons share one handler; any control other than the XP or coins
			// button opens the released-animals board.
			if (controlInput.Equals(_view.InfoRewardsXPButton))
			{
				ShowInfoRewards(LeaderboardRewards.LeaderboardType.Exp, _view.ScrollXP);
			}
			else if (controlInput.Equals(_view.InfoRewardsCoinsButton))
			{
				ShowInfoRewards(LeaderboardRewards.LeaderboardType.CoinsEarned, _view.ScrollCoins);
			}
			else
			{
				ShowInfoRewards(LeaderboardRewards.LeaderboardType.AnimalsReleased, _view.ScrollRelease);
			}
		}

		private void OnCloseInfoPopupClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			_view.InfoRewardPanel.SetActive(false);
		}

		/// <summary>
		/// A locked board tells the zoo level it opens at.
		/// </summary>
		private void OnLockButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Defaults to the released-animals board, so any control other than the XP and coins
			// lock buttons reports that board's level.
			LeaderboardRewards.LeaderboardType leaderboardType = LeaderboardRewards.LeaderboardType.AnimalsReleased;
			if (controlInput.Equals(_view.LockButtonRewardsXP))
			{
				leaderboardType = LeaderboardRewards.LeaderboardType.Exp;
			}
			else if (controlInput.Equals(_view.LockButtonRewardsCoins))
			{
				leaderboardType = LeaderboardRewards.LeaderboardType.CoinsEarned;
			}

			ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
			// The localized text is a format string that receives the unlock level.
			popup.Configure1Button(string.Format(Singleton<LocalizeManager>.Instance.GetText("_ITEM_UNLOCK_LEVEL"), GetRewards(leaderboardType).UnlockAtZooLvl), "_ACCEPT");
			popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
		}

		private void OnExpToggleValueChangedCallback(bool isOn)
		{
			if (isOn)
			{
				SetLeaderboardType(LeaderboardRewards.LeaderboardType.Exp);
			}
		}

		private void OnCoinToggleValueChangedCallback(bool isOn)
		{
			if (isOn)
			{
				SetLeaderboardType(LeaderboardRewards.LeaderboardType.CoinsEarned);
			}
		}

		private void OnAnimalsReleasedToggleValueChangedCallback(bool isOn)
		{
			if (isOn)
			{
				SetLeaderboardType(LeaderboardRewards.LeaderboardType.AnimalsReleased);
			}
		}

		#endregion

		#region Task Callbacks

		private void OnGetLeaderboardGeneralTaskEnded(TaskResult result)
		{
			GetLeaderboardGeneralTaskResult generalResult = result as GetLeaderboardGeneralTaskResult;
			if (generalResult != null && generalResult.IsOK)
			{
				// The countdown restarts from the reply's seconds and the timer shows; a failed
				// reply leaves the loading object up and the list hidden.
				_fSecondsToFinish = generalResult.NextFinishLeaderboards;
				_view.LeaderboardTimerGameObject.SetActive(true);
				SetLeaderboardSlots(generalResult.FriendsInformationResponse, true);
			}
		}

		private void OnGetLeaderboardFriendTaskEnded(TaskResult result)
		{
			GetLeaderboardFriendTaskResult friendResult = result as GetLeaderboardFriendTaskResult;
			if (friendResult != null && friendResult.IsOK)
			{
				// Friend rows are filled without ranking items.
				SetLeaderboardSlots(friendResult.FriendsInformationResponse, false);
			}
		}

		private void OnClaimLeaderboardRewardTaskEnded(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			ClaimLeaderboardRewardTaskResult claimResult = result as ClaimLeaderboardRewardTaskResult;
			if (claimResult != null && claimResult.IsOK)
			{
				// The claim button turns off locally; the rewards popup is then pushed on
				// POPUPMESSAGES with an alpha transition.
				_view.ActivateRewardButton(false);

				ScreenControllerLeaderboardRewardsPopUp popup = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerLeaderboardRewardsPopUp>();
				popup.SetRewards(claimResult.Rewards);
				Singleton<ScreenManager>.Instance.ShowScreen(popup, new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
			}
		}

		#endregion

		#region Private Methods

		private LeaderboardRewards GetRewards(LeaderboardRewards.LeaderboardType leaderboardType)
		{
			// Any type other than Exp and CoinsEarned reads the released-animals document.
			string documentName = DocumentTypes.k_Doc_AnimalsReleasedLeaderboardRewards;
			if (leaderboardType == LeaderboardRewards.LeaderboardType.Exp)
			{
				documentName = DocumentTypes.k_Doc_ExpLeaderboardRewards;
			}
			else if (leaderboardType == LeaderboardRewards.LeaderboardType.CoinsEarned)
			{
				documentName = DocumentTypes.k_Doc_CoinsGeneratedLeaderboardRewards;
			}
			return Singleton<DocumentService>.Instance.GetDocument<LeaderboardRewards>(documentName);
		}

		private void SetLeaderboardType(LeaderboardRewards.LeaderboardType leaderboardType)
		{
			// Returning early on an unchanged type keeps a toggle event for the current board from
			// sending a second request.
			if (_leaderboardType == leaderboardType)
			{
				return;
			}

			_leaderboardType = leaderboardType;
			// Reloads whichever tab is open, so the new type applies to both the general and the
			// friends view.
			if (_view.TabsFriendAndGeneral.CurrentTab == TabsFriendAndGeneralBehaviour.Tabs.General)
			{
				GetLeaderboardGeneral();
			}
			else
			{
				GetLeaderboardFriends();
			}
		}

		private void GetLeaderboardGeneral()
		{
			// Hides the list and shows the loading object until OnGetLeaderboardGeneralTaskEnded
			// fills it.
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(false);
			_view.LoadingObject.SetActive(true);

			GetLeaderboardGeneralTask task = new GetLeaderboardGeneralTask(_leaderboardType);
			task.OnTaskEnded += OnGetLeaderboardGeneralTaskEnded;
			Singleton<TaskManager>.Instance.AddTask(task);
		}

		/// <summary>
		/// With no Facebook friends nothing is asked and the list stays hidden.
		/// </summary>
		private void GetLeaderboardFriends()
		{
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(false);
			// The friends board has no countdown, so the timer is hidden.
			_view.LeaderboardTimerGameObject.SetActive(false);

			List<string> facebookFriendIds = new List<string>();
			if (FacebookProxy.Instance.FriendData != null)
			{
				// Collects each friend's id; null FriendData leaves the list empty.
				for (int i = 0; i < FacebookProxy.Instance.FriendData.Friends.Count; i++)
				{
					facebookFriendIds.Add(FacebookProxy.Instance.FriendData.Friends[i].Id);
				}
			}

			if (facebookFriendIds.Count > 0)
			{
				_view.LoadingObject.SetActive(true);

				// Only Facebook ids are sent; the other two lists are empty.
				GetLeaderboardFriendTask task = new GetLeaderboardFriendTask(facebookFriendIds, new List<string>(), new List<string>());
				task.OnTaskEnded += OnGetLeaderboardFriendTaskEnded;
				Singleton<TaskManager>.Instance.AddTask(task);
			}
		}

		/// <summary>
		/// The player's own row takes the ranking from the response when the player is listed.
		/// </summary>
		private void SetLeaderboardSlots(FriendsInformationResponse friendsInformationResponse, bool showRankingsItems)
		{
			// Shows the list and hides the loading object before filling, for both boards.
			_view.SocialScroll.ItemsScroll.content.gameObject.SetActive(true);
			_view.LoadingObject.SetActive(false);

			// Rows are built from the Social_Slot prefab for the current board type;
			// showRankingsItems is true only for the general board.
			_view.SocialScroll.SetItemsSocialScroll(friendsInformationResponse.FriendsInformation, "main", "Assets/Game/Prefabs/Main/Social_Slot.prefab", gameObject, _leaderboardType, showRankingsItems);

			System.Guid userGuid = Singleton<BoardBehaviour>.Instance.User.UserGuid;
			// The player's row is found by matching UserGuid in the returned list and is hidden
			// when no entry matches.
			UserInfo playerInfo = friendsInformationResponse.FriendsInformation.Find(userInfo => userInfo.UserGuid == userGuid);
			_view.PlayerSocialView.gameObject.SetActive(playerInfo != null);
			if (playerInfo != null)
			{
				_view.PlayerSocialView.SetupView(playerInfo, friendsInformationResponse.Ranking, _leaderboardType, showRankingsItems);
			}
		}

		/// <summary>
		/// Lists the reward of each place of one board, as in the rewards popup.
		/// </summary>
		private void ShowInfoRewards(LeaderboardRewards.LeaderboardType leaderboardType, ScrollRect scroll)
		{
			_view.InfoRewardPanel.SetActive(true);
			_view.InfoRewardsXP.SetActive(leaderboardType == LeaderboardRewards.LeaderboardType.Exp);
			_view.InfoRewardsCoins.SetActive(leaderboardType == LeaderboardRewards.LeaderboardType.CoinsEarned);
			_view.InfoRewardsRelease.SetActive(leaderboardType == LeaderboardRewards.LeaderboardType.AnimalsReleased);

			ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			List<DailyRewardInfo> rewards = GetRewards(leaderboardType).Rewards;
			// The grid is resized to one child per reward before its children are read by index.
			Scene.ResizeGridItems(scroll.content.gameObject, rewards.Count);
			for (int i = 0; i < rewards.Count; i++)
			{
				DailyRewardInfoView rewardView = scroll.content.GetChild(i).GetComponent<DailyRewardInfoView>();
				// The quantity is passed only when the reward grants an archetype, otherwise 0,
				// together with the reward's currency.
				rewardView.SetupView(rewards[i].GetArchetype(0), rewards[i].IsArchetypeRewarded() ? rewards[i].Quantity : 0, rewards[i].GetCurrency(), archetypeDB);
			}
		}

		#endregion
	}
}
