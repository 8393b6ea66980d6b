/*
 * On Start, puts the CharacterAnimator into idle with a random speed and idle blend, so each
 * instance gets its own values.
 */
using UnityEngine;
using Game.Components;
public class WhiteWalkerController : MonoBehaviour {

	private CharacterAnimator _animator;

	// Use this for initialization
	void Start () 
	{
		_animator = GetComponent<CharacterAnimator>();
		_animator.Idle = true;
		_animator.Speed = Random.Range (0.4f, 1.0f);
		_animator.IdleBlend = Random.Range (0, 0.4f);
	}
}
