/*
 * Builds 3D animal models and places them over the entries of a scroll list, where a
 * render-texture camera draws them. SetAnimalList first destroys every model left from the
 * previous call. For each archetype it then creates a model through ObjectFactory and parents it
 * under ParentObjectToAttach. It files the model by archetype Id in _dictBehaviours, picks a skin
 * from the level of the instance at the same index, and pins the model to the first child of the
 * scroll content entry at that index. HiddenAnimals deactivates the stored models without
 * destroying them. animalInstances and the scroll content must each cover every index of
 * animalArchetypes.
 */
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;

public class InventoryRenderTextureController : AnimalRenderTextureController
{
    [SerializeField]
    private float _bigVolume;
    
    /// <summary>
    /// Holds every model SetAnimalList created, keyed by archetype Id, so the next call and
    /// HiddenAnimals can reach them. Archetypes sharing an Id share one list.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AnimalBehaviour>> _dictBehaviours = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AnimalBehaviour>>();

    [SerializeField]
    private Vector3 _bigAnimalScale = new Vector3(0.8f, 0.8f, 0.8f);

    [SerializeField]
    private Vector3 _normalAnimalScale = new Vector3(1f, 1f, 1f);

    public float BigVolume
    {
        set { _bigVolume = value; }
    }

    public Vector3 BigScale
    {
        set { _bigAnimalScale = value; }
    }

    public Vector3 NormalScale
    {
        set { _normalAnimalScale = value; }
    }

    /// <summary>
    /// The transform that SetAnimalList parents every model under.
    /// </summary>
    public Transform AnimalParent
    {
        get { return this.ParentObjectToAttach.transform; }
    }

    /// <summary>
    /// Sets the hidden flag and deactivates each stored model. The models stay in _dictBehaviours,
    /// so the next SetAnimalList still destroys them.
    /// </summary>
    public override void HiddenAnimals()
    {
        _hidden = true;
        foreach (var list in _dictBehaviours.Values)
        {
            foreach (var ab in list)
            {
                ab.gameObject.SetActive(false);
            }
        }
    }

    public void SetAnimalList(System.Collections.Generic.List<AnimalArchetype> animalArchetypes, System.Collections.Generic.List<ArchetypeInstance> animalInstances)
    {
        Hidden = false;

        // Destroys the previous models before the dictionary is cleared; clearing first would
        // leave them in the scene with nothing referring to them.
        foreach (var list in _dictBehaviours.Values)
        {
            foreach (var ab in list)
            {
                ObjectFactory.DestroyVisualAnimal(ab.gameObject);
            }
        }
        _dictBehaviours.Clear();

        for (int counter = 0; counter < animalArchetypes.Count; counter++)
        {
            var at = animalArchetypes[counter];
            AnimalBehaviour ab = null;

            at.ToString();
            ab = ObjectFactory.CreateAnimal(at);
            ab.AddAnimal(null,at,0,true,false);
            // Passing false keeps the model's local position, rotation and scale, so its placement
            // is relative to the attach parent rather than preserved in world space.
            ab.transform.SetParent(this.ParentObjectToAttach,false);
            ab.SetForScreen();

            System.Collections.Generic.List<AnimalBehaviour> list = new System.Collections.Generic.List<AnimalBehaviour>();
            // An Id already seen in this call appends to its existing list; a new Id gets a fresh
            // list.
            if (_dictBehaviours.TryGetValue(at.Id, out list))
            {
                list.Add(ab);
            }
            else
            {
                list = new System.Collections.Generic.List<AnimalBehaviour>();
                list.Add(ab);
                _dictBehaviours.Add(at.Id, list);
            }

            var animIdleList = ab.gameObject.transform.GetComponentsInChildren<AnimIdle>();
            for (int animIdleCounter = 0; animIdleCounter < animIdleList.Length; animIdleCounter++)
            {
                // The level picks the skin rarity: below 21 is Common, 21–25 Exotic, 26–30
                // Fantastic, 31 and above Legendary. For example, level 27 fails the checks for
                // below 21 and below 26 but passes below 31, giving Fantastic. The shiny flag
                // comes from the same instance, cast to AnimalInstance.
                if(animalInstances[counter].Level < 21)
                    animIdleList[animIdleCounter].SetAnimalSkin(AnimalInstance.Rarity.Common, (animalInstances[counter] as AnimalInstance).IsShiny());
                else if (animalInstances[counter].Level < 26)
                    animIdleList[animIdleCounter].SetAnimalSkin(AnimalInstance.Rarity.Exotic, (animalInstances[counter] as AnimalInstance).IsShiny());
                else if (animalInstances[counter].Level < 31)
                    animIdleList[animIdleCounter].SetAnimalSkin(AnimalInstance.Rarity.Fantastic, (animalInstances[counter] as AnimalInstance).IsShiny());
                else
                    animIdleList[animIdleCounter].SetAnimalSkin(AnimalInstance.Rarity.Legendary, (animalInstances[counter] as AnimalInstance).IsShiny());

                animIdleList[animIdleCounter].SetShop(true);
            }

            // Only the first animal of the model decides the branch. Aquatic models are pinned
            // with a (-20, 55) offset and given a fixed rotation; all others are pinned with zero
            // offset.
            if (ab.GetAnimal(0).GetComponent<AnimIdle>().isAcuatic)
            {
                SkinnedMeshRenderer[] skins = ab.GetAnimal(0).transform.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skins != null)
                {
                    for (int i = 0; i < skins.Length; i++)
                    {
                        UIToWorld.SetReference(ab.gameObject, this.ScrollToAttach.content.GetChild(counter).GetChild(0) as RectTransform, this.RenderTextureCamera, new Vector2(-20f, 55f));
                    }
                    ab.transform.localEulerAngles = new Vector3(339.971f, 100.167f, 321.4136f);
                }
            }
            else
            {
                // The scroll entry is chosen by the same index as the archetype, so the list order
                // must match the scroll content order.
                UIToWorld.SetReference(ab.gameObject, this.ScrollToAttach.content.GetChild(counter).GetChild(0) as RectTransform, this.RenderTextureCamera, Vector2.zero);
            }
        }
    }
    
}
