/*
 * Leaderboard rewards popup: a caller hands over a reward list with SetRewards, and when the
 * screen activates SetUpScreen fills one slot per leaderboard type from that list. SetRewards must
 * therefore run before activation, and loading must precede activation and focus, since both read
 * the view cached in OnScreenLoaded. Focus changes attach or detach the claim and share button
 * handlers. Claim closes the popup channel, and share either opens a share dialog or starts a
 * login first.
 */
using Game.Docs.Shared;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Social;
using Framework.Utils.Patterns;

namespace Game.Screens
{
	public class ScreenControllerLeaderboardRewardsPopUp : ScreenController
	{
		private ScreenViewLeaderboardRewardsPopUp _view;
		/// <summary>
		/// Holds the caller's list reference rather than a copy, so changes the caller makes before
		/// activation are seen here.
		/// </summary>
		private List<DailyRewardInfo> rewards;

		public ScreenControllerLeaderboardRewardsPopUp() {}

		#region ScreenManager overrides
		public override string SceneName
		{
			get {return "Scr_LeaderboardRewardsPopUp";}
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get { return ScreenManager.PersistenceHint.UnloadAlways;  }
		}

		public override string AudioName
		{
			get { return string.Empty;}
		}

		public override bool AudioOverrides
		{
			get { return true; }
		}

		public override string WorldCameraName
		{
			get { return string.Empty; }
		}
		#endregion

		public static ScreenControllerLeaderboardRewardsPopUp Controller
		{
			// Resolves the live instance through ScreenManager each time instead of keeping a
			// static field.
			get { return ScreenManager.Instance.GetScreen<ScreenControllerLeaderboardRewardsPopUp>(); }
		}

		public void SetRewards(List<DailyRewardInfo> Rewards)
		{
			rewards = Rewards;
		}

		#region Screen management override
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewLeaderboardRewardsPopUp;
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			SetUpScreen();
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				// Removing before adding leaves exactly one subscription even when focus is gained
				// twice in a row.
				_view.ButtonClaim.OnInputClickEvent -= OnButtonClaimClickCallback;
				_view.ButtonClaim.OnInputClickEvent += OnButtonClaimClickCallback;

				_view.ButtonShare.OnInputClickEvent -= OnButtonShareClickCallback;
				_view.ButtonShare.OnInputClickEvent += OnButtonShareClickCallback;
			}
			else
			{
				_view.ButtonClaim.OnInputClickEvent -= OnButtonClaimClickCallback;

				_view.ButtonShare.OnInputClickEvent -= OnButtonShareClickCallback;
			}
		}
		#endregion

		private void SetUpScreen()
		{
			ArchetypeDatabase _archetypeDB = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

			// Every slot starts hidden, so a leaderboard type missing from the list stays hidden;
			// if two entries share a type, the later one overwrites the slot.
			_view.ExpReward.GameObject.SetActive(false);
			_view.CoinsGeneratedReward.GameObject.SetActive(false);
			_view.AnimalsReleasedReward.GameObject.SetActive(false);

			for (int i = 0; i < rewards.Count; i++) 
			{
				string arch = rewards [i].GetArchetype(0);
				// When the archetype is not rewarded the slot still shows, but with quantity 0.
				bool isRewarded = rewards [i].IsArchetypeRewarded();
				if(rewards[i].LeaderboardType == LeaderboardRewards.LeaderboardType.Exp)
				{
					_view.ExpReward.GameObject.SetActive(true);	
					_view.ExpReward.SetupView(arch,isRewarded ? rewards[i].Quantity : 0,rewards[i].GetCurrency(),_archetypeDB);
					// Day is shown as the ranking position, e.g. Day 3 gives "3º".
					_view.ExpRewardPosition.text = rewards[i].Day + "º";
				}
				else if(rewards[i].LeaderboardType == LeaderboardRewards.LeaderboardType.AnimalsReleased)
				{
					_view.AnimalsReleasedReward.GameObject.SetActive(true);	
					_view.AnimalsReleasedReward.SetupView(arch,isRewarded ? rewards[i].Quantity : 0,rewards[i].GetCurrency(),_archetypeDB);
					_view.AnimalsReleasedPosition.text = rewards[i].Day + "º";
				}
				else
				{
					_view.CoinsGeneratedReward.GameObject.SetActive(true);	
					_view.CoinsGeneratedReward.SetupView(arch,isRewarded ? rewards[i].Quantity : 0,rewards[i].GetCurrency(),_archetypeDB);
					_view.CoinsGeneratedPosition.text = rewards[i].Day + "º";
				}
			}
		}

		private void OnButtonShareClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Logged in: share and record mission progress. Not logged in: only log in, so the
			// player must press share again after logging in.
			if (FacebookProxy.Instance != null && FacebookProxy.Instance.IsLoggedIn)
			{
				FacebookProxy.Instance.LaunchShareDialog(new FacebookShareParameters(LocalizeManager.Instance.GetText("_HEADER_SHARE_LEADERBOARDS") , LocalizeManager.Instance.GetText("_SHARE_TEXT_LEADERBOARDS"), "http://link.example/leaderboards", "https://cdn.example/Zoo/Facebook/Images/share_animal.jpg"), null, null);

				BoardBehaviour.Instance.MissionManager.SocialShareProgress();
			}
			else if (FacebookProxy.Instance != null)
			{
				FacebookProxy.Instance.LaunchLogin(OnFacebookLoginEvent);
			}
		}

		private void OnFacebookLoginEvent(bool success, string error)
		{
			if (success)
			{
				// A successful login counts toward the account-linking mission; a failed one does
				// nothing.
				BoardBehaviour.Instance.MissionManager.SocialLinkAccount();
			}
		}

		private void OnButtonClaimClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Clicks during a screen transition or load are ignored, so no close is requested
			// mid-transition.
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
			
			ScreenManager.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null, 0f);
		}
	}
}
