/*
 * Fills one inventory card from an archetype instance and flips it between a front face and an
 * info face. SetupView looks the archetype up in the "ArchetypeDB" document. Buildings get a
 * sprite; animals get a habitat frame, a level label and a star rarity. ShowNow flips the card to
 * the info face, hiding the front widgets and the matching animal model under the animal parent.
 * The next call puts them back and rebuilds the front through SetupView. _State, _instance,
 * _animalprefabRef and _lockWasActive carry the card's state from one flip to the next.
 */
using Game;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.IO.DocumentService;
using Framework.GUI;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using Framework.Strings;
using Framework.Utils.Logging;
using Framework.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using Game.UserPrefs;

public class ItemInventoryView : MonoBehaviour
{
	[SerializeField]
	GameObject _lockGameObject;

	[SerializeField]
	ControlInput _lockByBuildingButton;

	[SerializeField]
	GameObject _maxInstancesGameObject;

	[SerializeField]
	ControlInput _buyButton;

	[SerializeField]
	ControlInput _infoButton;

	[SerializeField]
	Image _itemImage;

	[SerializeField]
	Image _backImage;

	[SerializeField]
	Image _infoImage;

	[SerializeField]
	Text _nameText;

	[SerializeField]
	Text _placeText;

	[SerializeField]
	Text _quantityText;

	[SerializeField]
	Text _nameInfoText;

	[SerializeField]
	Text _habitatText;

	[SerializeField]
	GameObject _infopanel;

	[SerializeField]
	GameObject _animalParent;

	[SerializeField]
	private ItemInfoView _itemInfo;

	[SerializeField]
	private Text _levelTxt;

	[SerializeField]
	private ItemAnimalRarityView _itemStarRarity;

	[SerializeField]
	private GameObject[] _biomaFrames;

	const int TotalAnimalPerHabitat = 2;

	private ArchetypeInstance _instance;
	private GameObject _animalprefabRef;
	private SkinnedMeshRenderer[] _skinedmeshs;
	/// <summary>
	/// True while the front face is shown; SetupView sets it back to true and ShowNow flips it to
	/// false.
	/// </summary>
	private bool _State = true;
	/// <summary>
	/// Holds the lock object's active state from the moment the info face hid it, so the front face
	/// can bring it back as it was.
	/// </summary>
	private bool _lockWasActive;

	public ControlInput BuyButton
	{
        get { return _buyButton; }
    }

	public ControlInput InfoButton
	{
        get { return _infoButton; }
    }

	/// <summary>
	/// Builds the front face; every widget the info face changes is set again here, which is why
	/// ShowNow can return to the front by calling this method.
	/// </summary>
	public void SetupView(ArchetypeInstance instance)
	{
		ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
		Archetype archetype = null;
		if (archetypeDB.Archetypes.TryGetValue(instance.ArchetypeID, out archetype))
		{
			_itemImage.gameObject.SetActive(true);
			_quantityText.gameObject.SetActive(false);
			
			// Any archetype that is not an AnimalArchetype is drawn as a building: a sprite only,
			// with no stars, level label or habitat frames.
			if (!(archetype is AnimalArchetype)) 
			{
				_itemStarRarity.gameObject.SetActive(false);
				_itemImage.gameObject.SetActive(true);
				_levelTxt.gameObject.transform.parent.gameObject.SetActive(false);
				_biomaFrames[0].transform.parent.gameObject.SetActive(false);

				_itemImage.sprite = ResourceManager.GetBuildingSprite(archetype);

				// Sprites whose texture is exactly 256 pixels wide are drawn at 0.8 scale; the
				// scale is not reset for other widths.
				if(_itemImage.sprite != null && _itemImage.sprite.texture != null)
				{
					if(_itemImage.sprite.texture.width == 256)
					{
						_itemImage.rectTransform.localScale = new Vector3(0.8f,0.8f,0.8f);
					}
				}

			}else
			{
				// The four frames are exclusive: 3 for a hybrid, 1 for a common habitat, 2 for
				// another habitat, 0 for its own habitat. If no check matches, the frames keep
				// their earlier state.
				_biomaFrames[0].transform.parent.gameObject.SetActive(true);

				var animalInstance = instance as AnimalInstance;
				var aa = animalInstance.Archetype as AnimalArchetype;

				AnimalDocument animalDoc = Singleton<DocumentService>.Instance.GetDocument<AnimalDocument>("Animal");
				AnimalDocument.HybridData Data;
				// The hybrid test comes first, so an animal with an entry in the Animal document's
				// ChildrenData shows frame 3 even when a habitat flag is also set.
				if (animalDoc.ChildrenData.TryGetValue(aa.Id, out Data))
				{
					_biomaFrames[0].SetActive(false);
					_biomaFrames[1].SetActive(false);
					_biomaFrames[2].SetActive(false);
					_biomaFrames[3].SetActive(true);
				}
				else if (aa.IsCommonBioma) {
					_biomaFrames[0].SetActive(false);
					_biomaFrames[1].SetActive(true);
					_biomaFrames[2].SetActive(false);
					_biomaFrames[3].SetActive(false);

				}else if (aa.IsOtherBioma) {
					_biomaFrames[0].SetActive(false);
					_biomaFrames[1].SetActive(false);
					_biomaFrames[2].SetActive(true);
					_biomaFrames[3].SetActive(false);

				}else if (aa.IsOwnBioma) {
					_biomaFrames[0].SetActive(true);
					_biomaFrames[1].SetActive(false);
					_biomaFrames[2].SetActive(false);
					_biomaFrames[3].SetActive(false);

				}
				_levelTxt.text = instance.Level.ToString();
				_itemStarRarity.gameObject.SetActive(true);
				// The star rarity comes from the level alone: below 21 is Common, 21 to 25 Exotic,
				// 26 to 30 Fantastic, and 31 or more Legendary, so a level 23 animal shows Exotic.
				if (instance.Level < 21) 
				{
					_itemStarRarity.SetupView(AnimalInstance.Rarity.Common);
				}
				else if (instance.Level < 26) 
				{
					_itemStarRarity.SetupView(AnimalInstance.Rarity.Exotic);
				} 
				else if (instance.Level < 31) 
				{
					_itemStarRarity.SetupView(AnimalInstance.Rarity.Fantastic);
				} 
				else 
				{
					_itemStarRarity.SetupView(AnimalInstance.Rarity.Legendary);
				}



				_itemImage.gameObject.SetActive(false);
				_levelTxt.gameObject.transform.parent.gameObject.SetActive(true);

			}

			_buyButton.enabled = true;
			_nameText.gameObject.SetActive(true);
			// The localization key is an underscore followed by the upper-cased archetype id, so
			// an id "lion" looks up "_LION".
			_nameText.text = Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpper());
			_nameInfoText.text = _nameText.text;
			_backImage.enabled = false;
			_infoImage.enabled = true;
			_habitatText.gameObject.SetActive(false);
			// The buy button carries the instance and the info button carries this view, so their
			// click handlers can recover them from Tag.
			_buyButton.Tag = instance;
			_infoButton.Tag = this;
			_instance = instance;
			_State = true;
			// Buy is offered only when the max-instances, lock-by-building and lock objects are
			// all inactive, so those objects must already be set before this line runs.
			_buyButton.gameObject.SetActive (!_maxInstancesGameObject.activeSelf && !_lockByBuildingButton.gameObject.activeSelf && !_lockGameObject.activeSelf);
			_infopanel.SetActive (false);
			_placeText.text = Singleton<LocalizeManager>.Instance.GetText("_PLACE");

		}

		if (_itemInfo != null)
		{
			_itemInfo.SetupView(archetype);
		}

	}

	/// <summary>
	/// Needs an Animator on the same GameObject; the "Rotate" trigger only starts the animation and
	/// changes no card state.
	/// </summary>
	public void ShowInfo()
	{
		var anim = GetComponent<Animator>();
		anim.SetTrigger("Rotate");


	}

	/// <summary>
	/// The first call shows the info face, saving the lock state and hiding the animal model. The
	/// second call restores both and rebuilds the front through SetupView.
	/// </summary>
	public void ShowNow()
	{

		if (_State == false) {
			if (_instance.Archetype is AnimalArchetype) {
				_levelTxt.gameObject.transform.parent.gameObject.SetActive(true);
				if(_animalprefabRef!=null)
				{
					var animIdle = _animalprefabRef.GetComponent<AnimalBehaviour>().GetAnimal(0).GetComponent<AnimIdle>();
					var IsAcuatic = animIdle.isAcuatic;
					// Aquatic models first have every skinned mesh put on layer 0, then
					// ActiveSkinmesh moves them to layer 8 after 0.3 seconds.
					if(IsAcuatic)
					{
						_skinedmeshs = _animalprefabRef.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
						for(int i =0;i<_skinedmeshs.Length;i++)
						{
							_skinedmeshs[i].transform.gameObject.layer = 0;
						}
						Invoke("ActiveSkinmesh",0.3f);
					}
					_animalprefabRef.SetActive(true);
				}
			} 
			// The lock must be restored before SetupView, because SetupView reads the lock's
			// activeSelf to decide whether to show the buy button.
			_lockGameObject.SetActive(_lockWasActive);
			SetupView (_instance);
		} else 
		{ 
			_State = false;
			if (_instance.Archetype is AnimalArchetype) 
			{
				_levelTxt.gameObject.transform.parent.gameObject.SetActive(false);
				var animalArchetype = _instance.Archetype as AnimalArchetype;
				// The model is found by this card's sibling index, so the children of the animal
				// parent must be in the same order as the cards.
				_animalprefabRef = GetAnimal (animalArchetype.Id, transform.GetSiblingIndex ());
				if (_animalprefabRef != null) {
					_animalprefabRef.SetActive (false);
				}
			}
			_backImage.enabled = true;
			_infoImage.enabled = false;
			_itemImage.gameObject.SetActive(false);
			_buyButton.gameObject.SetActive (false);
			// Saved before the lock is hidden, so the value stored is the one the front face had.
			_lockWasActive = _lockGameObject.activeSelf;
			_lockGameObject.SetActive(false);
			_nameText.gameObject.SetActive(false);
			_infopanel.SetActive (true);



		}
	
	}

	public void SetAnimalParent(Transform animParent)
	{
		_animalParent = animParent.gameObject;

	}

	/// <summary>
	/// Returns the child at cardIndex only when that child's name contains the animal id; otherwise
	/// it returns null and no model is toggled.
	/// </summary>
	private GameObject GetAnimal(string animalId = null, int cardIndex = -1)
	{
			var animalTransform = _animalParent.transform.
				GetChild(cardIndex);
			if(animalTransform.gameObject.name.Contains(animalId))
				{
				return animalTransform.gameObject;

				}
		return null;
	}

	/// <summary>
	/// Runs through Invoke from ShowNow on the same mesh array that ShowNow filled.
	/// </summary>
	private void ActiveSkinmesh()
	{
		for(int i =0;i<_skinedmeshs.Length;i++)
		{
			_skinedmeshs[i].transform.gameObject.layer = 8;
		}


	}

	/// <summary>
	/// Both lock handlers do nothing during a screen transition or load. Otherwise they open the
	/// services screen, preset to the board behaviour of the named center.
	/// </summary>
	void OnLockByMaintenanceButtonOnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
	{
		if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
		{
			return;
		}

		ScreenControllerServices screenControllerServices = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerServices>();
		screenControllerServices.SetFromShopId(Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId("MaintenanceCenter"));
		ScreenManager.Instance.ShowScreen(screenControllerServices, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
	}

	void OnLockBySecurityButtonOnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
	{
		if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
		{
			return;
		}

		ScreenControllerServices screenControllerServices = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerServices>();
		screenControllerServices.SetFromShopId(Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId("SecurityCenter"));
		ScreenManager.Instance.ShowScreen(screenControllerServices, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
	}

}
