using System.Collections.Generic;
using Framework.Maths;
using Game.Docs.Shared.Archetypes;
using UnityEngine;

namespace Game.Board
{
    /// <summary>
    /// Controls parcelation of board.
    /// Activates and deactivates regions
    /// </summary>
    public class TerrainArea
    {
        public const float k_PixelToUnit = 100.0f;

        public const float k_IsoTileWidth = 128.0f;

        public const float k_BoardTileWidth = k_IsoTileWidth * 0.707106781f;
        public const float k_BoardTileHeight = k_IsoTileWidth * 0.707106781f;
        

        public int ChunksPerRow
        {
            get { return _board.Width / GameConstants.k_TerrainChunkSize; }
        }

        public int ChunksPerColumn
        {
            get { return _board.Height / GameConstants.k_TerrainChunkSize; }
        }

        public BoardBehaviour Board
        {
            get { return _board; }
            set { _board = value; }
        }

        public TerrainTile[,] Tiles
        {
            get { return _boardTiles; }
        }

        public GameObject GameObjectParent
        {
            get { return _goParent; }
        }

        [System.NonSerialized] private Vector2[] TilePosFromDir =
        {
            new Vector2(0, 0),
            new Vector2(0, -1), // N
            new Vector2(0, 1), // S

            new Vector2(-1, 0), // W
            new Vector2(1, 0), // E

            new Vector2(1, -1), // NE
            new Vector2(-1, -1), // NW
            new Vector2(1, 1), // SE
            new Vector2(-1, 1), // SW
        };

        public TerrainArea()
        {
            _bEdition = false;
        }

        public void Init(BoardBehaviour board, GameObject parent, LayerManager layerManager, Roads.RoadCreatedDelgate createCallback, Roads.RoadClearedDelegate clearCallback)
        {
            _layerManager = layerManager;
            _goParent = parent;
            _board = board;

            _boardTiles = new TerrainTile[board.Height,board.Width];

            for (int i = 0; i < board.Height; i++)
            {
                for (int j = 0; j < board.Width; j++)
                {
                    Rect tileRect = new Rect(j * k_BoardTileWidth / k_PixelToUnit, i * k_BoardTileHeight / k_PixelToUnit, k_BoardTileWidth / k_PixelToUnit, k_BoardTileWidth / k_PixelToUnit);
                    Vector3 worldPosition = parent.transform.TransformPoint(tileRect.center.x, tileRect.center.y, 0.0f);
                    _boardTiles[i, j] = new TerrainTile(tileRect, worldPosition){ X = j, Y = i};
                }
            }

            foreach (int pack in board.ZooBoard.Roads)
            {
                int x, y;
                if (GetTileCoordinates(pack, out y, out x))
                {
                    _boardTiles[y, x].SetFromPack(pack);
                }
            }

            for (int i = 0; i < board.Height; i++)
            {
                for (int j = 0; j < board.Width; j++)
                {
                    _boardTiles[i, j].SetNeighbors(
                        GetTile(j, i - 1),
                        GetTile(j + 1, i),
                        GetTile(j, i + 1),
                        GetTile(j - 1, i),
                        GetTile(j + 1, i - 1),
                        GetTile(j + 1, i + 1),
                        GetTile(j - 1, i + 1),
                        GetTile(j - 1, i - 1));
                }
            }

            _boundaries = new Boundaries();
            _boundaries.Init(this);
            _boundaries.OnChangeTileFence += OnBoundariesOnChangeTileFence;

            _roads = new Roads();
            _roads.Init(this);
            _roads.OnRoadCreated += createCallback;
            _roads.OnRoadCleared += clearCallback;
            _roads.OnTileChanges += Roads_OnTileChanges;
        }

        public void End(Roads.RoadCreatedDelgate createCallback, Roads.RoadClearedDelegate clearCallback)
        {
            if (null != _board)
            {
                _roads.OnRoadCreated -= createCallback;
                _roads.OnRoadCleared -= clearCallback;
                _roads.OnTileChanges -= Roads_OnTileChanges;
                _boundaries.OnChangeTileFence -= OnBoundariesOnChangeTileFence;

                _boundaries.End();
                
                _board = null;
                _boardTiles = null;

                _roads.End();

                _freeTiles.Clear();
            }

        }

        public void ShowGrid(bool show)
        {
            _layerManager.ShowLayer("Grid", show);

        }

        public void Update()
        {
            if (_roads != null)
            {
                _roads.Update();
            }

            UpdateFreeTiles();

#if UNITY_EDITOR
            _DrawGraph();
#endif
        }

        public void UpdateRegions()
        {
            SetupGrid();
            SetupRoads();

            BuildZooFences();
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void _DrawGraph()
        {
            if (null != _board)
            {
                for (int i = 0; i < _board.Height; i++)
                {
                    for (int j = 0; j < _board.Width; j++)
                    {
                        TerrainTile tile = _boardTiles[i, j];
                        Vector3 p = tile.WorldPosition;

                        if (!tile.IsCleared)
                        {
                            UnityEngine.Debug.DrawRay(p, Vector3.up, Color.yellow);
                        }

                        foreach (TerrainTile neighbor in tile.Adjacents)
                        {
                            if (neighbor != null)
                            {
                                Vector3 p2 = neighbor.WorldPosition;
                                if (neighbor.AutomaticRoad)
                                {
                                    UnityEngine.Debug.DrawLine(p, p2, Color.red);
                                }
                                else
                                {
                                    UnityEngine.Debug.DrawLine(p, p2, Color.green);
                                }                                   
                            }
                        }
                    }
                }
            }
        }

        public void BeginEdition()
        {
            if (!_bEdition)
            {
                _bEdition = true;
                _roads.BeginEdition();
            }
        }

        public void GetSubmitChanges(List<int> roads)
        {
            List<TerrainTile> changedTiles = new List<TerrainTile>();
            
            _roads.GetSubmitChanges(changedTiles);

            foreach (var t in changedTiles)
            {
                int tileIdx = GetTileIndexFromPosition(t.X, t.Y);
                int pack = t.GetPack() | tileIdx & 0xffff;
                roads.Add(pack);
            }
        }

        public void RevertChanges()
        {
            _roads.RevertChanges();
        }

        public void EndEdition()
        {
            _roads.EndEdition();
            _bEdition = false;
        }

        public void OnBackgroundEditionClick(TerrainTile tile)
        {
            if (null != tile &&
                !tile.AutomaticRoad &&
                _board.CanEditRoad(tile.X, tile.Y))
            {
                _roads.ToggleRoad(tile);
            }
        }

        public bool GetTileCoordinates(int idx, out int j, out int i)
        {
            int realIdx = idx & 0xffff;
            j = realIdx / _board.Width;
            i = realIdx % _board.Width;
            if (j < _board.Height)
            {
                return true;
            }

            return false;
        }

        public int GetIndexTile(int x, int y)
        {
            return y * _board.Width + x;
        }

        public TerrainTile GetTile(Vector3 vWorldPos)
        {
            Vector3 vLocalPos = GameObjectParent.transform.InverseTransformPoint(vWorldPos);

            int tileX = (int) ((vLocalPos.x * k_PixelToUnit) / k_BoardTileWidth);
            int tileY = (int) ((vLocalPos.y * k_PixelToUnit) / k_BoardTileHeight);

            return GetTile(tileX, tileY);
        }

        public TerrainTile GetTile(Vector2 screenPoint)
        {
            RaycastHit hit = GetRaycastHit(screenPoint);
            if (null == hit.collider)
            {
                return null;
            }
            Vector3 worldPosition = hit.point;
            return GetTile(worldPosition);
        }

        public TerrainTile GetTile(int x, int y)
        {
            if (IsValidTilePos(x, y))
            {
                return _boardTiles[y, x];
            }

            return null;
        }

        //------- SPRITES -----//
        public void UpdateTile(string name, int x, int y, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3, Color color)
        {
            _layerManager.SetTileUvs(name, x, y, uv0, uv1, uv2, uv3, color);
        }

        public int GetTileIndexFromPosition(int x, int y)
        {
            if (IsValidTilePos(x, y))
            {
                int tileIdx = x + y * _board.Width;
                return tileIdx;
            }

            return -1;
        }

        public Vector3 GetTilePos(int tileX, int tileY)
        {
            if (IsValidTilePos(tileX, tileY))
            {
                return GetTile(tileX, tileY).WorldPosition;
            }

            return Vector3.zero;
        }

        public Vector3 GetTilePosStart(int tileX, int tileY)
        {
            if (IsValidTilePos(tileX, tileY))
            {
                return GameObjectParent.transform.TransformPoint(GetTile(tileX, tileY).LocalPosition + new Vector3(-(0.5f * k_BoardTileWidth) / k_PixelToUnit, -(0.5f * k_BoardTileHeight) / k_PixelToUnit, 0));
            }

            return Vector3.zero;
        }

        public Vector3 GetTilePosEnd(int tileX, int tileY)
        {
            if (IsValidTilePos(tileX, tileY))
            {
                return GameObjectParent.transform.TransformPoint(GetTile(tileX, tileY).LocalPosition + new Vector3((0.5f * k_BoardTileWidth) / k_PixelToUnit, (0.5f * k_BoardTileHeight) / k_PixelToUnit, 0));
            }

            return Vector3.zero;
        }

        public Vector3 GetTilePosCorner1(int tileX, int tileY)
        {
            if (IsValidTilePos(tileX, tileY))
            {
                return GameObjectParent.transform.TransformPoint(GetTile(tileX, tileY).LocalPosition + new Vector3((0.5f * k_BoardTileWidth) / k_PixelToUnit, -(0.5f * k_BoardTileHeight) / k_PixelToUnit, 0));
            }

            return Vector3.zero;
        }

        public Vector3 GetTilePosCorner2(int tileX, int tileY)
        {
            if (IsValidTilePos(tileX, tileY))
            {
                return GameObjectParent.transform.TransformPoint(GetTile(tileX, tileY).LocalPosition + new Vector3(-(0.5f * k_BoardTileWidth) / k_PixelToUnit, (0.5f * k_BoardTileHeight) / k_PixelToUnit, 0));
            }

            return Vector3.zero;
        }

        public bool IsValidTilePos(int tileX, int tileY)
        {
            if (null != _board)
            {
                return tileX >= 0 && tileX < _board.Width && tileY >= 0 && tileY < _board.Height;
            }
            return false;
        }

        public TerrainTile GetDoorTile()
        {
            int tileX, tileY;
            _boundaries.GetDoorPosition(out tileX, out tileY);
            TerrainTile tile = GetTile(tileX, tileY);
            return tile;
        }

        public TerrainTile GetTile(TerrainTile srcTile, eBoardDir dirOffset, int dist = 1)
        {
            int idx = (int)dirOffset;
            Vector2 vOffset = TilePosFromDir[idx] * (float)dist;
            vOffset.x += srcTile.X;
            vOffset.y += srcTile.Y;
            return GetTile((int)vOffset.x, (int)vOffset.y);
        }

        public eBoardDir GetAdjacentTileDir(TerrainTile srcTile, TerrainTile dstTile)
        {
            for (int i = 0; i < TilePosFromDir.Length; ++i)
            {
                int posX = srcTile.X + Mathf.RoundToInt(TilePosFromDir[i].x);
                int posY = srcTile.Y + Mathf.RoundToInt(TilePosFromDir[i].y);

                if (posX >= 0 && posY >= 0 && posX < _board.Width && posY < _board.Height)
                {
                    var t = GetTile(srcTile, (eBoardDir)i, 1);

                    if (t == dstTile)
                        return (eBoardDir)i;
                }
            }
            return eBoardDir.None;
        }


        public List<TerrainTile> GetTilesInArea(int tileX, int tileY, int areaSize, bool excludeCenter)
        {
            List<TerrainTile> outTiles = new List<TerrainTile>();
            TerrainTile tile = GetTile(tileX, tileY);

            if (null != tile)
            {
                for (int j = -areaSize; j <= areaSize; ++j)
                {
                    for (int i = -areaSize; i <= areaSize; ++i)
                    {
                        if ((j | i) == 0 && excludeCenter)
                            continue;

                        TerrainTile t = GetTile(tileX + i, tileY + j);
                        outTiles.Add(t);
                    }
                }
            }

            return outTiles;
        }


        public int GetFreeTerrainTile(int max, bool manualRoads, bool autoRoads, out List<Point2<int>> points2D, out List<Vector3> points3D)
        {
            points2D = new List<Point2<int>>(max);
            points3D = new List<Vector3>(max);

            List<TerrainTile> tiles = new List<TerrainTile>(_freeTiles.Count);
            
            for (int i = 0; i < _freeTiles.Count; ++i)
            {
                TerrainTile t = _freeTiles[i];
                if (t.IsCleared)
                {
                    if ((manualRoads && t.ManualRoad) || (autoRoads && t.AutomaticRoad) || (!manualRoads && !autoRoads))
                    {
                        tiles.Add(t);
                    }
                }
            }
            
            int retVal = Mathf.Min(max, tiles.Count);

            while (retVal > 0 && tiles.Count > 0)
            {
                var index = Random.Range(0, tiles.Count);
                
                points2D.Add(new Point2<int>(tiles[index].X, tiles[index].Y));
                points3D.Add(tiles[index].WorldPosition);

                --retVal;
                tiles.RemoveAt(index);
            }

            return points2D.Count;
        }


        public bool SetTileCustomLock(Point2<int> point, bool value)
        {
            TerrainTile tile = GetTile(point.X, point.Y);

            if (null != tile)
            {
                bool changed = tile.CustomLock ^ value;
                tile.CustomLock = value;
                Roads_OnTileChanges(tile);
                return changed;
            }

            return false;
        }

        public bool CanPlaceBuilding(PlaceableBehaviour building, int tileX, int tileY)
        {
            if (!IsValidTilePos(tileX, tileY) || !IsValidTilePos(tileX + building.Width - 1, tileY) || !IsValidTilePos(tileX, tileY + building.Height - 1) || !IsValidTilePos(tileX + building.Width - 1, tileY + building.Height - 1))
            {
                return false;
            }

            // check occupied space
            for (int i = tileY; i < tileY + building.Height; i++)
            {
                for (int j = tileX; j < tileX + building.Width; j++)
                {
                    TerrainTile t = GetTile(j, i);

                    // has road
                    if (null != t && t.AutomaticRoad)
                    {
                        return false;
                    }
                }
            }

            if (building.BuildingInstance.Archetype is PlaceableArchetype)
            {
                bool generateRoads = (building.BuildingInstance.Archetype as PlaceableArchetype).GenerateRoads;
                if (generateRoads)
                {
                    int endX = tileX + building.Width;
                    int endY = tileY + building.Height;

                    // the perimeter of a building should be empty
                    for (int i = tileY - 1; i <= endY; ++i)
                    {
                        TerrainTile t = GetTile(tileX - 1, i);

                        if (null != t && !t.IsCleared)
                        {
                            return false;
                        }


                        t = GetTile(endX, i);
                        if (null != t && !t.IsCleared)
                        {
                            return false;
                        }
                    }

                    for (int j = tileX; j < endX; ++j)
                    {
                        TerrainTile t = GetTile(j, tileY - 1);

                        if (null != t && !t.IsCleared)
                        {
                            return false;
                        }

                        t = GetTile(j, endY);

                        if (null != t && !t.IsCleared)
                        {
                            return false;
                        }
                    }        
                }
            }

            return true;
        }
       
        public void SetupRoads()
        {
            _roads.SetupRoads();
        }


        public bool CanPlaceRoad(int tileX, int tileY)
        {
            if (!IsValidTilePos(tileX, tileY))
            {
                return false;
            }

            TerrainTile tile = GetTile(tileX, tileY);

            if (tile.HasRoad || tile.AutomaticRoad)
            {
                return false;
            }
            
            return true;
        }

        public void PlaceRoad(int tileX, int tileY, bool addToRoadBuildQueue = false)
        {
        }

        public void RemoveRoad(int tileX, int tileY)
        {
        }

        
        public void SetEnableRoads(bool enable)
        {
            _layerManager.ShowLayer("Roads", enable);
        }

        public void SetEnableBoundaries(bool enable)
        {
            _boundaries.SetEnable(enable);
        }
        
        public void AddBuilding(PlaceableBehaviour building)
        {
            _roads.AddBuilding(building);
        }

        public void RemoveBuilding(PlaceableBehaviour building, bool removeRoads = true)
        {
            _roads.RemoveBuilding(building, removeRoads);
        }

        public TerrainTile GetRandomRoadTile()
        {
            if (_board.ZooBoard.Roads.Count > 0)
            {
                for (int tries = 10; tries > 0; --tries)
                {
                    int idx = _board.ZooBoard.Roads[Random.Range(0, _board.ZooBoard.Roads.Count)];
                    int tileX, tileY;

                    if (GetTileCoordinates(idx, out tileY, out tileX))
                    {
                        TerrainTile tile = _boardTiles[tileY, tileX];

                        if (tile.HasRoad)
                        {
                            return tile;
                        }
                    }
                }
            }

            return null;
        }

        private void OnBoundariesOnChangeTileFence(TerrainTile tile, bool fence)
        {
            _roads.RefreshRoadTileAndNeighbors(tile);
        }

        private void Roads_OnTileChanges(TerrainTile tile)
        {
            int chunkIdx = _board.GetChunkIdx(tile.X, tile.Y);

            // the chunk must exist and be unlocked.
            if (chunkIdx >= 0 && _board.IsChunkUnlocked(chunkIdx))
            {
                TerrainTile t = _freeTiles.Find(t1 => t1.Equals(tile));
                bool add = tile.IsCleared;
                
                if (null != t)
                {
                    // remove
                    if (!add)
                    {
                        _freeTiles.Remove(tile);
                    }
                }
                else
                {
                    // add
                    if (add)
                    {
                        _freeTiles.Add(tile);
                    }
                }
            }
        }

        private void UpdateFreeTiles()
        {
        }


        public GameObject GetChunkGameObject(int chunkIdx)
        {
            TileLayerBehaviour layer = _layerManager.GetLayer("Grid");

            if( null != layer && (chunkIdx >= 0 && chunkIdx < layer.transform.childCount))
            {
                return layer.transform.GetChild(chunkIdx).gameObject;
            }

            return null;
        }

        public void SetupGrid()
        {
            for (int i = 0; i < _board.Height; i++)
            {
                for (int j = 0; j < _board.Width; j++)
                {
                    int tileIdx = i * _board.Width + j;
                    TerrainTile tile = _boardTiles[i, j];
                    int chunkIdx = Board.GetChunkIdx(tile.X, tile.Y);

                    Color tileColor = GetTileColor(tileIdx, chunkIdx);

                    if (_highlightTiles.Contains(tile))
                    {
                        tileColor = new Color(0f, 1f, 1f, 1f);
                    }

                    Vector2[] uvCoords = Roads.GetRoadUVFromIndex((int)EGridTiles.NoRoad);
                    _layerManager.SetTileUvs("Grid", tile.X, tile.Y, uvCoords[0], uvCoords[1], uvCoords[2], uvCoords[3], tileColor);
                }
            }
        }

        public void SetHighlighTiles(List<TerrainTile> listOfTiles)
        {
            foreach (TerrainTile t in _highlightTiles)
            {
                int tileIdx = t.X + t.Y * Board.Width;
                int chunkIdx = Board.GetChunkIdx(t.X, t.Y);

                Color tileColor = GetTileColor(tileIdx, chunkIdx);

                _layerManager.SetTileColor("Grid", t.X, t.Y, tileColor);
            }

            _highlightTiles = listOfTiles;

            foreach (TerrainTile t in _highlightTiles)
            {
                _layerManager.SetTileColor("Grid", t.X, t.Y, new Color32(0, 255, 255, 255));
            }
        }
        
        public RaycastHit GetRaycastHit(Vector3 screenPoint)
        {
            RaycastHit hit;
            if (null != Board)
            {
                Ray ray = Board.CameraBehaviour.Camera.ScreenPointToRay(screenPoint);
                Physics.Raycast(ray, out hit, float.PositiveInfinity, ~0);
            }
            else
            {
                hit = new RaycastHit();
            }
            return hit;
        }

        public void BuildZooFences()
        {
            _boundaries.End();

            _boundaries.OnChangeTileFence -= OnBoundariesOnChangeTileFence;
            _boundaries.Init(this);
            _boundaries.OnChangeTileFence += OnBoundariesOnChangeTileFence;
        }


        private Color GetTileColor(int tileIdx, int chunkIdx)
        {
            Color tileColor;
            float alpha = 0.25f;

            if (Board.ZooBoard.RegionMap.IsUnlocked(chunkIdx))
            {
                tileColor = new Color(1.0f, 1.0f, 1.0f, alpha);
            }
            else if (Board.ZooBoard.RegionMap.CanBuy(chunkIdx))
            {
                tileColor = ((tileIdx / Board.Width) - (tileIdx % 2)) % 2 == 0 ? new Color(1.0f, 1.0f, 0.0f, alpha) : new Color(0.6f, 0.6f, 0.0f, alpha);
            }
            else
            {
                tileColor = ((tileIdx / Board.Width) - (tileIdx % 2)) % 2 == 0 ? new Color(1.0f, 0.0f, 0.0f, alpha) : new Color(0.6f, 0.0f, 0.0f, alpha);
            }

            return tileColor;
        }

        private BoardBehaviour      _board;
        private TerrainTile[,]      _boardTiles;
        private Roads               _roads;
        private Boundaries          _boundaries;
        private GameObject          _goParent;
        
        private List<TerrainTile>   _highlightTiles = new List<TerrainTile>();

        // EDITION MODE
        private bool _bEdition;

        private LayerManager _layerManager;

        private List<TerrainTile> _freeTiles = new List<TerrainTile>(512);
    }
}
