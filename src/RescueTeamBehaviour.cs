/*
 * A distinct PlaceableBehaviour subtype that adds no members and inherits all behaviour.
 */
using UnityEngine;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;

public class RescueTeamBehaviour : PlaceableBehaviour {
}
