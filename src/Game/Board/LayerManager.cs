/*
 * Creates, finds and changes named tile layers that are children of this component's GameObject.
 * Init must run before AddLayer, because it stores the chunk size, board dimensions and texture
 * array that every new layer is configured from. The other methods find a layer by its GameObject
 * name and do nothing when no layer has that name. End destroys every layer and drops the texture
 * array, so AddLayer needs another Init after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Game.Board
{
    public class LayerManager : MonoBehaviour
    {
        /// <summary>
        /// Texture indices for AddLayer: Grid is the first texture, the one the board gives both its
        /// layers before the road type picks the roads texture.
        /// </summary>
        public static class RenderingLayer
        {
            public const int Grid = 0;
        }

        /// <summary>
        /// Class attributes
        /// </summary>

        private int _chunkSize;
        /// <summary>
        /// Width and height are copied into each new layer; changing them later does not affect
        /// layers already built.
        /// </summary>
        private int _width;
        private int _height;
        private Texture2D[] _textures;

        /// <summary>
        /// Layers are found by their GameObject name with a linear search. AddLayer never adds a
        /// second layer with the same name, so a name identifies one layer.
        /// </summary>
        [SerializeField]
        private List<TileLayerBehaviour> _tileLayers = new List<TileLayerBehaviour>();

        /// <summary>
        /// Class methods
        /// </summary>

        public void Init(int chunkSize, int width, int height, Texture2D[] textures)
        {
            _chunkSize = chunkSize;
            _width = width;
            _height = height;
            _textures = textures;
        }

        public void End()
        {
            foreach (TileLayerBehaviour current in _tileLayers)
            {
                // Destroying the GameObject also removes its TileLayerBehaviour. The list is
                // cleared after the loop rather than during it, because removing items inside the
                // foreach would break the enumerator.
                UnityEngine.Object.DestroyObject(current.gameObject);
            }
            _tileLayers.Clear();
            _textures = null;
        }

        public void AddLayer(string name, Material material, int textureIndex)
        {
            // If a layer with this name already exists, the call is ignored, and the first layer
            // keeps its material and texture.
            if (_tileLayers.Exists(x => (x.name == name)) == false)
            {
                GameObject newLayer = new GameObject(name);
                // The child copies this object's Unity layer and gets an identity local transform,
                // so it sits exactly on the board and is drawn by the same cameras.
                newLayer.layer = gameObject.layer;
                newLayer.transform.parent = transform;
                newLayer.transform.localRotation = Quaternion.identity;
                newLayer.transform.localPosition = Vector3.zero;
                TileLayerBehaviour tileLayerBehaviour = newLayer.AddComponent<TileLayerBehaviour>();
                _tileLayers.Add(tileLayerBehaviour);

                // Build tile set
                tileLayerBehaviour.ChunkSize = _chunkSize;
                tileLayerBehaviour.Width = _width;
                tileLayerBehaviour.Height = _height;
                // textureIndex must be a valid index into the array given to Init; unlike
                // SetLayerTexture, nothing checks it here.
                tileLayerBehaviour.TileTexture = _textures[textureIndex];
                tileLayerBehaviour.TileSize = 0.90509665f;
                // Init is called last, so the layer builds its tiles only after chunk size,
                // dimensions, texture and tile size are all set.
                tileLayerBehaviour.Init(material);
            }
        }

        public void SetLayerTexture(string name, int index)
        {
            // An index outside the texture array is ignored, and the layer keeps its current
            // texture.
            if ((index >= 0) && (index < _textures.Length))
            {
                TileLayerBehaviour tileLayerBehaviour = GetLayer(name);
                if (tileLayerBehaviour != null)
                {
                    tileLayerBehaviour.TileTexture = _textures[index];
                }
            }
        }

        public void SetTileColor(string name, int tileX, int tileY, Color32 color32)
        {
            TileLayerBehaviour tileLayerBehaviour = GetLayer(name);
            if (tileLayerBehaviour != null)
            {
                tileLayerBehaviour.SetTileColor(tileX, tileY, color32);
            }
        }

        public void SetTileUvs(string name, int tileX, int tileY, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3, Color color)
        {
            TileLayerBehaviour tileLayerBehaviour = GetLayer(name);
            if (tileLayerBehaviour != null)
            {
                // UVs and colour go to the same tile, so a tile's image and its tint are changed
                // together in one call.
                tileLayerBehaviour.SetTileUvs(tileX, tileY, uv0, uv1, uv2, uv3);
                tileLayerBehaviour.SetTileColor(tileX, tileY, color);
            }
        }

        public void ShowLayer(string name, bool show)
        {
            TileLayerBehaviour tileLayerBehaviour = GetLayer(name);
            if (tileLayerBehaviour != null)
            {
                // Deactivating the GameObject hides the whole layer but keeps its tile data, so
                // showing it again restores it as it was.
                tileLayerBehaviour.gameObject.SetActive(show);
            }
        }

        public TileLayerBehaviour GetLayer(string name)
        {
            // Returns null when no layer has this name; every caller in this class checks for null
            // before using the result.
            return _tileLayers.Find(x => (x.name == name));
        }
    }
}
