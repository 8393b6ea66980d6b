/*
 * Keeps the road layer of the terrain grid in step with manual road edits and building placement,
 * and records every touched tile so an edit session can be submitted or rolled back. A tile counts
 * as road when it has a manual road or a positive automatic count. Buildings that generate roads
 * add one to the count of each tile in the ring around their footprint. ClearRoad, ToggleRoad and
 * the building helpers change tiles only between BeginEdition and EndEdition, and each snapshots a
 * tile the first time it is touched. Every repaint builds an eight-neighbour mask, maps it through
 * a 256-entry table to a sprite index, and turns that index into UVs in an 8x8 atlas.
 */
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using System.Collections.Generic;
using UnityEngine;
using Game.Docs.Shared.Archetypes;
using Framework.Utils;

namespace Game.Board
{
    public class Roads
    {
        /// <summary>
        /// The flag is false for manual toggles and, on revert, true when the snapshot had an
        /// automatic count above zero.
        /// </summary>
        public delegate void RoadCreatedDelgate(int x, int y, bool automatic);

        public event RoadCreatedDelgate OnRoadCreated;
        public delegate void RoadClearedDelegate(int x, int y, bool automatic);

        public event RoadClearedDelegate OnRoadCleared;
        public delegate void TileChangesDelegate(TerrainTile tile);

        /// <summary>
        /// Raised for every tile whose road, building or count state may have changed, often
        /// several times for the same tile in one operation.
        /// </summary>
        public event TileChangesDelegate OnTileChanges;
        
        private TerrainArea _terrain;
        /// <summary>
        /// True between BeginEdition and EndEdition; ClearRoad, ToggleRoad and the building helpers
        /// skip their tile changes while it is false.
        /// </summary>
        private bool _bEdition;
        
        /// <summary>
        /// Snapshot of one tile's road-related fields taken the first time an edit session touches
        /// it; RevertChanges copies these values back onto the tile.
        /// </summary>
        private class RoadChanges
        {
            public bool ManualRoad;
            public bool HasBuilding;
            public bool CustomLock;
            public TerrainTile Tile;
            
            
            public RoadChanges()
            {
            }
            
            /// <summary>
            /// Road state as it was at snapshot time: a manual road or an automatic count above
            /// zero.
            /// </summary>
            public bool HasRoad
            {
                get { return ManualRoad || AutomaticRoadCount > 0; }
            }

            private int _automaticRoadCount;

            public int AutomaticRoadCount
            {
                get
                {
                    return _automaticRoadCount;
                }
                set
                {
                    _automaticRoadCount = value;
                }
            }            
        }

        /// <summary>
        /// One entry per tile touched in the current session, in first-touch order; GetRoadChanges
        /// keeps it free of duplicates.
        /// </summary>
        private List<RoadChanges> _editedTiles = new List<RoadChanges>();        

        public Roads()
        {
            _bEdition = false;
        }
        
        /// <summary>
        /// Must run before any method that reads the terrain. Each packed value in the board's road
        /// list is turned into grid coordinates and handed to that tile to unpack; values for which
        /// GetTileCoordinates fails are skipped. Nothing is repainted here; SetupRoads repaints the
        /// grid.
        /// </summary>
        public void Init(TerrainArea terrain)
        {
            _terrain = terrain;

            foreach (int xy in _terrain.Board.ZooBoard.Roads)
            {
                int y;
                int x;

                if (_terrain.GetTileCoordinates(xy, out y, out x))
                {
                    _terrain.Tiles[y, x].SetFromPack(xy);
                }    
            }
        }

        /// <summary>
        /// Drops the created and cleared subscribers and the terrain reference; methods that read
        /// the terrain cannot be used again until Init runs.
        /// </summary>
        public void End()
        {					
			OnRoadCreated = null;
			OnRoadCleared = null;
            _terrain = null;
        }

        public void Update()
        {

        }       
                

        /// <summary>
        /// Starts recording; calling it again during a session keeps the existing history instead
        /// of resetting it.
        /// </summary>
        public void BeginEdition()
        {
            if (_bEdition == false)
            {
                _bEdition = true;
            }
        }        

        /// <summary>
        /// Appends each edited tile, in first-touch order, to the caller's list and forgets the
        /// snapshots, so a later RevertChanges cannot undo these changes while the session stays
        /// open.
        /// </summary>
        public void GetSubmitChanges(List<TerrainTile> tiles)
        {
            foreach (var edit in _editedTiles)
            {
                tiles.Add(edit.Tile);
            }                        

            _editedTiles.Clear();
        }


        /// <summary>
        /// Rolls every touched tile back to its snapshot, repaints it and its neighbours, notifies
        /// listeners and empties the history; the session itself stays active.
        /// </summary>
        public void RevertChanges()
        {
            foreach (var edit in _editedTiles)
            {
                edit.Tile.AutomaticRoadCount = edit.AutomaticRoadCount;
                edit.Tile.ManualRoad = edit.ManualRoad;
                edit.Tile.HasBuilding = edit.HasBuilding;
                edit.Tile.CustomLock = edit.CustomLock;
                
                // The tile is repainted on its own because RefreshRoadTileAndNeighbors only walks
                // the Neighbors array; both calls are needed since the neighbours' masks depend on
                // this tile's restored road state.
                RefreshRoadTile(edit.Tile);
                RefreshRoadTileAndNeighbors(edit.Tile);

                if (edit.HasRoad && edit.Tile.HasRoad == false && OnRoadCleared != null)
                    OnRoadCleared(edit.Tile.X, edit.Tile.Y, (edit.AutomaticRoadCount > 0));

                if (edit.HasRoad == false && edit.Tile.HasRoad && OnRoadCreated != null)
                    OnRoadCreated(edit.Tile.X, edit.Tile.Y, (edit.AutomaticRoadCount > 0));

                if (OnTileChanges != null)
                {
                    OnTileChanges(edit.Tile);
                }
            }            

            _editedTiles.Clear();
        }


        /// <summary>
        /// Closes the session and discards the snapshots without restoring them, so all current
        /// tile values are kept.
        /// </summary>
        public void EndEdition()
        {
            _editedTiles.Clear();
            _bEdition = false;
        }


        /// <summary>
        /// Removes a manual road, but only during a session and only when no building ring holds
        /// the tile, so a road held by a count is never touched from here.
        /// </summary>
        public void ClearRoad(TerrainTile tile)
        {
            if (_bEdition && tile.AutomaticRoadCount == 0)
            {
                // The snapshot is taken before the change so RevertChanges can restore the
                // original manual flag.
                var edit = GetRoadChanges(tile);
                
                tile.ManualRoad = false;

                RefreshRoadTile(edit.Tile);
                RefreshRoadTileAndNeighbors(tile);

                if (tile.HasRoad)
                {
                    if (OnRoadCreated != null)
                        OnRoadCreated(tile.X, tile.Y, false);                            
                }
                else
                {
                    if (OnRoadCleared != null)
                        OnRoadCleared(tile.X, tile.Y, false);
                }

                if (OnTileChanges != null)
                {
                    OnTileChanges(tile);
                }
            }
        }


        /// <summary>
        /// Flips the manual road flag during a session on tiles whose automatic road is off; the
        /// resulting road state decides which event fires.
        /// </summary>
        public void ToggleRoad(TerrainTile tile)
        {
            if (_bEdition && tile.AutomaticRoad == false)
            {
                var edit = GetRoadChanges(tile);                
                
                tile.ManualRoad = (tile.ManualRoad == false);

                RefreshRoadTile(edit.Tile);
                RefreshRoadTileAndNeighbors(tile);

                if (tile.HasRoad)
                {
                    if (OnRoadCreated != null)
                        OnRoadCreated(tile.X, tile.Y, false);                            
                }
                else
                {
                    if (OnRoadCleared != null)
                        OnRoadCleared(tile.X, tile.Y, false);
                }

                if (OnTileChanges != null)
                {
                    OnTileChanges(tile);
                }
            }
        }


        /// <summary>
        /// Marks the footprint as built and, when the archetype allows it or is not a
        /// PlaceableArchetype, adds one to the automatic count of each tile in the one-tile ring
        /// around it.
        /// </summary>
        public void AddBuilding(PlaceableBehaviour building)
        {
            // A missing or non-placeable archetype counts as generating roads.
            bool generateRoads = ((building.BuildingInstance.Archetype as PlaceableArchetype) == null || (building.BuildingInstance.Archetype as PlaceableArchetype).GenerateRoads);

            int xIni = building.TileX;
            int yIni = building.TileY;

            // The footprint spans Width columns and Height rows from the anchor TileX, TileY.
            for (int y = 0; y < building.Height; y++)
            {
                for (int x = 0; x < building.Width; x++)
                {
                    var tile = _terrain.GetTile(x + xIni, y + yIni);                    
                    SetTileBuild(tile, true);

                    if (OnTileChanges != null)
                    {
                        OnTileChanges(tile);
                    }
                }
            }

            if (generateRoads)
            {
                int xTile;
                int yTile = 0;                        

                // left and right 
                for (int k = 0; k < building.Height + 2; k++)
                {
                    // The side columns run Height + 2 rows, from one above to one below, so they
                    // include all four corners; the top and bottom rows run only Width columns so
                    // the corners are not counted twice. For a 2x1 building at (5,5) the sides are
                    // x=4 and x=7 for y=4..6, and the top and bottom are y=4 and y=6 for x=5..6:
                    // ten tiles, each incremented once.
                    xTile = xIni - 1;
                    yTile = yIni + k - 1;

                    var tileLeft = _terrain.GetTile(xTile, yTile);
                    // A null lookup for a ring tile is skipped.
                    if (tileLeft != null)
                    {                        
                        // This is a count rather than a flag, so a tile shared by two adjacent
                        // buildings holds 2 and keeps its road until both are removed.
                        AddRoadCount(tileLeft, 1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileLeft);
                        }
                    }

                    xTile = xIni + building.Width;                    
                    var tileRight = _terrain.GetTile(xTile, yTile);
                    if (tileRight != null)
                    {                        
                        AddRoadCount(tileRight, 1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileRight);
                        }
                    }
                }

                // top and bottom
                for (int k = 0; k < building.Width; k++)
                {
                    xTile = xIni + k;
                    yTile = yIni - 1;

                    var tileTop = _terrain.GetTile(xTile, yTile);
                    if (tileTop != null)
                    {           
                        AddRoadCount(tileTop, 1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileTop);
                        }
                    }

                    yTile = yIni + building.Height;
                    var tileBottom = _terrain.GetTile(xTile, yTile);
                    if (tileBottom != null)
                    {                        
                        AddRoadCount(tileBottom, 1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileBottom);
                        }
                    }
                }

                
            }

            // Repaints after every count is final, so the masks see the finished state.
            RefreshRoadBuilding(building);
        }


        /// <summary>
        /// Mirror of AddBuilding: clears the footprint and subtracts one from each ring tile, using
        /// the same archetype test so the counts come off the same tiles they were added to.
        /// </summary>
        public void RemoveBuilding(PlaceableBehaviour building, bool removeRoads = true)
        {
            bool generateRoads = (building.BuildingInstance.Archetype as PlaceableArchetype == null || (building.BuildingInstance.Archetype as PlaceableArchetype).GenerateRoads);

            int xIni = building.TileX;
            int yIni = building.TileY;

            for (int y = 0; y < building.Height; y++)
            {
                for (int x = 0; x < building.Width; x++)
                {
                    var tile = _terrain.GetTile(x + xIni, y + yIni);                    
                    SetTileBuild(tile, false);

                    if (OnTileChanges != null)
                    {
                        OnTileChanges(tile);
                    }
                }
            }

            // With removeRoads false the building flag is still cleared, but the ring counts stay
            // and those roads remain.
            if (generateRoads && removeRoads)
            {
                int xTile;
                int yTile = 0;

                // left and right 
                for (int k = 0; k < building.Height + 2; k++)
                {
                    xTile = xIni - 1;
                    yTile = yIni + k - 1;

                    var tileLeft = _terrain.GetTile(xTile, yTile);
                    if (tileLeft != null)
                    {                        
                        AddRoadCount(tileLeft, -1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileLeft);
                        }
                    }

                    xTile = xIni + building.Width;
                    var tileRight = _terrain.GetTile(xTile, yTile);
                    if (tileRight != null)
                    {                        
                        AddRoadCount(tileRight, -1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileRight);
                        }
                    }
                }

                // top and bottom
                for (int k = 0; k < building.Width; k++)
                {
                    xTile = xIni + k;
                    yTile = yIni - 1;

                    var tileTop = _terrain.GetTile(xTile, yTile);
                    if (tileTop != null)
                    {
                        AddRoadCount(tileTop, -1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileTop);
                        }
                    }

                    yTile = yIni + building.Height;
                    var tileBottom = _terrain.GetTile(xTile, yTile);
                    if (tileBottom != null)
                    {
                        AddRoadCount(tileBottom, -1);

                        if (OnTileChanges != null)
                        {
                            OnTileChanges(tileBottom);
                        }
                    }
                }
            }

            RefreshRoadBuilding(building);
        }

        
        /// <summary>
        /// Repaints every tile of the square board; only the tile itself is refreshed, because each
        /// neighbour gets its own turn in the loop.
        /// </summary>
        public void SetupRoads()
        {
            for (int y = 0; y < GameConstants.k_BoardSize; y++)
            {
                for (int x = 0; x < GameConstants.k_BoardSize; x++)
                {
                    var tile = _terrain.Tiles[y, x];

                    RefreshRoadTile(tile);

                    if (OnTileChanges != null)
                    {
                        OnTileChanges(tile);
                    }
                }
            }
        }

        
        /// <summary>
        /// Null tiles are ignored, so callers can pass lookups straight in. A road tile gets a
        /// sprite chosen from its neighbour mask and a white tint; a tile without a road gets the
        /// NoRoad sprite with a fully transparent tint.
        /// </summary>
        public void RefreshRoadTile(TerrainTile boardTile)
        {
            if (boardTile == null) return;

            Color color;

            byte roadIndex;

            if (boardTile.HasRoad)
            {
                roadIndex = _roadTypeIndex[GetRoadIndex(boardTile)];
                color = Color.white;
            }
            else
            {
                roadIndex = (byte)EGridTiles.NoRoad;
                color = new Color(0, 0, 0, 0);
            }
            
            var  uv = GetRoadUVFromIndex(roadIndex);
            // Writes the four corner UVs and the tint into the Roads layer at the tile's grid
            // position.
            _terrain.UpdateTile("Roads", boardTile.X, boardTile.Y, uv[0], uv[1], uv[2], uv[3], color);
        }

        
        /// <summary>
        /// Repaints only the tiles in the Neighbors array; callers that also changed this tile
        /// repaint it separately.
        /// </summary>
        public void RefreshRoadTileAndNeighbors(TerrainTile boardTile)
        {
            if (boardTile == null) return;

            for (int i = 0; i < boardTile.Neighbors.Length; i++)
            {
                RefreshRoadTile(boardTile.Neighbors[i]);
            }
        }

        
        /// <summary>
        /// Builds an 8-bit mask in which a bit is set when that neighbour has no road or the lookup
        /// is null. The diagonals use 1, 2, 4 and 8 (top-right, bottom-right, bottom-left,
        /// top-left) and the edges use 16, 32, 64 and 128 (top, right, bottom, left), with top at Y
        /// - 1. Example: roads only above and below give 1+2+4+8 for the diagonals plus 32 and 128,
        /// which is 175.
        /// </summary>
        private byte GetRoadIndex(TerrainTile boardTile)
        {
            var tileTop = _terrain.GetTile(boardTile.X, boardTile.Y - 1);
            var tileRight = _terrain.GetTile(boardTile.X + 1, boardTile.Y);
            var tileBottom = _terrain.GetTile(boardTile.X, boardTile.Y + 1);
            var tileLeft = _terrain.GetTile(boardTile.X - 1, boardTile.Y);

            var tileTopRight = _terrain.GetTile(boardTile.X + 1, boardTile.Y - 1);
            var tileBottomRight = _terrain.GetTile(boardTile.X + 1, boardTile.Y + 1);
            var tileBottomLeft = _terrain.GetTile(boardTile.X - 1, boardTile.Y + 1);
            var tileTopLeft = _terrain.GetTile(boardTile.X - 1, boardTile.Y - 1);

            int topRight = (tileTopRight != null && tileTopRight.HasRoad) ? 0 : 1;
            int bottomRight = (tileBottomRight != null && tileBottomRight.HasRoad) ? 0 : 2;
            int bottomLeft = (tileBottomLeft != null && tileBottomLeft.HasRoad) ? 0 : 4;
            int topLeft = (tileTopLeft != null && tileTopLeft.HasRoad) ? 0 : 8;

            int top = (tileTop != null && tileTop.HasRoad) ? 0 : 16;
            int right = (tileRight != null && tileRight.HasRoad) ? 0 : 32;
            int bottom = (tileBottom != null && tileBottom.HasRoad) ? 0 : 64;
            int left = (tileLeft != null && tileLeft.HasRoad) ? 0 : 128;

            byte i = (byte)(left | bottom | right | top | topRight | bottomLeft | bottomRight | topLeft);
            
            return i;
        }


        /// <summary>
        /// Maps a sprite index to UVs in an atlas of 8 by 8 equal cells, counted left to right from
        /// the top row. Example: index 10 gives column 2 and y = 8 - 1 = 7, so the cell spans u
        /// 0.25 to 0.375 and v 0.75 to 0.875. The corners are returned as top-left, top-right,
        /// bottom-left, bottom-right.
        /// </summary>
        public static Vector2[] GetRoadUVFromIndex(byte index)
        {
            int numSpritesInRow = 8;
            int y = (numSpritesInRow - index / numSpritesInRow);
            int x = index % numSpritesInRow;

            float uSize = 1.0f / (float)(numSpritesInRow);
            float vSize = 1.0f / (float)(numSpritesInRow);

            var uv = new Vector2[4];

            uv[0] = new Vector2(x * uSize, y * vSize);
            uv[1] = new Vector2((x + 1) * uSize, y * vSize);
            uv[2] = new Vector2(x * uSize, (y - 1) * vSize);
            uv[3] = new Vector2((x + 1) * uSize, (y - 1) * vSize);

            return uv;
        }


        /// <summary>
        /// Walks the footprint plus its one-tile ring and repaints each tile's neighbours, which
        /// reaches two tiles out, so every mask that could depend on a changed count is redone.
        /// </summary>
        private void RefreshRoadBuilding(PlaceableBehaviour building)
        {
            int xIni = building.TileX;
            int yIni = building.TileY;

            // refresh all edges
            for (int x = building.TileX - 1; x <= building.TileX + building.Width; x++)
            {
                for (int y = building.TileY - 1; y <= building.TileY + building.Height; y++)
                {
                    // A null lookup is ignored by RefreshRoadTileAndNeighbors.
                    var tile = _terrain.GetTile(x, y);

                    RefreshRoadTileAndNeighbors(tile);
                }
            }
        }

        
        /// <summary>
        /// Returns the tile's snapshot, creating one from its current values only on first touch;
        /// later edits reuse it, so RevertChanges restores the state from before the first change.
        /// The lookup is a linear scan by reference.
        /// </summary>
        private RoadChanges GetRoadChanges(TerrainTile tile)
        {
            RoadChanges edit = null;

            for (int i = 0; i < _editedTiles.Count; i++)
            {                
                if (_editedTiles[i].Tile == tile)
                {
                    edit = _editedTiles[i];
                    break;
                }
            }

            if (edit == null)
            {
                edit = new RoadChanges();                
                edit.Tile = tile;
                edit.AutomaticRoadCount = tile.AutomaticRoadCount;
                edit.ManualRoad = tile.ManualRoad;
                edit.HasBuilding = tile.HasBuilding;
                edit.CustomLock = tile.CustomLock;

                _editedTiles.Add(edit);
            }
            
            return edit;
        }


        /// <summary>
        /// Sets the building flag during a session after taking the snapshot; outside a session the
        /// tile is left as it is.
        /// </summary>
        private void SetTileBuild(TerrainTile tile, bool have)
        {
            if (_bEdition)
            {
                GetRoadChanges(tile);

                tile.HasBuilding = have;

                if (OnTileChanges != null)
                {
                    OnTileChanges(tile);
                }
            }
        }

        
        /// <summary>
        /// Adds amount to the automatic count only during a session and only on tiles that report
        /// IsCleared; other tiles get no snapshot and no event.
        /// </summary>
        private void AddRoadCount(TerrainTile tile, int amount)
        {
            if (_bEdition && tile.IsCleared)
            {
                GetRoadChanges(tile);                                

                tile.AutomaticRoadCount += amount;

                if (OnTileChanges != null)
                {
                    OnTileChanges(tile);
                }
            }
        }

        #region STATIC VARS
        /// <summary>
        /// Indexed by the 256 possible masks from GetRoadIndex; each entry is a sprite index passed
        /// to GetRoadUVFromIndex.
        /// </summary>
        private static byte[] _roadTypeIndex = new byte[]
        {
            47, 44, 36, 43, 37, 14, 35, 32, 45, 34, 15, 40, 42, 41, 33, 38,
            28, 28, 27, 27, 26, 26, 23, 23, 28, 28, 27, 27, 26, 26, 23, 23,
            21, 21, 21, 21, 24, 24, 24, 24, 16, 16, 16, 16, 30, 30, 30, 30,
            1, 1, 1, 1, 3, 3, 3, 3, 1, 1, 1, 1, 3, 3, 3, 3,
            29, 19, 29, 19, 29, 19, 29, 19, 18, 22, 18, 22, 18, 22, 18, 22,
            7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7,
            9, 9, 9, 9, 9, 9, 9, 9, 11, 11, 11, 11, 11, 11, 11, 11,
            13, 13, 13, 13, 13, 13, 13, 13, 13, 13, 13, 13, 13, 13, 13, 13,
            20, 17, 25, 31, 20, 17, 25, 31, 20, 17, 25, 31, 20, 17, 25, 31,
            0, 0, 2, 2, 0, 0, 2, 2, 0, 0, 2, 2, 0, 0, 2, 2,
            6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6,
            5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5,
            8, 10, 8, 10, 8, 10, 8, 10, 8, 10, 8, 10, 8, 10, 8, 10,
            12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12,
            4, 4,4, 4,4, 4, 4, 4, 4, 4,4, 4,4, 4,4, 4,
            46, 46, 46, 46, 46, 46, 46, 46, 46, 46, 46, 46, 46, 46, 46, 46
        };
        #endregion
    }
}
