using UnityEngine;
using Framework.Containers;
using Framework.Utils.Patterns;

/// <summary>
/// Auto release.
/// </summary>
public class AutoRelease : MonoBehaviour
{
	private Animation _anim;

	/// <summary>
	/// The time the object was last enabled.
	/// </summary>
	private float _enableTime;

	/// <summary>
	/// The enabled autorelease.
	/// </summary>
	public bool _EnabledAutorelease = true;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		_enableTime = Time.time;
	}

	/// <summary>
	/// Restarts the timer each time the object is enabled.
	/// </summary>
	private void OnEnable ()
	{
		_enableTime = Time.time;
	}

	/// <summary>
	/// Lates the update.
	/// </summary>
	private void LateUpdate ()
	{
		// Releases back to the pool about four seconds after the object is enabled; each reuse
		// from the pool restarts this timer.
		if (Time.time > _enableTime + 4f && _EnabledAutorelease) {
			GameObjectManager.Instance.Release (this.gameObject);
			return;
		}
	}

	/// <summary>
	/// Sets the anim hud.
	/// </summary>
	/// <value>The anim hud.</value>
	public Animation AnimHud {
		set {
			_anim = value;
		}
	}

	/// <summary>
	/// Automatics the release now.
	/// </summary>
	public void AutoReleaseNow ()
	{
		// Manual early release, ignored when autorelease is switched off.
		if (_EnabledAutorelease) {
			GameObjectManager.Instance.Release (gameObject);
		}
	}
}
