/*
 * Pans a camera rig over a bounded area with one-finger drag and inertia, and pinch-zooms its
 * orthographic child camera, keeping the four screen corners over the area colliders. Each Update
 * runs zoom handling, then scroll handling, then drag detection. Pinch and drag write into the
 * shared _scrollDistance and _targetOrthographicSize, which MoveZoom and MoveScroll apply
 * gradually. After moves or resizes, GetCameraCornersOutside raycasts the screen corners, and when
 * any miss the area layer the change is rolled back to _lastCameraLocalPosition or corrected. The
 * public Translate and Zooming methods apply immediate changes under the same rollback rule, and
 * the control-input callbacks can block a drag from starting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace Framework.GUI.Controller
{
  /// <summary>
  /// Through IControlInputConstrains it reports when a finger drag turns into a real pan and when
  /// it ends, and it receives global control-input callbacks that can suppress drag start.
  /// </summary>
  public class ScrollAndZoomCameraBehaviour : MonoBehaviour, IControlInputConstrains
  {
    /// <summary>
    /// Raised from MoveScroll on every frame a drag is active and either pending scroll component
    /// exceeds 1 unit, not just once.
    /// </summary>
    public event ConstrainInputDownDelegate OnConstrainInputDown;
    /// <summary>
    /// Raised from EndScroll whenever a one-finger drag ends or is canceled, even if the Down event
    /// never fired.
    /// </summary>
    public event ConstrainInputUpDelegate OnConstrainInputUp;
    
    [SerializeField]
    private bool _canScroll = true;
    [SerializeField]
    private bool _canZoom = true;
    /// <summary>
    /// MoveZoom uses this box's localPosition plus or minus half its size as the area faces when
    /// pushing the view back after a zoom step.
    /// </summary>
    [SerializeField]
    private BoxCollider _cameraAreaCollider = null;
    /// <summary>
    /// Colliders on these layers define the allowed region; a screen ray that hits nothing on them
    /// counts as off the area.
    /// </summary>
    [SerializeField]
    private LayerMask _areaLayerMask = 20;
    /// <summary>
    /// Used wherever a world point is needed for a ray that may miss the allowed region, such as a
    /// corner that is already outside.
    /// </summary>
    [SerializeField]
    private LayerMask _outAreaLayerMask = 21;
    [SerializeField]
    private float _scrollSpeed = 2.0f;
    /// <summary>
    /// Multiplies _scrollSpeed while a pinch is active: with defaults 2 * 4 = 8, which also drives
    /// MoveScroll's decay factor to 1.
    /// </summary>
    [SerializeField]
    private float _scrollSpeedForZooming = 4.0f;
    [SerializeField]
    private float _zoomAmount = 0.1f;
    [SerializeField]
    private float _zoomSpeed = 1.0f;
    [SerializeField]
    private float _minOrthographicSize = 20.0f;
    [SerializeField]
    private float _maxOrthographicSize = 90.0f;
    /// <summary>
    /// The two offsets widen the limits during active zoom input, 19 to 93 with defaults; they
    /// return to 20 to 90 once zoom input stops, so MoveZoom eases the overshoot back.
    /// </summary>
    [SerializeField]
    private float _offsetMinOrthographicSize = 1.0f;
    [SerializeField]
    private float _offsetMaxOrthographicSize = 3.0f;

    private Camera _camera;
    private Vector3[] _lastTouchPos = new Vector3[] { new Vector3(0, Screen.height / 2, 0), Vector3.zero };
    private Vector3 _lastCenterPos = new Vector3();
    /// <summary>
    /// Last position at which every screen corner was over the area; each move path rolls back to
    /// it when a corner leaves.
    /// </summary>
    private Vector3 _lastCameraLocalPosition;
    /// <summary>
    /// Multiplier MoveScroll applies to _scrollDistance: base speed for drags, amplified during a
    /// pinch.
    /// </summary>
    private float _currentScrollSpeed;
    /// <summary>
    /// Pending pan in world x and z, used like a velocity. Drag, pinch pan and MoveZoom corrections
    /// write it, and MoveScroll applies and decays it each frame. MoveScroll ignores its y.
    /// </summary>
    private Vector3 _scrollDistance;
    /// <summary>
    /// World point on the area grabbed at drag start; UpdateScroll measures how far the point now
    /// under the finger is from it.
    /// </summary>
    private Vector3 _hitPoint;
    private bool _scrolling;
    private float _currentMinOrthographicSize;
    private float _currentMaxOrthographicSize;
    /// <summary>
    /// Size that MoveZoom eases the camera's orthographicSize toward.
    /// </summary>
    private float _targetOrthographicSize;
    /// <summary>
    /// Indices of the two touches forming the pinch when it began; with three touches they skip the
    /// finger that just lifted.
    /// </summary>
    private int _indexTouch1;
    private int _indexTouch2;

    /// <summary>
    /// Update frames left before IsMovingCamera clears once all fingers are up.
    /// </summary>
    private int _tickCount;
    [SerializeField]
    private float _magnitudeToMovingCamera = 0.6f;
    private int _tickToDeactiveIsmovingCamera = 2;
    private bool _isMovingCamera;
    private Vector3 _startMovingCameraPosition;

    /// <summary>
    /// Set while a control with Depth above 0 is pressed; StartScroll does nothing while it is set.
    /// </summary>
    private bool _ignoreStartScroll;

    public Camera Camera
    {
      get { return _camera; }
    }

    public bool IsMovingCamera
    {
      get { return _isMovingCamera; }
    }

    /// <summary>
    /// Finds the camera on this object or its children, and nearly every other method uses _camera.
    /// Seeds the target size and the rollback position from the starting state.
    /// </summary>
    private void Awake()
    {
      _ignoreStartScroll = false;
      _camera = GetComponentInChildren<Camera>();
      _targetOrthographicSize = _camera.orthographicSize;
      _lastCameraLocalPosition = transform.localPosition;
    }

    /// <summary>
    /// Zoom runs first so a pinch's pan share and speed change are already in _scrollDistance when
    /// CheckScrollCamera's MoveScroll applies them in the same frame; drag detection then sees the
    /// resulting camera position.
    /// </summary>
    private void Update()
    {
      CheckZoomingCamera();
      CheckScrollCamera();
      CheckIsMovingCamera();
    }

    public void SetScroll( bool enable )
    {
      _canScroll = enable; 
    }

    public void SetZoom( bool enable )
    {
      _canZoom = enable; 
    }

    /// <summary>
    /// Converts a screen offset to a world offset by raycasting the screen origin and the point
    /// pixelDistance away on the out-area layer and subtracting the hits. The move is kept only if
    /// no corner leaves the area; otherwise the rig returns to where it was.
    /// </summary>
    public void TranslateInPixel( Vector2 pixelDistance )
    {
      Vector3 p1 = GetRaycastHit( Vector3.zero, _outAreaLayerMask ).point;
      Vector3 p2 = GetRaycastHit( pixelDistance, _outAreaLayerMask ).point;
      Vector3 distance = p2 - p1;
      
      _lastCameraLocalPosition = transform.localPosition;
      Vector3 position = transform.localPosition;
      position += distance;
      transform.localPosition = position;

      List<AreaCorner> raycastHits = GetCameraCornersOutside();
      
      if ( raycastHits.Count > 0 )
      {
        transform.localPosition = _lastCameraLocalPosition;
      }
      else
      {
        _lastCameraLocalPosition = transform.localPosition;
      }
    }

    /// <summary>
    /// Dropping z leaves only local x and y to change, with the same all-or-nothing rollback as
    /// TranslateInPixel.
    /// </summary>
    public void Translate( Vector3 distance )
    {
      distance.z = 0;
      
      _lastCameraLocalPosition = transform.localPosition;
      Vector3 position = transform.localPosition;
      position += distance;
      transform.localPosition = position;

      List<AreaCorner> raycastHits = GetCameraCornersOutside();
      
      if ( raycastHits.Count > 0 )
      {
        transform.localPosition = _lastCameraLocalPosition;
      }
      else
      {
        _lastCameraLocalPosition = transform.localPosition;
      }
    }

    /// <summary>
    /// Moves in world space but saves and restores the local position, which works for rollback
    /// because nothing moves the parent within this call.
    /// </summary>
    public void TranslateInWorldSpace( Vector3 distance )
    {
      //se guarda la camara local por si se sale de los bordes...
      _lastCameraLocalPosition = transform.localPosition;

      //Se mueve
      Vector3 position = transform.position;
      position += distance;
      transform.position = position;

      //Se comprueba si esta fuera de la camara
      List<AreaCorner> raycastHits = GetCameraCornersOutside();
      
      if ( raycastHits.Count > 0 )
      {
        //se devuelve a la posicion anterior
        transform.localPosition = _lastCameraLocalPosition;
      }
      else
      {
        //Esta dentro de los limites, se guarda
        _lastCameraLocalPosition = transform.localPosition;
      }
    }

    /// <summary>
    /// Applies zoomDistance to orthographicSize at once. _targetOrthographicSize briefly holds the
    /// old size for rollback, then ends equal to the final size, so MoveZoom does not ease it
    /// anywhere.
    /// </summary>
    public void Zooming( float zoomDistance )
    {
      _targetOrthographicSize = _camera.orthographicSize;
      _camera.orthographicSize += zoomDistance;
      
      //Se comprueba si esta fuera de la camara
      List<AreaCorner> raycastHits = GetCameraCornersOutside();
      
      if ( raycastHits.Count > 0 )
      {
        _camera.orthographicSize = _targetOrthographicSize;
      }
      else
      {
        _targetOrthographicSize = _camera.orthographicSize;
      }
    }

    /// <summary>
    /// Uses the out-area layer, so it returns a point even beyond the allowed region.
    /// </summary>
    public Vector3 GetRaycastHitPosition( Vector3 screenPosition )
    {
      return GetRaycastHit( screenPosition, _outAreaLayerMask ).point;
    }

    /// <summary>
    /// Labels as GetCameraCornersOutside assigns them: screen (0,0) is UpperLeft and (Screen.width,
    /// Screen.height) is LowerRight.
    /// </summary>
    private enum AreaCorner
    {
      UpperLeft,
      UpperRight,
      LowerLeft,
      LowerRight
    }

    public void OnGlobalControlInputDown( IControlInput controlInput, PointerEventData eventData )
    {
      // Only controls deeper than 0 block drags; the flag stays set until the next Up callback
      // from any control.
      if ( controlInput.Depth > 0 )
        _ignoreStartScroll = true;
    }

    public void OnGlobalControlInputUp( IControlInput controlInput, PointerEventData eventData )
    {
      // Cleared regardless of which control was released.
      _ignoreStartScroll = false;
    }

    public void OnGlobalControlInputClick( IControlInput controlInput, PointerEventData eventData )
    { }
    
    private void CheckZoomingCameraInEditor()
    {
      if ( !_canZoom )
        return;

      float zoomScale = 0;

      if ( Input.GetAxis( "Mouse ScrollWheel" ) < 0 )
      {
        zoomScale = 1 + _zoomAmount;
        _currentMaxOrthographicSize = _maxOrthographicSize + _offsetMaxOrthographicSize;
      }
      else if ( Input.GetAxis( "Mouse ScrollWheel" ) > 0 )
      {
        zoomScale = 1 - _zoomAmount;
        _currentMinOrthographicSize = _minOrthographicSize - _offsetMinOrthographicSize;
      }
      else
      {
        _currentMaxOrthographicSize = _maxOrthographicSize;
        _currentMinOrthographicSize = _minOrthographicSize;

        _targetOrthographicSize = Mathf.Clamp( _targetOrthographicSize, _currentMinOrthographicSize, _currentMaxOrthographicSize );
      }

      if ( zoomScale != 0 )
      {
        _targetOrthographicSize *= zoomScale;
        _targetOrthographicSize = Mathf.Clamp( _targetOrthographicSize, _currentMinOrthographicSize, _currentMaxOrthographicSize );
      }

      MoveZoom();
    }

    private void CheckZoomingCamera()
    {
      if ( !_canZoom )
        return;
      
      // Marks the frame a pinch (re)starts: a second finger lands, or one of three fingers lifts
      // and leaves two.
      bool realStart = false;

      if ( Input.touchCount == 2 )
      {
        if ( Input.GetTouch( 0 ).phase == TouchPhase.Began || Input.GetTouch( 1 ).phase == TouchPhase.Began )
        {
          realStart = true;
          _indexTouch1 = 0;
          _indexTouch2 = 1;
        }
      }
      else if ( Input.touchCount == 3 )
      {
        // With three touches, the pair is the two that did not just end or cancel; they are
        // checked in the order 0, 1, 2, so only the first ended finger is left out.
        if ( Input.GetTouch( 0 ).phase == TouchPhase.Canceled || Input.GetTouch( 0 ).phase == TouchPhase.Ended )
        {
          realStart = true;
          _indexTouch1 = 1;
          _indexTouch2 = 2;
        }
        else if ( Input.GetTouch( 1 ).phase == TouchPhase.Canceled || Input.GetTouch( 1 ).phase == TouchPhase.Ended )
        {
          realStart = true;
          _indexTouch1 = 0;
          _indexTouch2 = 2;
        }
        else if ( Input.GetTouch( 2 ).phase == TouchPhase.Canceled || Input.GetTouch( 2 ).phase == TouchPhase.Ended )
        {
          realStart = true;
          _indexTouch1 = 0;
          _indexTouch2 = 1;
        }
      }

      if ( realStart )
      {
        // Pinch baseline: the speed is amplified for the gesture, and the screen positions, the
        // midpoint of their area hit points and the rollback position are recorded.
        _currentScrollSpeed = _scrollSpeed * _scrollSpeedForZooming;
        _lastTouchPos[ 0 ] = Input.GetTouch( _indexTouch1 ).position;
        _lastTouchPos[ 1 ] = Input.GetTouch( _indexTouch2 ).position;
        _lastCenterPos = ( CalculateZoomHitPoint( Input.GetTouch( _indexTouch1 ).position ) + CalculateZoomHitPoint( Input.GetTouch( _indexTouch2 ).position ) ) * 0.5f;
        _lastCameraLocalPosition = transform.localPosition;
      }
      else
      {
        if ( Input.touchCount == 2 && ( Input.GetTouch( 0 ).phase == TouchPhase.Moved || Input.GetTouch( 1 ).phase == TouchPhase.Moved ) )
        {
          // Zoom ratio uses distances on the area. If the fingers spread from 10 to 20 units the
          // scale is 0.5, so a target of 60 becomes 30 (zoom in). Pinching from 20 to 10 gives 2,
          // and 60 becomes 120, clamped to 93 with defaults.
          float lastDistance = ( CalculateZoomHitPoint( _lastTouchPos[ 0 ] ) - CalculateZoomHitPoint( _lastTouchPos[ 1 ] ) ).magnitude;
          float currentDistance = ( CalculateZoomHitPoint( Input.GetTouch( 0 ).position ) - CalculateZoomHitPoint( Input.GetTouch( 1 ).position ) ).magnitude;
          float scaleDistance = lastDistance / currentDistance;

          // The baseline advances every frame so each ratio is incremental; the widened limits let
          // the gesture overshoot a little.
          _lastTouchPos[ 0 ] = Input.GetTouch( 0 ).position;
          _lastTouchPos[ 1 ] = Input.GetTouch( 1 ).position;
          _currentMinOrthographicSize = _minOrthographicSize - _offsetMinOrthographicSize;
          _currentMaxOrthographicSize = _maxOrthographicSize + _offsetMaxOrthographicSize;
          _targetOrthographicSize *= scaleDistance;
          _targetOrthographicSize = Mathf.Clamp( _targetOrthographicSize, _currentMinOrthographicSize, _currentMaxOrthographicSize );
          Vector3 center = ( CalculateZoomHitPoint( Input.GetTouch( 0 ).position ) + CalculateZoomHitPoint( Input.GetTouch( 1 ).position ) ) * 0.5f;
          Vector3 distance = _lastCenterPos - center;
          
          // The pan, taken from the midpoint recorded at pinch start to the current midpoint, is
          // only tried here. It goes into _scrollDistance for MoveScroll only if all corners stay
          // on the area, and the rig is put back either way.
          Vector3 oldPosition = transform.localPosition;
          Vector3 position = new Vector3( transform.localPosition.x + distance.x, transform.localPosition.y, transform.localPosition.z + distance.z );
          transform.localPosition = position;
          
          List<AreaCorner> raycastHits = GetCameraCornersOutside();
          
          if ( raycastHits.Count == 0 )
          {
            _scrollDistance.x += distance.x;
            _scrollDistance.z += distance.z;
          }
          
          transform.localPosition = oldPosition;
        }
        else if ( Input.touchCount < 2 )
        {
          // With fewer than two fingers the speed and limits return to base and the target is
          // clamped back, e.g. 93 becomes 90, so MoveZoom eases out the overshoot.
          _currentScrollSpeed = _scrollSpeed;
          _currentMinOrthographicSize = _minOrthographicSize;
          _currentMaxOrthographicSize = _maxOrthographicSize;
          _targetOrthographicSize = Mathf.Clamp( _targetOrthographicSize, _currentMinOrthographicSize, _currentMaxOrthographicSize );
        }
      }

      // Called on every frame zoom is enabled, including frames with no touches, so easing
      // continues after the fingers lift.
      MoveZoom();
    }

    /// <summary>
    /// Eases orthographicSize toward the target with a Lerp factor of _zoomSpeed * deltaTime. At 60
    /// fps and speed 1, each frame covers about 1.7% of the remaining gap, so the approach slows as
    /// it closes.
    /// </summary>
    private void MoveZoom()
    {
      if ( _camera.orthographicSize != _targetOrthographicSize )
      {
        // Kept so this size step can be undone when the view cannot be brought back over the area.
        float originalOrthographicSize = _camera.orthographicSize;
        _camera.orthographicSize = Mathf.Lerp( _camera.orthographicSize, _targetOrthographicSize, _zoomSpeed * Time.deltaTime );

        //Se comprueba si esta fuera de la camara
        List<AreaCorner> raycastHits = GetCameraCornersOutside();
        
        if ( raycastHits.Count > 0 )
        {
          // A size step exposed a corner. For each exposed corner, and each side where the middle
          // of the adjoining screen edge is also off the area, the offset on that axis is the gap
          // between the corner's world hit and a face of _cameraAreaCollider. An exposed corner
          // whose edge midpoints still hit the area adds no offset.
          Vector3 offset = Vector3.zero;
          Vector3 hitPos = Vector3.zero;

          if ( raycastHits.Contains( AreaCorner.UpperLeft ) )
          {
            hitPos = GetRaycastHit( Vector3.zero, _outAreaLayerMask ).point;

            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, 0, 0 ), _areaLayerMask ).collider == null )
            {
              offset.z = hitPos.z - ( _cameraAreaCollider.transform.localPosition.z - _cameraAreaCollider.size.z / 2 );
            }
            
            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( 0, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              offset.x = hitPos.x - ( _cameraAreaCollider.transform.localPosition.x - _cameraAreaCollider.size.x / 2 );
            }
          }

          if ( raycastHits.Contains( AreaCorner.UpperRight ) )
          {
            hitPos = GetRaycastHit( new Vector3( Screen.width, 0, 0 ), _outAreaLayerMask ).point;
            
            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, 0, 0 ), _areaLayerMask ).collider == null )
            {
              offset.z = hitPos.z - ( _cameraAreaCollider.transform.localPosition.z - _cameraAreaCollider.size.z / 2 );
            }
            
            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( Screen.width, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              offset.x = hitPos.x - ( _cameraAreaCollider.transform.localPosition.x - _cameraAreaCollider.size.x / 2 );
            }
          }

          if ( raycastHits.Contains( AreaCorner.LowerLeft ) )
          {
            hitPos = GetRaycastHit( new Vector3( 0, Screen.height, 0 ), _outAreaLayerMask ).point;
            
            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, Screen.height, 0 ), _areaLayerMask ).collider == null )
            {
              offset.z = hitPos.z - ( _cameraAreaCollider.transform.localPosition.z + _cameraAreaCollider.size.z / 2 );
            }
            
            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( 0, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              offset.x = hitPos.x - ( _cameraAreaCollider.transform.localPosition.x - _cameraAreaCollider.size.x / 2 );
            }
          }

          if ( raycastHits.Contains( AreaCorner.LowerRight ) )
          {
            hitPos = GetRaycastHit( new Vector3( Screen.width, Screen.height, 0 ), _outAreaLayerMask ).point;

            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, Screen.height, 0 ), _areaLayerMask ).collider == null )
            {
              offset.z = hitPos.z - ( _cameraAreaCollider.transform.localPosition.z + _cameraAreaCollider.size.z / 2 );
            }
            
            //check if exist a collision in the middle of the screen
            if ( GetRaycastHit( new Vector3( Screen.width, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              offset.x = hitPos.x - ( _cameraAreaCollider.transform.localPosition.x + _cameraAreaCollider.size.x / 2 );
            }
          }

          // The offset is tried as a shift of the rig, then the corners are tested again.
          Vector3 position = transform.localPosition;
          position.x -= offset.x;
          position.y -= offset.z;
          transform.localPosition = position;

          raycastHits = GetCameraCornersOutside();
          
          if ( raycastHits.Count > 0 )
          {
            // Still off the area: position, size and target all revert, which halts the zoom at
            // the size it had.
            transform.localPosition = _lastCameraLocalPosition;
            _camera.orthographicSize = originalOrthographicSize;
            _targetOrthographicSize = _camera.orthographicSize;
          }
          else
          {
            // The shift would work, but the rig is restored anyway and the correction is queued
            // into _scrollDistance, so MoveScroll slides the view back while the new size is kept.
            transform.localPosition = _lastCameraLocalPosition;
            _scrollDistance.x -= offset.x;
            _scrollDistance.z -= offset.z;
          }
        }
        else
        {
          // Within 0.01 the size snaps to the target, so the inequality test at the top stops
          // further lerping.
          if ( Mathf.Abs( _camera.orthographicSize - _targetOrthographicSize ) < 0.01f )
            _camera.orthographicSize = _targetOrthographicSize;
        }
      }
    }

    /// <summary>
    /// Raycasts the four screen corners against the area layer and lists those that miss; an empty
    /// list means the whole view lies over the area. Each call costs four raycasts and one list
    /// allocation.
    /// </summary>
    private List<AreaCorner> GetCameraCornersOutside()
    {
      List<AreaCorner> raycastHits = new List<AreaCorner>();

      if ( GetRaycastHit( Vector3.zero, _areaLayerMask ).collider == null )
      {
        raycastHits.Add( AreaCorner.UpperLeft );
      }
      if ( GetRaycastHit( new Vector3( Screen.width, Screen.height ), _areaLayerMask ).collider == null )
      {
        raycastHits.Add( AreaCorner.LowerRight );
      }
      if ( GetRaycastHit( new Vector3( Screen.width, 0 ), _areaLayerMask ).collider == null )
      {
        raycastHits.Add( AreaCorner.UpperRight );
      }
      if ( GetRaycastHit( new Vector3( 0, Screen.height ), _areaLayerMask ).collider == null )
      {
        raycastHits.Add( AreaCorner.LowerLeft );
      }

      return raycastHits;
    }
    
    /// <summary>
    /// Casts from the camera through a screen point with unlimited range on the given layers. When
    /// nothing is hit the returned struct has a null collider, which is how callers detect leaving
    /// the area.
    /// </summary>
    private RaycastHit GetRaycastHit( Vector3 screenPosition, LayerMask layerMask )
    {
      Ray ray = _camera.ScreenPointToRay( screenPosition );
      RaycastHit raycastHit;
      Physics.Raycast( ray, out raycastHit, float.PositiveInfinity, layerMask.value );

      return raycastHit;
    }

    private void CheckScrollCameraInEditor()
    {
      if ( !_canScroll )
        return;

      if ( Input.GetMouseButtonDown( 0 ) )
      {
        StartScroll();
      }
      else if ( Input.GetMouseButtonUp( 0 ) )
      {
        EndScroll();
      }
      else if ( Input.GetMouseButton( 0 ) )
      {
        UpdateScroll();
      }

      MoveScroll();
    }

    /// <summary>
    /// One finger drives a drag through StartScroll, UpdateScroll and EndScroll. With two fingers
    /// no drag runs, except when one of them lifts: StartScroll then grabs under the remaining
    /// finger, so panning carries on after a pinch. MoveScroll runs on every enabled frame, so
    /// inertia continues with no touches.
    /// </summary>
    private void CheckScrollCamera()
    {
      if ( !_canScroll )
        return;
      
      //Movimento con 1 solo dedo
      if ( Input.touchCount == 1 )
      {
        switch ( Input.GetTouch( 0 ).phase )
        {
          case TouchPhase.Began:
            StartScroll();
            break;
          case TouchPhase.Moved:
            UpdateScroll();
            break;
          case TouchPhase.Canceled:
          case TouchPhase.Ended:
            EndScroll();
            break;
        }
      }
      
      //Movimiento con 2 dedos
      else if ( Input.touchCount == 2 )
      {
        if ( Input.GetTouch( 0 ).phase == TouchPhase.Canceled || Input.GetTouch( 0 ).phase == TouchPhase.Ended ||
             Input.GetTouch( 1 ).phase == TouchPhase.Canceled || Input.GetTouch( 1 ).phase == TouchPhase.Ended )
        {
          StartScroll();
        }
      }

      MoveScroll();
    }

    private void StartScroll()
    {
      // Setting the base speed here also ends any amplified pinch speed.
      if ( !_ignoreStartScroll )
      {
        _currentScrollSpeed = _scrollSpeed;
        _scrolling = true;
        _hitPoint = CalculateScrollHitPoint();
        _lastCameraLocalPosition = transform.localPosition;
      }
    }

    private void UpdateScroll()
    {
      if ( _scrolling )
      {
        // Example: grabbed x = 5, x now under the finger = 7, deltaTime 0.016. The raw diff is -2,
        // _scrollDistance.x = -2 * 0.2 / 0.016 = -25, and MoveScroll moves -25 * 0.016 * 2 = -0.8
        // this frame. Since hit + diff equals the previous _hitPoint, the grab point stays fixed
        // and the camera keeps moving until that point is back under the finger.
        Vector3 hit = CalculateScrollHitPoint();
        _scrollDistance = -( hit - _hitPoint );
        Vector3 diff = _scrollDistance;
        _scrollDistance *= 0.2f / Time.deltaTime;
        _hitPoint = hit + diff;
      }
    }

    private void EndScroll()
    {
      // _scrollDistance is not cleared, so the view coasts and decays in MoveScroll after release.
      _scrolling = false;
      if ( OnConstrainInputUp != null )
        OnConstrainInputUp( this );
    }

    private void MoveScroll()
    {
      // Pending pan below 0.05 on both x and z is left as is, with no move and no decay.
      if ( Mathf.Abs( _scrollDistance.x ) > 0.05f || Mathf.Abs( _scrollDistance.z ) > 0.05f )
      {
        //Se comprueba si la distancia acumulada es superior a deadZone
        float deadZone = 1;
        // Once either component passes the dead zone during an active drag, the drag counts as a
        // real pan for listeners.
        if ( Mathf.Abs( _scrollDistance.x ) > deadZone || Mathf.Abs( _scrollDistance.z ) > deadZone )
        {
          if ( _scrolling && OnConstrainInputDown != null )
            OnConstrainInputDown( this );
        }
        
        // Step is _scrollDistance * deltaTime * _currentScrollSpeed, e.g. 3 * 0.016 * 2 = 0.096
        // units on x.
        Vector3 position = new Vector3( transform.localPosition.x + ( _scrollDistance.x * Time.deltaTime * _currentScrollSpeed ), transform.localPosition.y, transform.localPosition.z + ( _scrollDistance.z * Time.deltaTime * _currentScrollSpeed ) );
        transform.localPosition = position;
        
        //Se comprueba si esta fuera de la camara
        List<AreaCorner> raycastHits = GetCameraCornersOutside();
        
        if ( raycastHits.Count > 0 )
        {
          // Rejected step: the rig returns to the rollback position. For each exposed corner whose
          // adjoining edge midpoint is also off the area, that axis's pending pan is clamped to
          // one sign with Max or Min against 0. The rest is then applied without the speed
          // multiplier.
          transform.localPosition = _lastCameraLocalPosition;
          
          if ( raycastHits.Contains( AreaCorner.UpperLeft ) )
          {
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, 0, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.z = Mathf.Max( 0, _scrollDistance.z );
            }
            if ( GetRaycastHit( new Vector3( 0, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.x = Mathf.Max( 0, _scrollDistance.x );
            }
          }
          if ( raycastHits.Contains( AreaCorner.UpperRight ) )
          {
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, 0, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.z = Mathf.Max( 0, _scrollDistance.z );
            }
            if ( GetRaycastHit( new Vector3( Screen.width, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.x = Mathf.Min( 0, _scrollDistance.x );
            }
          }
          if ( raycastHits.Contains( AreaCorner.LowerLeft ) )
          {
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, Screen.height, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.z = Mathf.Min( 0, _scrollDistance.z );
            }
            if ( GetRaycastHit( new Vector3( 0, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.x = Mathf.Max( 0, _scrollDistance.x );
            }
          }
          if ( raycastHits.Contains( AreaCorner.LowerRight ) )
          {
            if ( GetRaycastHit( new Vector3( Screen.width / 2f, Screen.height, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.z = Mathf.Min( 0, _scrollDistance.z );
            }
            if ( GetRaycastHit( new Vector3( Screen.width, Screen.height / 2f, 0 ), _areaLayerMask ).collider == null )
            {
              _scrollDistance.x = Mathf.Min( 0, _scrollDistance.x );
            }
          }

          position = new Vector3( transform.localPosition.x + ( _scrollDistance.x * Time.deltaTime ), transform.localPosition.y, transform.localPosition.z + ( _scrollDistance.z * Time.deltaTime ) );
          transform.localPosition = position;
        }

        // Exponential decay: with dt 0.016 and speed 2 the factor is 0.016 * 0.3 * 30 * 2 = 0.288,
        // keeping 71.2% per frame. At pinch speed 8 it exceeds 1 and is capped, so the pending pan
        // is used up in one frame.
        _scrollDistance -= _scrollDistance * Mathf.Min( Time.deltaTime * 0.3f * 30 * _currentScrollSpeed, 1 );
        
        // The resulting position becomes the new rollback point.
        _lastCameraLocalPosition = transform.localPosition;
      }
    }

    /// <summary>
    /// With two touches it picks the finger that has not ended, otherwise touch 0, so at least one
    /// touch must exist. Returns the finger's hit point on the area layer.
    /// </summary>
    private Vector3 CalculateScrollHitPoint()
    {
      Vector3 touchPos = Vector3.zero;
      if ( Input.touchCount == 2 )
      {
        if ( Input.GetTouch( 0 ).phase == TouchPhase.Canceled || Input.GetTouch( 0 ).phase == TouchPhase.Ended )
        {
          touchPos = Input.GetTouch( 1 ).position;
        }
        else
        {
          touchPos = Input.GetTouch( 0 ).position;
        }
      }
      else
      {
        touchPos = Input.GetTouch( 0 ).position;
      }
      
      Ray raycast = _camera.ScreenPointToRay( touchPos );
      RaycastHit raycastHit = new RaycastHit();
      Physics.Raycast( raycast, out raycastHit, Mathf.Infinity, _areaLayerMask.value );

      return raycastHit.point;
    }

    /// <summary>
    /// Same raycast for any screen point, used to measure pinch distances and midpoints in area
    /// world units.
    /// </summary>
    private Vector3 CalculateZoomHitPoint( Vector3 touchPosition )
    {
      Ray raycast = _camera.ScreenPointToRay( touchPosition );
      RaycastHit raycastHit = new RaycastHit();
      Physics.Raycast( raycast, out raycastHit, Mathf.Infinity, _areaLayerMask.value );

      return raycastHit.point;
    }

    private void CheckIsMovingCameraInEditor()
    {
      if ( !_isMovingCamera )
      {
        if ( Input.GetMouseButtonDown( 0 ) )
        {
          _tickCount = _tickToDeactiveIsmovingCamera;
          _startMovingCameraPosition = _camera.transform.position;
        }
        else if ( Input.GetMouseButton( 0 ) )
        {
          if ( ( _startMovingCameraPosition - _camera.transform.position ).magnitude > _magnitudeToMovingCamera )
          {
            _isMovingCamera = true;
          }
        }
      }
      else if ( !Input.GetMouseButton( 0 ) )
      {
        _tickCount--;

        if ( _tickCount <= 0 )
        {
          _isMovingCamera = false;
        }
      }
    }
    
    /// <summary>
    /// IsMovingCamera turns on once the camera is more than 0.6 units from where it was when a
    /// single touch began. It clears on the second Update with no touches, so it still reads true
    /// in the first frame after lifting.
    /// </summary>
    private void CheckIsMovingCamera()
    {
      if ( !_isMovingCamera )
      {
        // Only a fresh single touch resets the baseline; a second finger landing does not.
        if ( Input.touchCount == 1 && Input.GetTouch( 0 ).phase == TouchPhase.Began )
        {
          _tickCount = _tickToDeactiveIsmovingCamera;
          _startMovingCameraPosition = _camera.transform.position;
        }
        else if ( Input.touchCount > 0 )
        {
          if ( ( _startMovingCameraPosition - _camera.transform.position ).magnitude > _magnitudeToMovingCamera )
          {
            _isMovingCamera = true;
          }
        }
      }
      else if ( Input.touchCount == 0 )
      {
        _tickCount--;

        if ( _tickCount <= 0 )
        {
          _isMovingCamera = false;
        }
      }
    }
    
  }
}
