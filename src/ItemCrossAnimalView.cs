/*
 * Builds one shop card for a hybrid animal. It looks up the hybrid's father and mother in the
 * Animal document and compares the DNA points stored on the zoo board with what each parent
 * requires. The card then shows either progress bars or a buy panel. SetupView must run first,
 * because it stores the archetype, the parent ids and the missing DNA that the click handlers,
 * ShowInfo and CheckAnimalColor read later. Buy clicks go to the caller's delegate, the DNA button
 * opens the DNA popup, and ShowInfo switches between the shop face and the ItemInfoView face.
 */
using System;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using UnityEngine;
using UnityEngine.UI;

public class ItemCrossAnimalView : MonoBehaviour
{
	/// <summary>
	/// Compared with BoardBehaviour.GetAnimalCount in SetupView; once the count reaches this value
	/// the buy buttons hide, and the habitat-full marker shows if DNA is already enough.
	/// </summary>
	private const int TotalAnimalPerHabitat = 2;
	[SerializeField]
	private GameObject _itemShopObject;
	[SerializeField]
	private ItemInfoView _itemInfo;
	[SerializeField]
	private Image _backImage;
	[SerializeField]
	private Image _infoImage;
	[SerializeField]
	private Text _animalName;
	[SerializeField]
	private Image _fillFatherImage;
	[SerializeField]
	private Image _fillMotherImage;
	[SerializeField]
	private Image _barFatherImage;
	[SerializeField]
	private Image _barMotherImage;
	[SerializeField]
	private Image _buyFatherImage;
	[SerializeField]
	private Image _buyMotherImage;
	[SerializeField]
	private Text _fatherFreedText;
	[SerializeField]
	private Text _motherFreedText;
	[SerializeField]
	private Image _priceImage;
	[SerializeField]
	private Text _priceText;
	[SerializeField]
	private ControlInput _buyCrossButton;
	[SerializeField]
	private ControlInput _infoButton;
	[SerializeField]
	private ControlInput _buyADNButton;
	[SerializeField]
	private ControlInput _buyNoCostButton;
	[SerializeField]
	private GameObject _animalFillObject;
	[SerializeField]
	private GameObject _animalBuyObject;
	[SerializeField]
	private GameObject _habitatFullObject;
	[SerializeField]
	private AnimalRenderTextureController _animalRenderTextureController;
	[SerializeField]
	private Color _dontHaveAnimalForHybridationColor = Color.grey;

	/// <summary>
	/// Caller's buy handler; both the paid and the no-cost button reach it through
	/// OnBuyCrossClickCallback, which passes on the clicked input and event data.
	/// </summary>
	private OnInputClickDelegate _onBuyCrossClickCallback;

	private AnimalArchetype _animalArchetype;

	private bool _haveEnoughDNA;

	/// <summary>
	/// Set only when the parent archetype is found in the archetype database; otherwise it keeps
	/// whatever an earlier SetupView call left here.
	/// </summary>
	private string _fatherAnimalId;

	private string _motherAnimalId;

	/// <summary>
	/// DNA still missing per parent, clamped at 0 and passed to the DNA popup; for example, 10
	/// required and 4 held gives 6.
	/// </summary>
	private int _fatherAdn;

	private int _motherAdn;

	public void SetupView(AnimalArchetype animalArchetype, OnInputClickDelegate onBuyCrossClickCallback)
	{
		_animalArchetype = animalArchetype;
		_onBuyCrossClickCallback = onBuyCrossClickCallback;
		// Reset on every call, so a card reused for another archetype does not keep an earlier
		// true value.
		_haveEnoughDNA = false;
		bool canHybridize = false;
		int fatherPoints = 0;
		int motherPoints = 0;
		Sprite fatherSprite = null;
		Sprite motherSprite = null;
		AnimalDocument animalDocument = Singleton<DocumentService>.Instance.GetDocument<AnimalDocument>("Animal");
		AnimalDocument.HybridData hybridData;
		// Only archetypes listed as children in the Animal document have parents; for any other
		// archetype the points stay 0 and canHybridize stays false.
		if (animalDocument.ChildrenData.TryGetValue(animalArchetype.Id, out hybridData))
		{
			ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
			// A parent with no entry in AdnInfo, or a board with no AdnInfo at all, counts as 0
			// points.
			if (zooBoard.AdnInfo != null && zooBoard.AdnInfo.ContainsKey(hybridData.Father))
			{
				fatherPoints = (int)zooBoard.AdnInfo[hybridData.Father].AdnPoints;
			}
			else
			{
				fatherPoints = 0;
			}
			if (zooBoard.AdnInfo != null && zooBoard.AdnInfo.ContainsKey(hybridData.Mother))
			{
				motherPoints = (int)zooBoard.AdnInfo[hybridData.Mother].AdnPoints;
			}
			else
			{
				motherPoints = 0;
			}
			// Both parents must reach their requirement; for example, father 12 of 10 with mother
			// 3 of 5 is not enough.
			_haveEnoughDNA = fatherPoints >= hybridData.FatherFreed && motherPoints >= hybridData.MotherFreed;
			_fatherAdn = Mathf.Max(hybridData.FatherFreed - fatherPoints, 0);
			_motherAdn = Mathf.Max(hybridData.MotherFreed - motherPoints, 0);
			ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			if (archetypeDatabase.Animals.TryGetValue(hybridData.Father, out AnimalArchetype fatherArchetype))
			{
				fatherSprite = ResourceManager.GetAnimalSprite(fatherArchetype);
				_fatherAnimalId = fatherArchetype.Id;
			}
			if (archetypeDatabase.Animals.TryGetValue(hybridData.Mother, out AnimalArchetype motherArchetype))
			{
				motherSprite = ResourceManager.GetAnimalSprite(motherArchetype);
				_motherAnimalId = motherArchetype.Id;
			}
			// DNA sufficiency alone decides canHybridize; habitat room is checked separately, so
			// enough DNA with a full habitat shows the full marker instead of a buy button.
			canHybridize = _haveEnoughDNA;
		}
		int animalCount = BoardBehaviour.GetAnimalCount(Singleton<BoardBehaviour>.Instance.ZooBoard, animalArchetype, out var _);
		// Capacity is TotalAnimalPerHabitat (two) animals per habitat.
		bool hasRoomInHabitat = animalCount < TotalAnimalPerHabitat;
		if (_fillFatherImage != null)
		{
			_fillFatherImage.sprite = fatherSprite;
		}
		if (_buyFatherImage != null)
		{
			_buyFatherImage.sprite = fatherSprite;
		}
		if (_fillMotherImage != null)
		{
			_fillMotherImage.sprite = motherSprite;
		}
		if (_buyMotherImage != null)
		{
			_buyMotherImage.sprite = motherSprite;
		}
		if (_fatherFreedText != null)
		{
			// The shown count is capped at the requirement, so 12 points against 10 required reads
			// 10/10.
			_fatherFreedText.text = Math.Min(hybridData.FatherFreed, fatherPoints) + "/" + hybridData.FatherFreed;
		}
		if (_motherFreedText != null)
		{
			_motherFreedText.text = Math.Min(hybridData.MotherFreed, motherPoints) + "/" + hybridData.MotherFreed;
		}
		if (_barFatherImage != null)
		{
			// InverseLerp clamps to 0..1, so extra points keep the bar full; 4 of 10 fills 0.4.
			_barFatherImage.fillAmount = Mathf.InverseLerp(0f, hybridData.FatherFreed, fatherPoints);
		}
		if (_barMotherImage != null)
		{
			_barMotherImage.fillAmount = Mathf.InverseLerp(0f, hybridData.MotherFreed, motherPoints);
		}
		if (_animalBuyObject != null)
		{
			// Exactly one of the buy and fill panels is visible, and DNA sufficiency picks which.
			_animalBuyObject.SetActive(_haveEnoughDNA);
		}
		if (_animalFillObject != null)
		{
			_animalFillObject.SetActive(!_haveEnoughDNA);
		}
		if (_habitatFullObject != null)
		{
			_habitatFullObject.SetActive(canHybridize && !hasRoomInHabitat);
		}
		if (_animalName != null)
		{
			_animalName.text = Singleton<LocalizeManager>.Instance.GetText("_" + animalArchetype.Id.ToString().ToUpper());
		}
		if (_buyCrossButton != null)
		{
			_buyCrossButton.Tag = animalArchetype;
			// Removing before adding keeps a single subscription when SetupView runs several times
			// on the same card.
			_buyCrossButton.OnInputClickEvent -= OnBuyCrossClickCallback;
			_buyCrossButton.OnInputClickEvent += OnBuyCrossClickCallback;
			// This is only a first pass; when hybridizing is possible, the block below decides by
			// cost which of the two buy buttons stays active.
			_buyCrossButton.gameObject.SetActive(canHybridize && hasRoomInHabitat);
		}
		if (_buyADNButton != null)
		{
			_buyADNButton.OnInputClickEvent -= OnBuyAdnClickCallback;
			_buyADNButton.OnInputClickEvent += OnBuyAdnClickCallback;
		}
		if (_buyNoCostButton != null)
		{
			_buyNoCostButton.Tag = animalArchetype;
			_buyNoCostButton.OnInputClickEvent -= OnBuyCrossClickCallback;
			_buyNoCostButton.OnInputClickEvent += OnBuyCrossClickCallback;
			_buyNoCostButton.gameObject.SetActive(canHybridize && hasRoomInHabitat);
		}
		if (_infoButton != null)
		{
			_infoButton.OnInputClickEvent -= OnInfoClickCallback;
			_infoButton.OnInputClickEvent += OnInfoClickCallback;
		}
		// Coins take precedence over premium coins; an archetype with neither cost gets the
		// no-cost button, which raises the same buy callback.
		if (_buyCrossButton != null && canHybridize && hasRoomInHabitat)
		{
			if (animalArchetype.Cost.Coins > 0f)
			{
				SetPriceImage(eCurrencyType.coins);
				// The cost is cast to int before formatting, which drops any fractional part.
				SetPriceText(Framework.Strings.StringEx.GetCurrencyFormat((int)animalArchetype.Cost.Coins, 'M'));
				_buyCrossButton.gameObject.SetActive(true);
				_buyNoCostButton.gameObject.SetActive(false);
			}
			else if (animalArchetype.Cost.PremiumCoins > 0f)
			{
				SetPriceImage(eCurrencyType.premiumCoins);
				SetPriceText(Framework.Strings.StringEx.GetCurrencyFormat((int)animalArchetype.Cost.PremiumCoins, 'M'));
				_buyCrossButton.gameObject.SetActive(true);
				_buyNoCostButton.gameObject.SetActive(false);
			}
			else
			{
				_buyNoCostButton.gameObject.SetActive(true);
				_buyCrossButton.gameObject.SetActive(false);
			}
		}
		if (_itemInfo != null)
		{
			_itemInfo.SetupView(animalArchetype);
		}
		// Every setup starts on the shop face, with the rendered animal shown.
		ShowInfo(show: false);
	}

	public void ShowNow()
	{
		// Toggles between the info face and the shop face; it does nothing when no ItemInfoView is
		// assigned.
		if (!(_itemInfo == null))
		{
			ShowInfo(!_itemInfo.gameObject.activeSelf);
		}
	}

	public void CheckAnimalColor()
	{
		// Unlocked hybrids render in white and locked ones in black.
		bool isUnlocked = Singleton<BoardBehaviour>.Instance.IsHybridUnlocked(_animalArchetype);
		SetAnimalColor(isUnlocked ? Color.white : Color.black);
	}

	private void OnBuyCrossClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (_onBuyCrossClickCallback != null)
		{
			_onBuyCrossClickCallback(controlInput, eventData);
		}
	}

	private void OnBuyAdnClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
	{
		// The popup is loaded or reused, filled with the parent ids and missing DNA from the last
		// SetupView, then pushed on the popup-messages channel.
		ScreenControllerAdnPopup screenControllerAdnPopup = Singleton<Framework.GUI.ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerAdnPopup>(false);
		screenControllerAdnPopup.SetAnimals(_fatherAnimalId, _motherAnimalId, _fatherAdn, _motherAdn);
		Singleton<Framework.GUI.ScreenManager>.Instance.ShowScreen(screenControllerAdnPopup, new Framework.GUI.ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES, 0f, 0f, false, Framework.GUI.ScreenManager.ShowMode.Push, 0f, null, null));
	}

	private void OnInfoClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetTrigger("Rotate");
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

	private void ShowInfo(bool show)
	{
		if (_itemInfo != null)
		{
			_itemInfo.gameObject.SetActive(show);
			// The rendered animal hides while the info face is shown; this sits inside the
			// ItemInfoView check, so with no ItemInfoView the animal's visibility is never changed
			// here.
			if (_animalRenderTextureController != null)
			{
				_animalRenderTextureController.ShowAnimal(_animalArchetype, !show);
			}
		}
		if (_itemShopObject != null)
		{
			_itemShopObject.SetActive(!show);
		}
		// The back image shows with the info face and the info image shows with the shop face, so
		// one of the two is always visible.
		if (_backImage != null)
		{
			_backImage.gameObject.SetActive(show);
		}
		if (_infoImage != null)
		{
			_infoImage.gameObject.SetActive(!show);
		}
	}

	private void SetAnimalColor(Color color)
	{
		if (_animalRenderTextureController != null)
		{
			_animalRenderTextureController.SetAnimalColor(_animalArchetype, color);
		}
	}
}
