/*
 * Runs the popup that follows the start of a breed. The caller sets TaskResult and the placeable
 * before activation, because OnScreenActivate reads TaskResult at once. Update refreshes the
 * countdown and the skip cost every frame. A skip sends a SkipTimeTask, and only an OK answer
 * makes the breed collectable locally and takes the premium coins. Waiting and a successful skip
 * both close the popup and let the breeding center screen refresh.
 */
using System;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Screens
{
	/// <summary>
	/// Shown when a breed has started in a breeding center slot: the time left, the compatibility
	/// hearts and the premium cost to skip the wait. A crossing shows the premium panel, a breed of
	/// one species the compatibility panel.
	/// </summary>
	public class ScreenControllerBreedingPopup : ScreenController
	{
		private ScreenViewBreedingPopup _view;
		private PlaceableBehaviour _placeableBehaviour;
		/// <summary>
		/// The started breed and whether it is a crossing; set by the caller, then read every
		/// frame.
		/// </summary>
		private CrossBreeAnimalTaskResult _taskResult;

		public override string SceneName { get { return "Scr_BreedingPopUp"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
		public override string AudioName { get { return string.Empty; } }
		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }

		public CrossBreeAnimalTaskResult TaskResult
		{
			set { _taskResult = value; }
		}

		public void SetPlaceableBehaviour(PlaceableBehaviour placeableBehaviour)
		{
			_placeableBehaviour = placeableBehaviour;
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewBreedingPopup;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			// Every handler is removed first, so a repeated focus cannot subscribe it twice. This
			// covers both panels, since each has its own wait and skip button.
			_view.ButtonWaitPremium.OnInputClickEvent -= OnButtonWaitClickCallback;
			_view.ButtonWaitCompatibility.OnInputClickEvent -= OnButtonWaitClickCallback;
			_view.ButtonSkipPremium.OnInputClickEvent -= OnButtonSkipClickCallback;
			_view.ButtonSkipCompatibility.OnInputClickEvent -= OnButtonSkipClickCallback;
			if (bEnable)
			{
				_view.ButtonWaitPremium.OnInputClickEvent += OnButtonWaitClickCallback;
				_view.ButtonWaitCompatibility.OnInputClickEvent += OnButtonWaitClickCallback;
				_view.ButtonSkipPremium.OnInputClickEvent += OnButtonSkipClickCallback;
				_view.ButtonSkipCompatibility.OnInputClickEvent += OnButtonSkipClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			_view.PanelPremium.SetActive(_taskResult.bIsCrossing);
			_view.PanelCompatibility.SetActive(!_taskResult.bIsCrossing);

			// Hearts fill left to right: 2 shows the first two, 0 shows none, and anything above 3
			// shows all three.
			int compatibility = _taskResult.breedInstance.Compatibility;
			_view.Heart1.SetActive(compatibility >= 1);
			_view.Heart2.SetActive(compatibility >= 2);
			_view.Heart3.SetActive(compatibility >= 3);

			UpdateTime();
		}

		public override void Update()
		{
			base.Update();

			// _view exists only after the scene has loaded and _taskResult only after the caller
			// sets it, so Update waits for both.
			if (_view != null && _taskResult != null)
			{
				UpdateTime();
			}
		}

		private void UpdateTime()
		{
			// The clamp keeps an overdue breed at zero seconds, so the timer never shows a
			// negative time.
			float secondsLeft = Mathf.Max(0f, TimeSpanGame.SecondsLeft(_taskResult.breedInstance.DateToCollect));
			// The ticket cost is truncated to an int and grouped in thousands, e.g. 1250.7 shows
			// as "1,250"; the same text goes on both panels' skip buttons.
			string cost = ((int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(secondsLeft)).GetCurrencyFormat();

			_view.Time.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(secondsLeft, false);
			_view.ButtonSkipPremiumCostText.text = cost;
			_view.ButtonSkipCompatibilityCostText.text = cost;
		}

		private void OnButtonWaitClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				Close();
			}
		}

		/// <summary>
		/// Skips the breed time for premium coins, as the nests of the breeding center do.
		/// </summary>
		private void OnButtonSkipClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			BreedInstance breedInstance = _taskResult.breedInstance;
			// The cost is worked out again at the moment of the click, from the unclamped time
			// rather than from the label, and this value is what the task sends.
			int iCostSkipTime = (int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(TimeSpanGame.SecondsLeft(breedInstance.DateToCollect));
			GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			if (user.Currency.PremiumCoins >= iCostSkipTime)
			{
				ScreenControllerServerLoading.Show();
				SkipTimeTask task = new SkipTimeTask(breedInstance, _placeableBehaviour.BuildingInstance.ArchetypeID, Game.Network.NetworkConstantsZoo.eSkipTimeParam.SkipCrossBreed, iCostSkipTime);
				task.OnTaskEnded += OnSkipTimeTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(task);
			}
			else
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
			}
		}

		private void OnSkipTimeTaskEndedCallback(TaskResult result)
		{
			// The loading screen is hidden on every result; a failed skip leaves the popup open
			// and changes nothing locally.
			ScreenControllerServerLoading.Hide();

			SkipTimeTaskResult skipTimeTaskResult = result as SkipTimeTaskResult;
			if (skipTimeTaskResult != null && skipTimeTaskResult.IsOK)
			{
				BreedInstance breedInstance = null;
				// The breed is found again by the Guid in the answer; setting its collect date to
				// now makes the slot ready.
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(new Guid(skipTimeTaskResult.StrInstanceGuid), out breedInstance))
				{
					breedInstance.DateToCollect = TimeSpanGame.Now();
				}
				GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				// The local balance drops only here, after the server has accepted the skip.
				user.Currency.PremiumCoins -= skipTimeTaskResult.SkipTimeCost;

				Close();
			}
		}

		/// <summary>
		/// The breeding center below drops its picks and shows the slot that took the breed.
		/// </summary>
		private void Close()
		{
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
			// When the breeding center screen is not open, only the popup closes.
			if (ScreenControllerBreedingCenter.Controller != null)
			{
				ScreenControllerBreedingCenter.Controller.UpdateScreenFromBreedingPopup();
			}
		}
	}
}
