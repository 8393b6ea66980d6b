/*
 * Holds the BuildingInstance data behind this behaviour and exposes its tile coordinates. Setting
 * TileX or TileY writes straight into the instance and raises _bSetPosition, which IsSetPosition
 * reports and lets callers clear. The tile getters and setters dereference BuildingInstance, so it
 * must be assigned first.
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



/// <summary>
/// Data holder for building behaviour
/// </summary>
public partial class PlaceableBehaviour {

  #region Private Attributes
  private BuildingInstance _buildingInstance;
  #endregion

  #region Getters / Schetters

  /// <summary>
  /// Gets or sets the building instance.
  /// </summary>
  /// <value>The building instance.</value>
  public BuildingInstance BuildingInstance {
    get {
      return _buildingInstance;
    }
    
    set {
      _buildingInstance = value;
    }
  }

  public int TileX {
    get {
      return BuildingInstance.X;
    }
    set {
      BuildingInstance.X = value;
      _bSetPosition = true;
    }
  }

  public int TileY {
    get {
      return BuildingInstance.Y;
    }
    set {
      BuildingInstance.Y = value;
      _bSetPosition = true;
    }
  }

  public bool IsSetPosition {
    get {
      return _bSetPosition;
    }
    set {
      _bSetPosition = value;
    }
  }

  #endregion
}
