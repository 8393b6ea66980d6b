/*
 * Runs a two-tab screen: a hybrid tab that lists the animal ids that have crosses in the Animal
 * document, and a DNA center tab that shows a grid of habitat animals of level 10 or more that the
 * player can set free. Activating the screen requests all animal DNA data. The reply is stored on
 * the ZooBoard document, and the active tab is rebuilt half a second later. Clicking an animal in
 * the grid records it and its source habitat in shared fields and fills a detail panel. Confirming
 * the free action sends a FreeAnimalTask, and its callback updates DNA data, board edition state
 * and board instances, then clears that selection. Button handlers stay attached only while the
 * screen has focus.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.Utils.Patterns;
using Framework.Utils;
using Framework.Localize;
using Framework.Strings;
using System.Collections.Generic;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.GUI.Controller;

using Framework.Containers;
using Game.Tasks;

namespace Game.Screens
{
    /// <summary>
    /// _view is assigned in OnScreenLoaded, and every handler below reads it, so none of them may
    /// run before the screen has loaded.
    /// </summary>
    public class ScreenControllerAdnCenter : ScreenController
    {
        /*=========================================
        *				    Public properties
        *=========================================*/

        public override string SceneName
        {
            get { return "Scr_AdnCenter"; }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.UnloadAlways; }
        }

        public override string AudioName
        {
            get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";}
        }

        public override bool AudioOverrides { get { return false; } }

        public override string WorldCameraName
        {
            get { return string.Empty; }
        }

        /*=========================================
        *				    Static methods
        *=========================================*/

        public static ScreenControllerAdnCenter Controller
        {
            get
            {
                // Reaches the controller through the ScreenManager singleton, so callers such as
                // code that needs ReloadHybrids do not have to hold a reference.
                return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerAdnCenter>(false);
            }
        }

        /*=========================================
        *				    Public methods
        *=========================================*/

        public void ReloadHybrids()
        {
            // Always switches to the hybrid tab and reloads its cross list, even if the DNA center
            // tab was showing.
            SetUpScreen(true);
        }

        /*=========================================
        *				    Public overrides
        *=========================================*/

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // The cast gives null if View is another type, and the SetActive calls below would
            // then throw.
            _view = View as ScreenViewAdnCenter;
            // The screen starts on the hybrid panel, which matches the SetUpScreen(true) call made
            // on activation.
            _view.HybridPanel.SetActive(true);
            _view.AdnCenterPanel.SetActive(false);
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);
            // Each handler is removed before it is added, so repeated focus gains never subscribe
            // it twice; removing a handler that is absent does nothing.
            if (bEnable)
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

                _view.HybridTab.OnInputClickEvent -= OnHybridTabClickCallback;
                _view.HybridTab.OnInputClickEvent += OnHybridTabClickCallback;

                _view.AdnCenterTab.OnInputClickEvent -= OnAdnCenterTabClickCallback;
                _view.AdnCenterTab.OnInputClickEvent += OnAdnCenterTabClickCallback;

                _view.InfoButton.OnInputClickEvent -= OnInfoButtonClickCallback;
                _view.InfoButton.OnInputClickEvent += OnInfoButtonClickCallback;

                _view.FreeButton.OnInputClickEvent -= OnFreeButtonClickCallback;
                _view.FreeButton.OnInputClickEvent += OnFreeButtonClickCallback;

                _view.InfoPopupButton.OnInputClickEvent -= OnInfoPopupButtonClickCallback;
                _view.InfoPopupButton.OnInputClickEvent += OnInfoPopupButtonClickCallback;

                _view.ButtonConfirmationSetFree.OnInputClickEvent -= AnimalSetFreeConfirmationClicked;
                _view.ButtonConfirmationSetFree.OnInputClickEvent += AnimalSetFreeConfirmationClicked;
                _view.ButtonCancelSetFree.OnInputClickEvent -= AnimalSetFreeCancelClicked;
                _view.ButtonCancelSetFree.OnInputClickEvent += AnimalSetFreeCancelClicked;
            }
            else
            {
                // Detaching on focus loss keeps this screen from reacting to clicks while another
                // screen holds focus.
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.HybridTab.OnInputClickEvent -= OnHybridTabClickCallback;
                _view.AdnCenterTab.OnInputClickEvent -= OnAdnCenterTabClickCallback;
                _view.InfoButton.OnInputClickEvent -= OnInfoButtonClickCallback;
                _view.InfoPopupButton.OnInputClickEvent -= OnInfoPopupButtonClickCallback;
                _view.FreeButton.OnInputClickEvent -= OnFreeButtonClickCallback;

                _view.ButtonConfirmationSetFree.OnInputClickEvent -= AnimalSetFreeConfirmationClicked;
				_view.ButtonCancelSetFree.OnInputClickEvent -= AnimalSetFreeCancelClicked;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // The DNA request runs in the background, and its callback both stores the data and
            // hides the loading overlay shown below.
            GetAllAnimalAdnTask taskGetAllAnimalAdn = new GetAllAnimalAdnTask();
            taskGetAllAnimalAdn.OnTaskEnded += OnGetAllAnimalAdnCallback;
            Singleton<TaskManager>.Instance.AddTask(taskGetAllAnimalAdn);

            ScreenControllerServerLoading.Show();
            // The hybrid tab is drawn right away from local data; DNA values reach the panels only
            // after the response arrives.
            SetUpScreen(true);
        }

        /*=========================================
        *				    Private methods
        *=========================================*/

        private void OnGetAllAnimalAdnCallback(TaskResult result)
        {
            // Results of any other type skip straight to hiding the loader.
            if (result is GetAllAnimalAdnTaskResult)
            {
                GetAllAnimalAdnTaskResult taskResult = result as GetAllAnimalAdnTaskResult;

                if (taskResult.IsOK)
                {
                    ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
                    // OnAnimalButtonClickCallback reads this stored AdnInfo to show the selected
                    // animal's current DNA.
                    zooBoard.AdnInfo = taskResult._allAnimalAdnResponse.AdnInformation;

                    StartCoroutine(DelayedSetupScreen());
                }
                else if (taskResult.ResultCode == (int)AllAnimalAdnResultCode.NOT_ENOUGH_RESOURCES)
                {
                    ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
                }
            }

            // Runs on every path, including when the free-animal callback forwards its result here
            // on success.
            ScreenControllerServerLoading.Hide();
        }

        System.Collections.IEnumerator DelayedSetupScreen()
        {
            // WaitForSeconds waits 0.5 seconds of scaled game time before the rebuild.
            yield return new WaitForSeconds(0.5f);
            // The tab is chosen when the wait ends, so a tab switch made during the delay is kept.
            SetUpScreen(_view.HybridPanel.activeSelf);
        }

        private void OnExitButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Exit clicks are ignored while the screen manager is in transition or loading, so a
            // close is never requested mid-transition.
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0f);
        }

        private void OnHybridTabClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Clicking the tab that is already active does nothing, which avoids a needless
            // rebuild.
            if (!_view.HybridPanel.activeSelf)
            {
                SetUpScreen(true);
            }
        }

        private void OnAdnCenterTabClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Switching to this tab gathers the animals again and resizes the grid through
            // SetUpAllAnimals.
            if (!_view.AdnCenterPanel.activeSelf)
            {
                SetUpScreen(false);
            }
        }

        private void OnInfoButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The Animator is fetched from FreePanel on each click, and its Rotate trigger fires
            // on both toggle directions.
            _animator = _view.FreePanel.GetComponent<Animator>();
            _animator.SetTrigger("Rotate");
            Debug.Log("info");

            // Toggles between the info side and the description side; each side's icon image
            // switches along with its panel.
            if (_view.InfoPanel.activeSelf)
            {
                _view.InfoPanel.SetActive(false);
                _view.InfoIconPanelImage.SetActive(false);
                _view.DescriptionPanel.SetActive(true);
                _view.InfoBackIconPanelImage.SetActive(true);
            }
            else
            {
                _view.InfoPanel.SetActive(true);
                _view.InfoIconPanelImage.SetActive(true);
                _view.DescriptionPanel.SetActive(false);
                _view.InfoBackIconPanelImage.SetActive(false);
            }
        }

        private void OnInfoPopupButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
           Debug.Log("Popup");
           ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
           // The message text is localized here, and the popup opens on the POPUPMESSAGES channel
           // without a transition.
           popup.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_DNA_CENTER_INFORMATION"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.Scientist);
           popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);    

        }

        private void OnFreeButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // This only opens the confirmation panel; the animal is freed in
            // AnimalSetFreeConfirmationClicked.
            _view.PanelConfirmationSetFree.SetActive(true);
        }

        private void AnimalSetFreeConfirmationClicked(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Without a source habitat from a prior animal click there is nothing to remove the
            // animal from.
            if (_fromHabitatInstance == null)
                return;

            // The loader is hidden through OnGetAllAnimalAdnCallback on success, or directly in
            // the failure branch of the task callback.
            ScreenControllerServerLoading.Show();
            _view.PanelConfirmationSetFree.SetActive(false);

            List<ArchetypeInstance> listAddInstances = new List<ArchetypeInstance>();
            List<ArchetypeInstance> listRemoveInstances = new List<ArchetypeInstance>();

            // Only the selected animal is sent, yet the loop below works for any number of
            // instances.
            listAddInstances.Add(_selectedAnimal);

            // Stays empty unless the habitat is removed, in which case it holds what
            // RemoveHabitatExternal returns.
            List<int> lstHabitatCoinsByTime = new List<int>();

            PlaceableBehaviour fromHabitatBehaviour = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId(_fromHabitatInstance.Id);
            // The habitat's GameObject is kept so Task_UpdateEditionOnTaskEnded can destroy it
            // once the habitat is empty.
            _fromHabitatGO = fromHabitatBehaviour.gameObject;

            // When the freed animal is the last one in its habitat, the habitat itself is removed
            // too. The board enters silent edition state here, and that state is popped in
            // Task_UpdateEditionOnTaskEnded once the habitat is empty, or when the request fails.
            if (_fromHabitatInstance.ListAnimalIdsCount == 1)
            {
                listRemoveInstances.Add(_fromHabitatInstance);
                Singleton<BoardBehaviour>.Instance.PushState(eZooStates.SilentEdition);
                lstHabitatCoinsByTime = Singleton<BoardBehaviour>.Instance.RemoveHabitatExternal(fromHabitatBehaviour);
            }
            
            // Maps each freed animal's id to the id of the habitat the board picks for it.
            SerializableDictionary<System.Guid, System.Guid> dictToAdd = new SerializableDictionary<System.Guid, System.Guid>();

            foreach (ArchetypeInstance animalToAdd in listAddInstances)
            {
                if (animalToAdd is AnimalInstance)
                {
                    int indexBehaviour = -1;
                    // The board picks a target habitat for the animal's archetype; the cast yields
                    // null if the pick is not a HabitatBehaviour.
                    HabitatBehaviour toHabitatBehaviour = Singleton<BoardBehaviour>.Instance.GetTargetPlaceableBehaviour(animalToAdd.Archetype as AnimalArchetype, out indexBehaviour) as HabitatBehaviour;

                    // A target that is missing, or that is the habitat being removed, is skipped,
                    // so that animal is in the add list but not in dictToAdd.
                    if (toHabitatBehaviour != null && 
						!listRemoveInstances.Contains(toHabitatBehaviour.BuildingInstance))
                    {
                        dictToAdd.Add(animalToAdd.Id, toHabitatBehaviour.BuildingInstance.Id);
                    }
                }
            }


            // Only the coins list, the remove list, the animal-to-habitat map, the add list and
            // the current habitat-improving decorations carry data; every other argument is an
            // empty collection.
            UpdateEditionModeTaskSendInfo updateEditionModeTaskSendInfo =
                new UpdateEditionModeTaskSendInfo(
                    new List<ArchetypeInstance>(),
                    lstHabitatCoinsByTime,
                    new List<ArchetypeInstance>(),
                    new List<ArchetypeInstance>(),
                    new List<ArchetypeInstance>(),
                    listRemoveInstances,
                    new SerializableDictionary<System.Guid, System.Guid>(),
                    dictToAdd,
                    listAddInstances,
                    Singleton<BoardBehaviour>.Instance.GetDecorationsImprovingHabitats(),
                    new List<ArchetypeInstance>());

            FreeAnimalTask taskDevolution = new FreeAnimalTask(updateEditionModeTaskSendInfo);
            // The outcome is handled in Task_UpdateSetFreeEditionOnTaskEnded.
            taskDevolution.OnTaskEnded += Task_UpdateSetFreeEditionOnTaskEnded;
            Singleton<TaskManager>.Instance.AddTask(taskDevolution);
        }


        private void Task_UpdateSetFreeEditionOnTaskEnded(TaskResult result)
        {
            FreeAnimalTaskResult taskResult = result as FreeAnimalTaskResult;

            // On success the returned data updates both the DNA info and the board edition state;
            // on failure the loading screen is hidden and the silent edition state pushed for a
            // last animal is popped.
            if (taskResult != null && taskResult.IsOK)
            {
                // Reusing the DNA callback stores the new AdnInfo, schedules the delayed tab
                // rebuild and hides the loader, all before the edition update below runs.
                OnGetAllAnimalAdnCallback(taskResult.ToGetAllAnimalAdnTaskResult());
                Task_UpdateEditionOnTaskEnded(taskResult.ToEditionModeResult());

                // Instances the server reports as freed are removed from the ZooBoard after the
                // edition update.
                foreach (ArchetypeInstance archetype in taskResult.freedAnimals)
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.RemoveInstance(archetype);
                }
            }
            else
            {
                ScreenControllerServerLoading.Hide();
                // The habitat count is still 1 here because RemoveAnimalInstance runs only on
                // success, so this pop matches the push made at confirmation.
                if (_fromHabitatInstance.ListAnimalIdsCount == 1)
                {
                    Singleton<BoardBehaviour>.Instance.PopState();
                }
            }
        }

        private void Task_UpdateEditionOnTaskEnded(TaskResult result)
        {

            // The habitat behaviour is looked up again; if no HabitatBehaviour comes back, the
            // visual animal removal is skipped.
            PlaceableBehaviour fromHabitatBehaviour = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId(_fromHabitatInstance.Id);
            HabitatBehaviour fromHabitBehaviour = fromHabitatBehaviour as HabitatBehaviour;
            if (fromHabitBehaviour != null)
            {
                HabitatInstance fromHabitat = fromHabitBehaviour.BuildingInstance as HabitatInstance;
                // IndexOf returns -1 when the id is absent, and RemoveAnimal receives that value
                // unchanged.
                int index = fromHabitat.ListAnimalIds.IndexOf(_selectedAnimal.Id);
                Singleton<BoardBehaviour>.Instance.RemoveAnimal(fromHabitBehaviour, index);
            }
            // The board applies the server's edition result before the habitat instance's own data
            // is changed below.
            Singleton<BoardBehaviour>.Instance.OnSubmitUpdateBuildings(result);
            _fromHabitatInstance.RemoveAnimalInstance(_selectedAnimal);

            // The count reaches 0 only when it was 1 at confirmation, which is the case that
            // pushed SilentEdition, so pop, removal and visual destruction happen together.
            if (_fromHabitatInstance.ListAnimalIdsCount == 0)
            {
                Singleton<BoardBehaviour>.Instance.PopState();
                Singleton<BoardBehaviour>.Instance.ZooBoard.RemoveInstance(_fromHabitatInstance);
                ObjectFactory.DestroyVisualBuilding(_fromHabitatGO);
            }

            // Clearing the selection hides FreePanel on the next SetUpScreen and makes the
            // confirmation handler return early until a new animal is clicked.
            _selectedAnimal = null;
            _fromHabitatInstance = null;
            _fromHabitatGO = null;

            // Every item view in the grid goes back to the GameObjectManager; the delayed setup
            // scheduled by the DNA callback builds the grid again.
            Transform parentScrollAnimals = _view.BreedScroll.content.transform;
            ItemArchetypeView[] childScrollAnimals = parentScrollAnimals.GetComponentsInChildren<ItemArchetypeView>();
            for (int i = 0; i < childScrollAnimals.Length; i++)
            {
                Singleton<GameObjectManager>.Instance.Release(childScrollAnimals[i].gameObject);
            }
        }

        private void AnimalSetFreeCancelClicked(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            _view.PanelConfirmationSetFree.SetActive(false);
        }

        private void OnAnimalButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The clicked item view is read from the input's Tag.
            ItemArchetypeView itemArchetypeView = controlInput.Tag as ItemArchetypeView;

			// Clicking the animal that is already selected skips the refill, and only the
			// FreePanel visibility below is refreshed.
			if (_selectedAnimal == null || !_selectedAnimal.Equals(itemArchetypeView.ArchetypeInstance))
            {
                ZooBoard zooBoard = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
                _selectedAnimal = itemArchetypeView.AnimalInstance;

                // The source habitat is the one whose animal list holds the selected animal's id.
                foreach (HabitatInstance habitat in zooBoard.HabitatInstances.Values)
                {
                    if (habitat.ListAnimalIds.Contains(_selectedAnimal.Id))
                    {
                        _fromHabitatInstance = habitat;
                        break;
                    }
                }

                Debug.Log("animal clicked: " + _selectedAnimal.Id + " " + _selectedAnimal.Level + " " + _selectedAnimal.IsSpecialAnimalGetByShop + " " + _selectedAnimal.ArchetypeID);
                _view.AnimalImage.overrideSprite = ResourceManager.GetAnimalSprite(_selectedAnimal.Archetype as AnimalArchetype);
                // Localization keys come from the archetype id in upper case: an id of abc gives
                // _ABC for the name and _ABC_INFO for the description.
                _view.AnimalNameInfo.text = Singleton<LocalizeManager>.Instance.GetText("_" + _selectedAnimal.ArchetypeID.ToString().ToUpper());
                _view.AnimalNameDes.text = _view.AnimalNameInfo.text;
                _view.AnimalLevel.text = _selectedAnimal.Level.ToString();
                _view.AnimalDescription.text = Singleton<LocalizeManager>.Instance.GetText("_" + _selectedAnimal.ArchetypeID.ToString().ToUpper() + "_INFO");

                ZooDatabase zooDatabase = Singleton<BoardBehaviour>.Instance.ZooDatabase;
                // The DNA bonus comes from the animal's level and three tier factors;
                // System.Math.Round sends halves to the nearest even number, so 2.5 becomes 2.
                float animalBonus = (float)System.Math.Round(AnimalAdn.GetDnaPerLevel(_selectedAnimal.Level,
                                                                       zooDatabase.GetGlobalParam(GameConstants.StrAnimalDnaFactorTier1),
                                                                       zooDatabase.GetGlobalParam(GameConstants.StrAnimalDnaFactorTier2),
                                                                       zooDatabase.GetGlobalParam(GameConstants.StrAnimalDnaFactorTier3)));

                float currentADN;
                // An archetype with no DNA record counts as having 0 points.
                if (zooBoard.AdnInfo.ContainsKey(_selectedAnimal.ArchetypeID))
                {
                    currentADN = zooBoard.AdnInfo[_selectedAnimal.ArchetypeID].AdnPoints;
                }
                else
                {
                    currentADN = 0;
                }

                // With a bonus of 12 and 30.7 current points, the labels read +12 plus the _ADN
                // text, 12 extra, 42 total and 30 current, because the int casts drop the
                // fraction.
                _view.AnimalBonusADN.text = "+" + (((int)animalBonus).ToString()) + " " + Singleton<LocalizeManager>.Instance.GetText("_ADN");
                _view.AnimalExtraADN.text = ((int)animalBonus).ToString();
                _view.AnimalTotalADN.text = ((int)currentADN + (int)animalBonus).ToString();
                _view.AnimalCurrentADN.text = ((int)currentADN).ToString();

                ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
                // The habitat archetype is found through the animal archetype's HabitatID.
                HabitatArchetype habitatArch = archetypeDB.Archetypes[(_selectedAnimal.Archetype as AnimalArchetype).HabitatID] as HabitatArchetype;
                string[] habitatIdParts = habitatArch.Id.Split('_');

                // Only the part of the habitat id before the first underscore forms the key, so an
                // id of a_b gives _A.
                _view.AnimalHabitat.text = Singleton<LocalizeManager>.Instance.GetText("_" + habitatIdParts[0].ToUpper());
                _view.AnimalCoinsPerHour.text = habitatArch.CapCoins.GetCurrencyFormat('M') + "/h";

                // Special archetypes show the ticket icon in place of the coin icon.
                _view.CoinImage.enabled = !_selectedAnimal.Archetype.IsSpecial;
                _view.TicketImage.enabled = _selectedAnimal.Archetype.IsSpecial;

                // A habitat image is shown when its GameObject name contains the habitat type
                // name; since this is a substring test, more than one image can match.
                for (int i = 0; i < _view.Habitats.Length; i++)
                {
                    if (_view.Habitats[i].name.Contains(habitatArch.HabitatType.ToString()))
                    {
                        _view.Habitats[i].SetActive(true);
                    }
                    else
                    {
                        _view.Habitats[i].SetActive(false);
                    }
                }
            }


            // The free panel is shown whenever an animal is selected, whether or not this click
            // changed it.
            _view.FreePanel.SetActive(_selectedAnimal != null);
        }

        private void OnAnimalButtonBeginDragCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Drags that begin on an animal item are handed to the scroll view: pointerDrag is
            // cleared, the scroll's drag starts, and pointerDrag then points to the scroll so
            // later drag events move the list.
            Debug.Log(eventData.pointerDrag.ToString());
            eventData.pointerDrag = null;
            _view.BreedScroll.OnBeginDrag(eventData);
            eventData.pointerDrag = _view.BreedScroll.gameObject;
        }

        private void SetUpScreen(bool isHybridPanel)
        {
            // The hybrid tab fills the cross list from the Animal document, while the DNA tab
            // hides that list and rebuilds the animal grid.
            if (isHybridPanel)
            {
                _view.AnimalList.SetActive(true);
                AnimalDocument animalDoc = Singleton<DocumentService>.Instance.GetDocument<AnimalDocument>("Animal");
				_view.ScrollItemsCross.SetItemsScroll(animalDoc.GetAnimalIdsHaveCross());
            }
            else
            {
                _view.AnimalList.SetActive(false);
                SetUpAllAnimals();
            }

            // The panels and the enabled and disabled tab images switch together, so exactly one
            // tab looks active.
            _view.HybridPanel.SetActive(isHybridPanel);
            _view.AdnCenterPanel.SetActive(!isHybridPanel);
            _view.HybridTabEnabled.SetActive(isHybridPanel);
            _view.HybridTabDisabled.SetActive(!isHybridPanel);
            _view.AdnCenterTabEnabled.SetActive(!isHybridPanel);
            _view.AdnCenterTabDisabled.SetActive(isHybridPanel);

            // FreePanel follows the selection on both tabs.
            _view.FreePanel.SetActive(_selectedAnimal != null);
        }

        private void SetUpAllAnimals()
        {
            // Only non-null animals that are not breeding, are level 10 or higher and whose
            // archetype has ShowInStore set are collected.
            List<AnimalInstance> animals = new List<AnimalInstance>();

            foreach (HabitatInstance habitat in Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances.Values)
            {
                foreach (AnimalInstance animal in habitat.GetListAnimals())
                {
                    if (animal != null &&
						!animal.IsBreeding &&
						animal.Level >= 10 &&
						animal.Archetype.ShowInStore)
                    {
                        animals.Add(animal);
                    }
                }
            }

            List<AnimalInstance> animalsOver = new List<AnimalInstance>();

            // Selection sort by level in descending order, using a level-0 sentinel; every
            // collected animal is level 10 or more, so each pass replaces the sentinel. The strict
            // greater-than keeps equal levels in list order: levels 12, 15, 12 come out as 15,
            // then the first 12, then the second.
            AnimalInstance higherLevelAnimal = new AnimalInstance();
			higherLevelAnimal.Level = 0;
            while (animals.Count != 0)
            {
                foreach (AnimalInstance animal in animals)
                {
                    if (animal.Level > higherLevelAnimal.Level)
                    {
                        higherLevelAnimal= animal;
                     
                    }
                }

                animalsOver.Add(higherLevelAnimal);

                animals.Remove(higherLevelAnimal);
                // A fresh sentinel is needed each pass, because the previous one now refers to an
                // animal that was already placed.
                higherLevelAnimal = new AnimalInstance();
				higherLevelAnimal.Level = 0;
            }

            // Each row holds four animals: 9 animals give CeilToInt(2.25) = 3 rows, and 0 animals
            // give 0 rows, which shows NoAnimalText.
            int rowCount = Mathf.CeilToInt(animalsOver.Count / 4f);

		    _view.NoAnimalText.SetActive(rowCount == 0);

            // The scroll content is resized to rowCount slot prefabs, one per row, before each
            // slot is filled below.
            Framework.Utils.Scene.ResizeGridItems(_view.BreedScroll.content.gameObject, rowCount, "main", "Assets/Game/Prefabs/Main/Breed_AnimalsSlots.prefab", gameObject, true);

            List<AnimalInstance> lInstance = new List<AnimalInstance>();
            int count = 0;
            int numslots = 0;
            // Animals go into a slot in groups of four, or as a shorter last group: with 9
            // animals, slots 0 and 1 get four each and slot 2 gets one.
            foreach (AnimalInstance animal in animalsOver)
            {
                BreedAnimalsSlotsBehaviour component;
                count++;
                lInstance.Add(animal);
                if (count % 4 == 0 || count == animalsOver.Count)
                {
                    component = _view.BreedScroll.content.GetChild(numslots).GetComponent<BreedAnimalsSlotsBehaviour>();
                    component.Setup(gameObject, lInstance, OnAnimalButtonClickCallback, OnAnimalButtonBeginDragCallback);
                    lInstance.Clear();
                    numslots++;
                }
            }
        }

        /*=========================================
        *				    Private fields
        *=========================================*/

        private ScreenViewAdnCenter _view;

        /// <summary>
        /// Used only by the info button to fire the flip animation.
        /// </summary>
        private Animator _animator;

	    /// <summary>
	    /// The selection shared by the animal click, the free confirmation and the task callbacks;
	    /// it is cleared after a successful free.
	    /// </summary>
	    private HabitatInstance _fromHabitatInstance = null;
	    private AnimalInstance _selectedAnimal = null;

	    /// <summary>
	    /// The source habitat's GameObject, captured at confirmation and destroyed when that
	    /// habitat becomes empty.
	    /// </summary>
	    private GameObject _fromHabitatGO;
    }
}
