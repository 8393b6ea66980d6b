/*
 * Renders one shop card for an archetype, with lock overlays, price, a quantity counter and either
 * a sprite or a 3D animal preview, and flips the card between its front and an info side.
 * SetupView first resets every optional overlay, then turns overlays back on case by case from the
 * player level, zoo stats, board upgrades and archetype database read through the DocumentService
 * singleton. It decides whether the buy button shows only at the end, from the combined overlay
 * state. ShowNow toggles on _State: one call hides the front and opens the info panel, and the
 * next restores the animal preview and reruns SetupView with the stored archetype. The lock
 * buttons send clicks to service or genetic-reserve screens through ScreenManager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Framework.Utils.Patterns;
using Framework.GUI;
using Game.Screens;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Localize;
using Framework.Strings;

public class ItemShopView : MonoBehaviour
{
	/// <summary>
	/// Default cap of animals per habitat, used by SetupView for the quantity text and for enabling
	/// the buy button; a fixed set of ids lowers it to 1.
	/// </summary>
	private const int TotalAnimalPerHabitat = 2;

	[SerializeField]
	private GameObject _lockGameObject;

	[SerializeField]
	private ControlInput _lockByBuildingButton;

	[SerializeField]
	private GameObject _lockByMaintenanceGameObject;

	[SerializeField]
	private GameObject _lockBySecurityGameObject;

	[SerializeField]
	private ControlInput _lockByGeneticReserveGameObject;

	[SerializeField]
	private GameObject _maxInstancesGameObject;

	[SerializeField]
	private Text _maxInstancesText;

	[SerializeField]
	private GameObject _arrowGameObject;

	[SerializeField]
	private ControlInput _buyButton;

	[SerializeField]
	private ControlInput _infoButton;

	[SerializeField]
	private Image _itemImage;

	[SerializeField]
	private Image _priceImage;

	[SerializeField]
	private Image _backImage;

	[SerializeField]
	private Image _infoImage;

	[SerializeField]
	private Image _firstBackground;

	[SerializeField]
	private Image _secondBackground;

	[SerializeField]
	private Sprite _defaultBackground;

	[SerializeField]
	private Sprite _specialBackground;

	[SerializeField]
	private Text _nameText;

	[SerializeField]
	private Text _priceText;

	[SerializeField]
	private Text _quantityText;

	[SerializeField]
	private Text _lockText;

	[SerializeField]
	private GameObject _infopanel;

	[SerializeField]
	private GameObject itemShopPanel;

	[SerializeField]
	private GameObject _animalParent;

	[SerializeField]
	private GameObject _offerPanel;

	[SerializeField]
	private ItemInfoView _itemInfo;

	/// <summary>
	/// SetupView indexes this array directly for animals (0 own bioma, 1 common, 2 other, 3
	/// special), so animal cards need at least four entries; null entries are tolerated only in the
	/// reset loop.
	/// </summary>
	[SerializeField]
	private GameObject[] _biomaFrames;

	[SerializeField]
	private Color _defaultTextColor;

	[SerializeField]
	private Color _specialTextColor;

	/// <summary>
	/// Archetype from the last SetupView call; ShowNow reuses it to rebuild the front side.
	/// </summary>
	private Archetype _arquetype;

	/// <summary>
	/// Animal preview child found by GetAnimal on the first ShowNow call; SetupView reactivates it
	/// whenever it is set.
	/// </summary>
	private GameObject _animalprefabRef;

	/// <summary>
	/// Skinned meshes of an aquatic preview, kept from ShowNow until the delayed ActiveSkinmesh
	/// call.
	/// </summary>
	private SkinnedMeshRenderer[] _skinedmeshs;

	/// <summary>
	/// True while the front side is shown; SetupView sets it, and ShowNow reads it to choose which
	/// way to flip.
	/// </summary>
	private bool _State = true;

	public ControlInput BuyButton {
		get {
			return _buyButton;
		}
	}

	public ControlInput InfoButton {
		get {
			return _infoButton;
		}
	}

	public GameObject AnimalParent {
		get {
			return _animalParent;
		}
		set {
			_animalParent = value;
		}
	}

	public void SetupView(Archetype archetype)
	{
		// zooBoard feeds the building and animal counts below, and zooStats feeds the
		// deployed-building and bought-upgrade checks.
		ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
		ZooStats zooStats = Singleton<DocumentService>.Instance.GetDocument<ZooStats>("ZooStats");
		// The same view is reused for different archetypes, so every overlay, background and text
		// colour goes back to its default before the per-type branches switch things back on.
		_maxInstancesGameObject.SetActive(false);
		_lockBySecurityGameObject.SetActive(false);
		_offerPanel.SetActive(false);
		_lockByMaintenanceGameObject.SetActive(false);
		_lockByGeneticReserveGameObject.gameObject.SetActive(false);
		_lockByBuildingButton.gameObject.SetActive(false);
		_buyButton.gameObject.SetActive(true);
		_firstBackground.sprite = _defaultBackground;
		_secondBackground.sprite = _defaultBackground;
		_nameText.color = _defaultTextColor;
		_quantityText.color = _defaultTextColor;
		foreach (GameObject biomaFrame in _biomaFrames) {
			if (biomaFrame != null) {
				biomaFrame.SetActive(false);
			}
		}
		bool isLockedByLevel = false;
		GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
		// Example: UnlockAtZooLvl 10 with user level 8 shows the level lock, and isLockedByLevel
		// then skips all building checks below, so a locked building shows a count of 0.
		_lockGameObject.SetActive(archetype.UnlockAtZooLvl > gameUser.Level);
		if (_lockGameObject.activeSelf) {
			_lockText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_ITEM_UNLOCK_LEVEL"), archetype.UnlockAtZooLvl);
			isLockedByLevel = true;
		}
		if (archetype.ShowOffer) {
			_offerPanel.SetActive(true);
		}
		if (archetype.IsSpecial) {
			_firstBackground.sprite = _specialBackground;
			_secondBackground.sprite = _specialBackground;
			_nameText.color = _specialTextColor;
			_quantityText.color = _specialTextColor;
		}
		BuildingArchetype buildingArchetype = archetype as BuildingArchetype;
		if (buildingArchetype != null) {
			int buildingCount = 0;
			int extraInstances = 0;
			if (!isLockedByLevel) {
				bool hasMaintenanceCenter = zooStats.GetSpecificStat(ZooStats.eStat.BuildingsDeployed, "MaintenanceCenter") > 0;
				bool hasSecurityCenter = zooStats.GetSpecificStat(ZooStats.eStat.BuildingsDeployed, "SecurityCenter") > 0;
				// The building-lock button appears only when the building is blocked by
				// maintenance or security and the upgrade named by its Id plus "_Unlock" has not
				// been bought.
				_lockByBuildingButton.gameObject.SetActive((buildingArchetype.BlockedByMaintenance || buildingArchetype.BlockedBySecurity) && !zooStats.GetUpgradesBought().Contains(buildingArchetype.Id + "_Unlock"));
				if (_lockByBuildingButton.gameObject.activeSelf) {
					// Maintenance wins when both flags are set. The button is clickable only if
					// the matching center has been deployed (stat above 0). Every handler is
					// removed before one is added, so repeated SetupView calls never stack
					// subscriptions, and a disabled button keeps none.
					if (buildingArchetype.BlockedByMaintenance) {
						_lockByMaintenanceGameObject.SetActive(true);
						_lockBySecurityGameObject.SetActive(false);
						if (hasMaintenanceCenter) {
							_arrowGameObject.SetActive(true);
							_lockByBuildingButton.enabled = true;
							_lockByBuildingButton.GetComponent<Button>().enabled = true;
							_lockByBuildingButton.OnInputClickEvent -= OnLockBySecurityButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByMaintenanceButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByGeneticReserveButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent += OnLockByMaintenanceButtonOnInputClickEvent;
						}
						else {
							_arrowGameObject.SetActive(false);
							_lockByBuildingButton.enabled = false;
							_lockByBuildingButton.GetComponent<Button>().enabled = false;
							_lockByBuildingButton.OnInputClickEvent -= OnLockBySecurityButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByMaintenanceButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByGeneticReserveButtonOnInputClickEvent;
						}
					}
					else if (buildingArchetype.BlockedBySecurity) {
						_lockByMaintenanceGameObject.SetActive(false);
						_lockBySecurityGameObject.SetActive(true);
						if (hasSecurityCenter) {
							_arrowGameObject.SetActive(true);
							_lockByBuildingButton.enabled = true;
							_lockByBuildingButton.GetComponent<Button>().enabled = true;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByMaintenanceButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockBySecurityButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByGeneticReserveButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent += OnLockBySecurityButtonOnInputClickEvent;
						}
						else {
							_arrowGameObject.SetActive(false);
							_lockByBuildingButton.enabled = false;
							_lockByBuildingButton.GetComponent<Button>().enabled = false;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByMaintenanceButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockBySecurityButtonOnInputClickEvent;
							_lockByBuildingButton.OnInputClickEvent -= OnLockByGeneticReserveButtonOnInputClickEvent;
						}
					}
				}
				// Extra capacity: when the board has bought the "Limit" + Id upgrade and the
				// database holds a matching element, its Value1, truncated to int, is added to
				// MaxInstances.
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains("Limit" + archetype.Id)) {
					ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					BuildingElementArchetype limitElement = null;
					if (archetypeDatabase.BuildingElements.TryGetValue("Limit" + archetype.Id, out limitElement)) {
						extraInstances = (int)limitElement.Value1;
					}
				}
				bool ignored = false;
				buildingCount = BoardBehaviour.GetBuildingCount(zooBoard, buildingArchetype, out ignored);
				// Example: MaxInstances 3, extraInstances 1 and 4 buildings placed gives 4 >= 4,
				// so the max-instances overlay shows and later hides the buy button.
				_maxInstancesGameObject.SetActive(buildingCount >= buildingArchetype.MaxInstances + extraInstances);
				if (_maxInstancesGameObject.activeSelf) {
					_maxInstancesText.text = Singleton<LocalizeManager>.Instance.GetText("_MAX_INSTANCES_FOR_BUILDING");
				}
			}
			// Runs even when the item is locked by level; the count then stays 0 and only
			// MaxInstances is shown, e.g. "0/3".
			_quantityText.text = buildingCount + "/" + (buildingArchetype.MaxInstances + extraInstances);
		}
		UpgradeableArchetype upgradeableArchetype = archetype as UpgradeableArchetype;
		if (upgradeableArchetype != null) {
			Currency cost = upgradeableArchetype.Cost;
			// Premium coins take priority whenever they are above 0; otherwise the coin price is
			// shown. The int cast drops any fraction.
			float price = (!(cost.PremiumCoins > 0f)) ? cost.Coins : cost.PremiumCoins;
			_priceText.text = StringEx.GetCurrencyFormat((int)price, 'M');
			_priceImage.sprite = ResourceManager.GetCurrencySprite((!(cost.PremiumCoins > 0f)) ? eCurrencyType.coins : eCurrencyType.premiumCoins);
		}
		AnimalArchetype animalArchetype = archetype as AnimalArchetype;
		if (animalArchetype != null) {
			// Animals outside the user's bioma overwrite the price with OtherBiomaCost, using the
			// same premium-first rule.
			bool isCompatibleBioma = animalArchetype.CompatibleBiomas.Contains(gameUser.BiomaType);
			if (!isCompatibleBioma) {
				Currency otherBiomaCost = animalArchetype.OtherBiomaCost;
				float otherBiomaPrice = (!(otherBiomaCost.PremiumCoins > 0f)) ? otherBiomaCost.Coins : otherBiomaCost.PremiumCoins;
				_priceText.text = StringEx.GetCurrencyFormat((int)otherBiomaPrice, 'M');
				_priceImage.sprite = ResourceManager.GetCurrencySprite((!(otherBiomaCost.PremiumCoins > 0f)) ? eCurrencyType.coins : eCurrencyType.premiumCoins);
			}
			_itemImage.gameObject.SetActive(false);
			_quantityText.gameObject.SetActive(true);
			// The first matching flag wins, in the order special, common, other, own; if none
			// matches, every frame stays hidden from the reset.
			if (animalArchetype.IsSpecial) {
				_biomaFrames[0].SetActive(false);
				_biomaFrames[1].SetActive(false);
				_biomaFrames[2].SetActive(false);
				_biomaFrames[3].SetActive(true);
			}
			else if (animalArchetype.IsCommonBioma) {
				_biomaFrames[0].SetActive(false);
				_biomaFrames[1].SetActive(true);
				_biomaFrames[2].SetActive(false);
				_biomaFrames[3].SetActive(false);
			}
			else if (animalArchetype.IsOtherBioma) {
				_biomaFrames[0].SetActive(false);
				_biomaFrames[1].SetActive(false);
				_biomaFrames[2].SetActive(true);
				_biomaFrames[3].SetActive(false);
			}
			else if (animalArchetype.IsOwnBioma) {
				_biomaFrames[0].SetActive(true);
				_biomaFrames[1].SetActive(false);
				_biomaFrames[2].SetActive(false);
				_biomaFrames[3].SetActive(false);
			}
			if (_animalprefabRef != null) {
				_animalprefabRef.SetActive(true);
			}
			bool animalFlag = false;
			// animalFlag is not read afterwards; only the count is used.
			int animalCount = BoardBehaviour.GetAnimalCount(zooBoard, animalArchetype, out animalFlag);
			// The listed ids allow a single animal per habitat.
			int maxAnimals = TotalAnimalPerHabitat;
			if (archetype.Id == "Vakypandy" || archetype.Id == "Trotuman" || archetype.Id == "Jonas" || archetype.Id == "Revieh" || archetype.Id == "Luburso" || archetype.Id == "Rudolf" || archetype.Id == "Gorilla") {
				maxAnimals = 1;
			}
			// The shown count is capped at the maximum: with max 2, 3 animals gives "2/2" and 1
			// animal gives "1/2"; buying is allowed only below the cap.
			_quantityText.text = Math.Min(maxAnimals, animalCount) + "/" + maxAnimals;
			bool canBuy = animalCount < maxAnimals;
			_buyButton.enabled = canBuy;
			// A full habitat reuses the level-lock overlay and replaces its text with the
			// full-house message, so the buy button is hidden by the final visibility check.
			if (!_buyButton.enabled) {
				_lockGameObject.SetActive(true);
				if (animalCount >= maxAnimals) {
					_lockText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_FULL_HOUSE"), archetype.UnlockAtZooLvl);
				}
			}
		}
		else {
			// Non-animal items show a sprite instead of a preview, and only buildings keep the
			// quantity counter.
			_itemImage.gameObject.SetActive(true);
			if (archetype is BuildingArchetype) {
				_quantityText.gameObject.SetActive(true);
			}
			else {
				_quantityText.gameObject.SetActive(false);
			}
			_itemImage.sprite = ResourceManager.GetBuildingSprite(archetype);
			// Scale follows texture width: 128 px gives 0.6, 256 px gives 0.8, and any other width
			// gives 1; a missing sprite or texture leaves the previous scale.
			if (_itemImage.sprite != null && _itemImage.sprite.texture != null) {
				if (_itemImage.sprite.texture.width == 128) {
					_itemImage.rectTransform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
				}
				else if (_itemImage.sprite.texture.width == 256) {
					_itemImage.rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				}
				else {
					_itemImage.rectTransform.localScale = new Vector3(1f, 1f, 1f);
				}
			}
			_buyButton.enabled = true;
		}
		_nameText.gameObject.SetActive(true);
		// Localization key is "_" plus the upper-cased Id.
		_nameText.text = Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpper());
		_backImage.enabled = false;
		_infoImage.enabled = true;
		// The buy button's Tag holds the archetype and the info button's Tag holds this view, for
		// whatever handles their clicks.
		_buyButton.Tag = archetype;
		_infoButton.Tag = this;
		_arquetype = archetype;
		_State = true;
		_infopanel.SetActive(false);
		itemShopPanel.SetActive(true);
		// The maintenance and security overlays share a grandparent container, shown only when one
		// of them is active.
		_lockBySecurityGameObject.transform.parent.parent.gameObject.SetActive(_lockBySecurityGameObject.activeSelf || _lockByMaintenanceGameObject.activeSelf);
		// Final buy visibility: hidden if the max-instances, building-lock, level/full lock or
		// genetic-reserve overlay is on; the genetic-reserve check also needs that component
		// enabled.
		_buyButton.gameObject.SetActive(!_maxInstancesGameObject.activeSelf && !_lockByBuildingButton.gameObject.activeSelf && !_lockGameObject.activeSelf && !_lockByGeneticReserveGameObject.isActiveAndEnabled);
		if (_itemInfo != null) {
			_itemInfo.SetupView(archetype);
		}
	}

	/// <summary>
	/// Needs an Animator on this object; the "Rotate" trigger only plays the flip animation, and
	/// ShowNow does the content swap.
	/// </summary>
	public void ShowInfo()
	{
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("Rotate");
	}

	/// <summary>
	/// Toggles the card: with _State true it switches to the info side, otherwise it rebuilds the
	/// front through SetupView, which sets _State back to true.
	/// </summary>
	public void ShowNow()
	{
		if (!_State) {
			AnimalArchetype animalArchetype = _arquetype as AnimalArchetype;
			if (animalArchetype != null && _animalprefabRef != null) {
				// Reads the aquatic flag from the first animal of the preview's AnimalBehaviour.
				// Aquatic meshes go to layer 0 now and return to layer 8 after 0.3 s through
				// ActiveSkinmesh.
				bool isAcuatic = _animalprefabRef.GetComponent<AnimalBehaviour>().GetAnimal(0).GetComponent<AnimIdle>().isAcuatic;
				if (isAcuatic) {
					_skinedmeshs = _animalprefabRef.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
					int i;
					for (i = 0; i < _skinedmeshs.Length; i++) {
						_skinedmeshs[i].transform.gameObject.layer = 0;
					}
					Invoke("ActiveSkinmesh", 0.3f);
				}
				_animalprefabRef.SetActive(true);
			}
			SetupView(_arquetype);
		}
		else {
			// The preview child is looked up only here; if no child matches, _animalprefabRef
			// becomes null and the later restore skips the preview.
			_State = false;
			AnimalArchetype animalArchetype = _arquetype as AnimalArchetype;
			if (animalArchetype != null) {
				_animalprefabRef = GetAnimal(animalArchetype);
				if (_animalprefabRef != null) {
					_animalprefabRef.SetActive(false);
				}
				_quantityText.gameObject.SetActive(false);
			}
			_backImage.enabled = true;
			_infoImage.enabled = false;
			_itemImage.gameObject.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_lockGameObject.SetActive(false);
			// Same grandparent container that SetupView toggles, reached through the maintenance
			// overlay.
			_lockByMaintenanceGameObject.gameObject.transform.parent.parent.gameObject.SetActive(false);
			_lockByGeneticReserveGameObject.gameObject.SetActive(false);
			_nameText.gameObject.SetActive(false);
			_infopanel.SetActive(true);
			itemShopPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the child of AnimalParent whose AnimalBehaviour has this archetype, or null when
	/// none matches or animalArchetype is null. Every child must carry an AnimalBehaviour.
	/// </summary>
	private GameObject GetAnimal(AnimalArchetype animalArchetype = null)
	{
		int i;
		for (i = 0; i < AnimalParent.transform.childCount; i++) {
			AnimalArchetype animalArq = AnimalParent.transform.GetChild(i).gameObject.GetComponent<AnimalBehaviour>().AnimalArq;
			if (animalArchetype != null && animalArq == animalArchetype) {
				return AnimalParent.transform.GetChild(i).gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Opens the services screen for the deployed maintenance center, pushed on the MENUS channel;
	/// clicks during a screen transition or load are dropped.
	/// </summary>
	private void OnLockByMaintenanceButtonOnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
	{
		if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()) {
			ScreenControllerServices screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServices>(false);
			screen.SetFromShopId(Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId("MaintenanceCenter"));
			Singleton<ScreenManager>.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, ScreenManager.ShowMode.Push, 0f, null, null));
		}
	}

	/// <summary>
	/// Same as the maintenance handler, but for the security center.
	/// </summary>
	private void OnLockBySecurityButtonOnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
	{
		if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()) {
			ScreenControllerServices screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServices>(false);
			screen.SetFromShopId(Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId("SecurityCenter"));
			Singleton<ScreenManager>.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, ScreenManager.ShowMode.Push, 0f, null, null));
		}
	}

	/// <summary>
	/// Does nothing until the given mission has been viewed; then it pushes the donate-request
	/// screen with an alpha transition and closes the MAPHUD channel.
	/// </summary>
	private void OnLockByGeneticReserveButtonOnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
	{
		if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()) {
			if (Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionViewed, "Mission_Campaign_226") == 0) {
				return;
			}
			ScreenControllerGeneticReserveDonateRequest screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerGeneticReserveDonateRequest>(false);
			Singleton<ScreenManager>.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD, null, 0f);
		}
	}

	/// <summary>
	/// Called by name through Invoke from ShowNow, so renaming it breaks the delayed call; it
	/// restores every stored mesh to layer 8.
	/// </summary>
	private void ActiveSkinmesh()
	{
		int i;
		for (i = 0; i < _skinedmeshs.Length; i++) {
			_skinedmeshs[i].transform.gameObject.layer = 8;
		}
	}
}
