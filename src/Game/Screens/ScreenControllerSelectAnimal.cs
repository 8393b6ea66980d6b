/*
 * Shows a popup listing every animal on the zoo board, highest level first, in grid rows of four.
 * The grid is built once per scene load: animals are gathered from all habitats, sorted by
 * repeatedly picking the highest level, and handed to row prefabs in groups of four. Each row gets
 * the animal-click callback set through SetOnAnimalClickedCallback, which must therefore be set
 * before the screen loads. A drag that starts on an animal button is passed on to the grid, and
 * the close button closes the popup channel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System;
using System.Collections.Generic;
using System.Linq;

using Framework.Audio;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Localize;
using Framework.Containers;

using Game.Docs.Shared;

using Game.Tasks;

namespace Game.Screens
{
    public class ScreenControllerSelectAnimal : ScreenController
    {
        private ScreenViewSelectAnimal _view = null;

        /// <summary>
        /// Read only when SetUpAllAnimals builds the rows, so setting it later does not affect rows
        /// already built.
        /// </summary>
        private OnInputClickDelegate _OnAnimalClickedCallback;

        #region Properties

        public override string SceneName
        {
            get { return "Scr_SelectAnimal"; }
        }

        public override ScreenManager.PersistenceHint Persistence
        {
            get { return ScreenManager.PersistenceHint.Default; }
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

        public static ScreenControllerSelectAnimal Controller
        {
            get
            {
                // Loads the screen if needed, so this getter can trigger OnScreenLoaded and the
                // grid build.
                return Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerSelectAnimal>();
            }
        }
        #endregion

        public void SetOnAnimalClickedCallback(OnInputClickDelegate callback)
        {
            _OnAnimalClickedCallback = callback;
        }

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewSelectAnimal;


            // Runs on load, not on activation, so board changes made later are not shown until the
            // screen is loaded again.
            SetUpAllAnimals();
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing before adding keeps a single subscription however often focus is
                // enabled.
                _view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.CloseButton.OnInputClickEvent += OnExitButtonClickCallback;
            }
            else
            {

                _view.CloseButton.OnInputClickEvent -= OnExitButtonClickCallback;
            }
        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }

        void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
        }

        /// <summary>
        /// Clears the drag target, starts a drag on the grid, then makes the grid the drag target
        /// so the rest of the drag goes to the grid, not the button.
        /// </summary>
        void OnAnimalButtonBeginDragCallback(IControlInput controlInput, PointerEventData eventData)
        {
            Debug.Log(eventData.pointerDrag.ToString());
            eventData.pointerDrag = null;
            _view.AnimalsGrid.OnBeginDrag(eventData);
            eventData.pointerDrag = _view.AnimalsGrid.gameObject;
        }

        void SetUpAllAnimals()
        {
            // Gathers the non-null animals from every habitat on the board.
            List<AnimalInstance> unsortedAnimalInstances = new List<AnimalInstance>();
            foreach (HabitatInstance hi in Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances.Values)
            {
                foreach (AnimalInstance ai in hi.GetListAnimals())
                {
                    if (ai != null)
                        unsortedAnimalInstances.Add(ai);
                }
            }

            // Example: levels [2, 5, 5, 1] come out as the first 5, the second 5, then 2 and 1.
            List<AnimalInstance> sortedAnimalInstances = new List<AnimalInstance>();

            // The first remaining animal starts each pass; another replaces it only by having a
            // strictly higher level, so among equal levels the first found wins.
            AnimalInstance currentMaxlevel = new AnimalInstance();
            currentMaxlevel.Level = 0;

            while (unsortedAnimalInstances.Count != 0)
            {
                currentMaxlevel = unsortedAnimalInstances[0];
                foreach (AnimalInstance ai2 in unsortedAnimalInstances)
                {
                    if (ai2.Level > currentMaxlevel.Level)
                    {
                        currentMaxlevel = ai2;
                    }
                }
                sortedAnimalInstances.Add(currentMaxlevel);
                // The chosen animal is always in the list, so each pass removes one and the loop
                // ends.
                unsortedAnimalInstances.Remove(currentMaxlevel);
                currentMaxlevel = new AnimalInstance();
                currentMaxlevel.Level = 0;
            }


            // One row per four animals, rounded up: 10 animals give 3 rows, and 0 animals give 0.
            int numChilds = Mathf.CeilToInt((float)sortedAnimalInstances.Count / (float)4);

            // Resizes the grid to exactly numChilds row prefabs, so the loop below can find one
            // child per group.
            Scene.ResizeGridItems(_view.AnimalGridObject, numChilds, "main", "Assets/Game/Prefabs/Main/Breed_AnimalsSlots.prefab", gameObject, true);

            List<AnimalInstance> animalsGroup = new List<AnimalInstance>();

            int count = 0;
            int goCount = 0;
            foreach (AnimalInstance ai in sortedAnimalInstances)
            {

                animalsGroup.Add(ai);

                count++;
                // A group is passed on at every fourth animal and at the last one: 10 animals give
                // groups of 4, 4 and 2 for children 0, 1 and 2.
                if (count % 4 == 0 || count == sortedAnimalInstances.Count)
                {
                    BreedAnimalsSlotsBehaviour bb = _view.AnimalsGrid.content.GetChild(goCount).GetComponent<BreedAnimalsSlotsBehaviour>();
                    bb.Setup(gameObject, animalsGroup, _OnAnimalClickedCallback, OnAnimalButtonBeginDragCallback);

                    // The same list is cleared and reused for the next row.
                    animalsGroup.Clear();
                    goCount++;
                }

            }
        }

        /// <summary>
        /// Builds the key from an underscore and the upper-cased archetype ID; for example, an ID
        /// of "lion" becomes "_LION".
        /// </summary>
        public static string GetAnimalNameLocalized(AnimalInstance animalInstance)
        {
            return Singleton<LocalizeManager>.Instance.GetText("_" + animalInstance.ArchetypeID.ToString().ToUpper());
        }
    }
}
