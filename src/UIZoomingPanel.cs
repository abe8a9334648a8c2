/*
 * Zoom-in and zoom-out buttons that step the viewer camera between the key times of a configured
 * curve. Each click nudges the current ZoomCoef by 0.01, snaps it to the next key time in that
 * direction, and clamps it to MinZoomCoef..1. It then asks CameraManager to zoom there at the
 * button speed scaled by a curve-derived factor. Clicks are ignored during sharing zoom-in, and
 * the panel slides in only with one-hand control outside the tutorial.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIZoomingPanel : MonoBehaviour, IInitializable
{
	[SerializeField] private Button                     _zoomInButton;
	[SerializeField] private Button                     _zoomOutButton;
	[SerializeField] private UIRectTransformTweenPositition _tweener;

	[Inject] private readonly CoroutineManager      _coroutineManager;
	[Inject] private readonly CameraManager         _cameraManager;
	[Inject] private readonly ViewerCameraManager   _pinchZoom;
	[Inject] private readonly RuntimeGameConfig     _runtimeGameConfig;
	[Inject] private readonly GameConfig            _gameConfig;
	[Inject] private readonly SignalBus             _signalBus;

	 /// <summary>
	 /// False between a sharing zoom-in and zoom-out signal; both click handlers return early while
	 /// it is false.
	 /// </summary>
	 private bool _active = true;

	public void Initialize()
	{
		_signalBus.Subscribe<PlayViewerTweenSignal>(this.PlayViewerTweenSignal);
		_signalBus.Subscribe<OnSharingZoominSignal>(this.OnSharingZoomin);
		_signalBus.Subscribe<OnSharingZoomoutSignal>(this.OnSharingZoomout);
		
		_zoomInButton.onClick.AddListener(this.OnZoomInClick);
		_zoomOutButton.onClick.AddListener(this.OnZoomOutClick);
	}

	/// <summary>
	/// With keys at 0.3, 0.6 and 1, zooming out from 0.61 returns 1 (the smallest key above it),
	/// and zooming in from 0.59 returns 0.3. When no key lies beyond the value, it is returned
	/// unchanged.
	/// </summary>
	private float GetZoomValue(float time, bool zoomout)
	{
		if (zoomout)
		{
			// Zoom-out snapping only applies at or above the smallest key time; below it the value
			// is returned unchanged.
			if (time >= _gameConfig.CameraOrthoZoomStepCurve.keys.Min(k => k.time))
			{
				List<Keyframe> list = _gameConfig.CameraOrthoZoomStepCurve.keys.Where(k => k.time > time).ToList();
				if (list.Any())
					return list.Min(k => k.time);
			}
		}
		else
		{
			if (time <= _gameConfig.CameraOrthoZoomStepCurve.keys.Max(k => k.time))
			{
				List<Keyframe> list = _gameConfig.CameraOrthoZoomStepCurve.keys.Where(k => k.time < time).ToList();
				if (list.Any()) return list.Max(k => k.time);
			}
		}

		return time;
	}

	private float GetZoomSpeed(float time)
	{
		// The speed factor is the smallest key time at or above the value, clamped to 0.1..1. With
		// keys 0.3, 0.6 and 1, a value of 0.61 gives 1. With no such key, the value itself is
		// used.
		List<Keyframe> list = _gameConfig.CameraOrthoZoomStepCurve.keys.Where(k => k.time >= time).ToList();
		if (list.Any()) return Mathf.Clamp(list.Min(k => k.time), 0.1f, 1f);

		return time;
	}

	private void OnZoomInClick()
	{
		if (!this._active) return;

		float value = this._pinchZoom.ZoomCoef;
		if (value > this._pinchZoom.MinZoomCoef)
		{
			// The 0.01 nudge moves the value off a key it already sits on, so the snap targets the
			// next key instead of the same one.
			value -= 0.01f;
			float target = GetZoomValue(value, false);
			float speed = GetZoomSpeed(value);
			value = Mathf.Clamp(target, this._pinchZoom.MinZoomCoef, 1f);
			this._cameraManager.OnZooming(true, value, this._gameConfig.CameraOrthoZoomSpeedButton * speed, 1f);
			AnalyticsManager.LogUseZoomPanel('+');
		}
	}

	private void OnZoomOutClick()
	{
		if (!this._active) return;

		float value = this._pinchZoom.ZoomCoef;
		if (value < 1f)
		{
			value += 0.01f;
			float target = this.GetZoomValue(value, true);
			float speed = this.GetZoomSpeed(value);
			value = Mathf.Clamp(target, this._pinchZoom.MinZoomCoef, 1f);
			this._cameraManager.OnZooming(false, value, this._gameConfig.CameraOrthoZoomSpeedButton * speed, 1f);
			AnalyticsManager.LogUseZoomPanel('-');
		}
	}

	private void PlayViewerTweenSignal(PlayViewerTweenSignal signal)
	{
		if (signal.Full && this._runtimeGameConfig.Settings.OneHandControl && !TutorialManager.Activate)
		{
			this._tweener.Play(true, this._coroutineManager);
		}
	}
	
	private void OnSharingZoomin()
	{
		this._active = false;
		this._tweener.Play(false, this._coroutineManager);
	}
	
	private void OnSharingZoomout()
	{
		this._active = true;
		this._tweener.Play(true, this._coroutineManager);
	}
}
