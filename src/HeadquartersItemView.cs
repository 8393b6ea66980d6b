/*
 * Fills one shop item with a localized name, current and old prices rounded up, their currency
 * icons, the item icon and an optional extra icon. It then wires the buy button to the given
 * delegate and stores the given tag on it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Utils.Patterns;
using Framework.Strings;
using Game.Docs.Shared;

public class HeadquartersItemView : MonoBehaviour {

    [SerializeField]
    private ControlInput _buyButton;

    [SerializeField]
    private GameObject _rays;
    [SerializeField]
    private GameObject _stripes;

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text oldPriceText; 
    [SerializeField]
    private Text newPriceText;
    [SerializeField]
    private Text quantityText;
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Image currencyImage;
    [SerializeField]
    private Image oldCurrencyImage;
    [SerializeField]
    private Image extraImage;

    public void Setup(string name, Currency cost, Currency oldCost, int quantity, Sprite icon, Sprite extraIcon, OnInputClickDelegate buyDelegate, object tag)
    {
        nameText.text = LocalizeManager.Instance.GetText(name);
		// Prices are rounded up, so 9.2 shows as 10.
		newPriceText.text = Mathf.CeilToInt (cost.DefaultValue).GetCurrencyFormat ();
		oldPriceText.text = Mathf.CeilToInt (oldCost.DefaultValue).GetCurrencyFormat ();

        // Premium-coin prices get the rays background, and any other currency gets the stripes.
        if (cost.DefaultCurrencyType == eCurrencyType.premiumCoins)
        {
            _rays.gameObject.SetActive(true);
            _stripes.gameObject.SetActive(false);
        }
        else
        {
            _rays.gameObject.SetActive(false);
            _stripes.gameObject.SetActive(true);
        }

        currencyImage.sprite = ResourceManager.GetCurrencySprite(cost.DefaultCurrencyType);
        oldCurrencyImage.sprite = ResourceManager.GetCurrencySprite(oldCost.DefaultCurrencyType);

        itemImage.sprite = icon;

        extraImage.gameObject.SetActive(extraIcon != null);
        if (extraIcon != null)
        {
            extraImage.sprite = extraIcon;
        }

        quantityText.gameObject.SetActive(false);
        // A quantity above one is put before the name, so 3 gives "x3 " then the localized name;
        // the quantity label stays hidden either way.
        if (quantity > 1)
        {
            nameText.text = "x" + quantity + " " + LocalizeManager.Instance.GetText(name);
        }

        // Removing the delegate first keeps a repeated Setup with the same delegate from
        // subscribing it twice.
        _buyButton.OnInputClickEvent -= buyDelegate;
        _buyButton.OnInputClickEvent += buyDelegate;

        // The tag is stored on the button, where the click handler can read it.
        _buyButton.Tag = tag;
    }
}
