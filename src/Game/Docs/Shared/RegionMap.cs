/*
 * Tracks unlocked map regions as a list of integer indices stored in a document. UnlockRegion and
 * LockRegion change the list only when the membership test says a change is needed, so no index is
 * added twice, and each reports whether it changed anything. CanBuy treats the indices as a grid
 * whose row width comes from the board's terrain. It allows a region that touches an unlocked one.
 * ResizeRegionMap renumbers the stored indices when rows widen to six regions.
 */
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class RegionMap : Document
    {
        /// <summary>
        /// Index of the unlocked regions.
        /// </summary>
        [SerializeField]
        private List<int> _unlockedRegions = new List<int>();

        public RegionMap()
        {
        }

        public IList<int> UnlockedRegions
        {
            get { return _unlockedRegions; }
        }

        public bool UnlockRegion(int idx)
        {
            if (!IsUnlocked(idx))
            {
                _unlockedRegions.Add(idx);
                return true;
            }
            return false;
        }

        public bool LockRegion(int idx)
        {
            if (IsUnlocked(idx))
            {
                _unlockedRegions.Remove(idx);
                return true;
            }
            return false;
        }
        
        public bool IsUnlocked(int idx)
        {
            return _unlockedRegions.Contains(idx);
        }

        public int GetUnlockedRegionCount()
        {
            return _unlockedRegions.Count;
        }

        /// <summary>
        /// Vertical neighbours are one row width above or below. At a left or right edge column
        /// only the inward side neighbour counts, so a region never joins the end of the
        /// neighbouring row. With four regions per row, index 4 is a left edge and checks 5 but not
        /// 3.
        /// </summary>
        public bool CanBuy(int idx)
        {
            bool isTopNeighbourEnabled = IsUnlocked(idx + Singleton<BoardBehaviour>.Instance.Terrain.ChunksPerRow);
            bool isBottomNeighbourEnabled = IsUnlocked(idx - Singleton<BoardBehaviour>.Instance.Terrain.ChunksPerRow);

            if (isBottomNeighbourEnabled || isTopNeighbourEnabled)
            {
                return true;
            }

            bool isLeft = idx % Singleton<BoardBehaviour>.Instance.Terrain.ChunksPerRow == 0;

            if (isLeft)
            {
                return IsUnlocked(idx + 1);
            }

            bool isRight = idx % Singleton<BoardBehaviour>.Instance.Terrain.ChunksPerRow == Singleton<BoardBehaviour>.Instance.Terrain.ChunksPerRow - 1;

            if (isRight)
            {
                return IsUnlocked(idx - 1);
            }

            bool isRightNeighbourEnabled = IsUnlocked(idx + 1);
            bool isLeftNeighbourEnabled = IsUnlocked(idx - 1);

            return isRightNeighbourEnabled || isLeftNeighbourEnabled;
        }

        /// <summary>
        /// Moves each index by the added columns multiplied by its old row number. Example: old
        /// rows of 4 become rows of 6, so the offset is 2. Index 5 lies in old row 1 and becomes 7.
        /// </summary>
        public void ResizeRegionMap(int oldSize)
        {
            List<int> unlockedRegionList = new List<int>(); 
            int regionsPerOldRow = oldSize / GameConstants.k_TerrainChunkSize; // region per old row is calculated based on terrain size
            int regionsPerNewRow = 6;
            int offset = regionsPerNewRow - regionsPerOldRow;

            for (int i = 0; i < _unlockedRegions.Count; i++)
            {
                int regionIndex = _unlockedRegions[i];
                int newRegionIndex;
                int displacement = offset * (regionIndex / regionsPerOldRow);
                newRegionIndex = regionIndex + displacement;
                unlockedRegionList.Add(newRegionIndex);
            }

            _unlockedRegions = unlockedRegionList;
        }
    }
}
