/*
 * Pushes the serialized axis and speed to every child RotateObject each frame. It applies the
 * serialized skin rarity to every child AnimIdle at Start, and again whenever the field differs
 * from the last skin applied; children are gathered only once, in Start.
 */
using UnityEngine;
using Framework.GUI.FX;
using Game.Docs.Shared;

public class RotateController : MonoBehaviour {

	private RotateObject[] _animals;

	[SerializeField]
	private RotateObject.RotateAxis _axis;
	[SerializeField]
	private float _speed;

	[SerializeField]
	private AnimalInstance.Rarity _Skin;
	/// <summary>
	/// Lets Update detect a change of skin.
	/// </summary>
	private AnimalInstance.Rarity _lastSkin;

	private AnimIdle[] _animalsIdle;


	void Start () {
		_animals = gameObject.transform.GetComponentsInChildren<RotateObject>();
		_animalsIdle = gameObject.transform.GetComponentsInChildren<AnimIdle>();
		SetNewSkin ();
	}
	
	void Update () {
	
		for(int a = 0; a < _animals.Length; a++)
		{
			_animals[a].Axis = _axis;
			_animals[a].RotateSpeed = _speed;
		}

		if (_Skin != _lastSkin){
			SetNewSkin ();
		}
	}

	private void SetNewSkin(){
		for(int a = 0; a < _animalsIdle.Length; a++)
		{
			_animalsIdle[a].SetAnimalSkin(_Skin,false);
		}

		_lastSkin = _Skin;
	}
}
