/*
 * Runs the zoo board scene as a singleton component. SetupBoard turns a ZooBoard model into placed
 * building, animal, terrain, road and people objects, and ResetBoard tears them down again. A
 * stack of zoo states (normal, buy, place from inventory, building edition, feeding and so on)
 * decides how input and camera events are handled. Edits made in edit states go into pending lists
 * of moves, inventory transfers and habitats created or destroyed. Those lists are sent to the
 * server in tasks or undone by RevertChanges, and task callbacks write the server's answer back
 * into the model. Init must run before SetupBoard, because SetupBoard uses the terrain, people and
 * input handler that Init creates.
 */
using Framework.Audio;
using Framework.Containers;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Maths;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Framework.GameServices.Leaderboard;
using Game.Board;
using Game.Board.People;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using Game.Screens;
using Game.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// SetupBoard fetches this BoxCollider and resizes it to cover the whole board, so the component
/// has to be on the same GameObject.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class BoardBehaviour : Singleton<BoardBehaviour>
{
    /// <summary>
    /// Delegate types for the board's events. Behaviours of placed buildings attach their own
    /// handlers to the building-related ones in NewBuilding and SetupBoard, and detach them in
    /// RemoveBuilding and ResetBoard.
    /// </summary>
    public delegate void BoardPushStateDelegate(eZooStates state);
    public delegate void BoardPopStateDelegate(eZooStates oldState, eZooStates newState);
    public delegate void BoardLoadedDelegate();
    public delegate void BoardUnLoadedDelegate();
    public delegate void NewBuildingDelegate(PlaceableBehaviour instance);
    public delegate void DeleteBuildingDelegate(PlaceableBehaviour instance);
    public delegate void BuildingSelectionDelegate(PlaceableBehaviour oldInstance, PlaceableBehaviour newInstance);
    public delegate void MoveInstanceDelegate(PlaceableBehaviour instance, bool purchased, bool goodPlace);
    public delegate void PlaceInstanceDelegate(PlaceableBehaviour instance);
    public delegate void RevertChangesDelegate();
    public delegate void RevertBuildingChangesDelegate(PlaceableBehaviour instance);

    /// <summary>
    /// These are multicast events. A handler that NewBuilding attached for one building is also
    /// called for every other building passed to the same event, so each building's handler gets
    /// all buildings' placements, moves, deletions and selection changes. OnBoardPushState and
    /// OnBoardPopState fire only after the state stack has already changed.
    /// </summary>
    public event BoardPushStateDelegate         OnBoardPushState;
    public event BoardPopStateDelegate          OnBoardPopState;
    /// <summary>
    /// OnBoardLoaded fires at the end of SetupBoard. OnBoardUnLoaded fires at the start of
    /// SetupBoard, and only when a board was already loaded, just before ResetBoard clears it.
    /// </summary>
    public event BoardLoadedDelegate            OnBoardLoaded;
    public event BoardUnLoadedDelegate          OnBoardUnLoaded;
    public event NewBuildingDelegate            OnNewBuilding;
    public event DeleteBuildingDelegate         OnDeleteBuilding;
    public event BuildingSelectionDelegate      OnBuildingSelection;
    public event MoveInstanceDelegate           OnMoveInstance;
    public event PlaceInstanceDelegate          OnPlaceInstance;
    public event RevertChangesDelegate          OnRevertChanges;
    public event RevertBuildingChangesDelegate  OnRevertBuildingChanges;

    /// <summary>
    /// Orthographic size that the camera zooms toward when a building is put down for placement.
    /// The zoom call receives the difference from the current size: starting at 7.5 (the size
    /// ResetBoard sets), the delta is 6.0 - 7.5 = -1.5.
    /// </summary>
    public const float k_PlaceBuildingZoom = 6.0f;

    /// <summary>
    /// SetupBoard reloads this from player prefs on every board load, so it always reflects the
    /// stored values at the time of the last load.
    /// </summary>
    public DailyAdsData dailyAdsData;

	/// <summary>
	/// When set, the next SetupBoard clears it and runs CreateRoads once. It is static, so it can
	/// be set before the board component exists or between loads.
	/// </summary>
	public static bool regenerateRoads = false;

#region Properties

	/// <summary>
	/// Lazily fetched from the document service under the "ZooDB" key and then cached. The service
	/// is asked again for as long as the cached reference is null.
	/// </summary>
	public ZooDatabase ZooDatabase
	{
		get
		{
			if (_zooDatabase == null)
				_zooDatabase = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");

			return _zooDatabase;
		}
	}

	/// <summary>
	/// Same lazy pattern as ZooDatabase, using the "Animal" key. CanBuyHybrid and
	/// GetNumAvailableHybridations read hybrid parent data from it.
	/// </summary>
	public AnimalDocument AnimalDoc
	{
		get
		{
			if (_animalDoc == null)
				_animalDoc = Singleton<DocumentService>.Instance.GetDocument<AnimalDocument>("Animal");

			return _animalDoc;
		}
	}

	/// <summary>
	/// Null between ResetBoard and the next SetupBoard. Width, Height, CurrentRoadType and
	/// CurrentBioma all dereference it.
	/// </summary>
	public ZooBoard ZooBoard
	{
		get
		{
			return _zooBoard;
		}
	}

    public GameUser User 
    { 
        get 
        { 
			return _gameUser; 
		} 
	}

    /// <summary>
    /// Top of the state stack. The stack starts with Normal, and PopState never removes its last
    /// entry, so there is always a state to read.
    /// </summary>
    public eZooStates ZooState
    {
        get
        {
            return _zooStatesStack[_zooStatesStack.Count - 1];
        }
    }

    public MissionManager MissionManager
    {
        get
        {
            return _missionManager;
        }
    }

	/// <summary>
	/// The setter stores the road type on the board model and switches the "Roads" layer texture to
	/// the enum's integer value. It needs the LayerManager that SetupBoard creates, which is why
	/// SetupBoard assigns the property to itself once that layer exists.
	/// </summary>
	public RoadType CurrentRoadType
	{
		get
		{
			return _zooBoard.RoadsType;
		}
		set
		{
            this._zooBoard.RoadsType = value;

			_tileManager.SetLayerTexture("Roads", (int)value);
		}
	}
    
    /// <summary>
    /// The setter clamps to 1..4 and turns the index into a single-bit bioma flag through
    /// CurrentBioma. For example, 3 gives 1 &lt;&lt; 3 = 8, and CurrentBioma then recomputes the
    /// same index from that flag.
    /// </summary>
    public int BiomaIndex
    {
        get
        {
            return _biomaIndex;
        }
        set
        {
            _biomaIndex = Mathf.Clamp(value, 1, 4);
            this.CurrentBioma = (BiomaType)(1 << _biomaIndex);
        }
    }

    /// <summary>
    /// The setter stores the flag on the board and recomputes _biomaIndex as its power-of-two
    /// exponent. It then picks the terrain material at index - 1: a flag of 4 gives exponent 2 and
    /// material slot 1. The material is only swapped when the terrain object has a MeshRenderer.
    /// </summary>
    public BiomaType CurrentBioma
    {
        get
        {
            return this._zooBoard.Bioma;
        }
        set
        {
            this._zooBoard.Bioma = value;
            _biomaIndex = MathUtils.GetExponentOfPower2((int)value);

            if (_terrainObject != null)
            {
                MeshRenderer mesh = _terrainObject.GetComponent<MeshRenderer>();
                if (mesh != null)
                {
                    mesh.sharedMaterial = _biomaMaterials[_biomaIndex - 1];
                }   
            }            
        }
    }

	/// <summary>
	/// Set only by SetupBoard. In visit mode, mission setup, stat baselines, saving, auto-collect
	/// on resume and currency-driven mission updates are all skipped.
	/// </summary>
	public bool IsVisitMode
    {
		get
        {
			return _visitMode;
		}
	}

	/// <summary>
	/// SetupBoard keeps this only in visit mode and sets it to null otherwise.
	/// </summary>
	public UserInfo ForeignerInfo
    {
		get
        {
			return _foreignerInfo;
		}
	}

	/// <summary>
	/// Returns Guid.Empty when there is no foreigner info, which covers every non-visit board.
	/// </summary>
	public System.Guid ForeignerGuid
    {
		get
        {
			if (_foreignerInfo != null)
            {
				return _foreignerInfo.UserGuid;
			}

			return System.Guid.Empty;
		}
	}

	/// <summary>
	/// Replaced by a new TerrainArea in Init and initialised against the tile manager in
	/// SetupBoard. Update calls it every frame, so Init must have run before the first Update.
	/// </summary>
	public TerrainArea Terrain
    {
		get
        {
			return _terrain;
		}
        set
        {
            _terrain = value;
        }
	}

    public ZooPeople      People
    { 
        get
        {
            return _people;
        }
        set
        {
            _people = value;
        }
    }

	public Texture2D[] RoadTilesTexture
    {
		get
        {
			return _roadTilesTexture;
		}
	}

	public GameObject TerrainObject
    {
		get
        {
			return _terrainObject;
		}
	}

	public Material[] BiomaMaterials
    {
		get
        {
			return _biomaMaterials;
		}
	}

	/// <summary>
	/// Stored here only. PushState and PopState drive the grid display through the terrain
	/// directly, without reading this flag.
	/// </summary>
	public bool ShowGrid
    {
		get
        {
			return _showGrid;
		}
		set
        {
			_showGrid = value;
		}
	}

	public ZooCameraBehaviour CameraBehaviour
    {
		get
        {
			return _cameraBehaviour;
		}
	}

	public Camera Camera3DGUI
    {
		get
        {
			return _camera3DGUI;
		}
	}
	/// <summary>
	/// Width and Height forward to the loaded ZooBoard and are in tiles. GetFreeTilePosition, the
	/// collider sizing and CreateRoads' road indices all depend on them.
	/// </summary>
	public int Width
    {
		get
        {
			return _zooBoard.Width;
		}
        set
        {
            _zooBoard.Width = value;
        }
	}
	public int Height
    {
		get
        {
			return _zooBoard.Height;
		}
        set
        {
            _zooBoard.Height = value;
        }
	}
#endregion

    /// <summary>
    /// Runtime state of the loaded board, refilled by Init and SetupBoard.
    /// </summary>
    private TerrainArea           _terrain;
    private bool                  _visitMode;
    private UserInfo              _foreignerInfo;
    private ZooDatabase           _zooDatabase;
    private AnimalDocument        _animalDoc;
    private ZooBoard              _zooBoard;
    private GameUser              _gameUser;
    private MissionManager        _missionManager;
    private BoardInputHandler     _inputHandler;
    /// <summary>
    /// Set by Save and consumed by the next Update, which calls SaveMap once. Several Save calls in
    /// the same frame therefore produce a single stats upload.
    /// </summary>
    private bool                  _markSaveMap;

    [SerializeField]
    private ZooCameraBehaviour    _cameraBehaviour;
    [SerializeField]
    private Camera                _camera3DGUI;
    [SerializeField]
    private GameObject            _terrainObject;

    /// <summary>
    /// Behaviour currently being bought or placed from inventory. ActiveBuyingBuilding sets it, and
    /// cancelling or a successful buy callback clears it. After a successful buy the behaviour
    /// moves to _lastBuyingBuilding, which the FromRepeat placement uses to put the next copy
    /// beside it.
    /// </summary>
    private PlaceableBehaviour    _buyingBuilding;
    private Archetype             _buyingBuildingAdditionalPurchase;
    private PlaceableBehaviour    _lastBuyingBuilding;
    private BuyStateInfo          _buyInfo;
    /// <summary>
    /// One record per building moved during BuildingEdition, created by RegisterMove with the
    /// original tile. RevertChanges uses the ToInventory flag to decide whether the building is
    /// moved back or recreated from inventory data.
    /// </summary>
    private List<BuildingChanges> _buildingChanges;
    private LayerManager          _tileManager;
    [SerializeField]
    private Material              _layerMaterial;
    private ZooPeople             _people;
    /// <summary>
    /// Snapshot of the zoo stats last sent to the server. UpdateServerZooStats diffs against it,
    /// and SetStartingZooStats and ClearStatChanges reset it.
    /// </summary>
    private ZooStats              _lastZooStats;
    /// <summary>
    /// Road type captured when a state is pushed and refreshed after SubmitChanges. RevertChanges
    /// writes it back, so unsubmitted road-type changes are undone.
    /// </summary>
    private RoadType              _pushedRoadType;
    /// <summary>
    /// Set when SetupBoard replaces an already loaded board. Update then turns missions back on
    /// after a short frame delay.
    /// </summary>
    private bool                  _zooRecharged;
    private int                   _missionActiveFrameCounter;

    [SerializeField]
    private       List<eZooStates> _zooStatesStack  = new List<eZooStates>() { eZooStates.Normal };
    /// <summary>
    /// Public and range-limited so it can be edited in the inspector. Update compares it with
    /// _lastBiomaIndex (initially -1, which forces an apply on the first frame) and applies the
    /// matching bioma whenever it changes.
    /// </summary>
    [Range(1, 4)]
    public        int             _biomaIndex       = 1;
    public        int             _lastBiomaIndex   = -1;

    [SerializeField]
    private Texture2D[] _roadTilesTexture = new Texture2D[3];
    [SerializeField]
    private Material[]  _biomaMaterials   = new Material[4];

    [SerializeField]
    private bool _showGrid = true;

    /// <summary>
    /// Set on pointer down and cleared by Update while the camera is moving. A click only selects a
    /// building if the camera did not pan since the press.
    /// </summary>
    private bool _cameraHold = true;
    
    /// <summary>
    /// Buildings on terrain tiles live in _placedBuildings, which is used for overlap, lookup and
    /// input. Buildings whose tile lies outside the terrain are kept in _placedExternalBuildings
    /// only, so they are positioned but never collision-checked.
    /// </summary>
    private List<PlaceableBehaviour> _placedBuildings = new List<PlaceableBehaviour>();
    private List<PlaceableBehaviour> _placedExternalBuildings = new List<PlaceableBehaviour>();

    /// <summary>
    /// Crossbreed id sent with a purchase. The buy callback frees the breeding slot that holds it.
    /// </summary>
    private System.Guid _buyFromCrossBreedId = System.Guid.Empty;


    /// <summary>
    /// Pending inventory transfers since the last submit, accept, cancel or revert. Moving an
    /// element one way and then back removes it from the opposite list instead of adding it to this
    /// one, so the two moves cancel out.
    /// </summary>
    private List<ArchetypeInstance> _elementsToInventory   = new List<ArchetypeInstance>();
    private List<ArchetypeInstance> _elementsFromInventory = new List<ArchetypeInstance>();

    /// <summary>
    /// Habitats removed to inventory and habitats newly created during the current edit session.
    /// RevertChanges rebuilds the former and deletes the latter.
    /// </summary>
    private List<ArchetypeInstance> _habitatsDestroyed = new List<ArchetypeInstance>();
    private List<ArchetypeInstance> _habitatsCreated   = new List<ArchetypeInstance>();

    /// <summary>
    /// Pool of "terrain for sale" button objects. UpdateRegionButtonsStatus reuses them in order
    /// and releases any surplus.
    /// </summary>
    private List<GameObject>        _regionButtons     = new List<GameObject>();

    #region Mono Events
	public override void Awake()
    {        
        base.Awake();
	}

    /// <summary>
    /// Collects the keys of every habitat and shop on the board and sends one auto-collect task. No
    /// task is sent when the board has neither. The result is handled by OnTaskAutoCollectEnded.
    /// </summary>
    public void AutoCollect()
    {
        //Collect from habitats and shops
        List<System.Guid> habitatIds = new List<System.Guid>();
        foreach(KeyValuePair<System.Guid, HabitatInstance> item in Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances)
        {
            habitatIds.Add(item.Key);
        } 
        
        List<System.Guid> shopIds = new List<System.Guid>();
        foreach(KeyValuePair<System.Guid, ShopInstance> item in Singleton<BoardBehaviour>.Instance.ZooBoard.ShopInstances)
        {
            shopIds.Add(item.Key);
        } 

        if(habitatIds.Count > 0 || shopIds.Count > 0)
        {
            AutoCollectTask task = new AutoCollectTask(new AutoCollectRequest(AutoCollectRequest.RequestType.DoAutoCollect, habitatIds, shopIds));
           
            task.OnTaskEnded += OnTaskAutoCollectEnded;
            Singleton<TaskManager>.Instance.AddTask(task);
        }
    }

    private bool _checkAutoCollect;
    /// <summary>
    /// On pause the current auto-collect setting is remembered. On resume, auto-collect runs only
    /// if it was enabled at the last pause and the board is not being visited.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            _checkAutoCollect = ZooBoard.AutoCollectEnabled;
        }

        if(pauseStatus==false && _checkAutoCollect && Singleton<BoardBehaviour>.Instance.IsVisitMode == false)
        {
            AutoCollect();
        }
    }

    /// <summary>
    /// Applies an auto-collect answer. Board habitats and shops whose ids appear in the response
    /// take the server's accumulated coins and accumulation date, and their behaviours are told to
    /// run their collect step. Ids that are not on the board are skipped. Nothing happens when the
    /// result is not OK.
    /// </summary>
    private void OnTaskAutoCollectEnded(TaskResult result)
    {
        AutoCollectTaskResult task = result as AutoCollectTaskResult;
        if (task.IsOK)
        {
            if (task.Response.NewServerUserState != null)
                ApplyNewServerUserState(task.Response.NewServerUserState);

            for (int i = 0; i < task.Response.HabitatsModified.Count; ++i)
            {
                HabitatInstance habitat = task.Response.HabitatsModified[i];

                if (Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances.ContainsKey(habitat.Id))
                {
                    ZooBoard.HabitatInstances[habitat.Id].LastCoinsAccumDate = habitat.LastCoinsAccumDate;
                    ZooBoard.HabitatInstances[habitat.Id].CoinsAccumulated = habitat.CoinsAccumulated;

                    HabitatBehaviour habitatBhv = (HabitatBehaviour)GetBehaviourByArchetypeInstanceId(habitat.Id);
                    if(habitatBhv)
                    {
                        habitatBhv.DoCollectFromServerAutoCollectResponse();
                    }
                
                    // Ends up holding the archetype of the last of the habitat's animals found on
                    // the board, or "NONE" when none is found. It is passed to the mission manager
                    // as the coin source.
                    string animalArch = "NONE";
                    foreach(System.Guid animalId in ZooBoard.HabitatInstances[habitat.Id].ListAnimalIds)
                    {
                        AnimalInstance animal = null;

                        if (Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(animalId, out animal))
                        {
                            animalArch = animal.ArchetypeID;
                        }
                    }

                    // Each modified habitat reports the response's whole collected coin total to
                    // the missions, once by animal archetype and once by habitat archetype.
                    if (task != null && task.Response.Collected != null)
                    {
                        Singleton<BoardBehaviour>.Instance.MissionManager.CoinsReclaimedFromAnimal(animalArch, task.Response.Collected.Coins);
                        Singleton<BoardBehaviour>.Instance.MissionManager.CoinsReclaimedFromBuilding(ZooBoard.HabitatInstances[habitat.Id].ArchetypeID, task.Response.Collected.Coins);
                    }
                }
            }

            // Shops get the same accumulation update as habitats, without any mission reporting.
            for (int i = 0; i < task.Response.ShopsModified.Count; ++i)
            {
                ShopInstance shop = task.Response.ShopsModified[i];

                if (Singleton<BoardBehaviour>.Instance.ZooBoard.ShopInstances.ContainsKey(shop.Id))
                {
                    ZooBoard.ShopInstances[shop.Id].LastCoinsAccumDate = shop.LastCoinsAccumDate;
                    ZooBoard.ShopInstances[shop.Id].CoinsAccumulated = shop.CoinsAccumulated;

                    ShopBehaviour shopBhv = (ShopBehaviour)GetBehaviourByArchetypeInstanceId(shop.Id);
                    if (shopBhv)
                    {
                        shopBhv.DoCollectFromServerAutoCollectResponse();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-frame order: terrain update, a pending stats save, delayed mission enabling, people
    /// simulation, camera-hold tracking, and finally the bioma change watch.
    /// </summary>
    private void Update()
    {
        this._terrain.Update();
        
        //Save map to server
        if (_markSaveMap)
        {
            _markSaveMap = false;
            SaveMap();
        }        
		
        // After a board reload, missions stay off until the counter exceeds 2. Starting from 0,
        // the counter goes to 1, 2 and 3 over three frames, and missions are enabled and refreshed
        // on the fourth frame.
        if (_zooRecharged && !MissionManager.MissionsEnabled)
        {
            if (_missionActiveFrameCounter > 2)
            {
                MissionManager.MissionsEnabled = true;
                this._missionManager.UpdateMissions(false);
            }
            else
            {
                ++_missionActiveFrameCounter;
            }
        }

        if (_people != null)
        {
            _people.Update();
        }
		// Any camera movement cancels the pending click, so releasing the pointer after a pan does
		// not select a building.
		if (_cameraBehaviour.IsMovingCamera)
        {
			_cameraHold = false;
		}

        // Picks up bioma index changes made directly on the public field and applies the matching
        // flag through CurrentBioma.
        if(_biomaIndex > 0 && _biomaIndex != this._lastBiomaIndex)
        {
            this._lastBiomaIndex = this._biomaIndex;
            Singleton<BoardBehaviour>.Instance.CurrentBioma = (BiomaType)(1 << _biomaIndex);
        }

    }


#endregion
    /// <summary>
    /// Destroys the object immediately instead of at the end of the frame.
    /// </summary>
    public void DestroyGameObject(GameObject obj)
    {
		DestroyImmediate(obj);
	}

    /// <summary>
    /// Creates the input handler, terrain and people objects that SetupBoard and Update rely on, so
    /// it has to run first. Each handler is removed before it is added, which leaves at most one
    /// subscription per handler on the same source if Init runs again.
    /// </summary>
    public void Init()
    {
       
		RegionInputBehaviour.OnBackgroundGridClickEvent += OnBackgroundGridClick;
        _inputHandler = new BoardInputHandler();
        _inputHandler.Init();

        _inputHandler.OnDown -= OnInputHandlerOnDown;
        _inputHandler.OnDown += OnInputHandlerOnDown;

        _inputHandler.OnClick -= OnInputHandlerOnClick;
        _inputHandler.OnClick += OnInputHandlerOnClick;

        _inputHandler.OnBeginDrag -= OnInputHandlerOnBeginDrag;
        _inputHandler.OnBeginDrag += OnInputHandlerOnBeginDrag;

        _inputHandler.OnDrag -= OnInputHandlerOnDrag;
        _inputHandler.OnDrag += OnInputHandlerOnDrag;

        _inputHandler.OnEndDrag -= OnInputHandlerOnEndDrag;
        _inputHandler.OnEndDrag += OnInputHandlerOnEndDrag;

        _buildingChanges = new List<BuildingChanges>();

		_terrain = new TerrainArea();

        _people = new ZooPeople();

        _cameraBehaviour.OnZoomOverTimeStart -= OnCameraBehaviourOnZoomOverTimeStart;
        _cameraBehaviour.OnZoomOverTimeStart += OnCameraBehaviourOnZoomOverTimeStart;
        _cameraBehaviour.OnCenterOverTimeProgress -= OnCameraOnCenterOverTimeProgress;
        _cameraBehaviour.OnCenterOverTimeProgress += OnCameraOnCenterOverTimeProgress;
    }

    /// <summary>
    /// Starts a purchase. A new building instance of the archetype's instance type gets a fresh id
    /// and Operative state and is added to the board model right away. AcceptBuyBuilding's callback
    /// or CancelBuyingBuilding later removes it. With an extra archetype (an animal for a habitat),
    /// the animal is shown at slot 0 and the returned behaviour is whatever AddAnimal returns.
    /// </summary>
    public PlaceableBehaviour PushStateBuyBuilding(BuyStateInfo buyInfo, System.Guid fromCrossBreedId, PlaceableArchetype archetype, Archetype extraArchetype)
    {
        _buyInfo = buyInfo;
        _buyFromCrossBreedId = fromCrossBreedId;  
        PlaceableBehaviour bhv = ObjectFactory.CreateBuilding(archetype);

        Type type = archetype.GetAssociatedInstanceType();
        bhv.BuildingInstance = Activator.CreateInstance(type) as BuildingInstance;
        bhv.BuildingInstance.ArchetypeID = archetype.Id;
        bhv.BuildingInstance.Id = System.Guid.NewGuid();
        bhv.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;

        _zooBoard.AddInstance(bhv.BuildingInstance);

        int tileX, tileY;

        // Repeat purchases go immediately to the right of the last bought building. Last at (10,4)
        // with width 3 gives (13,4). A target outside the board falls back to the free-tile scan.
        // This branch needs _lastBuyingBuilding, which only a successful buy callback sets.
        if (buyInfo == BuyStateInfo.FromRepeat)
        {
            tileX = _lastBuyingBuilding.BuildingInstance.X + _lastBuyingBuilding.Width;
            tileY = _lastBuyingBuilding.BuildingInstance.Y;

            if( tileX >= Width ||
                tileX < 0 ||
                tileY >= Height ||
                tileY < 0)
            {
                GetFreeTilePosition(bhv, out tileX, out tileY);  
            }
        }
        else
        {
            GetFreeTilePosition(bhv, out tileX, out tileY);
        }

        // PushState clears the selection, so the new building is selected only after the push. The
        // move is forced because the building has no previous tile to compare against.
        this.PushState(eZooStates.Buy);
        ActiveBuyingBuilding(bhv, extraArchetype);
        this.MoveBuilding(bhv, tileX, tileY, true, true);
        this.SelectedInstance = bhv.BuildingInstance;

        // The camera centers on the new building and zooms toward k_PlaceBuildingZoom by the
        // computed difference.
        CameraBehaviour.CenterOverTime(bhv.gameObject.transform.position, Vector3.zero);
        float zoomDif = k_PlaceBuildingZoom - CameraBehaviour.Camera.orthographicSize;
        CameraBehaviour.ZoomOverTime(true, zoomDif);

        if (extraArchetype != null)
        {
            bhv = AddAnimal(null, extraArchetype as AnimalArchetype, bhv, 0, false);
        }

        return bhv;
    }
    
    /// <summary>
    /// Clears any crossbreed id and places the inventory item in edition mode, so no state is
    /// pushed and nothing is submitted immediately.
    /// </summary>
    public PlaceableBehaviour PushStatePlaceBuildingFromInventory(BuyStateInfo buyInfo, ArchetypeInstance instance)
    {
        _buyInfo = buyInfo;
        _buyFromCrossBreedId = System.Guid.Empty;
        return PushStatePlaceUniqueElementFromInventory(instance, true);
    }

    /// <summary>
    /// Takes an item out of inventory. A building instance is reused with a new behaviour. An
    /// animal goes into a matching habitat that has a free slot, or, when no such habitat exists,
    /// into a new or reused habitat that is then placed like a building. Returns null when capacity
    /// is exceeded and also after an animal was added to an existing habitat, because no new
    /// building is created in those cases.
    /// </summary>
    public PlaceableBehaviour PushStatePlaceUniqueElementFromInventory(ArchetypeInstance instance, bool bIsInEditionMode)
    {
        _buyInfo = BuyStateInfo.FromInventory;
        _buyFromCrossBreedId = System.Guid.Empty;

        BuildingInstance buildingInstance = null;
        PlaceableBehaviour bhv = null;
        if (instance is BuildingInstance)
        {
            buildingInstance = (instance as BuildingInstance);

            bhv = ObjectFactory.CreateBuilding(buildingInstance.Archetype as PlaceableArchetype);
            bhv.BuildingInstance = buildingInstance;
            bhv.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
        }
        else if (instance is AnimalInstance)
        {
            AnimalInstance animalInstance = (instance as AnimalInstance);

            int animalPosition = 0;
            // The slot is the first empty entry of a habitat already holding this animal type, or
            // the list length when no entry is empty. An empty matching habitat gives slot 0.
            PlaceableBehaviour parentBehaviour = GetTargetPlaceableBehaviour(instance.Archetype as AnimalArchetype, out animalPosition);
            bool bHaveCap = HaveAnimalCapUpgrade(parentBehaviour);
            // Without the capacity upgrade, a habitat is limited to 3 animals. With two animals,
            // the slot is 2 and placement goes ahead. With three, the slot is 3 and the no-space
            // popup is shown instead.
            int MaxAnimalsInHabitat = bHaveCap ? Game.GameConstants.MaxAnimalsPerHabitat : 3;
            
            if (parentBehaviour != null)
            {
                if (animalPosition < 0 || animalPosition >= MaxAnimalsInHabitat)
                {
                    if (bHaveCap)
                    {
                        ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                        popup.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_TO_INVENTORY_NO_SPACE"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                        popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                    }
                    else
                    {
                        ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                        popup.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_NO_SPACE_FOURTH_ANIMAL"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                        popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                    }

                    return null;
                }
            }

            // If the same animal was sent to inventory earlier in this session, removing that
            // pending entry undoes the transfer instead of recording a new one.
            if (_elementsToInventory.Contains(instance))
            {
                _elementsToInventory.Remove(instance);
            }
            else
            {
                _elementsFromInventory.Add(instance);
            }

            if (parentBehaviour != null)
            {
                ZooBoard.ZooInventory.MoveFromInventory(instance.Id);
                ZooBoard.AddInstance(instance);

                AddAnimal(animalInstance, instance.Archetype as AnimalArchetype, parentBehaviour, animalPosition, true);
                (parentBehaviour.BuildingInstance as HabitatInstance).AddAnimalInstance(animalInstance);

                // Outside edition mode the change is sent immediately. Roads are validated, only
                // the first pending from-inventory element is mapped to the target habitat, and
                // every pending list is cleared after the task is queued.
                if (bIsInEditionMode == false && _elementsFromInventory.Count > 0)
                {
                    //Update list of updated roads.
                    List<int> affectedRoads = GetAffectedRoads();

                    ApplyRoadsValidate(affectedRoads);

                    //Buildings from inventory
                    SerializableDictionary<System.Guid, System.Guid> _animalsFromInventoryToHabitats = new SerializableDictionary<System.Guid, System.Guid>();
                    _animalsFromInventoryToHabitats.Add(_elementsFromInventory[0].Id, parentBehaviour.BuildingInstance.Id);

                    // Arguments follow the same order as in SubmitChanges. Only roads,
                    // from-inventory elements, the animal-to-habitat map and decoration data are
                    // filled in.
                    UpdateEditionModeTaskSendInfo sendInfo = new UpdateEditionModeTaskSendInfo(
                        new List<ArchetypeInstance>(),
                        affectedRoads,
                        new List<ArchetypeInstance>(),
                        _elementsFromInventory,
                        new List<ArchetypeInstance>(),
                        new List<ArchetypeInstance>(),
                        _animalsFromInventoryToHabitats,
                        new SerializableDictionary<System.Guid, System.Guid>(),
                        new List<ArchetypeInstance>(),
                        GetDecorationsImprovingHabitats(),
						new List<ArchetypeInstance>());

                    UpdateEditionModeTask task = new UpdateEditionModeTask(sendInfo);
                    task.OnTaskEnded += OnSubmitUpdateBuildings;
                    Singleton<TaskManager>.Instance.AddTask(task);

                    _buildingChanges.Clear();
                    _elementsToInventory.Clear();
                    _elementsFromInventory.Clear();
                    _habitatsCreated.Clear();
                    _habitatsDestroyed.Clear();
                }

            }
            else
            {
                // No habitat holds this animal type, so a habitat of the animal's HabitatID
                // archetype is created for it.
                ArchetypeDatabase database = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

                HabitatArchetype habitatInstanceArchetype = database.Habitats[(animalInstance.Archetype as AnimalArchetype).HabitatID];

                bhv = ObjectFactory.CreateBuilding(habitatInstanceArchetype);

                {
                    // Looks for a habitat destroyed in this session whose first animal, now in
                    // inventory, has the same archetype. If several match, the last one in the
                    // list is used. Reusing it keeps that habitat's instance data instead of
                    // creating a new one.
                    BuildingInstance buildingInstance2 = null;
                    foreach (ArchetypeInstance habitatInstanceInDestroy in _habitatsDestroyed)
                    {
                        HabitatInstance habitatToDestroyInstance = habitatInstanceInDestroy as HabitatInstance;

                        if (habitatToDestroyInstance.ListAnimalIdsCount > 0)
                        {
                            // The inventory dictionary is read with the indexer, so the destroyed
                            // habitat's first animal id must be in inventory. PushIntoInventory
                            // moves those animals there when the habitat is destroyed.
                            AnimalInstance animalToCreateInHabitat = this.ZooBoard.ZooInventory.AnimalInstances[habitatToDestroyInstance.ListAnimalIdsFirst];
                            if (animalToCreateInHabitat.ArchetypeID == animalInstance.ArchetypeID)
                            {
                                buildingInstance2 = habitatInstanceInDestroy as BuildingInstance;
                            }
                        }
                    }

                    // The reused instance is removed from the destroyed list so it is not reported
                    // as destroyed, and its old animal list is emptied before the new animal is
                    // added.
                    if (buildingInstance2 != null)
                    {
                        _habitatsDestroyed.Remove(buildingInstance2);
                        bhv.BuildingInstance = buildingInstance2;

                        (bhv.BuildingInstance as HabitatInstance).ListAnimalIds.Clear(); ;
                    }
                    else
                    {
                        // A brand-new habitat is recorded in _habitatsCreated so that
                        // RevertChanges can delete it and SubmitChanges can report it.
                        Type type = habitatInstanceArchetype.GetAssociatedInstanceType();
                        bhv.BuildingInstance = Activator.CreateInstance(type) as BuildingInstance;

                        _habitatsCreated.Add(bhv.BuildingInstance);
                    }

                    bhv.BuildingInstance.ArchetypeID = habitatInstanceArchetype.Id;
                    // Both the reused and the new habitat get a fresh id, so the instance never
                    // keeps the id it had before destruction.
                    bhv.BuildingInstance.Id = System.Guid.NewGuid();
                    bhv.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
                    (bhv.BuildingInstance as HabitatInstance).AddAnimalInstance(instance as AnimalInstance);
                }

                ZooBoard.AddInstance(bhv.BuildingInstance);

                buildingInstance = bhv.BuildingInstance;
            }
        }

        // Shared placement path for inventory buildings and newly made habitats. The instance
        // leaves inventory, and the behaviour is registered, moved to the first free tile,
        // selected and framed by the camera.
        if (buildingInstance != null && bhv != null)
        {
            // Decorations are moved with their own inventory call. Every other instance is moved
            // by id.
            if (instance is DecorationInstance)
            {
                ZooBoard.ZooInventory.MoveDecorationFromInventory(instance);
            }
            else
            {
                ZooBoard.ZooInventory.MoveFromInventory(instance.Id);
            }

            int tileX, tileY;

            GetFreeTilePosition(bhv, out tileX, out tileY);

            // In edition mode the caller is already in an edit state, so no PlaceFromInventory
            // state is pushed and cancelling the state does not revert this placement on its own.
            if (bIsInEditionMode == false)
            {
                PushState(eZooStates.PlaceFromInventory);
            }

            ActiveBuyingBuilding(bhv, null);
            MoveBuilding(bhv, tileX, tileY, true, true);
            SelectedInstance = bhv.BuildingInstance;

            CameraBehaviour.CenterOverTime(bhv.gameObject.transform.position, Vector3.zero);
            float zoomDif = k_PlaceBuildingZoom - CameraBehaviour.Camera.orthographicSize;
            CameraBehaviour.ZoomOverTime(true, zoomDif);

            AddAnimalsIfHabitat(bhv);

            // Only non-habitats go into the inventory transfer lists. Habitats are tracked through
            // _habitatsCreated and _habitatsDestroyed.
            if (!(bhv.BuildingInstance is HabitatInstance))
            {
                // A building sent to inventory in this session and brought back cancels that
                // transfer, and its move record is switched back to a normal move so a revert
                // repositions it instead of recreating it.
                if (_elementsToInventory.Contains(bhv.BuildingInstance))
                {
                    _elementsToInventory.Remove(bhv.BuildingInstance);

                    foreach (BuildingChanges item in _buildingChanges)
                    {
                        if (item.Building == bhv)
                        {
                            item.ToInventory = false;
                        }
                    }
                }
                else
                {
                    _elementsFromInventory.Add(bhv.BuildingInstance);
                }
            }

            if (OnPlaceInstance != null)
            {
                OnPlaceInstance(bhv);
            }
        }

        return bhv;
    }

    /// <summary>
    /// Shows only the first animal of the habitat's id list that exists on the board, at that
    /// entry's index, and then stops. With ids [empty, A, B] and A on the board, A is added at
    /// index 1 and B is not visited.
    /// </summary>
    private static void AddAnimalsIfHabitat(PlaceableBehaviour bhv)
    {
#region Add animals if habitat
        if(bhv.BuildingInstance is HabitatInstance)
        {
            HabitatInstance buildingInstance = (bhv.BuildingInstance as HabitatInstance);
            int index = 0;
            foreach(System.Guid animalId in buildingInstance.ListAnimalIds)
            {
                AnimalInstance animal = null;
                if(Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(animalId, out animal))
                {
                    Singleton<BoardBehaviour>.Instance.AddAnimal(animal, animal.Archetype as AnimalArchetype, bhv, index, false);
                    break;
                }

                index++;
            }
        }
#endregion
    }

    /// <summary>
    /// Pushes a state, clears the selection and remembers the road type for RevertChanges.
    /// FeedingAnimal blocks camera input.
    /// </summary>
    public void PushState(eZooStates state)
    {
        _zooStatesStack.Add(state);

        this.SelectedInstance = null;

        _pushedRoadType = ZooBoard.RoadsType;

        if (state == eZooStates.FeedingAnimal)
        {
            _cameraBehaviour.SetState(ZooCameraBehaviour.State.Block);
        }

        // The push has already happened, so ZooState equals state here and all four checks test
        // the new state. The edit states begin terrain edition. SilentEdition does so without
        // showing the grid or hiding people.
        if (state == eZooStates.BuildingEdition || 
            state == eZooStates.Buy || 
            this.ZooState == eZooStates.PlaceFromInventory || 
            this.ZooState == eZooStates.SilentEdition)
        {
            if(this.ZooState != eZooStates.SilentEdition)
            {
                _terrain.ShowGrid(true);
                _people.SetEnablePeople(false);
            }
            _terrain.BeginEdition();
        }

        if (OnBoardPushState != null)
        {
            OnBoardPushState(state);
        }
    }

    /// <summary>
    /// Pops only when the top of the stack matches, so a stale caller cannot pop someone else's
    /// state.
    /// </summary>
    public void PopState(eZooStates expectedState)
    {
        if (this.ZooState == expectedState)
        {
            this.PopState();
        }
    }
    /// <summary>
    /// Never pops the base state. Every pop first reverts all unsubmitted changes, so edits must be
    /// submitted or accepted before the state is popped if they are to be kept. The grid is hidden
    /// and the camera returns to normal for any popped state, while people and terrain edition are
    /// restored only for the edit states.
    /// </summary>
    public void PopState()
    {
        if (_zooStatesStack.Count > 1)
        {
            this.SelectedInstance = null;
            RevertChanges();

            _terrain.ShowGrid(false);
            _cameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);

            eZooStates poped = this.ZooState;
            _zooStatesStack.RemoveAt(_zooStatesStack.Count - 1);

            if (poped == eZooStates.BuildingEdition ||
                poped == eZooStates.Buy ||
                poped == eZooStates.PlaceFromInventory ||
                poped == eZooStates.SilentEdition)
            {
                if (poped != eZooStates.SilentEdition)
                {
                    _people.SetEnablePeople(true);
                }
                _terrain.EndEdition();              
            }

            if (OnBoardPopState != null)
            {
                OnBoardPopState(poped, this.ZooState);
            }
        }

    }

    /// <summary>
    /// Backing field for the selection. Only the setter below changes it, so its rules always
    /// apply.
    /// </summary>
    private ArchetypeInstance _selectedInstance;
    /// <summary>
    /// Assigning the same value does nothing, and the AdministrativeCenter archetype is never
    /// selectable. In BuildingEdition the selection, including a reset to null, only changes if the
    /// previously selected building stands where CanPlaceBuilding accepts it. A building left in an
    /// invalid spot therefore stays selected. Accepted changes end editing on the old building and
    /// start it on the new one.
    /// </summary>
    public ArchetypeInstance SelectedInstance
    {
        get 
        { 
            return _selectedInstance; 
        }
        set
        {
            
            if (value != _selectedInstance)
            {
                if ((value != null && value.ArchetypeID == "AdministrativeCenter") == false)
                {
                    ArchetypeInstance oldSelected = _selectedInstance;

                    if(oldSelected == null || 
                       this.ZooState != eZooStates.BuildingEdition ||
                       this.CanPlaceBuilding(this.GetPlaceableFromArchetypeInstance(oldSelected), oldSelected.X, oldSelected.Y))
                    {
                        _selectedInstance = value;
                        this.OnChangeSelection(value, oldSelected);
                    }

                }
            }
        }
    }

	/// <summary>
	/// Instantiates count arrow prefabs under the parent. Pass the returned array to
	/// RemoveTutorialArrows to release them.
	/// </summary>
	public GameObject[] CreateTutorialArrows(GameObject parent, int count)
    {
		GameObject[] result = new GameObject[count];
		for (int i = 0; i < count; i++)
        {
			result[i] = Singleton<GameObjectManager>.Instance.Instantiate(
                parent, 
                "main", 
                "Assets/Game/Prefabs/Main/GUI/Gui_TutorialArrow.prefab");
		}
		return result;
	}

	/// <summary>
	/// A null array is ignored. Each arrow is released through the same object manager that created
	/// it.
	/// </summary>
	public void RemoveTutorialArrows(GameObject[] arrows)
    {
		if (arrows != null)
        {
			for (int i = 0; i < arrows.Length; i++)
            {
				Singleton<GameObjectManager>.Instance.Release(arrows[i]);
			}
		}
	}

    /// <summary>
    /// Sends every pending edit in one task. Roads are validated into the board model first.
    /// Buildings moved but not sent to inventory are reported as moved, and animals entering or
    /// leaving inventory are mapped to their habitat, except habitats that are themselves created
    /// or destroyed in this session. All pending lists are then cleared and the pushed road type is
    /// updated, so a later pop or revert keeps what was submitted.
    /// </summary>
    public void SubmitChanges(ITask.OnTaskEndedDelegate onSubmit = null)
    {
        //Update list of updated roads.
        List<int> affectedRoads = GetAffectedRoads();

        ApplyRoadsValidate(affectedRoads);

        //Buildings from inventory
        List<ArchetypeInstance> movedBuildings = new List<ArchetypeInstance>();        
        foreach (BuildingChanges change in _buildingChanges)
        {
            if (change.ToInventory == false)
            {
                movedBuildings.Add(change.Building.BuildingInstance);
            }
        }

        SerializableDictionary<System.Guid, System.Guid> _animalsFromInventoryToHabitats = new SerializableDictionary<System.Guid, System.Guid>();
        foreach (ArchetypeInstance instance in _elementsFromInventory)
        {
            if (instance is AnimalInstance)
            {
                // The habitat is found by animal archetype, not by the animal's own id, so the
                // first placed habitat that holds that animal type is the one reported.
                int animalPosition = -1;
                HabitatBehaviour parentBehaviour = GetTargetPlaceableBehaviour(instance.Archetype as AnimalArchetype, out animalPosition) as HabitatBehaviour;
                if (parentBehaviour != null)
                {
                    if (_habitatsCreated.Contains(parentBehaviour.BuildingInstance) == false)
                    {
                        _animalsFromInventoryToHabitats.Add(instance.Id, parentBehaviour.BuildingInstance.Id);
                    }
                }
            }
        }

        SerializableDictionary<System.Guid, System.Guid> _animalsToInventoryToHabitats = new SerializableDictionary<System.Guid, System.Guid>();
        foreach (ArchetypeInstance instance in _elementsToInventory)
        {
            if (instance is AnimalInstance)
            {
                int animalPosition = -1;
                HabitatBehaviour parentBehaviour = GetTargetPlaceableBehaviour(instance.Archetype as AnimalArchetype, out animalPosition) as HabitatBehaviour;
                if (parentBehaviour != null)
                {
                    if (_habitatsDestroyed.Contains(parentBehaviour.BuildingInstance) == false)
                    {
                        _animalsToInventoryToHabitats.Add(instance.Id, parentBehaviour.BuildingInstance.Id);
                    }
                }
            }
        }

        UpdateEditionModeTaskSendInfo sendInfo = new UpdateEditionModeTaskSendInfo(
                movedBuildings, 
                affectedRoads, 
                _elementsToInventory, 
                _elementsFromInventory, 
                _habitatsCreated, 
                _habitatsDestroyed,
                _animalsFromInventoryToHabitats, 
				_animalsToInventoryToHabitats,
                new List<ArchetypeInstance>(), 
                GetDecorationsImprovingHabitats(), 
                new List<ArchetypeInstance>());

        UpdateEditionModeTask task = new UpdateEditionModeTask(sendInfo);
        task.OnTaskEnded += OnSubmitUpdateBuildings;
        if (onSubmit != null)
        {
            task.OnTaskEnded += onSubmit;
        }
        Singleton<TaskManager>.Instance.AddTask(task);

        // The placement sound plays only when the submission contains new habitats.
        if (_habitatsCreated.Count > 0)
        {
            Singleton<AudioManager>.Instance.CreateAudioAndPlay("main",
                "Assets/Game/Audio/UI/Building_place.wav",
                AudioChannels.SOUNDFX);
        }

        _buildingChanges.Clear();
        _elementsToInventory.Clear();
        _elementsFromInventory.Clear();
        _habitatsCreated.Clear();
        _habitatsDestroyed.Clear();

        _pushedRoadType = CurrentRoadType;
    }

    /// <summary>
    /// Undoes all unsubmitted edits, in this order: terrain; moved buildings back to their source
    /// tiles; destroyed habitats rebuilt; items sent to inventory recreated; items taken from
    /// inventory sent back; created habitats deleted; inventory-bound moved buildings repositioned.
    /// Pending lists are cleared and the road type restored at the end.
    /// </summary>
    public void RevertChanges()
    {
        this._terrain.RevertChanges();

        //Revert Buildings
        foreach (BuildingChanges item in _buildingChanges)
        {
            if(item.ToInventory == false)
            {
                TerrainTile tile = _terrain.GetTile(item.SourceX, item.SourceY);

                if (tile != null)
                {
                    item.Building.TileX = item.SourceX;
                    item.Building.TileY = item.SourceY;

                    // The offset grows with the larger footprint side. A 1x1 building gets 0 and
                    // sits on its tile's center. A 3x2 building gets 0.45254833 * 2 = 0.90509666
                    // on both axes.
                    float posOffset = 0.45254833f * (Mathf.Max(item.Building.Width, item.Building.Height) - 1);
                    item.Building.gameObject.transform.position = this.transform.TransformPoint(new Vector3(tile.Rect.center.x + posOffset, tile.Rect.center.y + posOffset));

                    BuildingInputBehaviour buildingInput = this.GetBuildingInputFromArchetypeInstance(item.Building.BuildingInstance);
                    if (buildingInput)
                    {
                        buildingInput.EndEdit(false);
                    }
                }
            }
        }

        // A destroyed habitat comes back as a new behaviour wrapping its old instance. Its animal
        // list is emptied here, and its animals return through the _elementsToInventory pass that
        // follows.
        foreach(ArchetypeInstance habitatInDestroy in _habitatsDestroyed)
        {
            HabitatBehaviour bhv = ObjectFactory.CreateBuilding(habitatInDestroy.Archetype as PlaceableArchetype) as HabitatBehaviour;
            bhv.BuildingInstance = habitatInDestroy as BuildingInstance;
            bhv.StartCollecting();
            bhv.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
            bhv.BuildingInstance.DateToInaugurate = TimeSpanGame.Now();
            bhv.Init();
            
            (bhv.BuildingInstance as HabitatInstance).ListAnimalIds.Clear();

            NewBuilding(bhv);

            TerrainTile tile = _terrain.GetTile(bhv.BuildingInstance.X, bhv.BuildingInstance.Y);
            if (tile != null)
            {
                bhv.TileX = habitatInDestroy.X;
                bhv.TileY = habitatInDestroy.Y;

                float posOffset = 0.45254833f * (Mathf.Max(bhv.Width, bhv.Height) - 1);
                bhv.gameObject.transform.position = this.transform.TransformPoint(new Vector3(tile.Rect.center.x + posOffset, tile.Rect.center.y + posOffset));

                BuildingInputBehaviour buildingInput = this.GetBuildingInputFromArchetypeInstance(bhv.BuildingInstance);
                if (buildingInput)
                {
                    buildingInput.EndEdit(false);
                }
            }

            _zooBoard.AddInstance(bhv.BuildingInstance);
        }

        // Each item sent to inventory in this session leaves inventory again. Animals rejoin a
        // habitat holding their type at the next free index, and buildings get a new behaviour at
        // their recorded X and Y.
        foreach (ArchetypeInstance instance in _elementsToInventory)
        {
            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveFromInventory(instance.Id);

            if (instance is AnimalInstance)
            {
                AnimalInstance animalInstance = (instance as AnimalInstance);

                int animalPosition = -1;
                HabitatBehaviour parentBehaviour = GetTargetPlaceableBehaviour(instance.Archetype as AnimalArchetype, out animalPosition) as HabitatBehaviour;

                // The slot is the habitat's current list count, so the returning animal is
                // appended after the existing ones.
                AddAnimal(animalInstance, instance.Archetype as AnimalArchetype, parentBehaviour, (parentBehaviour.BuildingInstance as HabitatInstance).ListAnimalIdsCount, false);
                (parentBehaviour.BuildingInstance as HabitatInstance).AddAnimalInstance(animalInstance);
            }
            else
            {
                PlaceableBehaviour bhv = ObjectFactory.CreateBuilding(instance.Archetype as PlaceableArchetype);
                bhv.BuildingInstance = instance as BuildingInstance;
                bhv.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
                
                ActiveBuyingBuilding(bhv, null);

                TerrainTile tile = _terrain.GetTile(instance.X, instance.Y);
                if (tile != null)
                {
                    bhv.TileX = instance.X;
                    bhv.TileY = instance.Y;

                    float posOffset = 0.45254833f * (Mathf.Max(bhv.Width, bhv.Height) - 1);
                    bhv.gameObject.transform.position = this.transform.TransformPoint(new Vector3(tile.Rect.center.x + posOffset, tile.Rect.center.y + posOffset));

                    BuildingInputBehaviour buildingInput = this.GetBuildingInputFromArchetypeInstance(bhv.BuildingInstance);
                    if (buildingInput)
                    {
                        buildingInput.EndEdit(false);
                    }
                }

                AddAnimalsIfHabitat(bhv);
                
                if (OnPlaceInstance != null)
                {
                    OnPlaceInstance(bhv);
                }
            }
        }

        // Items taken from inventory in this session go back. Animals lose their slot and
        // buildings lose their visual object.
        foreach (ArchetypeInstance instance in _elementsFromInventory)
        {
            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(instance.Id);

            if (instance is AnimalInstance)
            {
                int animalPosition = -1;
                PlaceableBehaviour parentBehaviour = GetTargetPlaceableBehaviour(instance.Archetype as AnimalArchetype, out animalPosition);

                HabitatInstance buildingInstance = parentBehaviour.BuildingInstance as HabitatInstance;
                int index = buildingInstance.ListAnimalIds.IndexOf(instance.Id);
                // RemoveAnimal empties the slot but keeps the list length, so the other animals'
                // slot indices do not change.
                RemoveAnimal(parentBehaviour, index);
            }
            else
            {
                PlaceableBehaviour placeableBehaviour = GetBehaviourByArchetypeInstanceId(instance.Id);
                ObjectFactory.DestroyVisualBuilding(placeableBehaviour.gameObject);

                if (OnDeleteBuilding != null)
                {
                    OnDeleteBuilding(placeableBehaviour);
                }
            }
        }

        foreach (ArchetypeInstance instance in _habitatsCreated)
        {
            PlaceableBehaviour placeableBehaviour = GetBehaviourByArchetypeInstanceId(instance.Id);

            ZooBoard.RemoveInstance(instance);
            ObjectFactory.DestroyVisualBuilding(placeableBehaviour.gameObject);

            if (OnDeleteBuilding != null)
            {
                OnDeleteBuilding(placeableBehaviour);
            }
        }

        //Restore the position of the tiles that they were out of the inventory
        foreach (BuildingChanges item in _buildingChanges)
        {
            if (item.ToInventory == true)
            {
                TerrainTile tile = _terrain.GetTile(item.SourceX, item.SourceY);

                if (tile != null)
                {
                    PlaceableBehaviour placeable = GetBehaviourByArchetypeInstanceId(item.BuildingInstance.Id);

                    placeable.TileX = item.SourceX;
                    placeable.TileY = item.SourceY;

                    float posOffset = 0.45254833f * (Mathf.Max(placeable.Width, placeable.Height) - 1);
                    placeable.gameObject.transform.position = this.transform.TransformPoint(new Vector3(tile.Rect.center.x + posOffset, tile.Rect.center.y + posOffset));
                    
                    BuildingInputBehaviour buildingInput = this.GetBuildingInputFromArchetypeInstance(item.BuildingInstance);
                    if (buildingInput)
                    {
                        buildingInput.EndEdit(false);
                    }
                }
            }
        }

        // Called once per recorded change. Every subscribed building handler is called for each
        // one.
        if (OnRevertBuildingChanges != null)
        {
            foreach (var item in _buildingChanges)
            {
                if(item.Building != null)
                {
                    OnRevertBuildingChanges(item.Building);
                }
            }
        }

        // Assigned through the property so the road layer texture changes back as well.
        this.CurrentRoadType = _pushedRoadType;

        _buildingChanges.Clear();
        _elementsToInventory.Clear();
        _elementsFromInventory.Clear();
        _habitatsCreated.Clear();
        _habitatsDestroyed.Clear();

        if (OnRevertChanges != null)
        {
            OnRevertChanges();
        }
    }

    /// <summary>
    /// Marks the behaviour as the pending purchase together with any extra archetype bought with
    /// it, then registers it like any other new building.
    /// </summary>
    private void ActiveBuyingBuilding(PlaceableBehaviour buildingBhv, Archetype additionalPurchase)
    {
        _buyingBuilding                   = buildingBhv;
        _buyingBuildingAdditionalPurchase = additionalPurchase;

        NewBuilding(buildingBhv);
    }

    /// <summary>
    /// Attaches the behaviour's handlers, adds it to the placed list and input handler, and then
    /// raises OnNewBuilding. Because it is already subscribed, the new building also receives its
    /// own creation event.
    /// </summary>
    private void NewBuilding(PlaceableBehaviour buildingBhv)
    {
        OnPlaceInstance                 += buildingBhv.OnPlaceBuilding;
        OnMoveInstance                  += buildingBhv.OnMoveInstance;
        OnNewBuilding                   += buildingBhv.OnNewBuilding;
        OnDeleteBuilding                += buildingBhv.OnDeleteBuilding;
        OnRevertBuildingChanges         += buildingBhv.OnRevertBuildingChanges;
        OnBuildingSelection             += buildingBhv.OnBuildingSelection;

        AddBuilding(buildingBhv);
        
        if (OnNewBuilding != null)
        {
            OnNewBuilding(buildingBhv);
        }
    }

    /// <summary>
    /// Sends the purchase. A habitat sends its extra archetype (the animal), while other buildings
    /// send their own. Roads are validated locally first, and a loading screen stays up until
    /// OnBuyMapItemShopTaskEndedCallback hides it. _buyingBuilding stays set until that callback
    /// runs.
    /// </summary>
    public void AcceptBuyBuilding()
    {
        if (_buyingBuilding != null)
        {
            Archetype purchaseBuildingArchetype = _buyingBuilding is HabitatBehaviour ? _buyingBuildingAdditionalPurchase : _buyingBuilding.BuildingInstance.Archetype;

            //Update list of updated roads.
            List<int> affectedRoads = GetAffectedRoads();

            ApplyRoadsValidate(affectedRoads);

            BuyMapItemShopTask task = new BuyMapItemShopTask(purchaseBuildingArchetype, 
                _buyingBuilding.TileX, 
                _buyingBuilding.TileY, 
                affectedRoads, 
                _buyFromCrossBreedId.ToString());
            task.OnTaskEnded += OnBuyMapItemShopTaskEndedCallback;
            Singleton<TaskManager>.Instance.AddTask(task);

            ScreenControllerServerLoading.Show();
        }

        _buyInfo = BuyStateInfo.Unknown;
    }

    /// <summary>
    /// Throws away the pending purchase: its model instance, its registration and its visual
    /// object, with a delete event to every subscriber. The state stack is left as it is.
    /// </summary>
    public void CancelBuyingBuilding()
    {
        if (_buyingBuilding != null)
        {
            _zooBoard.RemoveInstance(_buyingBuilding.BuildingInstance);

            if (OnDeleteBuilding != null)
            {
                OnDeleteBuilding(_buyingBuilding);
            }

            this.SelectedInstance = null; 

            RemoveBuilding(_buyingBuilding);
            ObjectFactory.DestroyVisualBuilding(_buyingBuilding.gameObject);

            _buyingBuilding = null;
        }

        _buyInfo = BuyStateInfo.Unknown;
    }

    /// <summary>
    /// Confirms an inventory placement. The list is walked backwards so RemoveAt does not shift
    /// entries not yet visited. Decorations are moved from the from-inventory list into their own
    /// created list. A task is sent only while a placement is pending, but all pending lists and
    /// the buy info are cleared in every case.
    /// </summary>
    public void AcceptPlaceFromInventory(ITask.OnTaskEndedDelegate onSubmit = null)
    {
        //Update list of updated roads.
        List<int> affectedRoads = GetAffectedRoads();

        ApplyRoadsValidate(affectedRoads);

        //Buildings from inventory
        List<ArchetypeInstance> createdDecorations = new List<ArchetypeInstance>();
        if (_buyingBuilding != null)
        {
			SerializableDictionary<System.Guid, System.Guid> _animalsFromInventoryToHabitats = new SerializableDictionary<System.Guid, System.Guid>();
			for (int i = _elementsFromInventory.Count - 1; i >= 0; i--)
			{
				ArchetypeInstance instance = _elementsFromInventory[i];
				if (instance is AnimalInstance)
				{
					int animalPosition = -1;
					HabitatBehaviour parentBehaviour = GetTargetPlaceableBehaviour(instance.Archetype as AnimalArchetype, out animalPosition) as HabitatBehaviour;
					if (parentBehaviour != null)
					{
						if (_habitatsCreated.Contains(parentBehaviour.BuildingInstance) == false)
						{
							_animalsFromInventoryToHabitats.Add(instance.Id, parentBehaviour.BuildingInstance.Id);
						}
					}
				}
				else if (instance is DecorationInstance)
				{
					createdDecorations.Add(instance);
					_elementsFromInventory.RemoveAt(i);
				}
			}
			
			UpdateEditionModeTaskSendInfo sendInfo = new UpdateEditionModeTaskSendInfo(
                new List<ArchetypeInstance>(), 
                affectedRoads, 
                new List<ArchetypeInstance>(), 
                _elementsFromInventory, 
                _habitatsCreated, 
                new List<ArchetypeInstance>(),
				_animalsFromInventoryToHabitats, 
				new SerializableDictionary<System.Guid, System.Guid>(), 
                new List<ArchetypeInstance>(), 
                GetDecorationsImprovingHabitats(), 
                createdDecorations);

			UpdateEditionModeTask task = new UpdateEditionModeTask(sendInfo);
            task.OnTaskEnded += OnSubmitUpdateBuildings;
            if (onSubmit != null)
            {
                task.OnTaskEnded += onSubmit;
            }
            Singleton<TaskManager>.Instance.AddTask(task);
        }

        _buildingChanges.Clear();
        _elementsToInventory.Clear();
        _elementsFromInventory.Clear();
        _habitatsCreated.Clear();
        _habitatsDestroyed.Clear();

        _buyInfo = BuyStateInfo.Unknown;
    }

    /// <summary>
    /// Undoes an inventory placement. A habitat's animals, or else the building itself, go back
    /// into inventory before the placement is torn down the same way as a cancelled purchase. All
    /// pending lists are cleared.
    /// </summary>
    public void CancelPlaceFromInventory()
    {   
        if (_buyingBuilding != null)
        {
            if (_buyingBuilding is HabitatBehaviour)
            {
                //Add the contents of habitat in to the inventory again.
                HabitatInstance habitatInstance = _buyingBuilding.BuildingInstance as HabitatInstance;
                foreach(System.Guid animalId in habitatInstance.ListAnimalIds)
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(animalId);
                }
            }
            else
            {
                //Add it again in the inventory
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(_buyingBuilding.BuildingInstance.Id);
            }
            
            _zooBoard.RemoveInstance(_buyingBuilding.BuildingInstance);

            if (OnDeleteBuilding != null)
            {
                OnDeleteBuilding(_buyingBuilding);
            }

            this.SelectedInstance = null; 

            RemoveBuilding(_buyingBuilding);
            ObjectFactory.DestroyVisualBuilding(_buyingBuilding.gameObject);

            _buyingBuilding = null;
        }

        _buildingChanges.Clear();
        _elementsToInventory.Clear();
        _elementsFromInventory.Clear();
        _habitatsCreated.Clear();
        _habitatsDestroyed.Clear();

        _buyInfo = BuyStateInfo.Unknown;
    }

    /// <summary>
    /// Loads a board model into the scene. Any previous board is reset first. Then the user,
    /// missions and stats are set up, a new LayerManager and the terrain are initialised, and a
    /// behaviour is created and placed for each placeable instance. Grid, roads, fences, input
    /// collider and people follow. After that, OnBoardLoaded fires, missions and stats are
    /// refreshed, and roads are rebuilt on request.
    /// </summary>
    public void SetupBoard(ZooBoard zoo, bool visitMode = false, UserInfo foreignerInfo = null)
    {
        //Sends an event to notify that the previous board is going to unload
        if (_zooBoard != null && OnBoardUnLoaded != null)
        {
            OnBoardUnLoaded();
        }

        ScreenControllerMap.Controller.SetVisitorMode(visitMode);
        ScreenControllerMapHUD.Controller.SetVisitorMode(visitMode);

        if (_zooBoard != null)
        {
            this.ResetBoard();
            _zooRecharged = true;
        }

        this.dailyAdsData = DailyAdsData.LoadFromPlayerPrefs(); 
       
        if (Singleton<DocumentService>.Instance)
        {
            _visitMode = visitMode;
            _foreignerInfo = visitMode ? foreignerInfo : null;

            _zooBoard = zoo;

            _gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            // Removing the handler before adding it keeps one subscription across repeated loads
            // of the same user document.
            _gameUser.Currency.OnCurrencyChangedEvent -= OnGameUserCurrencyChangedCallback;
            _gameUser.Currency.OnCurrencyChangedEvent += OnGameUserCurrencyChangedCallback;

            ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            CurrentBioma = zoo.Bioma;

            _missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
            _missionManager.ArchetypeDB = archetypeDB;
            _missionManager.ZooStats = _zooBoard.ZooStats;

            Condition.MissionManagerZooStats = _zooBoard.ZooStats;
            // A visited board sets no stat baseline and does not initialise missions, so its stats
            // are never uploaded.
            if (!IsVisitMode)
            {
                SetStartingZooStats(_zooBoard.ZooStats);

                _missionManager.Init();
            }

            // A new LayerManager component is added on every load. ResetBoard ends the previous
            // one but does not remove it.
            _tileManager = this.gameObject.AddComponent<LayerManager>();
            // The chunk size must match the divisor in GetChunkIdx.
            _tileManager.Init(Game.GameConstants.k_TerrainChunkSize, Width, Height, RoadTilesTexture);
            _tileManager.AddLayer("Grid", _layerMaterial, LayerManager.RenderingLayer.Grid);
            _tileManager.AddLayer("Roads", _layerMaterial, LayerManager.RenderingLayer.Grid);
            // Self-assignment that pushes the loaded road type into the newly added Roads layer.
            this.CurrentRoadType = this.CurrentRoadType;

            _terrain.Init(this, this.gameObject, _tileManager, OnRoadCreatedCallback, OnRoadClearedCallback);
            _terrain.ShowGrid(false);
            _people.Init(_terrain.GetDoorTile());

            // Instances are sorted by type. Habitats get handlers and their animals, decorations
            // are placed, and every other building kind is placed, initialised and stored in its
            // board slot. Animals, crops, breeds, investigations, missions and offers get no
            // object here. Placement uses setup mode, so overlap and region checks are skipped for
            // saved positions.
            foreach (var instance in _zooBoard.Instances.Values)
            {
                if (instance is HabitatInstance)
                {
                    HabitatInstance habitatInstanceIns = instance as HabitatInstance;

                    PlaceableBehaviour bhv = ObjectFactory.CreateBuilding(habitatInstanceIns.Archetype as PlaceableArchetype);
                    bhv.BuildingInstance = habitatInstanceIns;
                    (bhv as CollectorBehaviour).StartCollecting();

                    // Same subscriptions that NewBuilding makes, but without adding the building
                    // again or raising OnNewBuilding.
                    OnPlaceInstance                 += (bhv as HabitatBehaviour).OnPlaceBuilding;
                    OnMoveInstance                  += (bhv as HabitatBehaviour).OnMoveInstance;
                    OnNewBuilding                   += (bhv as HabitatBehaviour).OnNewBuilding;
                    OnDeleteBuilding                += (bhv as HabitatBehaviour).OnDeleteBuilding;
                    OnRevertBuildingChanges         += (bhv as HabitatBehaviour).OnRevertBuildingChanges;
                    OnBuildingSelection             += (bhv as HabitatBehaviour).OnBuildingSelection;

                    PlaceBuilding(bhv, habitatInstanceIns.X, habitatInstanceIns.Y, true);

                    // The index also counts null entries, so each animal keeps its saved slot: [A,
                    // null, B] puts A at 0 and B at 2.
                    int poss = 0;
                    foreach (AnimalInstance animalInstance in habitatInstanceIns.GetListAnimals())
                    {
                        if (animalInstance != null)
                        {
                            AnimalArchetype animalArchetype = null;

                            if (animalInstance != null)
                                animalArchetype = animalInstance.Archetype as AnimalArchetype;
                            else
                                animalArchetype = habitatInstanceIns.GetAnimalArchetype();

                            this.AddAnimal(animalInstance, animalArchetype, bhv, poss, false);
                        }

                        ++poss;
                    }
                }
                else if (instance is DecorationInstance)
                {
                    DecorationInstance decorationInstance = instance as DecorationInstance;
                    PlaceableBehaviour bhv = ObjectFactory.CreateBuilding(decorationInstance.Archetype as PlaceableArchetype);
                    bhv.BuildingInstance = decorationInstance;

                    PlaceBuilding(bhv, decorationInstance.X, decorationInstance.Y, true);
                }
                else if ((instance is AnimalInstance) != true &&
						(instance is CropInstance) != true &&
						(instance is BreedInstance) != true &&
						(instance is InvestigationInstance) != true &&
						(instance is MissionInstance) != true &&
						(instance is RescueMissionInstance) != true && 
						(instance is OfferInstance) != true)
				{
                    PlaceableArchetype placeArchetype = instance.Archetype as PlaceableArchetype;
                    PlaceableBehaviour bhv = ObjectFactory.CreateBuilding(placeArchetype);
                    bhv.BuildingInstance = instance as BuildingInstance;

                    PlaceBuilding(bhv, instance.X, instance.Y, true);
                    bhv.Init();

                    // Set Instance
                    if ((instance is GeneticReserveInstance) != false)
					{
						_zooBoard.GeneticReserve = instance as GeneticReserveInstance;
					}
					else if ((instance is BreedingCenterInstance) != false)
					{
						_zooBoard.BreedingCenter = instance as BreedingCenterInstance;
					}
					else if ((instance is WonderInstance) != false)
					{
						_zooBoard.Wonder = instance as WonderInstance;
					}
					else if ((instance is MailOfficeInstance) != false)
					{
						_zooBoard.MailOffice = instance as MailOfficeInstance;
					}
					else if ((instance is RescueTeamInstance) != false)
					{
						_zooBoard.RescueTeam = instance as RescueTeamInstance;
					}
					else if ((instance is HeadquartersInstance) != false)
					{
						_zooBoard.Headquarters = instance as HeadquartersInstance;
					}
				}
				else if (instance is RescueMissionInstance)
				{
					_zooBoard.CurrentRescueMission = instance as RescueMissionInstance;
				}
			}

            _terrain.SetupGrid();
            _terrain.SetupRoads();

            _terrain.BuildZooFences();

            //Set the board in the middle of the view
            BoxCollider inputCollider = GetComponent<BoxCollider>();
            // The collider covers the board in world units, scaled up fourfold and centered on the
            // board. A 40-tile-wide board gives 40 * 90.50967 / 100 = 36.20 and then a width of
            // 144.81, centered at 18.10.
            inputCollider.size = new Vector3(Width * 90.50967f / 100f, Height * 90.50967f / 100f, 0);
            inputCollider.size *= 4;
            inputCollider.center = new Vector3(Width * 90.50967f / 200f, Height * 90.50967f / 200f);

			// Only the owner's board shows buy buttons for regions and has its bought upgrades
			// loaded. A visited board releases any leftover buttons.
			if (!IsVisitMode)
			{
				UpdateRegionButtonsStatus();

				_zooBoard.BoughtUpgrades = _zooBoard.ZooStats.GetUpgradesBought();
			}
			else
			{
				ClearRegionButtons();
			}

			// The visited user's level drives the people simulation on a visited board, and the
			// owner's level otherwise.
			_people.Start(_foreignerInfo != null ? _foreignerInfo.UserLevel : _gameUser.Level);
        }
        
        if (OnBoardLoaded != null)
        {
            OnBoardLoaded();
        }

        _missionManager.UpdateMissions(false);

        _zooBoard.CheckStats();

		// Both the static request and the board's own reset flag can trigger a rebuild, so one
		// load may run CreateRoads twice.
		if (regenerateRoads)
        {
			regenerateRoads = false;
			this.CreateRoads(null);
		}
        if(_zooBoard.ResetRoads)
        {
            this.CreateRoads(null);
            _zooBoard.ResetRoads = false;
        }

    }

    /// <summary>
    /// Mission completion and level-up checks are blocked while visiting and while the mail office
    /// or reward screens are open.
    /// </summary>
    public bool CanCheckMissionsCompletedOrLevelUp()
    {
        if(this.IsVisitMode)
        {
            return false;
        }

        if(Singleton<ScreenManager>.Instance.IsScreenVisible<ScreenControllerMailOffice>() || Singleton<ScreenManager>.Instance.IsScreenVisible<ScreenControllerZooReward>())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tears down the loaded board. Habitat handlers are detached, every placed and external
    /// building is destroyed, people, terrain and tile layers are ended, and the camera returns to
    /// a fixed pose. _zooBoard is left null, so anything that reads the board fails until the next
    /// SetupBoard.
    /// </summary>
    public void ResetBoard()
    {
        HabitatBehaviour.VisitModeHabitatCapCoinsCount = 0;

        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv.BuildingInstance is HabitatInstance)
            {
                OnPlaceInstance -= (bhv as HabitatBehaviour).OnPlaceBuilding;
                OnMoveInstance -= (bhv as HabitatBehaviour).OnMoveInstance;
                OnNewBuilding -= (bhv as HabitatBehaviour).OnNewBuilding;
                OnDeleteBuilding -= (bhv as HabitatBehaviour).OnDeleteBuilding;
                OnRevertBuildingChanges -= (bhv as HabitatBehaviour).OnRevertBuildingChanges;
                OnBuildingSelection -= (bhv as HabitatBehaviour).OnBuildingSelection;
            }

            ObjectFactory.DestroyBuilding(bhv);
        }

		foreach (PlaceableBehaviour bhv in _placedExternalBuildings)
		{
			if (bhv.BuildingInstance is WonderInstance)
			{
				ObjectFactory.DestroyVisualWonder(bhv.gameObject);
			}
			else
			{
				ObjectFactory.DestroyBuilding(bhv);
			}
		}

		_people.End();

		_terrain.End(OnRoadCreatedCallback, OnRoadClearedCallback);
        _tileManager.End();

        _cameraBehaviour.gameObject.transform.localPosition = new Vector3(0.0f, 30.0f, -65.0f);
        _cameraBehaviour.Camera.orthographicSize = 7.5f;

        _placedBuildings.Clear();
		_placedExternalBuildings.Clear();

        _inputHandler.Clear();

        _zooBoard = null;
    }

    /// <summary>
    /// Uploads the change in zoo stats since the last snapshot, with no absolute stats. Visited
    /// boards are skipped.
    /// </summary>
    public void SaveMap()
    {
        if (!IsVisitMode)
        {
            this.UpdateServerZooStats(_zooBoard.ZooStats, new List<ZooStats.eStat>());
        }
    }

	/// <summary>
	/// Defers the save to the next Update, so callers can mark several changes and get one upload.
	/// </summary>
	public void Save()
    {
		_markSaveMap = true;
	}

    public void SaveUser()
    {
		
    }

    /// <summary>
    /// A building fits when the chunks under its four footprint corners are unlocked, it does not
    /// overlap another placed building (itself excluded by id), and the terrain accepts it.
    /// Rect.Overlaps needs strict overlap, so footprints that share only an edge, such as x 0..3
    /// and 3..5, are allowed.
    /// </summary>
    public bool CanPlaceBuilding(PlaceableBehaviour building, int tileX, int tileY)
    {
		if (building == null)
        {
			return false;
		}

		// Check if the area where the building is intersecting with another instance
		if (!IsChunkUnlocked(GetChunkIdx(tileX, tileY)) ||
			!IsChunkUnlocked(GetChunkIdx(tileX + building.Width - 1, tileY)) ||
			!IsChunkUnlocked(GetChunkIdx(tileX, tileY + building.Height - 1)) ||
			!IsChunkUnlocked(GetChunkIdx(tileX + building.Width - 1, tileY + building.Height - 1)))
        {
			return false;
		}

		Rect rect = new Rect(tileX, tileY, building.Width, building.Height);
		foreach (PlaceableBehaviour otherBuilding in _placedBuildings)
        {
            if(building.BuildingInstance.Id != otherBuilding.BuildingInstance.Id)
            {
			    Rect rectOtherBuilding = new Rect(otherBuilding.TileX, otherBuilding.TileY, otherBuilding.Width, otherBuilding.Height);

			    if (rect.Overlaps(rectOtherBuilding))
                {
				    return false;
			    }
            }
		}
		return _terrain.CanPlaceBuilding(building, tileX, tileY);
	}

    /// <summary>
    /// Setup mode skips the fit check. A building is registered the first time it is placed on the
    /// terrain. When the tile exists but the building does not fit, nothing moves and the method
    /// returns false. When the tile lies outside the terrain, the building is still positioned and
    /// kept as external, and the method also returns false.
    /// </summary>
    public bool PlaceBuilding(PlaceableBehaviour building, int tileX, int tileY, bool setupMode)
    {
        TerrainTile tile = _terrain.GetTile(tileX, tileY);
        if (tile != null)
        {
            if (setupMode || CanPlaceBuilding(building, tileX, tileY))
            {
                if (!_placedBuildings.Contains(building))
                {
                    OnAddBuilding(building);
                }

                building.TileX = tileX;
                building.TileY = tileY;

                float posOffset = 0.45254833f * (Mathf.Max(building.Width, building.Height) - 1);
                building.gameObject.transform.position = this.transform.TransformPoint(new Vector3(tile.Rect.center.x + posOffset, tile.Rect.center.y + posOffset));

                return true;
            }
        }
        if(tile == null)
        {
            // Off-terrain position from the tile coordinates alone: tile (50,0) gives a rect
            // starting at x 45.254835 with sides 0.90509665, and the footprint offset is then
            // added to its center.
            Rect rect = new Rect(tileX * 90.50967f / 100f, tileY * 90.50967f / 100f, 0.90509665f, 0.90509665f);
            float posOffset = 0.45254833f * (Mathf.Max(building.Width, building.Height) - 1);
            building.gameObject.transform.position = this.transform.TransformPoint(new Vector3(rect.center.x + posOffset, rect.center.y + posOffset));

            if (_placedExternalBuildings.Contains(building) == false)
            {
                _placedExternalBuildings.Add(building);
            }
        }

        return false;
    }

    /// <summary>
    /// True if any placed building of that archetype is in the given construction state. Inventory
    /// items are not counted.
    /// </summary>
    public bool HaveBuildingOnState(string archetypeId, BuildingInstance.eConstructionState state)
    {
        if (this._placedBuildings != null)
        {
            foreach (PlaceableBehaviour bhv in this._placedBuildings)
            {
                if (bhv.BuildingInstance != null && string.Equals(bhv.BuildingInstance.ArchetypeID, archetypeId) && bhv.BuildingInstance.ConstructionState == state)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A road tile can be edited only in an unlocked chunk and outside every building footprint. A
    /// 2x2 building at (4,4) blocks tiles 4..5 on both axes, while (6,4) stays editable.
    /// </summary>
    public bool CanEditRoad(int x, int y)
    {
        if(!IsChunkUnlocked(GetChunkIdx(x, y)))
        {
            return false;
        }

        Rect roadRect = new Rect(x, y, 1, 1);
        
        foreach (PlaceableBehaviour otherBuilding in _placedBuildings)
        {
            Rect rectOtherBuilding = new Rect(otherBuilding.TileX, otherBuilding.TileY, otherBuilding.Width, otherBuilding.Height);

            if (roadRect.Overlaps(rectOtherBuilding))
            {
                return false;
            }
           
        }

        return true;

    }
    
    /// <summary>
    /// Moves a building on the grid. The call does nothing when the tile is unchanged unless
    /// forced, and does nothing outside the edit states unless forced. The terrain keeps only
    /// buildings that sit on a valid spot: a building is removed from its old spot only if that
    /// spot was valid, and added at the new one only if the new one is valid. The visual object
    /// follows the target tile either way.
    /// </summary>
    public void MoveBuilding(PlaceableBehaviour building, int tileX, int tileY, bool bForce = false, bool removeRoads = true)
    {
        if (tileX == building.TileX && tileY == building.TileY && !bForce)
        {
            return;
        }

        if (this.ZooState == eZooStates.BuildingEdition || 
            this.ZooState == eZooStates.Buy || 
            this.ZooState == eZooStates.PlaceFromInventory || 
            bForce)
        {
            TerrainTile tile = _terrain.GetTile(tileX, tileY);
            if (tile != null)
            {
                // Only BuildingEdition records moves for revert and submit. Buy and inventory
                // placement track their building through _buyingBuilding and the inventory lists
                // instead.
                if(this.ZooState == eZooStates.BuildingEdition)
                {
                    RegisterMove(building, tileX, tileY);
                }

                if(building.IsSetPosition)
                {
                    bool canPlaceBuilding = this.CanPlaceBuilding(building, building.TileX, building.TileY);
                    if (canPlaceBuilding)
                    {
                        _terrain.RemoveBuilding(building, removeRoads);
                    }
                }

                building.TileX = tileX;
                building.TileY = tileY;

                bool canPlaceAtNewTile = this.CanPlaceBuilding(building, tileX, tileY);
                if (canPlaceAtNewTile)
                {
                    _terrain.AddBuilding(building);
                }

                float posOffset = 0.45254833f * (Mathf.Max(building.Width, building.Height) - 1);
                building.gameObject.transform.position = this.transform.TransformPoint(new Vector3(tile.Rect.center.x + posOffset, tile.Rect.center.y + posOffset));

                if (OnMoveInstance != null)
                {
                    // The second event argument is true for any building other than the one
                    // currently being bought.
                    bool movedFromInventory = _buyingBuilding == null || _buyingBuilding.BuildingInstance.Id != building.BuildingInstance.Id;
                    OnMoveInstance(building, movedFromInventory, canPlaceAtNewTile);
                }
            }
        }
    }

    /// <summary>
    /// Detaches handlers only for habitats, then unregisters the building. Returns false when it
    /// was not in the placed list, and callers such as PushIntoInventory stop in that case.
    /// </summary>
    public bool RemoveBuilding(PlaceableBehaviour building)
    {
        HabitatBehaviour habitat = building as HabitatBehaviour;

        if (habitat != null)
        {
            OnPlaceInstance -= habitat.OnPlaceBuilding;
            OnMoveInstance -= habitat.OnMoveInstance;
            OnNewBuilding -= habitat.OnNewBuilding;
            OnDeleteBuilding -= habitat.OnDeleteBuilding;
            OnRevertBuildingChanges -= habitat.OnRevertBuildingChanges;
            OnBuildingSelection -= habitat.OnBuildingSelection;
        }

        return OnRemoveBuilding(building);
    }

    /// <summary>
    /// Removes a habitat from terrain (roads included) and from the board, then validates the
    /// resulting road changes into the board model and returns them.
    /// </summary>
    public List<int> RemoveHabitatExternal(PlaceableBehaviour building)
    {
        List<int> roads = new List<int>();
        _terrain.RemoveBuilding(building, true);
        RemoveBuilding(building);

        //Update list of updated roads.
        roads = GetAffectedRoads();

        ApplyRoadsValidate(roads);

        return roads;
    }

    /// <summary>
    /// Rect.Contains includes the minimum edges and excludes the maximum ones, so a 2x2 building at
    /// (2,2) covers tiles 2 and 3 on each axis. Returns the first match in placement order.
    /// </summary>
    public PlaceableBehaviour GetBuildingAt(int tileX, int tileY)
    {
        Vector2 pos = new Vector2(tileX, tileY);
        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            Rect rect = new Rect(bhv.TileX, bhv.TileY, bhv.Width, bhv.Height);
            if (rect.Contains(pos))
            {
                return bhv;
            }
        }
        return null;
    }

    /// <summary>
    /// Scans row by row from (0,0) and returns the first tile where CanPlaceBuilding succeeds. Each
    /// probe checks every placed building, so the cost grows with the board area times the building
    /// count.
    /// </summary>
    private bool GetFreeTilePosition(PlaceableBehaviour buildingBehaviour, out int tileX, out int tileY)
    {
        tileX = 0;
        tileY = 0;

        bool hasPosition = false;
        for (int y = 0; !hasPosition && y < Height; ++y)
        {
            for (int x = 0; x < Width; ++x)
            {
                if (CanPlaceBuilding(buildingBehaviour, x, y))
                {
                    hasPosition = true;
                    tileX = x;
                    tileY = y;

                    return true;
                }
            }
        }

        if (hasPosition == false)
        {
            // No free tile was found: the item is placed at tile (5, 5).
            tileX = 5;
            tileY = 5;
        }
        
        return hasPosition;
    }

    /// <summary>
    /// Filters the placed buildings by behaviour type. Inventory and external objects are not
    /// included.
    /// </summary>
    public List<DecorationBehaviour> GetDecorationList()
    {
        List<DecorationBehaviour> lstDecorations = new List<DecorationBehaviour>();

        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv is DecorationBehaviour)
            {
                lstDecorations.Add(bhv as DecorationBehaviour);
            }
        }

        return lstDecorations;
    }

    public GameObject GetChunkGameObject(int chunkIdx)
    {
        return _terrain.GetChunkGameObject(chunkIdx);
    }

	/// <summary>
	/// Integer division maps a tile to its chunk. With a chunk size of 8 and 5 chunks per row, tile
	/// (17,9) gives 17/8 = 2 plus 5 * (9/8 = 1), which is chunk 7.
	/// </summary>
	public int GetChunkIdx(int tileX, int tileY)
	{
		return tileX / Game.GameConstants.k_TerrainChunkSize + (_terrain.ChunksPerRow) * (tileY / Game.GameConstants.k_TerrainChunkSize);
	}

	public bool IsChunkUnlocked(int chunkIdx)
	{
		return ZooBoard.RegionMap.IsUnlocked(chunkIdx);
    }

    public bool CanChunkBuy(int chunkIdx)
    {
        return ZooBoard.RegionMap.CanBuy(chunkIdx);
    }

	/// <summary>
	/// Regions are redrawn only when the board model reports that the unlock succeeded.
	/// </summary>
	public void UnlockChunk(int chunkIdx)
	{
		if (ZooBoard.RegionMap.UnlockRegion(chunkIdx))
		{
			_terrain.UpdateRegions();
		}
	}

    public int GetunlockedRegionCount()
    {
        return ZooBoard.RegionMap.GetUnlockedRegionCount();
    }

    /// <summary>
    /// Finds a habitat for an animal archetype among the placed habitats of its HabitatID. An empty
    /// one returns at once with slot 0. Otherwise only habitats already holding the same animal
    /// type qualify, and the slot is their first empty entry or the list length: [A, null, A] gives
    /// 1, [A, A] gives 2. The slot can exceed a habitat's capacity, and callers check the limits.
    /// </summary>
    public PlaceableBehaviour GetTargetPlaceableBehaviour(AnimalArchetype animalArchetype, out int animalPosition)
    {
        animalPosition = -1;

        foreach (PlaceableBehaviour bb in _placedBuildings)
        {
            if ((bb.BuildingInstance is HabitatInstance) && bb.BuildingInstance.ArchetypeID.Equals(animalArchetype.HabitatID))
            {
                HabitatInstance habitatInstance = bb.BuildingInstance as HabitatInstance;
                if (habitatInstance.ListAnimalIdsCount == 0)
                {
                    animalPosition = 0;
                    return bb;
                }
                else
                {
                    List<AnimalInstance> animals = habitatInstance.GetListAnimals();
                    int pos = -1;
                    PlaceableBehaviour targetBehaviour = null;
                    for (int i = 0; i < animals.Count; ++i)
                    {
                        AnimalInstance animalInstance = animals[i];
                        if (animalInstance == null && pos == -1)
                        {
                            pos = i;
                        }
                        else if (animalInstance != null && animalInstance.ArchetypeID.Equals(animalArchetype.Id))
                        {
                            targetBehaviour = bb;
                        }
                    }
                    if (targetBehaviour != null)
                    {
                        animalPosition = pos;
                        if (animalPosition == -1)
                            animalPosition = animals.Count;
                        return targetBehaviour;
                    }
                }
            }
        }

        return null;
    }

    public PlaceableBehaviour AddAnimal(AnimalInstance animalInstance, AnimalArchetype animalArchetype, PlaceableBehaviour placeableBehaviourParent, int animalPosition, bool showWelcome)
    {
        Vector3 dummy;
        return AddAnimal(animalInstance, animalArchetype, placeableBehaviourParent, animalPosition, showWelcome, out dummy);
    }

    /// <summary>
    /// A null parent is looked up by archetype, and that lookup overwrites the passed position. An
    /// out-of-range position leaves the parent unchanged and shows nothing. All animals of a
    /// habitat share one AnimalBehaviour, created on first use and parented at the habitat's local
    /// origin.
    /// </summary>
    public PlaceableBehaviour AddAnimal(AnimalInstance animalInstance, AnimalArchetype animalArchetype, PlaceableBehaviour placeableBehaviourParent, int animalPosition, bool showWelcome, out Vector3 worldPos)
    {
        worldPos = Vector3.zero;

        if(placeableBehaviourParent == null)
        {
            placeableBehaviourParent = this.GetTargetPlaceableBehaviour(animalArchetype, out animalPosition);
        }

        if (animalPosition < 0 || animalPosition >= Game.GameConstants.MaxAnimalsPerHabitat)
        {
            return placeableBehaviourParent;
        }

        if (placeableBehaviourParent != null)
        {
            AnimalBehaviour animalBehaviour = placeableBehaviourParent.gameObject.SearchForComponentByGameObject<AnimalBehaviour>();

            if(animalBehaviour == null)
            {
                animalBehaviour = ObjectFactory.CreateAnimal(animalArchetype);
                animalBehaviour.transform.SetParent(placeableBehaviourParent.transform, false);
                animalBehaviour.transform.localPosition = Vector3.zero;
                animalBehaviour.transform.localEulerAngles = Vector3.zero;
            }            

            animalBehaviour.AddAnimal(animalInstance, animalArchetype, animalPosition, false, showWelcome, out worldPos);

        }

        return placeableBehaviourParent;
    }

    /// <summary>
    /// Removes the animal's visual and empties its model slot without shortening the list. The
    /// parent has to be a habitat whose object holds an AnimalBehaviour.
    /// </summary>
    public PlaceableBehaviour RemoveAnimal(PlaceableBehaviour placeableBehaviourParent, int animalPos)
    {
        if (placeableBehaviourParent != null)
        {
            AnimalBehaviour animalBehaviour = null;

            animalBehaviour = placeableBehaviourParent.gameObject.SearchForComponentByGameObject<AnimalBehaviour>();

            animalBehaviour.RemoveAnimal(animalPos);

            HabitatBehaviour habitatBehaviour = placeableBehaviourParent as HabitatBehaviour;
            (habitatBehaviour.BuildingInstance as HabitatInstance).ListAnimalIds[animalPos] = System.Guid.Empty;
        }

        return placeableBehaviourParent;
    }

    /// <summary>
    /// Only the board's habitats of the archetype's HabitatID are searched. Inventory animals do
    /// not count.
    /// </summary>
    public bool HasHabitatWithAnimal(AnimalArchetype animalArchetype)
    {
        foreach (HabitatInstance habitatInstance in _zooBoard.HabitatInstances.Values)
        {
            if (habitatInstance.ArchetypeID.Equals(animalArchetype.HabitatID))
            {
                foreach (var animalInstance in habitatInstance.GetListAnimals())
                {
                    if (animalInstance != null && animalInstance.ArchetypeID.Equals(animalArchetype.Id))
                    {              
                        return true;                       
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts animals of one archetype in habitats and then in inventory. For the two archetype ids
    /// named in the checks, only animals marked as bought in the shop are counted. The out flag is
    /// true when none are in habitats but some are in inventory: 0 placed and 2 stored gives 2 and
    /// true.
    /// </summary>
    public static int GetAnimalCount(ZooBoard zooBoard, AnimalArchetype animalArchetype, out bool bAllInInventory)
    {
        bAllInInventory = false;

        int num = 0;

        foreach (HabitatInstance habitatInstance in zooBoard.HabitatInstances.Values)
        {
            if (habitatInstance.ArchetypeID.Equals(animalArchetype.HabitatID))
            {
                foreach (var animalInstance in habitatInstance.GetListAnimals())
                {
                    if (animalInstance != null && animalInstance.ArchetypeID.Equals(animalArchetype.Id))
                    {
                        if((animalArchetype.Id != "Trotuman" && animalArchetype.Id != "Vakypandy") || (animalInstance as AnimalInstance).IsSpecialAnimalGetByShop)
                        {
                            ++num;
                        }   
                    }
                }
            }
        }

        int ZooHabitatNumber = num;

        foreach (AnimalInstance animalInstance in zooBoard.ZooInventory.AnimalInstances.Values)
        {
            if (animalInstance.ArchetypeID == animalArchetype.Id)
            {
                if ((animalArchetype.Id != "Trotuman" && animalArchetype.Id != "Vakypandy") || animalInstance.IsSpecialAnimalGetByShop)
                {
                    ++num;
                }
            }
        }

        if (ZooHabitatNumber == 0 && num > 0)
        {
            bAllInInventory = true;
        }

        return num;
    }

	/// <summary>
	/// The placed count comes from the board's per-archetype counter, and a missing key leaves it
	/// at 0. Inventory copies are added afterwards, and the flag follows the same rule as
	/// GetAnimalCount.
	/// </summary>
	public static int GetBuildingCount(ZooBoard zooBoard, BuildingArchetype buildingArchetype, out bool bAllInInventory)
	{
		bAllInInventory = false;

        int num = 0;
        zooBoard.NumBuildingInstancesByArchetypeId.TryGetValue(buildingArchetype.Id, out num);

        int ZooHabitatNumber = num;

		foreach (BuildingInstance item in zooBoard.ZooInventory.BuildingInstances.Values)
		{
			if (item.ArchetypeID == buildingArchetype.Id)
			{
				++num;
			}
		}

		if (ZooHabitatNumber == 0 && num > 0)
		{
			bAllInInventory = true;
		}

		return num;
	}

	/// <summary>
	/// Same count as the static overload on the current board, but every animal of the archetype is
	/// counted without the shop-only rule.
	/// </summary>
	public int GetAnimalCount(AnimalArchetype animalArchetype, out bool bAllInInventory)
    {
		bAllInInventory = false;

        int num = 0;

        foreach (HabitatInstance habitatInstance in _zooBoard.HabitatInstances.Values)
        {
            if (habitatInstance.ArchetypeID.Equals(animalArchetype.HabitatID))
            {
                foreach (AnimalInstance animalInstance in habitatInstance.GetListAnimals())
                {
                    if (animalInstance != null && animalInstance.ArchetypeID.Equals(animalArchetype.Id))
                    {
                        ++num;
                    }
                }
            }
        }

        int ZooHabitatNumber = num;

        foreach (AnimalInstance animalInstance in ZooBoard.ZooInventory.AnimalInstances.Values)
        {
            if (animalInstance.ArchetypeID == animalArchetype.Id)
            {
                ++num;
            }
        }

        if (ZooHabitatNumber == 0 && num > 0)
        {
			bAllInInventory = true;
        }
        
        return num;
    }

    /// <summary>
    /// Only animals in placed habitats are searched. Returns null for inventory animals and unknown
    /// ids.
    /// </summary>
    public AnimalInstance GetAnimalInstance(System.Guid animalInstanceGuid)
    {
        foreach (HabitatInstance habitatInstance in _zooBoard.HabitatInstances.Values)
        {
            foreach (AnimalInstance animalInstance in habitatInstance.GetListAnimals())
            {
                if (animalInstance != null)
                {
                    System.Guid instanceId = animalInstance.Id;
        
                    if (instanceId.Equals(animalInstanceGuid))
                    {
                        return animalInstance;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The position counts null entries too, so it matches the animal's slot index when the
    /// habitat's AnimalBehaviour rechecks its rarity.
    /// </summary>
    public void UpdateAnimalSkin(System.Guid animalID)
    {
        //Find the habitat where is this animal
        foreach(HabitatInstance habitat in _zooBoard.HabitatInstances.Values)
        {
            int position = 0;
            foreach(AnimalInstance animal in habitat.GetListAnimals())
            {
                if (animal != null)
                {
                    if(animal.Id.Equals(animalID))
                    {
                        PlaceableBehaviour listenerPlaceableBehaviour = GetBehaviourByArchetypeInstanceId(habitat.Id);
                        if(listenerPlaceableBehaviour != null)
                        {
                            AnimalBehaviour listenerAnimalBehaviour = listenerPlaceableBehaviour.gameObject.SearchForComponentByGameObject<AnimalBehaviour>();
                            if(listenerAnimalBehaviour != null)
                            {
                                listenerAnimalBehaviour.CheckAnimalRarity(animal, position);
                            }
                        }
                    }
                }
                ++position;
            }
        }
    }

    /// <summary>
    /// Applies server feeding data. If either the current food or level is above the new value,
    /// both are overwritten. Then, below the database's maximum level, food is set and the level
    /// raised up to the new level. Level 2 with new level 4 ends at 4. The habitat's animal visual
    /// is refreshed at that slot only in this second branch.
    /// </summary>
    public void FeedAnimal(System.Guid guid, float fNewFood, int nNewLevel)
    {
        foreach (HabitatInstance habitatInstance in _zooBoard.HabitatInstances.Values)
        {
            int position = 0;
            foreach (AnimalInstance animalInstance in habitatInstance.GetListAnimals())
            {
                if (animalInstance != null)
                {
                    System.Guid instanceId = animalInstance.Id;

                    if (instanceId.Equals(guid))
                    {
                        if (animalInstance.Food > fNewFood || animalInstance.Level > nNewLevel)
                        {
                            animalInstance.Food = fNewFood;
                            animalInstance.Level = nNewLevel;
                        }
                        AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;
                        if (animalInstance.Level < ZooDatabase.GetGlobalParam("MaxAnimalLevel"))
                        {
                            animalInstance.Food = fNewFood;
                            while(animalInstance.Level < nNewLevel)
                            {
                                animalInstance.Level++;
                            }

                            PlaceableBehaviour listenerPlaceableBehaviour = GetBehaviourByArchetypeInstanceId(habitatInstance.Id);
                            if(listenerPlaceableBehaviour != null)
                            { 
                                AnimalBehaviour animalBehaviour = listenerPlaceableBehaviour.gameObject.SearchForComponentByGameObject<AnimalBehaviour>();
                    
                                if (animalBehaviour != null)
                                {
                                    animalBehaviour.AddAnimal(animalInstance, animalArchetype, position, false, false);
                                }
                            }
                        }
                    }
                }
                ++position;
            }
        }
    }

	/// <summary>
	/// A hybrid counts as unlocked when its per-archetype hybridation stat is above zero.
	/// </summary>
	public bool IsHybridUnlocked(AnimalArchetype animalArchetype)
	{
        return this._zooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HybridationsUnlocked, animalArchetype.Id) > 0;
	}

	/// <summary>
	/// Compares the ADN points stored for the hybrid's father and mother, with 0 for a missing
	/// entry, against their required amounts. With father 12 against 10 and mother 3 against 5, the
	/// result is false. Archetypes without hybrid data are never buyable.
	/// </summary>
	public bool CanBuyHybrid(AnimalArchetype animalArchetype)
    {
        AnimalDocument.HybridData hybridData;
        if (this.AnimalDoc.ChildrenData.TryGetValue(animalArchetype.Id, out hybridData))
        {
            int numAdnFather;
            if (this._zooBoard.AdnInfo != null && this._zooBoard.AdnInfo.ContainsKey(hybridData.Father))
            {
                numAdnFather = (int)this._zooBoard.AdnInfo[hybridData.Father].AdnPoints;
            }
            else
            {
                numAdnFather = 0;
            }

            int numAdnMother;
            if (this._zooBoard.AdnInfo != null && this._zooBoard.AdnInfo.ContainsKey(hybridData.Mother))
            {
                numAdnMother = (int)this._zooBoard.AdnInfo[hybridData.Mother].AdnPoints;
            }
            else
            {
                numAdnMother = 0;
            }

            if(numAdnFather >= hybridData.FatherFreed && numAdnMother >= hybridData.MotherFreed)
            {
                return true;
            }
        }

        return false;
    }

	/// <summary>
	/// Returns the ids of hybrid archetypes that exist in the archetype database and are unlocked.
	/// </summary>
	public List<string> GetNumAvailableHybridations()
	{
		List<string> availableHybridations = new List<string>();
        ArchetypeDatabase archetypeDocument = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

		foreach (string animalId in this.AnimalDoc.ChildrenData.Keys)
		{
            AnimalArchetype arch = null;
            if(archetypeDocument.Animals.TryGetValue(animalId, out arch) && this.IsHybridUnlocked(arch))
			{
				availableHybridations.Add(animalId);
			}
		}

		return availableHybridations;
	}
    
	/// <summary>
	/// Highest level among placed animals of the archetype. Returns 0 when none are placed, which
	/// fails any positive hybridation requirement.
	/// </summary>
	public int MaxAnimalLevelInHabitat(AnimalArchetype animalArchetype)
    {
        int maxLevel = 0;
        foreach (HabitatInstance habitatInstance in _zooBoard.HabitatInstances.Values)
        {
            foreach (ArchetypeInstance animalInstance in habitatInstance.GetListAnimals())
            {
                if (animalInstance != null && animalInstance.ArchetypeID.Equals(animalArchetype.Id))
                {
                    maxLevel = animalInstance.Level > maxLevel ? animalInstance.Level : maxLevel;
                }
            }
        }
        return maxLevel;
    }

	public bool HaveAnimalInHabitatForHybridation(AnimalArchetype animalArchetype)
	{
		int minLevelToHybridate = (int)this.ZooDatabase.GlobalParams["RequiredForLevelHybridation"];
		return this.MaxAnimalLevelInHabitat(animalArchetype) >= minLevelToHybridate;
    }

    /// <summary>
    /// True only for a habitat whose archetype's habitat type has the capacity upgrade among the
    /// board's bought upgrades. A null behaviour or instance gives false.
    /// </summary>
    public bool HaveAnimalCapUpgrade(PlaceableBehaviour placeableBehaviour)
    {
        if (placeableBehaviour == null || placeableBehaviour.BuildingInstance == null)
        {
            return false;
        }
        if (placeableBehaviour.BuildingInstance is HabitatInstance)
        {
#region Add animal cap upgrade
            HabitatArchetype arch = (placeableBehaviour.BuildingInstance as HabitatInstance).Archetype as HabitatArchetype;
            if (arch != null)
            {
                return ZooBoard.HaveAnimalCapUpgrade(arch.HabitatType, _zooBoard.BoughtUpgrades);
            }
#endregion
        }
        return false;
    }

    public void MoveCamera(Vector2 pixelDistance)
    {
         _cameraBehaviour.Move(pixelDistance);
    }

    /// <summary>
    /// Returns the first placed building of the archetype in placement order, or null.
    /// </summary>
    public PlaceableBehaviour GetBehaviourByArchetypeId(string archetypeId)
    {
        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv.BuildingInstance.ArchetypeID == archetypeId)
            {
                return bhv;
            }
        }
        
        return null;
    }

    public PlaceableBehaviour GetBehaviourByArchetypeInstanceId(System.Guid archetypeInstanceId)
    {
        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv.BuildingInstance.Id == archetypeInstanceId)
            {
                return bhv;
            }
        }

        return null;
    }

    /// <summary>
    /// Recomputes the decoration bonus of every placed habitat, then sends the decorations of every
    /// habitat marked dirty. Collecting them clears the dirty marks, so a repeated call sends
    /// nothing until habitats change again.
    /// </summary>
    public void UpdateDecorationBonuses()
    {
        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            HabitatBehaviour habitatBehaviour = bhv as HabitatBehaviour;
            if (habitatBehaviour != null)
            {
                HabitatInstance instance = habitatBehaviour.BuildingInstance as HabitatInstance;
                if (instance != null)
                {
                    instance.RecalculateBonus();
                }
            }
        }

		SerializableDictionary<System.Guid, List<System.Guid>> decoToUpdate = BoardBehaviour.Instance.GetDecorationsImprovingHabitats();
		if (decoToUpdate.Count > 0)
        {
			UpdateEditionModeTaskSendInfo sendInfo = new UpdateEditionModeTaskSendInfo(
                new List<ArchetypeInstance>(), 
                new List<int>(), 
                new List<ArchetypeInstance>(), 
                new List<ArchetypeInstance>(), 
                new List<ArchetypeInstance>(), 
                new List<ArchetypeInstance>(),
				new SerializableDictionary<System.Guid, System.Guid>(),
				new SerializableDictionary<System.Guid, System.Guid>(),
                new List<ArchetypeInstance>(), 
                decoToUpdate, 
                new List<ArchetypeInstance>());

			UpdateEditionModeTask task = new UpdateEditionModeTask(sendInfo);
			task.OnTaskEnded += OnSubmitUpdateBuildings;
			Singleton<TaskManager>.Instance.AddTask(task);
		}
    }

    /// <summary>
    /// Rebuilds roads. Inside a terrain edition, every placeable building is force-moved onto its
    /// own tile without removing roads, which adds it back to the terrain. A fixed strip of road
    /// entries is then appended and validated, and everything is submitted with the optional
    /// callback.
    /// </summary>
    public void CreateRoads(ITask.OnTaskEndedDelegate onSubmit)
    {
        _terrain.BeginEdition();
        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv.BuildingInstance.Archetype is PlaceableArchetype)
            {
                MoveBuilding(bhv, bhv.TileX, bhv.TileY, true, false);
            }
        }

        int width = 7;

        // Calculate placement
        int middleR = 8;
        for (int i = 0; i < width; i++)
        {
            // Entries hold a row-major tile index in the low 16 bits, with bit 16 set. Width 40
            // and i = 0 gives 8 * 40 = 320, so the entry is 0x10140. The strip covers column 0 of
            // rows 8 to 14.
            _zooBoard.Roads.Add(0x10000 | (((middleR + i) * Width) + 0));
            // This runs once per added entry, so the whole road list is validated again on every
            // pass (against a copy: the list is changed while it is read).
            ApplyRoadsValidate(new List<int>(_zooBoard.Roads));
        }
        //Create submit task.
        this.SubmitChanges(onSubmit);

        _terrain.EndEdition();
    }

    /// <summary>
    /// The ids are copied first because PushIntoInventory removes instances from the board
    /// dictionary while the loop runs. The ContainsKey check skips instances already removed by an
    /// earlier iteration. Only buildings whose archetype allows it are stored, every animal's
    /// breeding flag is cleared, and the batch is submitted.
    /// </summary>
    public void PushAllIntoInventory(ITask.OnTaskEndedDelegate onSubmit)
    {
		List<System.Guid> _dataIds = new List<System.Guid>(_zooBoard.Instances.Keys);

		foreach (System.Guid instanceId in _dataIds)
		{
            if (_zooBoard.Instances.ContainsKey(instanceId))
            {
                ArchetypeInstance instance = _zooBoard.Instances[instanceId];
                if ((instance is BuildingInstance) && (instance.Archetype is PlaceableArchetype) && (instance.Archetype as PlaceableArchetype).MovableToInventory)
                {
                    PushIntoInventory(instance);
                }

                if ((instance is AnimalInstance))
                {
                    (instance as AnimalInstance).IsBreeding = false;
                }
            }          
		}

        //Create submit task.
        this.SubmitChanges(onSubmit);
    }

    /// <summary>
    /// Sends one placed building to inventory, and does nothing unless its behaviour is registered.
    /// It leaves the terrain along with its roads. A habitat's board animals go to inventory and
    /// the habitat is either forgotten (if created this session) or recorded as destroyed. Other
    /// buildings go to inventory, with the same cancel-or-record rule. The visual object is
    /// destroyed and a delete event raised.
    /// </summary>
    public void PushIntoInventory(ArchetypeInstance instance)
    {
        if (instance != null)
        {
            PlaceableBehaviour bhv = this.GetBehaviourByArchetypeInstanceId(instance.Id);
            instance = null;

            if (bhv != null && RemoveBuilding(bhv))
            {
                _terrain.RemoveBuilding(bhv, true);

                if (bhv is HabitatBehaviour)
                {
                    HabitatInstance habitatInstance = bhv.BuildingInstance as HabitatInstance;

                    foreach (var animalInstanceId in habitatInstance.ListAnimalIds)
                    {
                        AnimalInstance animalInstance = null;
                        if (this.ZooBoard.AnimalInstances.TryGetValue(animalInstanceId, out animalInstance))
                        {
                            if (_elementsFromInventory.Contains(animalInstance))
                            {
                                _elementsFromInventory.Remove(animalInstance);
                            }
                            else
                            {
                                _elementsToInventory.Add(animalInstance);
                            }

                            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(animalInstanceId);
                        }
                    }                    

                    // A habitat created in this session is simply dropped from the created list
                    // together with its move records, so nothing about it is submitted.
                    if (_habitatsCreated.Contains(habitatInstance))
                    {
                        _habitatsCreated.Remove(habitatInstance);

                        for (int i = _buildingChanges.Count - 1; i >= 0; i--)
                        {
                            if (_buildingChanges[i].Building == bhv)
                            {
                                _buildingChanges.RemoveAt(i);
                            }
                        }
                    }
                    else
                    {
                        _habitatsDestroyed.Add(habitatInstance);
                        _zooBoard.RemoveInstance(habitatInstance);
                        foreach (BuildingChanges item in _buildingChanges)
                        {
                            if (item.Building == bhv)
                            {
                                item.ToInventory = true;
                            }                            
                        }
                    }
                }
                else
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(bhv.BuildingInstance.Id);

                    // A building taken from inventory in this session and sent straight back
                    // cancels both transfers and its move records.
                    if (_elementsFromInventory.Contains(bhv.BuildingInstance))
                    {
                        _elementsFromInventory.Remove(bhv.BuildingInstance);

                        for (int i = _buildingChanges.Count - 1; i >= 0; i--)
                        {
                            if (_buildingChanges[i].Building == bhv)
                            {
                                _buildingChanges.RemoveAt(i);
                            }
                        }
                    }
                    else
                    {
                        _elementsToInventory.Add(bhv.BuildingInstance);
                        foreach (BuildingChanges item in _buildingChanges)
                        {
                            if (item.Building == bhv)
                            {
                                item.ToInventory = true;
                            }
                        }
                    }
                }

                ObjectFactory.DestroyVisualBuilding(bhv.gameObject);

                if (OnDeleteBuilding != null)
                {
                    OnDeleteBuilding(bhv);
                }

                instance = null;

                AudioManager.Instance.CreateAudioAndPlay("main",
                "Assets/Game/Audio/UI/Building_save.wav",
                AudioChannels.SOUNDFX);
            }
        }
    }

    /// <summary>
    /// Same inventory transfer for the currently selected building. The behaviour is looked up
    /// before the selection is cleared, and the clear is repeated after the transfer.
    /// </summary>
    public void PushIntoInventory()
    {
        if (SelectedInstance != null)
        {
            PlaceableBehaviour bhv = this.GetBehaviourByArchetypeInstanceId(SelectedInstance.Id);
            this.SelectedInstance = null;

            if (bhv != null && RemoveBuilding(bhv))
            {
                _terrain.RemoveBuilding(bhv, true);

                if (bhv is HabitatBehaviour)
                {
                    HabitatInstance habitatInstance = bhv.BuildingInstance as HabitatInstance;

                    foreach (var animalInstanceId in habitatInstance.ListAnimalIds)
                    {
                        AnimalInstance animalInstance = null;
                        if (this.ZooBoard.AnimalInstances.TryGetValue(animalInstanceId, out animalInstance))
                        {
                            if (_elementsFromInventory.Contains(animalInstance))
                            {
                                _elementsFromInventory.Remove(animalInstance);
                            }
                            else
                            {
                                _elementsToInventory.Add(animalInstance);
                            }

                            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(animalInstanceId);
                        }
                    }

                    if (_habitatsCreated.Contains(habitatInstance))
                    {
                        _habitatsCreated.Remove(habitatInstance);

                        for (int i = _buildingChanges.Count - 1; i >= 0; i--)
                        {
                            if (_buildingChanges[i].Building == bhv)
                            {
                                _buildingChanges.RemoveAt(i);
                            }
                        }
                    }
                    else
                    {
                        _habitatsDestroyed.Add(habitatInstance);
                        _zooBoard.RemoveInstance(habitatInstance);
                        foreach (BuildingChanges item in _buildingChanges)
                        {
                            if (item.Building == bhv)
                            {
                                item.ToInventory = true;
                            }
                        }
                    }
                }
                else
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.MoveToInventory(bhv.BuildingInstance.Id);

                    if (_elementsFromInventory.Contains(bhv.BuildingInstance))
                    {
                        _elementsFromInventory.Remove(bhv.BuildingInstance);

                        for (int i = _buildingChanges.Count - 1; i >= 0; i--)
                        {
                            if (_buildingChanges[i].Building == bhv)
                            {
                                _buildingChanges.RemoveAt(i);
                            }
                        }
                    }
                    else
                    {
                        _elementsToInventory.Add(bhv.BuildingInstance);
                        foreach (BuildingChanges item in _buildingChanges)
                        {
                            if (item.Building == bhv)
                            {
                                item.ToInventory = true;
                            }
                        }
                    }
                }

                ObjectFactory.DestroyVisualBuilding(bhv.gameObject);

                if (OnDeleteBuilding != null)
                {
                    OnDeleteBuilding(bhv);
                }

                this.SelectedInstance = null;
                Singleton<AudioManager>.Instance.CreateAudioAndPlay("main",
                    "Assets/Game/Audio/UI/Building_save.wav",
                    AudioChannels.SOUNDFX);
            }
        }
    }

	/// <summary>
	/// Applies server user state. A level change sets the experience and level and notifies the
	/// missions. The whole currency is then replaced and the experience score reported to the
	/// leaderboard when that service exists. Listed habitats, shops and wonders update their yield
	/// and accumulation fields only when their ids are on the board.
	/// </summary>
	public void ApplyNewServerUserState(ServerUserState newServerUserState)
    {
		if (newServerUserState != null && newServerUserState.UserCurrency != null)
        {
			if (User.Level != newServerUserState.UserLevel)
            {
				int newLevel = newServerUserState.UserLevel;

				User.Currency.Experience = newServerUserState.UserCurrency.Experience;
				User.Level = newLevel;

                MissionManager.ZooLevelUp();
			}

            GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            // The coin difference is read before SetCurrency replaces the stored values.
            int dCoins = (int)(newServerUserState.UserCurrency.Coins - gameUser.Currency.Coins);

            gameUser.SetCurrency(newServerUserState.UserCurrency);

            if (Singleton<LeaderboardProxy>.Instance != null)
            {
                Singleton<LeaderboardProxy>.Instance.ReportLeaderboardScore(
                    "TopExperience", (long)gameUser.Currency.Experience);
            }

		}

		if (newServerUserState != null) 
        {
			if (newServerUserState.HabitatsModified != null && newServerUserState.HabitatsModified.Count > 0)
            {
				foreach (HabitatInstance habitatReceived in newServerUserState.HabitatsModified)
                {
					HabitatInstance boardHabitat = null;
					if (_zooBoard.HabitatInstances.TryGetValue(habitatReceived.Id, out boardHabitat))
                    {
						boardHabitat.XPCap						= habitatReceived.XPCap;
						boardHabitat.CapCoins					= habitatReceived.CapCoins;
						boardHabitat.YieldPerSec					= habitatReceived.YieldPerSec;
						boardHabitat.CoinsAccumulated			= habitatReceived.CoinsAccumulated;
						boardHabitat.LastCoinsAccumDate			= habitatReceived.LastCoinsAccumDate;
                        boardHabitat.CurrentVideoReward          = habitatReceived.CurrentVideoReward;
                        boardHabitat.VideoRewardStart            = habitatReceived.VideoRewardStart;
					}
				}
			}
			
			if (newServerUserState.ShopsModified != null && newServerUserState.ShopsModified.Count > 0)
            {
				foreach (ShopInstance shopReceived in newServerUserState.ShopsModified)
                {
					ShopInstance boardShop = null;
					if (_zooBoard.ShopInstances.TryGetValue(shopReceived.Id, out boardShop))
                    {
						boardShop.SpeedBonusByItemsBought		= shopReceived.SpeedBonusByItemsBought;
						boardShop.YieldPerSec					= shopReceived.YieldPerSec;
						boardShop.CoinsAccumulated				= shopReceived.CoinsAccumulated;
						boardShop.LastCoinsAccumDate			= shopReceived.LastCoinsAccumDate;
					}
				}
			}

			if (newServerUserState.WondersModified != null && newServerUserState.WondersModified.Count > 0)
			{
				foreach (WonderInstance wonderReceived in newServerUserState.WondersModified)
				{
					WonderInstance boardWonder = null;
					if (_zooBoard.WonderInstances.TryGetValue(wonderReceived.Id, out boardWonder))
					{
						// A wonder's yield is recomputed from the received instance instead of
						// copied from a stored field.
						boardWonder.YieldPerSec					= wonderReceived.CalculateYieldPerSec();
						boardWonder.CoinsAccumulated			= wonderReceived.CoinsAccumulated;
						boardWonder.LastCoinsAccumDate			= wonderReceived.LastCoinsAccumDate;
					}
				}
			}
		}

		Singleton<BoardBehaviour>.Instance.SaveUser();
	}

    public List<ShopBehaviour> GetShopList()
    {
        List<ShopBehaviour> lstShops = new List<ShopBehaviour>();

        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv is ShopBehaviour)
            {
                lstShops.Add(bhv as ShopBehaviour);
            }
        }
       
        return lstShops;
    }

    public List<PlaceableBehaviour> GetTypedElementsList(ePlaceableType type)
    {
        List<PlaceableBehaviour> list = new List<PlaceableBehaviour>();

        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if(bhv.BuildingInstance != null)
            {
                BuildingArchetype arch = bhv.BuildingInstance.Archetype as BuildingArchetype;
                if(arch != null)
                {
                    if(arch.PlaceableType == type)
                    {
                        list.Add(bhv);
                    }
                }
                
            }
        }

        return list;
    }

    public List<HabitatBehaviour> GetHabitatList()
    {
        List<HabitatBehaviour> lstHabitats = new List<HabitatBehaviour>();

        foreach (PlaceableBehaviour bhv in _placedBuildings)
        {
            if (bhv is HabitatBehaviour)
            {
                lstHabitats.Add(bhv as HabitatBehaviour);
            }
        }

        return lstHabitats;
    }

	/// <summary>
	/// Get an amount of free tiles.
	/// </summary>
	/// <param name="max">Max.</param>
	/// <param name="manualRoads">If set to <c>true</c> do not take in account paths created by the user.</param>
	/// <param name="autoRoads">If set to <c>true</c> do not take in account paths created by the system.</param>
	/// <returns>How many free tiles have been found.</returns>
	/// <param name="points2D">Points2 d.</param>
	/// <param name="points3D">Points3 d.</param>
	public int GetFreeTerrainTile(int max, bool manualRoads, bool autoRoads, out List<Point2<int>> points2D, out List<Vector3> points3D)
    {
		return _terrain.GetFreeTerrainTile(max, manualRoads, autoRoads, out points2D, out points3D);
	}

    /// <summary>
    /// Returns the terrain's result for locking the tile. ClearTileCustomLock releases it.
    /// </summary>
    public bool SetTileCustomLock(Point2<int> p)
    {
        return _terrain.SetTileCustomLock(p, true);
    }

    public void ClearTileCustomLock(Point2<int> p)
    {
        _terrain.SetTileCustomLock(p, false);
    }

    public TerrainTile GetRandomRoadTile()
    {
        return _terrain.GetRandomRoadTile();
    }

	// -----------------------------------------------
	// UPDATE SERVER STATS
	// -----------------------------------------------
	public void UpdateServerZooStats(ZooStats stats, List<ZooStats.eStat> absoluteStats)
    {
		ZooStats aux = new  ZooStats(_lastZooStats);

		ZooStats diff = aux.GetDifferentialTo(stats);
		
		UpdateServerStatsTask task = null;
        if(absoluteStats.Count > 0 && !stats.IsEmpty())
		{
			task = new UpdateServerStatsTask(stats, absoluteStats);	
			task.OnTaskEnded += OnUpdateServerStatsTaskEnded;
			Singleton<TaskManager>.Instance.AddTask(task);

			_lastZooStats = new  ZooStats(stats);
		}
		else if (!diff.IsEmpty())
		{
			task = new UpdateServerStatsTask(diff, absoluteStats);
			task.OnTaskEnded += OnUpdateServerStatsTaskEnded;
			Singleton<TaskManager>.Instance.AddTask(task);	
			
			_lastZooStats = new  ZooStats(stats);
        }
	}

	/// <summary>
	/// Takes the current stats as the new baseline, so changes up to now are not uploaded as a
	/// diff.
	/// </summary>
	public void ClearStatChanges()
    {
		_lastZooStats = new ZooStats(_zooBoard.ZooStats);
	}

    private void OnUpdateServerStatsTaskEnded(TaskResult result)
    {
		UpdateServerStatsTaskResult typedResult = result as UpdateServerStatsTaskResult;
		if (typedResult != null && typedResult.IsOK)
        {

		}
	}

	// -----------------------------------------------
	// COLLECTIONS
	// -----------------------------------------------
	public bool HasCompletedACollection(out List<string> collections)
    {
		bool result = false;
        
        collections = new List<string>();
		
		List<ZooCollectionData.CollectionData> collectiosData = this.ZooDatabase.CollectionData.CollectionsData;
		for (int i = 0; i < collectiosData.Count; i++)
        {
            if(IsCollectionComplete(collectiosData[i]))
            {
                result = true;
                collections.Add(collectiosData[i].ID);
            }        
		}

		return result;
	}

	// -----------------------------------------------
	// TICKET FORMULA
	// -----------------------------------------------
	public float GetTicketCostFotPendingTime(float fPendingTime)
	{
		float fMinTicketCost = this.ZooDatabase.GlobalParams["Ym=MinTicketCost"];
		float fMaxTicketCost = this.ZooDatabase.GlobalParams["YM=MaxTicketCost"];
		float fMaxTimeTicketCost = this.ZooDatabase.GlobalParams["xM=MaxTimeTicketCost"];

		float fCurveX = this.ZooDatabase.GlobalParams["xH=ModifiedCurveTicketCostX"];
		float fCurveY = this.ZooDatabase.GlobalParams["yH=ModifiedCurveTicketCostY"];

		return ZooDatabase.GetTicketCostFotPendingTime(fPendingTime, fMinTicketCost, fMaxTicketCost, fMaxTimeTicketCost, fCurveX, fCurveY);
	}

	// -----------------------------------------------
	// Get decorations that have been used to improve some habitats
	// -----------------------------------------------
	public SerializableDictionary<System.Guid, List<System.Guid>> GetDecorationsImprovingHabitats()
	{
		SerializableDictionary<System.Guid, List<System.Guid>> modifiedDecorations = new SerializableDictionary<System.Guid, List<System.Guid>>();

		foreach (HabitatInstance habitat in _zooBoard.HabitatInstances.Values)
		{
			if (habitat.Dirty)
			{
				List<System.Guid> decoImproving = new List<System.Guid>();
				for (int i = 0; i < habitat.DecorationsImproving.Count; ++i)
				{
					decoImproving.Add(habitat.DecorationsImproving[i]);
				}

				modifiedDecorations.Add(habitat.Id, decoImproving);

				habitat.Dirty = false;
			}
		}

		return modifiedDecorations;
	}

    /// <summary>
    /// Shows a buy button on every chunk object that is still locked but buyable. Pooled buttons
    /// are reused in order before new ones are instantiated, and buttons left over are released:
    /// with 5 pooled and 3 needed, 2 are released. Indices without a chunk object are skipped.
    /// </summary>
    public void UpdateRegionButtonsStatus()
    {
        int _auxCount = 0;
        for (int i = 0; i < Width * Height; ++i)
        {
            GameObject chunk = GetChunkGameObject(i);

			if (chunk != null && !_zooBoard.RegionMap.IsUnlocked(i) && _zooBoard.RegionMap.CanBuy(i))
            {
                GameObject RegionButton = null;
                if (_auxCount < _regionButtons.Count)
                {
                    RegionButton = _regionButtons[_auxCount];
                }
                else
                {
                    RegionButton = Singleton<GameObjectManager>.Instance.Instantiate(
                        ScreenControllerMap.Controller.gameObject,
                        "main",
                        "Assets/Game/Prefabs/Main/Props/TerrainForSale.prefab");

                    if (RegionButton != null)
                    {
                        RegionButton.gameObject.name = "TerrainForSale" + i;
                        _regionButtons.Add(RegionButton);
                    }
                }

                RegionButton.transform.localScale = Vector3.one;
                RegionButton.transform.position = chunk.transform.position;
                RegionButton.SetActive(true);

                _auxCount += 1;
            }
        }

        for (int i = _regionButtons.Count - 1; i >= _auxCount; --i)
        {
            Singleton<GameObjectManager>.Instance.Release(_regionButtons[i]);
            _regionButtons.RemoveAt(i);
        }
    }

    #region Private
    /// <summary>
    /// Registration has no duplicate check. PlaceBuilding checks membership before calling, but
    /// NewBuilding does not.
    /// </summary>
    private void AddBuilding(PlaceableBehaviour buildingBhv)
    {
        this.OnAddBuilding(buildingBhv);
    }

    private void OnAddBuilding(PlaceableBehaviour building)
    {
        _placedBuildings.Add(building);
        _inputHandler.AddItem(building);
    }

    /// <summary>
    /// Returns whether the building was in the placed list. The input handler removal runs either
    /// way.
    /// </summary>
    private bool OnRemoveBuilding(PlaceableBehaviour building)
    {
        bool result = _placedBuildings.Remove(building);
        _inputHandler.RemoveItem(building);
        return result;
    }
   
    /// <summary>
    /// Turns the terrain's pending road changes into entries to validate. Each change is compared
    /// with the first board road of the same low-16-bit index. A change whose bits 16-30 are zero,
    /// over an existing road, is added with the top bit set. A change whose type bits are set and
    /// that differs from that road (or has no road there) is added as is. With the board holding
    /// 0x10140, change 0x140 yields 0x80000140, 0x20140 is added, and 0x10140 is skipped.
    /// </summary>
    private List<int> GetAffectedRoads()
    {
        List<int> roads = new List<int>();
        _terrain.GetSubmitChanges(roads);

        List<int> toValidate = new List<int>(roads.Count);
        foreach (int fixedRoad in roads)
        {
            bool isInZooRoad = false;
            bool hadRoad = false;

            int roadIdxRow = fixedRoad & 0xFFFF; // Idx in one dimension.

            foreach (int zooRoad in _zooBoard.Roads)
            {
                int zooRoadIdx = zooRoad & 0xFFFF;
                
                if (zooRoadIdx == roadIdxRow)
                {
                    if ((fixedRoad & 0x7FFF0000) == 0)
                    {
                        hadRoad = true;
                    }
                    else if (zooRoad == fixedRoad)
                    {
                        isInZooRoad = true;
                    }

                    break;
                }             
            }

            if ( ! isInZooRoad && ((fixedRoad & 0x7FFF0000) != 0))
            {
                toValidate.Add(fixedRoad);
            }

            if (hadRoad)
            {
                toValidate.Add(fixedRoad | int.MinValue);
            }
        }

        return toValidate;
    }

    /// <summary>
    /// Merges the given entries into the board's road list through the ZooBoard routine. Every road
    /// path calls this before sending its task.
    /// </summary>
    private void ApplyRoadsValidate(List<int> toValidate)
    {
        ZooBoard.ApplyRoadsValidate(_zooBoard.Roads, toValidate);
    }

    /// <summary>
    /// Looks the behaviour up by instance id among placed buildings. Returns null when the instance
    /// is null, not placed, or has no input component.
    /// </summary>
    private BuildingInputBehaviour GetBuildingInputFromArchetypeInstance(ArchetypeInstance instance)
    {
        if (instance != null)
        {
            foreach (PlaceableBehaviour bhv in _placedBuildings)
            {
                if (bhv.BuildingInstance.Id == instance.Id)
                {
                    return bhv.gameObject.GetComponent<BuildingInputBehaviour>();
                }
            }
        }

        return null;
    }

    private PlaceableBehaviour GetPlaceableFromArchetypeInstance(ArchetypeInstance instance)
    {
        if (instance != null)
        {
            foreach (PlaceableBehaviour bhv in _placedBuildings)
            {
                if (bhv.BuildingInstance.Id == instance.Id)
                {
                    return bhv;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The first move of a building records its tile before the move. Later moves only update the
    /// target, so RevertChanges always returns it to where it stood when editing began.
    /// </summary>
    private void RegisterMove(PlaceableBehaviour building, int tileX, int tileY)
    {
        BuildingChanges changes = FindBuildingChanges(building);
        if (changes == null)
        {
            changes = new BuildingChanges();
            changes.Building = building;
            changes.BuildingInstance = building.BuildingInstance;
            changes.SourceX = building.TileX;
            changes.SourceY = building.TileY;
            changes.PosX = tileX;
            changes.PosY = tileY;
            changes.ToInventory = false;
            _buildingChanges.Add(changes);
        }
        else
        {
            changes.PosX = tileX;
            changes.PosY = tileY;
        }
    }

    /// <summary>
    /// Matches by instance id, not by behaviour, so a record still matches after the behaviour's
    /// object changes.
    /// </summary>
    private BuildingChanges FindBuildingChanges(PlaceableBehaviour building)
    {
        BuildingChanges changes = null;
        foreach (BuildingChanges item in _buildingChanges)
        {
            if (item.BuildingInstance != null && item.BuildingInstance.Id == building.BuildingInstance.Id)
            {
                changes = item;
                break;
            }
        }
        return changes;
    }

    private void SetStartingZooStats(ZooStats stats)
	{
        _lastZooStats = new ZooStats(stats);
	}

    /// <summary>
    /// A collection is complete when the board has every archetype it lists. Ids missing from the
    /// archetype database are ignored, so an empty or unknown-only list counts as complete. The
    /// loop stops at the first missing item.
    /// </summary>
    private bool IsCollectionComplete(ZooCollectionData.CollectionData collectionData)
    {
        bool haveAllArchetypesEnniched = true;

        ArchetypeDatabase archDocument = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
		for (int i = 0; i < collectionData.ElementIds.Length && haveAllArchetypesEnniched; i++)
        {
            Archetype arch = archDocument.GetArchetype(collectionData.ElementIds[i]);

            if(arch != null)
            {
                bool haveItem = ZooBoard.HaveArchetype(arch);
                haveAllArchetypesEnniched = haveAllArchetypesEnniched && haveItem;
            }
		}

		
        return haveAllArchetypesEnniched;
    }

    /// <summary>
    /// Releases every pooled region button and empties the pool. Used when a visited board is
    /// loaded.
    /// </summary>
    private void ClearRegionButtons()
    {
        if(this._regionButtons.Count > 0)
        {
            for (int i = this._regionButtons.Count - 1; 0 <= i; --i)
            {
                Singleton<GameObjectManager>.Instance.Release(this._regionButtons[i]);
            }
            this._regionButtons.Clear();
        }

    }

    /// <summary>
    /// Zooming out while feeding brings back the people, roads, boundaries and region buttons that
    /// the center-progress handler hid.
    /// </summary>
    private void OnCameraBehaviourOnZoomOverTimeStart(bool isZoomIn)
    {
        if (ZooState == eZooStates.FeedingAnimal && !isZoomIn)
        {
            this._people.SetEnablePeople(true);
            this._terrain.SetEnableRoads(true);
            this._terrain.SetEnableBoundaries(true);

            for (int i = 0; i < this._regionButtons.Count; ++i)
            {
                this._regionButtons[i].SetActive(true);
            }
        }
    }

    private void OnCameraBehaviourOnZoomOverTimeEnd(bool isZoomIn)
    {
        
    }

    /// <summary>
    /// Once a centering move while feeding is more than a quarter done, people, roads, boundaries
    /// and region buttons are hidden. They come back when the zoom-out starts.
    /// </summary>
    private void OnCameraOnCenterOverTimeProgress(Vector3 target, float t, float panT)
    {
        if (ZooState == eZooStates.FeedingAnimal && t > 0.25f)
        {
            this._people.SetEnablePeople(false);
            this._terrain.SetEnableRoads(false);
            this._terrain.SetEnableBoundaries(false);

            for (int i = 0; i < this._regionButtons.Count; ++i)
            {
                this._regionButtons[i].SetActive(false);
            }
        }
    }

    private void OnRoadCreatedCallback(int x, int y, bool automatic)
    {
        if (this._zooBoard != null)
        {
            
        }
    }

    private void OnRoadClearedCallback(int x, int y, bool automatic)
    {
        if (this._zooBoard != null)
        {
   
        }
    }

    /// <summary>
    /// Background grid clicks reach the terrain only in BuildingEdition.
    /// </summary>
    private void OnBackgroundGridClick(TerrainTile tile)
    {
        if (this.ZooState == eZooStates.BuildingEdition)
        {
            this.Terrain.OnBackgroundEditionClick(tile);
        }
    }

    /// <summary>
    /// The old selection's editing is ended with true, then the new selection's is started. The
    /// event receives the behaviours, or null for instances that are not placed.
    /// </summary>
    private void OnChangeSelection(ArchetypeInstance newer, ArchetypeInstance old)
    {   
        if (old != null)
        {
            BuildingInputBehaviour input = GetBuildingInputFromArchetypeInstance(old);

			if (input != null)
            {
                input.EndEdit(true);
			}
		}
        if (newer != null)
        {
            BuildingInputBehaviour input = GetBuildingInputFromArchetypeInstance(newer);

			if (input != null)
            {
                input.StartEdit();
			}
		}

        if(this.OnBuildingSelection != null)
        {
            PlaceableBehaviour olderPlacebale = GetPlaceableFromArchetypeInstance(old);
            PlaceableBehaviour newerPlacebale = GetPlaceableFromArchetypeInstance(newer);

            this.OnBuildingSelection(olderPlacebale, newerPlacebale);
        }
    }

    private void OnInputHandlerOnDown(PlaceableBehaviour building, UnityEngine.EventSystems.PointerEventData eventData)
    {
        _cameraHold = true;
    }

    /// <summary>
    /// A click in an edit state returns the camera to normal. In BuildingEdition it also selects
    /// the clicked building, but only if the camera did not move since the press. The move sound
    /// plays only when the selection actually changes.
    /// </summary>
    private void OnInputHandlerOnClick(PlaceableBehaviour building, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (this.ZooState == eZooStates.BuildingEdition ||
            this.ZooState == eZooStates.Buy ||
            this.ZooState == eZooStates.PlaceFromInventory)
        {
            if (_cameraHold)
            {
                if (this.ZooState == eZooStates.BuildingEdition)
                {
                    if (this.SelectedInstance != building.BuildingInstance)
                    {
                        this.SelectedInstance = building.BuildingInstance;

                        Singleton<AudioManager>.Instance.CreateAudioAndPlay("main", 
                            "Assets/Game/Audio/UI/Building_move.wav",
                            AudioChannels.SOUNDFX);
                    }
                }

                _cameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);
            }
        }
    }

    /// <summary>
    /// Starting a drag on the selected building blocks the camera, so the drag moves the building
    /// instead of panning.
    /// </summary>
    private void OnInputHandlerOnBeginDrag(PlaceableBehaviour building, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (this.ZooState == eZooStates.BuildingEdition ||
            this.ZooState == eZooStates.Buy ||
            this.ZooState == eZooStates.PlaceFromInventory)
        {
            if (this.SelectedInstance != null && building.BuildingInstance.Id == this.SelectedInstance.Id)
            {
                _cameraBehaviour.SetState(ZooCameraBehaviour.State.Block);
            }
        }
    }

    private void OnInputHandlerOnDrag(PlaceableBehaviour building, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (this.ZooState == eZooStates.BuildingEdition ||
            this.ZooState == eZooStates.Buy ||
            this.ZooState == eZooStates.PlaceFromInventory)
        {
			
		}
    }

    /// <summary>
    /// Ending a drag unblocks the camera. The place sound plays for the selected building except in
    /// Buy state.
    /// </summary>
    private void OnInputHandlerOnEndDrag(PlaceableBehaviour building, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (this.ZooState == eZooStates.BuildingEdition ||
            this.ZooState == eZooStates.Buy ||
            this.ZooState == eZooStates.PlaceFromInventory)
        {
            _cameraBehaviour.SetState(ZooCameraBehaviour.State.Normal);

            if (building != null && building.BuildingInstance != null && this.SelectedInstance != null && building.BuildingInstance.Id == this.SelectedInstance.Id)
            {
                if(this.ZooState != eZooStates.Buy)
                {
                    Singleton<AudioManager>.Instance.CreateAudioAndPlay("main",
                            "Assets/Game/Audio/UI/Building_place.wav",
                            AudioChannels.SOUNDFX);
                }
            }          
        }
    }

    /// <summary>
    /// Finishes a purchase. The preliminary instance is always removed from the model and a delete
    /// event raised. A failed result returns at that point with _buyingBuilding still set. On
    /// success the server's instance replaces it (the extra habitat instance when buying a
    /// habitat), is added to the model, any crossbreed slot used is freed, and bonuses, missions
    /// and the sound follow.
    /// </summary>
    private void OnBuyMapItemShopTaskEndedCallback(TaskResult result)
    {
        ScreenControllerServerLoading.Hide();

		BuyMapItemShopTaskResult typedResult = result as BuyMapItemShopTaskResult;
		if (typedResult == null)
		{
			return;
		}

		_zooBoard.RemoveInstance(_buyingBuilding.BuildingInstance);

        if (OnDeleteBuilding != null)
        {
            OnDeleteBuilding(_buyingBuilding);
        }

        if (!typedResult.IsOK)
        {
            return;
        }

        if (_buyingBuilding is HabitatBehaviour)
        {
            _buyingBuilding.BuildingInstance = typedResult.ExtraInstance as BuildingInstance;

			(_buyingBuilding as HabitatBehaviour).StartCollecting();
            _buyingBuilding.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
            _buyingBuilding.BuildingInstance.DateToInaugurate = TimeSpanGame.Now();
        }
        else
        {
            _buyingBuilding.BuildingInstance = typedResult.ArchetypeInstance as BuildingInstance;
        }

        _buyingBuilding.Init();

        // An animal purchase adds both the habitat and the animal instance from the server. Any
        // other purchase adds its single instance.
        if (typedResult.ArchetypeInstance is AnimalInstance)
        {
            ZooBoard.AddInstance(typedResult.ExtraInstance);
            ZooBoard.AddInstance(typedResult.ArchetypeInstance as AnimalInstance);

            HabitatType habitatType = ((typedResult.ExtraInstance as BuildingInstance).Archetype as HabitatArchetype).HabitatType;
            AnimalInstance animalInstance = typedResult.ArchetypeInstance as AnimalInstance;
        }
        else
        {
            ZooBoard.AddInstance(typedResult.ArchetypeInstance);
        }
		
        this._lastBuyingBuilding = _buyingBuilding;
        _buyingBuilding = null;
        _buyingBuildingAdditionalPurchase = null;

        this.SelectedInstance = null;
        
        // Remove person from the crossbreed place
        System.Guid crossBreedId = System.Guid.Empty;
        // A non-empty crossbreed id frees every unlocked slot of the first placed breeding center
        // holding it, and removes the breed instance from the board.
        if (Framework.Utils.GuidEx.TryParse(typedResult.FromCrossBreedId, out crossBreedId) && crossBreedId != System.Guid.Empty)
        {
            BreedingCenterBehaviour center = null;
            foreach (PlaceableBehaviour bhv in this._placedBuildings)
            {
                if (bhv is BreedingCenterBehaviour)
                {
                    center = (BreedingCenterBehaviour)bhv;
                    break;
                }
            }

            if (center != null)
            {
                BreedingCenterInstance instance = center.BuildingInstance as BreedingCenterInstance;
                if (instance != null)
                {
                    for (int i = 0; i < instance.BreedSlots.Count; i++)
                    {
                        if (instance.BreedSlots[i].bUnlocked && instance.BreedSlots[i].BreedInstanceId == crossBreedId)
                        {
                            instance.BreedSlots[i].BreedInstanceId = System.Guid.Empty;
                            ZooBoard.RemoveInstance(ZooBoard.BreedInstances[crossBreedId]);
                        }
                    }
                }
            }
        }

        if (OnPlaceInstance != null)
        {
			OnPlaceInstance(GetPlaceableFromArchetypeInstance(_lastBuyingBuilding.BuildingInstance));
        }

        this.UpdateDecorationBonuses();


		PlaceableArchetype placeableArch = typedResult.ArchetypeInstance.Archetype as PlaceableArchetype;
        GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

        // Read for shops and hothouses when the matching limit upgrade was bought. The value comes
        // from the upgrade element's Value1 field.
        int limit = 0;
        if(typedResult.ArchetypeInstance is ShopInstance || typedResult.ArchetypeInstance is HothouseInstance)
        { 
            if (ZooBoard.BoughtUpgrades.Contains("Limit" + placeableArch.Id))
            {
                ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

                BuildingElementArchetype limitArchetype = null;
                if (archDB.BuildingElements.TryGetValue("Limit" + placeableArch.Id, out limitArchetype))
                {
                    limit = (int)limitArchetype.Value1;
                }
            }                
        }
        
        this.MissionManager.UpdateMissions(false);

        if(this._lastBuyingBuilding.BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.Operative)
        {
            AudioManager.Instance.CreateAudioAndPlay("main",
                "Assets/Game/Audio/UI/Building_place.wav",
                AudioChannels.SOUNDFX);
        }
        else
        {
            AudioManager.Instance.CreateAudioAndPlay("main",
                "Assets/Game/Audio/UI/Building_in_progress_1.wav",
                AudioChannels.SOUNDFX);
        }
    }

    /// <summary>
    /// Applies an edit-mode submission result and does nothing when it failed. Decorations created,
    /// elements moved to inventory and elements taken from inventory raise place and delete events.
    /// Each habitat the server created takes over the behaviour of a placed habitat whose first
    /// animal has the same archetype. Server habitat and decoration values are copied back last.
    /// </summary>
    public void OnSubmitUpdateBuildings(TaskResult result)
	{
		UpdateEditionModeTaskResult typedResult = result as UpdateEditionModeTaskResult;
		if (typedResult.IsOK == false)
        {
			return;
		}

		// Load of EditionMode buildings from inventory
		foreach (ArchetypeInstance createdDecoration in typedResult.ArchetypeInstances)
        {
			if (createdDecoration is DecorationInstance && OnPlaceInstance != null)
            {
				OnPlaceInstance(GetPlaceableFromArchetypeInstance(createdDecoration));
			}
		}

		// Load of EditionMode buildings in inventory
		foreach (ArchetypeInstance destroyed in typedResult.elementsToInventory)
        {
			if (OnDeleteBuilding != null)
			{
				OnDeleteBuilding(GetPlaceableFromArchetypeInstance(destroyed));
			}
		}

		// Load of EditionMode buildings from inventory
		foreach (ArchetypeInstance created in typedResult.elementsFromInventory)
        {
			if (OnPlaceInstance != null)
			{
				OnPlaceInstance(GetPlaceableFromArchetypeInstance(created));
			}
		}

		// Load of EditionMode buildings from inventory
		foreach (ArchetypeInstance created in typedResult.createdHabitats)
        {
            ArchetypeInstance destroyed = null;

            HabitatInstance createdHabitat = created as HabitatInstance;
            
			// The search ends without a match as soon as either first-animal id is missing from
			// the board's animals.
			foreach (PlaceableBehaviour pb in _placedBuildings)
            {
                HabitatInstance destroyedHabitat = pb.BuildingInstance as HabitatInstance;

                if(createdHabitat != null && destroyedHabitat != null)
                {
                    if(!this.ZooBoard.AnimalInstances.ContainsKey(createdHabitat.ListAnimalIdsFirst) || !this.ZooBoard.AnimalInstances.ContainsKey(destroyedHabitat.ListAnimalIdsFirst))
                    {
                        break;
                    }

                    AnimalInstance createdAnimal = this.ZooBoard.AnimalInstances[createdHabitat.ListAnimalIdsFirst];
                    AnimalInstance destroyedAnimal = this.ZooBoard.AnimalInstances[destroyedHabitat.ListAnimalIdsFirst];

                    if(createdAnimal.ArchetypeID == destroyedAnimal.ArchetypeID)
                    {
                        destroyed = pb.BuildingInstance;
                        break;
                    }
                }
            }

            // The matched behaviour is unregistered, given the server's habitat instance,
            // initialised and registered again, then force-moved to the created position. The
            // server instance replaces the old one in the model.
            if (destroyed != null)
            {
                HabitatBehaviour destroyedBehaviour = GetBehaviourByArchetypeInstanceId(destroyed.Id) as HabitatBehaviour;

                _zooBoard.RemoveInstance(destroyed);
                if (OnDeleteBuilding != null)
                {
                    OnDeleteBuilding(destroyedBehaviour);
                }

                _terrain.RemoveBuilding(destroyedBehaviour, true);
                RemoveBuilding(destroyedBehaviour);

                destroyedBehaviour.BuildingInstance = created as BuildingInstance;

                destroyedBehaviour.StartCollecting();
                destroyedBehaviour.BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
                destroyedBehaviour.BuildingInstance.DateToInaugurate = TimeSpanGame.Now();

                destroyedBehaviour.Init();

                AddAnimalsIfHabitat(destroyedBehaviour);                       
                NewBuilding(destroyedBehaviour);

                MoveBuilding(destroyedBehaviour, created.X, created.Y, true, true);

                ArchetypeInstance buildingInstance = destroyedBehaviour.BuildingInstance;
                _zooBoard.AddInstance(buildingInstance);

                HabitatType oldHabitatType = (destroyedBehaviour.BuildingInstance.Archetype as HabitatArchetype).HabitatType;

                _buyingBuilding = null;
                _buyingBuildingAdditionalPurchase = null;

                this.SelectedInstance = null;

                if (OnPlaceInstance != null)
                {
                    OnPlaceInstance(GetPlaceableFromArchetypeInstance(buildingInstance));
                }
            }
		}

		// Update server data again because when create new habitat, something happen and an old habitat was set without an animal. 
		// There are some instances where habitats with the same animal and animal level are recreated so I need to check that the habitat isn't set empty.
		foreach (ArchetypeInstance modified in typedResult.modifiedHabitatsInServer)
        {
			HabitatInstance serverHabitat = modified as HabitatInstance;
			HabitatInstance boardHabitat = null;
			if (_zooBoard.HabitatInstances.TryGetValue(modified.Id, out boardHabitat))
            {
				boardHabitat.XPCap						= serverHabitat.XPCap;
				boardHabitat.CapCoins					= serverHabitat.CapCoins;
				boardHabitat.YieldPerSec					= serverHabitat.YieldPerSec;
				boardHabitat.CoinsAccumulated			= serverHabitat.CoinsAccumulated;
				boardHabitat.LastCoinsAccumDate			= serverHabitat.LastCoinsAccumDate;
                boardHabitat.CurrentVideoReward          = serverHabitat.CurrentVideoReward;
                boardHabitat.VideoRewardStart            = serverHabitat.VideoRewardStart;
			}
		}

		// Only the list of improved habitats is copied back for each decoration found on the
		// board.
		foreach (ArchetypeInstance modified in typedResult.modifiedDecorationsInServer)
        {
			DecorationInstance serverDeco = modified as DecorationInstance;
			DecorationInstance boardDeco = null;
			if (_zooBoard.DecorationInstances.TryGetValue(modified.Id, out boardDeco))
            {
				boardDeco.HabitatsImproved = serverDeco.HabitatsImproved;
			}
		}

		// If we do not call these, the decorations in placed habitat does not update the changes.
		UpdateDecorationBonuses();
	}

    /// <summary>
    /// Currency changes feed the missions outside visit mode: coins pass the new total, while food
    /// passes the change, so 120 after 100 reports 20.
    /// </summary>
    private void OnGameUserCurrencyChangedCallback(eCurrencyType type, float oldValue, float newValue)
    {
        if (_visitMode)
        {
            return;
        }

        float dif = newValue - oldValue;

		switch (type)
        {
			case eCurrencyType.coins:
				_missionManager.CoinsEarnt(newValue);
				break;

			case eCurrencyType.experience:
				break;

			case eCurrencyType.food:
				_missionManager.FoodAccumulated(dif);
				break;

			case eCurrencyType.premiumCoins:

				break;

			case eCurrencyType.satisfaction:

				break;
		}
	}
#endregion
}
