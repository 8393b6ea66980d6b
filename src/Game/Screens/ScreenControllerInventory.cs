/*
 * Shows the player's stored inventory as a grid of four-slot rows, with one tab each for animals,
 * buildings and decorations, and lets the player inspect, place or delete a selected item. Each
 * tab toggle sets _itemShopTypeSelected and calls SetUpAllAnimals, which gathers the matching
 * inventory entries, sorts them with a cached static comparer and fills slot rows whose clicks
 * select an item. Selecting an item fills the detail panel. The place button closes the menu and
 * pushes a board placement state, and the delete button opens a confirmation popup that rebuilds
 * the grid on success. Toggle and button listeners are attached when focus is gained and removed
 * when it is lost.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using UnityEngine.EventSystems;
using Game.Docs.Shared;
using P31RestKit;
using Framework.Localize;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;
using Framework.Strings;

namespace Game.Screens
{
    public class ScreenControllerInventory : ScreenController
    {

        /// <summary>
        /// Set in OnScreenLoaded and used by every handler below, so none of them may run before
        /// load.
        /// </summary>
        private ScreenViewInventory _view;
        /// <summary>
        /// Player level captured on each activation.
        /// </summary>
        private int _lastLevel;
        /// <summary>
        /// Chooses which board placement state OnItemOutFromInventoryCallback pushes.
        /// </summary>
        private bool _bFromEditionMode;
        /// <summary>
        /// Current tab. OnScreenLoaded turns on its toggle and builds its grid, and the toggle
        /// callbacks update it.
        /// </summary>
        private ItemShopType _itemShopTypeSelected;
        /// <summary>
        /// Instance behind the last clicked slot. It is cleared on every grid rebuild, so place and
        /// delete have no target until a slot is clicked again.
        /// </summary>
        private ArchetypeInstance _instanceSelected;
        /// <summary>
        /// These comparers are static, so they are shared by all instances and built lazily by
        /// CreateFilters.
        /// </summary>
        static IComparer<ArchetypeInstance> _AnimalFilter;
        static IComparer<ArchetypeInstance> _BuildingsFilter;
        static IComparer<ArchetypeInstance> _DecorationFilter;
        static IComparer<ArchetypeInstance> _DefaultFilter;

        #region ScreenController

        public override string SceneName
        {
            get { return "Scr_Inventory"; }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.UnloadAlways; }

        }

        public override string AudioName
        {
            get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; }
        }

        public override bool AudioOverrides
        {
            get { return false; }
        }

        public override string WorldCameraName
        {
            get { return string.Empty; }
        }


        #endregion ScreenController

        #region Public functions

        public static ScreenControllerInventory Controller
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerInventory>();
            }
        }

        /// <summary>
        /// Returns every loaded instance of this screen, while Controller returns a single one.
        /// </summary>
        public static ScreenControllerInventory[] Controllers
        {
            get
            {
                return Singleton<ScreenManager>.Instance.GetScreens<ScreenControllerInventory>();
            }
        }


        public bool FromEditionMode
        {
            get { return _bFromEditionMode; }
            set { _bFromEditionMode = value; }
        }

        public override void Update()
        {
            base.Update();

        }
        #endregion Public functions

        #region ScreenController

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewInventory;

            // Each case sets the matching toggle and calls its callback directly, so the grid for
            // the saved tab is built on load. A value outside the three cases builds no grid.
            switch(_itemShopTypeSelected)
            {
                case ItemShopType.Animals:
                    {
                        _view.AnimalsToggle.isOn = true;
                        _view.BuildingsToggle.isOn = false;
                        _view.DecorationsToggle.isOn = false;

                        OnAnimalsToggleValueChangeCallback(true);
                    }
                    break;

                case ItemShopType.Buildings:
                    {
                        _view.AnimalsToggle.isOn = false;
                        _view.BuildingsToggle.isOn = true;
                        _view.DecorationsToggle.isOn = false;

                        OnBuildingsToggleValueChangeCallback(true);
                    }
                    break;

                case ItemShopType.Decorations:
                    {
                        _view.AnimalsToggle.isOn = false;
                        _view.BuildingsToggle.isOn = false;
                        _view.DecorationsToggle.isOn = true;

                        OnDecorationsToggleValueChangeCallback(true);
                    }
                    break;
            }

            // The toggles stay locked until OnFocus(true) makes them interactable.
            _view.AnimalsToggle.interactable = false;
            _view.BuildingsToggle.interactable = false;
            _view.DecorationsToggle.interactable = false;
        }

        //Used for interactable Input, to Enable or Disable panel buttons.
        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            // RemoveAllListeners before AddListener keeps exactly one handler on each toggle
            // across repeated focus calls. It also drops any other listener on those toggles.
            if (bEnable)
            {
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
                _view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;

                _view.AnimalsToggle.interactable = true;
                _view.AnimalsToggle.onValueChanged.RemoveAllListeners();
                _view.AnimalsToggle.onValueChanged.AddListener(OnAnimalsToggleValueChangeCallback);

                _view.BuildingsToggle.interactable = true;
                _view.BuildingsToggle.onValueChanged.RemoveAllListeners();
                _view.BuildingsToggle.onValueChanged.AddListener(OnBuildingsToggleValueChangeCallback);

                _view.DecorationsToggle.interactable = true;
                _view.DecorationsToggle.onValueChanged.RemoveAllListeners();
                _view.DecorationsToggle.onValueChanged.AddListener(OnDecorationsToggleValueChangeCallback);

                _view.PlaceButton.OnInputClickEvent += OnItemOutFromInventoryCallback;
                _view.DeleteButton.OnInputClickEvent += OnItemDeleteCallback;

            }
            else
            {
                _view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;

                _view.AnimalsToggle.interactable = false;
                _view.AnimalsToggle.onValueChanged.RemoveAllListeners();
                
                _view.BuildingsToggle.interactable = false;
                _view.BuildingsToggle.onValueChanged.RemoveAllListeners();

                _view.DecorationsToggle.interactable = false;
                _view.DecorationsToggle.onValueChanged.RemoveAllListeners();

                _view.PlaceButton.OnInputClickEvent -= OnItemOutFromInventoryCallback;
                _view.DeleteButton.OnInputClickEvent -= OnItemDeleteCallback;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            _lastLevel = BoardBehaviour.Instance.User.Level;

        }

        #endregion ScreenController

        #region Events Callbacks

        void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState()) return;

            // Closes the MENUS channel rather than looking up this screen's own channel.
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
        }


        /// <summary>
        /// A toggle switch fires false for the tab being left and true for the new one, and only
        /// the true call rebuilds the grid.
        /// </summary>
        void OnAnimalsToggleValueChangeCallback(bool isOn)
        {
            if (isOn)
            {
                _itemShopTypeSelected = ItemShopType.Animals;

                SetUpAllAnimals();
            }
        }

        /// <summary>
        /// Shares SetUpAllAnimals with the other tabs; that method branches on
        /// _itemShopTypeSelected, so this call lists buildings.
        /// </summary>
        void OnBuildingsToggleValueChangeCallback(bool isOn)
        {
            if (isOn)
            {
                _itemShopTypeSelected = ItemShopType.Buildings;

                SetUpAllAnimals();
            }
        }

        void OnDecorationsToggleValueChangeCallback(bool isOn)
        {
            if (isOn)
            {
                _itemShopTypeSelected = ItemShopType.Decorations;

                SetUpAllAnimals();
            }
        }

        /// <summary>
        /// Only decorations can be deleted. The popup receives the stored count and archetype ID
        /// for the selection, and a true result rebuilds the grid, which also clears the selection.
        /// </summary>
        void OnItemDeleteCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if(_instanceSelected is DecorationInstance)
            {
                var decInfo = BoardBehaviour.Instance.ZooBoard.ZooInventory.DecorationItems[_instanceSelected.ArchetypeID];

                var popup = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerPopupDeleteInventoryItem>(false);
                popup.Setup(decInfo.Count, decInfo.ArchetypeID, (result) => 
                {
                        if(result)
                        {
                            SetUpAllAnimals();
                        }
                });
                Singleton<ScreenManager>.Instance.ShowScreen(popup, new ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES));
            }
        }

        void OnItemOutFromInventoryCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Ignores the click while this screen's channel is busy, then closes the menu before
            // pushing the placement state.
            if (Singleton<ScreenManager>.Instance.IsBusyScreenChannel(Singleton<ScreenManager>.Instance.GetScreenChannel(this)))
            {
                return;
            }

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);

            // Edition mode places through the building path with BuyStateInfo.FromInventory;
            // otherwise the unique-element path is used. Either way, input on the view is blocked
            // afterwards.
            if (_bFromEditionMode)
            {
                Singleton<BoardBehaviour>.Instance.PushStatePlaceBuildingFromInventory(BuyStateInfo.FromInventory,_instanceSelected);
                _view.BlockInput();
            }
            else
            {
                Singleton<BoardBehaviour>.Instance.PushStatePlaceUniqueElementFromInventory(_instanceSelected,false);
                _view.BlockInput();
            }

        }

        void OnItemInfoClickCallback(Game.Docs.Shared.Archetypes.Archetype archetype)
        {

        }

        // Animal Button
        void OnAnimalButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // The slot's Tag carries its ItemArchetypeView. The delete button is hidden here and
            // shown again further down only for eligible decorations.
            ItemArchetypeView ai = controlInput.Tag as ItemArchetypeView;

            _instanceSelected = ai.ArchetypeInstance;
            _view.SelectedItemPanel.SetActive(true);
            _view.DeleteButton.GameObject.SetActive(false);

            if (_instanceSelected is AnimalInstance)
            {
                _view.SelectedItemLevel.SetActive(true);
                _view.SelectedItemLevelText.text = _instanceSelected.Level.ToString();
                _view.SelectedItemProduction.SetActive(true);
                _view.SelectedItemProductionCoins.SetActive(true);
                _view.SelectedItemProductionTickets.SetActive(true);

                // Yield per second times 3600 gives a per-hour figure; for example, 0.5 per second
                // becomes 1800.
                float num = (_instanceSelected as AnimalInstance).CalculateYieldPerSec()*3600;
                if ((_instanceSelected as AnimalInstance).Archetype.IsSpecial)
                {
                    // The special animals with these IDs show the ticket icon and three decimals,
                    // so 0.0025 per second displays as 9.000. Every other animal is cast to int
                    // and shown with the coin format.
                    if ((_instanceSelected as AnimalInstance).Archetype.Id == "Vakypandy" || (_instanceSelected as AnimalInstance).Archetype.Id == "Trotuman")
                    {
                        _view.SelectedItemProductionCoins.SetActive(false);
                        _view.SelectedItemProductionTickets.SetActive(true);
                        _view.SelectedItemProductionText.text = string.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"), num.ToString("0.000"));
                    }
                    else
                    {
                        _view.SelectedItemProductionCoins.SetActive(true);
                        _view.SelectedItemProductionTickets.SetActive(false);
                        _view.SelectedItemProductionText.text = string.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"), StringEx.GetCurrencyFormat((int)num));
                    }
                }
                else
                {
                    _view.SelectedItemProductionCoins.SetActive(true);
                    _view.SelectedItemProductionTickets.SetActive(false);
                    _view.SelectedItemProductionText.text = string.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"), StringEx.GetCurrencyFormat((int)num));
                }

                _view.SelectedItemNick.SetActive(true);
                _view.SelectedItemNickText.text = (_instanceSelected as AnimalInstance).Nick;
            }
            else
            {
                _view.SelectedItemProductionCoins.SetActive(true);
                _view.SelectedItemProductionTickets.SetActive(false);

                _view.SelectedItemLevel.SetActive(false);
                _view.SelectedItemNick.SetActive(false);

                if(_instanceSelected is DecorationInstance)
                {
                    _view.SelectedItemProduction.SetActive(true);
                    // The bonus is scaled by 100, so a bonus of 0.25 displays as "+ 25 %".
                    _view.SelectedItemProductionText.text = "+ " + ((_instanceSelected.Archetype as DecorationArchetype).Bonus * 100.0f).ToString() + " %";

                    // The two statue archetypes never get a delete button.
                    if(!_instanceSelected.ArchetypeID.Equals("TrotumanStatue") && !_instanceSelected.ArchetypeID.Equals("VakypandyStatue"))
                    {
                        _view.DeleteButton.GameObject.SetActive(true);
                    }
                }
                else if (_instanceSelected is ShopInstance)
                {
                    _view.SelectedItemProduction.SetActive(true);
                    // The shop's hourly yield is rounded; for example, 0.01 per second gives 36
                    // before currency formatting and the "/h" suffix.
                    var num = Mathf.RoundToInt((_instanceSelected as ShopInstance).CalculateYieldPerSec() * 3600);
                    _view.SelectedItemProductionText.text = StringEx.GetCurrencyFormat(num) + "/h";
                }
                else
                {
                    _view.SelectedItemProduction.SetActive(false);
                }
            }

            _view.SelectedItemImage.sprite = ResourceManager.GetSprite(_instanceSelected.Archetype);
            // The name key is "_" plus the upper-cased archetype ID, so an ID of "Lion" looks up
            // "_LION".
            _view.SelectedItemName.text = LocalizeManager.Instance.GetText("_" + _instanceSelected.ArchetypeID.ToUpper());
            
        }

        // Animal Button
        void OnAnimalButtonBeginDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Clearing pointerDrag, starting the scroll view's drag, then pointing pointerDrag at
            // the scroll object sends the rest of the drag to the scroll view instead of the slot.
            // This lets the list scroll when a drag starts on an item.
            Debug.Log(eventData.pointerDrag.ToString());

            eventData.pointerDrag = null;
            _view.ScrollItemsInventory.OnBeginDrag(eventData);
            eventData.pointerDrag = _view.ScrollItemsInventory.gameObject;
        }

        /// <summary>
        /// Builds any comparer that is still null. The animal comparer is also rebuilt when its
        /// stored CurrentBioma differs from the board's current one.
        /// </summary>
        void CreateFilters()
        {
            if(_AnimalFilter == null || BoardBehaviour.Instance.CurrentBioma != (_AnimalFilter as AnimalsInstanceItemOrderer).CurrentBioma)
            {
                _AnimalFilter = new AnimalsInstanceItemOrderer() { CurrentBioma = BoardBehaviour.Instance.CurrentBioma };
            }

            if (_BuildingsFilter == null)
            {
                _BuildingsFilter = new BuildingsInstanceItemOrderer();
            }

            if (_DecorationFilter == null)
            {
                _DecorationFilter = new DecorationsInstanceItemOrderer();
            }

            if (_DefaultFilter == null)
            {
                _DefaultFilter = new DefaultInstanceItemOrderer();
            }
        }

        #endregion Events Callbacks

        #region Private functions
        #region SetUp

        void SetUpAllAnimals()
        {
            // Every rebuild starts with no selection and a hidden detail panel.
            _instanceSelected = null;

            _view.SelectedItemPanel.SetActive(false);

            List<ArchetypeInstance> ais = new List<ArchetypeInstance>();
            List<Archetype> allAnimals = new List<Archetype>();

            if(_itemShopTypeSelected == ItemShopType.Animals)
            {
                foreach (var instance in BoardBehaviour.Instance.ZooBoard.ZooInventory.AnimalInstances.Values)
                {
                    ais.Add(instance);
                }
            }
            else if (_itemShopTypeSelected == ItemShopType.Buildings)
            {
                foreach(var instance in BoardBehaviour.Instance.ZooBoard.ZooInventory.BuildingInstances.Values)
                {
                    ais.Add(instance);
                }
            }
            else  if(_itemShopTypeSelected == ItemShopType.Decorations)
            {
                foreach(var instance in BoardBehaviour.Instance.ZooBoard.ZooInventory.DecorationItems.Values)
                {
                    // Decoration entries are not instances, so a temporary unplaced
                    // DecorationInstance with a fresh Guid is built for each entry. This gives one
                    // slot per entry, whatever its count.
                    DecorationInstance decoInstance = new DecorationInstance()
                    {
                        Id = Guid.NewGuid(),
                        ArchetypeID = instance.ArchetypeID,
                        Level = 1,//No quenten los niveles
                        X = 0,
                        Y = 0,
                        PlacedInMap = false,
                        HabitatsImproved = new List<Guid>(),
                        CoinsAccumulated = 0,
                        LastCoinsAccumDate = DateTimeOffset.Now.DateTime,
                        ConstructionState = BuildingInstance.eConstructionState.NotPlaced
                    };

                    ais.Add(decoInstance);
                }
            }

            // The list is sorted before it is split into rows, so the comparer decides slot order
            // left to right and top to bottom.
            ais.Sort(GetItemsComparer(_itemShopTypeSelected,BoardBehaviour.Instance.CurrentBioma));

            // The row count is the item count divided by 4, rounded up; for example, 9 items give
            // 3 rows, and 0 items give 0 rows and show the no-items text.
            int rowCount = Mathf.CeilToInt(ais.Count / (float)4);
            _view.NoItemsText.SetActive(rowCount == 0);
            // The grid is resized to exactly rowCount row prefabs, so GetChild(rowIndex) below
            // finds a row for every batch.
            Framework.Utils.Scene.ResizeGridItems(_view.ScrollItemsInventory.content.gameObject,
                rowCount,
                "main",
                "Assets/Game/Prefabs/Main/Breed_AnimalsSlots.prefab",
                gameObject,
                true);

            List<ArchetypeInstance> rowItems = new List<ArchetypeInstance>();

            int count = 0;
            int rowIndex = 0;
            foreach (ArchetypeInstance ai in ais)
            {
                rowItems.Add(ai);
                count++;

                // A row is flushed after every fourth item and at the last item, so 9 items fill
                // rows of 4, 4 and 1. The same list is cleared and reused for the next row.
                if (count % 4 == 0 || count == ais.Count)
                {
                    var instance = _view.ScrollItemsInventory.content.GetChild(rowIndex).GetComponent<BreedAnimalsSlotsBehaviour>();

                    instance.Setup(gameObject, rowItems, OnAnimalButtonClickCallback, OnAnimalButtonBeginDragCallback);

                    rowItems.Clear();
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// CreateFilters runs only while _AnimalFilter is null, so after the first call the cached
        /// comparers are reused. Unknown types fall back to the default comparer.
        /// </summary>
        IComparer<ArchetypeInstance> GetItemsComparer(ItemShopType type, BiomaType bioma)
        {
            if(_AnimalFilter == null)
            {
                CreateFilters();
            }

            switch (type)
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

        #endregion SetUp
        #endregion Private functions
    }
}
