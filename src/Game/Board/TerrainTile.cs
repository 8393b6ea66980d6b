/*
 * Holds one board cell's road, building, fence and lock state, plus a list of up to four
 * orthogonal neighbors that also carry road, so paths can be walked from road tile to road tile.
 * Every setter that can change HasRoad calls UpdateAdjacents. That method rewrites this tile's
 * list and adds or removes this tile in its orthogonal neighbors' lists. Neighbors must be linked
 * through SetNeighbors before any adjacency is found. State is converted to and from an int by
 * SetFromPack and GetPack, and the fence flag is not part of it.
 */
using System;
using UnityEngine;

namespace Game.Board
{
    [Serializable]
    public class TerrainTile
    {
        /// <summary>
        /// Count of neighbor slots; half of it is the step from a slot to its opposite.
        /// </summary>
        private const int _SIZE = 8;
        /// <summary>
        /// Pack layout: bit 30 is manual road, bit 29 is building, and bits 16-23 hold the
        /// automatic road count. GetPack leaves the low 16 bits zero, and
        /// TerrainArea.GetSubmitChanges fills them with the tile index.
        /// </summary>
        private const int _BIT_MANUAL_ROAD = 0x40000000;
        private const int _BIT_BUILDING = 0x20000000;
        private const int _MASK_COUNT = 0x00ff0000;

#region CtorDtor
        public TerrainTile(Rect rect, Vector3 worldPosition)
        {
            _rect                = rect;
            _worldPosition       = worldPosition;
            _automaticRoadCount  = 0;
            _manualRoad          = false;
            _building            = false;
        }
#endregion

        /// <summary>
        /// Road only counts where no building or fence sits on the tile; a manual road alone is
        /// enough, as is any automatic count above zero.
        /// </summary>
        public bool HasRoad
        {
            get { bool hasRoad = (_automaticRoadCount > 0 || _manualRoad) && !_building && !_haveFence; return hasRoad; }
        }

        public bool HaveFence
        {
            get { return _haveFence; }
            set
            {
                _haveFence = value;
                UpdateAdjacents();
            }
        }

        /// <summary>
        /// Unlike HasRoad this ignores buildings, so a building over an automatic road still
        /// reports it; CanPlaceBuilding refuses any tile where this is true.
        /// </summary>
        public bool AutomaticRoad
        {
            get { return _automaticRoadCount > 0 && !_haveFence; }
        }

        // custom lock is used for free tiles
        public bool CustomLock { get; set; }

        public bool HasBuilding
        {
            get { return _building; }
            set
            {
                _building = value;
                UpdateAdjacents();
            }
        }

        /// <summary>
        /// Cleared means neither custom lock nor building is set; roads and fences do not affect
        /// it.
        /// </summary>
        public bool IsCleared
        {
            get { return !(CustomLock || HasBuilding); }
        }

        public int AutomaticRoadCount
        {
            get { return _automaticRoadCount; }
            set
            {
                // Negative values are dropped silently and leave both the count and the adjacency
                // lists unchanged.
                if (value >= 0)
                {
                    _automaticRoadCount = value;
                    UpdateAdjacents();
                }
            }
        }

        public bool ManualRoad
        {
            get { return _manualRoad; }
            set
            {
                _manualRoad = value;
                UpdateAdjacents();
            }
        }

        /// <summary>
        /// X and Y stay -1 until assigned after construction.
        /// </summary>
        public int X { get { return _tileX; } set { _tileX = value; } }

        public int Y { get { return _tileY; } set { _tileY = value; } }

        public TerrainTile[] Neighbors { get { return _neighbors; } set { _neighbors = value; } }

        public TerrainTile[] Adjacents { get { return _roadAdjacents; } }

        public Rect Rect { get { return _rect; } }

        public Vector3 LocalPosition { get { float isoOffsetX = 0 * (_rect.width / 2) + 0 * -(_rect.width / 2); return new Vector3(Rect.center.x + isoOffsetX, Rect.center.y, 0.0f); } }

        public Vector3 WorldPosition { get { return _worldPosition; } }

        /// <summary>
        /// Stores neighbors clockwise from north: n=0, ne=1, e=2, se=3, s=4, sw=5, w=6, nw=7. Even
        /// slots are the four orthogonal ones, and a Cardinals value is used directly as a slot
        /// index.
        /// </summary>
        public void SetNeighbors(TerrainTile n, TerrainTile e, TerrainTile s, TerrainTile w, TerrainTile ne, TerrainTile se, TerrainTile sw, TerrainTile nw)
        {
            _neighbors[0] = n;
            _neighbors[2] = e;
            _neighbors[6] = w;
            _neighbors[4] = s;
            _neighbors[1] = ne;
            _neighbors[7] = nw;
            _neighbors[3] = se;
            _neighbors[5] = sw;
        }

        /// <summary>
        /// Scans the road list in rotation starting at index modulo 4 and returns the first filled
        /// slot with its direction; for example, index 5 checks slots 1, 2, 3, 0. An empty list
        /// gives null and North.
        /// </summary>
        public TerrainTile GetAdjacent(int index, out Cardinals direction)
        {
            for (int i = 0; i < _roadAdjacents.Length; ++i)
            {
                int j = (i + index) % _roadAdjacents.Length;

                if (_roadAdjacents[j] != null)
                {
                    GetTileDirection(_roadAdjacents[j], out direction);
                    return _roadAdjacents[j];
                }
            }

            direction = Cardinals.North;
            return null;
        }

        /// <summary>
        /// Returns the neighbor in that direction only when it is currently linked as a road
        /// adjacent, otherwise null.
        /// </summary>
        public TerrainTile GetAdjacent(Cardinals direction)
        {
            TerrainTile neighbor = _neighbors[(int)direction];

            for (int i = 0; i < _roadAdjacents.Length; ++i)
            {
                if (_roadAdjacents[i] == neighbor)
                    return neighbor;
            }

            return null;
        }

        /// <summary>
        /// The direction is the slot where adjacent sits in _neighbors; null or a non-neighbor
        /// gives false with North.
        /// </summary>
        public bool GetTileDirection(TerrainTile adjacent, out Cardinals direction)
        {
            if (null != adjacent)
            {
                direction = Cardinals.North;
                bool found = false;

                for (int i = 0; i < _neighbors.Length; ++i)
                {
                    if (_neighbors[i] == adjacent)
                    {
                        found = true;
                        direction = (Cardinals)i;
                        break;
                    }
                }

                if (found)
                    return true;
            }

            direction = Cardinals.North;
            return false;
        }

        /// <summary>
        /// Same rotating scan as GetAdjacent, but it skips the adjacent lying opposite to
        /// direction, so a walker heading east (slot 2) is not sent back west (slot 6). Returns
        /// null when that opposite one is the only road adjacent.
        /// </summary>
        public TerrainTile GetRandomForwardAdjacent(int index, Cardinals direction)
        {
            Cardinals op = GetOppositeDirection(direction);

            for (int i = 0; i < _roadAdjacents.Length; ++i)
            {
                int j = (i + index) % _roadAdjacents.Length;

                Cardinals d;
                if (GetTileDirection(_roadAdjacents[j], out d))
                {
                    if (d != op)
                        return _roadAdjacents[j];
                }
            }

            return null;
        }

        public static Cardinals GetOppositeDirection(Cardinals direction)
        {
            // For example, slot 3 (se) maps to (3 + 4) % 8 = 7 (nw).
            Cardinals op = (Cardinals)(((int)direction + (_SIZE / 2)) % _SIZE);
            return op;
        }

        public void SetFromPack(int pack)
        {
            // Fields are written directly rather than through the setters, so the adjacency update
            // runs once at the end.
            _manualRoad = (pack & _BIT_MANUAL_ROAD) != 0;
            _building   = (pack & _BIT_BUILDING) != 0;
            // For example, pack 0x40030000 gives a manual road and an automatic count of 3.
            _automaticRoadCount = (pack & _MASK_COUNT) >> 16;
            UpdateAdjacents();
        }

        public int GetPack()
        {
            int pack = 0;

            if (_manualRoad)
                pack |= _BIT_MANUAL_ROAD;

            if (_building)
                pack |= _BIT_BUILDING;

            // Counts above 255 lose their high bits here.
            pack |= (_automaticRoadCount & 0xff) << 16;

            return pack;
        }

        /// <summary>
        /// Only even (orthogonal) slots are visited. Removing this tile from a neighbor leaves a
        /// null hole, which a later add fills through its first-empty-slot search.
        /// </summary>
        private void UpdateAdjacents()
        {
            for (int i = 0; i < _roadAdjacents.Length; ++i)
            {
                _roadAdjacents[i] = null;
            }

            if (!HasRoad)
            {
                for (int i = 0; i < _neighbors.Length; i += 2)
                {
                    TerrainTile t = _neighbors[i];
                    if (null != t)
                    {
                        for (int j = 0; j < t._roadAdjacents.Length; ++j)
                        {
                            if (t._roadAdjacents[j] == this)
                            {
                                t._roadAdjacents[j] = null;
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < _neighbors.Length; i += 2)
                {
                    TerrainTile t = _neighbors[i];

                    if (null != t && t.HasRoad)
                    {

                        bool alreadyFound = false;

                        for (int j = 0; j < t._roadAdjacents.Length; ++j)
                        {
                            if (t._roadAdjacents[j] == this)
                            {
                                alreadyFound = true;
                                break;
                            }
                        }

                        // A neighbor whose four slots are all filled keeps its list unchanged.
                        if (!alreadyFound)
                        {
                            for (int j = 0; j < t._roadAdjacents.Length; ++j)
                            {
                                if (t._roadAdjacents[j] == null)
                                {
                                    t._roadAdjacents[j] = this;
                                    break;
                                }
                            }
                        }
                    }
                }

                // This tile's own list is rebuilt packed from slot 0 in the order N, E, S, W.
                int idx = 0;

                for (int i = 0; i < _neighbors.Length; i += 2)
                {
                    TerrainTile t = _neighbors[i];

                    if (null != t && t.HasRoad)
                    {
                        _roadAdjacents[idx] = t;
                        idx++;
                    }
                }
            }
        }

        private TerrainTile[] _neighbors = new TerrainTile[8];
        /// <summary>
        /// Holds at most the four orthogonal road neighbors; diagonal ones are never linked.
        /// </summary>
        private TerrainTile[] _roadAdjacents = new TerrainTile[4];

        private bool _manualRoad;
        private bool _building;
        private bool _haveFence;

        private int _tileX = -1;
        private int _tileY = -1;

        private int _automaticRoadCount;

        private Rect    _rect;

        private Vector3 _worldPosition;
    }
}
