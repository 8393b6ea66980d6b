/*
 * While test is on, every LateUpdate finds the Roads object and gives each child mesh renderer the
 * material road[roadNumber-1], so roadNumber 1 to 3 picks index 0 to 2. Start turns test off.
 */
using UnityEngine;

public class TestBiomas : MonoBehaviour {

	public bool test=false;
	MeshRenderer _meshRenderer;
	GameObject roads;
	public Material[] road;
	[Range(1,3)]
	public int roadNumber=1;
	// Use this for initialization
	void Start () {
		test=false;
		_meshRenderer=GetComponent<MeshRenderer>();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(test){
			roads=GameObject.Find("Roads");
			MeshRenderer[] allRoads=roads.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer mr in allRoads){
				mr.material=road[roadNumber-1];
			}
		}
	}
}
