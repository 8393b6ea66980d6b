namespace Game.Screens
{
    /// <summary>
    /// Item categories of the shop and inventory tabs; the shop keeps the chosen one as its int
    /// value in PlayerPrefs.
    /// </summary>
    public enum ItemShopType
    {
        Animals,
        Buildings,
        Decorations,
        Special
    }
}
