namespace Game.Network.CommandData
{
    /// <summary>
    /// An instance's place on the board as the edition-mode command sends it: its id, its tile
    /// and, for decorations coming from the inventory, its archetype id (else empty).
    /// </summary>
    public class MapItemPosition
    {
        public string Id;
        public int X;
        public int Y;
        public string ArchetypeID;

        public MapItemPosition(string id, int x, int y, string archetypeID)
        {
            Id = id;
            X = x;
            Y = y;
            ArchetypeID = archetypeID;
        }
    }
}
