/*
 * Turns taps and drags on a board building, received as events from the required ControlInput
 * component, into either a per-building action (deploy, collect, or opening a screen or popup) or
 * moving the building across terrain tiles while it is being edited. A click passes a chain of
 * guards: mission event playing, visit mode, board state, construction state and screen
 * transitions. It then dispatches on the runtime subtype of the attached PlaceableBehaviour.
 * Dragging only works between StartEdit and EndEdit, which toggle _canDrag, the collider offset
 * and the sorting order. StartDrag records the tile offset between the pointer and the building so
 * Drag keeps the building at that offset from the finger. Drag also turns pointer positions near
 * the screen edge into a pan amount that Update applies to the camera every frame.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Board;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using Game.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

/* This component handles clicks and drags for buildings */

[RequireComponent(typeof(ControlInput))]
public class BuildingInputBehaviour : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; the null checks in OnEnable and OnDisable skip event wiring while it is
	/// still unset.
	/// </summary>
	private ControlInput _controlInput;

	/// <summary>
	/// The building this input drives; the click handler branches on its runtime type (collector,
	/// wonder, administrative center and so on).
	/// </summary>
	private PlaceableBehaviour _placeableBehaviour;

	private Archetype _extraArchetype;

	/// <summary>
	/// Set when a deploy task is queued and cleared by the task's end callback or by OnDisable, so
	/// taps during a running deploy don't queue a second one.
	/// </summary>
	private bool _blocked;

	/// <summary>
	/// True only between StartEdit and EndEdit; gates StartDrag, Drag, EndDrag's reset and the
	/// camera panning in Update.
	/// </summary>
	private bool _canDrag;

	private bool _buying;

	/// <summary>
	/// Camera pan amount per frame, set by Drag when the pointer is within 100 pixels of a screen
	/// edge. Update keeps applying it while it is nonzero, so panning continues while the finger
	/// holds still; EndDrag zeroes it.
	/// </summary>
	private Vector2 _pixelDistance;

	/// <summary>
	/// Building tile minus pointer tile at drag start, e.g. building at X 10 and pointer at X 8
	/// gives 2, so a later pointer tile of 12 moves the building to 14.
	/// </summary>
	private int _startTileX;

	/// <summary>
	/// Same offset as _startTileX, on the Y axis.
	/// </summary>
	private int _startTileY;

	private bool _editing;

	private void Awake()
	{
		_placeableBehaviour = GetComponent<PlaceableBehaviour>();
		_controlInput = GetComponent<ControlInput>();
		// Tap-and-hold threshold in seconds passed to ControlInput.
		_controlInput.TapAndHoldDuration = 0.6f;
		_editing = false;
	}

	private void Update()
	{
		// In edit, buy or place-from-inventory states, placement validity is rechecked every frame
		// at the building's current tile; it only has an effect when this building is the selected
		// instance.
		if (Singleton<BoardBehaviour>.Instance.ZooState == eZooStates.BuildingEdition ||
		    Singleton<BoardBehaviour>.Instance.ZooState == eZooStates.Buy ||
		    Singleton<BoardBehaviour>.Instance.ZooState == eZooStates.PlaceFromInventory)
		{
			CheckCanPlaceBuildingInTilePosition(_placeableBehaviour.TileX, _placeableBehaviour.TileY);
		}

		// Continues edge panning each frame while a drag near the border is active.
		if (_canDrag && _pixelDistance != Vector2.zero)
		{
			Singleton<BoardBehaviour>.Instance.MoveCamera(_pixelDistance);
		}
	}

	private void OnEnable()
	{
		if (_controlInput != null)
		{
			// Removing before adding keeps each handler subscribed once even if OnEnable runs
			// repeatedly.
			_controlInput.OnInputClickEvent -= OnInputClickCallback;
			_controlInput.OnInputClickEvent += OnInputClickCallback;

			_controlInput.OnBeginDragEvent -= OnBeginDragCallback;
			_controlInput.OnBeginDragEvent += OnBeginDragCallback;

			_controlInput.OnDragEvent -= OnDragEventCallback;
			_controlInput.OnDragEvent += OnDragEventCallback;

			_controlInput.OnEndDragEvent -= OnEndDragCallback;
			_controlInput.OnEndDragEvent += OnEndDragCallback;
		}
	}

	private void OnDisable()
	{
		if (_controlInput != null)
		{
			_controlInput.OnInputClickEvent -= OnInputClickCallback;

			_controlInput.OnBeginDragEvent -= OnBeginDragCallback;

			_controlInput.OnDragEvent -= OnDragEventCallback;

			_controlInput.OnEndDragEvent -= OnEndDragCallback;
		}

		// Clearing the flag means that after re-enabling, taps can deploy again even if the
		// earlier deploy callback has not run.
		_blocked = false;
	}

	/// <summary>
	/// Puts the building into drag mode and raises it visually; returns true in every path.
	/// </summary>
	public bool StartEdit()
	{
		_canDrag = true;

		// Lifts the collider centre 0.1 on local Y while editing; EndEdit sets it back to zero.
		gameObject.GetComponent<BoxCollider>().center = new Vector3(0f, 0.1f, 0f);
		if (_placeableBehaviour != null && _placeableBehaviour.SpriteRenderer != null)
		{
			// Draws the edited building above others; EndEdit restores the normal buildings order.
			_placeableBehaviour.SpriteRenderer.sortingOrder = SortingOrders.EditingBuilding;
		}

		return true;
	}

	/// <summary>
	/// Guards run in a fixed order and each early return skips everything below, so moving one
	/// changes which taps reach the building-type dispatch.
	/// </summary>
	private void OnInputClickCallback(IControlInput controlInput, PointerEventData eventData)
	{
		// During a mission event the click is forwarded to an EventInputElement child if one
		// exists, and normal handling is skipped either way.
		if (MissionManager.PlayingAnEvent)
		{
			EventInputElement eventInputElement = gameObject.GetComponentInChildren<EventInputElement>();
			if (eventInputElement == null)
			{
				return;
			}

			eventInputElement.ControlInput.OnPointerClick(eventData);
			return;
		}

		// In visit mode only a collector in the CollectVisitor state reacts; all other taps are
		// ignored.
		if (Singleton<BoardBehaviour>.Instance.IsVisitMode)
		{
			if (_placeableBehaviour is CollectorBehaviour)
			{
				CollectorBehaviour collectorBehaviour = _placeableBehaviour as CollectorBehaviour;

				if (collectorBehaviour.State == eCollectorState.CollectVisitor)
				{
					collectorBehaviour.DoCollect();
				}
			}

			return;
		}

		// Any board state other than Normal, such as editing or buying, ignores taps.
		if (Singleton<BoardBehaviour>.Instance.ZooState != eZooStates.Normal)
		{
			return;
		}

		// Buildings under construction open the skip popup without checking for screen
		// transitions.
		if (_placeableBehaviour.BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.InConstruction)
		{
			//Show popup
			ScreenControllerMap.Controller.BuildingSkipInputBehaviour.Show(_placeableBehaviour);
		}
		else if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
		{
			// When _blocked is already set, a ready building does not enter this branch and falls
			// through to the type-based branches below.
			if (_placeableBehaviour.BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy && !_blocked)
			{
				//Deploy
				if (!_placeableBehaviour.BuildingInstance.PendingDeploy)
				{
					// Set before queuing so a second tap before the task ends cannot queue another
					// deploy.
					_blocked = true;

					// The result is handled in OnDeployBuildingTaskTaskEndedCallback, which clears
					// _blocked.
					DeployBuildingTask task = new DeployBuildingTask(_placeableBehaviour.BuildingInstance);
					task.OnTaskEnded += OnDeployBuildingTaskTaskEndedCallback;
					Singleton<TaskManager>.Instance.AddTask(task);
				}
			}
			else if (_placeableBehaviour is CollectorBehaviour && !(_placeableBehaviour is WonderBehaviour))
			{
				//Collect
				CollectorBehaviour collectorBehaviour = _placeableBehaviour as CollectorBehaviour;

				// Collects directly only when the collector is ready and in the Collect state.
				// Investigation and breeding centres are excluded, so they always open their
				// screens instead; a habitat that is not ready opens the habitat popup.
				if (collectorBehaviour.CanCollect() && collectorBehaviour.State == eCollectorState.Collect
					&& !(collectorBehaviour is InvestigationCenterBehaviour) && !(collectorBehaviour is BreedingCenterBehaviour))
				{
					collectorBehaviour.DoCollect();
				}
				else if (collectorBehaviour is HabitatBehaviour)
				{
					ScreenControllerMap.Controller.HabitatInputBehaviour.Show(collectorBehaviour);
				}
				else if (collectorBehaviour is InvestigationCenterBehaviour)
				{
					// Opens the investigation screen as a pushed modal bound to this collector.
					ScreenControllerInvestigation screenControllerInvestigation =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerInvestigation>(false);

					screenControllerInvestigation.SetCollectorBehaviour(collectorBehaviour);

					// Clearing first stops a reused screen from calling a previous building's
					// reclaim handler.
					screenControllerInvestigation.ClearOnCloseAndReclaimDelegates();
					screenControllerInvestigation.OnReclaim += OnReclaim;

					//Modal
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerInvestigation,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push,
							ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

					// Hides the map HUD while the modal menu is up.
					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else if (collectorBehaviour is HothouseBehaviour)
				{
					ScreenControllerHothouse screenControllerHothouse =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerHothouse>(false);

					screenControllerHothouse.SetCollectorBehaviour(collectorBehaviour);

					screenControllerHothouse.ClearOnCloseAndReclaimDelegates();
					screenControllerHothouse.OnReclaim += OnReclaim;

					//Modal
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerHothouse,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push,
							ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else if (collectorBehaviour is BreedingCenterBehaviour)
				{
					// Looks up the board's breeding centre by archetype id instead of using this
					// component's building; if none is found, the tap does nothing.
					PlaceableBehaviour breedingCenterBuilding = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeId("BreedingCenter");
					if (breedingCenterBuilding != null)
					{
						ScreenControllerBreedingCenter screenControllerBreedingCenter =
							Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerBreedingCenter>(false);

						screenControllerBreedingCenter.SetPlaceableBehaviour(breedingCenterBuilding);

						//Modal
						Singleton<ScreenManager>.Instance.ShowScreen(screenControllerBreedingCenter,
							new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push));

						Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
					}
				}
				else if (collectorBehaviour is ShopBehaviour)
				{
					// A shop opens the services screen only when the archetype database lists
					// building elements for its archetype id; otherwise the tap does nothing.
					ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					if (archetypeDatabase.BuildingElementsByBuilding.ContainsKey(_placeableBehaviour.BuildingInstance.Archetype.Id))
					{
						ScreenControllerServices screenControllerServices =
							Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServices>(false);

						screenControllerServices.SetFromShopId(_placeableBehaviour);

						//Modal
						Singleton<ScreenManager>.Instance.ShowScreen(screenControllerServices,
							new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push));

						Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
					}
				}
			}
			else if (_placeableBehaviour is AdministrativeCenterBehaviour)
			{
				// Opens the stats screen once the user's level reaches the archetype's unlock
				// level; otherwise a popup shows that level.
				if (Singleton<BoardBehaviour>.Instance.User.Level >= _placeableBehaviour.BuildingInstance.Archetype.UnlockAtZooLvl)
				{
					ScreenControllerStats screenControllerStats =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerStats>(false);

					// Passes null as the selected animal before showing the screen.
					screenControllerStats.SetupSelectedAnimal(null);

					//Modal
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerStats,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push,
							ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					string message = string.Format(Singleton<LocalizeManager>.Instance.GetText("_STATUE_UNLOCK_BUILDING"),
						_placeableBehaviour.BuildingInstance.Archetype.UnlockAtZooLvl);
					popup.Configure1Button(message, "_ACCEPT");
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
			else if (_placeableBehaviour is GeneticReserveBehaviour)
			{
				// The genetic reserve screen is available once the MissionViewed stat for that
				// mission id is above zero; otherwise a popup names the mission.
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionViewed, "Mission_Campaign_226") > 0)
				{
					ScreenControllerAdnCenter screenControllerAdnCenter =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerAdnCenter>(false);

				//Modal
				Singleton<ScreenManager>.Instance.ShowScreen(screenControllerAdnCenter,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push,
							ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
					// The mission's display name comes from its localized Name key in the
					// archetype database.
					string missionName = Singleton<LocalizeManager>.Instance.GetText(archetypeDatabase.Missions["Mission_Campaign_226"].Name);
					string centerName = Singleton<LocalizeManager>.Instance.GetText("_GENETICRESERVE");
					string message = "<b>" + centerName + "</b>\n" + string.Format(Singleton<LocalizeManager>.Instance.GetText("_MISSION_UNLOCK_BUILDING"),
						"<color=#0092b2>" + missionName + "</color>");

					popup.Configure1Button(message, "_ACCEPT", false, null, null, ScreenViewPopupGeneric.CharacterType.Scientist);
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
			else if (_placeableBehaviour is WonderBehaviour)
			{
				// A locked wonder shows its unlock popup, then still goes through the collect
				// check below.
				WonderBehaviour wonderBehaviour = _placeableBehaviour as WonderBehaviour;
				if (!wonderBehaviour.IsUnlocked())
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					// The level shown in the message is UnlockLevel + 1.
					string message = string.Format(Singleton<LocalizeManager>.Instance.GetText("_STATUE_UNLOCK_BUILDING"), wonderBehaviour.UnlockLevel + 1);
					popup.Configure1Button(message, "_ACCEPT");
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
				// Collects only when the wonder can collect and is in the Collect state.
				if (wonderBehaviour.CanCollect() && wonderBehaviour.State == eCollectorState.Collect)
				{
					wonderBehaviour.DoCollect();
				}
			}
			else if (_placeableBehaviour is RescueTeamBehaviour)
			{
				// Same level gate as the administrative center, opening the rescue center screen.
				if (Singleton<BoardBehaviour>.Instance.User.Level >= _placeableBehaviour.BuildingInstance.Archetype.UnlockAtZooLvl)
				{
					ScreenControllerRescueCenter screenControllerRescueCenter =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerRescueCenter>(false);

					//Modal
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerRescueCenter,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push,
							ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					string message = string.Format(Singleton<LocalizeManager>.Instance.GetText("_STATUE_UNLOCK_BUILDING"),
						_placeableBehaviour.BuildingInstance.Archetype.UnlockAtZooLvl);
					popup.Configure1Button(message, "_ACCEPT");
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
			else if (_placeableBehaviour is HeadquartersBehaviour)
			{
				// Same level gate, opening the headquarters screen.
				if (Singleton<BoardBehaviour>.Instance.User.Level >= _placeableBehaviour.BuildingInstance.Archetype.UnlockAtZooLvl)
				{
					ScreenControllerHeadquarters screenControllerHeadquarters =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerHeadquarters>(false);

					//Modal
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerHeadquarters,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push,
							ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else
				{
					ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
					string message = string.Format(Singleton<LocalizeManager>.Instance.GetText("_STATUE_UNLOCK_BUILDING"),
						_placeableBehaviour.BuildingInstance.Archetype.UnlockAtZooLvl);
					popup.Configure1Button(message, "_ACCEPT");
					popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
				}
			}
			else
			{
				// Fallback for other buildings: a services screen if building elements exist;
				// otherwise the MailOffice gets a mission gate, and any other building ignores the
				// tap.
				ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
				if (archetypeDatabase.BuildingElementsByBuilding.ContainsKey(_placeableBehaviour.BuildingInstance.Archetype.Id))
				{
					ScreenControllerServices screenControllerServices =
						Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerServices>(false);

					screenControllerServices.SetFromShopId(_placeableBehaviour);

					//Modal
					Singleton<ScreenManager>.Instance.ShowScreen(screenControllerServices,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push));

					Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
				}
				else if (_placeableBehaviour.BuildingInstance.ArchetypeID == "MailOffice")
				{
					// The mail office unlocks once that mission's MissionViewed stat is positive;
					// otherwise a popup names the mission.
					if (Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionViewed, "Mission_Campaign_217") > 0)
					{
						ScreenControllerMailOffice screenControllerMailOffice =
							Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerMailOffice>(false);

						//Modal
						Singleton<ScreenManager>.Instance.ShowScreen(screenControllerMailOffice,
							new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push));

						Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MAPHUD);
					}
					else
					{
						ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
						archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
						string missionName = Singleton<LocalizeManager>.Instance.GetText(archetypeDatabase.Missions["Mission_Campaign_217"].Name);
						string centerName = Singleton<LocalizeManager>.Instance.GetText("_HEADER_MAILOFFICE");
						string message = "<b>" + centerName + "</b>\n" + string.Format(Singleton<LocalizeManager>.Instance.GetText("_MISSION_UNLOCK_BUILDING"),
							"<color=#0092b2>" + missionName + "</color>");

						popup.Configure1Button(message, "_ACCEPT", false, null, null, ScreenViewPopupGeneric.CharacterType.Manager);
						popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reclaim handler registered on the investigation and hothouse screens; it collects from this
	/// building if it is a collector.
	/// </summary>
	private void OnReclaim()
	{
		if (_placeableBehaviour is CollectorBehaviour)
		{
			CollectorBehaviour collectorBehaviour = _placeableBehaviour as CollectorBehaviour;
			collectorBehaviour.DoCollect();
		}
	}

	private void OnBeginDragCallback(IControlInput controlInput, PointerEventData eventData)
	{
		StartDrag(eventData);
	}

	private void OnDragEventCallback(IControlInput controlInput, PointerEventData eventData)
	{
		Drag(eventData);
	}

	private void OnEndDragCallback(IControlInput controlInput, PointerEventData eventData)
	{
		EndDrag();
	}

	private void OnBuildingAcceptEditCallback()
	{
		EndEdit(true);
	}

	private void OnBuildingCancelEditCallback()
	{
		EndEdit(false);
	}

	/// <summary>
	/// Turns the input component back on when the position update task finishes.
	/// </summary>
	private void OnUpdateMapItemsPositionTaskEndedCallback(TaskResult result)
	{
		_controlInput.enabled = true;
	}

	/// <summary>
	/// Maps the pointer to a terrain tile, adds the drag-start offset, updates the placement
	/// indicator, then moves the building; pointer positions off the terrain leave it where it is.
	/// </summary>
	private void UpdatePosition(Vector2 screenPosition)
	{
		TerrainTile tile = Singleton<BoardBehaviour>.Instance.Terrain.GetTile(screenPosition);
		if (tile != null)
		{
			int tileX = tile.X + _startTileX;
			int tileY = tile.Y + _startTileY;

			CheckCanPlaceBuildingInTilePosition(tileX, tileY);

			Singleton<BoardBehaviour>.Instance.MoveBuilding(_placeableBehaviour, tileX, tileY, false, true);
		}
	}

	/// <summary>
	/// Acts only when the board's selected instance has this building's id; otherwise the placement
	/// indicator is left untouched.
	/// </summary>
	private void CheckCanPlaceBuildingInTilePosition(int tileX, int tileY)
	{
		if (Singleton<BoardBehaviour>.Instance.SelectedInstance != null)
		{
			if (Singleton<BoardBehaviour>.Instance.SelectedInstance.Id == _placeableBehaviour.BuildingInstance.Id)
			{
				if (Singleton<BoardBehaviour>.Instance.CanPlaceBuilding(_placeableBehaviour, tileX, tileY))
				{
					// Marks the target tile as valid or invalid according to the board's
					// CanPlaceBuilding check.
					_placeableBehaviour.SetPlaceBuilding(true);
				}
				else
				{
					_placeableBehaviour.SetPlaceBuilding(false);
				}
			}
		}
	}

	/// <summary>
	/// Records the offset first and then moves, so the building keeps its place relative to the
	/// finger instead of snapping its tile onto the pointer.
	/// </summary>
	private void StartDrag(PointerEventData eventData)
	{
		if (_canDrag)
		{
			TerrainTile tile = Singleton<BoardBehaviour>.Instance.Terrain.GetTile(eventData.position);
			if (tile != null)
			{
				_startTileX = (_placeableBehaviour.TileX - tile.X);
				_startTileY = (_placeableBehaviour.TileY - tile.Y);

				UpdatePosition(eventData.position);
			}
		}
	}

	/// <summary>
	/// Moves the building, then computes edge panning.
	/// </summary>
	private void Drag(PointerEventData eventData)
	{
		if (_canDrag)
		{
			UpdatePosition(eventData.position);
			_pixelDistance = Vector2.zero;
			// Within 100 pixels of an edge, the overshoot into that band becomes the pan. For
			// example, with a width of 1080 and x = 1060, the value is 1060 - 980 = 80, or 16
			// after the division below. At x = 40 it is -60, giving -12.
			if (eventData.position.x > Screen.width - 100)
			{
				_pixelDistance.x = eventData.position.x - (Screen.width - 100);
			}
			else if (eventData.position.x < 100)
			{
				_pixelDistance.x = eventData.position.x - 100;
			}
			if (eventData.position.y > Screen.height - 100)
			{
				_pixelDistance.y = eventData.position.y - (Screen.height - 100);
			}
			else if (eventData.position.y < 100)
			{
				_pixelDistance.y = eventData.position.y - 100;
			}
			// Dividing by 5 scales the overshoot down to the amount Update pans per frame.
			_pixelDistance = _pixelDistance / 5.0f;
		}
	}

	/// <summary>
	/// Stops edge panning; the tile offset is reset even when dragging is off.
	/// </summary>
	private void EndDrag()
	{
		if (_canDrag)
		{
			_pixelDistance = Vector2.zero;
		}

		_startTileX = 0;
		_startTileY = 0;
	}

	/// <summary>
	/// Leaves edit mode by restoring colour, collider centre and sorting order, and disabling drag.
	/// </summary>
	public void EndEdit(bool accept)
	{
		_startTileX = 0;
		_startTileY = 0;
		StopEdit();
		_canDrag = false;

		_placeableBehaviour.SetOriginalColor();

		gameObject.GetComponent<BoxCollider>().center = Vector3.zero;
		_placeableBehaviour.SpriteRenderer.sortingOrder = SortingOrders.Buildings;
		_buying = false;
	}

	private void StopEdit()
	{
		_placeableBehaviour.SetOriginalColor();
	}

	/// <summary>
	/// Clears _blocked whatever the result. On success it looks the board behaviour up again by
	/// this building's instance id and deploys that, hides the skip popup and refreshes missions.
	/// On failure the building stays ready, so another tap retries.
	/// </summary>
	private void OnDeployBuildingTaskTaskEndedCallback(TaskResult result)
	{
		_blocked = false;

		DeployBuildingTaskResult deployBuildingTaskResult = result as DeployBuildingTaskResult;

		BuildingInstance buildingInstance = _placeableBehaviour.BuildingInstance;
		if (buildingInstance != null && deployBuildingTaskResult != null && deployBuildingTaskResult.IsOK)
		{
			PlaceableBehaviour newPlaceableBehaviour = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId(buildingInstance.Id);

			if (newPlaceableBehaviour != null)
			{
				newPlaceableBehaviour.Deploy();
			}
			Game.Screens.ScreenControllerMap.Controller.BuildingSkipInputBehaviour.Hidden();
			Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
		}
	}
}
