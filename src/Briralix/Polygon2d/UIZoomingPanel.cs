/*
 * Handles the on-screen zoom-in and zoom-out buttons, stepping the camera between the key times of
 * GameConfig's zoom step curve. Each click reads the current zoom coefficient and nudges it by
 * 0.01, so a coefficient sitting on a key moves to the neighbouring key. It then asks
 * CameraManager to zoom, with a speed scaled by the curve. The panel slides in for one-handed
 * control outside the tutorial, and is disabled while the sharing view is zoomed in.
 */
namespace Briralix.Polygon2d
{
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class UIZoomingPanel : MonoBehaviour, IInitializable
    {
        [SerializeField] private Button _zoomInButton;
        [SerializeField] private Button _zoomOutButton;
        [SerializeField] private UIRectTransformTweenPosition _tweener;

        [Inject] private readonly CoroutineManager _coroutineManager;
        [Inject] private readonly CameraManager _cameraManager;
        [Inject] private readonly ViewerCameraManager _pinchZoom;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly SignalBus _signalBus;
        /// <summary>
        /// False between a sharing zoom-in and the next zoom-out that passes the one-hand check.
        /// Clicks are ignored while it is false.
        /// </summary>
        private bool _active = true;

        public void Initialize()
        {
            _signalBus.Subscribe<PlayViewerTweenSignal>(PlayViewerTweenSignal);
            _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
            _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
            _zoomInButton.onClick.AddListener(OnZoomInClick);
            _zoomOutButton.onClick.AddListener(OnZoomOutClick);
        }

        /// <summary>
        /// Zooming out returns the smallest key time above time, and zooming in returns the largest
        /// key time below it. With keys 0.25, 0.5 and 1, zooming out from 0.51 gives 1 and zooming
        /// in from 0.49 gives 0.25. With no such key, time comes back unchanged.
        /// </summary>
        private float GetZoomValue(float time, bool zoomout)
        {
            if (zoomout)
            {
                if (time >= _gameConfig.CameraOrthoZoomStepCurve.keys.Min(k => k.time))
                {
                    var zoomValues = _gameConfig.CameraOrthoZoomStepCurve.keys.Where(k => k.time > time).ToList();
                    if (zoomValues.Any())
                    {
                        return zoomValues.Min(k => k.time);
                    }
                }
            }
            else
            {
                if (time <= _gameConfig.CameraOrthoZoomStepCurve.keys.Max(k => k.time))
                {
                    var zoomValues = _gameConfig.CameraOrthoZoomStepCurve.keys.Where(k => k.time < time).ToList();
                    if (zoomValues.Any())
                    {
                        return zoomValues.Max(k => k.time);
                    }
                }
            }
            return time;
        }

        /// <summary>
        /// The speed factor is the smallest key time at or above time, clamped to 0.1..1; from 0.49
        /// with the keys above, it is 0.5. With no key that high, time itself is returned
        /// unclamped.
        /// </summary>
        private float GetZoomSpeed(float time)
        {
            var zoomValues = _gameConfig.CameraOrthoZoomStepCurve.keys.Where(k => k.time >= time).ToList();
            if (zoomValues.Any())
            {
                return Mathf.Clamp(zoomValues.Min(k => k.time), 0.1f, 1f);
            }
            return time;
        }

        private void OnZoomInClick()
        {
            if (!_active) return;
            float time = _pinchZoom.ZoomCoef;
            if (time > _pinchZoom.MinZoomCoef)
            {
                time -= 0.01f;
                var value = GetZoomValue(time, false);
                var speed = GetZoomSpeed(time);
                // The target is kept between the viewer's minimum coefficient and 1.
                time = Mathf.Clamp(value, _pinchZoom.MinZoomCoef, 1f);
                _cameraManager.OnZooming(true, time, _gameConfig.CameraOrthoZoomSpeedButton * speed);
                AnalyticsManager.LogUseZoomPanel('+');
            }
        }

        private void OnZoomOutClick()
        {
            if (!_active) return;
            float time = _pinchZoom.ZoomCoef;
            if (time < 1)
            {
                time += 0.01f;
                var value = GetZoomValue(time, true);
                var speed = GetZoomSpeed(time);
                time = Mathf.Clamp(value, _pinchZoom.MinZoomCoef, 1f);
                _cameraManager.OnZooming(false, time, _gameConfig.CameraOrthoZoomSpeedButton * speed);
                AnalyticsManager.LogUseZoomPanel('-');
            }
        }

        private void PlayViewerTweenSignal(PlayViewerTweenSignal signal)
        {
            if (signal.Full)
            {
                if (_runtimeGameConfig.Settings.OneHandControl && !TutorialManager.Activate)
                {
                    _tweener.Play(true, _coroutineManager);
                }
            }
        }

        /// <summary>
        /// A sharing zoom-in hides the panel and blocks clicks. A zoom-out restores both only under
        /// one-hand control outside the tutorial.
        /// </summary>
        private void OnSharingZoomin()
        {
            _active = false;
            _tweener.Play(false, _coroutineManager);
        }

        private void OnSharingZoomout()
        {
            if (_runtimeGameConfig.Settings.OneHandControl && !TutorialManager.Activate)
            {
                _active = true;
                _tweener.Play(true, _coroutineManager);
            }
        }
    }
}
