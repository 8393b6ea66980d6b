using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Framework.Audio;
using Framework.Localize;
using Framework.Strings;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;

/// <summary>
/// Fills one service card from a building-element archetype and switches it between its service
/// face and its item-info face. Every widget setter skips widgets that are not assigned.
/// </summary>
public class ItemServicesView : MonoBehaviour
{
    [SerializeField]
    private GameObject _servicePanelObject;
    [SerializeField]
    private ItemInfoView _itemInfo;
    [SerializeField]
    private Image _backImage;
    [SerializeField]
    private Image _infoImage;
    [SerializeField]
    private Text _nameText;
    [SerializeField]
    private Image _serviceImage;
    [SerializeField]
    private GameObject _upgradeObject;
    [SerializeField]
    private Text _quantityText;
    [SerializeField]
    private Text _priceText;
    [SerializeField]
    private Image _priceImage;
    [SerializeField]
    private Text _lockText;
    [SerializeField]
    private GameObject _lockObject;
    [SerializeField]
    private GameObject _buyObject;
    [SerializeField]
    private GameObject _infoAndBackObject;
    [SerializeField]
    private ControlInput _buyButton;
    [SerializeField]
    private ControlInput _infoButton;

    /// <summary>
    /// Starts as the element archetype passed to SetupView. For a center upgrade that is already
    /// bought, it is replaced by the matching building archetype, which then drives the name,
    /// sprite, info panel and buy-button tag.
    /// </summary>
    private Archetype _archetype;

    private OnInputClickDelegate _onBuyServiceClickCallback;

    public void SetupView(BuildingElementArchetype buildingElementArchetype, OnInputClickDelegate onBuyServiceClickCallback)
    {
		_archetype = buildingElementArchetype;
        _onBuyServiceClickCallback = onBuyServiceClickCallback;

        // A null archetype returns after storing the callback, so the card keeps whatever it
        // showed before.
        if (_archetype == null) return;

        GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
        bool hasRequiredLevel = gameUser.Level >= _archetype.UnlockAtZooLvl;
        bool alreadyBought = Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains(_archetype.Id);
        // Only Security Center and Maintenance Center elements count as centers. Their unlock
        // upgrade is bought once, after which the card sells the building itself.
        bool isCenter = buildingElementArchetype.Building.Equals(ArchetypeDatabase.eBuilding.SecurityCenter.ToString())
                        || buildingElementArchetype.Building.Equals(ArchetypeDatabase.eBuilding.MaintenanceCenter.ToString());
        bool maxInstances = false;

        // Check if object already bought. Because the upgrade that unlock the buildings can be bought just one time
        // we need to set the archetype to the specific BuildingArchetype for cost and lock text information
        if (alreadyBought && isCenter)
        {
            // The building id comes from the element id with "_Unlock" removed, so an element id
            // "X_Unlock" resolves to the building "X".
            string buildingDBId = buildingElementArchetype.Id.Replace("_Unlock", string.Empty);
            ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            _archetype = archetypeDB.GetArchetype(buildingDBId);
            if (_archetype == null) return;

            BuildingArchetype building = _archetype as BuildingArchetype;
            if (building == null) return;

            // The level check is redone against the building's own unlock level, which replaces
            // the element's level check.
            hasRequiredLevel = gameUser.Level >= building.UnlockAtZooLvl;

            ZooStats stats = Singleton<DocumentService>.Instance.GetDocument<ZooStats>("ZooStats");

            int quantity = stats.GetSpecificStat(ZooStats.eStat.BuildingsPlaced, building.Id);
            int limitAmount = 0;

            // Only Services buildings, or ids containing Hothouse, can have their placement limit
            // raised by a bought "Limit"+Id upgrade.
            if (building.PlaceableType == ePlaceableType.Services || building.Id.Contains(ArchetypeDatabase.eBuilding.Hothouse.ToString()))
            {
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains("Limit"+building.Id))
                {
                    ArchetypeDatabase limitArchetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
                    BuildingElementArchetype limitInstanceUpgradeArchetype = null;
                    // The extra allowance is Value1 of that upgrade, cast to int. It stays 0 if
                    // the element is missing from the database.
                    if (limitArchetypeDB.BuildingElements.TryGetValue("Limit"+building.Id, out limitInstanceUpgradeArchetype))
                        limitAmount = (int)limitInstanceUpgradeArchetype.Value1;
                }
            }

            // If the max instances of building are already placed, we can not allow to buy any more.
            if (quantity >= building.MaxInstances + limitAmount)
                maxInstances = true;

            _quantityText.gameObject.SetActive(true);
            // For example, MaxInstances 2, a limit upgrade with Value1 1 and 3 placed gives "3/3".
            // Because 3 >= 3, maxInstances is true.
            _quantityText.text = quantity.ToString() + "/" + (building.MaxInstances + limitAmount).ToString();
            SetPrice(building.Cost);
        }
        else
        {
            _quantityText.gameObject.SetActive(false);
            SetPrice(buildingElementArchetype.Cost);
        }

        // && binds tighter than ||, so the lock shows when the level is too low, or when a center
        // has reached its instance cap.
        ShowLock(!hasRequiredLevel || isCenter && maxInstances);

        // The cap message is chosen only for a center at its cap. Every other case gets the
        // unlock-level message.
        SetLockText(isCenter && maxInstances ? string.Format(Singleton<LocalizeManager>.Instance.GetText("_MAX_INSTANCES_FOR_BUILDING"), _archetype.UnlockAtZooLvl)
                        : string.Format(Singleton<LocalizeManager>.Instance.GetText("_ITEM_UNLOCK_LEVEL"), _archetype.UnlockAtZooLvl));

        // The localization key is "_" plus the upper-cased id, so "Cafe" looks up "_CAFE".
        SetName(Singleton<LocalizeManager>.Instance.GetText("_" + _archetype.Id.ToUpper()));
        SetServiceImage(ResourceManager.GetSprite(_archetype));

        ShowInfoAndBackObject(true);
        // The upgrade badge marks a center element whose unlock upgrade has not been bought yet.
        ShowUpgrade(!alreadyBought && isCenter);

        SetInfo(_archetype);

        // Centers can be bought while the level allows it and the cap is not reached. Other
        // elements can be bought only once, at the required level.
        ShowBuy(isCenter ? hasRequiredLevel && !maxInstances : hasRequiredLevel && !alreadyBought);

        if (_buyButton != null)
        {
            // Removing the handler before adding it keeps exactly one subscription when SetupView
            // runs more than once on the same card.
            _buyButton.OnInputClickEvent -= OnBuyServiceClickCallback;
            _buyButton.OnInputClickEvent += OnBuyServiceClickCallback;
            // The buy handler receives the current archetype through Tag, which is the building
            // archetype when the swap above happened.
            _buyButton.Tag = _archetype;
        }

        if (_infoButton != null)
        {
            _infoButton.OnInputClickEvent -= OnInfoClickCallback;
            _infoButton.OnInputClickEvent += OnInfoClickCallback;
        }

        // Show service icon at start.
        ShowInfo(false);
    }

    /// <summary>
    /// Flips between the info face and the service face, based on whether the info view is
    /// currently active.
    /// </summary>
    public void ShowNow()
    {
        if (_itemInfo == null)
            return;

        ShowInfo(!_itemInfo.gameObject.activeSelf);
    }

    #region Event handling

    /// <summary>
    /// Forwards buy clicks to the callback from the latest SetupView. The call is skipped while no
    /// callback is set.
    /// </summary>
    private void OnBuyServiceClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        if (_onBuyServiceClickCallback != null)
        {
            _onBuyServiceClickCallback(controlInput, eventData);
        }
    }

    /// <summary>
    /// The info button only fires the Animator's "Rotate" trigger. Switching faces is left to
    /// whatever the animation calls, such as ShowNow.
    /// </summary>
    private void OnInfoClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Rotate");
        }
    }

    #endregion Event handling

    #region Show hide

    /// <summary>
    /// The two faces are mutually exclusive. The back image shows with the info view, and the info
    /// image shows with the service panel.
    /// </summary>
    private void ShowInfo(bool show)
    {
        if (_itemInfo != null) _itemInfo.gameObject.SetActive(show);
        if(_servicePanelObject != null) _servicePanelObject.SetActive(!show);
        // Back and Info buttons.
        if (_backImage != null) _backImage.gameObject.SetActive(show);
        if (_infoImage != null) _infoImage.gameObject.SetActive(!show);
    }

    private void ShowLock(bool show)
    {
        if (_lockObject != null) _lockObject.SetActive(show);
    }

    private void SetLockText(string text)
    {
        if (_lockText != null) _lockText.text = text;
    }

    private void SetName(string text)
    {
        if (_nameText != null) _nameText.text = text;
    }

    private void SetServiceImage(Sprite sprite)
    {
        if (_serviceImage != null) _serviceImage.sprite = sprite;
    }

    private void ShowUpgrade(bool show)
    {
        if (_upgradeObject != null) _upgradeObject.SetActive(show);
    }

    /// <summary>
    /// Converts Currency object to price string and type.
    /// </summary>
    private void SetPrice(Currency cost)
    {
        // Coins win when both prices are positive. If neither is positive, the price text and
        // image keep their previous values.
        if (cost.Coins > 0)
        {
            // Both amounts are cast to int before being formatted with the 'M' option.
            SetPriceText(StringEx.GetCurrencyFormat((int)cost.Coins, 'M'));
            SetPriceImage(eCurrencyType.coins);
        }
        else if (cost.PremiumCoins > 0)
        {
            SetPriceText(StringEx.GetCurrencyFormat((int)cost.PremiumCoins, 'M'));
            SetPriceImage(eCurrencyType.premiumCoins);
        }
    }

    private void SetPriceText(string text)
    {
        if (_priceText != null) _priceText.text = text;
    }

    private void SetPriceImage(eCurrencyType currencyType)
    {
        if (_priceImage != null) _priceImage.sprite = ResourceManager.GetCurrencySprite(currencyType);
    }

    private void ShowBuy(bool show)
    {
        if (_buyObject != null) _buyObject.SetActive(show);
    }

    private void ShowInfoAndBackObject(bool show)
    {
        if (_infoAndBackObject != null) _infoAndBackObject.SetActive(show);
    }

    private void SetInfo(Archetype archetype)
    {
        if (_itemInfo != null) _itemInfo.SetupView(archetype);
    }

    #endregion Show hide
}
