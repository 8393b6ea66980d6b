/*
 * Builds the building's visual object from its archetype on first need and keeps the
 * SpriteRenderer of its "Sprite_Building" child. The SpriteRenderer getter creates the visual
 * object lazily, so Start, the tint methods or any caller can trigger it. The object is parented
 * under this transform, and OnDestroy destroys it through ObjectFactory. Width and Height read the
 * footprint from the archetype cast to PlaceableArchetype.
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
/// Manage the sprite representation for this building
/// </summary>
public partial class PlaceableBehaviour {
  
  #region Private Attributes

  private GameObject _visualObject;
  private SpriteRenderer _spriteRenderer;

  #endregion

  #region Getters / Schetters

  public SpriteRenderer SpriteRenderer {
    get {
      if ( _spriteRenderer == null ) {
        CreateSpriteRenderer();
      }

      return _spriteRenderer;
    }
  }

  protected GameObject VisualObject {
    get {
      return _visualObject;
    }
  }

  #endregion

  #region Private Methods

  /// <summary>
  /// Creates the sprite renderer.
  /// </summary>
  private void CreateSpriteRenderer() {
    _visualObject = ObjectFactory.CreateVisualBuilding( _buildingInstance.Archetype );

    _visualObject.layer = LayerMask.NameToLayer( "Building" );

    // Passing false keeps the local transform relative to the building, so zeroing the position
    // and angles puts the visual exactly on the building's origin.
    _visualObject.transform.SetParent( transform, false );
    _visualObject.transform.localPosition = Vector3.zero;

    _visualObject.transform.localEulerAngles = Vector3.zero;

    Transform spriteBuilding = _visualObject.transform.FindChild( "Sprite_Building" );

    if ( spriteBuilding ) {
      _spriteRenderer = spriteBuilding.GetComponent<SpriteRenderer>();

      if ( _spriteRenderer != null ) {
        // The sprite gets a fixed tilt of 30 degrees about X and -45 degrees about Y, and the
        // Buildings sorting order so it layers with other buildings.
        _spriteRenderer.transform.localRotation = Quaternion.Euler( 30.0f, -45.0f, 0 );
        _spriteRenderer.transform.localPosition = new Vector3( 0, 0, 0 );
        _spriteRenderer.sortingOrder = SortingOrders.Buildings;
      }
    } 
  }


  #endregion

  public int Width {
    get {
      return ( BuildingInstance.Archetype as PlaceableArchetype ).Width;
    }
  }

  public int Height {
    get {
      return ( BuildingInstance.Archetype as PlaceableArchetype ).Height;
    }
  }
}
