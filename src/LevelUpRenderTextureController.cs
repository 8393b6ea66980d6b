/*
 * Places a set of animal models, rendered through a render texture, over the slots of a scroll
 * list. Each call hides the current animals and then, for each archetype, reuses its cached
 * AnimalBehaviour from Animals or creates, parents and caches a new one. The idle animations are
 * put into shop mode, and each model is anchored by UIToWorld to the first child of the scroll
 * slot at the dictionary key, with an offset that depends on whether the animal is aquatic. The
 * cache lives in the base class and persists across calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;

public class LevelUpRenderTextureController : AnimalRenderTextureController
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
	/// Each key is a child index of ScrollToAttach.content, so every key must name an existing
	/// slot. If the same archetype appears under two keys, it shares one object, which is anchored
	/// again for the later slot.
	/// </summary>
	public void SetAnimalList(Dictionary<int, AnimalArchetype> animalArchetypes)
	{
		HiddenAnimals();
		int i = 0;
		foreach (KeyValuePair<int, AnimalArchetype> animalArchetype in animalArchetypes)
        {
            AnimalBehaviour animalBehaviour = null;
			// A cached animal is switched back on instead of being created again.
			if (Animals.ContainsKey(animalArchetype.Value))
			{
				animalBehaviour = Animals[animalArchetype.Value];
				animalBehaviour.gameObject.SetActive(true);
			}
            else
			{
				animalBehaviour = ObjectFactory.CreateAnimal(animalArchetype.Value);
				animalBehaviour.AddAnimal(null,animalArchetype.Value, 0, true);
				animalBehaviour.transform.SetParent(ParentObjectToAttach, false);
				animalBehaviour.SetForScreen();
				Animals.Add(animalArchetype.Value, animalBehaviour);
			}
			AnimIdle[] anim =animalBehaviour.gameObject.transform.GetComponentsInChildren<AnimIdle>();
			// The animal's parent transform, not the animal itself, is set to a fixed 0.8 scale on
			// every pass.
			animalBehaviour.transform.parent.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			for (int j = 0; j< anim.Length; j++)
			{
				anim[j].SetShop(true);
			}
			// For an aquatic animal, the x distance from its origin to each mesh's bounds centre,
			// times -100 and the animal's x scale, becomes the horizontal UI offset. For example,
			// 0.2 at scale 1 gives -20. A fixed rotation is then applied.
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
				// Non-aquatic animals use a fixed offset of 30 downward.
				UIToWorld.SetReference(animalBehaviour.gameObject, ScrollToAttach.content.GetChild(animalArchetype.Key).GetChild(0) as RectTransform, RenderTextureCamera, new Vector2(0, -30F));
			}
			i++;
        }
	}
}
