/*
 * Gives each Animator a random playback speed within varSpeed of normal, once on Awake.
 */
using UnityEngine;

/// <summary>
/// Anim random speed.
/// </summary>
public class AnimRandomSpeed : MonoBehaviour
{
	[Range(0.0f, 1.0f)]
	public float varSpeed = 0.2f;
	
	private void Awake ()
	{
		GetComponent<Animator> ().speed = Random.Range (1f - varSpeed, 1f + varSpeed);
	}
}
