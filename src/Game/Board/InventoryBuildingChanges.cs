/*
 * Plain data holder that pairs an ArchetypeInstance with two integer coordinate pairs, a source
 * position and a target position. The properties are freely settable and have no checks or logic.
 */
using Game;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Utils;
using Framework.Utils.Tasks;
using Game.Tasks;
using Game.Docs.Shared;

namespace Game.Board
{
    public class InventoryBuildingChanges
    {
        public ArchetypeInstance Building
        {
            get;
            set;
        }
        public int SourceX
        {
            get;
            set;
        }
        public int SourceY
        {
            get;
            set;
        }
        public int PosX
        {
            get;
            set;
        }
        public int PosY
        {
            get;
            set;
        }
    }
}
