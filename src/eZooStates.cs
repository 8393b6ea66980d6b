/// <summary>
/// What the board is doing: BoardBehaviour keeps a stack of these (ZooState is the top).
/// </summary>
public enum eZooStates
{
    Normal,
    Buy,
    BuildingEdition,
    SilentEdition,
    PlaceFromInventory,
    FeedingAnimal
}
