/*
 * Fills a scroll of animals that can be crossed, ordered by unlock level, and handles their buy
 * clicks. SetItemsScroll must be called after Awake has fetched the ScrollRect. It sets up each
 * child view with the click callback and hands the same sorted list to the render texture
 * controller. A click first checks coins and closes the menus. It then either sends a buy task,
 * when a habitat with that animal exists, or starts placing a new habitat. In both cases it pushes
 * the new animal screen.
 */
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils;
using Game.Docs.Shared;
using UnityEngine;
using UnityEngine.UI;
using Framework.Utils.Patterns;
using Game.Tasks;
using Framework.Utils.Tasks;
using System;
using Game.Docs.Shared.Archetypes;
using Framework.GUI;
using Framework.GUI.Controller;


namespace Game.Screens.Components
{
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollItemsCrossBehaviour : MonoBehaviour
	{
		#region Delegates

		public delegate void	OnBuyCrossButtonClickDelegate();
		#endregion
		
		#region Public editor fields

		[SerializeField]
		CrossingRenderTextureController	_crossingRenderTextureController;

		#endregion

		#region Attributes

		ScrollRect				_itemsScroll;

		/// <summary>
		/// Set by each click and read when the buy task ends, so it holds the animal of the latest
		/// click.
		/// </summary>
		AnimalArchetype			_animalArchetype;
		#endregion


		//MonoBehaviour interface

		void				Awake()
		{
			_itemsScroll = GetComponent<ScrollRect>();
		}

		public void 		SetItemsScroll(List<AnimalArchetype> animals)
		{
			// The grid is resized before sorting because only the count matters here; the sort
			// then reorders the caller's list in place.
			Scene.ResizeGridItems(_itemsScroll.content.gameObject, animals.Count);
			
			animals.Sort((a, b) => {
				return a.UnlockAtWonderLvl.CompareTo(b.UnlockAtWonderLvl);
			});

			for (int i = 0; i < animals.Count; ++i)
			{
				this.SetItemCrossAnimal(animals[i], _itemsScroll.content.GetChild(i));
			}

			_itemsScroll.normalizedPosition = Vector2.zero;

			_crossingRenderTextureController.SetAnimalList(animals);
			
			CheckAnimalColors();
		}

		void				OnBuyCrossClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Clicks during a screen transition or load are ignored.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;
			
			_animalArchetype = controlInput.Tag as AnimalArchetype;

			if (_animalArchetype == null)
				return;

			Currency		animalCost = _animalArchetype.Cost;

			// Coins are checked before premium coins, so when both are short only the coins screen
			// is shown.
			if (BoardBehaviour.Instance.User.Coins < animalCost.Coins)
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				return;
			}

			if (BoardBehaviour.Instance.User.PremiumCoins < animalCost.PremiumCoins)
			{
				ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				return;
			}

			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0.0f);
			
			PlaceableBehaviour	placeable = null;

			var hasHabitatWithAnimal = BoardBehaviour.Instance.HasHabitatWithAnimal(_animalArchetype);

			if(hasHabitatWithAnimal)
			{
				var animalArchetype = controlInput.Tag as AnimalArchetype;
				var guid = Guid.Empty;

				// An empty Guid string goes with the task; the loading screen shown below stays up
				// until the task-ended callback hides it.
				var buyAnimalShopTask = new BuyAnimalShopTask(animalArchetype, guid.ToString(), null);
				buyAnimalShopTask.OnTaskEnded += BuyAnimalShopTaskEndedCallback;
				TaskManager.Instance.AddTask(buyAnimalShopTask);
				BoardBehaviour.Instance.MissionManager.UpdateMissions(false);
				ScreenControllerServerLoading.Show();
			}
			else{
				//user has no habitats of that animal type, buy new habitat and animal
				var	archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				placeable = BoardBehaviour.Instance.PushStateBuyBuilding(BuyStateInfo.FromShop, Guid.Empty, 
				                                                         archetypeDB.Habitats[_animalArchetype.HabitatID], _animalArchetype);
			}

			// Reached from both branches, so the new animal screen is pushed whether a task was
			// sent or a habitat placement started.
			ScreenControllerBreedingNewAnimal	screen = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerBreedingNewAnimal>(false);
			
			screen.SetAnimalInstance(_animalArchetype);
			ScreenManager.Instance.ShowScreen(screen, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push));
		}

		private void	BuyAnimalShopTaskEndedCallback(TaskResult result)
		{
			// Hidden first so that every task result, of any type, clears the loading screen.
			ScreenControllerServerLoading.Hide();
			if (result is BuyAnimalShopTaskResult)
			{
				var buyAnimalResult = result as BuyAnimalShopTaskResult;

				if(buyAnimalResult.IsOK)
				{
					AnimalAdn.SpendAdnPoints(_animalArchetype);
				}
				else
				{
					// Only a result code of 4 shows the coins screen; other failures show nothing
					// here.
					if(buyAnimalResult.Result == 4)
						ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
				}
			}
		}

		void				SetItemCrossAnimal(AnimalArchetype animalArchetype, Transform transform)
		{
			ItemCrossAnimalView	itemAnimalView = transform.GetComponent<ItemCrossAnimalView>();
			
			if (itemAnimalView != null)
				itemAnimalView.SetupView(animalArchetype, OnBuyCrossClickCallback);
		}

		void				CheckAnimalColors()
		{
			// Children without an ItemCrossAnimalView are skipped, as in SetItemCrossAnimal.
			foreach (Transform element in _itemsScroll.content)
			{
				ItemCrossAnimalView	itemAnimalView = element.GetComponent<ItemCrossAnimalView>();
				
				if (itemAnimalView != null)
					itemAnimalView.CheckAnimalColor();
			}
		}
	}
}
