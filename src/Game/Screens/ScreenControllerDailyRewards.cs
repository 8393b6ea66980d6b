/*
 * Drives the daily-rewards screen: Show stores the rewarded day and month and the DailyRewards
 * document on the controller, then displays it on the daily-rewards channel. On gaining focus,
 * thirty reward cards are rebuilt in the view's grid. The card for the stored day is also copied
 * into a separate today slot, and LateUpdate keeps that slot over its grid cell. Claim and exit
 * clicks do nothing until a two-second coroutine unlocks input, and both close the channel and
 * raise OnCloseWindow. A claimed random-animal reward starts a premium mailbox purchase whose
 * result opens the zoo reward popup, while coin or food days offer an ad that grants that day's
 * currency.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework.Utils.Tasks;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Containers;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Tasks;
using UnityEngine.EventSystems;

namespace Game.Screens
{
	/// <summary>
	/// Shows the daily rewards of the month
	/// </summary>
	public class ScreenControllerDailyRewards : ScreenController {

		/// <summary>
		/// Raised by both the claim and exit handlers, right after the daily-rewards channel is
		/// closed.
		/// </summary>
		public event Action OnCloseWindow;

		#region properties
		public override string SceneName 
		{
			get { return "Scr_DailyRewards"; }
		}

		public override ScreenManager.PersistenceHint Persistence 
		{
			get { return ScreenManager.PersistenceHint.UnloadAlways; }
		}

		public override string AudioName
		{
			get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; }
		}

		public override bool AudioOverrides
		{
			get { return true; }
		}

		public override string WorldCameraName
		{
			get { return string.Empty; }
		}

		public static new ScreenControllerDailyRewards Controller
		{
			get { return ScreenManager.Instance.GetScreen<ScreenControllerDailyRewards>(); }
		}
		#endregion
		
		#region static methos
		/// <summary>
		/// The fields are assigned before ShowScreen is called, since OnFocus reads them when it
		/// builds the cards.
		/// </summary>
		public static void Show(int dailyRewardDayRewarded, int dailyRewardMonthRewarded)
		{
			DailyRewards rewards = DocumentService.Instance.GetDocument<DailyRewards>("DailyRewards");		
			ScreenControllerDailyRewards daily = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerDailyRewards>();	
			daily._day = dailyRewardDayRewarded;
			daily._month = dailyRewardMonthRewarded;
			daily._rewards = rewards;
			ScreenManager.Instance.ShowScreen(daily, new ScreenManager.ShowParameters(ScreenChannels.DAILYREWARDS));
		}
		#endregion

		#region fields
		private ScreenViewDailyRewards _view;
		private int _month;
		private int _day;
		private DailyRewards _rewards;
		/// <summary>
		/// Grid cell of the rewarded day, or null when _day is outside 1 to 30. In that case
		/// LateUpdate leaves TodaySlot where it is.
		/// </summary>
		private GameObject _todayInScroll;
		private List<GameObject> _cells = new List<GameObject>();
		/// <summary>
		/// Stays false from load until an outgoing transition ends while a board exists; while it
		/// is false, Update forces the camera into Block.
		/// </summary>
		private bool _bClosed;
		/// <summary>
		/// Starts true and is cleared two seconds after focus by unlockInput, so early clicks on
		/// claim or exit are ignored.
		/// </summary>
		private bool _inputLocked = true;
		/// <summary>
		/// Set only by SetupCard for a rewarded day with no coins or food; it decides whether
		/// claiming starts the mailbox purchase.
		/// </summary>
		private bool _animalGifted;
		#endregion
		
		#region ScreenController implementation
		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewDailyRewards;
			_bClosed = false;

		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				// Thirty cards are built whatever the month's length, and index i stands for day i
				// + 1, so only the thirtieth card is flagged as the last day.
				int nCells = 30;
				_todayInScroll = null;
				// Cards from an earlier focus are detached before Destroy, because Unity destroys
				// objects at the end of the frame and the grid would otherwise still lay them out.
				foreach (GameObject cell in _cells)
				{
					if (cell != null)
					{
						cell.transform.SetParent(null, false);
						GameObject.Destroy(cell);
					}
				}
				_cells.Clear();
				for (int i = 0; i < nCells; i++)
				{
					bool isLastDayOfMonth = nCells == i + 1;
					bool isDayRewarded = (i + 1)  == _day;

					GameObject obj = null;
					obj = GameObjectManager.Instance.Instantiate(this.gameObject, "main", "Assets/Game/Prefabs/Main/Slot_RewardGeneric.prefab");
					obj.transform.SetParent(_view.Grid.transform, false);
					_cells.Add(obj);

					SetupCard(obj, i, isLastDayOfMonth);

					if (isDayRewarded)
					{
						_todayInScroll = obj;
					
						// SetupCard runs twice for the rewarded day, once for the grid cell and
						// once for the today slot; both calls set the video button the same way.
						SetupCard(_view.TodaySlot, i, isLastDayOfMonth);
					}
				}	

				// Removing before adding keeps exactly one subscription per handler, however often
				// focus is regained.
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClick;
				_view.ExitButton.OnInputClickEvent += OnExitButtonClick;
				
				_view.ClaimButton.OnInputClickEvent -= OnClaimButtonClick;
				_view.ClaimButton.OnInputClickEvent += OnClaimButtonClick;

				TaskManager.Instance.StartCoroutine(unlockInput());

				// Cell size follows the aspect of the first camera found: 16:9 (about 1.78) gives
				// 200, 3:2 (1.5) gives 180, and 4:3 (about 1.33) gives 155.
				Camera cam = GameObject.FindObjectOfType<Camera>();

				//modify the grid cell size if the aspect is bigger
				if(cam.aspect >= 1.7f)
					_view.Grid.cellSize = new Vector2(200f, 200f);
				else if(cam.aspect >= 1.5f)
					_view.Grid.cellSize = new Vector2(180f, 180f);
				else
					_view.Grid.cellSize = new Vector2(155f, 155f);

			}
			else
			{
				_view.ClaimButton.OnInputClickEvent -= OnClaimButtonClick;
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClick;
			}
		}

		/// <summary>
		/// Started on the TaskManager rather than on this screen, and flips _inputLocked after a
		/// two-second wait.
		/// </summary>
		private IEnumerator unlockInput()
		{
			yield return new WaitForSeconds(2.0f);

			_inputLocked = false;
		}
		
		public override void OnTransitionEnd(bool isTransitionIn)
		{
			base.OnTransitionEnd(isTransitionIn);
			
			// The camera goes back to Normal only when a board exists, and _bClosed is set at the
			// same point, which ends the per-frame Block in Update.
			if (!isTransitionIn)
			{
				if (BoardBehaviour.Instance != null)
				{
					_bClosed = true;
					BoardBehaviour.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);
				}
			}
		}
		
		/// <summary>
		/// Reapplies Block every frame, so any other camera state set while the screen is open is
		/// overridden until _bClosed is set.
		/// </summary>
		public override void Update() 
		{
			if (BoardBehaviour.Instance != null &&
				BoardBehaviour.Instance.CameraBehaviour != null &&
				_bClosed == false)
			{
				BoardBehaviour.Instance.CameraBehaviour.SetState(ZooCameraBehaviour.State.Block);
			}
			
			base.Update();
		}
		#endregion

		/// <summary>
		/// Runs after the grid has placed its cells, so the today slot is put over the current
		/// position of its cell.
		/// </summary>
		void LateUpdate()
		{
			if (_todayInScroll != null && _view != null) 
			{
				_view.TodaySlot.transform.position = _todayInScroll.transform.position;
			}
		}
		
		// Handles the window close events
		private void OnClaimButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			if(!_inputLocked)
			{
				Singleton<ScreenManager>.Instance.CloseAllScreens(ScreenChannels.DAILYREWARDS);
				if(OnCloseWindow!=null)
					OnCloseWindow();
				
				// The loading screen shown here stays up until OnBuyMailBoxOnTaskEnded hides it.
				if(_animalGifted)
				{
					BuyMailBoxTask task = new BuyMailBoxTask(eMailBoxType.Premium, 0, true);
					task.OnTaskEnded+= OnBuyMailBoxOnTaskEnded;
					TaskManager.Instance.AddTask(task);
					ScreenControllerServerLoading.Show();
				}
			}
		}

		private void OnVideoButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(false);
			ScreenControllerServerLoading.Show();
			GameAds.Show(GameAds.Zone.Rewarded, OnAdsFinishedCallback);
		}

		private void OnAdsFinishedCallback(bool finished)
		{
			if(finished)
			{
				ScreenControllerServerLoading.Hide();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(true);
				_view.VideoButton.gameObject.SetActive(false);
				Currency currency = new Currency();

				// A _day of 0 or less is clamped to the first entry; for example, day 5 reads
				// Rewards[4]. Only positive amounts are copied, and the other Currency fields keep
				// their defaults.
				int index = Mathf.Max(0, _day - 1);
				if(_rewards.Rewards[index].RewardCoins > 0)
					currency.Coins = _rewards.Rewards[index].RewardCoins;

				if(_rewards.Rewards[index].RewardPremiumCoins > 0)
					currency.PremiumCoins = _rewards.Rewards[index].RewardPremiumCoins;

				if(_rewards.Rewards[index].RewardFood > 0)
					currency.Food = _rewards.Rewards[index].RewardFood;

				BuyResourcesTask task = new BuyResourcesTask(currency, 0);
				task.OnTaskEnded += delegate(TaskResult result) {
					BuyResourcesTaskResult taskResult = result as BuyResourcesTaskResult;
					if (taskResult != null && taskResult.IsOK)
					{
					}
				};

				TaskManager.Instance.AddTask(task);
			}
            else
            {
				// When the ad did not finish, controls come back and the video button stays
				// visible, so the player can try again.
				ScreenControllerServerLoading.Hide();
				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(true);
				_view.VideoButton.gameObject.SetActive(true);
			}
         }

		private void OnExitButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			if(!_inputLocked)
			{
				Singleton<ScreenManager>.Instance.CloseAllScreens(ScreenChannels.DAILYREWARDS);
				if(OnCloseWindow!=null)
					OnCloseWindow();
			}
		}

		/// <summary>
		/// Asks DailyRewards.GetReward for day index i in the stored month and passes the result to
		/// the card's DailyRewardInfoView. For the rewarded day it also decides whether to show the
		/// video button or mark a random-animal gift.
		/// </summary>
		void SetupCard(GameObject obj, int i, bool isLastDayOfMonth)
		{
			ArchetypeDatabase arch = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			DailyRewardInfoView reward = obj.GetComponent<DailyRewardInfoView>();
			
			string rewardType;
			Currency rewardCurrency;
			int rewardID;
			_rewards.GetReward(i, _month, out rewardType, out rewardID, out rewardCurrency);
			
			reward.SetupView(rewardType, rewardID, rewardCurrency, arch);
			
			bool isDayRewarded = (i + 1) == _day;
			if(isDayRewarded)
			{
				if(rewardCurrency.Coins > 0 || rewardCurrency.Food > 0)
				{
					_view.VideoButton.gameObject.SetActive(true);
					_view.VideoButton.OnInputClickEvent -= OnVideoButtonClick;
					_view.VideoButton.OnInputClickEvent += OnVideoButtonClick;
				}
				else
				{
					_view.VideoButton.gameObject.SetActive(false);
					_animalGifted = (rewardType == "AnimalRandom");
				}
			}
		}

		/// <summary>
		/// On a successful result, applies the new server user state, adds any rewarded animal to
		/// the inventory and pushes the zoo reward popup on the menus channel; the loading screen
		/// is hidden whether or not it succeeded.
		/// </summary>
		void OnBuyMailBoxOnTaskEnded(TaskResult result)
		{
			BuyMailBoxTaskResult buyResult = result as BuyMailBoxTaskResult;
			if (buyResult != null && buyResult.IsOK)
			{
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(buyResult.NewServerUserState);

				if(buyResult.reward.AnimalRewarded != null)
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(buyResult.reward.AnimalRewarded);

				ScreenControllerZooReward zoo = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerZooReward>();
				zoo.Prize = buyResult.reward;
				zoo.TypeReward = ScreenControllerZooReward.RewardType.RescueTeam;
				ScreenManager.Instance. ShowScreen(zoo, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0f, 0f, false,
				                                                                         ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, 
				                                                                         new ScreenTransitionAlpha()));
			}
			
			ScreenControllerServerLoading.Hide();
			
		}
	}
}
