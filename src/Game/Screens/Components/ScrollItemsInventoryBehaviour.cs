/*
 * Fills a ScrollRect's content grid with one view per item the player owns, taken from the board's
 * zoo inventory and chosen by the current item type. The component keeps the current type and
 * filter list, and each public setter changes that state and then rebuilds the whole grid through
 * CreateInventoryItemsScroll. Start runs the first build using the serialized start type. Each
 * child view's info and buy buttons are wired back to this component, and a buy click raises
 * OnItemOutFromInventoryEvent with the clicked instance. For animals, the render-texture
 * controller receives the animal list; for any other type, it hides animals.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Framework.Utils;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Screens.Components
{
	/// <summary>
	/// A ScrollRect must sit on the same GameObject, because Awake fetches it with GetComponent and
	/// every rebuild uses its content transform.
	/// </summary>
	[RequireComponent(typeof (ScrollRect))]
	public class ScrollItemsInventoryBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Used to show or hide rendered animals, and supplies the AnimalParent given to animal
		/// item views.
		/// </summary>
		[SerializeField]
		private InventoryRenderTextureController _inventoryRenderTextureController = null; 
		/// <summary>
		/// The type used for the first build; Awake copies it into _currentItemType.
		/// </summary>
		[SerializeField]
		private ItemShopType _startItemType = ItemShopType.Buildings;

		public delegate void OnItemOutFromInventoryDelegate(ArchetypeInstance instance);
		/// <summary>
		/// Raised only from the buy-button callback; it is null-checked first, so having no
		/// subscriber is allowed.
		/// </summary>
		public OnItemOutFromInventoryDelegate OnItemOutFromInventoryEvent;

		public delegate void OnItemInfoDelegate(Archetype archetype);
		public OnItemInfoDelegate OnItemInfoEvent;

		private ScrollRect _itemsScroll;
		/// <summary>
		/// Integer filter values, read per type by GetTagsByFilter. After
		/// SetItemsShopScrollByFilter or SetItemsInventory, this field is the caller's list itself,
		/// so a later SetItemsShopScroll clears that caller's list.
		/// </summary>
		private List<int> _currentFilters = new List<int>();
		private ItemShopType _currentItemType;

		public ScrollRect ItemsScroll
		{
			get { return _itemsScroll; }
		}

		public ItemShopType StartItemShop
		{
			get { return _startItemType; }
		}

		public ItemShopType CurrentItemShop
		{
			get { return _currentItemType; }
		}

		public InventoryRenderTextureController InventoryRenderTexController
		{
			get { return _inventoryRenderTextureController; }
		}

		/// <summary>
		/// Awake runs before Start, so _itemsScroll is set before the first build.
		/// </summary>
		void Awake()
		{
			_itemsScroll = this.GetComponent<ScrollRect>();
			_currentItemType = _startItemType;
		}

		void Start()
		{
			CreateInventoryItemsScroll();
		}

		/// <summary>
		/// Switching type clears filters, because the same integers are read as a different enum
		/// for each type.
		/// </summary>
		public void SetItemsShopScroll(ItemShopType itemShopType)
		{
			_currentItemType = itemShopType;
			_currentFilters.Clear();
			this.CreateInventoryItemsScroll();
		}

		public void SetItemsShopScrollByFilter(List<int> filters)
		{
			_currentFilters = filters;
			this.CreateInventoryItemsScroll();
		}

		public void CheckShowAnimals(bool show)
		{
			this._inventoryRenderTextureController.CheckShowAnimals(show);
		}

		public void SetItemsInventory(ItemShopType itemShopType, List<int> filters)
		{
			_currentItemType = itemShopType;
            _currentFilters = filters;
			this.CreateInventoryItemsScroll();
		}

		/// <summary>
		/// Rebuilds with unchanged type and filters, for example after the inventory contents
		/// change.
		/// </summary>
		public void UpdateItemsInventory()
		{
			this.CreateInventoryItemsScroll();
		}

		private void CreateInventoryItemsScroll()
		{
			List<ArchetypeInstance> instances = new List<ArchetypeInstance>();
		   	
			// Animals and Buildings read the values of the matching ZooInventory dictionary.
			// Decorations adds nothing, so that type gives an empty grid and hides animals.
			if(_currentItemType == ItemShopType.Animals)
			{
				foreach(ArchetypeInstance instance in Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AnimalInstances.Values)
				{
					instances.Add(instance);
				}
			}
			else if(_currentItemType == ItemShopType.Buildings)
			{
				foreach(ArchetypeInstance instance in Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.BuildingInstances.Values)
				{
					instances.Add(instance);
				}
			}
			else if(_currentItemType == ItemShopType.Decorations)
			{
			}

			// After resizing, the loop reads GetChild(i) for every i below the count, so the
			// content must end up with at least that many children.
			Scene.ResizeGridItems(_itemsScroll.content.gameObject, instances.Count);
			for(int i = 0; i < instances.Count; i++)
			{
				this.SetItemBuilding(instances[i], _itemsScroll.content.GetChild(i));
			}
			
			// (0,0) is the bottom-left end of a ScrollRect, so every rebuild resets the view to
			// that end.
			_itemsScroll.normalizedPosition = Vector2.zero;

			if(_currentItemType == ItemShopType.Animals)
			{
				// Built in the same order as instances, so animals[i] is the archetype of
				// instances[i]. Each cast assumes the entry came from AnimalInstances.
				List<AnimalArchetype> animals = new List<AnimalArchetype>();
				List<AnimalInstance> animalInstances = new List<AnimalInstance>();

				foreach(ArchetypeInstance instance in instances)
				{
					animals.Add((instance as AnimalInstance).Archetype as AnimalArchetype);
					animalInstances.Add(instance as AnimalInstance);
				}

				_inventoryRenderTextureController.SetAnimalList(animals, instances);
			}
			else
			{
				// Any non-animal type, including Decorations, hides animals.
				_inventoryRenderTextureController.HiddenAnimals();
			}
		}

		private List<Archetype> RemoveItemsInventoryByTypeAndFilter(List<Archetype> archetypes)
		{
			//remove all archetypes that does not match current type
			List<string> tags = GetTagsByType();
			// ConvertAll works because Archetype is usable as ITaggable. Example: Buildings gives
			// the type tags Administration and Shop for this first pass.
			archetypes = ITaggableHelper.FilterListOfObjsByTags(archetypes.ConvertAll<ITaggable>(x => x), tags).ConvertAll<Archetype>(x => (Archetype)x);

			//remove all archetypes that match current filter, in case there is no filter, return all archetypes
			tags = GetTagsByFilter();
			// An empty filter tag list skips the second pass, so the list filtered by type alone
			// is returned.
			if(tags.Count == 0)
			{
				return archetypes;
			}
			else
			{
				return ITaggableHelper.FilterListOfObjsByTags(archetypes.ConvertAll<ITaggable>(x => x), tags).ConvertAll<Archetype>(x => (Archetype)x);
			}
		}

		/// <summary>
		/// Tag names come from eArchetypeType.ToString(). Buildings maps to two tags, and any type
		/// without a case gives an empty list.
		/// </summary>
		private List<string> GetTagsByType()
		{
			List<string> tags = new List<string>();
			switch(_currentItemType)
			{
				case ItemShopType.Animals:
					tags.Add(eArchetypeType.Animal.ToString());
				break;
					
				case ItemShopType.Buildings:
					tags.Add(eArchetypeType.Administration.ToString());
					tags.Add(eArchetypeType.Shop.ToString());
				break;
					
				case ItemShopType.Decorations:
					tags.Add(eArchetypeType.Decoration.ToString());
				break;
			}

			return tags;
		}

		private List<string> GetTagsByFilter()
		{
			List<string> tags = new List<string>();
			// With no filters, the method returns early, before the switch.
			if(_currentFilters.Count == 0)
			{
				return tags;
			}

			// Each integer is cast to the enum for the current type, and its name becomes a tag;
			// for example, an Animals filter is read as a HabitatType.
			switch(_currentItemType)
			{
				case ItemShopType.Animals:
				{
					for(int i = 0; i < _currentFilters.Count; i++)
					{						
						tags.Add(((HabitatType) _currentFilters[i]).ToString());
					}
				}
				break;

				case ItemShopType.Buildings:
				{
					for(int i = 0; i < _currentFilters.Count; i++)
					{						
						tags.Add(((ePlaceableType) _currentFilters[i]).ToString());
					}
				}
				break;

				case ItemShopType.Decorations:
				{
					for(int i = 0; i < _currentFilters.Count; i++)
					{						
						tags.Add(((eDecorationType) _currentFilters[i]).ToString());
					}
				}
				break;

			}
			return tags;
		}

		/// <summary>
		/// Grid children are reused across rebuilds, so each handler is removed before it is added.
		/// This keeps one subscription per button; removing a delegate that was never added does
		/// nothing.
		/// </summary>
		private void SetItemBuilding(ArchetypeInstance instance, Transform transform)
		{
            var itemView = transform.GetComponent<ItemInventoryView>();

			itemView.InfoButton.OnInputClickEvent -= this.OnItemInfoClickCallback;
			itemView.InfoButton.OnInputClickEvent += this.OnItemInfoClickCallback;

			itemView.BuyButton.OnInputClickEvent -= this.OnItemBuyClickCallback;
			itemView.BuyButton.OnInputClickEvent += this.OnItemBuyClickCallback;

            // Only animal archetypes get the controller's AnimalParent, and this happens before
            // SetupView.
            if (instance.Archetype is AnimalArchetype)
            {
                itemView.SetAnimalParent(_inventoryRenderTextureController.AnimalParent);
            }

			itemView.SetupView(instance);
		}
		
		private void OnItemBuyClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The button's Tag must hold the ArchetypeInstance; otherwise `as` yields null and
			// null is passed to subscribers.
			ArchetypeInstance itemInstance = controlInput.Tag as ArchetypeInstance;
			if(this.OnItemOutFromInventoryEvent != null)
			{
				this.OnItemOutFromInventoryEvent(itemInstance);
			}
		}

		private void OnItemInfoClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The info button's Tag is expected to be the view itself, which then shows its own
			// info.
			ItemInventoryView itemView = controlInput.Tag as ItemInventoryView;
			itemView.ShowInfo();
		}
	}
}
