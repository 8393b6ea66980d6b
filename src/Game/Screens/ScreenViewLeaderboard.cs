using UnityEngine;
using UnityEngine.UI;
using Game.Screens.Components;
using Framework.GUI;
using Framework.GUI.Controller;
using Game.Docs.Shared;

namespace Game.Screens
{
	/// <summary>
	/// Screen view leaderboard.
	/// </summary>
	public class ScreenViewLeaderboard : ScreenView
	{
		/// <summary>
		/// The exit button.
		/// </summary>
		[SerializeField] private ControlInput _exitButton;
		/// <summary>
		/// The claim rewards button control input.
		/// </summary>
		[SerializeField] private ControlInput _claimRewardsButtonControlInput;
		/// <summary>
		/// The loading object.
		/// </summary>
		[SerializeField] private GameObject _loadingObject;
		/// <summary>
		/// The claim rewards button.
		/// </summary>
		[SerializeField] Button _claimRewardsButton;
		/// <summary>
		/// The claim rewards can vas group.
		/// </summary>
		[SerializeField] CanvasGroup _claimRewardsCanvasGroup;
		/// <summary>
		/// The social scroll.
		/// </summary>
		[SerializeField] ScrollItemsSocialBehaviour _socialScroll;
		/// <summary>
		/// The tabs friend and general.
		/// </summary>
		[SerializeField] TabsFriendAndGeneralBehaviour _tabsFriendAndGeneral;
		/// <summary>
		/// The player social view.
		/// </summary>
		[SerializeField] ItemSocialView _playerSocialView;

		/// <summary>
		/// The exp toggle.
		/// </summary>
		[SerializeField] private Toggle _expToggle;
		/// <summary>
		/// The coin toggle.
		/// </summary>
		[SerializeField] private Toggle _coinToggle;
		/// <summary>
		/// The animals released toggle.
		/// </summary>
		[SerializeField] private Toggle _animalsReleasedToggle;

		/// <summary>
		/// The leaderboard timer.
		/// </summary>
		[SerializeField] Text _leaderboardTimer;
		/// <summary>
		/// The leaderboard timer game object.
		/// </summary>
		[SerializeField] GameObject _leaderboardTimerGameObject;

		#region Lock

		/// <summary>
		/// The info rewards XP button.
		/// </summary>
		[SerializeField] ControlInput _infoRewardsXPButton;
		/// <summary>
		/// The info rewards coins button.
		/// </summary>
		[SerializeField] ControlInput _infoRewardsCoinsButton;
		/// <summary>
		/// The info rewards release button.
		/// </summary>
		[SerializeField] ControlInput _infoRewardsReleaseButton;

		/// <summary>
		/// The close info popup.
		/// </summary>
		[SerializeField] ControlInput _closeInfoPopup;
		/// <summary>
		/// The info rewards panel.
		/// </summary>
		[SerializeField] GameObject _infoRewardsPanel;
		/// <summary>
		/// The info rewards XP.
		/// </summary>
		[SerializeField] GameObject _infoRewardsXP;
		/// <summary>
		/// The info rewards coins.
		/// </summary>
		[SerializeField] GameObject _infoRewardsCoins;
		/// <summary>
		/// The info rewards release.
		/// </summary>
		[SerializeField] GameObject _infoRewardsRelease;
		/// <summary>
		/// The lock rewards XP.
		/// </summary>
		[SerializeField] GameObject _lockRewardsXP;
		/// <summary>
		/// The lock rewards coins.
		/// </summary>
		[SerializeField] GameObject _lockRewardsCoins;
		/// <summary>
		/// The lock rewards animals release.
		/// </summary>
		[SerializeField] GameObject _lockRewardsAnimalsRelease;
		/// <summary>
		/// The lock button rewards XP.
		/// </summary>
		[SerializeField] ControlInput _lockButtonRewardsXP;
		/// <summary>
		/// The lock button rewards coins.
		/// </summary>
		[SerializeField] ControlInput _lockButtonRewardsCoins;
		/// <summary>
		/// The lock button rewards animals release.
		/// </summary>
		[SerializeField] ControlInput _lockButtonRewardsAnimalsRelease;

		#endregion

		#region Rewards ScrollRect

		/// <summary>
		/// The scroll XP.
		/// </summary>
		[SerializeField] ScrollRect _scrollXP;
		/// <summary>
		/// The scroll coins.
		/// </summary>
		[SerializeField] ScrollRect _scrollCoins;
		/// <summary>
		/// The scroll release.
		/// </summary>
		[SerializeField] ScrollRect _scrollRelease;

		#endregion

		/// <summary>
		/// The user guid text.
		/// </summary>
		[SerializeField] Text _userGuidText;

		/// <summary>
		/// Gets the exit button.
		/// </summary>
		/// <value>The exit button.</value>
		public ControlInput ExitButton {get{ return _exitButton; } }
		/// <summary>
		/// Gets the claim rewards button.
		/// </summary>
		/// <value>The claim rewards button.</value>
		public ControlInput ClaimRewardsButton {get{ return _claimRewardsButtonControlInput; } }
		/// <summary>
		/// Gets the loading object.
		/// </summary>
		/// <value>The loading object.</value>
		public GameObject LoadingObject { get { return _loadingObject; } }
		/// <summary>
		/// Gets the social scroll.
		/// </summary>
		/// <value>The social scroll.</value>
		public ScrollItemsSocialBehaviour SocialScroll {get{ return _socialScroll; } }
		/// <summary>
		/// Gets the tabs friend and general.
		/// </summary>
		/// <value>The tabs friend and general.</value>
		public TabsFriendAndGeneralBehaviour TabsFriendAndGeneral { get { return _tabsFriendAndGeneral; } }
		/// <summary>
		/// Gets the player social view.
		/// </summary>
		/// <value>The player social view.</value>
		public ItemSocialView PlayerSocialView { get { return _playerSocialView; } }

		/// <summary>
		/// Gets the exp toggle.
		/// </summary>
		/// <value>The exp toggle.</value>
		public Toggle ExpToggle { get { return _expToggle; } }
		/// <summary>
		/// Gets the coin toggle.
		/// </summary>
		/// <value>The coin toggle.</value>
		public Toggle CoinToggle { get { return _coinToggle; } }
		/// <summary>
		/// Gets the animals released toggle.
		/// </summary>
		/// <value>The animals released toggle.</value>
		public Toggle AnimalsReleasedToggle { get { return _animalsReleasedToggle; } }

		/// <summary>
		/// Activates the reward button.
		/// </summary>
		/// <param name="activate">If set to <c>true</c> activate.</param>
		public void ActivateRewardButton(bool activate)
		{
			// The claim button is never disabled here; only the canvas group alpha changes, full
			// opacity when active and 0.6 when not. Whether a tap still registers depends on the
			// ControlInput and Button, not on this method, so callers that need to block claiming
			// must do so elsewhere.
			if(activate) { _claimRewardsCanvasGroup.alpha = 1f;}
			else { _claimRewardsCanvasGroup.alpha = .6f; }
		}

		/// <summary>
		/// Sets the leaderboard lock.
		/// </summary>
		/// <param name="LeaderboardType">Leaderboard type.</param>
		/// <param name="isLocked">If set to <c>true</c> is locked.</param>
		public void SetLeaderboardLock(LeaderboardRewards.LeaderboardType LeaderboardType, bool isLocked)
		{
			// Each leaderboard type maps to its own toggle and its own lock overlay; a type
			// outside these three cases falls through the switch and changes nothing, with no
			// error.
			switch(LeaderboardType)
			{
			case LeaderboardRewards.LeaderboardType.Exp:
				// Disabling the Toggle component stops it from switching tabs while the lock
				// overlay is shown, but leaves the toggle's current isOn value as it was.
				_expToggle.enabled = !isLocked;
				// The target graphic is hidden only when locking; unlocking re-enables the toggle
				// but never turns this graphic back on, so a tab locked once stays without its
				// graphic until something else re-enables it.
				if(isLocked) {_expToggle.targetGraphic.enabled = false; }
				// The lock overlay follows isLocked both ways, so calling with false hides it
				// again.
				_lockRewardsXP.SetActive(isLocked);
				break;
			// Same rule as the experience tab: the coins toggle is disabled and its graphic hidden
			// only on lock, while the overlay tracks the flag in both directions.
			case LeaderboardRewards.LeaderboardType.CoinsEarned:
				_coinToggle.enabled = !isLocked;
				if(isLocked) {_coinToggle.targetGraphic.enabled = false; }
				_lockRewardsCoins.SetActive(isLocked);
				break;
			// Same rule for the animals released tab; the graphic is not restored on unlock here
			// either.
			case LeaderboardRewards.LeaderboardType.AnimalsReleased:
				_animalsReleasedToggle.enabled = !isLocked;
				if(isLocked) {_animalsReleasedToggle.targetGraphic.enabled = false; }
				_lockRewardsAnimalsRelease.SetActive(isLocked);
				break;
			}
		}

		/// <summary>
		/// Gets the leaderboard timer.
		/// </summary>
		/// <value>The leaderboard timer.</value>
		public Text LeaderboardTimer {get{ return _leaderboardTimer; } }
		/// <summary>
		/// Gets the user guid text.
		/// </summary>
		/// <value>The user guid text.</value>
		public Text UserGuidText {get{ return _userGuidText; } }

		/// <summary>
		/// Gets the leaderboard timer game object.
		/// </summary>
		/// <value>The leaderboard timer game object.</value>
		public GameObject LeaderboardTimerGameObject { get{ return _leaderboardTimerGameObject; } }

		/// <summary>
		/// Gets the info rewards XP button.
		/// </summary>
		/// <value>The info rewards XP button.</value>
		public ControlInput InfoRewardsXPButton { get{ return _infoRewardsXPButton; } }
		/// <summary>
		/// Gets the info rewards coins button.
		/// </summary>
		/// <value>The info rewards coins button.</value>
		public ControlInput InfoRewardsCoinsButton { get{ return _infoRewardsCoinsButton; } }
		/// <summary>
		/// Gets the info rewards release button.
		/// </summary>
		/// <value>The info rewards release button.</value>
		public ControlInput InfoRewardsReleaseButton { get{ return _infoRewardsReleaseButton; } }

		/// <summary>
		/// Gets the lock button rewards XP.
		/// </summary>
		/// <value>The lock button rewards XP.</value>
		public ControlInput LockButtonRewardsXP {get{ return _lockButtonRewardsXP; } }
		/// <summary>
		/// Gets the lock button rewards coins.
		/// </summary>
		/// <value>The lock button rewards coins.</value>
		public ControlInput LockButtonRewardsCoins {get{ return _lockButtonRewardsCoins; } }
		/// <summary>
		/// Gets the lock button rewards animals release.
		/// </summary>
		/// <value>The lock button rewards animals release.</value>
		public ControlInput LockButtonRewardsAnimalsRelease {get{ return _lockButtonRewardsAnimalsRelease; } }

		/// <summary>
		/// Gets the close info popup.
		/// </summary>
		/// <value>The close info popup.</value>
		public ControlInput CloseInfoPopup { get{ return _closeInfoPopup; } }
		/// <summary>
		/// Gets the info reward panel.
		/// </summary>
		/// <value>The info reward panel.</value>
		public GameObject InfoRewardPanel { get{ return _infoRewardsPanel; } }
		/// <summary>
		/// Gets the info rewards XP.
		/// </summary>
		/// <value>The info rewards XP.</value>
		public GameObject InfoRewardsXP { get{ return _infoRewardsXP; } }
		/// <summary>
		/// Gets the info rewards coins.
		/// </summary>
		/// <value>The info rewards coins.</value>
		public GameObject InfoRewardsCoins { get{ return _infoRewardsCoins; } }
		/// <summary>
		/// Gets the info rewards release.
		/// </summary>
		/// <value>The info rewards release.</value>
		public GameObject InfoRewardsRelease { get{ return _infoRewardsRelease; } }

		/// <summary>
		/// Gets the scroll XP.
		/// </summary>
		/// <value>The scroll XP.</value>
		public ScrollRect ScrollXP { get{ return _scrollXP; } }
		/// <summary>
		/// Gets the scroll coins.
		/// </summary>
		/// <value>The scroll coins.</value>
		public ScrollRect ScrollCoins { get{ return _scrollCoins; } }
		/// <summary>
		/// Gets the scroll release.
		/// </summary>
		/// <value>The scroll release.</value>
		public ScrollRect ScrollRelease { get{ return _scrollRelease; } }
	}
}
