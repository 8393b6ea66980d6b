/*
 * Runs a placed building's construction lifecycle every frame. Update reads
 * BuildingInstance.ConstructionState and the seconds left until DateToInaugurate. While the
 * building is in construction, it shows a progress bar. It swaps in a construction-area or
 * inauguration prefab as a preview dummy, and a click on the inauguration dummy queues a
 * DeployBuildingTask. When that task succeeds, its callback marks the instance Operative and calls
 * Deploy, which plays confetti and a sound and releases the progress view. _progress,
 * _constructionDummy, _prefabPath and _fxInaugurate are shared by Update, Deploy, the callbacks
 * and OnDestroy, and BuildingInstance must be assigned before Start or Update run.
 */
using UnityEngine;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.GUI;
using Framework.Containers;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Framework.Strings;
using Game.Screens;
using Game.Board;
using Framework.Utils.Tasks;
using Game.Tasks;
using Framework.Audio;

/// <summary>
/// Manage all related to building construction
/// </summary>
public partial class PlaceableBehaviour {
  protected virtual void Awake() {

  }

  /// <summary>
  /// The visual object is destroyed whenever it exists. The progress view is handed back only while
  /// the ScreenManager singleton and the map controller are still non-null; otherwise the reference
  /// is just dropped along with the others below.
  /// </summary>
  protected virtual void OnDestroy() {
    if ( _visualObject != null ) {
      ObjectFactory.DestroyVisualBuilding( _visualObject );
    }

    if ( _progress != null && Singleton<ScreenManager>.Instance != null && ScreenControllerMap.Controller != null ) {
      ScreenControllerMap.Controller.ReleaseProgressBehaviourView( _progress );
      _progress = null;
    }

    _buildingInstance = null;
    _constructionDummy = null;
    _visualObject = null;
    _spriteRenderer = null;
    _progress = null;
    _fxInaugurate = null;
  }

  protected virtual void Start() {
    // The SpriteRenderer getter may already have built the visual object, so it is created here
    // only if nothing has done so yet.
    if ( _spriteRenderer == null ) {
      CreateSpriteRenderer();
    }

    /*override Habitat instance inaugurate time*/
    if ( BuildingInstance is HabitatInstance ) {
      // Habitats skip construction entirely: the inaugurate date becomes now and the state
      // Operative, so Update never shows progress or a construction dummy for them.
      BuildingInstance.DateToInaugurate = TimeSpanGame.Now();
      BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
    }

    BoxCollider boxCollider = GetComponent<BoxCollider>();
    if ( boxCollider != null ) {
      boxCollider.center = new Vector3( boxCollider.center.x, boxCollider.center.y + 0.01f, boxCollider.center.z );
    }
  }

  protected virtual void OnEnable() {
    SetActiveProgressView( true );
  }

  protected virtual void OnDisable() {
    SetActiveProgressView( false );
    ReleaseFXinSeconds();
  }

  protected virtual void Update() {

    //Deactivate update (all logic) in visit mode
    if( Singleton< BoardBehaviour >.Instance.IsVisitMode ) {
      // Returns before any state change, so construction time, previews and the IsBuilding flag
      // are frozen while visiting.
      return;
    }

    /*inaugurated building*/
    if ( BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy ) {
      // A ReadyToDeploy building with time still left is sent back to InConstruction, and its
      // dummy is released. For example, a DateToInaugurate 30 seconds ahead gives 30, so the state
      // reverts. The preview block below then rebuilds the dummy with the construction-area prefab
      // in the same frame. The int cast truncates, so 29.9 seconds becomes 29.
      int secondsToInauguration = ( int )( BuildingInstance.DateToInaugurate - TimeSpanGame.Now() ).TotalSeconds;

      if ( secondsToInauguration > 0 ) {
        BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.InConstruction;

        /*Remove constructionDummy*/
        if ( _constructionDummy != null ) {
          _constructionDummy.transform.parent = null;
          Singleton<GameObjectManager>.Instance.Release( _constructionDummy );
          _constructionDummy = null;
        }
      }
    }

    /*Process time-base logic */
    if ( BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.InConstruction ) {
      /*Calculate seconds remaining to construction deploy */
      int secondsToInauguration = ( int )( BuildingInstance.DateToInaugurate - TimeSpanGame.Now() ).TotalSeconds;

      /*Construction progress */
      if ( _progress == null ) {
        // The progress view is taken from the screen controller only once and placed over this
        // building; later frames reuse it.
        _progress = ScreenControllerMap.Controller.GetNewProgressBehaviourView();
        ScreenControllerMap.Controller.PlaceProgressBehaviourViewOver( this, _progress );
      }

      if ( _progress != null ) {
        // The view receives the archetype's DeployTime as the total and the remaining seconds as
        // the current value.
        _progress.UpdateView( ( ( BuildingInstance.Archetype as BuildingArchetype ).DeployTime ), secondsToInauguration );
      }

      /*Construction ended */
      if ( secondsToInauguration <= 0 ) {
        // When the timer runs out, the state becomes ReadyToDeploy and the progress view is
        // returned. The construction-area dummy that still exists is then released by the else
        // branch below, and the next frame builds the inauguration dummy in its place.
        BuildingInstance.ConstructionState = BuildingInstance.eConstructionState.ReadyToDeploy;

        ScreenControllerMap.Controller.ReleaseProgressBehaviourView( _progress );
        _progress = null;
      }
      else {
        // The GameUser document is flagged as building on every frame while time remains; this
        // file only ever sets the flag to true.
        GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>( "GameUser" );
        gameUser.IsBuilding = true;
      }
    }

    /*Prepare construction preview */
    if ( _constructionDummy == null ) {

      // Because && binds tighter than ||, this is true in two groups of cases. The first is any
      // ordinary building (not MailOffice, GeneticReserve, AdministrativeCenterBehaviour,
      // RescueTeam or Headquarters) that is InConstruction or ReadyToDeploy. The second is one of
      // those five special types while it is still locked: MailOffice or GeneticReserve while
      // their MissionViewed stat is 0, or the other three while the user level is below
      // UnlockAtZooLvl.
      if ( !( BuildingInstance is MailOfficeInstance ) && !( BuildingInstance is GeneticReserveInstance ) && !( this is AdministrativeCenterBehaviour ) && !( BuildingInstance is RescueTeamInstance ) && !( BuildingInstance is HeadquartersInstance ) && _buildingInstance.ConstructionState == Game.Docs.Shared.BuildingInstance.eConstructionState.InConstruction || ( !( BuildingInstance is MailOfficeInstance ) && !( BuildingInstance is GeneticReserveInstance ) && !( this is AdministrativeCenterBehaviour ) && !( BuildingInstance is RescueTeamInstance ) && !( BuildingInstance is HeadquartersInstance ) && _buildingInstance.ConstructionState == Game.Docs.Shared.BuildingInstance.eConstructionState.ReadyToDeploy ||
        ( BuildingInstance is MailOfficeInstance && Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat( ZooStats.eStat.MissionViewed, "Mission_Campaign_217" ) == 0 || BuildingInstance is GeneticReserveInstance && Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat( ZooStats.eStat.MissionViewed, "Mission_Campaign_226" ) == 0 ||
        this is AdministrativeCenterBehaviour && Singleton<BoardBehaviour>.Instance.User.Level < BuildingInstance.Archetype.UnlockAtZooLvl || BuildingInstance is RescueTeamInstance && Singleton<BoardBehaviour>.Instance.User.Level < BuildingInstance.Archetype.UnlockAtZooLvl || BuildingInstance is HeadquartersInstance && Singleton<BoardBehaviour>.Instance.User.Level < BuildingInstance.Archetype.UnlockAtZooLvl ) ) ) {

        /*Hide building base and icon*/
        if ( !( BuildingInstance is HabitatInstance ) ) {
          // Children are counted before the dummy is parented, so only the building's own children
          // (such as its visual object) are hidden. They stay visible only in ReadyToDeploy; a
          // locked special building is hidden even when Operative.
          for ( int i = 0, l = gameObject.transform.childCount; i < l; ++i ) {
            gameObject.transform.GetChild( i ).gameObject.SetActive( _buildingInstance.ConstructionState == Game.Docs.Shared.BuildingInstance.eConstructionState.ReadyToDeploy );
          }

          PlaceableArchetype placeable = _buildingInstance.Archetype as PlaceableArchetype;
          // The building's own icon is found here so the dummy's icon can be aligned to it at the
          // end.
          GameObject buildingSprite = Framework.Utils.Scene.SearchForChildByTransform( gameObject.transform, "Sprite_Building" ).gameObject;

          // The path is built from the footprint, loaded from the archetype's bundle. For example,
          // Width 2 and Height 3 give ".../ConstructionArea-2X3.prefab".
          _prefabPath = "Assets/Game/Prefabs/buildings/" + "ConstructionArea" + "-" + placeable.Width.ToString() + "X" + placeable.Height.ToString() + ".prefab";
          string bundle = placeable.BundleName;

          // A ReadyToDeploy building uses the inauguration prefab from the "main" bundle instead.
          // MissionManager is told the building is completed each time this dummy is created.
          if ( _buildingInstance.ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy ) {
            _prefabPath = Game.GameConstants.StrToInauguratePrefabPath;
            bundle = "main";
            Singleton<BoardBehaviour>.Instance.MissionManager.BuildingCompleted( placeable.Id );
          }
          /*create gameobject  from level resource*/

          ScreenControllerMap controller = Framework.Utils.Patterns.Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerMap>();

          // The dummy is instantiated under the map controller, then reparented to this building
          // and aligned with its world position and rotation.
          _constructionDummy = Framework.Utils.Patterns.Singleton<GameObjectManager>.Instance.Instantiate( controller.gameObject, bundle, _prefabPath );
          _constructionDummy.transform.parent = gameObject.transform;
          _constructionDummy.transform.position = gameObject.transform.position;
          _constructionDummy.transform.rotation = gameObject.transform.rotation;

          //Input event to launch inaugurate animation
          if( _prefabPath == Game.GameConstants.StrToInauguratePrefabPath ) {
            // Only the inauguration dummy is clickable. The handler is removed again at the
            // release below, before the dummy goes back to GameObjectManager.
            _constructionDummy.GetComponent< Framework.GUI.Controller.ControlInput >().OnInputClickEvent += PlaceableBehaviourConstructionDummy_OnInputClickEvent;
          }

          /*Lock activation*/
          Transform cogwheel = Framework.Utils.Scene.SearchForChildByTransform( _constructionDummy.transform, "Lock" );
          if ( cogwheel != null ) {
            // The "Lock" child is shown only for the five special types. Reaching this point with
            // one of them means it is still locked; the administrative center is matched here by
            // ArchetypeID.
            bool activate = BuildingInstance is MailOfficeInstance || BuildingInstance is GeneticReserveInstance ||
              BuildingInstance is RescueTeamInstance || BuildingInstance is HeadquartersInstance ||
              ( BuildingInstance is BuildingInstance && BuildingInstance.ArchetypeID == "AdministrativeCenter" );
            cogwheel.gameObject.SetActive( activate );
          }

          Transform buildingIcon = Framework.Utils.Scene.SearchForChildByTransform( _constructionDummy.transform, "Sprite_Building" );
          if ( buildingIcon != null ) {
            // The dummy's icon copies the world position and rotation of the building's own
            // "Sprite_Building".
            buildingIcon.gameObject.transform.position = buildingSprite.transform.position;
            buildingIcon.gameObject.transform.rotation = buildingSprite.transform.rotation;
          }
        }
      }
    }
    else {
      // This drops a construction-area dummy once the state reaches ReadyToDeploy. Setting it to
      // null lets the next frame build the inauguration dummy; an existing inauguration dummy is
      // left alone because of the path check.
      if ( _constructionDummy != null && _prefabPath != Game.GameConstants.StrToInauguratePrefabPath && _buildingInstance.ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy ) {
        _constructionDummy.transform.parent = null;
        Framework.Utils.Patterns.Singleton<GameObjectManager>.Instance.Release( _constructionDummy );
        _constructionDummy = null;
      }
      else if ( _constructionDummy != null && !( BuildingInstance is MailOfficeInstance ) && !( BuildingInstance is GeneticReserveInstance ) && !( this is AdministrativeCenterBehaviour ) && !( BuildingInstance is RescueTeamInstance ) && !( BuildingInstance is HeadquartersInstance ) && BuildingInstance.ConstructionState == Game.Docs.Shared.BuildingInstance.eConstructionState.Operative || ( BuildingInstance is MailOfficeInstance && Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat( ZooStats.eStat.MissionViewed, "Mission_Campaign_217" ) > 0 || BuildingInstance is GeneticReserveInstance && Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat( ZooStats.eStat.MissionViewed, "Mission_Campaign_226" ) > 0 || this is AdministrativeCenterBehaviour && Singleton<BoardBehaviour>.Instance.User.Level >= BuildingInstance.Archetype.UnlockAtZooLvl || ( BuildingInstance is RescueTeamInstance && Singleton<BoardBehaviour>.Instance.User.Level >= BuildingInstance.Archetype.UnlockAtZooLvl || BuildingInstance is HeadquartersInstance && Singleton<BoardBehaviour>.Instance.User.Level >= BuildingInstance.Archetype.UnlockAtZooLvl ) ) ) {
        // This branch is reached once an ordinary building is Operative, or a special one is
        // unlocked (its mission stat above 0, or the level at least UnlockAtZooLvl). It
        // unsubscribes the click, re-shows the building and frees the dummy.
        if ( _prefabPath == Game.GameConstants.StrToInauguratePrefabPath ) {
          _constructionDummy.GetComponent< Framework.GUI.Controller.ControlInput >().OnInputClickEvent -= PlaceableBehaviourConstructionDummy_OnInputClickEvent;
        }

        /*Show building base and icon*/
        for ( int i = 0, l = gameObject.transform.childCount; i < l; ++i ) {
          gameObject.transform.GetChild( i ).gameObject.SetActive( true );
        }

        _constructionDummy.transform.parent = null;
        Framework.Utils.Patterns.Singleton<GameObjectManager>.Instance.Release( _constructionDummy );
        _constructionDummy = null;
        // Clearing the path keeps a later dummy from being mistaken for the clickable inauguration
        // one.
        _prefabPath = string.Empty;
      }
    }
  }

  /// <summary>
  /// Callback On Constructiuon dummy input (preview) event.
  /// </summary>
  /// <param name="controlInput">Control input.</param>
  void PlaceableBehaviourConstructionDummy_OnInputClickEvent( Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData ) {
    // A deploy task is queued only while BuildingInstance.PendingDeploy is false; otherwise the
    // click does nothing.
    if ( !BuildingInstance.PendingDeploy ) {
      DeployBuildingTask deployTask = new DeployBuildingTask( BuildingInstance );
      deployTask.OnTaskEnded += OnDeployBuildingTaskTaskEndedCallback;
      Framework.Utils.Patterns.Singleton<TaskManager>.Instance.AddTask( deployTask );
    }
  }

  public virtual void Init() {
    
  }

  /// <summary>
  /// The tint is semi-transparent in both cases: light pink at 0.75 alpha when placement is
  /// allowed, stronger red at 0.5 when it is not. Both go through the getter, which can create the
  /// visual object.
  /// </summary>
  public void SetPlaceBuilding( bool can ) {
    if ( can ) {
      SpriteRenderer.color = new Color( 1f, 0.8f, 0.8f, 0.75f );
    }
    else {
      SpriteRenderer.color = new Color( 1f, 0.35f, 0.35f, .5f );
    }
  }

  public void SetOriginalColor() {

    if ( SpriteRenderer != null ) {
      // Restores opaque white. The getter may create the visual object if none exists yet.
      SpriteRenderer.color = new Color( 1f, 1f, 1f, 1.0f );
    }
  }


  /// <summary>
  /// Deployes the building
  /// </summary>
  public virtual void Deploy() {

    /*Remove construction progress view*/
    ScreenControllerMap.Controller.ReleaseProgressBehaviourView( _progress );

    /*Particle system*/
    if ( _fxInaugurate == null ) {
      // Confetti and the sound are created only when no effect is active, so calling Deploy again
      // within the window does not stack them.
      _fxInaugurate = Singleton<GameObjectManager>.Instance.Instantiate( ScreenControllerMap.Controller.gameObject, "main", "Assets/Game/Prefabs/Main/Fx/Vfx_InaugurateConfeti.prefab", true );

      ParticleSystem particleSystem = _fxInaugurate.GetComponent<ParticleSystem>();

      _fxInaugurate.transform.position = transform.position;
      particleSystem.Play();

      // Invoke looks the method up by name, so renaming ReleaseFXinSeconds breaks the timed
      // release. OnDisable also releases the effect early.
      Invoke( "ReleaseFXinSeconds", 4f );

      Framework.Utils.Patterns.Singleton<AudioManager>.Instance.CreateAudioAndPlay( "main", "Assets/Game/Audio/UI/Mission_access.wav", AudioChannels.SOUNDFX );
    }

    // The view was already released above. Clearing the reference keeps OnDestroy and
    // SetActiveProgressView from touching it again.
    _progress = null;

    // The data instance is deployed last, after the visual feedback has started.
    BuildingInstance.Deploy();
  }

  public void ReleaseFXinSeconds() {
    if ( _fxInaugurate != null ) {
      Framework.Utils.Patterns.Singleton<GameObjectManager>.Instance.Release( _fxInaugurate );
      _fxInaugurate = null;
    }
  }

  #region Private Attributes
  /// <summary>
  /// Raised by the TileX and TileY setters and exposed through IsSetPosition.
  /// </summary>
  private bool _bSetPosition;
  private ProgressBehaviourView _progress;
  private GameObject _constructionDummy;
  /// <summary>
  /// Empty when no dummy exists; compared with the inauguration path to decide whether the dummy
  /// carries the click handler.
  /// </summary>
  private string _prefabPath = string.Empty;
  private GameObject _fxInaugurate;
  #endregion



  /// <summary>
  /// Only a successful DeployBuildingTaskResult with a non-null instance has any effect; failure
  /// does nothing. The server state is applied first, then the state is marked Operative. Deploy is
  /// called on whatever behaviour the board maps to this instance's Id rather than on this, and
  /// then missions and the skip button are updated.
  /// </summary>
  private void OnDeployBuildingTaskTaskEndedCallback( TaskResult result ) {
    /*get result*/
    DeployBuildingTaskResult deployBuildingTaskResult = result as DeployBuildingTaskResult;

    /*get building instance*/
    BuildingInstance buildingInstance = BuildingInstance;

    /*if not null and all went well, update GUI*/
    if ( buildingInstance != null && deployBuildingTaskResult != null && deployBuildingTaskResult.IsOK ) {
      /* Update server state */
      Singleton< BoardBehaviour >.Instance.ApplyNewServerUserState( deployBuildingTaskResult.NewServerUserState );

      //update visual state
      buildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;

      PlaceableBehaviour instance= Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId( buildingInstance.Id );

      if ( instance != null ) {
        instance.Deploy();
      }

      /* Update missions */
      Singleton< BoardBehaviour >.Instance.MissionManager.UpdateMissions( false );

      /* Hide skip building button */
      ScreenControllerMap.Controller.BuildingSkipInputBehaviour.Hidden();
    }
  }

  /// <summary>
  /// Used by OnEnable and OnDisable; does nothing when no progress view is held.
  /// </summary>
  private void SetActiveProgressView( bool active ) {
    if ( _progress != null ) {
      _progress.SetActive( active );
    }
  }
}
