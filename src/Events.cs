using UnityEngine;

/// <summary>
/// Events.
/// </summary>
public class Events : MonoBehaviour {

	/// <summary>
	/// The start position.
	/// </summary>
	public Vector3 startPosition;
	/// <summary>
	/// The start rotation.
	/// </summary>
	public Vector3 startRotation;
	/// <summary>
	/// The start scale.
	/// </summary>
	public Vector3 startScale = Vector3.one;
	/// <summary>
	/// The animation speed.
	/// </summary>
	public float animationSpeed = 1;
	/// <summary>
	/// The animator.
	/// </summary>
	private Animation anim;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		transform.localPosition = startPosition;
		// Rotation is applied in world space while position and scale are local.
		transform.eulerAngles = startRotation;
		transform.localScale = startScale;
		anim = GetComponentInChildren<Animation>();
		if (anim != null) {
			// Applies the same speed to every clip in the first Animation found in children.
			foreach (AnimationState state in anim) {
				state.speed = animationSpeed;
			}
		}
	}
}
