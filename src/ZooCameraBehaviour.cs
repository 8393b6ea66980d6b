/*
 * Wraps ScrollAndZoomCameraBehaviour with timed, eased zoom and pan animations, event hooks and a
 * Block state that turns scroll and zoom off. ZoomOverTime and CenterOverTime record a start
 * value, an end value and a countdown timer. Update counts each timer down, eases toward the end
 * value and applies the change as a delta. Event order: PreStart and Start fire on the call,
 * Progress fires each frame, and End then PostEnd fire on the last frame. A timer of -1 means no
 * animation is running.
 */
using Framework.GUI.Controller;
using UnityEngine;

[RequireComponent(typeof(ScrollAndZoomCameraBehaviour))]
public class ZooCameraBehaviour : MonoBehaviour 
{
	public enum State
	{
		Normal,		
		Block,		
	}

	private ScrollAndZoomCameraBehaviour _cameraBehaviour;
	
	private State _currentState;
	private Vector3 _targetCenter = Vector3.zero;
	
	private Vector3 _positionOverTimeStart;
	private Vector3 _positionOverTimeEnd;	
	/// <summary>
	/// A value of -1 means idle. A positive value is the number of seconds left in that animation.
	/// </summary>
	private float _zoomOverTimeTimer = -1f;
	private float _positionOverTimeTimer = -1f;

	private float _zoomOverTimeStart;
	private float _zoomOverTimeEnd;
	private bool _isZoomIn = false;

    [SerializeField]
	float _durationZoom = 1f;
    [SerializeField]
	float _durationTranslation = 1f;

    [SerializeField]
	float powerZoom = 4f;
    [SerializeField]
	float powerTranslation = 4f;	

    
	public Camera Camera
	{
		get { return _cameraBehaviour.Camera; }
	}

	public bool IsMovingCamera
	{
		get { return _cameraBehaviour.IsMovingCamera; }
	}

	public State CurrentState
	{
		get { return _currentState; }
	}

	#region MonoBehaviour	

	private void Awake()
	{
		_cameraBehaviour = GetComponent<ScrollAndZoomCameraBehaviour>();

		if (ControlInputBindings.Instance != null)
		{
			// The scroll behaviour is registered with the global input bindings only if that
			// singleton already exists at Awake.
			ControlInputBindings.Instance.AddConstrain(_cameraBehaviour);
		}

		_zoomOverTimeTimer = -1f;
		_positionOverTimeTimer = -1f;
	}	

	// Update is called once per frame
	private void Update () 
	{
		// Zoom and pan are independent, so both can advance in the same frame.
		if (_zoomOverTimeTimer > 0f)
		{
			float t = 0f;

			_zoomOverTimeTimer -= Time.deltaTime;

			if (_zoomOverTimeTimer < 0f)
			{
				// On the final frame, t is forced to 1 so the animation lands exactly on the end
				// value. End and PostEnd fire before that last step is applied.
				t = 1f;
				_zoomOverTimeTimer = -1f;

				if (OnZoomOverTimeEnd != null)
				{
					OnZoomOverTimeEnd(_isZoomIn);
				}
				if (OnZoomOverTimePostEnd != null)
				{
					OnZoomOverTimePostEnd(_isZoomIn);
				}
			}
			else
			{
				// Ease-out curve. For example, with duration 1, power 4 and 0.5 s remaining, t = 1
				// − 0.5⁴ = 0.9375. Progress receives the linear fraction 0.5 alongside this eased
				// t.
				t = 1f - Mathf.Clamp01(Mathf.Pow(_zoomOverTimeTimer / _durationZoom, powerZoom));
				if (OnZoomOverTimeProgress != null)
				{
					OnZoomOverTimeProgress(_isZoomIn, 1f - Mathf.Clamp01(_zoomOverTimeTimer / _durationZoom), t);
				}
			}

			float value = Mathf.Lerp(_zoomOverTimeStart, _zoomOverTimeEnd, t);
			// Zooming is given the change needed to reach the eased size, not the size itself.
			float delta = value - _cameraBehaviour.Camera.orthographicSize;

			_cameraBehaviour.Zooming(delta);

		}

		if (_positionOverTimeTimer > 0f)
		{
			float t = 0f;

			_positionOverTimeTimer -= Time.deltaTime;

			if (_positionOverTimeTimer < 0f)
			{
				t = 1f;
				_positionOverTimeTimer = -1f;
				if (OnCenterOverTimeEnd != null)
				{
					OnCenterOverTimeEnd(_targetCenter);
				}
				if (OnCenterOverTimePostEnd != null)
				{
					OnCenterOverTimePostEnd(_targetCenter);
				}

			}
			else
			{
				t = 1f - Mathf.Clamp01(Mathf.Pow(_positionOverTimeTimer / _durationTranslation, powerTranslation));
				if (OnCenterOverTimeProgress != null)
				{
					OnCenterOverTimeProgress(_targetCenter, 1f - Mathf.Clamp01(_positionOverTimeTimer / _durationTranslation), t);
				}
			}

			Vector3 position = Vector3.Lerp(_positionOverTimeStart, _positionOverTimeEnd, t);
			// The difference from the current local position is passed on, so each frame moves
			// only the remaining step.
			Vector3 delta = position - transform.localPosition;

			_cameraBehaviour.TranslateInWorldSpace(delta);
		}

		// OnCameraMove fires on every frame the wrapped behaviour reports movement, not only
		// during timed pans.
		if (IsMovingCamera)
		{
			if (OnCameraMove != null)
			{
				OnCameraMove();
			}
		}
    }
	#endregion

	public void SetState(State state)
	{
		_currentState = state;
		
		switch (state)
		{
			case State.Block:
				{
					_cameraBehaviour.SetScroll(false);
					_cameraBehaviour.SetZoom(false);
					break;
				}			
			case State.Normal:
				{
					_cameraBehaviour.SetScroll(true);
					_cameraBehaviour.SetZoom(true);
					break;
				}			
		}		
	}	

	public void Move(Vector2 pixelDistance)
	{		
		_cameraBehaviour.TranslateInPixel(pixelDistance);
	}

	public void CenterOverTime(GameObject targetCenter, Vector3 v3AdditionalOffset)
	{
		CenterOverTime(targetCenter.transform.position, v3AdditionalOffset);
	}

	public void CenterOverTime(Vector3 targetCenter, Vector3 v3AdditionalOffset)
	{	    
		// Uses the world point under the screen centre. For example, target (10,0,5), centre hit
		// (4,0,2) and zero offset give a move of (6,0,3). Y is zeroed so the pan keeps the camera
		// height.
		Vector3 centerPosition = GetRaycastHitPosition(new Vector3(Screen.width/2f, Screen.height/2f, 0f));		
		Vector3 distance = targetCenter + v3AdditionalOffset - centerPosition;
		distance.y = 0f;

		// Calling again mid-pan restarts the full duration from the current position.
		_positionOverTimeTimer = _durationTranslation;
		_positionOverTimeStart = transform.localPosition;
		_positionOverTimeEnd = transform.localPosition + distance;
		_targetCenter = targetCenter;
		
		if (OnCenterOverTimePreStart != null)
		{
			OnCenterOverTimePreStart(_targetCenter);
		}

		if (OnCenterOverTimeStart != null)
		{
			OnCenterOverTimeStart(_targetCenter);
		}
	}

	public bool IsPanningOverTime()
	{
		return _positionOverTimeTimer > 0f;
	}

	public void ZoomOverTime(bool isZoomIn, float zoomDistance)
	{
		_zoomOverTimeStart = _cameraBehaviour.Camera.orthographicSize;
		// zoomDistance is added to the orthographic size, so a negative value shrinks it. isZoomIn
		// is only passed to the events and does not choose the direction.
		_zoomOverTimeEnd = _cameraBehaviour.Camera.orthographicSize + zoomDistance;
		_zoomOverTimeTimer = _durationZoom;
		_isZoomIn = isZoomIn;

		if (OnZoomOverTimePreStart != null)
		{
			OnZoomOverTimePreStart(isZoomIn);
		}

		if (OnZoomOverTimeStart != null)
		{
			OnZoomOverTimeStart(_isZoomIn);
		}
	}
	
	public Vector3 GetRaycastHitPosition(Vector3 screenPosition)
	{
		return _cameraBehaviour.GetRaycastHitPosition(screenPosition);
	}

	public bool IsZoomingOverTime()
	{
		return _zoomOverTimeTimer > 0f;
	}

	public delegate void CameraMoveDelegate();
	public event CameraMoveDelegate OnCameraMove;

	public delegate void ZoomOverTimePreStartDelegate(bool isZoomIn);
	public event ZoomOverTimePreStartDelegate OnZoomOverTimePreStart;
	public delegate void ZoomOverTimeStartDelegate(bool isZoomIn);
	public event ZoomOverTimeStartDelegate OnZoomOverTimeStart;
	public delegate void ZoomOverTimeProgressDelegate(bool isZoomIn, float t, float zoomT);
	public event ZoomOverTimeProgressDelegate OnZoomOverTimeProgress;
	public delegate void ZoomOverTimeEndDelegate(bool isZoomIn);
	public event ZoomOverTimeEndDelegate OnZoomOverTimeEnd;
	public delegate void ZoomOverTimePostEndDelegate(bool isZoomIn);
	public event ZoomOverTimePostEndDelegate OnZoomOverTimePostEnd;

	public delegate void CenterOverTimePreStartDelegate(Vector3 target);
	public event CenterOverTimePreStartDelegate OnCenterOverTimePreStart;
	public delegate void CenterOverTimeStartDelegate(Vector3 target);
	public event CenterOverTimeStartDelegate OnCenterOverTimeStart;
	public delegate void CenterOverTimeProgressDelegate(Vector3 target, float t, float panT);
	public event CenterOverTimeProgressDelegate OnCenterOverTimeProgress;
	public delegate void CenterOverTimeEndDelegate(Vector3 target);
	public event CenterOverTimeEndDelegate OnCenterOverTimeEnd;
	public delegate void CenterOverTimePostEndDelegate(Vector3 target);
	public event CenterOverTimePostEndDelegate OnCenterOverTimePostEnd;
}
