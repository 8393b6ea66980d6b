/*
 * Scales the object in proportion to the main camera's orthographic size, treating 7.5 as the size
 * at which the object keeps its starting scale.
 */
using UnityEngine;

public class ScaleObject : MonoBehaviour
{
    private Vector3 initialObjectScale;
    private Vector3 actualObjectScale;

    public float initialCameraSize;
    public float previousCameraSize;
    public float actualCameraSize;
	
	// Use this for initialization
	private void Start () 
    {
        initialCameraSize = 7.5f;
        initialObjectScale = transform.localScale;
        previousCameraSize = 7.5f;
	}
	
	// Update is called once per frame
    private void Update()
    {
	    if (Camera.main != null)
	    {
	        actualCameraSize = Camera.main.orthographicSize;
	        
            // Recomputes only when the size differs from the last one applied; for example, size
            // 15 gives twice the starting scale.
            if (actualCameraSize != previousCameraSize)
	        {
                actualObjectScale = actualCameraSize*initialObjectScale/initialCameraSize;
	            transform.localScale = actualObjectScale;
	            previousCameraSize = actualCameraSize;
	        }
	    }
	}
}
