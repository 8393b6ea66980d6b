/*
 * Builds the shop's item grid from the archetype database, sorted by a per-type comparer. Static
 * fields are shared by every instance: the store archetype list loaded once in Start, the per-type
 * comparers, and the last filtered-and-sorted list together with the comparer that produced it.
 * Public setters update type or filters, clear that comparer marker, pick a comparer and call
 * CreateShopItemsScroll. CreateShopItemsScroll filters and sorts again only when the cache doesn't
 * match, then resizes and binds the grid children. The Special type appends a fixed set of named
 * animals and decorations after the sorted entries. Buy clicks raise OnItemBoughtEvent with the
 * archetype.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using Framework.Utils;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Screens.Components
{
	/// <summary>
	/// Awake fetches the ScrollRect from this GameObject, so it must be present.
	/// </summary>
	[RequireComponent(typeof (ScrollRect))]
	public class ScrollItemsShopBehaviour : MonoBehaviour
	{
		[SerializeField]
		private ShopRenderTextureController _shopRenderTextureController = null; 
	
		[SerializeField]
		private ItemShopType _startItemType;

        /// <summary>
        /// Rect whose anchors and pivot are reset to a left edge, stretched vertically, whenever
        /// _originalPosition is found false during a non-Special rebuild.
        /// </summary>
        [SerializeField]
        private RectTransform _originalPos;

		public delegate void OnItemBoughtDelegate(Archetype archetype);
		public OnItemBoughtDelegate OnItemBoughtEvent;

		public delegate void OnItemInfoDelegate(Archetype archetype);
		public OnItemInfoDelegate OnItemInfoEvent;

		/// <summary>
		/// Static, so it is loaded once and shared by all instances. Null means Start has not
		/// loaded it yet, and the CurrentItemShop setter and Precache use that to call Awake and
		/// Start by hand.
		/// </summary>
		static List<Archetype> _Archetypes;
        /// <summary>
        /// Result of the last filter and sort. CreateShopItemsScroll reuses it while the comparer
        /// equals _LastFilteredUsed.
        /// </summary>
        static List<Archetype> _ArchetypesFiltered;
        /// <summary>
        /// Comparer that produced _ArchetypesFiltered. Setters set it to null to force a fresh
        /// filter even when the comparer is unchanged.
        /// </summary>
        static IComparer<Archetype> _LastFilteredUsed;
        /// <summary>
        /// Assigned through AnimalList and handed to every ItemShopView as AnimalParent.
        /// </summary>
        GameObject _animalList;
        bool _originalPosition = true;

        static IComparer<Archetype> _AnimalFilter;
		static IComparer<Archetype> _BuildingsFilter;
		static IComparer<Archetype> _DecorationFilter;
		static IComparer<Archetype> _DefaultFilter;

		private ScrollRect _itemsScroll;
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
			// If the static list isn't loaded, runs Awake and Start directly so the setter works
			// before Unity has called them. It then rebuilds for the board's current biome.
			set 
			{
				if(_Archetypes == null)
				{
					Awake();
					Start();
				}

				_currentItemType = value; 
				SetItemsShopScroll(value, Singleton<BoardBehaviour>.Instance.CurrentBioma);
			}
		}

		public ShopRenderTextureController RenderTexController
		{
			get { return _shopRenderTextureController; }
		}

        public GameObject AnimalList { get { return _animalList; } set { _animalList = value; } }

		void Awake()
		{
			_itemsScroll = this.GetComponent<ScrollRect>();
			_currentItemType = _startItemType;
		}

		void Start()
		{
			// Without both singletons nothing is initialized, and _Archetypes stays null.
			if(Singleton<DocumentService>.Instance != null && Singleton<BoardBehaviour>.Instance != null)
			{
				// Init all temp vars
				if(_Archetypes == null)
				{
					_Archetypes = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB").Archetypes.Values.ToList();
					
					// Iterates backwards so that RemoveAt doesn't shift unvisited entries. The
					// condition reduces to "not ShowInStore, or IsSpecial", so only store-visible,
					// non-special archetypes remain.
					for(int i = _Archetypes.Count - 1; i >= 0; i--)
					{
						if(!_Archetypes[i].ShowInStore || (_Archetypes[i].ShowInStore && _Archetypes[i].IsSpecial))
						{
							_Archetypes.RemoveAt(i);
						}
					}
				}

				// The animal comparer carries a biome and is recreated whenever the board's biome
				// differs from it; the other comparers are built once.
				if(_AnimalFilter == null || Singleton<BoardBehaviour>.Instance.CurrentBioma != (_AnimalFilter as AnimalsShopItemOrderer).CurrentBioma)
				{
					_AnimalFilter = new AnimalsShopItemOrderer(){ CurrentBioma = Singleton<BoardBehaviour>.Instance.CurrentBioma };
				}

				if(_BuildingsFilter == null)
				{
					_BuildingsFilter = new BuildingsShopItemOrderer() as IComparer<Archetype>;
				}

				if(_DecorationFilter == null)
				{
					_DecorationFilter = new DecorationsShopItemOrderer() as IComparer<Archetype>;
				}

				if(_DefaultFilter == null)
				{
					_DefaultFilter = new DefaultShopItemOrderer() as IComparer<Archetype>;
				}
			}
		}

		public void SetItemsShopScroll(ItemShopType itemShopType, BiomaType bioma)
		{
			_currentItemType = itemShopType;
			_currentFilters.Clear();
			_LastFilteredUsed = null;

			// GetItemsComparer picks only by type; the animal comparer's biome is the one set in
			// Start.
			IComparer<Archetype> comparer = GetItemsComparer(itemShopType, bioma);
			this.CreateShopItemsScroll(comparer);
		}

		public void SetItemsShopScrollByFilter(List<int> filters, BiomaType bioma)
		{
			// Keeps the current type and replaces only the filters, again forcing a fresh filter.
			_currentFilters = filters;
			_LastFilteredUsed = null;
			IComparer<Archetype> comparer = GetItemsComparer(this._currentItemType, bioma);
			this.CreateShopItemsScroll(comparer);
		}

		public void CheckShowAnimals(bool show)
		{
			this._shopRenderTextureController.CheckShowAnimals(show);
		}

		public void SetItemsShop(ItemShopType itemShopType, List<int> filters, BiomaType bioma)
		{
			_currentItemType = itemShopType;
			_currentFilters = filters;
			_LastFilteredUsed = null;
			IComparer<Archetype> comparer = GetItemsComparer(itemShopType, bioma);
			this.CreateShopItemsScroll(comparer);
		}

		/// <summary>
		/// Doesn't clear _LastFilteredUsed, so if the comparer matches, the cached list is reused
		/// without filtering and only the views are rebound.
		/// </summary>
		public void UpdateItemsShop(BiomaType bioma)
		{
			IComparer<Archetype> comparer = GetItemsComparer(this._currentItemType, bioma);
			this.CreateShopItemsScroll(comparer);
		}

		/// <summary>
		/// Undoes SetItemBuilding's subscriptions on every child that has an ItemShopView. It also
		/// re-enables each ControlInput beneath it, inactive ones included because of the true
		/// argument.
		/// </summary>
		public void RemoveItemsShop()
		{
			for(int i = 0; i < _itemsScroll.content.childCount; i++)
			{
				var item = _itemsScroll.content.GetChild(i).GetComponent<ItemShopView>();
				if (item != null)
				{
					var controllers = new List<ControlInput>();
					item.GetComponentsInChildren<ControlInput>(true, controllers);

					for (int j = 0; j < controllers.Count; j++)
					{
						controllers[j].Enabled = true;
					}

					item.InfoButton.OnInputClickEvent -= this.OnItemInfoClickCallback;
					item.BuyButton.OnInputClickEvent -= this.OnItemBuyClickCallback;
				}
			}
		}

		/// <summary>
		/// Builds Animals, then Decorations, then Buildings, and restores the previous type value
		/// afterwards. The grid keeps the Buildings content, and the static cache holds the
		/// Buildings list.
		/// </summary>
		public void Precache(BiomaType bioma)
		{
			// Init all temp vars
			if(_Archetypes == null)
			{
				Awake();
				Start();
			}

			ItemShopType previousType = _currentItemType;
			_currentItemType = ItemShopType.Animals;
			IComparer<Archetype> comparer = GetItemsComparer(ItemShopType.Animals, bioma);
			this.CreateShopItemsScroll(comparer);
			_currentItemType = ItemShopType.Decorations;
			comparer = GetItemsComparer(ItemShopType.Decorations, bioma);
			this.CreateShopItemsScroll(comparer);
			_currentItemType = ItemShopType.Buildings;
			comparer = GetItemsComparer(ItemShopType.Buildings, bioma);
			this.CreateShopItemsScroll(comparer);
			_currentItemType = previousType;
		}

		/// <summary>
		/// Types without a case, such as Special, fall back to the default comparer.
		/// </summary>
		private IComparer<Archetype> GetItemsComparer(ItemShopType type, BiomaType bioma)
		{
			switch(type)
			{
				case ItemShopType.Animals:
					return _AnimalFilter;
				
				case ItemShopType.Buildings:
					return _BuildingsFilter;
				
				case ItemShopType.Decorations:
					return _DecorationFilter;

				default:
					return _DefaultFilter;
			}
		}

		private void CreateShopItemsScroll(IComparer<Archetype> comparer)
		{
			// Filters and sorts again when there is no cached list, when the marker was cleared by
			// a setter, or when the comparer differs from the cached one.
			if(_ArchetypesFiltered == null || _LastFilteredUsed == null || !comparer.Equals(_LastFilteredUsed))
			{
				_LastFilteredUsed = comparer;

				_ArchetypesFiltered = RemoveItemsShopByTypeAndFilter(_Archetypes);
				// The filter returns a new list from ConvertAll, so sorting in place never
				// reorders _Archetypes.
				_ArchetypesFiltered.Sort(comparer);

				// Special entries are appended after the sort, in this fixed order, and are stored
				// in the cache. The first group is added only if ShowInStore; the last three are
				// added whenever present.
				if(_currentItemType == ItemShopType.Special)
				{
					// Add special unique animals manually
					var docu = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					
					if(docu.Animals.ContainsKey("Vakypandy") && docu.Animals["Vakypandy"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Vakypandy"]);

					if(docu.Animals.ContainsKey("Trotuman") && docu.Animals["Trotuman"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Trotuman"]);

					if(docu.Animals.ContainsKey("Revieh") && docu.Animals["Revieh"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Revieh"]);

					if(docu.Animals.ContainsKey("Rudolf") && docu.Animals["Rudolf"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Rudolf"]);

					if(docu.Animals.ContainsKey("Jonas") && docu.Animals["Jonas"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Jonas"]);

					if(docu.Animals.ContainsKey("Luburso") && docu.Animals["Luburso"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Luburso"]);

					if(docu.Animals.ContainsKey("Gorilla") && docu.Animals["Gorilla"].ShowInStore)
						_ArchetypesFiltered.Add(docu.Animals["Gorilla"]);

					if(docu.Animals.ContainsKey("Wolf")) // Este siempre está visible
						_ArchetypesFiltered.Add(docu.Animals["Wolf"]);

					if(docu.Decorations.ContainsKey("VakypandyStatue")) // Este siempre está visible
						_ArchetypesFiltered.Add(docu.Decorations["VakypandyStatue"]);

					if(docu.Decorations.ContainsKey("TrotumanStatue")) // Este siempre está visible
						_ArchetypesFiltered.Add(docu.Decorations["TrotumanStatue"]);
				}
				else
				{
					// Runs only on a rebuild that isn't Special. It re-enables scrolling, restores
					// the anchors and pivot, and marks the layout as original.
					if(!this._originalPosition)
					{
						base.gameObject.GetComponent<ScrollRect>().enabled = true;
						this._originalPos.anchorMin = new Vector2(0, 0);
						this._originalPos.anchorMax = new Vector2(0, 1);
						this._originalPos.pivot = new Vector2(0, 0.5f);

						this._originalPosition = true;

					}
				}
			}
				
			// Sizes the grid to the cached count, so child i shows the i-th archetype in sorted
			// order.
			Scene.ResizeGridItems(_itemsScroll.content.gameObject, _ArchetypesFiltered.Count, "main", GameConstants.ItemShopViewPath, ScreenControllerShop.Controller.gameObject, false);
			
			int i = 0;
			var animals = new List<Archetype>();
			foreach(Archetype archetype in _ArchetypesFiltered)
			{
				this.SetItemBuilding(archetype, _itemsScroll.content.GetChild(i));
				i++;
				
				// Collects animals in grid order for the render texture.
				if (archetype.GetArchetypeKind() == "Animal")
				{
				    animals.Add(archetype);
				}
			}

		    _itemsScroll.normalizedPosition = Vector2.zero;

			if(_currentItemType == ItemShopType.Animals || _currentItemType == ItemShopType.Special)
			{
				// Every archetype whose kind is "Animal" must be an AnimalArchetype, or this cast
				// throws.
				_shopRenderTextureController.SetAnimalList(animals.ConvertAll(x => (AnimalArchetype)x));
			}
			else
			{
				// Buildings, Decorations and any other type hide animals.
				_shopRenderTextureController.HiddenAnimals();
			}
		}

		private List<Archetype> RemoveItemsShopByTypeAndFilter(List<Archetype> archetypes)
		{
			//move all archetypes that does not match current type
			List<string> tags = GetTagsByType();
			// Keeps the archetypes matching the current type's tags. This always yields a new
			// list.
			archetypes = ITaggableHelper.FilterListOfObjsByTags(archetypes.ConvertAll<ITaggable>(x => x), tags).ConvertAll<Archetype>(x => (Archetype)x);

			//remove all archetypes that match current filter, in case there is no filter, return all archetypes
			tags = GetTagsByFilter();
			// With no filter tags, the list filtered by type alone is the result.
			if(tags.Count == 0)
			{
				return archetypes;
			}
			else
			{
				return ITaggableHelper.FilterListOfObjsByTags(archetypes.ConvertAll<ITaggable>(x => x), tags).ConvertAll<Archetype>(x => (Archetype)x);
			}
		}

		private List<string> GetTagsByType()
		{
			List<string> tags = new List<string>();
			// The names of eArchetypeType values serve as tags. A type without a case, such as
			// Special, gives no tags.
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
			// Returns early with an empty list when there are no filters.
			if(_currentFilters.Count == 0)
			{
				return tags;
			}

			// Each integer is read as the enum for the current type and added by name; for
			// example, a Buildings filter becomes an ePlaceableType name.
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
		/// Renames the reused child to the archetype Id and sets AnimalParent on every view.
		/// Handlers are removed before being added, so rebinding the same child never stacks
		/// subscriptions.
		/// </summary>
		private void SetItemBuilding(Archetype archetype, Transform transform)
		{
			transform.gameObject.name = archetype.Id;

			var itemView = transform.GetComponent<ItemShopView>();
            itemView.AnimalParent = _animalList;

			itemView.InfoButton.OnInputClickEvent -= this.OnItemInfoClickCallback;
			itemView.InfoButton.OnInputClickEvent += this.OnItemInfoClickCallback;

			itemView.BuyButton.OnInputClickEvent -= this.OnItemBuyClickCallback;
			itemView.BuyButton.OnInputClickEvent += this.OnItemBuyClickCallback;

			itemView.SetupView(archetype);
		}
					
		private void OnItemBuyClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The button's Tag must be the Archetype; otherwise subscribers receive null.
			Archetype itemArchetype = controlInput.Tag as Archetype;
			if(this.OnItemBoughtEvent != null)
			{
				this.OnItemBoughtEvent(itemArchetype);
			}
		}

		private void OnItemInfoClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// The Tag is expected to be the view itself, which shows its own info.
			ItemShopView itemView = controlInput.Tag as ItemShopView;
			itemView.ShowInfo();
		}
	}
}
