/*
 * Flies a pooled world object toward a HUD currency counter: SetReference picks the target counter
 * and offset, OnEnable restarts the timer and speed, and LateUpdate eases the object toward the
 * counter after a short delay, then plays the HUD animation and returns the object to the pool
 * once it is close.
 */
using UnityEngine;
using Game.Screens;
using Game.Docs.Shared;
using Container = Framework.Utils.Patterns.Singleton<Framework.Containers.GameObjectManager>;

/// <summary>
/// Move user interface to3 d.
/// </summary>
public class MoveUITo3D : MonoBehaviour
{
	[SerializeField]
	private eCurrencyType _currencyType;

	private RectTransform _rectTransformReference;

	private Camera _camera;

	[Range (0, 5)]
	[SerializeField]
	float _speed = 2;

    /// <summary>
    /// Time the object was last enabled; the flight starts 0.2 seconds later.
    /// </summary>
    public float StartTime = 0;
    /// <summary>
    /// Current flight speed, eased toward _speed.
    /// </summary>
    public float CurrentSpeed = 0;

    /// <summary>
    /// The pixel offset.
    /// </summary>
    private Vector2 _pixelOffset;

    /// <summary>
    /// The viewport offset.
    /// </summary>
    private Vector2 _viewportOffset = Vector2.zero;

    /// <summary>
    /// Sets the reference.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="pixelOffset">Pixel offset.</param>
    public void SetReference (eCurrencyType type, Vector2 pixelOffset)
	{
		// Satisfaction does nothing here, leaving any earlier target and offset in place.
		if (type != eCurrencyType.satisfaction) {
			_currencyType = type;

			switch (_currencyType) {
			case eCurrencyType.experience:
				// Child index 3 of each HUD button is the flight target; unlisted types fall back
				// to the same child of FreemiumButton as coins.
				_rectTransformReference = ScreenControllerHUD.Controller.ExperienceButton.transform.GetChild (3).gameObject.GetComponent<RectTransform> ();
				break;
			case eCurrencyType.coins:
				_rectTransformReference = ScreenControllerHUD.Controller.FreemiumButton.transform.GetChild (3).gameObject.GetComponent<RectTransform> ();
				break;
			case eCurrencyType.premiumCoins:
				_rectTransformReference = ScreenControllerHUD.Controller.PremiumButton.transform.GetChild (3).gameObject.GetComponent<RectTransform> ();
				break;
			case eCurrencyType.food:
				_rectTransformReference = ScreenControllerHUD.Controller.FoodButton.transform.GetChild (3).gameObject.GetComponent<RectTransform> ();
				break;
			default:
				_rectTransformReference = ScreenControllerHUD.Controller.FreemiumButton.transform.GetChild (3).gameObject.GetComponent<RectTransform> ();
				break;
			}
			_pixelOffset = pixelOffset;
			// Converts the pixel offset to viewport units, e.g. 50 pixels on a 1000-pixel-wide
			// screen add 0.05.
			_viewportOffset.x = _pixelOffset.x / Screen.width;
			_viewportOffset.y = _pixelOffset.y / Screen.height;
		}

	}

	public void OnEnable() {
        StartTime = Time.time;
        CurrentSpeed = 0;
    }

	private void LateUpdate ()
	{
		// The camera is fetched lazily because the board may not exist yet when the object is
		// enabled.
		if (_camera == null && BoardBehaviour.Instance != null) {
            _camera = BoardBehaviour.Instance.CameraBehaviour.Camera;
		}
		if (_rectTransformReference != null && _camera != null ) {
			if(Time.time >= StartTime + 0.2f)
			{
				Vector3 targetViewportPoint = Vector3.zero;
				// The target is taken 10 units in front of the camera.
				targetViewportPoint.z = 10;
				targetViewportPoint.x = _rectTransformReference.position.x / Screen.width;
				targetViewportPoint.y = _rectTransformReference.position.y / Screen.height;
				targetViewportPoint.x += _viewportOffset.x;
				targetViewportPoint.y += _viewportOffset.y;

				// Speed ramps up from zero toward _speed, so the flight starts slow and
				// accelerates.
				CurrentSpeed = Mathf.Lerp(CurrentSpeed, _speed, Time.deltaTime);

				transform.position = Vector3.Lerp(transform.position, _camera.ViewportToWorldPoint (targetViewportPoint), Time.deltaTime * CurrentSpeed);
				Vector3 DistanceLeft = _camera.ViewportToWorldPoint (targetViewportPoint) - transform.position;

				//Comprobamos la distancia con el target
				if (DistanceLeft.magnitude < 2f) {
					ScreenControllerHUD.Controller.PlayHudAnim (_currencyType);

					// Releasing here ends the flight; nothing else in this class stops it.
					Container.Instance.Release (this.gameObject);
				}
			}
		}
	}
}
