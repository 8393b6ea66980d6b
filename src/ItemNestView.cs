/*
 * Shows one breeding-center nest slot in one of three states: locked with an unlock price, open
 * and empty, or busy with two animals. SetupView stores the slot, its index and the click
 * callback, then calls UpdateView to set up the state. Update runs CheckProgress every frame to
 * refresh the countdown bar and either the speed-up price or the claim marker. Clicks on the nest
 * button go on to the callback from the owner, and the button's Tag holds this view.
 */
using Framework.IO.DocumentService;
using Framework.GUI.Controller;
using Framework.GUI;
using Framework.Strings;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

using Game;
using Game.Docs.Shared;

public class ItemNestView : MonoBehaviour
{
	[SerializeField]
	private ControlInput _nestButton;

	[SerializeField]
	private GameObject _lockedObject;

	[SerializeField]
	private GameObject _availableObject;

	[SerializeField]
	private GameObject _priceObject,_claimObject;

	[SerializeField]
	private Text _priceText;

	[SerializeField]
	private Image _priceImage;

	[SerializeField]
	private ProgressBehaviourView _progressBehaviour;

	[SerializeField]
	private GameObject _progressBarObject;

	[SerializeField]
	private ItemArchetypeView _animalView,_animalToBreedView;

	private BreedSlot _breedSlot;
	private int _slotIndex;
	private OnInputClickDelegate _onNestButtonClick;

	public BreedSlot BreedSlot
	{
		get { return _breedSlot; }
	}

	public int SlotIndex
	{
		get { return _slotIndex; }
	}

	/// <summary>
	/// The fields are stored before the null check, so BreedSlot and SlotIndex show the latest call
	/// even for a null slot; CheckProgress then returns early every frame.
	/// </summary>
	public void SetupView(BreedSlot breedSlot, int slotIndex, OnInputClickDelegate onNestButtonClick)
	{
		_breedSlot = breedSlot;
		_slotIndex = slotIndex;
		_onNestButtonClick = onNestButtonClick;

		if (breedSlot == null)
		{
			return;
		}

		if (_nestButton != null)
		{
			// Unsubscribing first keeps one handler even when the same view is set up again.
			_nestButton.OnInputClickEvent -= OnNestButtonClick;
			_nestButton.OnInputClickEvent += OnNestButtonClick;
			_nestButton.Tag = this;
		}

		UpdateView();
	}

	public void UpdateView()
	{
		ZooDatabase zooDB = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
		
		if (_breedSlot.bUnlocked)
		{
			ShowLocked(false);
			
			// Guid.Empty marks an unlocked slot with no breeding, which shows the available object
			// and no nest button or progress.
			if (_breedSlot.BreedInstanceId == Guid.Empty)
			{
				ShowNestButton(false);
				ShowAvailable(true);
				ShowProgress(false);
			}
			else
			{
				ShowNestButton(true);
				ShowAvailable(false);
				ShowProgress(true);

				BreedInstance breedInstance = null;
				Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(_breedSlot.BreedInstanceId, out breedInstance);
				if (breedInstance != null)
				{
					AnimalInstance animalInstance1, animalInstance2;
					// Each parent animal is looked up first among the board's animals and then in
					// the zoo inventory, so an animal stored during breeding is still found.
					if(!Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(breedInstance.Animal1Id, out animalInstance1))
					{
						Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AnimalInstances.TryGetValue(breedInstance.Animal1Id, out animalInstance1);
					}
					if(!Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(breedInstance.Animal2Id, out animalInstance2))
					{
						Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AnimalInstances.TryGetValue(breedInstance.Animal2Id, out animalInstance2);
					}

					_animalView.SetupView(animalInstance1,null,null);
					_animalToBreedView.SetupView(animalInstance2,null,null);
				}
			}
		}
		else
		{
			ShowProgress(false);
			ShowLocked(true);
			ShowNestButton(true);
			ShowAvailable(false);

			// The unlock cost is read from GlobalParams under keys built from the slot index, so
			// each slot can have its own price.
			var coinsParamKey = GameConstants.GetBreedingCenterUnlockSlotCoins(_slotIndex);
			var ticketsParamKey = GameConstants.GetBreedingCenterUnlockSlotTickets(_slotIndex);
			var coins = zooDB.GlobalParams[coinsParamKey];
			var tickets = zooDB.GlobalParams[ticketsParamKey];

			// Coins take priority over tickets. Values below 0.001 count as zero, so coins 0 and
			// tickets 50 show the premium icon with 50 formatted. If both are zero, the price text
			// and icon stay as they were.
			if (coins > 0.001f)
			{
				SetPriceImage(eCurrencyType.coins);
				SetPriceText(((int)coins).GetCurrencyFormat());
			}
			else if (tickets > 0.001f)
			{
				SetPriceImage(eCurrencyType.premiumCoins);
				SetPriceText(((int)tickets).GetCurrencyFormat());
			}
		}
	}

	/// <summary>
	/// Runs every frame so the countdown and the speed-up price follow the clock without a call to
	/// UpdateView.
	/// </summary>
	private void Update()
	{
		CheckProgress();
	}

	private void OnNestButtonClick(IControlInput controlInput, PointerEventData eventData)
	{
		if (_onNestButtonClick != null)
		{
			_onNestButtonClick(controlInput, eventData);
		}
	}

	private void CheckProgress()
	{
		if (_breedSlot == null)
		{
			return;
		}

		if (_breedSlot.BreedInstanceId != Guid.Empty)
		{
			BreedInstance breedInstance = null;
			if (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(_breedSlot.BreedInstanceId, out breedInstance) && breedInstance != null)
			{
				AnimalInstance animalInstance1, animalInstance2;
				if(!Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(breedInstance.Animal1Id, out animalInstance1))
				{
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AnimalInstances.TryGetValue(breedInstance.Animal1Id, out animalInstance1);
				}
				if(!Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(breedInstance.Animal2Id, out animalInstance2))
				{
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AnimalInstances.TryGetValue(breedInstance.Animal2Id, out animalInstance2);
				}
				if (animalInstance1 != null && animalInstance2 != null)
				{
					AnimalDocument animalDoc = Singleton<DocumentService>.Instance.GetDocument<AnimalDocument>("Animal");
					// The value from AreAnimalsCompatible is used as the full breeding duration
					// that the progress bar measures against.
					int breedTime = animalDoc.AreAnimalsCompatible(animalInstance1.ArchetypeID, animalInstance2.ArchetypeID);

					float secondsLeft = TimeSpanGame.SecondsLeft(breedInstance.DateToCollect);

					// Exactly zero seconds left still counts as in progress; the claim marker
					// appears only once the collect date has passed.
					if (secondsLeft >= 0)
					{
						ShowProgressBar(true);
						UpdateProgress(breedTime, secondsLeft);
						ShowPrice(true);
						ShowClaim(false);

						// The ticket cost for the remaining time is cut to an int, so 12.7 shows
						// as 12.
						int price = (int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(secondsLeft);
						SetPriceText(price.GetCurrencyFormat());
						SetPriceImage(eCurrencyType.premiumCoins);
					}
					else
					{
						ShowProgressBar(false);
						UpdateProgress(breedTime,0);
						ShowPrice(false);
						ShowClaim(true);
					}
				}
			}
		}
	}

	private void ShowNestButton(bool show)
	{
		if (_nestButton != null)
		{
			_nestButton.gameObject.SetActive(show);
		}
	}

	private void ShowLocked(bool show)
	{
		if (_lockedObject != null)
		{
			_lockedObject.SetActive(show);
		}
	}

	private void ShowAvailable(bool show)
	{
		if (_availableObject != null)
		{
			_availableObject.SetActive(show);
		}
	}

	private void ShowProgress(bool show)
	{
		if (_progressBehaviour != null)
		{
			_progressBehaviour.gameObject.SetActive(show);
		}
	}

	private void ShowProgressBar(bool show)
	{
		if (_progressBarObject != null)
		{
			_progressBarObject.SetActive(show);
		}
	}

	private void ShowPrice(bool show)
	{
		if (_priceObject != null)
		{
			_priceObject.SetActive(show);
		}
	}

	private void ShowClaim(bool show)
	{

		if( _claimObject != null)
		{
			_claimObject.SetActive(show);
		}

	}

	private void UpdateProgress(float duration, float secondsLeft)
	{
		if (_progressBehaviour != null)
		{
			_progressBehaviour.UpdateView(duration, secondsLeft);
		}
	}

	private void SetPriceText(string text)
	{
		if (_priceText != null)
		{
			_priceText.text = text;
		}
	}

	private void SetPriceImage(eCurrencyType currencyType)
	{
		if (_priceImage != null)
		{
			_priceImage.sprite = ResourceManager.GetCurrencySprite(currencyType);
		}
	}
}
