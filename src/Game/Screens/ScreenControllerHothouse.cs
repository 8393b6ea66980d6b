/*
 * Drives the greenhouse screen of one collector building. SetCollectorBehaviour must provide the
 * building before activation, since OnScreenActivate and the Hothouse property read it. Buying a
 * crop from the scroll list, clicking a slot and unlocking a slot each start a server task behind
 * the loading screen. The task callbacks then update the local currency, crop dates and slot
 * flags. SetUpSlots redraws lock states and unlock prices, and UpdateSlots refreshes progress,
 * skip costs and claim text every frame from each crop's collect date. Ready crops are not
 * collected here: Claim raises OnReclaim and leaves the collecting to its subscriber.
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
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using UnityEngine.EventSystems;

namespace Game.Screens
{
	/// <summary>
	/// Greenhouse screen: plants crops from the crop list into free slots, skips a growing crop for
	/// premium coins, unlocks locked slots and hands ready crops to the building's collect.
	/// </summary>
	public class ScreenControllerHothouse : ScreenController
	{
		public delegate void OnReclaimDelegate();

		/// <summary>
		/// Raised by Claim when some slot holds a ready crop; the subscriber does the collecting.
		/// </summary>
		public event OnReclaimDelegate OnReclaim;

		public override string SceneName
		{
			get { return "Scr_Hothouse"; }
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
			get { return false; }
		}

		public override string WorldCameraName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Set in OnScreenLoaded; UpdateSlots checks it for null because Update can run before
		/// that.
		/// </summary>
		private ScreenViewHothouse _view;
		/// <summary>
		/// Building whose HothouseInstance this screen edits; SetCollectorBehaviour must set it
		/// before the screen activates.
		/// </summary>
		private CollectorBehaviour _collectorBehaviour;

		public override void Update()
		{
			// Slots are refreshed before the base update on every frame; UpdateSlots returns early
			// while the view or building is missing.
			UpdateSlots();
			base.Update();
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewHothouse;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			// Every handler is removed first and re-added only on gaining focus, so none is ever
			// subscribed twice.
			_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
			_view.ScrollItemsCropBehaviour.OnCropBoughtEvent -= OnCropBoughtCallback;
			// Slot and unlock buttons share one index, so the view needs at least as many unlock
			// buttons as slot buttons.
			for (int i = 0; i < _view.SlotButtons.Count; ++i)
			{
				_view.SlotButtons[i].OnInputClickEvent -= OnSlotButtonClick;
				_view.UnlockSlotButtons[i].OnInputClickEvent -= OnUnlockSlotButtonClick;
			}

			if (bEnable)
			{
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;
				_view.ScrollItemsCropBehaviour.OnCropBoughtEvent += OnCropBoughtCallback;
				for (int i = 0; i < _view.SlotButtons.Count; ++i)
				{
					_view.SlotButtons[i].OnInputClickEvent += OnSlotButtonClick;
					_view.UnlockSlotButtons[i].OnInputClickEvent += OnUnlockSlotButtonClick;
				}
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			// The crop list gets this building's level before CheckCropItems runs.
			_view.ScrollItemsCropBehaviour.SetHothouseLevel(_collectorBehaviour.BuildingInstance.Level);
			_view.ScrollItemsCropBehaviour.CheckCropItems();
			SetUpSlots();
		}

		public void SetCollectorBehaviour(CollectorBehaviour collectorBehaviourHothouse)
		{
			_collectorBehaviour = collectorBehaviourHothouse;
		}

		public void ClearOnCloseAndReclaimDelegates()
		{
			// Drops every OnReclaim subscriber, so a later Claim raises nothing.
			OnReclaim = null;
		}

		private HothouseInstance Hothouse
		{
			// Null when the building is not a HothouseInstance; the handlers and slot methods
			// check this before acting.
			get { return _collectorBehaviour.BuildingInstance as HothouseInstance; }
		}

		private CropInstance GetCrop(CropSlot cropSlot)
		{
			CropInstance crop = null;
			// TryGetValue leaves crop null when the slot's id is not in the board's crop table,
			// which is how an empty slot reads.
			Singleton<BoardBehaviour>.Instance.ZooBoard.CropInstances.TryGetValue(cropSlot.CropsInstanceId, out crop);
			return crop;
		}

		private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
			}
		}

		/// <summary>
		/// A crop is planted only with enough coins and a free unlocked slot.
		/// </summary>
		private void OnCropBoughtCallback(CropsArchetype cropsArchetype)
		{
			// A null archetype from the crop list is ignored.
			if (cropsArchetype == null || Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			// Coins are checked locally first, so a shortfall opens the no-resources popup without
			// a server call.
			if (Singleton<BoardBehaviour>.Instance.User.Coins < cropsArchetype.Cost.Coins)
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				return;
			}

			// When the building is missing or IsSlotFree is false, nothing happens and no message
			// is shown.
			if (Hothouse != null && Hothouse.IsSlotFree())
			{
				// Input stays off until OnBuyCropTaskEndedCallback turns it back on, so a second
				// purchase cannot start while the first is pending.
				_view.SetControlsInputActive(false);
				ScreenControllerServerLoading.Show();
				BuyCropTask buyCropTask = new BuyCropTask(cropsArchetype, _collectorBehaviour, Hothouse);
				buyCropTask.OnTaskEnded += OnBuyCropTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(buyCropTask);
			}
		}

		/// <summary>
		/// A ready crop is claimed; a growing one is skipped for premium coins.
		/// </summary>
		private void OnSlotButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState() || Hothouse == null)
			{
				return;
			}

			// The slot is found by the clicked control's position in SlotButtons, so button order
			// must match CropSlots order.
			int slotIndex = _view.SlotButtons.IndexOf(controlInput as ControlInput);
			CropInstance crop = GetCrop(Hothouse.CropSlots[slotIndex]);
			// An empty slot does nothing. If any slot holds a ready crop, Claim hands it over and
			// the click ends there, even when the clicked slot is still growing.
			if (crop == null || Claim())
			{
				return;
			}

			// The skip price comes from the seconds left and is truncated to whole tickets before
			// it is compared with premium coins.
			float costTickets = (int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(TimeSpanGame.SecondsLeft(crop.DateToCollect));
			// Here the user comes from the GameUser document of DocumentService rather than from
			// BoardBehaviour.User.
			GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
			if (user.Currency.PremiumCoins >= costTickets)
			{
				ScreenControllerServerLoading.Show();
				// The truncated cost goes with the request; the amount deducted later is the
				// SkipTimeCost in the reply.
				SkipTimeTask skipTimeTask = new SkipTimeTask(crop, Hothouse.ArchetypeID, Game.Network.NetworkConstantsZoo.eSkipTimeParam.SkipCrop, (int)costTickets);
				skipTimeTask.OnTaskEnded += OnSkipTimeTaskTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(skipTimeTask);
			}
			else
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
			}
		}

		private void OnUnlockSlotButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState() || Hothouse == null)
			{
				return;
			}

			ScreenControllerServerLoading.Show();
			// The slot number is the clicked control's index in UnlockSlotButtons; no price is
			// checked locally, and the server reply decides.
			UnlockSlotTask unlockSlotTask = new UnlockSlotTask(Hothouse, Game.Network.NetworkConstantsZoo.eUnlockSlotParam.UnlockSlotHothouse,
			                                                   _view.UnlockSlotButtons.IndexOf(controlInput as ControlInput));
			unlockSlotTask.OnTaskEnded += OnUnlockSlotTaskTaskEndedCallback;
			Singleton<TaskManager>.Instance.AddTask(unlockSlotTask);
		}

		private void OnBuyCropTaskEndedCallback(TaskResult result)
		{
			// Runs on success and failure alike, restoring input and redrawing the slots from
			// current data.
			ScreenControllerServerLoading.Hide();
			_view.SetControlsInputActive(true);

			SetUpSlots();
		}

		private void OnSkipTimeTaskTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			SkipTimeTaskResult skipTimeTaskResult = result as SkipTimeTaskResult;
			if (skipTimeTaskResult != null && skipTimeTaskResult.IsOK)
			{
				CropInstance crop = null;
				// The crop is found by the GUID string in the reply; making it due now lets the
				// following Claim see it as ready.
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.CropInstances.TryGetValue(new Guid(skipTimeTaskResult.StrInstanceGuid), out crop))
				{
					crop.DateToCollect = TimeSpanGame.Now();
				}
				GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				// The amount deducted is the server's reported cost, not the price shown on the
				// button.
				user.Currency.PremiumCoins -= skipTimeTaskResult.SkipTimeCost;

				// Collects the skipped crop at once through OnReclaim.
				Claim();
			}
		}

		private void OnUnlockSlotTaskTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			UnlockSlotTaskResult unlockSlotTaskResult = result as UnlockSlotTaskResult;
			// On success the local coins and premium coins drop by the server's cost and the slot
			// is marked unlocked before the redraw.
			if (Hothouse != null && unlockSlotTaskResult != null && unlockSlotTaskResult.IsOK)
			{
				GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				user.Currency.SetCoins(user.Currency.Coins - unlockSlotTaskResult.Cost.Coins);
				user.Currency.SetPremiumCoins(user.Currency.PremiumCoins - unlockSlotTaskResult.Cost.PremiumCoins);

				Hothouse.CropSlots[unlockSlotTaskResult.SlotNumber].bUnlocked = true;
				SetUpSlots();
			}
			else if (unlockSlotTaskResult.ResultCode == (int)Game.Network.NetworkConstantsZoo.eResultTypes.NotSufficientCoins)
			{
				// A failure with one of the two shortage codes opens the matching no-resources
				// popup; any other failure shows nothing.
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
			}
			else if (unlockSlotTaskResult.ResultCode == (int)Game.Network.NetworkConstantsZoo.eResultTypes.NotSufficientPremiumCoins)
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
			}
		}

		/// <summary>
		/// Hands the ready crops to the building through OnReclaim; false when none is ready.
		/// </summary>
		private bool Claim()
		{
			// Stops at the first ready crop, so OnReclaim fires at most once per call however many
			// crops are ready.
			foreach (CropSlot cropSlot in Hothouse.CropSlots)
			{
				CropInstance crop = GetCrop(cropSlot);
				if (crop != null && Hothouse.HasCropReady(crop))
				{
					// The ready crop is reported as claimed even when no one subscribes.
					if (OnReclaim != null)
					{
						OnReclaim();
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Locked slots show their unlock cost from the zoo database. Skipping by video is not
		/// offered, so its marks stay hidden.
		/// </summary>
		private void SetUpSlots()
		{
			if (Hothouse == null)
			{
				return;
			}

			// Unlock prices are global parameters of the ZooDB document, keyed by slot index.
			ZooDatabase zooDb = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
			// Loops over CropSlots, so each view array needs at least that many entries.
			for (int slotIndex = 0; slotIndex < Hothouse.CropSlots.Count; ++slotIndex)
			{
				_view.VideoSkipButtons[slotIndex].gameObject.SetActive(false);
				_view.SlotLocked[slotIndex].SetActive(!Hothouse.CropSlots[slotIndex].bUnlocked);
				if (!Hothouse.CropSlots[slotIndex].bUnlocked)
				{
					float coins = zooDb.GetGlobalParam(GameConstants.GetHothouseUnlockSlotCoins(slotIndex));
					float premiumCoins = zooDb.GetGlobalParam(GameConstants.GetHothouseUnlockSlotTickets(slotIndex));
					// Shows the coin price when it is positive, otherwise the ticket price; with
					// coins 0 and tickets 25 the button shows 25 in currency format.
					_view.UnlockSlotButtonTexts[slotIndex].text = ((int)(coins > 0 ? coins : premiumCoins)).GetCurrencyFormat();
				}
			}
			// Ends with the per-frame refresh so crop states show at once.
			UpdateSlots();
		}

		/// <summary>
		/// Runs every frame: a growing crop shows its progress and skip cost, a ready one the claim
		/// text, an empty unlocked slot its free mark.
		/// </summary>
		private void UpdateSlots()
		{
			if (_view == null || _collectorBehaviour == null || Hothouse == null)
			{
				return;
			}

			for (int slotIndex = 0; slotIndex < Hothouse.CropSlots.Count; ++slotIndex)
			{
				CropSlot cropSlot = Hothouse.CropSlots[slotIndex];
				CropInstance crop = GetCrop(cropSlot);

				_view.SlotProgress[slotIndex].gameObject.SetActive(crop != null);
				// An empty slot shows its available mark only when unlocked; a locked empty slot
				// shows neither that mark nor progress.
				_view.SlotAvailable[slotIndex].SetActive(crop == null && cropSlot.bUnlocked);

				if (crop == null)
				{
					// Clearing the sprite lets the next crop planted here load its own image
					// below.
					_view.SlotCropImages[slotIndex].sprite = null;
					continue;
				}

				CropsArchetype cropsArchetype = crop.Archetype as CropsArchetype;
				float secondsLeft = TimeSpanGame.SecondsLeft(crop.DateToCollect);
				// Ready once the seconds left reach zero; a crop with 0.4 s left still shows its
				// skip cost.
				bool bReady = secondsLeft <= 0f;

				// Progress gets the crop's total time and the seconds left, which is zero once the
				// crop is ready.
				_view.SlotProgress[slotIndex].UpdateView(cropsArchetype.Time, bReady ? 0f : secondsLeft);
				_view.SlotButtonTexts[slotIndex].gameObject.SetActive(!bReady);
				_view.SkipButtonImages[slotIndex].gameObject.SetActive(!bReady);
				_view.ClaimButtonTexts[slotIndex].gameObject.SetActive(bReady);
				if (bReady)
				{
					_view.ClaimButtonTexts[slotIndex].text = Singleton<LocalizeManager>.Instance.GetText("_CLAIM");
				}
				else
				{
					_view.SlotButtonTexts[slotIndex].text = Singleton<LocalizeManager>.Instance.GetText("_SKIP");
					// The skip price is recomputed every frame from the seconds left, so it falls
					// as the crop grows.
					_view.SkipButtonTexts[slotIndex].text = ((int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(secondsLeft)).GetCurrencyFormat();
				}

				// The sprite is loaded only while unset, so it is fetched once per crop instead of
				// every frame.
				if (_view.SlotCropImages[slotIndex].sprite == null)
				{
					_view.SlotCropImages[slotIndex].sprite = ResourceManager.GetCropSprite(cropsArchetype);
				}
			}
		}
	}
}
