using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using System;
using System.Collections;
using System.Collections.Generic;

/*
 * =====================
 * === Methods
 * =====================
 */
public static class OrdererUtils
{
    /// <summary>
    /// Lower unlock level comes first. Equal levels return 0, and List.Sort is unstable, so items
    /// that tie may not keep their insertion order.
    /// </summary>
    public static int CompareDefaultArchetypes(Archetype x, Archetype y)
    {
        // Order by unlock level
        return x.UnlockAtZooLvl.CompareTo(y.UnlockAtZooLvl);
    }

    /// <summary>
    /// Three tiers, in this order: common-bioma animals, then animals compatible with CurrentBioma,
    /// then unlock level. A common-bioma animal outranks a current-bioma one even if it isn't
    /// compatible with CurrentBioma.
    /// </summary>
    public static int CompareAnimalArchetypes(Archetype x, Archetype y, BiomaType CurrentBioma)
    {
        AnimalArchetype AnimalX = x as AnimalArchetype;
        AnimalArchetype AnimalY = y as AnimalArchetype;

        // Non-animal archetypes compare as equal to everything, so their position relative to
        // animals is left to the sort algorithm.
        if (AnimalX != null && AnimalY != null)
        {
            // Common bioma animals go first
            if (AnimalX.IsCommonBioma && !AnimalY.IsCommonBioma)
            {
                return -1;
            }
            else if (!AnimalX.IsCommonBioma && AnimalY.IsCommonBioma)
            {
                return 1;
            }

            // Those of the same bioma go on top, the rest of compatible biomas after those
            bool XIsPresent = AnimalX.CompatibleBiomas.Contains(CurrentBioma);
            bool YIsPresent = AnimalY.CompatibleBiomas.Contains(CurrentBioma);
            // This test is only reached when both animals share the same IsCommonBioma value.
            if (XIsPresent && !YIsPresent)
            {
                return -1;
            }
            else if (!XIsPresent && YIsPresent)
            {
                return 1;
            }

            // Compare unlock at zoo level
            return x.UnlockAtZooLvl.CompareTo(y.UnlockAtZooLvl);
        }

        // FallBack : treat as equal
        return 0;
    }

    /// <summary>
    /// Buildings sort by category first: Default, then Maintenance, then Security, then Services,
    /// then any other types by ascending enum value, with unlock level breaking ties. For example,
    /// a Services building unlocked at level 1 still comes after a Maintenance building unlocked at
    /// level 10.
    /// </summary>
    public static int CompareBuildingArchetypes(Archetype x, Archetype y)
    {
        BuildingArchetype BuildingX = x as BuildingArchetype;
        BuildingArchetype BuildingY = y as BuildingArchetype;

        // Non-building archetypes go before buildings, and compare as equal among themselves.
        if (BuildingX == null || BuildingY == null)
        {
            if (BuildingX == null && BuildingY == null)
            {
                return 0;
            }
            return BuildingX == null ? -1 : 1;
        }

        // Getting placeable types
        ePlaceableType XType = BuildingX.PlaceableType;
        ePlaceableType YType = BuildingY.PlaceableType;

        // Sorting all queries
        if (XType == ePlaceableType.Default && YType != ePlaceableType.Default)
        {
            return -1;
        }
        else if (XType != ePlaceableType.Default && YType == ePlaceableType.Default)
        {
            return 1;
        }
        else if (XType == ePlaceableType.Maintenance && YType != ePlaceableType.Maintenance)
        {
            return -1;
        }
        else if (XType != ePlaceableType.Maintenance && YType == ePlaceableType.Maintenance)
        {
            return 1;
        }
        else if (XType == ePlaceableType.Security && YType != ePlaceableType.Security)
        {
            return -1;
        }
        else if (XType != ePlaceableType.Security && YType == ePlaceableType.Security)
        {
            return 1;
        }
        else if (XType == ePlaceableType.Services && YType != ePlaceableType.Services)
        {
            return -1;
        }
        else if (XType != ePlaceableType.Services && YType == ePlaceableType.Services)
        {
            return 1;
        }
        else if (XType != YType)
        {
            // Other placeable type situations, order by type value
            return XType < YType ? -1 : 1;
        }

        // Last fallback : order by unlock level
        return x.UnlockAtZooLvl.CompareTo(y.UnlockAtZooLvl);
    }
}

/*
 * =====================
 * === Shop Orderers
 * =====================
 */

// Default orderer for shop items
// Sorting is made by unlock level
public class DefaultShopItemOrderer : IComparer<Archetype>
{
    public int Compare(Archetype x, Archetype y)
    {
        return OrdererUtils.CompareDefaultArchetypes(x, y);
    }
}

// Default orderer for item instances
// Sorting is made by unlock level
public class DefaultInstanceItemOrderer : IComparer<ArchetypeInstance>
{
    /// <summary>
    /// Throws NullReferenceException if either instance is null, because it reads x.Archetype and
    /// y.Archetype directly.
    /// </summary>
    public int Compare(ArchetypeInstance x, ArchetypeInstance y)
    {
        return OrdererUtils.CompareDefaultArchetypes(x.Archetype, y.Archetype);
    }
}

// Specific orderer for the animals shop
// Sorting is made by bioma state, then by unlock level
public class AnimalsShopItemOrderer : IComparer<Archetype>
{
    /// <summary>
    /// Must be set before sorting. If it is left unset, the enum's default value is used as the
    /// current bioma.
    /// </summary>
    public BiomaType CurrentBioma;
    public int Compare(Archetype x, Archetype y)
    {
        return OrdererUtils.CompareAnimalArchetypes(x, y, CurrentBioma);
    }
}

// Specific orderer for instantiated animals
// Sorting is made by bioma state, then by unlock level
public class AnimalsInstanceItemOrderer : IComparer<ArchetypeInstance>
{
    public BiomaType CurrentBioma;
    public int Compare(ArchetypeInstance x, ArchetypeInstance y)
    {
        // The bioma tiers apply to the instances' archetypes, using this orderer's own
        // CurrentBioma.
        return OrdererUtils.CompareAnimalArchetypes(x.Archetype, y.Archetype, CurrentBioma);
    }
}

// Specific orderer for the placeable shop
// Sorting is made by placeable type, identical types of buildings are sorted by unlock level
public class BuildingsShopItemOrderer : IComparer<Archetype>
{
    public int Compare(Archetype x, Archetype y)
    {
        return OrdererUtils.CompareBuildingArchetypes(x,y);
    }
}

// Specific orderer for instantiated buildings
// Sorting is made by placeable type, identical types of buildings are sorted by unlock level
public class BuildingsInstanceItemOrderer : IComparer<ArchetypeInstance>
{
    public int Compare(ArchetypeInstance x, ArchetypeInstance y)
    {
        return OrdererUtils.CompareBuildingArchetypes(x.Archetype, y.Archetype);
    }
}

// Specific orderer for the decorations shop
// Sorting is made by unlock level
public class DecorationsShopItemOrderer : IComparer<Archetype>
{
    public int Compare(Archetype x, Archetype y)
    {
        return OrdererUtils.CompareDefaultArchetypes(x,y);
    }
}

// Specific orderer for instantiated decoration
// Sorting is made by unlock level
public class DecorationsInstanceItemOrderer : IComparer<ArchetypeInstance>
{
    public int Compare(ArchetypeInstance x, ArchetypeInstance y)
    {
        return OrdererUtils.CompareDefaultArchetypes(x.Archetype, y.Archetype);
    }
}
