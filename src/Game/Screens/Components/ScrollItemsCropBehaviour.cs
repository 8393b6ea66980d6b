/*
 * Builds a scroll list of crop items from the ArchetypeDB crop archetypes and relays buy clicks to
 * OnCropBoughtEvent. The list is ordered by coin cost. Items are created in Start, after Awake has
 * fetched the ScrollRect. Each item view is kept in a list so that hothouse level changes, lock
 * checks and text updates can be pushed to every item.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Utils;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens.Components
{
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollItemsCropBehaviour : MonoBehaviour
	{
		public delegate void OnCropBoughtDelegate(CropsArchetype archetype);


		public OnCropBoughtDelegate OnCropBoughtEvent;


		List<ItemCropView>	_listItemCropViews = new List<ItemCropView>();
		/// <summary>
		/// Level given to each view at setup; views built after a SetHothouseLevel call start with
		/// it, and views built earlier get it through the loop there.
		/// </summary>
		int	_hothouseLevel;
		ScrollRect	_cropScroll;


		public void				SetHothouseLevel(int hl)
		{
			_hothouseLevel = hl;
			
			for (int i = 0; i < _listItemCropViews.Count; ++i)
				_listItemCropViews[i].SetHothouseLevel(hl);
		}

		public void				CheckCropItems()
		{
			for (int i = 0; i < _listItemCropViews.Count; ++i)
				_listItemCropViews[i].CheckLock();
		}

		public void				UpdateCropTexts()
		{
			for (int i = 0; i < _listItemCropViews.Count; ++i)
				_listItemCropViews[i].UpdateCropText();
		}


		/// MonoBehaviour interface

		void				Awake()
		{
			_cropScroll = GetComponent<ScrollRect>();
		}

		void				Start()
		{
			CreateCropItemsScroll();
		}

		void				CreateCropItemsScroll()
		{
			// With no DocumentService instance nothing is built and the view list stays empty, so
			// the public update methods do nothing.
			if (Singleton<DocumentService>.Instance != null)
			{
				var archetypeCrops = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB").Crops.Values.ToList();
				// Ascending coin cost: costs 50, 10, 30 become 10, 30, 50.
				archetypeCrops.Sort((a, b) => {
				                    return a.Cost.Coins.CompareTo(b.Cost.Coins);
				});
				
				Scene.ResizeGridItems(_cropScroll.content.gameObject, archetypeCrops.Count);
				
				for (int i = 0; i < archetypeCrops.Count; ++i)
				{
					// Children are read by index after the resize, so the content must hold at
					// least one child per crop.
					var child = _cropScroll.content.GetChild(i);

					child.name = archetypeCrops[i].Id;

					this.SetItemBuilding(archetypeCrops[i], child);
				}

				_cropScroll.normalizedPosition = Vector2.zero;
			}
		}

		void				SetItemBuilding(CropsArchetype archetype, Transform transform)
		{
			ItemCropView	itemView = transform.GetComponent<ItemCropView>();
			
			{
				// Removing before adding keeps a single handler per button even if the same child
				// is set up again.
				itemView.BuyButton.OnInputClickEvent -= OnCropBuyClickCallback;
				itemView.BuyButton.OnInputClickEvent += OnCropBuyClickCallback;
				
				itemView.SetupView(archetype, _hothouseLevel);
				_listItemCropViews.Add(itemView);
			}
		}

		void				OnCropBuyClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// If the tag is not a CropsArchetype, listeners receive null.
			CropsArchetype			cropsArchetype = controlInput.Tag as CropsArchetype;
			
			if (OnCropBoughtEvent != null)
				OnCropBoughtEvent(cropsArchetype);
		}
	}
}
