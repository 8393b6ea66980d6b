/*
 * Makes the object bob up and down: Start offsets local y by startPosition.y, then each frame
 * local y becomes startPosition.y plus amplitude times sin(frequency times Time.time), while x and
 * z are kept.
 */
using UnityEngine;

namespace Framework.GUI.FX
{
public class EventBounce : MonoBehaviour {

	public Vector3 startPosition;

	public float amplitude;
	public float frequency;

		// Use this for initialization
	void Start () {
		Vector3 tempPos = Vector3.zero;

		tempPos = this.transform.localPosition + new Vector3(0, startPosition.y, 0);
		this.transform.localPosition = tempPos;
	}
	
	// Update is called once per frame
	void Update () {

		Vector3 tempPos = this.transform.localPosition;

		tempPos.y = startPosition.y + amplitude * Mathf.Sin(frequency * Time.time) ;
		
		this.transform.localPosition = tempPos;
	}



}
}
