using UnityEngine;

/// <summary>
/// Loading script.
/// </summary>
public class LoadingScript : MonoBehaviour
{
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{	
		// Sets the flag every frame, so StopAnimation only holds until the next Update.
		this.gameObject.GetComponent<Animator> ().SetBool ("Animated", true);
	}
	
	private void StopAnimation ()
	{
		this.gameObject.GetComponent<Animator> ().SetBool ("Animated", false);
	}
}
