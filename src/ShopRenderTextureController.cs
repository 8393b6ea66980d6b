/*
 * Shows a shop list of animals by placing 3D models behind the scroll items, where a
 * render-texture camera draws them. SetAnimalList reuses a cached model from Animals or creates
 * and caches a new one. It puts each model's AnimIdle components into shop mode and pins the model
 * through UIToWorld to the first child of the matching scroll item. Aquatic animals get a pixel
 * offset and a fixed rotation. The scroll content needs at least as many items as the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;


public class ShopRenderTextureController : AnimalRenderTextureController {

	[SerializeField] private float _bigVolume;

	[SerializeField] private Vector3 _bigAnimalScale = new Vector3(.8f, .8f, .8f);

	[SerializeField] private Vector3 _normalAnimalScale = new Vector3(1f, 1f, 1f);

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

    public void SetAnimalList( List<AnimalArchetype> animalArchetypes )
	{
		// Runs before the loop, which reactivates only the models in the new list.
		HiddenAnimals();
		Hidden = false;
        for (int i = 0; i < animalArchetypes.Count; i++)
        {
            var animalArchetype = animalArchetypes[i];
            animalArchetype.ToString();
            AnimalBehaviour holder = null;

            // Models are cached per archetype, so a repeat call reuses the instance instead of
            // creating another.
            if (Animals.ContainsKey(animalArchetype))
            {
                holder = Animals[animalArchetype];

				holder.gameObject.SetActive(true);
            }
            else
            {
                holder = ObjectFactory.CreateAnimal(animalArchetype);
                holder.AddAnimal(null, animalArchetype, 0, true, false);
                holder.transform.SetParent(ParentObjectToAttach, false);

                holder.SetForScreen();

                Animals.Add(animalArchetype, holder);
            }

            var auxAnimIdle = holder.gameObject.transform.GetComponentsInChildren<AnimIdle>();

            for (int j = 0; j < auxAnimIdle.Length; j++)
            {
                auxAnimIdle[j].SetShop(true);
            }

            // Only the holder's first animal decides the aquatic path, and that animal must carry
            // an AnimIdle component.
            if (holder.GetAnimal(0).GetComponent<AnimIdle>().isAcuatic == true)
            {
                var renderers = holder.GetAnimal(0).transform.GetComponentsInChildren<SkinnedMeshRenderer>();
                if( renderers != null)
                {
                    for( int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
                    {
                        // Pins the model to the i-th scroll item with a (-20, 55) pixel offset.
                        // This relies on the list order matching the order of the scroll items.
                        UIToWorld.SetReference(
                            holder.gameObject,
                            ScrollToAttach.content.GetChild(i).GetChild(0) as RectTransform,
                            RenderTextureCamera,
                            new Vector2(-20f, 55f));
                    }
                    holder.transform.localEulerAngles = new Vector3(339.971f,100.167f,321.4136f);
                }
            }
            else
            {
                UIToWorld.SetReference(
                    holder.gameObject,
                    ScrollToAttach.content.GetChild(i).GetChild(0) as RectTransform,
                    RenderTextureCamera,
                    Vector2.zero);
            }
        }
    }
}
