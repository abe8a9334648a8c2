/*
 * Moves and zooms the main orthographic camera from touch or mouse input, once per frame through
 * Tick. Gesture progress is kept in _touchPhase (Canceled when idle, Began on a press, Moved once
 * a drag or pinch starts, Ended when a drag ends), and ViewerManager reads it to tell taps from
 * drags. Panning is clamped to GameConfig.CameraTranslateMinMaxValue and zoom to
 * _cameraMinMaxOrthoZoom. A double tap zooms in through CameraManager. Sharing signals pause all
 * input, and UseSymbolSignal stops the tap that used a symbol from starting a double tap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public class ViewerCameraManager : IInitializable, ITickable
{
    public delegate void ZoomCoefParameter(float coef);

    [Inject]
    private readonly GameConfig _gameConfig;

    [Inject]
    private readonly UIBlackoutImage _blur;

    [Inject]
    private readonly TutorialManager _tutorialManager;

    [Inject]
    private readonly CameraManager _cameraManager;

    [Inject]
    private readonly SignalBus _signalBus;

    public event ZoomCoefParameter onZooming;

    /// <summary>
    /// Reused by IsPointerOverUIObject and cleared before each raycast.
    /// </summary>
    private readonly List<RaycastResult> _raycastsResults = new();
    private Camera _camera;
    private Camera cam;

    /// <summary>
    /// x is the smallest orthographic size (most zoomed in) and y the largest (most zoomed out),
    /// both already scaled in Initialize.
    /// </summary>
    private Vector2 _cameraMinMaxOrthoZoom;

    private bool _sharingActivate;
    /// <summary>
    /// Canceled means no gesture is in progress, which is the only state in which Tick lets UI
    /// elements block input.
    /// </summary>
    private TouchPhase _touchPhase = TouchPhase.Canceled;

    public ViewerCameraManager(SignalBus signalBus)
    {
        _signalBus = signalBus;
    }

    public Vector2 CameraMinMaxOrthoZoom => _cameraMinMaxOrthoZoom;
    private Transform transform => _camera.transform;

    /// <summary>
    /// ZoomCoef is the orthographic size as a fraction of the maximum, so 1 is fully zoomed out;
    /// with a range of 5 to 20 and a size of 10 it reads 0.5. The setter converts back and clamps
    /// to the range.
    /// </summary>
    public float ZoomCoef
    {
        get => _camera.orthographicSize / _cameraMinMaxOrthoZoom.y;
        set
        {
            _camera.orthographicSize = Mathf.Clamp(value * _cameraMinMaxOrthoZoom.y,
                _cameraMinMaxOrthoZoom.x,
                _cameraMinMaxOrthoZoom.y);

            if (onZooming != null)
            {
                onZooming(value);
            }
        }
    }

    /// <summary>
    /// The smallest reachable ZoomCoef; a range of 5 to 20 gives 0.25.
    /// </summary>
    public float MinZoomCoef => _cameraMinMaxOrthoZoom.x / _cameraMinMaxOrthoZoom.y;

    /// <summary>
    /// The camera starts fully zoomed out (see Initialize), which is a ZoomCoef of 1.
    /// </summary>
    public float StartZoomCoef => 1f;
    public TouchPhase TouchPhase => _touchPhase;

    private Vector3 _lastPanPosition;
    private Vector3 _firstPanPosition;
    private PointerEventData _eventDataCurrentPosition;

    private bool _wasZoomingLastFrame;
    private bool _wasMoveLastFrame;
    /// <summary>
    /// Finger positions of the current pinch; _oldDistance holds their spacing from the previous
    /// frame.
    /// </summary>
    private Vector2[] _lastZoomPositions;
    private Vector2[] _newZoomPositions;
    private float _oldDistance;
    private float _cameraTranslateSpeed;
    /// <summary>
    /// Time of the last counted tap. 0 means no tap is waiting for a second one, and -1 (set by
    /// OnUseSymbol) means the next tap is not counted.
    /// </summary>
    private float _lastTapTime;

    private Vector2 _lastTapPosition;

    private Vector3 _mousePos;
    private Vector3 _newPosition;
    private float _distance;
    private float _newDistance;
    private float _doubleTapZoomValue;
    private float _doubleTapZoomCoef;
    private float _speedMooving;

    private Touch _touch0;
    private Touch _touch1;

    /// <summary>
    /// Must run before the first Tick, because ZoomCoef and panning read _camera and the zoom
    /// range. The camera starts at the largest size, which is a ZoomCoef of 1.
    /// </summary>
    public void Initialize()
    {
        if (_camera == null)
        {
            _camera = Camera.main;
        }

        _cameraMinMaxOrthoZoom = _gameConfig.CameraMinMaxOrthoZoom * _cameraManager.GetScaleCoef();
        _camera.orthographicSize = _cameraMinMaxOrthoZoom.y;

        _signalBus.Subscribe<UseSymbolSignal>(OnUseSymbol);
        _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
        _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
        _signalBus.Subscribe<ShowSharingMenuSignal>(OnShowSharingMenu);
        _cameraTranslateSpeed = _gameConfig.GetCameraTranslateSpeed;
    }

    public void Tick()
    {
        if (_sharingActivate)
        {
            return;
        }

        // A gesture can only start away from UI. Once it has started, passing over UI does not
        // interrupt it.
        if (_touchPhase == TouchPhase.Canceled && IsPointerOverUIObject())
        {
            return;
        }

        // WebGL builds use the mouse path even on devices that report touch support.
        if (Input.touchSupported && Application.platform != RuntimePlatform.WebGLPlayer)
        {
            HandleTouch();
        }
        else
        {
            HandleMouse();
        }
    }

    /// <summary>
    /// Reads _touch0, so it runs only from a one-finger Ended phase. A double tap needs a second
    /// tap within DoubleTapDelay seconds and within 2 * ZoomCoef world units of the first, so the
    /// allowed distance shrinks as the camera zooms in.
    /// </summary>
    private void CheckDoubleTap()
    {
        _newPosition = Camera.main.ScreenToWorldPoint(_touch0.position);

        if (Time.timeSinceLevelLoad - _lastTapTime < _gameConfig.DoubleTapDelay &&
            Vector2.Distance(_lastTapPosition, _newPosition) < 2.0f * ZoomCoef)
        {
            if (_newPosition.x >= _gameConfig.CameraTranslateMinMaxValue.x &&
                _newPosition.x <= _gameConfig.CameraTranslateMinMaxValue.z &&
                _newPosition.y >= _gameConfig.CameraTranslateMinMaxValue.y &&
                _newPosition.y <= _gameConfig.CameraTranslateMinMaxValue.w)
            {
                // The target zoom depends on the current level. Above 0.5 it is 0.3, above 0.15 it
                // is 0.1, and at 0.15 or below the value stays -1, so no zoom happens. For
                // example, at ZoomCoef 0.8 the target is 0.3 and the last argument is 0.5.
                _doubleTapZoomValue = -1.0f;
                _doubleTapZoomCoef = ZoomCoef;

                if (_doubleTapZoomCoef > 0.5f)
                {
                    _doubleTapZoomValue = 0.3f;
                }
                else if (_doubleTapZoomCoef > 0.15f)
                {
                    _doubleTapZoomValue = 0.1f;
                }

                if (_doubleTapZoomValue > 0f)
                {
                    var zoomin = _doubleTapZoomCoef > _doubleTapZoomValue;
                    _cameraManager.OnZooming(zoomin, _doubleTapZoomValue, -1.0f,
                        Mathf.Abs(_doubleTapZoomValue - _doubleTapZoomCoef));

                    _cameraManager.OnTranslate(zoomin, _newPosition, -1.0f);

                    AnalyticsManager.LogDoubleTap();
                }
            }

            // Resetting to 0 stops a third tap from pairing with the second.
            _lastTapTime = 0;
        }
        else if (_lastTapTime < 0f)
        {
            // This tap came right after a symbol was used (OnUseSymbol set -1). It is not
            // recorded, so it cannot begin a double tap.
            _lastTapTime = 0;
        }
        else
        {
            _lastTapTime = Time.timeSinceLevelLoad;
        }

        _lastTapPosition = _newPosition;
    }

    /// <summary>
    /// Input.mousePosition is used as the pan point here because Unity mirrors touch input into it.
    /// Every branch first rejects positions outside the screen.
    /// </summary>
    private void HandleTouch()
    {
        switch (Input.touchCount)
        {
            case 0:
                _touchPhase = TouchPhase.Canceled;
                _wasZoomingLastFrame = false;

                if (_wasMoveLastFrame)
                {
                    _wasMoveLastFrame = false;
                    _blur.DeactivateOnlyRaw(false);
                }

                break;

            case 1:
                _mousePos = Input.mousePosition;

                if (_mousePos.x < 0 || _mousePos.x >= Screen.width || _mousePos.y < 0 || _mousePos.y >= Screen.height)
                {
                    return;
                }

                _wasZoomingLastFrame = false;

                _touch0 = Input.GetTouch(0);

                switch (_touch0.phase)
                {
                    case TouchPhase.Began:
                        _touchPhase = TouchPhase.Began;
                        _firstPanPosition = _touch0.position;
                        _lastPanPosition = _mousePos;
                        break;
                    case TouchPhase.Moved:
                        // A press becomes a drag only after the finger moves more than 10 pixels
                        // from where it began. Shorter movements still count as taps.
                        if (!_wasMoveLastFrame && _touchPhase == TouchPhase.Began &&
                            Vector2.Distance(_firstPanPosition, _touch0.position) > 10f)
                        {
                            _touchPhase = TouchPhase.Moved;
                            _wasMoveLastFrame = true;
                            _blur.ActivateOnlyRaw();
                        }

                        if (_wasMoveLastFrame)
                        {
                            PanCamera(_lastPanPosition - _mousePos);
                            _lastPanPosition = _mousePos;
                        }

                        break;
                    case TouchPhase.Ended:
                    {
                        // CheckDoubleTap runs first and may record this tap's time. For a finished
                        // drag, the block below sets _lastTapTime back to 0 so the drag cannot
                        // pair with a later tap.
                        if (!TutorialManager.Activate)
                        {
                            CheckDoubleTap();
                        }

                        if (_wasMoveLastFrame)
                        {
                            _wasMoveLastFrame = false;
                            _blur.DeactivateOnlyRaw(false);
                        }

                        if (_touchPhase == TouchPhase.Moved)
                        {
                            _touchPhase = TouchPhase.Ended;
                            _lastTapTime = 0f;
                        }

                        break;
                    }
                }

                break;

            case 2:
                _mousePos = Input.mousePosition;

                if (_mousePos.x < 0 || _mousePos.x >= Screen.width || _mousePos.y < 0 || _mousePos.y >= Screen.height)
                {
                    return;
                }

                _touch0 = Input.GetTouch(0);
                _touch1 = Input.GetTouch(1);

                // A pinch starts only when a finger lands this frame and either the single press
                // had not yet become a drag or both fingers landed together. A pan that is already
                // running carries on straight into the pinch.
                if (!_wasMoveLastFrame)
                {
                    if (_touch0.phase == TouchPhase.Began || _touch1.phase == TouchPhase.Began)
                    {
                        if (_touchPhase == TouchPhase.Began ||
                            (_touch0.phase == TouchPhase.Began && _touch1.phase == TouchPhase.Began))
                        {
                            _blur.ActivateOnlyRaw();
                            _wasMoveLastFrame = true;
                        }
                    }
                }

                if (_wasMoveLastFrame)
                {
                    if (_touchPhase != TouchPhase.Moved)
                    {
                        _touchPhase = TouchPhase.Moved;
                        _lastTapTime = 0f;
                    }

                    _newZoomPositions = new[] { _touch0.position, _touch1.position };

                    // The first pinch frame only stores the baseline spacing and pan point.
                    // Zooming uses spacing changes from the next frame on, so the camera does not
                    // jump.
                    if (!_wasZoomingLastFrame)
                    {
                        _lastZoomPositions = _newZoomPositions;
                        _wasZoomingLastFrame = true;
                        _lastPanPosition = _mousePos;
                        _oldDistance = Vector2.Distance(_lastZoomPositions[0], _lastZoomPositions[1]);
                    }

                    else
                    {
                        _newDistance = Vector2.Distance(_newZoomPositions[0], _newZoomPositions[1]);

                        // Zoom speed is scaled by ZoomCoef, so the same finger movement zooms more
                        // slowly when the camera is zoomed in.
                        ZoomCamera(_newDistance - _oldDistance, _gameConfig.GetCameraOrthoZoomSpeed * ZoomCoef);

                        _lastZoomPositions = _newZoomPositions;
                        _oldDistance = _newDistance;

                        _distance = Vector3.Distance(_lastPanPosition, _mousePos);

                        if (_distance > 0)
                        {
                            PanCamera(_lastPanPosition - _mousePos);
                            _lastPanPosition = _mousePos;
                        }
                    }

                    if (_touch0.phase == TouchPhase.Ended || _touch1.phase == TouchPhase.Ended)
                    {
                        _wasZoomingLastFrame = false;

                        if (_touch0.phase == TouchPhase.Ended && _touch1.phase == TouchPhase.Ended)
                        {
                            _wasMoveLastFrame = false;
                            _blur.DeactivateOnlyRaw(false);

                            _touchPhase = TouchPhase.Ended;
                            _lastTapTime = 0f;
                        }

                        else if (_touch0.phase == TouchPhase.Ended)
                        {
                            _lastPanPosition = _touch1.position;
                        }
                        else if (_touch1.phase == TouchPhase.Ended)
                        {
                            _lastPanPosition = _touch0.position;
                        }
                    }
                }

                break;
        }
    }

    private void HandleMouse()
    {
        // On mouse down, set the last position (i.e. adjust for new origin)
        _mousePos = Input.mousePosition;

        if (_mousePos.x < 0 || _mousePos.x >= Screen.width || _mousePos.y < 0 || _mousePos.y >= Screen.height)
        {
            return;
        }

        // A mouse press only becomes Moved after it travels more than 0.1 pixels, so a still click
        // is still reported as Began.
        if (Input.GetMouseButtonDown(0))
        {
            _lastPanPosition = _mousePos;
            _touchPhase = TouchPhase.Began;
        }
        else if (Input.GetMouseButton(0))
        {
            _distance = Vector3.Distance(_lastPanPosition, _mousePos);

            // On mouse held down, move camera along from last frame
            if (_distance > 0)
            {
                PanCamera(_lastPanPosition - _mousePos);
                _lastPanPosition = _mousePos;
            }

            if (_touchPhase == TouchPhase.Began && _distance > 0.1f)
            {
                _touchPhase = TouchPhase.Moved;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (_touchPhase == TouchPhase.Moved)
            {
                _touchPhase = TouchPhase.Ended;
            }
        }
        else
        {
            _touchPhase = TouchPhase.Canceled;
        }

        // Check for scrolling to zoom the camera
        var scroll = Input.GetAxis("Mouse ScrollWheel");

        ZoomCamera(scroll, _gameConfig.GetCameraOrthoZoomSpeedMouse);
    }

    /// <summary>
    /// Converts a screen-pixel offset into world units: world per pixel is 2 * orthographicSize /
    /// (rect.height * Screen.height). For size 10, a full-height viewport and a 1000-pixel screen,
    /// that is 0.02, so a 50-pixel drag moves the camera 1 unit. The offset is last minus current,
    /// so the scene follows the finger.
    /// </summary>
    private void PanCamera(Vector3 offset)
    {
        if (!TutorialManager.Activate)
        {
            _speedMooving = (_camera.orthographicSize / _camera.rect.height / Screen.height) * 2f;
            PanCameraToPos(new Vector2(offset.x * _speedMooving, offset.y * _speedMooving));
        }
    }

    /// <summary>
    /// The Vector4 bounds are read as (minX, minY, maxX, maxY), so x is clamped to x..z and y to
    /// y..w.
    /// </summary>
    private void PanCameraToPos(Vector3 moveToPosition)
    {
        transform.Translate(moveToPosition, Space.World);

        _newPosition = transform.position;

        _newPosition.x = Mathf.Clamp(transform.position.x, _gameConfig.CameraTranslateMinMaxValue.x,
            _gameConfig.CameraTranslateMinMaxValue.z);

        _newPosition.y = Mathf.Clamp(transform.position.y, _gameConfig.CameraTranslateMinMaxValue.y,
            _gameConfig.CameraTranslateMinMaxValue.w);

        transform.position = _newPosition;
    }

    /// <summary>
    /// A positive offset (fingers spreading or scrolling up) shrinks the orthographic size, which
    /// zooms in. For example, size 10 with offset 20 and speed 0.05 becomes 9. During the tutorial,
    /// the zoom happens only when the tutorial accepts the matching action.
    /// </summary>
    private void ZoomCamera(float offset, float speed)
    {
        if (Mathf.Abs(offset) < 0.001f)
        {
            return;
        }

        if (!TutorialManager.Activate || _tutorialManager.CheckAction(offset > 0
                ? GameEnums.TutorialAction.ZoomIn
                : GameEnums.TutorialAction.ZoomOut))
        {
            _camera.orthographicSize = Mathf.Clamp(_camera.orthographicSize - offset * speed,
                _cameraMinMaxOrthoZoom.x, _cameraMinMaxOrthoZoom.y);

            if (onZooming != null)
            {
                onZooming(ZoomCoef);
            }
        }
    }

    private void OnSharingZoomin()
    {
        _sharingActivate = true;
    }

    private void OnSharingZoomoutFinished()
    {
        _sharingActivate = false;
    }

    /// <summary>
    /// Ends any drag in progress when the sharing menu opens, so the blur is removed and the drag
    /// state does not carry over.
    /// </summary>
    private void OnShowSharingMenu(ShowSharingMenuSignal signal)
    {
        if (_wasMoveLastFrame)
        {
            _wasMoveLastFrame = false;
            _blur.DeactivateOnlyRaw(false);
        }

        if (_touchPhase == TouchPhase.Moved)
        {
            _touchPhase = TouchPhase.Ended;
            _lastTapTime = 0f;
        }
    }

    /// <summary>
    /// Returns true when any raycaster hits something at the pointer. A raycast exception is logged
    /// rather than thrown, and the answer then comes from whatever the list holds.
    /// </summary>
    public bool IsPointerOverUIObject()
    {
        // Set up the new Pointer Event
        _eventDataCurrentPosition = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        // Raycast using the Graphics Raycaster and mouse click position
        try
        {
            _raycastsResults.Clear();
            EventSystem.current.RaycastAll(_eventDataCurrentPosition, _raycastsResults);
        }
        catch (System.Exception ex)
        {
            DebugManager.LogException(ex);
        }

        // Check if there is a result
        if (_raycastsResults != null && _raycastsResults.Count > 0)
        {
            return true;
        }

        // No UI object was hit!
        return false;
    }

    /// <summary>
    /// Marks the next tap as not counted toward a double tap (see CheckDoubleTap).
    /// </summary>
    private void OnUseSymbol(UseSymbolSignal signal)
    {
        _lastTapTime = -1f;
    }
}
