/*
 * Data holder pairing a building and its instance with source and target tiles and an inventory
 * flag.
 */
using Game.Docs.Shared;

namespace Game.Board
{
    public class BuildingChanges
    {
        public PlaceableBehaviour Building { get; set; }
        public BuildingInstance BuildingInstance { get; set; }
        public int SourceX { get; set; }
        public int SourceY { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        public bool ToInventory { get; set; }
    }
}
