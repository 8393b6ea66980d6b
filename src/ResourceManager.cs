/*
 * Supplies visual objects, sprites and sounds for archetypes and other game items, all built
 * through ObjectFactory. Object getters return a live object that the caller later hands back
 * through the matching release method. Sprite getters instead build a temporary visual, read the
 * sprite from a SpriteRenderer or UI Image on the root or on a named child, and destroy the
 * temporary object. They return that sprite, or null when the expected child or component is
 * absent. The audio helpers play clips through the shared AudioManager on the sound effects
 * channel.
 */
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;
using UnityEngine.UI;
public static class ResourceManager
{
    /// <summary>
    /// Type tests run in order and the first match decides. Placeable and building element
    /// archetypes share the building factory, and any other type yields null.
    /// </summary>
    public static GameObject GetVisualObject(Archetype archetype)
    {
        if (archetype is AnimalArchetype)
        {
            return ObjectFactory.CreateVisualAnimal(archetype as AnimalArchetype);
        }
        else
            if (archetype is PlaceableArchetype)
            {
                return ObjectFactory.CreateVisualBuilding(archetype);
            }
            else
                if (archetype is BuildingElementArchetype)
                {
                    return ObjectFactory.CreateVisualBuilding(archetype);
                }

        return null;
    }

    /// <summary>
    /// Counterpart of GetVisualObject. Animals and placeables go to their own destroy calls; for
    /// any other archetype nothing is destroyed here.
    /// </summary>
    public static void ReleaseVisualObject(GameObject obj, Archetype archetype)
    {
        if (archetype is AnimalArchetype)
        {
            ObjectFactory.DestroyVisualAnimal(obj);
        }
        else
            if (archetype is PlaceableArchetype)
            {
                ObjectFactory.DestroyVisualBuilding(obj);
            }
    }

    /// <summary>
    /// Wonders are built per level, so one archetype can give a different object for each level;
    /// release them with ReleaseVisualWonderObject.
    /// </summary>
    public static GameObject GetVisualWonderObject(Archetype wonderArchetype, int level)
    {
        return ObjectFactory.CreateVisualWonder(wonderArchetype, level);
    }

    public static void ReleaseVisualWonderObject(GameObject obj)
    {
        ObjectFactory.DestroyVisualWonder(obj);
    }

    /// <summary>
    /// Dispatches on the archetype type in this order, and the first match wins. Each branch
    /// delegates to a dedicated sprite getter, and an unmatched type returns null.
    /// </summary>
    public static Sprite GetSprite(Archetype archetype)
    {
        Sprite sprite = null;
        if (archetype is AnimalArchetype)
        {
            sprite = GetAnimalSprite(archetype as AnimalArchetype);
        }
        else
            if (archetype is PlaceableArchetype)
            {
                sprite = GetBuildingSprite(archetype);
            }
            else
                if (archetype is CropsArchetype)
                {
                    sprite = GetCropSprite(archetype as CropsArchetype);
                }
                else
                    if (archetype is BuildingElementArchetype)
                    {
                        sprite = GetBuldingElementSprite(archetype);
                    }
                    else
                        if (archetype is Game.Docs.Shared.Archetypes.Missions.MissionArchetype)
                        {
                            sprite = GetAchievementSprite(archetype);
                        }
						else if(archetype is Game.Docs.Shared.Archetypes.Missions.RescueMissionArchetype)
						{
							sprite = GetRescueMissionSprite (archetype);
						}


        return sprite;
    }

    public static Sprite GetAnimalSprite(AnimalArchetype archetype)
    {
        Sprite sprite = null;

        // The animal visual is built only to read its sprite and is destroyed right after. The
        // sprite comes from the UI Image on the child named Image_Animal; FindChild with a plain
        // name looks only at direct children.
        GameObject animalBase = ObjectFactory.CreateVisualAnimal(archetype);
        Transform animalSprite = animalBase.transform.FindChild("Image_Animal");
        if (animalSprite != null)
        {
            Image image = animalSprite.GetComponent<Image>();
            sprite = image.sprite;
        }

        ObjectFactory.DestroyVisualAnimal(animalBase);
        return sprite;
    }

    public static Sprite GetBuildingSprite(Archetype archetype)
    {
        Sprite sprite = null;

        GameObject building = ObjectFactory.CreateVisualBuilding(archetype);
        // Looks first for a direct Sprite_Building child. Only when that exists does it also check
        // the first child's Sprite_Building, and that renderer, if present, replaces the first
        // result. Because a matching child was already found, GetChild(0) always has a child to
        // return.
        Transform buildingSprite = building.transform.FindChild("Sprite_Building");
        if (buildingSprite != null)
        {
            SpriteRenderer spriteRenderer = buildingSprite.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                sprite = spriteRenderer.sprite;
            }
            Transform buildingSprite2 = building.transform.GetChild(0).FindChild("Sprite_Building");
            if (buildingSprite2 != null)
            {
                spriteRenderer = buildingSprite2.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    sprite = spriteRenderer.sprite;
                }
            }
        }

        ObjectFactory.DestroyVisualBuilding(building);
        return sprite;
    }

    public static Sprite GetBuldingElementSprite(Archetype archetype)
    {
        Sprite sprite = null;

        // Same lookup as GetBuildingSprite, but through the building element factory and without
        // the nested second check.
        GameObject building = ObjectFactory.CreateVisualBuildingElement(archetype);
        Transform buildingSprite = building.transform.FindChild("Sprite_Building");
        if (buildingSprite != null)
        {
            SpriteRenderer spriteRenderer = buildingSprite.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                sprite = spriteRenderer.sprite;
            }
        }

        ObjectFactory.DestroyVisualBuildingElement(building);
        return sprite;
    }

    public static Sprite GetAchievementSprite(Archetype archetype)
    {
        Sprite sprite = null;

        // Mission visuals also come from the building element factory; the sprite sits on a direct
        // child named Sprite.
        GameObject building = ObjectFactory.CreateVisualBuildingElement(archetype);
        Transform buildingSprite = building.transform.FindChild("Sprite");
        if (buildingSprite != null)
        {
            SpriteRenderer spriteRenderer = buildingSprite.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                sprite = spriteRenderer.sprite;
            }
        }

        ObjectFactory.DestroyVisualBuildingElement(building);
        return sprite;
    }

	public static Sprite GetRescueMissionSprite(Archetype archetype)
	{
		Sprite sprite = null;

		GameObject building = ObjectFactory.CreateVisualBuildingElement(archetype);
		// Rescue mission visuals carry their sprite on a UI Image at the root rather than on a
		// child.
		Image image = building.GetComponent<Image>();
		if (image != null)
		{
			sprite = image.sprite;
		}

		ObjectFactory.DestroyVisualBuildingElement(building);
		return sprite;
	}

    public static GameObject GetCurrencyObject(eCurrencyType type)
    {
        return ObjectFactory.CreateVisualCurrency(type);
    }

    public static Sprite GetCurrencySprite(eCurrencyType type)
    {
        Sprite spr = null;
        // Unlike the archetype getters, this one null-checks the factory result, and a null object
        // gives a null sprite. The root object is expected to carry a SpriteRenderer.
        GameObject obj = ObjectFactory.CreateVisualCurrency(type);

        if (obj != null)
        {
            spr = obj.GetComponent<SpriteRenderer>().sprite;
            ObjectFactory.DestroyVisualCurrency(obj);
        }

        return spr;
    }

    public static Sprite GetInvestigationSprite()
    {
        Sprite spr = null;
        GameObject obj = ObjectFactory.CreateVisualInvestigation();

        if (obj != null)
        {
            spr = obj.GetComponent<SpriteRenderer>().sprite;
            ObjectFactory.DestroyVisualCurrency(obj);
        }

        return spr;
    }

    public static Sprite GetCameraPhotoSprite()
    {
        Sprite spr = null;
        GameObject obj = ObjectFactory.CreateVisualCameraPhoto();

        if (obj != null)
        {
            spr = obj.GetComponent<SpriteRenderer>().sprite;
            ObjectFactory.DestroyVisualCameraPhoto(obj);
        }

        return spr;
    }

    public static Sprite GetCloudSprite()
    {
        Sprite spr = null;
        GameObject obj = ObjectFactory.CreateVisualCloud();

        if (obj != null)
        {
            spr = obj.GetComponent<SpriteRenderer>().sprite;
            ObjectFactory.DestroyVisualCloud(obj);
        }

        return spr;
    }

    public static Sprite GetBreedSprite()
    {
        Sprite spr = null;
        GameObject obj = ObjectFactory.CreateVisualBreed();

        if (obj != null)
        {
            spr = obj.GetComponent<SpriteRenderer>().sprite;
            ObjectFactory.DestroyVisualCloud(obj);
        }

        return spr;
    }

    public static Sprite GetMaxCurrencySprite()
    {
        Sprite spr = null;
        GameObject obj = ObjectFactory.CreateVisualMaxSprite();

        if (obj != null)
        {
            spr = obj.GetComponent<SpriteRenderer>().sprite;
            ObjectFactory.DestroyVisualMaxSprite(obj);
        }

        return spr;
    }

    public static Sprite GetCropSprite(CropsArchetype archetype)
    {
        Sprite sprite = null;

        GameObject visualCrop = ObjectFactory.CreateVisualCrop(archetype);
        // The crop sprite is read from the SpriteRenderer on the direct child Sprite_Crop; if that
        // child is missing, the result is null.
        Transform cropSprite = visualCrop.transform.FindChild("Sprite_Crop");
        if (cropSprite != null)
        {
            SpriteRenderer spriteRenderer = cropSprite.GetComponent<SpriteRenderer>();
            sprite = spriteRenderer.sprite;
        }

        ObjectFactory.DestroyVisualCrop(visualCrop);
        return sprite;
    }

    public static Sprite GetLanguageSprite(string language)
    {
        Sprite sprite = null;
        GameObject obj = ObjectFactory.CreateVisualLanguage(language);
        // The visual is built from the language string, and the sprite is read from a UI Image on
        // its root.
        Image image = obj.GetComponent<Image>();
        if (image != null)
        {
            sprite = image.sprite;
        }

        ObjectFactory.DestroyVisualLanguage(obj);
        return sprite;
    }

    public static Sprite GetIAPSprite(Game.Docs.Shared.IAPDocument.Package package)
    {
        Sprite sprite = null;

        GameObject iapBase = ObjectFactory.CreateVisualIAP(package);
        // The IAP package visual keeps its sprite on a direct child named Sprite.
        Transform iapSprite = iapBase.transform.FindChild("Sprite");
        if (iapSprite != null)
        {
            SpriteRenderer spriteRenderer = iapSprite.GetComponent<SpriteRenderer>();
            sprite = spriteRenderer.sprite;
        }

        ObjectFactory.DestroyVisualIAP(iapBase);
        return sprite;
    }

    public static void PlayAnimalAudio(AnimalArchetype animalArchetype)
    {
        if (animalArchetype == null)
        {
            return;
        }

        // The clip path is built from the archetype Id: an Id of Lion gives
        // Assets/Game/Audio/Animals/Lion.wav, played under the "main" key on the SOUNDFX channel.
        Framework.Audio.AudioManager.Instance.CreateAudioAndPlay("main", string.Format("Assets/Game/Audio/Animals/{0}.wav", animalArchetype.Id), Framework.Audio.AudioChannels.SOUNDFX, false, null);
    }

    public static void PlayLevelUpAnimalAudio(AnimalArchetype animalArchetype)
    {
        if (animalArchetype == null)
        {
            return;
        }

        // The archetype is used only for the null check; every animal plays the same level-up
        // clip.
        Framework.Audio.AudioManager.Instance.CreateAudioAndPlay("main", "Assets/Game/Audio/UI/Animal_Level_up.wav", Framework.Audio.AudioChannels.SOUNDFX, false, null);
    }
}
