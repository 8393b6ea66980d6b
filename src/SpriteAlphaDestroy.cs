/*
 * After 0.3 seconds, fades the sprite's color toward transparent black each frame and stops once
 * alpha is 0.05 or less.
 */
using UnityEngine;

public class SpriteAlphaDestroy : MonoBehaviour {

	SpriteRenderer _sprite;
	float _startTime;

	void Start(){
		_sprite = GetComponent<SpriteRenderer> ();
		_startTime = Time.time;
	}

	void Update () { 		
		if(Time.time > _startTime + 0.3f){
			if(_sprite.color.a > 0.05f){
				_sprite.color = Color.Lerp (_sprite.color, new Color (0, 0, 0, 0), Time.deltaTime);
			}
		}
	}
}
