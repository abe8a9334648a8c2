/*
 * A symbol button in the symbol list: it shows the symbol's number, color and remaining progress,
 * and moves the camera to the matching image when a search starts. The item whose _symbol is still
 * null at Awake becomes the static _instance template. It hides itself, gets a new LayerSymbolItem
 * holding LayerImageItem.Instance, and subscribes to zoom events. The static _cameraManager and
 * _pinchZoom read that template's injected services, so other items depend on it. Items
 * instantiated from the inactive template run Awake only when activated after SetSymbol. They
 * subscribe to search and progress signals and drop them in OnDestroy. When progress runs out, the
 * item is marked done, shrinks, slides back and deactivates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UISymbolItem : UIActionItem
{
	[SerializeField]
	protected Text _numberText;
	
	[SerializeField]
	protected Slider _progressBar;
	
	[SerializeField]
	protected Image _progressBarBackground;
	
	[SerializeField]
	protected Image _progressBarImage;
	
	[SerializeField]
	protected Image _pressedBackground;
	
	[SerializeField]
	protected UIImageColorTween _pressedBackgroundColorTweener;
	
	[SerializeField]
	protected UIRectTransformTweenScale _pressedBackgroundScaleTweener;
	
	[Inject]
	private readonly CameraManager cameraManager;

	[Inject]
	private readonly ViewerCameraManager pinchZoom;
	
	/// <summary>
	/// Set only by the template in Awake; every item's static camera accessors go through it.
	/// </summary>
	private static UISymbolItem _instance;
	
	/// <summary>
	/// Once true, the item ignores progress updates and symbol changes and passes done when it sets
	/// the symbol's opacity.
	/// </summary>
	protected bool _done = false;
	
	private static CameraManager _cameraManager => _instance.cameraManager;
	
	private static ViewerCameraManager _pinchZoom => _instance.pinchZoom;
	
	private Coroutine _backgroundPressedEffectCoroutine;
	
	protected override void Awake()
	{
		base.Awake();
		if (_symbol == null)
		{
			_instance = this;
			gameObject.SetActive(false);
			this._symbol = new LayerSymbolItem();
			this._symbol.AddItem(LayerImageItem.Instance);
			
			_pinchZoom.onZooming += OnZoomingTexture;
			
			_signalBus.Subscribe<CameraZoomSignal>(OnZoomingTexture);
		}
	}

	public override void SetSymbol(LayerSymbolItem symbol, int index, int count)
	{
		// A count of 1 is passed whatever count the caller gave.
		base.SetSymbol(symbol, index, 1);

		_numberText.text = _symbol.TextureId.ToString();
		_numberText.gameObject.SetActive(true);
		this._progressBarImage.color = _symbol.Color;
		// The pressed background takes the symbol color at half alpha, and the tweener is
		// reinitialized so its color tween starts from that value.
		this._pressedBackground.color = new Color(this._progressBarImage.color.r,this._progressBarImage.color.g, this._progressBarImage.color.b, 0.5f);
		_pressedBackgroundColorTweener.InitializeValues();

		OnZoomingTexture(1f);
		_signalBus.Subscribe<StartSearchLayerImageBySymbolSignal>(StartSearching);
		_signalBus.Subscribe<ProgressSymbolSignal>(OnProgressSymbol);
	}
	
	protected virtual void OnZoomingTexture(CameraZoomSignal signal)
	{
		OnZoomingTexture(signal.ZoomCoef);
	}
	
	protected virtual void OnZoomingTexture(float zoom)
	{
		if (!_isActive)
		{
			// Opacity is interpolated from SymbolsOpacity.x to .y by the zoom and clamped to 0..1;
			// for example x=0.2, y=1 and zoom 0.5 give 0.6. It applies only while this symbol is
			// not the active one.
			var aceptableOpacity = Mathf.Clamp01(Mathf.Lerp(_gameConfig.SymbolsOpacity.x, _gameConfig.SymbolsOpacity.y, zoom));
			this._symbol.SetOpacity(aceptableOpacity, _done);
		}
	}
	
	protected virtual void OnDisable()
	{
		// Items other than the template restore the opacity for zoom 1 when they are disabled.
		if (_symbol != null && _instance != this)
		{
			OnZoomingTexture(1.0f);
		}
	}

	protected override void SelectSymbol()
	{
		// Outside the tutorial any item can be selected; during it, only the first item while
		// SymbolSelect is expected or the second while Symbol2Select is expected.
		if (!TutorialManager.Activate 
		    || (_index == 0 && _tutorialManager.CheckAction(GameEnums.TutorialAction.SymbolSelect))
		    || (_index == 1 && _tutorialManager.CheckAction(GameEnums.TutorialAction.Symbol2Select)))
		{
			AudioManager.PlayOneShot(GameEnums.Sounds.Click);
			base.SelectSymbol();
		}
	}

	protected override void OnSetSymbol(LayerSymbolItem symbol)
	{
		if (!_done)
		{
			// The previous state is kept so that only transitions act: becoming active gives full
			// opacity, and becoming inactive reapplies the opacity for the current zoom.
			var isActive = _isActive;
			base.OnSetSymbol(symbol);
			if (_isActive && !isActive)
			{
				_symbol.SetOpacity(true);
			}
			else if (!_isActive && isActive)
			{
				OnZoomingTexture(_pinchZoom.ZoomCoef);
			}
		}
	}

	protected virtual void OnProgressSymbol(ProgressSymbolSignal signal)
	{
		OnProgressSymbol(signal.SymbolItem, signal.Progress, signal.Manual);
	}
	
	protected virtual void OnProgressSymbol(LayerSymbolItem symbol, float progress, bool manual)
	{
		if (_symbol.Key == symbol.Key && !_done)
		{
			// The bar shows what remains, so an incoming 0.3 sets it to 0.7. The non-manual path
			// never drops it below 0.05, so a sliver stays visible.
			progress = 1.0f - progress;
			if (manual)
			{
				_coroutineManager.StartCoroutine(OnProgressSetCoroutine(progress));
			}
			else
			{
				_progressBar.value = Mathf.Clamp(progress, 0.05f, 1.0f);
			}
			
			// Reached when the incoming progress is 1 or more; inactive and done are set before
			// the effect starts.
			if (progress <= 0.0f)
			{
				_done = true;
				_isActive = false;
				_coroutineManager.StartCoroutine(OnCompleteSymbolEffect());
			}
		}
	}

	protected virtual IEnumerator OnProgressSetCoroutine(float progress)
	{
		// Lowers the bar by Time.deltaTime each frame, so going from 0.7 to 0.4 takes about 0.3
		// seconds; it never raises the bar and stops at 0.05.
		while (_progressBar.value > progress && _progressBar.value > 0.05f)
		{
			_progressBar.value -= Time.deltaTime;
			yield return null;
		}
	}

	protected virtual IEnumerator OnCompleteSymbolEffect()
	{
		bool isFinish = false;
		// Starts a scale toward zero whose completion callback sets isFinish, which is awaited
		// below.
		OnScaleSymbolItem(Vector2.zero, false, 5.0f, () =>
		{
			isFinish = true;
		});
			
		// Any running move is stopped first so two moves do not drive the container at once.
		if (_moovingCoroutine != null)
		{
			_coroutineManager.StopCoroutine(_moovingCoroutine);
		}
		
		// The item waits for the move back to _startPosition and then for the scale to finish;
		// after hiding, it marks the parent for a layout rebuild so the remaining items close the
		// gap.
		yield return _coroutineManager.StartCoroutine(MoovingEffectCoroutine(_container.localPosition, _startPosition));
		yield return new WaitUntil(()=> isFinish);
		gameObject.SetActive(false);
		LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
	}
	
	private void StartSearching(StartSearchLayerImageBySymbolSignal signal)
	{
		StartSearching(signal.SymbolItem, signal.ImageItem);
	}

	private void StartSearching(LayerSymbolItem symbolItem, LayerImageItem image)
	{
		// Matched by reference, so only this item's own symbol object reacts.
		if (this._symbol == symbolItem)
		{
			if (!_isActive)
			{
				// Selects the symbol through the signal bus only if it is not already active.
				_signalBus.Fire(new SetSymbolSignal(_symbol, CanUseChecker));				
			}

			StopBackgroundPressedEffect();
			_backgroundPressedEffectCoroutine = _coroutineManager.StartCoroutine(BackgroundPressedEffectCoroutine());
			var imageSize = image.GetSize();
			var imageCenter = image.GetCenter();
            
			// Target zoom is the larger image side times the scale coefficient times 2, clamped to
			// the camera's ortho range and divided by its maximum. For example, a 100 by 60 image
			// with coefficient 0.05 and range 2 to 20 gives 10, then 0.5. The first argument is
			// whether the current coefficient exceeds that target, and the last is the gap between
			// them.
			var diameter = Mathf.Max(imageSize.x, imageSize.y) * _cameraManager.GetScaleCoef() * 2f;
			diameter = Mathf.Clamp(diameter, _pinchZoom.CameraMinMaxOrthoZoom.x, _pinchZoom.CameraMinMaxOrthoZoom.y);
			diameter /= _pinchZoom.CameraMinMaxOrthoZoom.y;
            _cameraManager.OnZooming(_pinchZoom.ZoomCoef > diameter, diameter, -1.0f, Mathf.Abs(diameter - _pinchZoom.ZoomCoef));
            _cameraManager.OnTranslate(_pinchZoom.ZoomCoef > diameter, imageCenter, -1f);
		}
	}
	
	private void StopBackgroundPressedEffect()
	{
		if (_backgroundPressedEffectCoroutine != null)
		{
			_coroutineManager.StopCoroutine(_backgroundPressedEffectCoroutine);
			_backgroundPressedEffectCoroutine = null;
		}
	}
	
	/// <summary>
	/// Restarts both tweens from a stopped state, lets them run for one second and then stops them.
	/// </summary>
	private IEnumerator BackgroundPressedEffectCoroutine()
	{
		_pressedBackgroundColorTweener.Stop(true);
		_pressedBackgroundScaleTweener.Stop(true);
		_pressedBackgroundColorTweener.Play(true, _coroutineManager);
		_pressedBackgroundScaleTweener.Play(true, _coroutineManager);
		yield return new WaitForSeconds(1.0f);
		_pressedBackgroundColorTweener.Stop(true);
		_pressedBackgroundScaleTweener.Stop(true);
		_backgroundPressedEffectCoroutine = null;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Items other than the template drop their per-item signals; the template removes its zoom
		// handlers only if it set them up in Awake.
		if (_instance != this)
		{
			_signalBus.TryUnsubscribe<StartSearchLayerImageBySymbolSignal>(StartSearching);
			_signalBus.TryUnsubscribe<ProgressSymbolSignal>(OnProgressSymbol);
			return;
		}

		if (_symbol != null)
		{
			_pinchZoom.onZooming -= OnZoomingTexture;
			_signalBus.Unsubscribe<CameraZoomSignal>(OnZoomingTexture);
		}
	}
}
