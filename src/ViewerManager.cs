/*
 * Runs the coloring screen for the image chosen by RuntimeGameConfig.ImageItemKey. Initialize asks
 * FileManager for the asset. Once it loads, the asset is injected and initialized, the symbol
 * panel is filled, and the screen waits for InitializeAssetImageSignal before playing the view
 * tween and hiding the splash. On each release, Tick finds layer pieces under the tap and passes
 * the coloring work to the checker supplied by SetSymbolSignal. ClickAction then fires
 * ActionLayerImageSignal and UseSymbolSignal. Zooming in for sharing clears the selected symbol,
 * and zooming out restores it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using Zenject;

public class ViewerManager : IInitializable, IDisposable, ITickable
{
    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private readonly GameConfig _gameConfig;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    [Inject]
    private readonly FileManager _fileManager;

    [Inject]
    private readonly UISymbolsPanel _symbolPanel;

    [Inject]
    private readonly ViewerCameraManager _pinchZoom;

    [Inject]
    private readonly NativePopupManager _nativePopupManager;

    [Inject]
    private readonly TutorialManager _tutorialManager;

    [Inject]
    private readonly VibroManager _vibroManager;

    [Inject]
    private readonly UISplashScreen _splashScreen;

    [Inject]
    private readonly AdsManager _adsManager;
    
    [Inject]
    private readonly SignalBus _signalBus;

    /// <summary>
    /// Symbol or tool used by taps. When it is null, Tick ignores taps.
    /// </summary>
    private LayerSymbolItem _currentSymbol;
    /// <summary>
    /// Receives the coloring work as an action, so it decides whether and when that work runs.
    /// </summary>
    private Action<Action> _canUseChecker;
    /// <summary>
    /// The symbol held while the sharing view is zoomed in, restored by OnSharingZoomout.
    /// </summary>
    private LayerSymbolItem _saveCurrentSymbol;

    private readonly List<LayerImageItem> _layerImages = new List<LayerImageItem>();

    private static readonly LayerMask _layerMask = LayerMask.GetMask("LayerImage");
    private ImageModel _imageItem;
    private AssetImage _assetImage;
    private Coroutine _clickCheckedCoroutine;
    private bool _assetImageInitialized;

    private Vector2 _mousePos;
    private Vector2 _lastClickPosition;

    public void Initialize()
    {
        // LastColoringImageId is written even when the key is empty or the asset fails to load.
        if (!string.IsNullOrEmpty(RuntimeGameConfig.ImageItemKey))
        {
            _imageItem = _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey);

            if (_imageItem != null && !string.IsNullOrEmpty(_imageItem.Asset))
            {
                _fileManager.LoadImageAsset(_imageItem.Asset, _gameConfig.AssetImagePosition, LoadAssetImage);
            }
        }

        _signalBus.Subscribe<SetSymbolSignal>(SetSymbol);
        _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
        _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
        _signalBus.Subscribe<InitializeAssetImageSignal>(OnInitializeAssetImage);

        _runtimeGameConfig.UserData.LastColoringImageId = RuntimeGameConfig.ImageItemKey;
    }

    private void LoadAssetImage(AssetImage image)
    {
        _coroutineManager.StartCoroutine(LoadAssetImageCoroutine(image, InitializeAssetImage));
    }

    /// <summary>
    /// When the image is null, a popup appears and its OK button fires EndViewerSignal. Otherwise
    /// the code waits for end of frame, then injects the image from the scene's SceneContext before
    /// Initialize so that its injected members are filled in.
    /// </summary>
    private IEnumerator LoadAssetImageCoroutine(AssetImage image, System.Action callback)
    {
        if (image != null)
        {
            _assetImage = image;

            yield return new WaitForEndOfFrame();

            var context = UnityEngine.Object.FindObjectOfType<SceneContext>();
            context.Container.Inject(image);

            _assetImage.Initialize();
            callback();
        }
        else
        {
            _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.ColoringCantLoadImage,
                GameEnums.LocalizationKey.ColoringCantLoadImageText,
                GameEnums.LocalizationKey.Ok, () =>
                {
                    _signalBus.Fire<EndViewerSignal>();
                }, null);
        }
    }

    private void InitializeAssetImage()
    {
        _coroutineManager.StartCoroutine(InitializeAssetImageCoroutine());
    }

    private void OnInitializeAssetImage()
    {
        _assetImageInitialized = true;
    }

    /// <summary>
    /// The symbols are set right away, but the tween and splash wait for _assetImageInitialized,
    /// which only becomes true when InitializeAssetImageSignal arrives. The banner is shown and the
    /// second tween fired only after the splash finishes hiding, about one second after the first
    /// tween.
    /// </summary>
    private IEnumerator InitializeAssetImageCoroutine()
    {
        yield return new WaitForEndOfFrame();

        _symbolPanel.SetSymbols(_assetImage.GetSymbols());

        if (TutorialManager.Activate)
        {
            _coroutineManager.StartCoroutine(TutorialActivate());
        }
        else
        {
            AnalyticsManager.LogColoringStart(RuntimeGameConfig.ImageItemKey);
        }
        
        yield return new WaitUntil(() => _assetImageInitialized);
        
        _signalBus.Fire(new PlayViewerTweenSignal(false));
        
        yield return new WaitForSeconds(1f);
        _splashScreen.Hide(()=>
        {
            _adsManager.ShowBanner();
            _signalBus.Fire(new PlayViewerTweenSignal(true));
        }, false);
    }

    private IEnumerator TutorialActivate()
    {
        yield return new WaitForSeconds(0.5f);

        _tutorialManager.CheckAction(GameEnums.TutorialAction.Initialize);
    }

    /// <summary>
    /// Logs leaving the screen unless a progress record for this image exists and is marked
    /// complete.
    /// </summary>
    public void Dispose()
    {
        if (_runtimeGameConfig.ProgressImagesGlobal.Images == null ||
            !_runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(RuntimeGameConfig.ImageItemKey) ||
            !_runtimeGameConfig.ProgressImagesGlobal.Images[RuntimeGameConfig.ImageItemKey].Completed)
        {
            AnalyticsManager.LogColoringLeave(RuntimeGameConfig.ImageItemKey, Time.timeSinceLevelLoad);
        }
    }

    public void Tick()
    {
        // Only the frame the primary button or touch is released counts as a tap.
        if (!Input.GetMouseButtonUp(0))
        {
            return;
        }

        // A release after a drag or pinch (Moved or Ended) is not a tap.
        if (_pinchZoom.TouchPhase != TouchPhase.Canceled && _pinchZoom.TouchPhase != TouchPhase.Began) return;
        if (_pinchZoom.IsPointerOverUIObject() || _currentSymbol == null)
        {
            return;
        }

        _mousePos = Input.mousePosition;

        if (_mousePos.x < 0 || _mousePos.x >= Screen.width || _mousePos.y < 0 || _mousePos.y >= Screen.height)
        {
            return;
        }

        _mousePos = Camera.main.ScreenToWorldPoint(_mousePos);

        // The search radius is 0.5 * ZoomCoef world units: 0.5 when fully zoomed out and 0.1 at
        // ZoomCoef 0.2. This keeps the tap area about the same size on screen.
        var colliders = Physics.OverlapSphere(new Vector3(_mousePos.x, _mousePos.y, 1),
            0.5f * _pinchZoom.ZoomCoef,
            _layerMask);

        if (colliders.Length <= 0) return;
        AdvancedMethods.SafeInvoke<Action>(_canUseChecker, () =>
        {
            _layerImages.Clear();
            _layerImages.AddRange(colliders.Select(i => i.GetComponent<LayerImageItem>()));

            // Takes the first piece under the tap that is not complete and that ClickChecked
            // accepts. If none qualifies, the tap gets the error sound and a heavy vibration.
            LayerImageItem item = _layerImages.FirstOrDefault(i => !i.IsComplete && ClickChecked(_currentSymbol, i));

            if (item != null)
            {
                CheckClick(_currentSymbol, item, _mousePos);
            }
            else
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.ImageParted);
                _vibroManager.PlayVibroHeavy();
            }
        });
    }

    private void CheckClick(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition)
    {
        if (_clickCheckedCoroutine == null)
        {
            _coroutineManager.StartCoroutine(ClickCheckedCoroutine(symbolItem, item, clickPosition));
        }
        else if (Vector2.Distance(_lastClickPosition, clickPosition) < 2 * _pinchZoom.ZoomCoef)
        {
            _coroutineManager.StopCoroutine(_clickCheckedCoroutine);
            _clickCheckedCoroutine = null;
        }
        else
        {
            _coroutineManager.StartCoroutine(ClickCheckedCoroutine(symbolItem, item, clickPosition));
        }
    }

    /// <summary>
    /// Records the click position for CheckClick's distance test and runs ClickAction right away,
    /// in the same frame.
    /// </summary>
    private IEnumerator ClickCheckedCoroutine(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition)
    {
        _lastClickPosition = clickPosition;

        ClickAction(symbolItem, item, clickPosition);
        _clickCheckedCoroutine = null;
        yield break;
    }

    /// <summary>
    /// Outside the tutorial, a Symbol needs a matching key, while MagicWand and AllIn accept any
    /// piece. During the tutorial, the wand accepts only pieces whose key is third in the symbol
    /// list and AllIn only the fourth, and each case must also pass the tutorial's action check.
    /// </summary>
    private bool ClickChecked(LayerSymbolItem symbolItem, LayerImageItem item)
    {
        switch (symbolItem.ItemType)
        {
            case GameEnums.SymbolItems.Symbol:
                if (item.Key == symbolItem.Key)
                {
                    if (!TutorialManager.Activate || _tutorialManager.CheckAction(GameEnums.TutorialAction.SymbolAction))
                    {
                        return true;
                    }
                }

                break;
            case GameEnums.SymbolItems.MagicWand:
                if (!TutorialManager.Activate || (_assetImage.GetSymbols().FindIndex(i => i.Key == item.Key) == 2 &&
                                                  _tutorialManager.CheckAction(GameEnums.TutorialAction.MagicWardAction)))
                {
                    return true;
                }

                break;
            case GameEnums.SymbolItems.AllIn:
                if (!TutorialManager.Activate || (_assetImage.GetSymbols().FindIndex(i => i.Key == item.Key) == 3 &&
                                                  _tutorialManager.CheckAction(GameEnums.TutorialAction.AllInAction)))
                {
                    return true;
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// Every case ends with a UseSymbolSignal for the symbol or tool that was tapped.
    /// ViewerCameraManager also listens for that signal, so this tap does not begin a double tap.
    /// </summary>
    public void ClickAction(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition)
    {
        if (symbolItem == null || _assetImage == null)
        {
            return;
        }

        AudioManager.PlayOneShot(GameEnums.Sounds.ImageFlip);

        _vibroManager?.PlayVibroLight();

        _signalBus.Fire<OtherActionSignal>();

        switch (symbolItem.ItemType)
        {
            case GameEnums.SymbolItems.Symbol:
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.ImageFlip);

                // A zero position means the caller gave none, so the current pointer position in
                // world space is used.
                if (clickPosition == Vector2.zero)
                {
                    clickPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }
                
                _signalBus.Fire(new ActionLayerImageSignal(item, clickPosition, 0f));

                break;
            }
            case GameEnums.SymbolItems.MagicWand:
            {
                List<LayerImageItem> itemsByKey = _assetImage.GetImageElements()
                    .Where(i => !i.IsComplete && item.Key == i.Key)
                    .ToList();

                // The reveals are staggered over less than a second: for 4 pieces the delays are
                // 0, 0.25, 0.5 and 0.75.
                float delay = 1.0f / itemsByKey.Count;

                for (int i = 0; i < itemsByKey.Count; i++)
                {
                    clickPosition = itemsByKey[i].transform.position;
                    _signalBus.Fire(new ActionLayerImageSignal(itemsByKey[i], clickPosition, (i * delay)));
                }

                // Also marks the symbol whose key the wand hit as used.
                _signalBus.Fire(new UseSymbolSignal(_assetImage.GetSymbols().First(s => s.Key == item.Key),
                    true));

                break;
            }
            case GameEnums.SymbolItems.AllIn:
            {
                List<LayerImageItem> itemsByKey = _assetImage.GetImageElements()
                    .Where(i => !i.IsComplete)
                    .ToList();

                float delay = 1.0f / itemsByKey.Count;

                for (int i = 0; i < itemsByKey.Count(); i++)
                {
                    clickPosition = itemsByKey[i].transform.position;
                    _signalBus.Fire(new ActionLayerImageSignal(itemsByKey[i], clickPosition, (i * delay)));
                }

                // AllIn completes every piece, so every symbol is marked used.
                foreach (LayerSymbolItem key in _assetImage.GetSymbols())
                {
                    _signalBus.Fire(new UseSymbolSignal(key, true));
                }

                break;
            }
        }

        _signalBus.Fire(new UseSymbolSignal(symbolItem, true));
    }

    private void SetSymbol(SetSymbolSignal signal)
    {
        SetSymbol(signal.SymbolItem, signal.CanUseChecker);
    }

    /// <summary>
    /// A different non-null symbol is taken only when AutoSelect is set. Null always clears the
    /// selection but keeps the old checker, which OnSharingZoomout reuses. Picking the same symbol
    /// again only replaces the checker.
    /// </summary>
    private void SetSymbol(LayerSymbolItem symbol, Action<Action> canUseChecker)
    {
        if (_currentSymbol != symbol)
        {
            if (symbol != null &&
                !symbol.AutoSelect)
            {
                return;
            }

            _currentSymbol = symbol;

            if (symbol != null)
            {
                _canUseChecker = canUseChecker;
            }
        }
        else if (symbol != null)
        {
            _canUseChecker = canUseChecker;
        }
    }

    /// <summary>
    /// Clears the selection by signal so taps do nothing while the sharing view is zoomed in. The
    /// symbol is saved for OnSharingZoomout to restore.
    /// </summary>
    private void OnSharingZoomin()
    {
        _saveCurrentSymbol = _currentSymbol;

        if (_currentSymbol != null)
        {
            _signalBus.Fire(new SetSymbolSignal(null, null));
        }
    }

    private void OnSharingZoomout()
    {
        if (_saveCurrentSymbol != null)
        {
            _signalBus.Fire(new SetSymbolSignal(_saveCurrentSymbol, _canUseChecker));
        }
    }

    /// <summary>
    /// Forgets the saved symbol, so the next sharing zoom-out restores nothing.
    /// </summary>
    private void OnContinueColoringImage()
    {
        _saveCurrentSymbol = null;
    }
}
