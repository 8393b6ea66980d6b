/*
 * Fills the info panel for an archetype with its localized name, a description whose placeholders
 * come from archetype fields, the habitat type for animals, and the hourly production. Each
 * section checks its own UI reference and hides itself when the archetype type does not apply.
 * Archetype data comes from the ArchetypeDB and ZooDB documents.
 */
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;
using UnityEngine.UI;

public class ItemInfoView : MonoBehaviour
{
	[SerializeField]
	private Text _nameText;
	[SerializeField]
	private Text _descriptionText;
	[SerializeField]
	private Text _sizeText;
	[SerializeField]
	private GameObject _habitatObject;
	[SerializeField]
	private Text _habitatText;
	[SerializeField]
	private GameObject _productionObject;
	[SerializeField]
	private GameObject _productionCoinIcon;
	[SerializeField]
	private GameObject _productionTicketIcon;
	[SerializeField]
	private Text _productionText;
	[SerializeField]
	private GameObject[] _habitatObjects = new GameObject[0];

	public void SetupView(Archetype archetype)
	{
		// A null archetype leaves every field as it was.
		if (archetype != null)
		{
			AsignName(archetype);
			AsignDescription(archetype);
			AsignHabitat(archetype);
			AsignProduction(archetype);
		}
	}

	private void AsignName(Archetype archetype)
	{
		if (_nameText != null)
		{
			_nameText.text = Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpper());
		}
	}

	private void AsignDescription(Archetype archetype)
	{
		if (_descriptionText != null)
		{
			string text = Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpper() + "_INFO");
			// The first matching type decides which placeholders are filled; any other archetype
			// keeps the localized text unchanged.
			if (archetype is BuildingElementArchetype)
			{
				BuildingElementArchetype buildingElementArchetype = archetype as BuildingElementArchetype;
				text = text.Replace("{Quantity}", buildingElementArchetype.Value1.ToString()).Replace("{SatisfactionPoints}", buildingElementArchetype.EventSatisfactionPoints.ToString());
			}
			else if (archetype is BuildingArchetype)
			{
				text = text.Replace("{Quantity}", (archetype as BuildingArchetype).EventSatisfactionPoints.ToString());
			}
			else if (archetype is DecorationArchetype)
			{
				// Bonus is written as a percentage figure, so a bonus of 0.5 becomes 50.
				text = text.Replace("{Quantity}", ((archetype as DecorationArchetype).Bonus * 100f).ToString());
			}
			_descriptionText.text = text;
		}
	}

	/// <summary>
	/// Shows the footprint: placeables use their own width and height, and animals use their
	/// habitat's size. Other archetypes hide the label. The localized format takes width as
	/// argument 0 and height as argument 1.
	/// </summary>
	private void AsignSize(Archetype archetype)
	{
		if (!(_sizeText == null))
		{
			int width = 0;
			int height = 0;
			if (archetype is PlaceableArchetype)
			{
				PlaceableArchetype placeableArchetype = archetype as PlaceableArchetype;
				width = placeableArchetype.Width;
				height = placeableArchetype.Height;
			}
			else if (archetype is AnimalArchetype)
			{
				AnimalArchetype animalArchetype = archetype as AnimalArchetype;
				if (animalArchetype != null)
				{
					ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					if (archetypeDatabase != null)
					{
						HabitatArchetype habitatArchetype = archetypeDatabase.Habitats[animalArchetype.HabitatID];
						if (habitatArchetype != null)
						{
							width = habitatArchetype.Width;
							height = habitatArchetype.Height;
						}
					}
				}
			}
			else
			{
				_sizeText.gameObject.SetActive(false);
				return;
			}
			_sizeText.gameObject.SetActive(true);
			string text = Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_HABITATSIZE");
			_sizeText.text = string.Format(text, width, height);
		}
	}

	private void AsignHabitat(Archetype archetype)
	{
		if (!(_habitatObject == null))
		{
			if (archetype is AnimalArchetype)
			{
				_habitatObject.SetActive(true);
				AnimalArchetype animalArchetype = archetype as AnimalArchetype;
				ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				// If the habitat id is not found, the habitat object stays visible but its icons
				// and text keep their previous state.
				if (archetypeDatabase.Habitats.TryGetValue(animalArchetype.HabitatID, out HabitatArchetype habitatArchetype))
				{
					for (int i = 0; i < _habitatObjects.Length; i++)
					{
						// Each icon shows only if its GameObject name contains the habitat type
						// name, so several objects can match.
						_habitatObjects[i].SetActive(_habitatObjects[i].name.Contains(habitatArchetype.HabitatType.ToString()));
					}
					if (_habitatText != null)
					{
						_habitatText.text = Singleton<LocalizeManager>.Instance.GetText("_" + habitatArchetype.HabitatType.ToString().ToUpperInvariant());
					}
				}
			}
			else
			{
				_habitatObject.SetActive(false);
			}
		}
	}

	private void AsignProduction(Archetype archetype)
	{
		ZooDatabase zooDatabase = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
		if (!(_productionObject == null))
		{
			float yieldPerHour;
			if (archetype is AnimalArchetype)
			{
				AnimalArchetype animalArchetype = archetype as AnimalArchetype;
				// A per-second rate from CalculateYieldPerSec, using the arguments shown and the
				// MaxAnimalLevel global parameter, is multiplied by 3600 to give an hourly figure.
				yieldPerHour = animalArchetype.CalculateYieldPerSec(1, (int)zooDatabase.GetGlobalParam("MaxAnimalLevel"), 1f, false) * 3600f;
			}
			else if (archetype is BuildingArchetype)
			{
				BuildingArchetype buildingArchetype = archetype as BuildingArchetype;
				yieldPerHour = buildingArchetype.CalculateYieldPerHour(buildingArchetype);
			}
			else
			{
				_productionObject.SetActive(false);
				yieldPerHour = 0f;
			}
			// Zero or negative yield hides the whole production row, which also covers archetypes
			// that are neither animals nor buildings.
			if (yieldPerHour <= 0f)
			{
				_productionObject.SetActive(false);
			}
			else
			{
				_productionObject.SetActive(true);
				if (_productionText != null)
				{
					// These two special archetypes show the ticket icon and a fixed text instead
					// of the coin yield.
					if (archetype.IsSpecial && (archetype.Id == "Vakypandy" || archetype.Id == "Trotuman"))
					{
						_productionTicketIcon.SetActive(true);
						_productionCoinIcon.SetActive(false);
						_productionText.text = "1 / 8h";
					}
					else
					{
						_productionTicketIcon.SetActive(false);
						_productionCoinIcon.SetActive(true);
						// The hourly yield is truncated to int before currency formatting.
						_productionText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE_DONATEYIELDPERHOUR"), StringEx.GetCurrencyFormat((int)yieldPerHour, 'M'));
					}
				}
			}
		}
	}
}
