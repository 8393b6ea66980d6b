/*
 * Builds and tears down the game's scene objects: placeable buildings with behaviour, collider and
 * input components, and visual prefabs for buildings, wonders, building elements, animals, crops,
 * currencies, events, languages and purchase packages. Visuals come from the GameObjectManager
 * singleton's Instantiate, which takes the screen controller's GameObject, a bundle name, an asset
 * path and a boolean. When that call returns null, several of the methods retry with a Default
 * prefab. Each visual Destroy method hands the object back through Release. Buildings from
 * CreateBuilding are reported to the screen controller when created, and DestroyBuilding reports
 * them before destroying them.
 */
using Framework.Containers;
using Framework.Strings;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Screens;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ObjectFactory
{
	private static Dictionary<string, int> poolNumbers;

	/// <summary>
	/// Creates an empty GameObject named after the archetype Id, on the Building layer, under the
	/// board's parent at the local origin and turned 45° about Y. It picks a behaviour component
	/// from the archetype's runtime type and, for BuildingArchetype, from its Id. It then adds a
	/// BoxCollider and BuildingInputBehaviour and notifies the controller. No visual prefab is
	/// attached here.
	/// </summary>
	public static PlaceableBehaviour CreateBuilding(PlaceableArchetype placeableArchetype)
	{
		GameObject building = new GameObject();
		building.name = placeableArchetype.Id;
		building.layer = LayerMask.NameToLayer("Building");
		// With worldPositionStays set to false, the position and rotation set next are local to
		// the board's parent.
		building.transform.SetParent(Singleton<BoardBehaviour>.Instance.transform.parent, false);
		building.transform.localPosition = Vector3.zero;
		building.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);

		// Add the correct component depending on its type
		PlaceableBehaviour buildingBehaviour;
		if (placeableArchetype is BuildingArchetype)
		{
			// Only BuildingArchetype instances are matched by Id, and the comparison is exact and
			// case-sensitive.
			switch (placeableArchetype.Id)
			{
				case "Hothouse":
					buildingBehaviour = building.AddComponent<HothouseBehaviour>();
					break;
				case "InvestigationCenter":
					buildingBehaviour = building.AddComponent<InvestigationCenterBehaviour>();
					break;
				case "BreedingCenter":
					buildingBehaviour = building.AddComponent<BreedingCenterBehaviour>();
					break;
				case "AdministrativeCenter":
					buildingBehaviour = building.AddComponent<AdministrativeCenterBehaviour>();
					break;
				case "GeneticReserve":
					buildingBehaviour = building.AddComponent<GeneticReserveBehaviour>();
					break;
				case "RescueTeam":
					buildingBehaviour = building.AddComponent<RescueTeamBehaviour>();
					break;
				case "Headquarters":
					buildingBehaviour = building.AddComponent<HeadquartersBehaviour>();
					break;
				case "WonderBuilding":
					buildingBehaviour = building.AddComponent<WonderBehaviour>();
					break;
				// "Gate" gets the same ShopBehaviour as service placeables even if its
				// PlaceableType is not Services.
				case "Gate":
					buildingBehaviour = building.AddComponent<ShopBehaviour>();
					break;
				default:
					// Any BuildingArchetype Id not listed above becomes a ShopBehaviour when its
					// type is Services, and a plain PlaceableBehaviour otherwise.
					if (placeableArchetype.PlaceableType == ePlaceableType.Services)
					{
						buildingBehaviour = building.AddComponent<ShopBehaviour>();
					}
					else
					{
						buildingBehaviour = building.AddComponent<PlaceableBehaviour>();
					}

					break;
			}
		}
		else if (placeableArchetype is HabitatArchetype)
		{
			buildingBehaviour = building.AddComponent<HabitatBehaviour>();
		}
		else if (placeableArchetype is DecorationArchetype)
		{
			buildingBehaviour = building.AddComponent<DecorationBehaviour>();
		}
		else
		{
			// Any other archetype subclass falls back to the base PlaceableBehaviour.
			buildingBehaviour = building.AddComponent<PlaceableBehaviour>();
		}

		// Add Collider
		BoxCollider collider = building.AddComponent<BoxCollider>();
		// The footprint is shrunk to 90% on X and Z and made 0.1 tall. For example, a Width 2,
		// Height 3 archetype gives a collider of 1.8 × 0.1 × 2.7.
		collider.size = new Vector3(placeableArchetype.Width * 0.9f, 0.1f, placeableArchetype.Height * 0.9f);

		// Add input behaviour
		building.AddComponent<BuildingInputBehaviour>();

		//Notify that the object has been instantiated
		ScreenControllerMap.Controller.OnGameObjectCreated(building);

		return buildingBehaviour;
	}

	/// <summary>
	/// Uses DestroyObject rather than Release because CreateBuilding made the object with new
	/// GameObject, not through GameObjectManager. The release is reported before the object is
	/// destroyed.
	/// </summary>
	public static void DestroyBuilding(PlaceableBehaviour building)
	{
		ScreenControllerMap.Controller.OnGameObjectReleased(building.gameObject);
		Object.DestroyObject(building.gameObject);
	}

	public static GameObject CreateVisualBuilding(Archetype buildingArchetype)
	{
		// True only when the archetype Id is exactly "WonderBuilding".
		bool bShouldNoPool = CheckForceNoPoolingArchetype(buildingArchetype);

		GameObject visualBuilding = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, buildingArchetype.BundleName, buildingArchetype.AssetName, bShouldNoPool);

		// If the asset cannot be instantiated, the habitat Default placeholder is used, with the
		// flag forced to false.
		if (visualBuilding == null)
		{
			visualBuilding = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, buildingArchetype.BundleName, "Assets/Game/Prefabs/Habitats/Default.prefab", false);

			// Resize Placeholder depending on the building size
			if (buildingArchetype is PlaceableArchetype)
			{
				// If there is no "Sprite_Building" child or it has no SpriteRenderer, the
				// placeholder keeps its prefab scale.
				Transform sprite = visualBuilding.transform.FindChild("Sprite_Building");

				if (sprite != null)
				{
					SpriteRenderer spriteRenderer = sprite.GetComponent<SpriteRenderer>();

					if (spriteRenderer != null)
					{
						PlaceableArchetype placeableArchetype = buildingArchetype as PlaceableArchetype;

						// Treats every 128 px of sprite width as one cell, rounded to the nearest
						// integer. For example, a 256 px sprite counts as 2 cells; with an
						// archetype Width of 4 the uniform scale becomes 4 / 2 = 2.
						float dimensionsSprite = Mathf.RoundToInt(spriteRenderer.sprite.textureRect.width / 128f);
						float scale = placeableArchetype.Width / dimensionsSprite;
						visualBuilding.transform.localScale = new Vector3(scale, scale, scale);
					}
				}
			}
		}

		return visualBuilding;
	}

	public static void DestroyVisualBuilding(GameObject visualBuilding)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualBuilding);
		}
	}

	/// <summary>
	/// Chooses a per-level prefab by rewriting the asset name. Level 0 keeps it unchanged; level n
	/// replaces ".prefab" with "_n.prefab", so "Wonder.prefab" at level 2 becomes
	/// "Wonder_2.prefab". Replace rewrites every occurrence of ".prefab" in the name.
	/// </summary>
	public static GameObject CreateVisualWonder(Archetype wonderArchetype, int level)
	{
		string bundleName = wonderArchetype.BundleName;
		string levelString = level == 0 ? ".prefab" : "_" + level + ".prefab";
		string assetName = wonderArchetype.AssetName.Replace(".prefab", levelString);

		// Passes true, the same flag CreateVisualBuilding computes for the "WonderBuilding" Id.
		GameObject visualBuilding = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, bundleName, assetName, true);

		if (visualBuilding == null)
		{
			// Unlike CreateVisualBuilding, the placeholder fallback here is not rescaled.
			visualBuilding = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, bundleName, "Assets/Game/Prefabs/Habitats/Default.prefab", false);
		}

		return visualBuilding;
	}

	public static void DestroyVisualWonder(GameObject visualWonder)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualWonder);
		}
	}

	/// <summary>
	/// Falls back to the building-element Default prefab when the archetype's asset cannot be
	/// instantiated.
	/// </summary>
	public static GameObject CreateVisualBuildingElement(Archetype archetype)
	{
		GameObject visualBuildingElement = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, archetype.BundleName, archetype.AssetName, false);

		if (visualBuildingElement == null)
		{
			visualBuildingElement = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, archetype.BundleName, "Assets/Game/Prefabs/BuildingElements/Default.prefab", false);
		}

		return visualBuildingElement;
	}

	public static void DestroyVisualBuildingElement(GameObject visualBuildingElement)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualBuildingElement);
		}
	}

	/// <summary>
	/// Returns the AnimalBehaviour found on the instantiated prefab or on the animal Default
	/// prefab. Unity's GetComponent returns null if the prefab has none. The animal is neither
	/// named nor parented here.
	/// </summary>
	public static AnimalBehaviour CreateAnimal(AnimalArchetype animalArchetype)
	{
		GameObject animal = CreateVisualAnimal(animalArchetype);

		AnimalBehaviour animalBehaviour = animal.GetComponent<AnimalBehaviour>();

		return animalBehaviour;
	}

	public static GameObject CreateVisualAnimal(AnimalArchetype animalArchetype)
	{
		GameObject visualAnimal = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, animalArchetype.BundleName, animalArchetype.AssetName, false);

		if (visualAnimal == null)
		{
			visualAnimal = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, animalArchetype.BundleName, "Assets/Game/Prefabs/Animals/Default.prefab", false);
		}

		return visualAnimal;
	}

	public static void DestroyVisualAnimal(GameObject visualAnimal)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualAnimal);
		}
	}

	/// <summary>
	/// Places a currency prefab under the board's parent, tilted 30° about X, and fills in its
	/// CollectibleBehaviour. For most currency types it also attaches a floating amount message.
	/// Both MoveUITo3D and CollectibleBehaviour must already be on the currency prefab, because
	/// GetComponent results are used without null checks.
	/// </summary>
	public static CollectibleBehaviour CreateCollectible(int value, eCurrencyType type)
	{
		GameObject collectible = CreateVisualCurrency(type);
		// The name joins the enum name and the value, so coins worth 50 become "coins50".
		collectible.name = type.ToString() + value;
		collectible.layer = LayerMask.NameToLayer("Building");
		collectible.transform.SetParent(Singleton<BoardBehaviour>.Instance.transform.parent, false);
		collectible.transform.localPosition = Vector3.zero;
		collectible.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);

		collectible.GetComponent<MoveUITo3D>().SetReference(type, Vector2.zero);

		CollectibleBehaviour collectibleBehaviour = collectible.GetComponent<CollectibleBehaviour>();

		collectibleBehaviour.Type = type;
		collectibleBehaviour.Value = value;

		// Experience and satisfaction get no floating message. Every other type gets a
		// CurrencyWorldMsg instance, made the first child of the collectible.
		if (type != eCurrencyType.experience && type != eCurrencyType.satisfaction)
		{
			GameObject currencyMessage = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", "Assets/Game/Prefabs/Main/CurrencyData/CurrencyWorldMsg.prefab", true);
			currencyMessage.transform.SetParent(collectible.transform, false);
			currencyMessage.transform.SetAsFirstSibling();
			currencyMessage.transform.localPosition = Vector3.zero;

			// Configurate
			GameObject currency = currencyMessage.transform.GetChild(0).gameObject;

			// Types not listed here leave the icons as the prefab set them.
			switch (type)
			{
				// Coins
				case eCurrencyType.coins:
					currency.transform.GetChild(0).gameObject.SetActive(true);
					currency.transform.GetChild(1).gameObject.SetActive(false);
					currency.transform.GetChild(2).gameObject.SetActive(false);
					break;
				// Premium Coins
				case eCurrencyType.premiumCoins:
					currency.transform.GetChild(0).gameObject.SetActive(false);
					currency.transform.GetChild(1).gameObject.SetActive(true);
					currency.transform.GetChild(2).gameObject.SetActive(false);
					break;
				//Crops
				case eCurrencyType.food:
					currency.transform.GetChild(0).gameObject.SetActive(false);
					currency.transform.GetChild(1).gameObject.SetActive(false);
					currency.transform.GetChild(2).gameObject.SetActive(true);
					break;
			}

			Text text = currency.GetComponent<Text>();

			// Only strictly positive values get a "+" prefix and the "Add" trigger. Zero and
			// negative values take the other branch and use "Minus".
			if (value > 0)
			{
				text.text = "+" + StringEx.GetCurrencyFormat(value, 'M');
				currency.GetComponent<Animator>().SetTrigger("Add");
			}
			else
			{
				text.text = StringEx.GetCurrencyFormat(value, 'M');
				currency.GetComponent<Animator>().SetTrigger("Minus");
			}
		}


		return collectibleBehaviour;
	}

	/// <summary>
	/// Sets up the collectible the same way as CreateCollectible, but uses the camera prefab and
	/// never attaches a floating message.
	/// </summary>
	public static CollectibleBehaviour CreateCollectibleCamera(int value, eCurrencyType type)
	{
		GameObject collectible = CreateVisualCameraPhoto();
		collectible.name = type.ToString() + value;
		collectible.layer = LayerMask.NameToLayer("Building");
		collectible.transform.SetParent(Singleton<BoardBehaviour>.Instance.transform.parent, false);
		collectible.transform.localPosition = Vector3.zero;
		collectible.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);

		collectible.GetComponent<MoveUITo3D>().SetReference(type, Vector2.zero);

		CollectibleBehaviour collectibleBehaviour = collectible.GetComponent<CollectibleBehaviour>();

		collectibleBehaviour.Type = type;
		collectibleBehaviour.Value = value;

		return collectibleBehaviour;
	}

	/// <summary>
	/// The prefab file name is the enum member's name, and there is no fallback, so a missing
	/// prefab gives whatever Instantiate returns.
	/// </summary>
	public static GameObject CreateVisualEventElement(MissionArchetype.eEventType _evType)
	{
		string assetPath = "Assets/Game/Prefabs/Main/Events/" + _evType.ToString() + ".prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	/// <summary>
	/// The currency enum name is the prefab file name, so eCurrencyType.coins loads "coins.prefab".
	/// No default prefab is tried.
	/// </summary>
	public static GameObject CreateVisualCurrency(eCurrencyType currencyType)
	{
		string assetPath = "Assets/Game/Prefabs/Main/CurrencyData/" + currencyType.ToString() + ".prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	/// <summary>
	/// Fixed-path visuals from the "main" bundle, with no fallback when loading fails.
	/// </summary>
	public static GameObject CreateVisualInvestigation()
	{
		string assetPath = "Assets/Game/Prefabs/Main/CurrencyData/investigation.prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	public static GameObject CreateVisualCloud()
	{
		string assetPath = "Assets/Game/Prefabs/Main/CurrencyData/cloud.prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	public static GameObject CreateVisualBreed()
	{
		string assetPath = "Assets/Game/Prefabs/Main/CurrencyData/breed.prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	public static GameObject CreateVisualMaxSprite()
	{
		string assetPath = "Assets/Game/Prefabs/Main/CurrencyData/maxSprite.prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	public static GameObject CreateVisualCameraPhoto()
	{
		string assetPath = "Assets/Game/Prefabs/Main/CurrencyData/camera.prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
	}

	public static void DestroyVisualCameraPhoto(GameObject visualCameraPhoto)
	{
		// When no GameObjectManager instance exists, the object is not released at all.
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualCameraPhoto);
		}
	}

	public static void DestroyVisualCurrency(GameObject visualCurrency)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualCurrency);
		}
	}

	public static void DestroyVisualCloud(GameObject visualCloud)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualCloud);
		}
	}

	public static void DestroyVisualMaxSprite(GameObject visualMaxSprite)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualMaxSprite);
		}
	}

	/// <summary>
	/// Falls back to the crops Default prefab when the archetype's asset cannot be instantiated.
	/// </summary>
	public static GameObject CreateVisualCrop(CropsArchetype archetype)
	{
		GameObject visualCrop = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, archetype.BundleName, archetype.AssetName, false);

		if (visualCrop == null)
		{
			visualCrop = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, archetype.BundleName, "Assets/Game/Prefabs/Main/CropsData/Default.prefab", false);
		}

		return visualCrop;
	}

	public static void DestroyVisualCrop(GameObject visualCrop)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualCrop);
		}
	}

	/// <summary>
	/// The language name is the prefab file name. "Portuguese" alone is loaded from the "v_2_0_1"
	/// bundle and all others from "main". A failed load retries with Default from "main".
	/// </summary>
	public static GameObject CreateVisualLanguage(string language)
	{
		string assetPath = "Assets/Game/Prefabs/Main/LanguageData/" + language + ".prefab";
		GameObject visualLanguage;

		if (language == "Portuguese")
		{
			visualLanguage = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "v_2_0_1", assetPath, false);
		}
		else
		{
			visualLanguage = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
		}

		if (visualLanguage == null)
		{
			assetPath = "Assets/Game/Prefabs/Main/LanguageData/Default.prefab";
			visualLanguage = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", assetPath, false);
		}

		return visualLanguage;
	}

	public static void DestroyVisualLanguage(GameObject visualLanguage)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualLanguage);
		}
	}

	/// <summary>
	/// Loads the prefab named after the package ID from the "iap" bundle, with no fallback.
	/// </summary>
	public static GameObject CreateVisualIAP(IAPDocument.Package package)
	{
		string assetPath = "Assets/Game/Prefabs/IAP/" + package.ID + ".prefab";
		return Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "iap", assetPath, false);
	}

	public static void DestroyVisualIAP(GameObject visualIAP)
	{
		if (Singleton<GameObjectManager>.Instance != null)
		{
			Singleton<GameObjectManager>.Instance.Release(visualIAP);
		}
	}

	/// <summary>
	/// Ordinal, case-sensitive match, so only the exact Id "WonderBuilding" yields true.
	/// </summary>
	private static bool CheckForceNoPoolingArchetype(Archetype archetype)
	{
		if (string.Equals(archetype.Id, "WonderBuilding")) return true;

		return false;
	}
}
