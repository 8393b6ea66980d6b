/*
 * Builds and tracks the fence sprites around the unlocked regions of a terrain. Each fence is a
 * SpriteRenderer stored under a key that packs tile x into the upper 32 bits and tile y into the
 * lower 32. Init creates a root object and fences every unlocked region through
 * RoundUnlockedChucksWithFences, which calls DoCreateFence for each border tile. It then runs
 * DoFencesAutotiling to pick corner and straight sprites by neighbour pattern. End clears the tile
 * flags, destroys the root and drops the terrain, so Init must run again before fences can be
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using UnityEngine;
using Game.Screens;

namespace Game.Board
{
    public class Boundaries
    {
        /// <summary>
        /// A fence cell spans k_CellSize / 100, about 0.905 units of the terrain parent's local
        /// space.
        /// </summary>
        const float k_CellSize = 90.50967f;

        int _doorTileX;
        int _doorTileYBegin;
        int _doorTileYEnd;

        /// <summary>
        /// For example, tile (3, 5) gives 0x0000000300000005; y = -1 is stored as 0xFFFFFFFF in its
        /// half and decodes back to -1 through the int casts.
        /// </summary>
        Dictionary<ulong, SpriteRenderer> _fences = new Dictionary<ulong, SpriteRenderer>();
        /// <summary>
        /// Keys that DoCreateFence was asked to place a second time; only these are revisited by
        /// DoFencesAutotiling.
        /// </summary>
        List<ulong> _fencesToRefresh = new List<ulong>();

        TerrainArea _terrain;
        GameObject _zooFences;
        Sprite[] _fenceSprites;

        bool _hasGotTrotuman;
        bool _hasGotVakypandy;

        public delegate void ChangeTileFence(TerrainTile tile, bool fence);
        public event ChangeTileFence OnChangeTileFence;

        /// <summary>
        /// Any exception while loading the sprite sheet is swallowed, leaving _fenceSprites null.
        /// </summary>
        public Boundaries()
        {
            try
            {
                _fenceSprites = Singleton<AssetBundleManager>.Instance.LoadAllAsset<Sprite>("main", "Assets/Game/Prefabs/Main/Props/Walls/Sc_Bu_Wa_Wall.png");
            }
            catch (Exception)
            {
            }          
        }

        public GameObject Fences
        {
            get
            {
                return _zooFences;
            }

            set
            {
                _zooFences = value;
            }
        }

        /// <summary>
        /// The door rows are y 8 and y 14 across the whole terrain, and both gate fences go one
        /// column left of x 0, at x -1.
        /// </summary>
        public void Init(TerrainArea terrain)
        {
            _doorTileX = 0;
            _doorTileYBegin = 8;
            _doorTileYEnd = 14;

            _terrain = terrain;
            _zooFences = new GameObject("ZooFences");
            _zooFences.transform.parent = _terrain.GameObjectParent.transform;
            _zooFences.transform.localPosition = Vector3.zero;
            _zooFences.transform.localRotation = Quaternion.identity;

            _fences.Clear();
            _fencesToRefresh.Clear();

            for (int i = 0; i < _terrain.Board.ZooBoard.RegionMap.UnlockedRegions.Count; ++i)
            {
                RoundUnlockedChucksWithFences(_terrain.Board.ZooBoard.RegionMap.UnlockedRegions[i]);
            }

            DoFencesAutotiling();
        }

        /// <summary>
        /// Resets HaveFence and raises OnChangeTileFence(false) for each fenced tile inside the
        /// terrain; _fences itself is emptied only by the next Init.
        /// </summary>
        public void End()
        {
            if (_fences.Count > 0)
            {
                foreach (var c in _fences.Keys)
                {
                    int tileX = (int)((c) >> 32);
                    int tileY = (int)((c) & 0xFFFFFFFF);

                    TerrainTile tile = _terrain.GetTile(tileX, tileY);
                    if (tile != null)
                    {
                        tile.HaveFence = false;
                        if (OnChangeTileFence != null)
                        {
                            OnChangeTileFence.Invoke(tile, false);
                        }
                    }
                }
            }

            if (_zooFences != null)
            {
                _terrain.Board.DestroyGameObject(_zooFences);
                _zooFences = null;
            }

            _terrain = null;
        }

        /// <summary>
        /// With the values Init sets, this yields (0, 11).
        /// </summary>
        public void GetDoorPosition(out int x, out int y)
        {
            x = _doorTileX;
            y = _doorTileYBegin + 3;
        }

        public void RoundUnlockedChucksWithFences(int chunkIdx)
        {
            foreach (AnimalInstance animal in Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.Values)
            {
                if (animal.ArchetypeID.Equals("Trotuman"))
                {
                    _hasGotTrotuman = true;
                }

                if (animal.ArchetypeID.Equals("Vakypandy"))
                {
                    _hasGotVakypandy = true;
                }
            }

            // Chunk origin in tiles: column chunkIdx % ChunksPerRow and row chunkIdx /
            // ChunksPerRow, each times k_TerrainChunkSize. With 3 chunks per row, chunk 4 starts
            // one chunk size along in both x and y.
            int x = chunkIdx % _terrain.ChunksPerRow * GameConstants.k_TerrainChunkSize;
            int y = chunkIdx / _terrain.ChunksPerRow * GameConstants.k_TerrainChunkSize;

            // Borders
            if (chunkIdx != _terrain.ChunksPerRow) 
            {
                // The corner at (x-1, y-1) is skipped for chunk ChunksPerRow, and the corner at
                // (x-1, y+size) for chunk 0.
                DoCreateFence(x-1, y-1, 0);
            }

            if (chunkIdx != 0)
            {
                DoCreateFence(x-1, y+GameConstants.k_TerrainChunkSize, 3);
            }

            DoCreateFence(x+GameConstants.k_TerrainChunkSize, y-1, 4);
            DoCreateFence(x+GameConstants.k_TerrainChunkSize, y+GameConstants.k_TerrainChunkSize, 5);

            for (int j = 0; j < GameConstants.k_TerrainChunkSize; j++)
            {
                // Rows y-1 and y+size get a fence in each column, alternating sprites 7 and 6 by
                // column parity.
                DoCreateFence(x + j, y - 1, 7 - j%2);
                DoCreateFence(x + j, y + GameConstants.k_TerrainChunkSize, 7 - j%2);
            }

            // Doors and fences
            for (int i = 0; i < GameConstants.k_TerrainChunkSize; i++)
            {
                if (chunkIdx == 0 && i == _doorTileYBegin) // Zoo door
                {                     
                    // Only the left fence is created on this row, and the gate sprite, chosen by
                    // _hasGotTrotuman, replaces the sheet sprite.
                    DoCreateFence(x-1, y + i, 0);

                    ulong key = ((ulong)x - 1 << 32) | ((uint)(y + i));
                    if (!_hasGotTrotuman)
                    {
                        _fences[key].sprite = Singleton<AssetBundleManager>.Instance.LoadAsset<Sprite>("main", "Assets/Game/Prefabs/Main/Props/Walls/Sc_Bu_Ga_Zoogate2.png");
                    }
                    else
                    {
                        _fences[key].sprite = Singleton<AssetBundleManager>.Instance.LoadAsset<Sprite>("main", "Assets/Game/Prefabs/Main/Props/Walls/Sc_Bu_Ga_Zoogate2_Trotuman.png"); 
                    }
                }
                else if (chunkIdx == _terrain.ChunksPerRow && i == _doorTileYEnd - GameConstants.k_TerrainChunkSize) // Bank door
                {
                    DoCreateFence(x-1, y + i, 0);

                    // The cast binds before the subtraction, so ((ulong)x - 1) is shifted as a
                    // whole, and for x = 0 this equals the key of x = -1.
                    ulong key = ((ulong)x - 1 << 32) | ((uint)(y + i));
                    SpriteRenderer auxRender;
                    if (_fences.TryGetValue(key, out auxRender))
                    {
                        if (!_hasGotVakypandy)
                        {
                            auxRender.sprite = Singleton<AssetBundleManager>.Instance.LoadAsset<Sprite>("main", "Assets/Game/Prefabs/Main/Props/Walls/Sc_Bu_Ga_Zoogate1.png");
                        }
                        else
                        {
                            auxRender.sprite = Singleton<AssetBundleManager>.Instance.LoadAsset<Sprite>("main", "Assets/Game/Prefabs/Main/Props/Walls/Sc_Bu_Ga_Zoogate1_Vakypandy.png");
                        }
                    }
                }
                else if ((chunkIdx == 0 && i > _doorTileYBegin)
                    || (chunkIdx == _terrain.ChunksPerRow && i < _doorTileYEnd - GameConstants.k_TerrainChunkSize))
                {
                }                                                    
                else // right and left borders with a single fence
                {
                    // Rows after the zoo door in chunk 0, and rows before the second door in chunk
                    // ChunksPerRow, fall into the empty branch and get no side fence on either
                    // side. Every other row gets fences at x-1 and x+size, alternating sprites 2
                    // and 1 by row parity.
                    DoCreateFence(x - 1, y + i, 2 - i%2);
                    DoCreateFence(x+GameConstants.k_TerrainChunkSize, y + i, 2 - i%2);
                }
            }
        }

        public void DoFencesAutotiling()
        {
            // The list is not cleared here, so a later call revisits the same keys.
            foreach (var key in _fencesToRefresh)
            {
                int tileX = (int)((key) >> 32);
                int tileY = (int)((key) & 0xFFFFFFFF);

                // Mask bits: 1 for y-1, 2 for x+1, 4 for y+1, 8 for x-1. For example, fences at
                // y-1 and y+1 give 5, and an even y picks sprite 2. Masks not in the switch, such
                // as one or three neighbours, keep the current sprite.
                ulong up = ((ulong)tileX << 32) | ((uint)(tileY - 1));
                ulong down = ((ulong)tileX << 32) | ((uint)(tileY + 1));
                ulong left = ((ulong)(tileX - 1) << 32) | ((uint)tileY);
                ulong right = ((ulong)(tileX + 1) << 32) | ((uint)tileY);

                // bit-wise operators
                int neighbors = (_fences.ContainsKey(up) ? 1 : 0) | (_fences.ContainsKey(right) ? 2 : 0) | (_fences.ContainsKey(down) ? 4 : 0) | (_fences.ContainsKey(left) ? 8 : 0);

                Sprite spriteToUse = _fences[key].sprite;

                // corners
                switch (neighbors)
                {
                    case 3: // top right
                        spriteToUse = _fenceSprites[3];
                        break;

                    case 6: // bottom right
                        spriteToUse = _fenceSprites[0];
                        break;

                    case 12: // bottom left
                        spriteToUse = _fenceSprites[4];
                        break;

                    case 9: // top left
                        spriteToUse = _fenceSprites[5];
                        break;

                    case 5:
                        spriteToUse = _fenceSprites[(tileY % 2 == 0) ? 2 : 1]; // vertical
                        break;

                    case 10:
                        spriteToUse = _fenceSprites[(tileX % 2 == 0) ? 7 : 6]; // horizontal
                        break;
                    default:
                        break;
                }

                _fences[key].sprite = spriteToUse;
            }
        }

        /// <summary>
        /// The tile flag and OnChangeTileFence fire even when a fence already exists at the key; in
        /// that case its sprite is left alone and the key is queued for autotiling.
        /// </summary>
        public void DoCreateFence(int tileX, int tileY, int spriteIdx)
        {
            if (CanPlaceFence(tileX, tileY))
            {
                ulong key = ((ulong)tileX << 32) | ((uint)tileY);

                TerrainTile tile = _terrain.GetTile(tileX, tileY);
                if (tile != null)
                {
                    tile.HaveFence = true;
                    if (OnChangeTileFence != null)
                    {
                        OnChangeTileFence.Invoke(tile, true);
                    }
                }

                if (_fences.ContainsKey(key))
                {
                    _fencesToRefresh.Add(key); // cache for later auto-tiling
                }
                else
                {
                    // create GO
                    GameObject fence = new GameObject("Fence");
                    // Set before parenting, so this is the world rotation, which assigning
                    // transform.parent keeps.
                    fence.transform.localEulerAngles = new Vector3(30, 0, 0);
                    fence.transform.parent = _zooFences.transform;
                    fence.layer = LayerMask.NameToLayer("Building");

                    SpriteRenderer spr = fence.AddComponent<SpriteRenderer>();
                    spr.sprite = _fenceSprites[spriteIdx];
                    spr.sortingOrder = SortingOrders.Buildings;

                    float margin = 0f;
                    // The fence goes at the cell centre in the terrain parent's space. Tile (2, 3)
                    // maps to about (2.263, 3.168) at z 0, and TransformPoint turns that into
                    // world space; margin adds nothing.
                    Rect rect = new Rect(tileX * k_CellSize / 100f, tileY * k_CellSize / 100f, k_CellSize / 100f, k_CellSize / 100f);
                    fence.transform.position = _terrain.GameObjectParent.transform.TransformPoint(new Vector3(rect.center.x + margin, rect.center.y + margin));
                    _fences.Add(key, spr);
                }
            }
        }

        public bool TileInBoundary(int x, int y)
        {
            ulong key = ((ulong)x << 32) | ((uint)y);

            return _fences.ContainsKey(key);
        }

        /// <summary>
        /// Returns true outside the terrain or in a locked chunk and false inside an unlocked one,
        /// so fences only land outside unlocked areas.
        /// </summary>
        public bool CanPlaceFence(int tileX, int tileY)
        {
            if (!_terrain.IsValidTilePos(tileX, tileY))
            {
                return true;
            }

            int chunkIdx = _terrain.Board.GetChunkIdx(tileX, tileY);
            if (!_terrain.Board.IsChunkUnlocked(chunkIdx))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing before Init or after End, while the root is null.
        /// </summary>
        public void SetEnable(bool enable)
        {
            if (_zooFences != null)
            {
                _zooFences.SetActive(enable);
            }
        }
    }
}
