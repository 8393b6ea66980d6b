using UnityEngine;

public class CloudLookAt : MonoBehaviour {

	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		// Turns toward the main camera every frame; needs a camera tagged MainCamera.
		transform.LookAt (Camera.main.transform.position, Vector3.up);
	}
}
