using UnityEngine;

/// <summary>
/// Keep scale.
/// </summary>
public class KeepScale : MonoBehaviour
{
	/// <summary>
	/// The FIX scale.
	/// </summary>
	[SerializeField]
	private Vector3 _FixScale;

	/// <summary>
	/// The star FIX scale.
	/// </summary>
	private Vector3 _StarFixScale;

	/// <summary>
	/// Sets the FIX scale.
	/// </summary>
	/// <param name="localScale">Local scale.</param>
	public void SetFixScale (Vector3 localScale)
	{
		// Overrides the serialized scale until the next enable.
		_FixScale = localScale;
		UpdateScale ();
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake ()
	{
		// Keeps the inspector value so OnEnable can restore it.
		_StarFixScale = _FixScale;
	}

	private void OnEnable ()
	{
		// Each enable drops any scale set through SetFixScale, which matters for pooled objects.
		_FixScale = _StarFixScale;
	}

	/// <summary>
	/// Lates the update.
	/// </summary>
	private void LateUpdate ()
	{
		UpdateScale ();
	}

	/// <summary>
	/// Updates the scale.
	/// </summary>
	private void UpdateScale ()
	{
		// Runs in LateUpdate so it wins over animations or parents that changed the scale this
		// frame.
		if (transform.localScale != _FixScale) {
			transform.localScale = _FixScale;
		}
	}
}
