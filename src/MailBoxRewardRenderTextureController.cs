/*
 * Follows the same flow as the level-up controller but leaves the parent's scale alone. Each call
 * hides the current animals and then, for each archetype, reuses the cached model from Animals or
 * creates and caches a new one. Shop mode is set on all of its idle animations, and the model is
 * anchored to the first child of the scroll slot whose index is the dictionary key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;

public class MailBoxRewardRenderTextureController : AnimalRenderTextureController
{
	[SerializeField]
	private float _bigVolume;
	[SerializeField]
	private Vector3 _bigAnimalScale = new Vector3(0.8f,0.8f,0.8f);
	[SerializeField]
	private Vector3 _normalAnimalScale = new Vector3(1.0f, 1.0f, 1.0f);

	public float BigVolume
	{
		set
		{
			_bigVolume = value;
		}
	}

	public Vector3 BigScale
	{
		set
		{
			_bigAnimalScale = value;
		}
	}

	public Vector3 NormalScale
	{
		set
		{
			_normalAnimalScale = value;
		}
	}

	/// <summary>
	/// Keys must be valid child indices of ScrollToAttach.content. A repeated archetype shares one
	/// model, which ends up anchored to the last of its slots.
	/// </summary>
	public void SetAnimalList(Dictionary<int, AnimalArchetype> animalArchetypes)
	{
		HiddenAnimals();
		int i = 0;
		foreach (KeyValuePair<int, AnimalArchetype> animalArchetype in animalArchetypes)
        {
            AnimalBehaviour animalBehaviour = null;
			// A cache hit only reactivates the model; a cache miss creates it, parents it under
			// ParentObjectToAttach and stores it so later calls reuse it.
			if (Animals.ContainsKey(animalArchetype.Value))
			{
				animalBehaviour = Animals[animalArchetype.Value];
				animalBehaviour.gameObject.SetActive(true);
			}
            else
			{
				animalBehaviour = ObjectFactory.CreateAnimal(animalArchetype.Value);
                        animalBehaviour.AddAnimal(null, animalArchetype.Value, 0, true);
				animalBehaviour.transform.SetParent(ParentObjectToAttach, false);
				animalBehaviour.SetForScreen();
				Animals.Add(animalArchetype.Value, animalBehaviour);
			}
			AnimIdle[] anim =animalBehaviour.gameObject.transform.GetComponentsInChildren<AnimIdle>();
			for (int j = 0; j< anim.Length; j++)
			{
				anim[j].SetShop(true);
			}
			// Aquatic animals are positioned from their mesh bounds: the x gap between the
			// animal's origin and each mesh's bounds centre, scaled by -100 and the local x scale,
			// becomes the UI x offset. For example, -0.1 at scale 1 gives +10. A fixed tilt
			// follows.
			if(animalBehaviour.GetAnimal(0).GetComponent<AnimIdle>().isAcuatic)
			{
				SkinnedMeshRenderer[] skinnedMeshes = animalBehaviour.GetAnimal(0).transform.GetComponentsInChildren<SkinnedMeshRenderer>();
			    if (skinnedMeshes != null)
		        {
			        for (int j2 = 0; j2 < skinnedMeshes.Length; j2++)
			        {
				        Vector3 off = animalBehaviour.GetAnimal(0).transform.position - skinnedMeshes[j2].bounds.center;
				        UIToWorld.SetReference(animalBehaviour.gameObject, ScrollToAttach.content.GetChild(animalArchetype.Key).GetChild(0) as RectTransform, RenderTextureCamera, new Vector2(off.x * -100F * animalBehaviour.transform.localScale.x, 0F));
			        }
			        animalBehaviour.transform.localEulerAngles = new Vector3(339.971F, 100.167F, 321.4136F);
		        }
			}
			else
			{
				// Every other animal sits at a constant offset of 30 downward from the slot
				// anchor.
				UIToWorld.SetReference(animalBehaviour.gameObject, ScrollToAttach.content.GetChild(animalArchetype.Key).GetChild(0) as RectTransform, RenderTextureCamera, new Vector2(0, -30F));
			}
			i++;
        }
	}
}
