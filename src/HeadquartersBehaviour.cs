/*
 * Empty subclass that adds no members, so its behaviour comes from PlaceableBehaviour.
 */
using Game.Docs.Shared;

public class HeadquartersBehaviour : PlaceableBehaviour
{
}
