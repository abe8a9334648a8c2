/*
 * Animates the camera between the painting view and a sharing preview. Zoom-in records the current
 * pinch zoom and camera position, or zoom 1 and the origin once the image is complete, then raises
 * the zoom to 1 and moves the camera to the preview position; zoom-out runs the reverse toward the
 * recorded values. Zoom and movement run as separate coroutines on the CoroutineManager, and each
 * clears its handle when it ends. A wrapper coroutine waits for both handles to be null before
 * firing the matching finished signal.
 */
using System.Collections;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class OnSharingZoominSignal
    {
    }

    public class OnSharingZoomoutSignal
    {
    }

    public class OnSharingZoominFinishedSignal
    {
    }

    public class OnSharingZoomoutFinishedSignal
    {
    }

    public class CameraManager : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private float _verticalCoef = 1.2f;
        [SerializeField] private float _verticalCoefTable = 0.57f;
        [SerializeField] private float horizontalResolution = 1920f;
        [SerializeField] private Vector3 _previewPosition = Vector2.zero;
        [SerializeField] private float _previewZoomingSpeed = 1f;
        [SerializeField] private float _previewTranslateSpeed = 1f;
        [SerializeField] private float t = 200f;
        [Inject] private readonly ViewerCameraManager _pinchZoom;
        [Inject] private readonly CoroutineManager _coroutineManager;
        [Inject] private readonly SignalBus _signalBus;

        private float _currentZoomKoef;
        private Vector3 _currentCameraPosition;

        public Vector3 GetPreviewPosition => _previewPosition;

        private Coroutine _currentZoomCoroutine;
        private Coroutine _currentZoomingCoroutine;
        private Coroutine _currentTranslateCoroutine;
        private bool _completeImage;

        private float _previewZoomZ;
        private float _reviewTranslateZ;

        private void Awake()
        {
            _signalBus.Subscribe<OnSharingZoominSignal>(PreviewActivate);
            _signalBus.Subscribe<OnSharingZoomoutSignal>(PreviewDeactivate);
            _signalBus.Subscribe<CompleteImageSignal>(CompleteImage);
            _signalBus.Subscribe<ContinueColoringImageSignal>(ContinueColoringImage);
            // Mathf.Lerp clamps its factor, so the aspect ratio picks a fraction between the two
            // coefficients: portrait 1080x1920 (0.5625) gives 1.2 + (0.57 − 1.2) × 0.5625 ≈ 0.846,
            // then 0.816 after the offset, while any aspect of 1 or wider gives 0.57 − 0.03 =
            // 0.54.
            var resolution = Mathf.Lerp(_verticalCoef, _verticalCoefTable, (float)Screen.width / Screen.height);
            resolution -= 0.03f;
            var vector3 = _camera.ScreenToWorldPoint(new Vector2(0f, Screen.height * resolution));
            _previewPosition = new Vector3(0f, -vector3.y);
        }

        private void CompleteImage()
        {
            _completeImage = true;
        }

        private void ContinueColoringImage(ContinueColoringImageSignal signal)
        {
            _completeImage = false;
            // Resetting here makes a following zoom-out return to the start zoom at the origin
            // rather than to values recorded while the image was complete.
            _currentZoomKoef = _pinchZoom.StartZoomCoef;
            _currentCameraPosition = Vector3.zero;
        }
        public float GetScaleCoef()
        {
            var x = (float)Screen.width / Screen.height;
            // With the default fields on 1080x1920 the aspect is 0.5625, so 1920 / 0.5625 / 200 ≈
            // 17.07.
            var scale = horizontalResolution / x / t;
            return scale;
        }

        private void PreviewActivate()
        {
            if (!_completeImage)
            {
                _currentZoomKoef = _pinchZoom.ZoomCoef;
                _currentCameraPosition = _camera.transform.position;
            }
            else
            {
                // A completed image is previewed from the full view, so zoom-out then returns to
                // zoom 1 at the origin instead of the user's pinch state.
                _currentZoomKoef = 1f;
                _currentCameraPosition = Vector3.zero;
            }

            // Stopping the earlier wrapper means only the newest request fires its finished
            // signal; the inner zoom and move coroutines are replaced by OnZooming and OnTranslate
            // themselves.
            if (_currentZoomCoroutine != null)
                _coroutineManager.StopCoroutine(_currentZoomCoroutine);

            _currentZoomCoroutine = _coroutineManager.StartCoroutine(PreviewZoomingCoroutine(false,
                () => { _signalBus.Fire<OnSharingZoominFinishedSignal>(); }));
        }

        private void PreviewDeactivate()
        {
            _completeImage = false;
            if (_currentZoomCoroutine != null)
                _coroutineManager.StopCoroutine(_currentZoomCoroutine);

            _currentZoomCoroutine = _coroutineManager.StartCoroutine(PreviewZoomingCoroutine(true,
                () => { _signalBus.Fire<OnSharingZoomoutFinishedSignal>(); }));
        }

        private IEnumerator PreviewZoomingCoroutine(bool zooming, System.Action callback)
        {
            // Here zooming true lowers the zoom to the recorded coefficient and moves the camera
            // back to the recorded position; false raises it to 1 and moves to the preview
            // position.
            OnZooming(zooming, zooming ? _currentZoomKoef : 1, -1f);
            OnTranslate(zooming, zooming ? _currentCameraPosition : _previewPosition, -1f);
            yield return new WaitUntil(() => _currentTranslateCoroutine == null && _currentZoomingCoroutine == null);
            callback?.Invoke();
        }

        public void OnZooming(bool zoomin, float finishValue, float speed = -1f, float coef = 1f)
        {
            OnZoomingStop();
            // Clamping keeps the target in 0..1, so 1.3 becomes 1 and −0.2 becomes 0.
            finishValue = Mathf.Clamp01(finishValue);
            _currentZoomingCoroutine = _coroutineManager.StartCoroutine(PreviewZoomCoroutine(zoomin, finishValue,
                speed, coef));
        }

        public void OnZoomingStop()
        {
            if (_currentZoomingCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_currentZoomingCoroutine);
                _currentZoomingCoroutine = null;
            }
        }

        /// <summary>
        /// Advances linearly at speed per second from the current pinch zoom, clamping at the
        /// target; starting at the target ends on the next frame.
        /// </summary>
        private IEnumerator PreviewZoomCoroutine(bool zoomin, float finishValue, float speed, float coef)
        {
            // One frame first: a zoom already at its target would end inside StartCoroutine, and OnZooming would then
            // keep the finished handle, so PreviewZoomingCoroutine waited for ever.
            yield return null;
            // A negative speed selects the inspector default; coef then scales whichever speed is
            // used.
            if (speed < 0)
                speed = _previewZoomingSpeed;
            speed *= coef;

            // The animation starts from the pinch zoom's live value, so an interrupted zoom
            // continues from where it stopped.
            _previewZoomZ = _pinchZoom.ZoomCoef;
            // zoomin lowers the value and otherwise raises it, clamping on the target; at speed 1
            // and 60 fps, going from 0.4 to 1 takes about 36 frames.
            while (zoomin ? _previewZoomZ > finishValue : _previewZoomZ < finishValue)
            {
                if (!zoomin)
                {
                    _previewZoomZ += Time.deltaTime * speed;
                    if (_previewZoomZ > finishValue)
                        _previewZoomZ = finishValue;
                }
                else
                {
                    _previewZoomZ -= Time.deltaTime * speed;
                    if (_previewZoomZ < finishValue)
                        _previewZoomZ = finishValue;
                }

                _pinchZoom.ZoomCoef = _previewZoomZ;
                yield return null;
            }

            // Clearing the handle is what lets the wrapper's WaitUntil see that zooming has ended.
            _currentZoomingCoroutine = null;
        }

        public void OnTranslate(bool zoomin, Vector2 finishValue, float speed = -1f)
        {
            OnTranslateStop();
            _currentTranslateCoroutine = _coroutineManager.StartCoroutine(PreviewTranslateCoroutine(zoomin,
                finishValue, speed));
        }

        public void OnTranslateStop()
        {
            if (_currentTranslateCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_currentTranslateCoroutine);
                _currentTranslateCoroutine = null;
            }
        }

        private IEnumerator PreviewTranslateCoroutine(bool zoomin, Vector2 finishValue, float speed)
        {
            if (speed < 0f)
                speed = _previewTranslateSpeed;

            var startPosition = _camera.transform.position;
            // Only x and y come from the target; the camera keeps its starting depth.
            var finishPosition =
                new Vector3(finishValue.x, finishValue.y, startPosition.z);

            // Progress always starts at 0, so the loop yields at least once and never finishes
            // inside StartCoroutine; Vector3.Lerp clamps, so overshooting 1 lands exactly on the
            // target, and at speed 1 the move takes about one second whatever the distance.
            _reviewTranslateZ = 0f;
            while (_reviewTranslateZ < 1f)
            {
                _reviewTranslateZ += Time.deltaTime * speed;
                _camera.transform.position = Vector3.Lerp(startPosition, finishPosition, _reviewTranslateZ);
                yield return null;
            }

            _currentTranslateCoroutine = null;
        }
    }
}
