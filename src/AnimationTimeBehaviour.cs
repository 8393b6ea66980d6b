using UnityEngine;

/// <summary>
/// Animation time behaviour.
/// </summary>
public class AnimationTimeBehaviour : MonoBehaviour {

	private Animation _Anim;
	private float _lastPlayTime;

	/// <summary>
	/// The time pause.
	/// </summary>
	[SerializeField]
	private float _TimePause = 5f;
	
	/// <summary>
	/// Use this for initialization.
	/// </summary>
	private void Start () {
		_Anim = GetComponent<Animation>();
		// Restart reference; the clip is replayed every _TimePause seconds from here.
		_lastPlayTime = Time.time;
		_Anim.Play ();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update () {

		// Replays even if the previous play is still running, so a clip longer than _TimePause is
		// cut short.
		if (Time.time >= (_lastPlayTime + _TimePause)) {
			_lastPlayTime = Time.time;
			_Anim.Play ();
		}
	}
}
