/*
 * Builds the scene behind a breeding screen's render texture: one animal and the animal to breed
 * it with. Each is created from its archetype, placed under an aquatic or non-aquatic parent
 * chosen by its habitat's type, and prepared for the breeding screen. SetAnimal also switches on
 * the habitat backdrop matching that type, while SetAnimalToBreed leaves the backdrop as is. The
 * Clear methods destroy an animal's visual or hide every habitat object.
 */
using UnityEngine;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;


public class BreedingRenderTextureController : MonoBehaviour
{
    [SerializeField] private Transform _acuaticAnimalParent;
    [SerializeField] private Transform _nonAcuaticAnimalParent;
    [SerializeField] private Transform _acuaticAnimalToBreedParent;
    [SerializeField] private Transform _nonAcuaticAnimalToBreedParent;
    /// <summary>
    /// Indexed by the int value of HabitatType; ShowHabitatByType activates only the entry whose
    /// index equals it.
    /// </summary>
    [SerializeField] private GameObject[] _habitatObjects = new GameObject[1];

    private AnimalBehaviour _animalBehaviour;
    private AnimalBehaviour _animalToBreedBehaviour;

    public void SetAnimal(AnimalInstance animalInstance)
    {
        // The instance's archetype is expected to be an AnimalArchetype, whose HabitatID keys the
        // habitat in the archetype database.
        AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;
        ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
        HabitatArchetype habitatArchetype = archetypeDatabase.Habitats[animalArchetype.HabitatID];

        ShowHabitatByArchetype(habitatArchetype);
        _animalBehaviour = ObjectFactory.CreateAnimal(animalArchetype);
        _animalBehaviour.AddAnimal(animalInstance, animalArchetype, 0, false,false);
        // Passing false keeps the local transform values, so the animal sits relative to the
        // chosen parent instead of keeping its old world position.
        _animalBehaviour.transform.SetParent(habitatArchetype.HabitatType == HabitatType.Aquatic ? _acuaticAnimalParent : _nonAcuaticAnimalParent, false);
        _animalBehaviour.SetForBreedingCenterScreen();
        _animalBehaviour.CheckAnimalRarity(animalInstance, 0);
    }

    /// <summary>
    /// Destroys the game object of the animal created by SetAnimal, if one was created.
    /// </summary>
    public void ClearAnimal()
    {
        if (_animalBehaviour != null)
        {
            ObjectFactory.DestroyVisualAnimal(_animalBehaviour.gameObject);
        }
    }

    /// <summary>
    /// Same steps as SetAnimal, but under the to-breed parents and without changing the habitat
    /// backdrop.
    /// </summary>
    public void SetAnimalToBreed(AnimalInstance animalInstance)
    {
        AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;
        ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
        HabitatArchetype habitatArchetype = archetypeDatabase.Habitats[animalArchetype.HabitatID];

        _animalToBreedBehaviour = ObjectFactory.CreateAnimal(animalArchetype);
        _animalToBreedBehaviour.AddAnimal(animalInstance, animalArchetype, 0, false,false);
        _animalToBreedBehaviour.transform.SetParent(habitatArchetype.HabitatType == HabitatType.Aquatic ? _acuaticAnimalToBreedParent : _nonAcuaticAnimalToBreedParent, false);
        _animalToBreedBehaviour.SetForBreedingCenterScreen();
        _animalToBreedBehaviour.CheckAnimalRarity(animalInstance, 0);
    }

    public void ClearAnimalToBreed()
    {
        if (_animalToBreedBehaviour != null)
        {
            ObjectFactory.DestroyVisualAnimal(_animalToBreedBehaviour.gameObject);
        }
    }

    /// <summary>
    /// A null archetype maps to no type, which hides every habitat object.
    /// </summary>
    public void ClearHabitat()
    {
        ShowHabitatByArchetype(null);
    }

    public void ShowHabitatByArchetype(HabitatArchetype habitatArchetype)
    {
        ShowHabitatByType(habitatArchetype != null ? (HabitatType?)habitatArchetype.HabitatType : null);
    }

    public void ShowHabitatByType(HabitatType? habitatType)
    {
        for (int i = 0; i < _habitatObjects.Length; i++)
        {
            bool bActive = false;

            if (habitatType.HasValue)
            {
                // With three objects and a type whose int value is 1, only element 1 is active; a
                // value outside the array activates none.
                bActive = (i == (int)habitatType.Value);
            }

            _habitatObjects[i].SetActive(bActive);
        }
    }
}
