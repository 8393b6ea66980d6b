/*
 * Each frame keeps this UI element over a tracked board object by projecting its world position
 * through the board camera and rescaling screen pixels to the 1920 by 1080 reference canvas.
 */
using UnityEngine;
using Game.Screens;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using Container = Framework.Utils.Patterns.Singleton<Framework.Containers.GameObjectManager>;

/// <summary>
/// Move3 dto user interface.
/// </summary>
public class Move3DToUI : MonoBehaviour
{
	//Canvas.
	private const float k_ReferenceResolutionWidth = 1920f;

	//Canvas.
	private const float k_ReferenceResolutionHeight = 1080f;

	private Vector3 _lastCameraPosition;

	private float _lastOrthographicSize;

	private float _offsetAspectRatio;

	private ScreenControllerHUD _controllerHUD;

	private GameObject _objectInBoard;

	[SerializeField]
	private eCurrencyType _currencyType;

	public bool _startMove = false;

	private Camera _camera;

	private void OnEnable ()
	{
		_camera = BoardBehaviour.Instance.CameraBehaviour.Camera;
		_startMove = false;
	}

	private void Update ()
	{		
		if (_objectInBoard != null && _camera != null) {
			// Ratio of the current aspect to 16:9, so it is 1.0 on a 1920 by 1080 screen.
			_offsetAspectRatio = Screen.width / (float)Screen.height / 1.7777778f;
			_lastCameraPosition = _camera.transform.position;
			_lastOrthographicSize = _camera.orthographicSize;
			UpdatePosition ();

		}
	}

	public void MoveNow() {		
		_startMove = true;
	}

	private void UpdatePosition ()
	{	
		Vector3 screenPosition = (Vector3)RectTransformUtility.WorldToScreenPoint (_camera, _objectInBoard.transform.position);
		// Only x is stretched by the aspect ratio: on 2560 by 1080, screen x 1280 gives 960 times
		// 1.333, which is 1280.
		screenPosition.x = k_ReferenceResolutionWidth * screenPosition.x / Screen.width * _offsetAspectRatio;
		screenPosition.y = k_ReferenceResolutionHeight * screenPosition.y / Screen.height;
		transform.localPosition = screenPosition;
	}
}
