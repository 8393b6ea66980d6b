/*
 * Fills a horizontal layout with breeding slot views, one per animal instance, then pushes later
 * state changes to the slot views under it. The two Setup overloads differ only in the element
 * type of the list they bind. CheckCompatibility, SetAllAnimalsInteractables and SetAnimalSelected
 * each walk every child of the layout, so they act on whatever slots the last Setup left there.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Framework.Utils;
using Framework.GUI;
using Game.Docs.Shared;

public class BreedAnimalsSlotsBehaviour : MonoBehaviour
{
    [SerializeField]
    private HorizontalLayoutGroup _horizontalLayoutGroup = null;

    public void Setup(GameObject sceneRoot, List<ArchetypeInstance> listAnimalInstances, Framework.GUI.Controller.OnInputClickDelegate onAnimalButtonClickCallback, Framework.GUI.Controller.OnBeginDragDelegate onAnimalButtonBeginDragCallback)
    {
        // The layout's children are sized to the list count from the slot prefab before any view
        // is bound; an empty list asks for zero slots.
        Scene.ResizeGridItems(_horizontalLayoutGroup.gameObject, listAnimalInstances.Count, "main", "Assets/Game/Prefabs/Main/Breed_AnimalSlot.prefab", sceneRoot, true);

        // Taking the smaller count keeps indexing in range if the layout holds more or fewer
        // children than animals. For example, 5 children and 3 animals binds only the first 3.
        int totalAnimalSlotViews = Mathf.Min(_horizontalLayoutGroup.transform.childCount, listAnimalInstances.Count);
        for (int i = 0; i < totalAnimalSlotViews; i++)
        {
            ItemArchetypeView animalSlotView = _horizontalLayoutGroup.transform.GetChild(i).GetComponent<ItemArchetypeView>();
            // Children without an ItemArchetypeView are left unbound.
            if (animalSlotView != null)
            {
                animalSlotView.SetupView(listAnimalInstances[i], onAnimalButtonClickCallback, onAnimalButtonBeginDragCallback);
            }
        }
    }

    public void Setup(GameObject sceneRoot, List<AnimalInstance> listAnimalInstances, Framework.GUI.Controller.OnInputClickDelegate onAnimalButtonClickCallback, Framework.GUI.Controller.OnBeginDragDelegate onAnimalButtonBeginDragCallback)
    {
        Scene.ResizeGridItems(_horizontalLayoutGroup.gameObject, listAnimalInstances.Count, "main", "Assets/Game/Prefabs/Main/Breed_AnimalSlot.prefab", sceneRoot, true);

        int totalAnimalSlotViews = Mathf.Min(_horizontalLayoutGroup.transform.childCount, listAnimalInstances.Count);
        for (int i = 0; i < totalAnimalSlotViews; i++)
        {
            ItemArchetypeView animalSlotView = _horizontalLayoutGroup.transform.GetChild(i).GetComponent<ItemArchetypeView>();
            if (animalSlotView != null)
            {
                animalSlotView.SetupView(listAnimalInstances[i], onAnimalButtonClickCallback, onAnimalButtonBeginDragCallback);
            }
        }
    }

    public void CheckCompatibility(AnimalInstance animalInstance)
    {
        for (int i = 0; i < _horizontalLayoutGroup.transform.childCount; i++)
        {
            ItemArchetypeView animalSlotView = _horizontalLayoutGroup.transform.GetChild(i).GetComponent<ItemArchetypeView>();
            animalSlotView.CheckCompatibility(animalInstance);
        }
    }

    public void SetAllAnimalsInteractables()
    {
        for (int i = 0; i < _horizontalLayoutGroup.transform.childCount; i++)
        {
            ItemArchetypeView animalSlotView = _horizontalLayoutGroup.transform.GetChild(i).GetComponent<ItemArchetypeView>();
            animalSlotView.SetInteractable(true);
        }
    }

    public void SetAnimalSelected(AnimalInstance animalInstance, bool selected)
    {
        for (int i = 0; i < _horizontalLayoutGroup.transform.childCount; i++)
        {
            ItemArchetypeView animalSlotView = _horizontalLayoutGroup.transform.GetChild(i).GetComponent<ItemArchetypeView>();
            // Slots are matched by instance Id rather than by reference, and every slot with an
            // equal Id is updated.
            if (animalSlotView.ArchetypeInstance.Id.Equals(animalInstance.Id))
            {
                animalSlotView.ShowSelected(selected);
            }
        }
    }
}
