/*
 * Shows a list of animal archetypes in a render texture. It reuses animal objects cached in the
 * base class's Animals dictionary or creates and caches new ones. Each animal gets shop animations
 * and is tied to the matching item in the scroll list so it appears over that UI slot. Aquatic and
 * non-aquatic animals get different anchor offsets, positions and rotations.
 */
using System.Collections.Generic;
using UnityEngine;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;

public class CrossingRenderTextureController : AnimalRenderTextureController {

    [SerializeField] private float _bigVolume;
    public float BigVolume { set { _bigVolume = value; } }

    [SerializeField] private Vector3 _bigAnimalScale = new Vector3(0.8f, 0.8f, 0.8f);
    public Vector3 BigScale { set { _bigAnimalScale = value; } }
    
    [SerializeField] private Vector3 _normalAnimalScale = new Vector3(1, 1, 1);
    public Vector3 NormalScale { set { _normalAnimalScale = value; } }

    public void SetAnimalList(List<AnimalArchetype> animalArchetypes)
    {
        // All animals are hidden first, so archetypes missing from the new list stay hidden while
        // listed ones are re-enabled or created.
        HiddenAnimals();
        Hidden = false;

        for (int i = 0; i < animalArchetypes.Count; i++)
        {
            AnimalArchetype animalArchetype = animalArchetypes[i];

			animalArchetype.ToString ();
            AnimalBehaviour animalBehaviour = null;
            // Animals are cached per archetype, so an archetype appearing twice in the list reuses
            // one object.
            if (Animals.ContainsKey(animalArchetype)){
                animalBehaviour = Animals[animalArchetype];
                animalBehaviour.gameObject.SetActive(true);
            }
            else{
                animalBehaviour = ObjectFactory.CreateAnimal(animalArchetype);
                animalBehaviour.AddAnimal(null, animalArchetype, 0, true,false);
                animalBehaviour.transform.SetParent(ParentObjectToAttach, false);
                animalBehaviour.SetForScreen();
                Animals.Add(animalArchetype, animalBehaviour);
            }

            // Animation set shop
            var anims = animalBehaviour.gameObject.transform.GetComponentsInChildren<AnimIdle>();
            for (int a = 0; a < anims.Length; ++a)
            {
                anims[a].SetShop(true);
            }

            // Reads the AnimIdle on the first animal, which must have one, to choose the aquatic
            // layout.
            if (animalBehaviour.GetAnimal(0).GetComponent<AnimIdle>().isAcuatic)
            {
                SkinnedMeshRenderer[] skinnedMeshRenderers = animalBehaviour.GetAnimal(0).transform.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skinnedMeshRenderers != null)
                {
                    for (int j = 0; j < skinnedMeshRenderers.Length; j++)
                    {
                        Vector3 delta = animalBehaviour.GetAnimal(0).transform.position - skinnedMeshRenderers[j].bounds.center;
                        // List index i selects the scroll content child, so list order must match
                        // the scroll items; that child's first child is the anchor, offset by 20
                        // here.
                        UIToWorld.SetReference(animalBehaviour.gameObject, ScrollToAttach.content.GetChild(i).GetChild(0) as RectTransform, this.RenderTextureCamera, new Vector2(0, 20));
                    }

                    animalBehaviour.GetAnimal(0).transform.localPosition = new Vector3(0, 0.35f, 0.5f);
                    animalBehaviour.transform.localEulerAngles = new Vector3(339.971f, 100.167f, 321.4136f);

                    // This model, matched by object name, gets its own local position.
                    if (animalBehaviour.name.Contains("Orcwhal"))
                    {
                        animalBehaviour.GetAnimal(0).transform.localPosition = new Vector3(-0.12f, 1.41f, 0.5f);
                    }
                }
            }
            else
            {
                // Non-aquatic animals are anchored with an offset of 30 instead of 20 and raised
                // 0.35 with no depth offset.
                UIToWorld.SetReference (animalBehaviour.gameObject, ScrollToAttach.content.GetChild (i).GetChild (0) as RectTransform, this.RenderTextureCamera, new Vector2 (0, 30));
                animalBehaviour.GetAnimal (0).transform.localPosition = new Vector3 (0, 0.35f, 0);
            }
        }
    }
}
