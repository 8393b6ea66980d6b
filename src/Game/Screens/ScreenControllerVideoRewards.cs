/*
 * Runs the popup where the player watches rewarded video ads for currency, and fills it with
 * stars, locks and a progress bar. The daily ad counters live in the shared dailyAdsData. On
 * activation, the screen resets the watched date when no ads are counted and then builds the view.
 * A video click disables input and waits for the ad callback. That callback asks for the reward
 * through BuyResourcesTask and closes the popup, and only a successful task increments and saves
 * the counter.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Tasks;

namespace Game.Screens
{
	public class ScreenControllerVideoRewards : ScreenController
	{	
		private ScreenViewVideoRewards _view;
		/// <summary>
		/// Set while an ad is playing, so repeated clicks cannot start a second one.
		/// </summary>
		private bool _watchingVideo;

		//---------------------------------------------------------
		// Instantiation / Dispose
		//---------------------------------------------------------
		public ScreenControllerVideoRewards() : base()
		{
		}

		//---------------------------------------------------------
		// Public Methods
		//---------------------------------------------------------
		public override string SceneName
		{
			get { return "Scr_VideoRewards"; }
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get
			{
				return ScreenManager.PersistenceHint.Default;
			}
		}

		public override string AudioName 
		{
			get { return "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav"; }
		}

		public override bool AudioOverrides 
		{ 
			get { return false; }
		}

		public override string WorldCameraName { get { return string.Empty; } }

		public static ScreenControllerVideoRewards Controller
		{
			// Only gets the screen from the ScreenManager and does not load it.
			get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerVideoRewards>(); }
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();
			_view = View as ScreenViewVideoRewards;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				_view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnExitButtonClickCallback;

				_view.VideoButton.OnInputClickEvent -= OnVideoButtonClickCallback;
				_view.VideoButton.OnInputClickEvent += OnVideoButtonClickCallback;

			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.VideoButton.OnInputClickEvent -= OnVideoButtonClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// The board camera stays blocked while the popup is open, and OnScreenDeactivate sets
			// it back to Normal.
			Singleton<BoardBehaviour>.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Block);

			DailyAdsData ads = Singleton<BoardBehaviour>.Instance.dailyAdsData;

			ads.CanShowAds();

			// With no ads counted, the stored date is cleared, so the next successful reward
			// stamps a new DateWatched.
			if (ads.AdsWatched == 0)
			{
				if(ads.DateWatched.HasValue)
					ads.DateWatched = null;
			}
			
			SetupScreen();
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();

			Singleton<BoardBehaviour>.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);
		}

		public override void Update()
		{
			base.Update();
		}

		//---------------------------------------------------------
		// Public Methods
		//---------------------------------------------------------
		public void CloseScreen()
		{
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
		}


		//---------------------------------------------------------
		// Private Methods
		//---------------------------------------------------------
		private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
		}

		private void OnVideoButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			DailyAdsData ads = Singleton<BoardBehaviour>.Instance.dailyAdsData;

			// A new ad starts only when none is playing and the day's watch limit has not been
			// reached.
			if (!_watchingVideo && ads.AdsWatched < ads.MaxVideosToWatch)
			{
				_watchingVideo = true;

				ScreenControllerServerLoading.Show();

				_view.RecomputeRegisteredControlInputs();
				// Input is disabled until OnVideoButtonFinishedCallback turns it back on in both
				// of its branches.
				_view.SetControlsInputActive(false);

				GameAds.Show(GameAds.Zone.Rewarded, OnVideoButtonFinishedCallback);
			}
		}

		/// <summary>
		/// Video watched callback
		/// When the video is watched, the user will win a star and a reward.
		/// </summary>
		/// <param name="finished">True if finished</param>
		private void OnVideoButtonFinishedCallback(bool finished)
		{
			// The flag is cleared first, so a later click can start another ad whatever the
			// outcome.
			_watchingVideo = false;

			if (finished)
			{
				ScreenControllerServerLoading.Hide();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(true);

				DailyAdsData ads = Singleton<BoardBehaviour>.Instance.dailyAdsData;

				Currency reward = ads.GetReward();

				if(reward != null)
				{
					BuyResourcesTask adsResource = new BuyResourcesTask(reward);
					// The counter, the first-watch date and the saved prefs change only when the
					// purchase task succeeds, which is after the popup has already closed below.
					adsResource.OnTaskEnded += (TaskResult result) => { 
						if(result.IsOK){
							ads.AdsWatched++;
							if(!ads.DateWatched.HasValue)
								ads.DateWatched = System.DateTime.Now;
							ads.SaveToPlayerPrefs();
						}
					};
					Singleton<TaskManager>.Instance.AddTask(adsResource);
				}
				else
				{
					//Update the daily views and stars earned.
					UpdateCompletionStarsState();
				}
			}
			else
			{
				ScreenControllerServerLoading.Hide();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(true);
			}

			// The popup closes in every case, without waiting for the reward task.
			CloseScreen();
		}

		private void SetupScreen()
		{
			_view.VideoRewardsText.text = Singleton<LocalizeManager>.Instance.GetText("_VIDEO_REWARDS_DESCRIPTION");

			UpdateCompletionStarsState();

			DailyAdsData ads = Singleton<BoardBehaviour>.Instance.dailyAdsData;

			// The reward preview is for the next ad, indexed by the current watch count.
			Currency reward = ads.GetReward(ads.AdsWatched);
			// Coins are shown when above zero, otherwise premium coins; the preview is hidden when
			// the amount is 0.
			int rewardQuantity = (int)(reward.Coins > 0 ? reward.Coins : reward.PremiumCoins);

			_view.NextReward.gameObject.SetActive(rewardQuantity > 0);
			_view.NextReward.SetupView(reward.DefaultCurrencyType, rewardQuantity);
		}

		/// <summary>
		/// Updates the number of stars current view.
		/// </summary>
		private void UpdateCompletionStarsState()
		{
			GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			// Without a GameUser document, the stars, button and bar are left as they are.
			if(gameUser == null)
				return;

			DailyAdsData ads = Singleton<BoardBehaviour>.Instance.dailyAdsData;

			// These loops assume k_maxAds (10) slots and AdsWatched <= MaxVideosToWatch <= k_maxAds.
			for (int i = 0; i < ads.AdsWatched; i++)
			{
				_view.StarsOff[i].SetActive(false);
				_view.StarsOn[i].SetActive(true);
				_view.LockObjects[i].SetActive(false);
			}

			for (int i = ads.AdsWatched; i < ads.MaxVideosToWatch; i++)
			{
				_view.StarsOff[i].SetActive(true);
				_view.StarsOn[i].SetActive(false);
				_view.LockObjects[i].SetActive(false);
			}

			for (int i = ads.MaxVideosToWatch; i < DailyAdsData.k_maxAds; i++)
			{
				_view.LockObjects[i].SetActive(true);
				_view.StarsOff[i].SetActive(true);
				_view.StarsOn[i].SetActive(false);
			}

			if (ads.AdsWatched >= ads.MaxVideosToWatch)
			{
				// Once the limit is reached, the video button is hidden.
				_view.VideoButton.gameObject.SetActive(false);

				// Below k_maxAds, more slots remain to be unlocked at UnlockLevel, so that level is
				// shown in the text.
				if(ads.MaxVideosToWatch < DailyAdsData.k_maxAds)
					_view.VideoRewardsText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_VIDEO_REWARDS_ALL_VIEWED_LEVEL"),ads.UnlockLevel);
				else
					_view.VideoRewardsText.text = Singleton<LocalizeManager>.Instance.GetText("_VIDEO_REWARDS_ALL_VIEWED");
			}

			float percent = 0f;
			// With none watched the bar is hidden rather than drawn at zero width.
			if(ads.AdsWatched != 0)
			{
				// The bar width is a fraction of k_maxAds (10), for example 3 watched sets anchorMax.x to
				// 0.3.
				percent = (ads.AdsWatched / (float)DailyAdsData.k_maxAds); // Max Value on 10 Video achievement.
				_view.ProgressBar.gameObject.SetActive(true);
				_view.ProgressBar.rectTransform.anchorMax = new Vector2(percent,1f);
			}
			else
			{
				percent = 0f; 
				_view.ProgressBar.gameObject.SetActive(false);
			}
		}
	}
}
