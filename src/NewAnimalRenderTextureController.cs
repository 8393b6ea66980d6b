/*
 * Shows a single animal model on a new-animal screen. SetAnimal destroys any previous model, reads
 * the animal's habitat from the "ArchetypeDB" document and creates the model. It parents the model
 * under the aquatic or non-aquatic transform and adjusts the pose of aquatic animals. The instance
 * overload also applies the instance's rarity, and GetAnimal returns the stored behaviour.
 */
using UnityEngine;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;

public class NewAnimalRenderTextureController : MonoBehaviour
{
    [SerializeField]
    private Transform _acuaticAnimalParent;
    [SerializeField]
    private Transform _nonAcuaticAnimalParent;

    private AnimalBehaviour _animalBehaviour;

    public void SetAnimal(AnimalInstance animalInstance)
    {
        // The rarity check comes after the model is built because it runs on the new
        // _animalBehaviour; the instance's archetype must be an AnimalArchetype.
        SetAnimal(animalInstance.Archetype as AnimalArchetype);
        _animalBehaviour.CheckAnimalRarity(animalInstance, 0);
    }

    public void SetAnimal(AnimalArchetype animalArchetype)
    {
        ClearAnimal();

        ArchetypeDatabase archetypeDb = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
        // The animal's HabitatID must be a key in the database's habitats.
        HabitatArchetype habitat = archetypeDb.Habitats[animalArchetype.HabitatID];

        _animalBehaviour = ObjectFactory.CreateAnimal(animalArchetype);
        _animalBehaviour.AddAnimal(null,animalArchetype, 0, true);
        _animalBehaviour.transform.SetParent(habitat.HabitatType == HabitatType.Aquatic ? _acuaticAnimalParent : _nonAcuaticAnimalParent, false);
        _animalBehaviour.SetForNewAnimalScreen();

        if (habitat.HabitatType == HabitatType.Aquatic)
        {
            // Aquatic models whose names contain "Whalemell" or "Dolion" get no rotation and are
            // lowered by 1.2. Other aquatic models are turned 300 degrees on z, and non-aquatic
            // ones keep the pose set by SetForNewAnimalScreen.
            if(_animalBehaviour.name.Contains("Whalemell") || _animalBehaviour.name.Contains("Dolion"))
            {
                _animalBehaviour.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                _animalBehaviour.transform.localPosition = new Vector3(0.0f, -1.2f, 0.0f);

          }
            else
            {
                _animalBehaviour.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 300.0f);
            }
        } 
    }

    public AnimalBehaviour GetAnimal()
    {
        return _animalBehaviour;
    }

    public void ClearAnimal()
    {
        if (_animalBehaviour != null)
        {
            ObjectFactory.DestroyVisualAnimal(_animalBehaviour.gameObject);   
        }     
    }
}
