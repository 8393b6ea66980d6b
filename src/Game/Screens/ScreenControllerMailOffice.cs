/*
 * Shows two mailbox offers, one priced in coins and one in premium coins, each with a countdown to
 * its next free box, and runs their purchase. Update redraws the countdowns from GameUser dates
 * every frame and sets a per-box flag once a date has passed. A click either plays a rewarded ad
 * for a free coin box or starts a BuyMailBoxTask after a balance check; either way it locks the
 * controls behind a loading overlay. When the task ends, a successful result updates the user
 * state, timers and inventory and pushes the reward popup, and the controls are re-enabled in
 * every case.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Network;
using Framework.Strings;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Tasks;
using UnityEngine;

namespace Game.Screens
{
	public class ScreenControllerMailOffice : ScreenController
	{

		#region MEMBERS
		
		private ScreenViewMailOffice _view;
		/// <summary>
		/// Set by Update once the free date has passed, so the ready labels are written once rather
		/// than every frame. It is cleared on activation and after a successful coin-box purchase,
		/// and the click handler reads it to choose the ad path.
		/// </summary>
		private bool bFreemiumFree = false;
		/// <summary>
		/// Plays the same role for the premium box. While set, the premium click buys at cost 0
		/// whatever the balance.
		/// </summary>
		private bool bPremiumFree = false;
		/// <summary>
		/// Type of the last purchase sent. When the task ends, it decides which free-box date is
		/// overwritten with the result's timer.
		/// </summary>
		private eMailBoxType _lastType;
		private int _lastCost;
		
		#endregion
		
		#region PROPERTIES

		public override string SceneName { get { return Scenes.Scr_MailOffice.ToString(); } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.Default; } }
		public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }
		public static ScreenControllerMailOffice Controller { get { return ScreenManager.Instance.GetScreen<ScreenControllerMailOffice>(); } }
		public static ScreenControllerMailOffice[] Controllers { get { return ScreenManager.Instance.GetScreens<ScreenControllerMailOffice>(); } }

		public override void Update()
		{
			if (_view == null)
				return;

			GameUser user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
			ZooMailOfficeDocument mailMaster = DocumentService.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

			// Once the game clock reaches the free date, the labels switch to the ready state and
			// the video icon replaces the coin icon, only on the frame the flag turns on.
			if (TimeSpanGame.Now() >= user.NextFreeFreemiumBoxDate)
			{
				if (!bFreemiumFree)
				{
					bFreemiumFree = true;
					_view.FreemiumTimer.text = LocalizeManager.Instance.GetText("_READY");
					_view.FreemiumText.text = LocalizeManager.Instance.GetText("_SHOW_VIDEO");

					_view.ShowFreemiumImage(false);
					_view.ShowFreemiumVideoImage(true);
					_view.ShowFreemiumFreeOnText(false);
				}
			}
			else
			{
				// In the countdown branch, the cost and remaining time are rewritten every frame.
				// For example, a free date 90 seconds ahead gives a TimeSpan whose TotalSeconds,
				// 90, is passed as 90.0f to GetTimeFormat.
				System.TimeSpan time = user.NextFreeFreemiumBoxDate - TimeSpanGame.Now();
				_view.FreemiumText.text = mailMaster.FreemiumCost.GetCurrencyFormat('M');
				_view.FreemiumTimer.text = LocalizeManager.Instance.GetTimeFormat((float)time.TotalSeconds, false);

				_view.ShowFreemiumImage(true);
				_view.ShowFreemiumVideoImage(false);
				_view.ShowFreemiumFreeOnText(true);
			}

			// The premium box swaps only its texts and its free-on label; unlike the coin box it
			// has no image toggles.
			if (TimeSpanGame.Now() >= user.NextFreePremiumBoxDate)
			{
				if (!bPremiumFree)
				{
					bPremiumFree = true;

					_view.PremiumTimer.text = LocalizeManager.Instance.GetText("_READY");
					_view.PremiumText.text = LocalizeManager.Instance.GetText("_FREE");
					_view.ShowPremiumFreeOnText(false);
				}
			}
			else
			{
				System.TimeSpan time = user.NextFreePremiumBoxDate - TimeSpanGame.Now();
				_view.PremiumText.text = mailMaster.PremiumCost.GetCurrencyFormat('M');
				_view.PremiumTimer.text = LocalizeManager.Instance.GetTimeFormat((float)time.TotalSeconds, false);
				_view.ShowPremiumFreeOnText(true);
			}

			base.Update();
		}
		
		#endregion
		
		#region SCREEN FUNCTIONS
		
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewMailOffice;
		}
		
		/// <summary>
		/// Handlers are removed before being added, so gaining focus more than once keeps a single
		/// subscription per button.
		/// </summary>
		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);
			
			if (bEnable)
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;

				_view.FreemiumBuyButton.OnInputClickEvent -= OnFreemiumBuyButtonClickCallback;
				_view.FreemiumBuyButton.OnInputClickEvent += OnFreemiumBuyButtonClickCallback;

				_view.PremiumBuyButton.OnInputClickEvent -= OnPremiumBuyButtonClickCallback;
				_view.PremiumBuyButton.OnInputClickEvent += OnPremiumBuyButtonClickCallback;
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.FreemiumBuyButton.OnInputClickEvent -= OnFreemiumBuyButtonClickCallback;
				_view.PremiumBuyButton.OnInputClickEvent -= OnPremiumBuyButtonClickCallback;
			}
		}
		
		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// Clearing both flags makes the next Update redraw the ready state instead of skipping
			// it because of a flag left from an earlier showing.
			bFreemiumFree = false;
			bPremiumFree = false;

			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(true);
		}
		
		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();

			// Hides the overlay in case the screen closes while a purchase or ad is still pending.
			ScreenControllerServerLoading.Hide();
		}
		
		#endregion
		
		#region PRIVATE


		private void OnCloseButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
				return;

			ScreenManager.Instance.CloseScreen(ScreenChannels.MENUS);
		}

		private void OnFreemiumBuyButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// A free coin box is paid for by watching a rewarded ad. The controls stay disabled
			// until OnAdsFinishedCallback or the task end re-enables them.
			if (bFreemiumFree)
			{
				ScreenControllerServerLoading.Show();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(false);

				GameAds.Show(GameAds.Zone.Rewarded, OnAdsFinishedCallback);
			}
			else
			{
				GameUser user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
				ZooMailOfficeDocument mail = DocumentService.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

				// A cost equal to the balance is allowed; a lower balance opens the no-resources
				// screen for coins.
				if (mail.FreemiumCost <= user.Coins)
				{
					int cost = mail.FreemiumCost;
					_lastType = eMailBoxType.Freemium;
					_lastCost = cost;

					BuyMailBoxTask buyMailTask = new BuyMailBoxTask(eMailBoxType.Freemium, cost, false);
					buyMailTask.OnTaskEnded += OnBuyMailBoxOnTaskEnded;
					TaskManager.Instance.AddTask(buyMailTask);

					ScreenControllerServerLoading.Show();

					_view.RecomputeRegisteredControlInputs();
					_view.SetControlsInputActive(false);
				}
				else
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
			}
		}

		/// <summary>
		/// A finished ad starts the purchase at cost 0 and leaves the overlay up until the task
		/// ends. An unfinished ad only removes the overlay and unlocks the input.
		/// </summary>
		private void OnAdsFinishedCallback(bool finished)
		{
			if (finished)
			{
				_lastType = eMailBoxType.Freemium;
				_lastCost = 0;

				BuyMailBoxTask buyMailTask = new BuyMailBoxTask(eMailBoxType.Freemium, 0, false);
				buyMailTask.OnTaskEnded += OnBuyMailBoxOnTaskEnded;
				TaskManager.Instance.AddTask(buyMailTask);
			}
			else
			{
				ScreenControllerServerLoading.Hide();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(true);
			}
		}

		private void OnPremiumBuyButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			GameUser user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
			ZooMailOfficeDocument mail = DocumentService.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

			// The free flag bypasses the balance check. For example, with PremiumCost 50, 20
			// premium coins and the flag set, the task is sent with cost 0; without the flag, the
			// no-resources screen opens instead.
			if (mail.PremiumCost <= user.PremiumCoins || bPremiumFree)
			{
				int cost = mail.PremiumCost;
				if (bPremiumFree)
					cost = 0;

				_lastType = eMailBoxType.Premium;
				_lastCost = cost;

				BuyMailBoxTask buyMailTask = new BuyMailBoxTask(eMailBoxType.Premium, cost, false);
				buyMailTask.OnTaskEnded += OnBuyMailBoxOnTaskEnded;
				TaskManager.Instance.AddTask(buyMailTask);

				ScreenControllerServerLoading.Show();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(false);
			}
			else
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
		}

		/// <summary>
		/// Only a BuyMailBoxTaskResult with IsOK applies changes: the server state, the free-box
		/// date chosen by _lastType, the rewarded animal or building, and a reward popup whose type
		/// comes from the result itself. Any other result applies nothing and shows no message, and
		/// the overlay and input lock are undone either way.
		/// </summary>
		private void OnBuyMailBoxOnTaskEnded(TaskResult result)
		{
			BuyMailBoxTaskResult buyMailResult = result as BuyMailBoxTaskResult;

			if (buyMailResult != null && buyMailResult.IsOK)
			{
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(buyMailResult.NewServerUserState);

				GameUser user = DocumentService.Instance.GetDocument<GameUser>("GameUser");

				if (_lastType == eMailBoxType.Freemium)
				{
					user.NextFreeFreemiumBoxDate = buyMailResult.NewTimer;
					bFreemiumFree = false;
				}
				else if (_lastType == eMailBoxType.Premium)
				{
					user.NextFreePremiumBoxDate = buyMailResult.NewTimer;
					bPremiumFree = false;
				}

				if (buyMailResult.reward.AnimalRewarded != null)
				{
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(buyMailResult.reward.AnimalRewarded);
				}
				if(buyMailResult.reward.BuildingRewarded != null)
				{
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(buyMailResult.reward.BuildingRewarded);
				}

				// The reward screen is loaded if needed and given the prize before ShowScreen
				// pushes it on the popup channel with an alpha transition.
				ScreenControllerZooReward zooReward = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerZooReward>();
				zooReward.Prize = buyMailResult.reward;

				if (buyMailResult.type == eMailBoxType.Freemium)
				{
					zooReward.TypeReward = ScreenControllerZooReward.RewardType.Freemium;
				}
				else if (buyMailResult.type == eMailBoxType.Premium)
				{
					zooReward.TypeReward = ScreenControllerZooReward.RewardType.Premium;
				}

				ScreenManager.Instance.ShowScreen(zooReward, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
			}

			ScreenControllerServerLoading.Hide();
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(true);
		}
		
		#endregion
	}
}
