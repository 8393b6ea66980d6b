/*
 * Declares the MonoBehaviour base of the partial class. It adds empty virtual hooks for placing,
 * moving, creating, deleting, reverting and selecting buildings. Each does nothing here, so a
 * subclass overrides only the ones it needs, and the board behaviour is left to the other partial
 * files.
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
/// Base class for behaviour of all placeable object on map
/// </summary>
public partial class PlaceableBehaviour : MonoBehaviour {

  public virtual void OnPlaceBuilding( PlaceableBehaviour instance ) {
    
  }

  public virtual void OnMoveInstance( PlaceableBehaviour instance, bool purchased, bool goodPlace ) {

  }

  public virtual void OnNewBuilding( PlaceableBehaviour instance ) {
    
  }

  public virtual void OnDeleteBuilding( PlaceableBehaviour instance ) {
    
  }

  public virtual void OnRevertBuildingChanges( PlaceableBehaviour instance ) {
    
  }

  public virtual void OnBuildingSelection( PlaceableBehaviour oldInstance, PlaceableBehaviour newInstance) {
    
  }
}
