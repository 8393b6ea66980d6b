/*
 * Keeps a world object positioned under a UI element each frame, as seen by a given camera.
 * SetReference attaches or reuses this component, stores the target RectTransform and camera, and
 * converts the pixel offset into a viewport offset using the screen size at that moment.
 * LateUpdate turns the element's position into viewport coordinates, adds the offset, and places
 * the object 10 units in front of the camera.
 */
using UnityEngine;

public class UIToWorld : MonoBehaviour
{
    #region Private Variables
    private RectTransform _rectTransformReference = null;
    private Camera _camera = null;
    private Vector2 _pixelOffset = Vector2.zero;
    /// <summary>
    /// Computed once in SetReference and not updated if the screen size changes later.
    /// </summary>
    private Vector2 _viewportOffset = Vector2.zero;
    #endregion

    #region Private Methods
    private void LateUpdate()
    {
        // Does nothing until SetReference has supplied both a reference and a camera.
        if (_rectTransformReference != null && _camera != null)
        {
            Vector3 v = Vector3.zero;
            // Distance in world units from the camera, as used by ViewportToWorldPoint.
            v.z = 10;

            // Treats the element's position as screen pixels; for example, x = 540 on a 1080-wide
            // screen gives 0.5.
            v.x = _rectTransformReference.position.x / Screen.width;
            v.y = _rectTransformReference.position.y / Screen.height;
            v.x += _viewportOffset.x;
            v.y += _viewportOffset.y;
            transform.position = _camera.ViewportToWorldPoint(v);

        }
    }

    #endregion

    #region Public Methods
    public static void SetReference(GameObject objectToAdd, RectTransform rectTransformReference, Camera camera, Vector2 pixelOffset)
    {
        UIToWorld uiWorld = objectToAdd.GetComponent<UIToWorld>();

        if (uiWorld == null)
        {
            uiWorld = objectToAdd.AddComponent<UIToWorld>();
        }

        uiWorld._rectTransformReference = rectTransformReference;
        uiWorld._camera = camera;
        uiWorld._pixelOffset = pixelOffset;

        // For example, an offset of (-20, 55) on a 1080x1920 screen gives about (-0.0185, 0.0286).
        uiWorld._viewportOffset.x = uiWorld._pixelOffset.x / Screen.width;
        uiWorld._viewportOffset.y = uiWorld._pixelOffset.y / Screen.height;
    }
    #endregion
}
