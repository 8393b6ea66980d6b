/*
 * Shows one crop offer in the hothouse shop: picture, coin price, growth time, food reward,
 * localized name, and a lock panel that replaces the buy button while the crop is unavailable.
 * SetupView stores the crop both in _archetype and as the buy button's Tag. UpdateView and
 * CheckLock test that Tag, so before SetupView they do nothing. SetHothouseLevel only stores the
 * level; the lock changes on the next CheckLock or UpdateView.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils.Patterns;
using Framework.Strings;
using Framework.GUI.Controller;

public class ItemCropView : MonoBehaviour 
{
    [SerializeField]
    private GameObject _lockGameObject;

    [SerializeField]
    private ControlInput _buyButton;

    [SerializeField]
    private Image _itemImage;

    int _hothouseLevel;

    [SerializeField]
    private Text _nameText;

    [SerializeField]
    private Text _priceText;

    [SerializeField]
    private Text _timeText;

    [SerializeField]
    private Text _rewardText;

    [SerializeField]
    private Text _lockText;

    private CropsArchetype _archetype;


    #region Properties

    public ControlInput BuyButton
    {
        get { return _buyButton; }
    }
    #endregion


    #region Public Methods

    public void SetupView(CropsArchetype archetype, int hl)
    {
        // The Tag lets whoever handles the buy button read which crop it belongs to.
        _buyButton.Tag = archetype;
        this._archetype = archetype;
        this._hothouseLevel = hl;

        UpdateView();
    }

    public void UpdateView()
    {
        if (_buyButton.Tag is CropsArchetype)
        {
            CheckLock();

            _itemImage.sprite = ResourceManager.GetCropSprite(_archetype);
            // Cost and food are cast to int, so any fractional part is dropped.
            _priceText.text = StringEx.GetCurrencyFormat((int)_archetype.Cost.Coins);
            UpdateCropText();
            _timeText.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(_archetype.Time);
            _rewardText.text = StringEx.GetCurrencyFormat((int)_archetype.Food);
        }
    }

    public void UpdateCropText()
    {
		// For example, Id "carrot" looks up "_CARROT".
		_nameText.text = Singleton<LocalizeManager>.Instance.GetText("_" + _archetype.Id.ToUpper());
    }

    public void SetHothouseLevel(int hl)
    {
        _hothouseLevel = hl;
    }

    public void CheckLock()
    {
        if (_buyButton.Tag is CropsArchetype)
        {
            CropsArchetype ca = this._buyButton.Tag as CropsArchetype;
            GameUser gu = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

            // The hothouse requirement is checked before the zoo level, so a crop failing both
            // shows only the hothouse message. For example, with required level 3 and hothouse
            // level 2, the hothouse text shows even if the zoo level is also too low.
            if (ca.HotHouseLevelRequired > _hothouseLevel)
            {
                _lockGameObject.SetActive(true);
                _buyButton.gameObject.SetActive(false);
                // The localized text is a format string whose placeholder receives the required
                // level.
                _lockText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_ITEM_UNLOCK_HOTHOUSE_LEVEL"), ca.HotHouseLevelRequired);
            }
            else if (ca.UnlockAtZooLvl > gu.Level)
            {
                _lockGameObject.SetActive(true);
                _buyButton.gameObject.SetActive(false);
                _lockText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_ITEM_UNLOCK_LEVEL"), ca.UnlockAtZooLvl);
            }
            else
            {
                // When unlocked, the lock panel hides and the buy button shows; _lockText keeps
                // its last value.
                _lockGameObject.SetActive(false);
                _buyButton.gameObject.SetActive(true);
            }
        }
    }

    #endregion
}
