using System;
using System.Collections.Generic;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.Localize;
using Framework.IO.DocumentService;
using Framework.Strings;
using Game.Docs.Shared.Archetypes;
using Framework.Utils.Tasks;
using Game.Tasks;

namespace Game.Screens
{
	public class ScreenControllerInvestigation : ScreenController
	{
		public delegate void OnReclaimDelegate();

		public event OnReclaimDelegate OnReclaim;

		private const int k_MaxInvestigations = 4;

		public override string SceneName
		{
			get { return "Scr_InvestigationCenter"; }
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

		public static ScreenControllerInvestigation Controller
		{
			get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerInvestigation>(); }
		}

		private ScreenViewInvestigation _view;
		private InvestigationCenterInstance _investigationCenterInstance;
		private CollectorBehaviour _collectorBehaviour;
		private List<string> _investigationArchetypesIds = new List<string>();
		private int _lastUpgradeCount;

		public ScreenControllerInvestigation()
		{
		}

		public override void Update()
		{
			if (_lastUpgradeCount < Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Count)
			{
				if (_view != null)
				{
					_lastUpgradeCount = Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Count;
					SetUpInvestigations();
				}
			}
			UpdateSlots();
			base.Update();
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewInvestigation;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			Input.multiTouchEnabled = !bEnable;
			
			if (bEnable)
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();
			SetUpInvestigations();
			SetUpSlots();
		}

		public void SetCollectorBehaviour(CollectorBehaviour collectorBehaviourToInvestigation)
		{
			_collectorBehaviour = collectorBehaviourToInvestigation;
		}

		public void ClearOnCloseAndReclaimDelegates()
		{
			OnReclaim = null;
		}

		private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
			}
		}

		private void SetUpInvestigations()
		{
			ArchetypeDatabase archetypeDb = Singleton<DocumentService>.Instance.GetDocument <ArchetypeDatabase>("ArchetypeDB");

			_investigationArchetypesIds = new List<string>();

			int currentInvestigationsCount = 0;
			foreach (InvestigationArchetype investigationArchetype in archetypeDb.Investigations.Values)
			{
				if (currentInvestigationsCount < k_MaxInvestigations)
				{
					if (
						!Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains(
							investigationArchetype.Id))
					{
						if (investigationArchetype.Dependence == string.Empty || Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains(investigationArchetype.Dependence))
						{
							_investigationArchetypesIds.Add(investigationArchetype.Id);
							_view.InvestigationRoots[currentInvestigationsCount].SetActive(true);
							_view.InvestigationTitles[currentInvestigationsCount].text =
								Singleton<LocalizeManager>.Instance.GetText("_" + investigationArchetype.Id.ToUpper());
							string description =
								Singleton<LocalizeManager>.Instance.GetText("_" + investigationArchetype.Id.ToUpper() + "_INFO");
							description = description.Replace("{Quantity}",
								investigationArchetype.Value1.ToString());
							_view.InvestigationDescriptions[currentInvestigationsCount].text = description;

							_view.InvestigationImages[currentInvestigationsCount].sprite =
								ResourceManager.GetBuildingSprite(investigationArchetype);
							if (investigationArchetype.Cost.Coins > 0)
							{
								_view.InvestigationCoins[currentInvestigationsCount].SetActive(true);
								_view.InvestigationButtonTexts[currentInvestigationsCount].text =
									((int) investigationArchetype.Cost.Coins).GetCurrencyFormat();
								_view.InvestigationTickets[currentInvestigationsCount].SetActive(false);
							}
							else if (investigationArchetype.Cost.PremiumCoins > 0)
							{
								_view.InvestigationCoins[currentInvestigationsCount].SetActive(false);
								_view.InvestigationTickets[currentInvestigationsCount].SetActive(true);
								_view.InvestigationButtonTexts[currentInvestigationsCount].text =
									((int) investigationArchetype.Cost.PremiumCoins).GetCurrencyFormat();
							}
							_view.InvestigationArrows[currentInvestigationsCount].SetActive(true);

							_view.InvestigationButtons[currentInvestigationsCount].OnInputClickEvent -=
								OnInvestigationButtonCLicked;
							//Check if the investigation is already in course
							if (IsInvestigationCurrentlyUnderResearch(investigationArchetype.Id))
							{
								_view.InvestigationButtons[currentInvestigationsCount].gameObject.SetActive(false);
							}
							else
							{
								_view.InvestigationButtons[currentInvestigationsCount].gameObject.SetActive(true);
								_view.InvestigationButtons[currentInvestigationsCount].OnInputClickEvent +=
									OnInvestigationButtonCLicked;
							}
							currentInvestigationsCount++;
						}
					}
				}
			}

			for (int i = currentInvestigationsCount; i < k_MaxInvestigations; ++i)
			{
				_view.InvestigationRoots[i].SetActive(false);
			}
		}

		/// <summary>
		/// Return true if the investigation is already in course
		/// </summary>
		private bool IsInvestigationCurrentlyUnderResearch(string investigationId)
		{
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			if (investigationCenterInstance != null)
			{
                ArchetypeDatabase archetypeDb = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

                foreach (InvestigationSlot investigationSlot in investigationCenterInstance.InvestigationSlots)
				{
					if ((investigationSlot.InvestigationInstanceId != Guid.Empty) && (Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances.ContainsKey(investigationSlot.InvestigationInstanceId)))
					{
						InvestigationInstance invInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances[investigationSlot.InvestigationInstanceId];
						if (invInstance.ArchetypeID == investigationId)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private void SetUpSlots()
		{
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			if (investigationCenterInstance != null)
			{
                ZooDatabase zooDb = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");

                int slotIndex = 0;
				foreach (InvestigationSlot investigationSlot in investigationCenterInstance.InvestigationSlots)
				{
					_view.SlotImages[slotIndex].sprite = null;
					_view.SlotButtons[slotIndex].OnInputClickEvent -= OnInvestigationButtonCLicked;
					_view.SlotButtons[slotIndex].OnInputClickEvent += OnInvestigationButtonCLicked;
					_view.SkipButtons[slotIndex].OnInputClickEvent -= OnSkipSlotButtonClick;
					_view.SkipButtons[slotIndex].OnInputClickEvent += OnSkipSlotButtonClick;
					_view.UnlockSlotButtons[slotIndex].OnInputClickEvent -= OnUnlockSlotButtonClick;
					_view.UnlockSlotButtons[slotIndex].OnInputClickEvent += OnUnlockSlotButtonClick;
					if (investigationSlot.bUnlocked)
					{
						_view.SlotLocked[slotIndex].SetActive(false);
						if (investigationSlot.InvestigationInstanceId == Guid.Empty)
						{
							_view.SlotProgress[slotIndex].gameObject.SetActive(false);
						}
						else
						{
							_view.SlotProgress[slotIndex].gameObject.SetActive(true);
						}
					}
					else
					{
						_view.SlotProgress[slotIndex].gameObject.SetActive(false);
						_view.SlotLocked[slotIndex].SetActive(true);

						float coins =
							zooDb.GlobalParams[
								GameConstants.GetInvestigationCenterUnlockSlotCoins(slotIndex)];

						float premiumCoins =
							zooDb.GlobalParams[
								GameConstants.GetInvestigationCenterUnlockSlotTickets(slotIndex)];
						if (coins > 0)
						{
							_view.UnlockSlotButtonTexts[slotIndex].text =
								((int)coins).GetCurrencyFormat();
						}
						else if (premiumCoins > 0)
						{
							_view.UnlockSlotButtonTexts[slotIndex].text =
								((int)premiumCoins).GetCurrencyFormat();
						}
					}
					slotIndex++;
				}
			}
		}

		private void OnInvestigationButtonCLicked(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsBusyScreenChannel(Singleton<ScreenManager>.Instance.GetScreenChannel(this)))
			{
				return;
			}
			_investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;

			int groupIndex = _view.InvestigationButtons.IndexOf(controlInput as Framework.GUI.Controller.ControlInput);

            ArchetypeDatabase archetypeDb = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            InvestigationArchetype investigationArchetype = archetypeDb.Investigations[_investigationArchetypesIds[groupIndex]];
			if (Singleton<BoardBehaviour>.Instance.User.Coins >= investigationArchetype.Cost.Coins && Singleton<BoardBehaviour>.Instance.User.PremiumCoins >= investigationArchetype.Cost.PremiumCoins)
			{
				if (_investigationCenterInstance != null && _investigationCenterInstance.IsSlotFree())
				{
					_view.SetControlsInputActive(false);
					ScreenControllerServerLoading.Show();
					BuyInvestigationTask buyInvestigationTask = new BuyInvestigationTask(investigationArchetype, _collectorBehaviour);
					buyInvestigationTask.OnTaskEnded += OnBuyInvestigationTaskEndedCallback;
					Singleton<TaskManager>.Instance.AddTask(buyInvestigationTask);
				}
				else
				{
					// Error Window
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					popup.ConfigureError(Singleton<LocalizeManager>.Instance.GetText("_INVESTIGATIONCENTER_NOT_AVAILABLE_SLOT"),
										 Singleton<LocalizeManager>.Instance.GetText("_ACCEPT"),
										 ScreenViewPopupGeneric.CharacterType.None);
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
			else
			{
				if (Singleton<BoardBehaviour>.Instance.User.PremiumCoins < investigationArchetype.Cost.PremiumCoins)
				{

					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
				else
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
		}


		private void OnSkipSlotButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;

			if (investigationCenterInstance != null)
			{
				if (!Claim())
				{
					InvestigationInstance invInstance = null;
					if ((ControlInput)controlInput == _view.SkipButtons[0])
					{
						invInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances[investigationCenterInstance.InvestigationSlots[0].InvestigationInstanceId];
					}
					else if ((ControlInput)controlInput == _view.SkipButtons[1])
					{
						invInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances[investigationCenterInstance.InvestigationSlots[1].InvestigationInstanceId];
					}
					else if ((ControlInput)controlInput == _view.SkipButtons[2])
					{
						invInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances[investigationCenterInstance.InvestigationSlots[2].InvestigationInstanceId];
					}
					float minTimeLeft = TimeSpanGame.SecondsLeft(invInstance.DateToCollect);
					float costTickets = (int)(Singleton<BoardBehaviour>.Instance).GetTicketCostFotPendingTime(minTimeLeft);					

					GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
					if (user.Currency.PremiumCoins >= costTickets)
					{
						ScreenControllerServerLoading.Show();
						SkipTimeTask skipTimeTask = new SkipTimeTask(invInstance, investigationCenterInstance.ArchetypeID,
						                                             Game.Network.NetworkConstantsZoo.eSkipTimeParam.
						                                             	SkipInvestigationTime, (int) costTickets);
						skipTimeTask.OnTaskEnded += OnSkipTimeTaskTaskEndedCallback;
						Singleton<TaskManager>.Instance.AddTask(skipTimeTask);
					}
					else
					{
						ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
					}
				}
			}
		}

		private void OnUnlockSlotButtonClick(IControlInput controlInput, PointerEventData eventData)
		{
			int slotIndex = -1;
			if (controlInput.Equals(_view.UnlockSlotButtons[0]))
			{
				slotIndex = 0;
			}
			else if (controlInput.Equals(_view.UnlockSlotButtons[1]))
			{
				slotIndex = 1;
			}
			else if (controlInput.Equals(_view.UnlockSlotButtons[2]))
			{
				slotIndex = 2;
			}
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			if (investigationCenterInstance != null)
			{
				ScreenControllerServerLoading.Show();
				UnlockSlotTask unlockSlotTask =
					new UnlockSlotTask(investigationCenterInstance,
									   Game.Network.NetworkConstantsZoo.eUnlockSlotParam.
										UnlockInvestigationSlot, slotIndex);
				unlockSlotTask.OnTaskEnded += OnUnlockSlotTaskTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(unlockSlotTask);
			}
		}

		private void OnSkipTimeTaskTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			SkipTimeTaskResult skipTimeTaskResult = result as SkipTimeTaskResult;
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			
			if (investigationCenterInstance != null && skipTimeTaskResult != null && skipTimeTaskResult.IsOK)
			{
				Guid guid = new Guid(skipTimeTaskResult.StrInstanceGuid);
				InvestigationInstance invInstance = Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances[guid];
				if (invInstance != null)
				{
					invInstance.DateToCollect = TimeSpanGame.Now();
				}
				GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				user.Currency.PremiumCoins -= skipTimeTaskResult.SkipTimeCost;

				Claim();
			}
		}

		private void OnUnlockSlotTaskTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();

			UnlockSlotTaskResult unlockSlotTaskResult = result as UnlockSlotTaskResult;
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			if (investigationCenterInstance != null && unlockSlotTaskResult != null && unlockSlotTaskResult.IsOK)
			{
				GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
				user.Currency.SetCoins(user.Currency.Coins - unlockSlotTaskResult.Cost.Coins);
				user.Currency.SetPremiumCoins(user.Currency.PremiumCoins - unlockSlotTaskResult.Cost.PremiumCoins);

				investigationCenterInstance.
					InvestigationSlots[unlockSlotTaskResult.SlotNumber].
					bUnlocked = true;
				SetUpSlots();
			}
			else
			{
				if (unlockSlotTaskResult.ResultCode == (int)Game.Network.NetworkConstantsZoo.eResultTypes.NotSufficientCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
				else if (unlockSlotTaskResult.ResultCode == (int)Game.Network.NetworkConstantsZoo.eResultTypes.NotSufficientPremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
			}
		}

		private bool Claim()
		{
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			if (investigationCenterInstance.HasInvestigationReady())
			{
				if (OnReclaim != null)
				{
					OnReclaim();
				}
				return true;
			}
			return false;
		}

		private void UpdateSlots()
		{
			if (_view == null)
			{
				return;
			}
			InvestigationCenterInstance investigationCenterInstance = _collectorBehaviour.BuildingInstance as InvestigationCenterInstance;
			if (investigationCenterInstance != null)
			{

				int slotIndex = 0;
				foreach (InvestigationSlot investigationSlot in investigationCenterInstance.InvestigationSlots)
				{
					if (investigationSlot.InvestigationInstanceId != Guid.Empty)
					{
						InvestigationInstance investigationInstance  = Singleton<BoardBehaviour>.Instance.ZooBoard.InvestigationInstances[investigationSlot.InvestigationInstanceId];
						if (investigationInstance != null)
						{
							if (!_view.SlotProgress[slotIndex].gameObject.activeSelf)
							{
								_view.SlotProgress[slotIndex].gameObject.SetActive(true);
							}
							if (_view.SlotAvailable[slotIndex].gameObject.activeSelf)
							{
								_view.SlotAvailable[slotIndex].gameObject.SetActive(false);
							}

							ArchetypeDatabase archetypeDb = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

							InvestigationArchetype investigationArchetype = archetypeDb.Investigations[investigationInstance.ArchetypeID];
							float secondsLeft = TimeSpanGame.SecondsLeft(investigationInstance.DateToCollect);

							if (secondsLeft >= 0f)
							{
								_view.SlotProgress[slotIndex].UpdateView(investigationArchetype.Time, secondsLeft);
								_view.SlotButtonTexts[slotIndex].gameObject.SetActive(true);
								_view.ClaimButtonTexts[slotIndex].gameObject.SetActive(false);
								_view.SlotButtonTexts[slotIndex].text = Singleton<LocalizeManager>.Instance.GetText("_SKIP");

								if (!_view.SkipButtonImages[slotIndex].gameObject.activeSelf)
								{
									_view.SkipButtonImages[slotIndex].gameObject.SetActive(true);
								}

								float costTickets = (int) Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(secondsLeft);
								_view.SkipButtonTexts[slotIndex].text = ((int)costTickets).GetCurrencyFormat();
							}
							else
							{
								_view.SlotProgress[slotIndex].UpdateView(investigationArchetype.Time, 0);
								_view.SlotButtonTexts[slotIndex].gameObject.SetActive(false);
								_view.ClaimButtonTexts[slotIndex].gameObject.SetActive(true);
								_view.ClaimButtonTexts[slotIndex].text = Singleton<LocalizeManager>.Instance.GetText("_CLAIM");
								_view.SkipButtonImages[slotIndex].gameObject.SetActive(false);
							}

							if (_view.SlotImages[slotIndex].sprite == null)
							{
								_view.SlotImages[slotIndex].sprite = ResourceManager.GetBuildingSprite(investigationArchetype);
							}
						}
					}
					else if(!investigationSlot.bUnlocked)
					{
						if (_view.SlotProgress[slotIndex].gameObject.activeSelf)
						{
							_view.SlotProgress[slotIndex].gameObject.SetActive(false);
						}
						if (_view.SlotAvailable[slotIndex].gameObject.activeSelf)
						{
							_view.SlotAvailable[slotIndex].gameObject.SetActive(false);
						}
						if (_view.SlotImages[slotIndex].sprite != null)
						{
							_view.SlotImages[slotIndex].sprite = null;
						}
					}
					else
					{
						if(_view.SlotProgress[slotIndex] != null)
						{
							if (_view.SlotProgress[slotIndex].gameObject.activeSelf)
							{
								_view.SlotProgress[slotIndex].gameObject.SetActive(false);
							}
							if (!_view.SlotAvailable[slotIndex].gameObject.activeSelf)
							{
								_view.SlotAvailable[slotIndex].gameObject.SetActive(true);
							}
						}
						if (_view.SlotImages[slotIndex].sprite != null)
						{
							_view.SlotImages[slotIndex].sprite = null;
						}
					}
					slotIndex++;
				}
			}
		}


		private void OnBuyInvestigationTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
			_view.SetControlsInputActive(true);

			if (result.IsOK)
			{
				// Everything ok
				BuyInvestigationTaskResult buyInvestigationTaskResult = result as BuyInvestigationTaskResult;
				if (_investigationCenterInstance != null && buyInvestigationTaskResult.TheInvestigationInstance != null)
				{
					_investigationCenterInstance.AddInvestigation(buyInvestigationTaskResult.TheInvestigationInstance);
					Singleton<BoardBehaviour>.Instance.ZooBoard.AddInstance(buyInvestigationTaskResult.TheInvestigationInstance);
                
					_collectorBehaviour.StartCollecting();
				}
			}

			_view.SetControlsInputActive(true);
			SetUpInvestigations();			
		}
	}
}
