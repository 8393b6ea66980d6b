/*
 * Rebuilds a layout from an offer by destroying the object's current children and then creating
 * one prefab view per offer item. Each view is parented here and handed its item.
 */
using System.Collections.Generic;
using UnityEngine;
using Game.Docs.Shared.Archetypes;
using UnityEngine.UI;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;

namespace Game.Screens.Components
{
	public class LayoutItemsOfferBehaviour : MonoBehaviour
	{
		
		public delegate void OnCropBoughtDelegate(CropsArchetype archetype);
		
		public OnCropBoughtDelegate OnCropBoughtEvent;
		
		public GameObject ItemsPrefab;
		
		private List<ItemOfferView> _listItemOfferViews = new List<ItemOfferView>();

		#region Unity calls
		
		private void Start()
		{

		}
		
		#endregion
		
		public void SetupLayout(OfferInstance offer, float scale = 1.0f)
		{
			// Destroy is deferred to the end of the frame, so childCount does not shrink during
			// this loop, and the old views still exist while the new ones are added.
			for (int i = 0; i < transform.childCount; i++)
			{
				Destroy(transform.GetChild(i).gameObject);
			}
			
			foreach (OfferItem item in offer.Items)
			{
				ItemOfferView itemView = (Instantiate(ItemsPrefab, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<ItemOfferView>();
				itemView.transform.SetParent(transform, false);
				// Only x and y take the scale; z stays 1.
				itemView.transform.localScale = new Vector3(scale, scale, 1.0f);
				itemView.SetupView(item);
			}
		}

	}
}
