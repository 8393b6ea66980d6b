using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Social;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using UnityEngine.EventSystems;

namespace Game.Screens
{
	/// <summary>
	/// Shows a new animal: one made by fusion, one bought by crossing, or the one a breeding
	/// center slot has finished. Claiming a breeding result takes the animal out of the slot into
	/// its habitat, or places a new habitat for it; the other two are on the board already.
	/// </summary>
	public class ScreenControllerBreedingNewAnimal : ScreenController
	{
		private ScreenViewBreedingNewAnimal _view;
		private AnimalInstance _animalInstance;
		private AnimalArchetype _animalArchetype;
		private PlaceableBehaviour _placeableBehaviour;
		private int _slotNumber = -1;

		public override string SceneName { get { return "Scr_BreedingNewAnimal"; } }
		public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }
		public override string AudioName { get { return string.Empty; } }
		public override bool AudioOverrides { get { return false; } }
		public override string WorldCameraName { get { return string.Empty; } }

		public static ScreenControllerBreedingNewAnimal Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerBreedingNewAnimal>(); } }

		/// <summary>
		/// The breeding center slot whose finished breed is shown, set with SetPlaceableBehaviour.
		/// </summary>
		public int SlotNumber
		{
			set { _slotNumber = value; }
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewBreedingNewAnimal;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				_view.ButtonClaim.OnInputClickEvent -= OnButtonClaimClickCallback;
				_view.ButtonClaim.OnInputClickEvent += OnButtonClaimClickCallback;
				_view.ButtonShare.OnInputClickEvent -= OnButtonShareClickCallback;
				_view.ButtonShare.OnInputClickEvent += OnButtonShareClickCallback;
			}
			else
			{
				_view.ButtonClaim.OnInputClickEvent -= OnButtonClaimClickCallback;
				_view.ButtonShare.OnInputClickEvent -= OnButtonShareClickCallback;
			}
		}

		/// <summary>
		/// The animal is shown here, since the setters may run before the scene has loaded.
		/// </summary>
		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			if (_animalInstance != null)
			{
				_view.NewAnimalRenderTextureController.SetAnimal(_animalInstance);
				SetEffects(true, false);
				_view.RarityAnimalText.text = _animalInstance.IsShiny() ? "Shiny" : Singleton<LocalizeManager>.Instance.GetText("_" + _animalInstance.GetStatsRarity().ToString().ToUpper());
				return;
			}

			// A breeding result is a hybrid when it was crossed; a bought crossing always is.
			BreedInstance breedInstance = GetBreedInstance();
			AnimalArchetype animalArchetype = _animalArchetype;
			if (breedInstance != null)
			{
				ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				animalArchetype = archetypeDB.Animals[breedInstance.ChildId];
			}
			_view.NewAnimalRenderTextureController.SetAnimal(animalArchetype);
			SetEffects(false, breedInstance == null || breedInstance.IsCrossBreed);
			_view.RarityAnimalText.text = Singleton<LocalizeManager>.Instance.GetText("_" + AnimalStat.RarityEnum.Common.ToString().ToUpper());
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();

			_view.NewAnimalRenderTextureController.ClearAnimal();
			_animalInstance = null;
			_animalArchetype = null;
			_placeableBehaviour = null;
			_slotNumber = -1;
		}

		/// <summary>
		/// An animal made by fusion.
		/// </summary>
		public void SetAnimalInstance(AnimalInstance animalInstance)
		{
			_animalInstance = animalInstance;
		}

		/// <summary>
		/// An animal bought by crossing.
		/// </summary>
		public void SetAnimalInstance(AnimalArchetype animalArchetype)
		{
			_animalArchetype = animalArchetype;
		}

		public void SetPlaceableBehaviour(PlaceableBehaviour placeableBehaviour)
		{
			_placeableBehaviour = placeableBehaviour;
		}

		private void SetEffects(bool bFusion, bool bHybrid)
		{
			_view.FusionEffect.SetActive(bFusion);
			_view.FusionFather.SetActive(bFusion);
			_view.FusionMother.SetActive(bFusion);
			_view.HybridEffect.SetActive(bHybrid);
			_view.HybridFather.SetActive(bHybrid);
			_view.HybridMother.SetActive(bHybrid);
		}

		/// <summary>
		/// The breed in the slot set by SetPlaceableBehaviour and SlotNumber; null when the screen
		/// shows a fusion or a crossing.
		/// </summary>
		private BreedInstance GetBreedInstance()
		{
			if (_placeableBehaviour == null || _slotNumber < 0)
			{
				return null;
			}

			BreedingCenterInstance breedingCenterInstance = _placeableBehaviour.BuildingInstance as BreedingCenterInstance;
			BreedInstance breedInstance = null;
			Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(breedingCenterInstance.BreedSlots[_slotNumber].BreedInstanceId, out breedInstance);
			return breedInstance;
		}

		private void OnButtonClaimClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			BreedInstance breedInstance = GetBreedInstance();
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
			if (breedInstance == null)
			{
				return;
			}

			// The breed id goes with the purchase, so the server and the board free the slot.
			ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
			AnimalArchetype animalArchetype = archetypeDB.Animals[breedInstance.ChildId];
			if (Singleton<BoardBehaviour>.Instance.HasHabitatWithAnimal(animalArchetype))
			{
				BuyAnimalShopTask task = new BuyAnimalShopTask(animalArchetype, breedInstance.Id.ToString(), null);
				task.OnTaskEnded += OnBuyAnimalShopTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(task);
				ScreenControllerServerLoading.Show();
			}
			else
			{
				Singleton<BoardBehaviour>.Instance.PushStateBuyBuilding(BuyStateInfo.FromShop, breedInstance.Id, archetypeDB.Habitats[animalArchetype.HabitatID], animalArchetype);
			}
		}

		private void OnBuyAnimalShopTaskEndedCallback(TaskResult result)
		{
			ScreenControllerServerLoading.Hide();
		}

		private void OnButtonShareClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (FacebookProxy.Instance != null && FacebookProxy.Instance.IsLoggedIn)
			{
				FacebookProxy.Instance.LaunchShareDialog(new FacebookShareParameters(LocalizeManager.Instance.GetText("_HEADER_SHARE_TEXT_ANIMAL"), LocalizeManager.Instance.GetText("_SHARE_TEXT_ANIMAL"), "http://link.zoo-game.example/share", "https://cdn.zoo-game.example/Zoo/Facebook/Images/share_animal.jpg"), null, null);

				BoardBehaviour.Instance.MissionManager.SocialShareProgress();
			}
			else if (FacebookProxy.Instance != null)
			{
				FacebookProxy.Instance.LaunchLogin(OnFacebookLoginEvent);
			}
		}

		private void OnFacebookLoginEvent(bool success, string error)
		{
			if (success)
			{
				BoardBehaviour.Instance.MissionManager.SocialLinkAccount();
			}
		}
	}
}
