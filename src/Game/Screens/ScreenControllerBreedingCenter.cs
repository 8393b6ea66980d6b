/*
 * Runs a screen where the player picks two animals from the zoo's habitats and starts a
 * cross-breeding task in a free nest slot of a breeding center. Callers hand over the placeable,
 * and optionally the habitat the screen was opened from, before it activates. On activation it
 * builds one scroll row per habitat holding at least two breed-eligible animals under the current
 * filter tab, with the source habitat first. Animal clicks fill the first pick and then the
 * partner pick, and the breed button shows only when both picks share an archetype ID. Pressing
 * breed reserves the first unlocked empty slot, refreshes server time, and then queues a
 * CrossBreedAnimalTask.
 */
namespace Game.Screens
{
    using System;
    using System.Collections.Generic;
    using Framework.Utils;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using Framework.GUI;
    using Framework.GUI.Controller;
    using Game.Docs.Shared;
    using Framework.Utils.Tasks;
    using Image = UnityEngine.UI.Image;
    using Text = UnityEngine.UI.Text;
    using Game.Docs.Shared.Archetypes;
    using Game.Tasks;

    // =============================================================================================

    public class ScreenControllerBreedingCenter : Framework.GUI.ScreenController
    {
        #region Fields

        /// <summary>
        /// Set by the cast in OnScreenLoaded, so every method that touches the view needs the scene
        /// loaded first.
        /// </summary>
        private ScreenViewBreedingCenter _view;

        /// <summary>
        /// First pick. While set, rows are restricted to animals compatible with it, and the render
        /// texture shows it through SetAnimal.
        /// </summary>
        private AnimalInstance _animalInstanceSelected;
        /// <summary>
        /// Partner pick. It is only filled once _animalInstanceSelected is already set.
        /// </summary>
        private AnimalInstance _animalInstanceToBreed;
        /// <summary>
        /// Passed to the nest-slot row and to the breeding task.
        /// </summary>
        private PlaceableBehaviour _placeableBehaviour;
        /// <summary>
        /// Only assigned when the placeable is a BreedingCenterBehaviour. While it is null,
        /// SetBreedScroll builds no rows.
        /// </summary>
        private BreedingCenterInstance _breedingCenterInstance;
        /// <summary>
        /// Habitat the screen was opened from. Its row goes first and its habitat is shown on
        /// setup. It is cleared on deactivate.
        /// </summary>
        private HabitatInstance _fromHabitatInstance;
        /// <summary>
        /// Nest slot index found on the breed click, or -1 when none is free. It is a field because
        /// the server-time callback reads it later.
        /// </summary>
        private int _slotNumber;

        #endregion

        #region ScreenController (impl)

        override public string SceneName
        {
            get { return "Scr_BreedingCenter_new"; }
        }

        // ---------------------------------------------------------------------------------------------

        override public ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.Default; }
        }

        // ---------------------------------------------------------------------------------------------

        override public string AudioName
        {
            get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; }
        }

        // ---------------------------------------------------------------------------------------------

        override public bool AudioOverrides
        {
            get { return false; }
        }

        // ---------------------------------------------------------------------------------------------

        override public string WorldCameraName
        {
            get { return string.Empty; }
        }

        // ---------------------------------------------------------------------------------------------

        static public ScreenControllerBreedingCenter Controller
        {
            // Looks the screen up in ScreenManager on every access instead of caching it.
            get { return ScreenManager.Instance.GetScreen<ScreenControllerBreedingCenter>(); }
        }

        #endregion

        #region Public Methods

        public void SetPlaceableBehaviour(PlaceableBehaviour placeableBehaviour)
        {
            this._placeableBehaviour = placeableBehaviour;

            // The as-cast yields null for any other placeable, which leaves the previous breeding
            // center instance in place.
            BreedingCenterBehaviour breedingCenterBehaviour = this._placeableBehaviour as BreedingCenterBehaviour;
            if (breedingCenterBehaviour != null)
            {
                this._breedingCenterInstance = breedingCenterBehaviour.BuildingInstance as BreedingCenterInstance;
            }
        }

        // ---------------------------------------------------------------------------------------------

        public void SetFromHabitat(HabitatInstance habitatInstance)
        {
            this._fromHabitatInstance = habitatInstance;
        }

        // ---------------------------------------------------------------------------------------------

        public void UpdateScreenFromBreedingPopup()
        {
            // Drops both picks, hides the button, and rebuilds the rows and nest slots so the
            // screen reflects the breeding just started.
            _view.BreedButton.gameObject.SetActive(false);

            RemoveAnimalSelected();
            RemoveAnimalToBreed();

            // The habitat render is cleared only on the All tab. On a habitat tab it keeps showing
            // that tab's habitat.
            if (_view.TabsFilterHabitatBehaviour.CurrentTab == TabsFilterHabitatBehaviour.Tabs.All)
            {
                _view.BreedingRenderTextureController.ClearHabitat();
            }

            SetBreedScroll();
            SetNestSlots();
        }

        #endregion

        #region Protected Methods

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            this._view = View as ScreenViewBreedingCenter;
        }

        // ---------------------------------------------------------------------------------------------

        override public void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing the handler before adding it keeps one subscription even if
                // OnFocus(true) arrives twice in a row.
                this._view.ExitButton.OnInputClickEvent -= this.OnExitButtonClickCallback;
                this._view.ExitButton.OnInputClickEvent += this.OnExitButtonClickCallback;

                this._view.BreedButton.OnInputClickEvent -= this.OnBreedButtonClickCallback;
                this._view.BreedButton.OnInputClickEvent += this.OnBreedButtonClickCallback;
            }
            else
            {
                this._view.ExitButton.OnInputClickEvent -= this.OnExitButtonClickCallback;

                this._view.BreedButton.OnInputClickEvent -= this.OnBreedButtonClickCallback;
            }

            // The filter tabs get the same focus state, so their own input follows the screen.
            this._view.TabsFilterHabitatBehaviour.OnFocus(bEnable);
        }

        override public void OnScreenActivate()
        {
            base.OnScreenActivate();

            this.SetUpScreen();
        }

        // ---------------------------------------------------------------------------------------------

        override public void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            // Clearing this stops a later opening without SetFromHabitat from reusing the old
            // habitat's ordering and view.
            this._fromHabitatInstance = null;
        }

        #endregion

        #region Callbacks

        private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Exit clicks are ignored while the screen manager is in a transition or loading.
            if (ScreenManager.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            ScreenManager.Instance.CloseScreen(ScreenChannels.MENUS);
        }

        // ---------------------------------------------------------------------------------------------

        private void OnBreedButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Scans the slots in order and stops at the first one that is unlocked and has an
            // empty breed id. For example, slots [locked, unlocked busy, unlocked empty, unlocked
            // empty] give index 2.
            this._slotNumber = -1;

            for (int i = 0; i < this._breedingCenterInstance.BreedSlots.Count; i++)
            {
                // Once a slot is found, this check ends the loop on the next pass, so later free
                // slots are never considered.
                if (this._slotNumber != -1)
                {
                    break;
                }

                BreedSlot breedSlot = this._breedingCenterInstance.BreedSlots[i];

                if (breedSlot.bUnlocked && breedSlot.BreedInstanceId.Equals(Guid.Empty))
                {
                    this._slotNumber = i;
                }
            }

            // When no slot is free, a one-button popup is shown and no server call is made.
            if (this._slotNumber < 0)
            {
                ScreenControllerPopupGeneric popupGeneric = ScreenControllerPopupGeneric.GetGlobal();
                popupGeneric.Configure1Button("_BREEDING_NOT_AVAILABLE_SLOT", "_ACCEPT");
                popupGeneric.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);

                return;
            }

            // The loading overlay stays up until the server-time refresh calls back into
            // OnGetServerTimeTaskBreedAnimalTaskEnded.
            ScreenControllerServerLoading.Show();
            TimeSpanGame.RefreshTime(this.OnGetServerTimeTaskBreedAnimalTaskEnded);
        }

        // ---------------------------------------------------------------------------------------------
        private void OnGetServerTimeTaskBreedAnimalTaskEnded(TaskResult result)
        {
            // The task is built only on a successful refresh with result code 0. On any other
            // outcome the loader is just hidden.
            if (result.IsOK && result.ResultCode == 0)
            {
                int targetPlacementIndex;

                // The board picks the target habitat from the first pick's archetype, and that
                // habitat is passed to the task as the destination.
                PlaceableBehaviour targetPlaceableBehaviour = BoardBehaviour.Instance.GetTargetPlaceableBehaviour(this._animalInstanceSelected.Archetype as AnimalArchetype, out targetPlacementIndex);

                // Passes both picks, the placeable and the slot reserved on the breed click. The
                // slot number is read from the field set before the server round trip.
                CrossBreedAnimalTask crossBreedAnimalTask = new CrossBreedAnimalTask(this._breedingCenterInstance,
                                                                                     targetPlaceableBehaviour.BuildingInstance as HabitatInstance,
                                                                                     this._animalInstanceSelected,
                                                                                     this._animalInstanceToBreed,
                                                                                     false,
                                                                                     this._placeableBehaviour,
                                                                                     this._slotNumber);
                crossBreedAnimalTask.OnTaskEnded += this.OnBreedAnimalTaskEndedCallback;
                TaskManager.Instance.AddTask(crossBreedAnimalTask);
            }

            // Hides the loader right after the task is queued, whether or not a task was created.
            ScreenControllerServerLoading.Hide();
        }

        // ---------------------------------------------------------------------------------------------

        private void OnBreedAnimalTaskEndedCallback(TaskResult result)
        {
            // Whatever the result, the only effect here is hiding the loading overlay.
            CrossBreeAnimalTaskResult breedAnimalTaskResult = result as CrossBreeAnimalTaskResult;
            if ((breedAnimalTaskResult != null) && breedAnimalTaskResult.IsOK)
            {
            }

            ScreenControllerServerLoading.Hide();
        }

        // ---------------------------------------------------------------------------------------------
        private void OnAnimalButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Inputs whose Tag is not an ItemArchetypeView are ignored.
            ItemArchetypeView itemArchetypeView = controlInput.Tag as ItemArchetypeView;

            if (itemArchetypeView != null)
            {
                // Clicking an already selected button deselects whichever pick it matches by Id,
                // checking the first pick before the partner.
                if (itemArchetypeView.IsSelected)
                {
                    if (_animalInstanceSelected != null && _animalInstanceSelected.Id.Equals(itemArchetypeView.ArchetypeInstance.Id))
                    {
                        this.RemoveAnimalSelected();
                    }
                    else if (_animalInstanceToBreed != null)
                    {
                        if (_animalInstanceToBreed.Id.Equals(itemArchetypeView.ArchetypeInstance.Id))
                        {
                            this.RemoveAnimalToBreed();
                        }
                    }

                    // Once both picks are gone, the render is cleared and every button becomes
                    // interactable again, undoing the compatibility restriction.
                    if (this._animalInstanceSelected == null && this._animalInstanceToBreed == null)
                    {
                        _view.BreedingRenderTextureController.ClearHabitat();
                        this.SetAllAnimalsInteractables();
                    }

                    // Any deselection leaves fewer than two picks, so the button is hidden.
                    _view.BreedButton.gameObject.SetActive(false);
                }
                else
                {

                    // The click fills the first empty pick. If both picks are already set, the
                    // click changes nothing except the button state below.
                    if (_animalInstanceSelected == null)
                    {
                        _animalInstanceSelected = itemArchetypeView.AnimalInstance;
                        this.SetAnimalSelected(_animalInstanceSelected, true);
                        // Compatibility is applied only after the first pick, so the partner is
                        // chosen from the restricted rows.
                        this.SetUpCompatibleAnimals();

                        _view.BreedingRenderTextureController.SetAnimal(_animalInstanceSelected);
                    }
                    else if (_animalInstanceToBreed == null)
                    {
                        _animalInstanceToBreed = itemArchetypeView.AnimalInstance;
                        this.SetAnimalSelected(_animalInstanceToBreed, true);

                        _view.BreedingRenderTextureController.SetAnimalToBreed(_animalInstanceToBreed);
                    }

                    if (_animalInstanceSelected != null && _animalInstanceToBreed != null)
                    {
                        // Both picks must share an ArchetypeID for the button to show. Two animals
                        // of the same archetype show it, while differing archetypes keep it
                        // hidden.
                        if (_animalInstanceSelected.ArchetypeID == _animalInstanceToBreed.ArchetypeID)
                        {
                            _view.BreedButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            _view.BreedButton.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        _view.BreedButton.gameObject.SetActive(false);
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------------

        private void OnAnimalButtonBeginDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Handing the drag over to the scroll's game object lets a drag that starts on an
            // animal button scroll the list instead of being consumed by the button.
            eventData.pointerDrag = this._view.BreedScroll.gameObject;

            ExecuteEvents.Execute<IBeginDragHandler>(this._view.BreedScroll.gameObject,
                                                            eventData,
                                                            ExecuteEvents.beginDragHandler);
        }

        // ---------------------------------------------------------------------------------------------

        private void OnActiveFilterHabitatTabCallback(TabsFilterHabitatBehaviour.Tabs currentTab)
        {
            // Rebuilds the rows for the new tab. Each pick that still passes the filter is then
            // marked again on the rebuilt rows, and one that fails is dropped.
            this.SetBreedScroll();

            if (this._animalInstanceSelected != null)
            {
                if (!_view.TabsFilterHabitatBehaviour.IsAnimalInFilter(_animalInstanceSelected))
                {
                    this.RemoveAnimalSelected();
                    this._view.BreedingRenderTextureController.ClearHabitat();
                }
                else
                {
                    this.SetAnimalSelected(this._animalInstanceSelected, true);
                }
            }

            if (this._animalInstanceToBreed != null)
            {
                if (!_view.TabsFilterHabitatBehaviour.IsAnimalInFilter(_animalInstanceToBreed))
                {
                    this.RemoveAnimalToBreed();
                    this._view.BreedingRenderTextureController.ClearHabitat();
                }
                else
                {
                    this.SetAnimalSelected(this._animalInstanceToBreed, true);
                }
            }

            // Reapplies the compatibility restriction against the first pick on the rebuilt rows.
            // It does nothing if no first pick remains.
            this.SetUpCompatibleAnimals();
            
            // The breed button needs both picks, so it is hidden as soon as either one is gone.
            if (this._animalInstanceSelected == null || this._animalInstanceToBreed == null)
            {
                this._view.BreedButton.gameObject.SetActive(false);
            }

            // With no picks left, the render shows the habitat type matching the current tab.
            if (this._animalInstanceSelected == null && this._animalInstanceToBreed == null)
            {
                _view.BreedingRenderTextureController.ShowHabitatByType(_view.TabsFilterHabitatBehaviour.GetHabitatTypeByCurrentTab());
                this._view.BreedButton.gameObject.SetActive(false);
            }
        }

        // ---------------------------------------------------------------------------------------------

        #endregion

        #region Private Methods

        private void SetUpScreen()
        {
            // Builds the rows and nest slots first, then shows the source habitat, and finally
            // sets up the tabs on All with the filter callback.
            this._view.BreedButton.gameObject.SetActive(false);

            this.SetBreedScroll();
            this.SetNestSlots();

            if (this._fromHabitatInstance != null)
            {
                _view.BreedingRenderTextureController.ShowHabitatByArchetype(this._fromHabitatInstance.Archetype as HabitatArchetype);
            }
            _view.TabsFilterHabitatBehaviour.Setup(this.OnActiveFilterHabitatTabCallback, TabsFilterHabitatBehaviour.Tabs.All);
        }

        // ---------------------------------------------------------------------------------------------

        private void SetBreedScroll()
        {
            if (this._breedingCenterInstance != null)
            {
                //Firstly create the list of habitats with the animals. The first active habitat ordered as first.
                List<List<AnimalInstance>> habitatAnimalsList = new List<List<AnimalInstance>>();
                // The source habitat's list is inserted at index 0. Every other habitat is
                // appended in the enumeration order of the board's habitat collection.
                foreach (HabitatInstance habitatInstance in BoardBehaviour.Instance.ZooBoard.HabitatInstances.Values)
                {
                    if (this._fromHabitatInstance != null)
                    {
                        if (this._fromHabitatInstance.Id.Equals(habitatInstance.Id))
                        {
                            habitatAnimalsList.Insert(0, habitatInstance.GetListAnimals());
                            continue;
                        }
                        else
                        {
                            habitatAnimalsList.Add(habitatInstance.GetListAnimals());
                        }
                    }
                    else
                    {
                        habitatAnimalsList.Add(habitatInstance.GetListAnimals());
                    }
                }

                //Then keep only the animals available for breeding
                for (int i = habitatAnimalsList.Count - 1; i >= 0; i--)
                {
                    for (int j = habitatAnimalsList[i].Count - 1; j >= 0; j--)
                    {
                        AnimalInstance animalInstance = habitatAnimalsList[i][j];
                        // An animal is dropped if it is null, outside the current tab's filter, or
                        // fails CanBreed for the global AdultAnimalLevel parameter cast to int.
                        if (animalInstance == null || !this._view.TabsFilterHabitatBehaviour.IsAnimalInFilter(animalInstance) || !animalInstance.CanBreed((int)BoardBehaviour.Instance.ZooDatabase.GetGlobalParam("AdultAnimalLevel")))
                        {
                            habitatAnimalsList[i].RemoveAt(j);
                        }
                    }

                    // Rows with zero or one eligible animal are removed. A habitat with three
                    // animals, one of them not adult, keeps its row with two; with two removed,
                    // the row goes.
                    if (habitatAnimalsList[i].Count <= 1)
                    {
                        habitatAnimalsList.RemoveAt(i);
                    }
                }

                //Resize the pool
                Scene.ResizeGridItems(this._view.BreedScroll.content.gameObject, habitatAnimalsList.Count, "main", "Assets/Game/Prefabs/Main/Breed_AnimalsSlots.prefab", this.gameObject, false);

                //Configure each cell
                for (int j = 0; j < this._view.BreedScroll.content.childCount; j++)
                {
                    BreedAnimalsSlotsBehaviour breedAnimalsSlotsBehaviour = this._view.BreedScroll.content.GetChild(j).GetComponent<BreedAnimalsSlotsBehaviour>();

                    HorizontalLayoutGroup layoutGroup = breedAnimalsSlotsBehaviour.GetComponentInChildren<HorizontalLayoutGroup>();
                    // Every row gets the same fixed left padding and spacing, whatever the prefab
                    // holds.
                    layoutGroup.padding.left = 116;
                    layoutGroup.spacing = 162;

                    // Each row receives its habitat's animals plus the click and begin-drag
                    // callbacks that drive the picking logic.
                    breedAnimalsSlotsBehaviour.Setup(this.gameObject,
                                                    habitatAnimalsList[j],
                                                    this.OnAnimalButtonClickCallback,
                                                    this.OnAnimalButtonBeginDragCallback);
                }
            }
        }

        private void SetUpCompatibleAnimals()
        {
            // Nothing to restrict until a first pick exists.
            if (this._animalInstanceSelected == null)
            {
                return;
            }

            for (int i = 0; i < this._view.BreedScroll.content.childCount; i++)
            {
                BreedAnimalsSlotsBehaviour breedAnimalsSlotsBehaviour = this._view.BreedScroll.content.GetChild(i).GetComponent<BreedAnimalsSlotsBehaviour>();
                breedAnimalsSlotsBehaviour.CheckCompatibility(this._animalInstanceSelected);
            }
        }

        private void SetAllAnimalsInteractables()
        {
            for (int i = 0; i < this._view.BreedScroll.content.childCount; i++)
            {
                BreedAnimalsSlotsBehaviour breedAnimalsSlotsBehaviour = this._view.BreedScroll.content.GetChild(i).GetComponent<BreedAnimalsSlotsBehaviour>();
                breedAnimalsSlotsBehaviour.SetAllAnimalsInteractables();
            }
        }

        /// <summary>
        /// Broadcasts to every row, because the row holding a given animal is not tracked.
        /// </summary>
        private void SetAnimalSelected(AnimalInstance animalInstance, bool selected)
        {
            for (int i = 0; i < this._view.BreedScroll.content.childCount; i++)
            {
                BreedAnimalsSlotsBehaviour breedAnimalsSlotsBehaviour = this._view.BreedScroll.content.GetChild(i).GetComponent<BreedAnimalsSlotsBehaviour>();
                breedAnimalsSlotsBehaviour.SetAnimalSelected(animalInstance, selected);

            }
        }

        private void SetNestSlots()
        {
            // The nest row shows the breeding center's slots and receives the placeable.
            _view.BreedNestSlotsBehaviour.Setup(_breedingCenterInstance, _placeableBehaviour);
        }

        private void RemoveAnimalSelected()
        {
            // The row buttons are unmarked before the field is nulled, since unmarking needs the
            // instance.
            this.SetAnimalSelected(_animalInstanceSelected, false);
            _animalInstanceSelected = null;
            _view.BreedingRenderTextureController.ClearAnimal();
        }

        private void RemoveAnimalToBreed()
        {
            // Mirrors RemoveAnimalSelected for the partner pick, clearing its half of the render
            // texture.
            this.SetAnimalSelected(_animalInstanceToBreed, false);
            _animalInstanceToBreed = null;
            _view.BreedingRenderTextureController.ClearAnimalToBreed();
        }

        #endregion
    }
}
