/*
 * Holds serializable, inspector-editable settings for an administration building: coin,
 * satisfaction and element values. It also picks which runtime instance class a placed building
 * uses, by Id first and by placeable type second. Its yield and tag checks rely on the base-class
 * members CapCoins and PlaceableType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
	public class BuildingArchetype : PlaceableArchetype
	{
		private const string k_BuildingKind = "Building";

		[SerializeField]
		private int _eventSatisfactionPoints;

		[SerializeField]
		private int _recycleCoins;

		[SerializeField]
		private int _collectCoinsTime;

		[SerializeField]
		private int _coinsIncrementModifier;

		[SerializeField]
		private eAdministrationType _type;

		[SerializeField]
		private List<string> _buildingElements;

		public int EventSatisfactionPoints
		{
			get
			{
				return _eventSatisfactionPoints;
			}
			set
			{
				_eventSatisfactionPoints = value;
			}
		}

		public int RecycleCoins
		{
			get
			{
				return _recycleCoins;
			}
			set
			{
				_recycleCoins = value;
			}
		}

		public eAdministrationType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public int CollectCoinsTime
		{
			get
			{
				return _collectCoinsTime;
			}
			set
			{
				_collectCoinsTime = value;
			}
		}

		public int CoinsIncrementModifier
		{
			get
			{
				return _coinsIncrementModifier;
			}
			set
			{
				_coinsIncrementModifier = value;
			}
		}

		public List<string> BuildingElements
		{
			get
			{
				return _buildingElements;
			}
			set
			{
				_buildingElements = value;
			}
		}

		/// <summary>
		/// A matching Id takes priority, so "Gate" gets ShopInstance whatever its placeable type.
		/// Any other Id with the Services placeable type also gets ShopInstance, and the rest get
		/// BuildingInstance.
		/// </summary>
		public override System.Type GetAssociatedInstanceType()
		{
			switch (Id)
			{
				case "Hothouse":
					return typeof(HothouseInstance);
				case "InvestigationCenter":
					return typeof(InvestigationCenterInstance);
				case "BreedingCenter":
					return typeof(BreedingCenterInstance);
				case "Gate":
					return typeof(ShopInstance);
				default:
					if (PlaceableType == ePlaceableType.Services)
					{
						return typeof(ShopInstance);
					}
					return typeof(BuildingInstance);
			}
		}

		public override string GetArchetypeKind()
		{
			return k_BuildingKind;
		}

		/// <summary>
		/// Reads the passed archetype, not this one, treating CollectCoinsTime as seconds per
		/// collection. For example, CapCoins 50 and CollectCoinsTime 600 give 3600*50/600 = 300. A
		/// null archetype or a CapCoins of zero or less yields 0.
		/// </summary>
		public float CalculateYieldPerHour(BuildingArchetype archetype)
		{
			if (archetype != null && archetype.CapCoins > 0)
			{
				return 3600f * (float)archetype.CapCoins / (float)archetype.CollectCoinsTime;
			}
			return 0f;
		}

		/// <summary>
		/// True if the tags match either the shared Administration category or this building's own
		/// placeable type.
		/// </summary>
		public override bool TagMatch(List<string> tags)
		{
			return ITaggableHelper.TagMatch(eArchetypeType.Administration, tags) || ITaggableHelper.TagMatch(PlaceableType, tags);
		}
	}
}
