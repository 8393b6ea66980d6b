/// <summary>
/// Where the building being placed comes from: BoardBehaviour keeps it while in the Buy or
/// PlaceFromInventory state.
/// </summary>
public enum BuyStateInfo
{
    Unknown,
    FromShop,
    FromInventory,
    FromRepeat,
    FromServices
}
