/*
 * Shows one symbol of the image as a button with its number, a progress bar and a pressed-state
 * flash, and reacts to signals about that symbol. An item that wakes with no symbol becomes the
 * hidden shared _instance; it owns the zoom subscriptions, and through it every item reaches the
 * camera and config services. SetSymbol fills an item and subscribes it to search and progress
 * signals. Progress signals drain the bar until the symbol is done, then an exit effect hides the
 * item. A search signal selects the item, flashes it and moves the camera onto the target image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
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

        [Inject]
        private readonly RuntimeGameConfig runtimeGameConfig;

        public static string LastColor { get; private set; }

        private static UISymbolItem _instance;
        /// <summary>
        /// These read through _instance, so they work only after some item has run the symbol-less
        /// branch of Awake.
        /// </summary>
        private static CameraManager _cameraManager => _instance.cameraManager;
        private static ViewerCameraManager _pinchZoom => _instance.pinchZoom;
        private static RuntimeGameConfig _runtimeGameConfig => _instance.runtimeGameConfig;

        /// <summary>
        /// Set once the symbol's progress reaches zero; after that, selection changes are ignored
        /// and dimming passes true as its second flag.
        /// </summary>
        private bool _done;

        private Coroutine _backgroundPressedEffectCoroutine;
        private Coroutine _progressCoroutine;

        protected override void Awake()
        {
            base.Awake();
            // Only an item with no symbol yet takes this path; the last such item to wake replaces
            // _instance.
            if (_symbol == null)
            {
                _instance = this;
                gameObject.SetActive(false);
                _symbol = new global::LayerSymbolItem();
                _symbol.AddItem(LayerImageItem.Instance);
                _pinchZoom.onZooming += OnZoomingTexture;
                _signalBus.Subscribe<CameraZoomSignal>(OnZoomingTexture);
            }
        }

        public override void SetSymbol(LayerSymbolItem symbol, int index, int count)
        {
            // The count argument is ignored and 1 is passed on.
            base.SetSymbol(symbol, index, 1);
            _numberText.text = _symbol.TextureId.ToString();
            _numberText.gameObject.SetActive(true);
            _progressBarImage.color = _symbol.Color;
            // Pressed flash starts in the symbol colour at half alpha, and the tween fades it to
            // the same colour at alpha 0.
            _pressedBackground.color =
                new Color(_progressBarImage.color.r,
                    _progressBarImage.color.g,
                    _progressBarImage.color.b,
                    0.5f);
            _pressedBackgroundColorTweener.SetFinishValue(new Color(_progressBarImage.color.r,
                _progressBarImage.color.g,
                _progressBarImage.color.b,
                0f));
            _pressedBackgroundColorTweener.InitializeValues(false);
            // Zoom 1 gives the NumbersOpacityLight end of the lerp.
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
            // The active symbol keeps NumbersOpacityActive, so zoom changes leave it alone.
            if (_isActive == false)
            {
                // With dark 0.2, light 0.8 and zoom 0.5 this gives 0.5; Clamp01 keeps out-of-range
                // config or zoom values within 0..1.
                var point = Mathf.Lerp(_gameConfig.NumbersOpacityDark, _gameConfig.NumbersOpacityLight, zoom);
                _symbol.SetOpacity(Mathf.Clamp01(point), _done || _runtimeGameConfig.Settings.GreenMode);
            }
        }

        protected virtual void OnDisable()
        {
            // Non-template items restore the zoom-1 opacity when hidden.
            if (_symbol != null && _instance != this)
            {
                OnZoomingTexture(1f);
            }
        }

        protected override void SelectSymbol()
        {
            // Outside the tutorial, selection is always allowed; during it, only the first item on
            // the SymbolSelect step or the second on the Symbol2Select step.
            if (TutorialManager.Activate == false ||
                (_index == 0 && _tutorialManager.CheckAction(GameEnums.TutorialAction.SymbolSelect)) ||
                (_index == 1 && _tutorialManager.CheckAction(GameEnums.TutorialAction.Symbol2Select)))
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.SelectItem);
                base.SelectSymbol();
            }
        }

        protected override void OnSetSymbol(LayerSymbolItem symbol)
        {
            if (_done)
            {
                return;
            }

            // Comparing the flag before and after the base call detects activation and
            // deactivation edges.
            var prevActive = _isActive;
            base.OnSetSymbol(symbol);
            if (_isActive && prevActive == false)
            {
                // Stores the colour as hex RGB, e.g. pure red gives "FF0000".
                LastColor = ColorUtility.ToHtmlStringRGB(_symbol.Color);
                _symbol.SetOpacity(_gameConfig.NumbersOpacityActive, _runtimeGameConfig.Settings.GreenMode);
            }
            else if (_isActive == false && prevActive)
            {
                // On deactivation, opacity goes back to the value for the current zoom.
                OnZoomingTexture(_pinchZoom.ZoomCoef);
            }
        }

        protected virtual void OnProgressSymbol(ProgressSymbolSignal signal)
        {
            OnProgressSymbol(signal.SymbolItem, signal.Progress, signal.Manual);
        }

        protected virtual void OnProgressSymbol(LayerSymbolItem symbol, float progress, bool manual)
        {
            // Symbols are matched by Key, and finished items ignore further progress.
            if (_symbol.Key == symbol.Key && _done == false)
            {
                // Incoming progress is the completed fraction, and the bar shows what remains: 0.3
                // done sets a target of 0.7.
                progress = 1f - progress;
                if (manual && _runtimeGameConfig.Settings.GreenMode == false)
                {
                    // Only one drain animation runs; a new manual step replaces the running one.
                    if (_progressCoroutine != null)
                    {
                        _coroutineManager.StopCoroutine(_progressCoroutine);
                    }

                    _progressCoroutine = _coroutineManager.StartCoroutine(OnProgressSetCoroutine(progress));
                }
                else
                {
                    // The 0.05 floor keeps a sliver of bar visible until the item is hidden.
                    _progressBar.value = Mathf.Clamp(progress, 0.05f, 1f);
                }

                // Reached when incoming progress is 1 or more.
                if (progress <= 0f)
                {
                    _done = true;
                    _isActive = false;
                    _coroutineManager.StartCoroutine(OnCompleteSymbolEffect());
                }
            }
        }

        protected virtual IEnumerator OnProgressSetCoroutine(float progress)
        {
            // Drains one unit per second and only downward: from 1 to 0.7 takes about 0.3 s. It
            // never goes below the 0.05 floor, and a higher target stops it at once.
            while (_progressBar.value > progress && _progressBar.value > 0.05f)
            {
                _progressBar.value -= Time.deltaTime;
                yield return null;
            }

            _progressCoroutine = null;
        }
        
        protected virtual IEnumerator OnCompleteSymbolEffect()
        {
            var isFinish = false;
            // The callback sets the flag that the later WaitUntil needs, so hiding waits for the
            // scaling to finish.
            OnScaleSymbolItem(Vector2.zero, false, 5f, () =>
            {
                isFinish = true;
            });
            if (_moovingCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_moovingCoroutine);
            }

            // Any running move is stopped first, so the container returns to its start position
            // before the item is hidden.
            yield return _coroutineManager.StartCoroutine(MoovingEffectCoroutine(_container.localPosition,
                _startPosition, false));
            yield return new WaitUntil(() => isFinish);
            gameObject.SetActive(false);
            // Rebuilding the parent layout lets the remaining items close the gap.
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
        }

        private void StartSearching(StartSearchLayerImageBySymbolSignal signal)
        {
            StartSearching(signal.SymbolItem, signal.ImageItem);
        }

        private void StartSearching(LayerSymbolItem symbolItem, LayerImageItem image)
        {
            // Reference comparison: only the item holding this exact symbol instance responds.
            if (_symbol == symbolItem)
            {
                if (_isActive == false)
                {
                    // Selects this symbol through the viewer if it is not already active.
                    _signalBus.Fire(new SetSymbolSignal(_symbol, CanUseChecker));
                }

                StopBackgroundPressedEffect();
                _backgroundPressedEffectCoroutine = _coroutineManager.StartCoroutine(BackgroundPressedEffectCoroutine());
    
                var size = image.GetSize();
                var position = image.GetCenter();
                // Target zoom is twice the image's larger side times the camera scale factor,
                // clamped to the ortho range and normalised by its maximum. For example, size
                // (3,2), factor 1 and range (2,10) give 6, so 0.6.
                var scale = Mathf.Max(size.x, size.y) * _cameraManager.GetScaleCoef() * 2f;
                scale = Mathf.Clamp(scale, _pinchZoom.CameraMinMaxOrthoZoom.x, _pinchZoom.CameraMinMaxOrthoZoom.y) /
                        _pinchZoom.CameraMinMaxOrthoZoom.y;
                // The first argument says whether the current zoom is above the target; the last
                // is the distance between them.
                _cameraManager.OnZooming(_pinchZoom.ZoomCoef > scale, scale, -1f,
                    Mathf.Abs(scale - _pinchZoom.ZoomCoef));
                _cameraManager.OnTranslate(_pinchZoom.ZoomCoef > scale, position, -1f);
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

        private IEnumerator BackgroundPressedEffectCoroutine()
        {
            // Stopping both tweens first restarts the flash cleanly when searches come quickly one
            // after another.
            _pressedBackgroundColorTweener.Stop(true);
            _pressedBackgroundScaleTweener.Stop(true);
            _pressedBackgroundColorTweener.Play(true, _coroutineManager);
            _pressedBackgroundScaleTweener.Play(true, _coroutineManager);
            yield return new WaitForSeconds(1f);
            _pressedBackgroundColorTweener.Stop(true);
            _pressedBackgroundScaleTweener.Stop(true);
            _backgroundPressedEffectCoroutine = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_instance != this)
            {
                // TryUnsubscribe tolerates items whose SetSymbol never ran.
                _signalBus.TryUnsubscribe<StartSearchLayerImageBySymbolSignal>(StartSearching);
                _signalBus.TryUnsubscribe<ProgressSymbolSignal>(OnProgressSymbol);
            }
            else
            {
                // Only the template that took the subscribing branch of Awake has zoom handlers to
                // remove.
                if (_symbol != null)
                {
                    _pinchZoom.onZooming -= OnZoomingTexture;
                    _signalBus.Unsubscribe<CameraZoomSignal>(OnZoomingTexture);
                }
            }
        }
    }
}
