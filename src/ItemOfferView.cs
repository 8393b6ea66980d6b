/*
 * Shows one offer entry. When the offer names an animal archetype, it shows that animal's sprite
 * and uses the special background for special animals. Otherwise it shows the currency sprite,
 * with the special background for premium coins. SetupView stores the archetype, currency and
 * amount, and UpdateView draws from them.
 */
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.UI;

using Game;

public class ItemOfferView : MonoBehaviour
{
	[SerializeField]
	private Image _itemImage;

	[SerializeField]
	private Text _amountText;

	[SerializeField]
	private Image _backgroundImage;

	[SerializeField]
	private Image _specialBackgroundImage;

	private AnimalArchetype _archetype;
	private eCurrencyType _currencyType;
	private float _amount;

	public void SetupView(OfferItem item)
	{
		ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

		// _archetype is set only when an id is present and cleared otherwise, so a reused view
		// shows the currency item.
		_archetype = null;
		if (item.ArchetypeId != null)
		{
			_archetype = archetypeDatabase.GetAnimalArchetype(item.ArchetypeId);
		}

		// The offer's raw currency value is cast to eCurrencyType, so it must match one of that
		// enum's values.
		_currencyType = (eCurrencyType)item.CurrencyType;
		_amount = item.Amount;
		UpdateView();
	}

	public void UpdateView()
	{
		if (_archetype != null)
		{
			_itemImage.sprite = ResourceManager.GetAnimalSprite(_archetype);
			_backgroundImage.gameObject.SetActive(!_archetype.IsSpecial);
			_specialBackgroundImage.gameObject.SetActive(_archetype.IsSpecial);
		}
		else
		{
			
			_itemImage.sprite = ResourceManager.GetCurrencySprite(_currencyType);
			// Premium coins share the special background with special animals, and every other
			// currency uses the normal one.
			bool isPremium = (_currencyType == eCurrencyType.premiumCoins);
			_backgroundImage.gameObject.SetActive(!isPremium);
			_specialBackgroundImage.gameObject.SetActive(isPremium);
		}
		
		// The float amount is added to the text as it is, so 5 shows "x5" and 2.5 shows "x2.5".
		_amountText.text = "x" + _amount;
	}
}
