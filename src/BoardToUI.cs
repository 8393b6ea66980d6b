using UnityEngine;
using Game.Docs.Shared;
using Framework.Utils.Patterns;

/// <summary>
/// Moves an UI object to the screen position of a world object.
/// </summary>
public class BoardToUI : MonoBehaviour
{
    const float k_ReferenceResolutionWidth = 1920f;
    const float k_ReferenceResolutionHeight = 1080f;

    /// <summary>
    /// Set only in Start, so a Setup call made before Start reaches UpdatePosition with a null
    /// camera.
    /// </summary>
    Camera _camera;
    GameObject _objectInBoard;
    Vector3 _offsetPosition;
    Vector3 _lastCameraPosition;
    float _lastOrthographicSize;

    /// <summary>
    /// A per-frame value: the screen aspect divided by 16:9, so 1.0 on a 1920x1080 screen and
    /// about 1.33 on 2560x1080.
    /// </summary>
    float _offsetAspectRatio;

    void Start()
    {        
        _camera = Singleton<BoardBehaviour>.Instance.CameraBehaviour.Camera;
    }
    void OnEnable()
    {         
        // Reset on enable. The value is written in LateUpdate but never read here.
        _lastOrthographicSize = float.MinValue;
    }

    void LateUpdate()
    {
        // Does nothing until Setup has given a target and Start has found the board camera.
        if (_objectInBoard != null && _camera != null)
        {
            _offsetAspectRatio = (float)Screen.width / Screen.height / (k_ReferenceResolutionWidth / k_ReferenceResolutionHeight);
            _lastCameraPosition = _camera.transform.position;
            _lastOrthographicSize = _camera.orthographicSize;

            UpdatePosition();
        }
    }

    /// <summary>
    /// Positions the marker at once so it does not show at a stale spot for a frame.
    /// </summary>
    public void Setup(GameObject objectInBoard, Vector3 offsetPosition)
    {
        _objectInBoard = objectInBoard;
        _offsetPosition = offsetPosition;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        // The offset is added in world space before projecting, so it stays the same world
        // distance at any zoom.
        Vector3 screenPosition = RectTransformUtility.WorldToScreenPoint(_camera, _objectInBoard.transform.position + _offsetPosition);

        // applying resolution factor to screen position
        screenPosition.x = k_ReferenceResolutionWidth * screenPosition.x / Screen.width * _offsetAspectRatio;
        // Maps pixels into 1920x1080 reference units. For example, y = 540 on a 720-pixel-high
        // screen gives 810.
        screenPosition.y = k_ReferenceResolutionHeight * screenPosition.y / Screen.height;

        transform.localPosition = screenPosition;
    }
}
