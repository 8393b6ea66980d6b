using UnityEngine;

/// <summary>
/// Char shadow.
/// </summary>
/// 

[ExecuteInEditMode]
public class CharShadow : MonoBehaviour
{
	/// <summary>
	/// The shadow.
	/// </summary>
	public Transform shadow;
	/// <summary>
	/// The target.
	/// </summary>
	public Transform target;
	/// <summary>
	/// The offset.
	/// </summary>
	public float offset;
	public float shadowHeight = 0.02f;
	public Vector3 shadowScale = new Vector3(1, 1, 1);

	/// <summary>
	/// Lates the update.
	/// </summary>
	private void LateUpdate ()
	{
		if (!target || !shadow) {
			return;
		}
		// Position is taken in local space but rotation in world space, so the shadow and target
		// are expected to share a parent.
		Vector3 pos = target.localPosition;
		Vector3 rot = target.eulerAngles;
		// Height is pinned so the shadow stays on the ground whatever the target's y is.
		shadow.localPosition = new Vector3 (pos.x, shadowHeight, pos.z + offset);
		// X at 90 lays the sprite flat; y follows the target's heading plus a quarter turn.
		shadow.eulerAngles = new Vector3 (90f, rot.y + 90f, 0f);
        shadow.localScale = shadowScale;
    }
}
