using UnityEngine;
using Framework.GUI.Controller;
using UnityEngine.EventSystems;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Framework.Strings;
using Framework.GUI;
using Game.Screens;
using Framework.Utils.Tasks;
using Game.Board;
using Framework.Audio;
using Game.Tasks;
using Game.Network;

/// <summary>
/// Awake reads ControlInput from this object, so the attribute guarantees it exists.
/// </summary>
[RequireComponent( typeof( ControlInput ) )]
/// <summary>
/// Handles input over the map regions and region unlocking
/// </summary>
public class RegionInputBehaviour : MonoBehaviour {
  
  /// <summary>
  /// Receives null when the tap hit no tile.
  /// </summary>
  public delegate void OnBackgroundGridClickDelegate( TerrainTile tileClick );

  /// <summary>
  /// On background grid tile click event.
  /// </summary>
  public static OnBackgroundGridClickDelegate OnBackgroundGridClickEvent;

  [SerializeField]
  private UnlockRegionButton _unlockRegionButton;

  /// <summary>
  /// It's the click down
  /// </summary>
  private bool _clickIsDown = false;

  /// <summary>
  /// Blocking all inputs from this behaviour (example: when constructing, any of these inputs should be launch)
  /// </summary>
  private static bool _blockClick = false;

  /// <summary>
  /// Sets the block clicks.
  /// </summary>
  /// <value><c>true</c> if block click; otherwise, <c>false</c>.</value>
  public static bool BlockClick {
    get {
      return _blockClick;
    }

    set {
      _blockClick = value;
    }
  }

  /// <summary>
  /// Awake this instance.
  /// </summary>
  private void Awake() {
    ControlInput input = GetComponent< ControlInput >();

    //Setting events callbacks
    input.OnInputClickEvent += OnRegionButtonClickCallback;
    // The serialized button must be assigned in the inspector or this throws.
    _unlockRegionButton.OnBuyRegionEvent += OnBuyRegionCallback;
  }

  /// <summary>
  /// Update this instance.
  /// </summary>
  private void Update() {
    if( Framework.Utils.Patterns.Singleton< BoardBehaviour >.Instance != null && Framework.Utils.Patterns.Singleton< BoardBehaviour >.Instance.CameraBehaviour != null && 
      Framework.Utils.Patterns.Singleton< BoardBehaviour >.Instance.CameraBehaviour.IsMovingCamera == true )
    {
      // Camera dragging cancels any pending press.
      _clickIsDown = false;
    }
  }

  /// <summary>
  /// Input OnRegionButtonClickCallback event
  /// </summary>
  /// <param name="controlInput">Control input.</param>
  private void OnRegionButtonClickCallback( IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData ) {
    //Deactivate updates in visit mode
    if( Singleton<BoardBehaviour>.Instance.IsVisitMode ) {
      return;
    }

    /*Unlock only if background is not blocked 
    (blocked by pressing over a building, lock tool, construction tool, etc)
    */
    if ( !_blockClick ) {

      /* Check input click over a grid */
      TerrainTile terrainTile = Singleton<BoardBehaviour>.Instance.Terrain.GetTile( eventData.position );

      // Fires before the null check, so listeners also receive null tiles.
      LaunchBackgroundClick( terrainTile );

      /* No tile */
      if ( terrainTile == null ) {
        _unlockRegionButton.Hidden(); 

        return;
      }



      /*Get Idx of chunk*/
      int idx = Singleton<BoardBehaviour>.Instance.GetChunkIdx( terrainTile.X, terrainTile.Y );

      /* Get chunk GameObject by idx */
      GameObject chunkFrame = Singleton<BoardBehaviour>.Instance.GetChunkGameObject( idx );

      /* Gameobject doesn't exists */
      if ( chunkFrame == null ) {
        _unlockRegionButton.Hidden();

        return;
      }

      /*Region can only be unlocked if there is no current max level visit mode  or zoo visit mode */
			if(Singleton<BoardBehaviour>.Instance.ZooState != eZooStates.Normal)
			{
				_unlockRegionButton.Hidden();
				return;
			} 

      /*if chunk is locked and can buy it*/
      if ( !Singleton<BoardBehaviour>.Instance.IsChunkUnlocked( idx ) && Singleton<BoardBehaviour>.Instance.CanChunkBuy( idx ) ) {
        _unlockRegionButton.SetInRegion( chunkFrame, idx );

        /* Get expansion by current regions */
        string expansionId = "Land" + ( Singleton<BoardBehaviour>.Instance.GetunlockedRegionCount() - 3 ).ToString();

        ArchetypeDatabase adb = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>( "ArchetypeDB" );
        // Lookup follows the dictionary's indexer behaviour for a missing key; the null check
        // below covers only a stored null.
        Game.Docs.Shared.Archetypes.ExpansionArchetype expansion = adb.Expansions[ expansionId ];

        /* Parse expansion archetype */
        if ( expansion != null ) {
          /*Aviable to buy region by premium*/
          if ( expansion.Cost.PremiumCoins > 0  ) {
            // Premium price takes precedence when both costs are set.
            _unlockRegionButton.PriceText.text = StringEx.GetCurrencyFormat( ( int )expansion.Cost.PremiumCoins );
            _unlockRegionButton.IconCoins.SetActive( false );
            _unlockRegionButton.IconTickets.SetActive( true );
          }
            /*Aviable to buy region by coins*/
          else if ( expansion.Cost.Coins > 0  ) {
            _unlockRegionButton.PriceText.text = StringEx.GetCurrencyFormat( ( int )expansion.Cost.Coins );
            _unlockRegionButton.IconCoins.SetActive( true );
            _unlockRegionButton.IconTickets.SetActive( false );
          }
						else 
						{
							_unlockRegionButton.PriceText.text = "???";
						}
        }
      }
      else {
        _unlockRegionButton.Hidden();
      }
    }
  }

  private void LaunchBackgroundClick( TerrainTile tileClick ) {
    if ( !_blockClick && OnBackgroundGridClickEvent != null ) {
      OnBackgroundGridClickEvent( tileClick );
    }
  }

  /// <summary>
  /// Button event OnBuyRegionCallback
  /// </summary>
  /// <param name="regionID">Region I.</param>
  private void OnBuyRegionCallback( int regionID ) {
    // The button hides before the request, so it cannot be tapped twice while the task runs.
    _unlockRegionButton.Hidden();

    /*Unlock slot using unlock slot task*/
    GameUser gameUser = Singleton<DocumentService>.Instance.GetDocument<GameUser>( "GameUser" );

    /* Get expansion by current regions */
    string expansionId = "Land" + ( Singleton<BoardBehaviour>.Instance.GetunlockedRegionCount() - 3 ).ToString();

    ArchetypeDatabase adb = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>( "ArchetypeDB" );
    Game.Docs.Shared.Archetypes.ExpansionArchetype expansion = adb.Expansions[ expansionId ];

    /* Parse expansion archetype */
    if ( expansion != null ) {
      /* Do unlock slot task */
      UnlockSlotTask unlockSlotTask = new UnlockSlotTask( null, NetworkConstantsZoo.eUnlockSlotParam.UnlockRegionSlot, regionID );
      // regionID is sent as the slot; the expansion lookup only gates whether a request is sent.
      unlockSlotTask.OnTaskEnded += OnUnlockSlotTaskTaskEndedCallback;

      // Show loading 
      ScreenControllerServerLoading.Show();

      Singleton<TaskManager>.Instance.AddTask( unlockSlotTask );
    }
  }

  /// <summary>
  /// Called when [unlock slot task task ended callback].
  /// </summary>
  /// <param name="result">Result.</param>
  private void OnUnlockSlotTaskTaskEndedCallback( TaskResult result ) {
    // Hide loading 
    ScreenControllerServerLoading.Hide();

    UnlockSlotTaskResult unlockSlotTaskResult = result as UnlockSlotTaskResult;

    // Throws if the result is not an UnlockSlotTaskResult, because the cast result is used without
    // a check.
    if ( unlockSlotTaskResult.IsOK ) {
      GameUser user = Framework.Utils.Patterns.Singleton<Framework.IO.DocumentService.DocumentService>.Instance.GetDocument<Game.Docs.Shared.GameUser>( "GameUser" );
      // Local balances are reduced by the server-reported cost, not the displayed price.
      user.Currency.SetCoins( user.Currency.Coins - unlockSlotTaskResult.Cost.Coins );
      user.Currency.SetPremiumCoins( user.Currency.PremiumCoins - unlockSlotTaskResult.Cost.PremiumCoins );

      Framework.Utils.Patterns.Singleton< BoardBehaviour >.Instance.UnlockChunk( unlockSlotTaskResult.SlotNumber );
      Framework.Utils.Patterns.Singleton< BoardBehaviour >.Instance.UpdateRegionButtonsStatus();
    } 
    else {
      /*Aview no resources viewer*/
      if ( unlockSlotTaskResult.ResultCode == NetworkConstantsZoo.k_Result_NotEnoughCoins ) {
        ScreenControllerNoResources.Show( ScreenControllerNoResources.ResourceType.Coins );
      }
      else if ( unlockSlotTaskResult.ResultCode == NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins ) {
        ScreenControllerNoResources.Show( ScreenControllerNoResources.ResourceType.PremiumCoins );
      }
    }
  }
}
