/*
 * Each frame, passes the camera's orthographic size, divided by 100, to the terrain's material.
 */
using UnityEngine;

public class TerrainDetailCamera : MonoBehaviour
{
    public GameObject Terrain;

    private Renderer _terrainRenderer;
    private Camera   _camera;

    public TerrainDetailCamera()
    {

    }

    private void Start()
    {
        _terrainRenderer = Terrain.GetComponent<Renderer>();
        _camera          = GetComponent<Camera>();
    }

    private void Update()
    {
        if (_terrainRenderer)
        {
            // sharedMaterial changes the material used by every renderer sharing it, not a
            // per-renderer copy.
            Material terrainMaterial = _terrainRenderer.sharedMaterial;
            terrainMaterial.SetFloat("_OrthoSizeCurrent", _camera.orthographicSize / 100f);
        }
    }
}
