using System.Collections.Generic;

namespace Game.Docs.Shared.Archetypes
{
	/// <summary>
	/// One bit per biome: the board keeps the biome as an index 1..4 and the biome as 1 shifted by
	/// that index, so Jungle is index 1 and Polar index 4.
	/// </summary>
	public enum BiomaType
	{
		None = 0,
		Jungle = 1 << 1,
		Desert = 1 << 2,
		Savannah = 1 << 3,
		Polar = 1 << 4
	}

	public enum HabitatType
	{
		Savannah,
		Jungle,
		Mountain,
		Forest,
		Aquatic,
		Desert,
		Polar
	}

	/// <summary>
	/// Kinds of archetype as the shop and inventory filters name them.
	/// </summary>
	public enum eArchetypeType
	{
		Animal,
		Habitat,
		Administration,
		Shop,
		Decoration,
		Obstacle,
		Offer
	}

	public enum ePlaceableType
	{
		Default,
		Services,
		Maintenance,
		Security
	}

	/// <summary>
	/// Only stored and compared by number; no value is named.
	/// </summary>
	public enum eAdministrationType
	{
	}

	/// <summary>
	/// Only stored and compared by number; no value is named.
	/// </summary>
	public enum eDecorationType
	{
	}

	public enum eCharacterRole
	{
		Personnel,
		Event,
		Animator,
		Visitor
	}

	public enum UnlockWhen
	{
		NotUsed,
		ByLevelZoo,
		PurchasedBuilding,
		PurchasedBuildingElement
	}

	/// <summary>
	/// Something the shop and inventory filters can match against their tags.
	/// </summary>
	public interface ITaggable
	{
		bool TagMatch(List<string> tags);
	}
}
