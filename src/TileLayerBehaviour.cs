using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ground layer split into square chunk meshes of ChunkSize x ChunkSize tiles, each tile a quad of
/// 4 vertices whose colour and uvs can be changed one tile at a time.
/// </summary>
public class TileLayerBehaviour : MonoBehaviour 
{
	public int ChunkSize;
	public int Width;
	public int Height;	
	public float TileSize;	
	private Material _material;	
	private Texture2D _tileTexture;
	public Texture2D TileTexture
	{
		get { return _tileTexture; }
		set
		{
			_tileTexture = value;

			// Every chunk shares the same material, so setting the texture here reaches all chunks
			// through the shared material.
			foreach (MeshRenderer renderer in _chunksMeshRenderer)
			{
				// The texture is set while the shader is Mobile/Diffuse, then the shader is
				// switched to Sprites/Default, which keeps the assigned _MainTex.
				renderer.sharedMaterial.shader = Shader.Find("Mobile/Diffuse");
				renderer.sharedMaterial.SetTexture("_MainTex", TileTexture);
				renderer.sharedMaterial.shader = Shader.Find("Sprites/Default");
			}
		}
	}

	[SerializeField]
	private List<MeshRenderer> _chunksMeshRenderer = new List<MeshRenderer>();
	
	[SerializeField]
	private List<MeshFilter> _chunksMeshFilter = new List<MeshFilter>();	

	private void Awake()
	{		
	}

	/// <summary>
	/// Chunk meshes are created in code and not owned by any asset, so they are destroyed here
	/// along with the layer.
	/// </summary>
	private void OnDestroy()
    {
		foreach (MeshFilter mf in _chunksMeshFilter)
		{
			DestroyImmediate(mf.sharedMesh);
		}
    }

	public void Init(Material material)
	{
		_material = material;

		// Chunks serialized with the object are reused, so chunks are generated only when the list
		// is empty.
		if (_chunksMeshRenderer.Count == 0)
		{
			_GenerateChunks();
		}
	}	

	/// <summary>
	/// Get the index of the chunk especified by the tile coordinate.
	/// </summary>
	/// <returns>The chunck index.</returns>
	/// <param name="tileX">Tile x coord.</param>
	/// <param name="tileY">Tile y coord.</param>
	public int GetChunkIdx(int tileX, int tileY)
	{
		// Chunks are numbered row by row. With Width 48 and ChunkSize 12 there are 4 chunks per
		// row, so tile (30, 14) is in chunk 2 + 4 * 1 = 6.
		var chunksWidth = Width / ChunkSize;

		return (tileX / ChunkSize) + (chunksWidth * (tileY / ChunkSize));
	}

	/// <summary>
	/// Sets the color of the tile (colorizes the tile)
	/// </summary>
	/// <param name="tileX">Tile x coord.</param>
	/// <param name="tileY">Tile y coord.</param>
	/// <param name="color32">Color32.</param>
	public void SetTileColor(int tileX, int tileY, Color32 color32)
	{
		// Get the chunk.
		int chunkIdx = GetChunkIdx(tileX, tileY);

		// Get the current colors of the chunk's mesh.
		Color32[] currentColors = _chunksMeshFilter[chunkIdx].sharedMesh.colors32;

		// Get the relative tile x coord in the chunk
		var chunkRelativeTileX = tileX % ChunkSize;
		// The tile position inside its chunk. With ChunkSize 12, tile (30, 14) is local tile (6,
		// 2), whose vertices start at 4 * (6 + 12 * 2) = 120.
		var chunkRelativeTileY = tileY % ChunkSize;

		// multiple by 4 because we have 4 vertices per tile
		var startIndex = 4 * ( chunkRelativeTileX + ((ChunkSize) * chunkRelativeTileY));
		
		// replace all 4 vertex for the specific tile by the new color
		currentColors[startIndex] = color32;  // Bottom-Left
		// Vertex order must match _GenerateChunk: bottom-left, bottom-right, top-left, top-right.
		currentColors[startIndex + 1] = color32; // Bottom-Right
		currentColors[startIndex + 2] = color32; // Up-Left
		currentColors[startIndex + 3] = color32; // UP-Right


		// save again the mesh chnages		
		_chunksMeshFilter[chunkIdx].sharedMesh.colors32 = currentColors;
	}

	/// <summary>
	/// Sets the tile uvs.
	/// </summary>
	/// <param name="tileX">Tile x coord.</param>
	/// <param name="tileY">Tile y coord.</param>
	/// <param name="uv0">Uv0.</param>
	/// <param name="uv1">Uv1.</param>
	/// <param name="uv2">Uv2.</param>
	/// <param name="uv3">Uv3.</param>
	public void SetTileUvs(int tileX, int tileY, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3)
	{
		// Get the chunk.
		int chunkIdx = GetChunkIdx(tileX, tileY);

		// Get the current uvs of the chunk's mesh.
		Vector2[] currentUvs = _chunksMeshFilter[chunkIdx].sharedMesh.uv;

		// Get the relative tile x coord in the chunk
		var chunkRelativeTileX = tileX % ChunkSize;
		var chunkRelativeTileY = tileY % ChunkSize;

		// multiple by 4 because we have 4 vertices per tile
		var startIndex = 4 * ( chunkRelativeTileX + ((ChunkSize) * chunkRelativeTileY));
		
		// replace all 4 vertex for the specific tile uvs
		currentUvs[startIndex] = uv0;  // Bottom-Left
		// Uvs follow the same vertex order as the colours: bottom-left, bottom-right, top-left,
		// top-right.
		currentUvs[startIndex + 1] = uv1; // Bottom-Right
		currentUvs[startIndex + 2] = uv2; // Up-Left
		currentUvs[startIndex + 3] = uv3; // UP-Right
		

		// save again the mesh chnages		
		_chunksMeshFilter[chunkIdx].sharedMesh.uv = currentUvs;
	}

	/// <summary>
	/// Enable a tile.
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public void SetEnableTile(bool enable, int x, int y)
	{
		// Shows or hides the whole chunk that holds the tile, so every tile in that chunk changes
		// with it.
		int chunkIdx = GetChunkIdx(x, y);

		_chunksMeshFilter[chunkIdx].gameObject.SetActive(enable);
	}

	private void _GenerateChunks()
	{
		_chunksMeshRenderer.Clear();
		_chunksMeshFilter.Clear();

		transform.parent = transform;
		transform.localRotation = Quaternion.identity;
		transform.localPosition = Vector3.zero;

		// Generating chuncks
		for (var j = 0; j < Height; j+= ChunkSize)
		{
			// The loops step ChunkSize tiles at a time, so each chunk lines up with GetChunkIdx.
			// The row-by-row order matches the index that GetChunkIdx returns.
			for (var i = 0; i < Width; i+= ChunkSize)
			{
				_GenerateChunk(i, j);	
			}			
		}
	}

	/// <summary>
	/// Generates a chunk.
	/// </summary>
	/// <param name="tileX">Tile x coordinate.</param>
	/// <param name="tileY">Tile y coordinate.</param>
	private void _GenerateChunk(int tileX, int tileY) 
	{
		// create GameObject and set the transform
		GameObject chunk = new GameObject(tileX + "_" + tileY);

		chunk.transform.parent = transform;
		chunk.transform.localRotation = Quaternion.identity;
		// Chunk offset is the tile coordinate times 90.50967 / 100 world units. For tile 12 that
		// gives about 10.86.
		chunk.transform.localPosition = new Vector3(tileX * 90.50967f, tileY * 90.50967f) / 100;
		// Chunks take the parent's layer, so a parent is required here.
		chunk.layer = transform.parent.gameObject.layer;

		// Add the renderer		
		MeshRenderer meshRenderer = chunk.AddComponent<MeshRenderer>();

		_chunksMeshRenderer.Add(meshRenderer);

		meshRenderer.sharedMaterial = _material;

		meshRenderer.sharedMaterial.shader = Shader.Find("Mobile/Diffuse");
		meshRenderer.sharedMaterial.SetTexture("_MainTex", TileTexture);
		meshRenderer.sharedMaterial.shader = Shader.Find("Sprites/Default");

		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.receiveShadows = false;
		meshRenderer.useLightProbes = false;
		
		// Add the filter		
		MeshFilter mf = meshRenderer.GetComponent<MeshFilter>();
		
		if (mf == null)
		{
			mf = chunk.AddComponent<MeshFilter>();			
		}
		_chunksMeshFilter.Add(mf);

		// Compute the amount of tiles for this chunk (the chunk size may be incompatible)
		var chunkTilesCount = ChunkSize * ChunkSize;

		// Prepare definition of mesh vertexs uvs and colors
		// Each tile have 4 vertex that is a square 
		var vertices = new Vector3[(4) * chunkTilesCount];
		var uv = new Vector2[4 * chunkTilesCount];
		// Colours and uvs need one entry per vertex. Uvs stay at zero until SetTileUvs fills them.
		var colors = new Color32[vertices.Length];

		// Each tile have 2 triangles, that is 6 indexes
		var triangles = new int[6 * chunkTilesCount];		

		var tileIdx = 0;
		for (var y = 0; y < ChunkSize; y++)	
		{
			for (var x = 0; x < ChunkSize; x++)	
			{
				// Calculate tile position rectangle using tilesize property
				var position = new Rect(x * TileSize, y * TileSize, TileSize, TileSize);

				// Bottom-Left
				vertices[(tileIdx * 4)] = new Vector3(position.xMin, position.yMin,  transform.position.z);								

				// Bottom-Right
				vertices[(tileIdx * 4) + 1] = new Vector3(position.xMax, position.yMin,  transform.position.z);

				// Top-Left
				vertices[(tileIdx * 4) + 2] = new Vector3(position.xMin, position.yMax,  transform.position.z);

				// Top-Right
				vertices[(tileIdx * 4) + 3] = new Vector3(position.xMax, position.yMax,  transform.position.z);				

				// Set full color for all tiles
				var cWhite = Color.white;
				colors[(tileIdx * 4)] = cWhite;
				colors[(tileIdx * 4) + 1] = cWhite;
				colors[(tileIdx * 4) + 2] = cWhite;
				colors[(tileIdx * 4) + 3] = cWhite;

				// Each quad is two triangles, (0, 2, 1) and (1, 2, 3), with the same winding, so
				// both face the same way.
				triangles[(tileIdx * 6)] = (tileIdx * 4); //0
				triangles[(tileIdx * 6) + 1] = (tileIdx * 4) + 2; //2
				triangles[(tileIdx * 6) + 2] = (tileIdx * 4) + 1; //1
				
				triangles[(tileIdx * 6) + 3] = (tileIdx * 4) + 1; //1
				triangles[(tileIdx * 6) + 4] = (tileIdx * 4) + 2; //2
				triangles[(tileIdx * 6) + 5] = (tileIdx * 4) + 3; //3

				tileIdx++;
			}		
		}

		// Generate mesh and apply to the mesh filter
		var mesh = new Mesh();
		// The new mesh is assigned before its arrays are filled. OnDestroy later frees it through
		// this filter.
		mf.sharedMesh = mesh;

		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.colors32 = colors;
		
		mesh.RecalculateNormals();
	}
}
