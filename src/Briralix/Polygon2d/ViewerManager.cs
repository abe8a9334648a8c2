/*
 * Runs the coloring viewer for the image selected in RuntimeGameConfig. Initialize loads the image
 * asset; a coroutine then injects and initializes it and sizes the hit buffers. A second coroutine
 * fills the symbol panel and waits for the InitializeAssetImageSignal flag before it hides the
 * splash screen. Each frame, Tick turns a released tap into an overlap query, picks the first
 * layer image the current symbol may colour, and ClickAction fires colouring and usage signals.
 * SetSymbolSignal sets the current symbol and its use checker; sharing zoom-in and zoom-out clear
 * it and then restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briralix.Localization;
using Zenject;
using UnityEngine;

namespace Briralix.Polygon2d
{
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

        private LayerSymbolItem _currentSymbol;
        /// <summary>
        /// Receives the colouring step as a callback; Tick runs hit-testing only through it, so the
        /// checker decides whether a tap is processed.
        /// </summary>
        private Action<Action> _canUseChecker;
        /// <summary>
        /// Holds the selection across a sharing zoom-in so zoom-out can restore it.
        /// </summary>
        private LayerSymbolItem _saveCurrentSymbol;

        private static readonly LayerMask _layerMask = LayerMask.GetMask("LayerImage");

        private ImageModel _imageItem;
        private AssetImage _assetImage;

        private bool _assetImageInitialized;

        private Vector2 _mousePos;
        /// <summary>
        /// Reused for each tap to collect the LayerImageItem of every hit collider.
        /// </summary>
        private readonly List<LayerImageItem> _layerImages = new List<LayerImageItem>();
        /// <summary>
        /// Allocated with the image's element count as capacity, then refilled by MagicWand and
        /// AllIn actions.
        /// </summary>
        private List<LayerImageItem> _actionItems;
        private Camera _camera;
        private Collider[] _colliders3D;
        private Collider2D[] _colliders2D;

        /// <summary>
        /// Latest completed fraction from ProgressImageItemsSignal.
        /// </summary>
        private float _globalProgressValue;

        public void Initialize()
        {
            // With no key or no asset, nothing is loaded, but signals are still subscribed.
            if (string.IsNullOrEmpty(RuntimeGameConfig.ImageItemKey) == false)
            {
                _imageItem = _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey);
                if (_imageItem != null && string.IsNullOrEmpty(_imageItem.Asset) == false)
                {
                    _fileManager.LoadImageAsset(_imageItem.Asset, _gameConfig.AssetImagePosition,
                        LoadAssetImage);
                }
            }

            _signalBus.Subscribe<SetSymbolSignal>(SetSymbol);
            _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
            _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
            _signalBus.Subscribe<InitializeAssetImageSignal>(OnInitializeAssetImage);
            _signalBus.Subscribe<ProgressImageItemsSignal>(OnProgressImage);
            // Recorded even when the key is empty.
            _runtimeGameConfig.UserData.LastColoringImageId = RuntimeGameConfig.ImageItemKey;
            if (_camera == null)
            {
                _camera = Camera.main;
            }
        }

        private void LoadAssetImage(AssetImage image)
        {
            if (image != null)
            {
                _coroutineManager.StartCoroutine(LoadAssetImageCoroutine(image, () =>
                {
                    InitializeAssetImage();
                }));
            }
            else
            {
                // A null asset marks the file bad and shows an error popup whose OK button ends
                // the viewer.
                _fileManager.BadAssetImageFile(_imageItem.Asset);
                _nativePopupManager.ShowPopup(LocalizationKey.Error, LocalizationKey.ImageLoadErrorMessage,
                    LocalizationKey.Ok, () =>
                    {
                        _signalBus.Fire<EndViewerSignal>();
                    }, null);
            }
        }

        private IEnumerator LoadAssetImageCoroutine(AssetImage image, Action callback)
        {
            _assetImage = image;

            yield return new WaitForEndOfFrame();

            var context = UnityEngine.Object.FindObjectOfType<SceneContext>();
            // Injection runs before Initialize, so the image's injected members are set when it
            // initializes.
            context.Container.Inject(image);

            _assetImage.Initialize();

            _actionItems = new List<LayerImageItem>(_assetImage.GetImageElements().Count);

            // Hit buffers are a tenth of the element count, at least 3: 45 elements give 4, 20
            // give 3. Overlap queries that find more colliders return only as many as fit.
            var capacity = _actionItems.Capacity / 10;
            if (capacity < 3)
            {
                capacity = 3;
            }

            // Only the buffer for the physics mode in use is created, matching the branch in
            // CheckColliders.
            if (_assetImage.UsePhysics2D == false)
            {
                _colliders3D = new Collider[capacity];
            }
            else
            {
                _colliders2D = new Collider2D[capacity];
            }

            callback();
        }

        private void InitializeAssetImage()
        {
            _coroutineManager.StartCoroutine(InitializeAssetImageCoroutine());
        }

        private void OnInitializeAssetImage()
        {
            _assetImageInitialized = true;
        }

        private IEnumerator InitializeAssetImageCoroutine()
        {
            yield return new WaitForEndOfFrame();

            // Ignore when use "generate function"
            if (RuntimeGameConfig.ImageColoringMode != GameEnums.ImageColoringMode.GenerateScreen)
            {
                // Initialize all symbols of current image
                _symbolPanel.SetSymbols(_assetImage.GetSymbols());

                // Activate when is tutorial
                if (TutorialManager.Activate)
                {
                    _adsManager.HideBanner();
                    _coroutineManager.StartCoroutine(TutorialActivate());
                }
                else
                {
                    AnalyticsManager.LogColoringStart(RuntimeGameConfig.ImageItemKey,
                        RuntimeGameConfig.ViewerSource, RuntimeGameConfig.CategoryItemKey);
                }
            }

            // Set by InitializeAssetImageSignal; until that signal arrives, the splash stays up.
            yield return new WaitUntil(() => _assetImageInitialized);
            _signalBus.Fire(new PlayViewerTweenSignal(false));
            yield return new WaitForSeconds(1f);
            _splashScreen.Hide(() =>
            {
                _signalBus.Fire(new PlayViewerTweenSignal(true));
            }, false);
        }

        private IEnumerator TutorialActivate()
        {
            yield return new WaitForSeconds(0.5f);
            _tutorialManager.CheckAction(GameEnums.TutorialAction.Initialize);
        }

        public void Dispose()
        {
            // Leave analytics are sent only when an image was loaded and is still in progress.
            if (_assetImage != null)
            {
                if (_runtimeGameConfig.IsImageInprogress(RuntimeGameConfig.ImageItemKey))
                {
                    AnalyticsManager.LogColoringLeave(RuntimeGameConfig.ImageItemKey, Time.timeSinceLevelLoad,
                        GetGlobalProgress(), RuntimeGameConfig.ViewerSource, RuntimeGameConfig.CategoryItemKey);
                }
            }

            RuntimeGameConfig.ViewMode = GameEnums.ImageListMode.WorkHistory;
        }

        private int GetGlobalProgress()
        {
            // Converts the fraction to a whole percent: 0.456 gives 46.
            return Mathf.RoundToInt(_globalProgressValue * 100f);
        }

        private void OnProgressImage(ProgressImageItemsSignal itemsSignal)
        {
            _globalProgressValue = itemsSignal.Progress;
        }

        public void Tick()
        {
            // A release counts as a tap only while the zoom manager reports Began or Canceled.
            if (Input.GetMouseButtonUp(0) &&
                (_pinchZoom.TouchPhase == TouchPhase.Canceled ||
                 _pinchZoom.TouchPhase == TouchPhase.Began)
            )
            {
                // Taps over UI, or made with no symbol selected, are ignored.
                if (_pinchZoom.IsPointerOverUIObject() == false && _currentSymbol != null)
                {
                    _mousePos = Input.mousePosition;
                    // Releases outside the screen are dropped before the world conversion.
                    if (_mousePos.x < 0 || _mousePos.x >= Screen.width || _mousePos.y < 0 ||
                        _mousePos.y >= Screen.height)
                    {
                        return;
                    }
                    // The field keeps the world position, and CheckColliders later passes it on as
                    // the click position.
                    _mousePos = _camera.ScreenToWorldPoint(_mousePos);
                    _canUseChecker(() =>
                    {
                        CheckColliders(_mousePos);
                    });
                }
            }
        }

        private void CheckColliders(Vector2 mousePos)
        {
            if (_assetImage.UsePhysics2D == false)
            {
                CheckColliders3D(mousePos);
            }
            else
            {
                CheckColliders2D(mousePos);
            }
        }

        private void CheckColliders3D(Vector2 mousePos)
        {
            // The probe radius scales with zoom: ZoomCoef 0.4 gives 0.2. The sphere is centred at
            // z = 1.
            var count = Physics.OverlapSphereNonAlloc(new Vector3(mousePos.x, mousePos.y, 1f),
                0.5f * _pinchZoom.ZoomCoef, _colliders3D, _layerMask);
            if (count > 0)
            {
                CheckColliders(_colliders3D, count);
            }
        }

        private void CheckColliders2D(Vector2 mousePos)
        {
            var count = Physics2D.OverlapCircleNonAlloc(mousePos, 0.5f * _pinchZoom.ZoomCoef, _colliders2D, _layerMask);
            if (count > 0)
            {
                CheckColliders(_colliders2D, count);
            }
        }

        private void CheckColliders(IEnumerable<Component> colliders, int count)
        {
            _layerImages.Clear();
            // Take(count) limits the query to entries written by this query, since the buffer is
            // reused.
            _layerImages.AddRange(colliders
                .Take(count)
                .Select(i => i.GetComponent<LayerImageItem>()));
            // Picks the first incomplete item, in overlap order, that the symbol may colour.
            // ClickChecked can call the tutorial's CheckAction, and the search stops at the first
            // accepted item.
            var firstClickableItem = _layerImages.FirstOrDefault(i => i.IsComplete == false && ClickChecked(_currentSymbol, i));
            if (firstClickableItem != null)
            {
                CheckClick(_currentSymbol, firstClickableItem, _mousePos);
            }
            else
            {
                // Nothing valid under the tap gives the wrong-colour sound and a heavy vibration.
                AudioManager.PlayOneShot(GameEnums.Sounds.ColoringWrong);
                _vibroManager.PlayVibroHeavy();
            }
        }

        private void CheckClick(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition)
        {
            ClickAction(symbolItem, item, clickPosition);
        }

        private bool ClickChecked(LayerSymbolItem symbolItem, LayerImageItem item)
        {
            switch (symbolItem.ItemType)
            {
                case GameEnums.SymbolItems.Symbol:
                    // A plain symbol must match the item's key; during the tutorial, the
                    // SymbolAction step must also accept.
                    if (item.Key == symbolItem.Key && (!TutorialManager.Activate ||
                                                       _tutorialManager.CheckAction(GameEnums.TutorialAction
                                                           .SymbolAction)))
                    {
                        return true;
                    }

                    break;
                case GameEnums.SymbolItems.MagicWand:
                    // Outside the tutorial the wand accepts any item; during it, the item's symbol
                    // must be the third in the image's list.
                    if (!TutorialManager.Activate ||
                        (_assetImage.GetSymbols().FindIndex(i => i.Key == item.Key) == 2 &&
                         _tutorialManager.CheckAction(GameEnums.TutorialAction.MagicWardAction)))
                    {
                        return true;
                    }

                    break;
                case GameEnums.SymbolItems.AllIn:
                    // During the tutorial, AllIn needs the item's symbol to be the fourth in the
                    // list.
                    if (!TutorialManager.Activate || (_assetImage.GetSymbols().FindIndex(i => i.Key == item.Key) == 3 &&
                                                      _tutorialManager.CheckAction(GameEnums.TutorialAction.AllInAction)))
                    {
                        return true;
                    }

                    break;
            }

            // Unlisted item types and refused cases never colour.
            return false;
        }

        public void ClickAction(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition)
        {
            if (symbolItem == null || _assetImage == null)
            {
                return;
            }

            AudioManager.PlayOneShot(GameEnums.Sounds.ColoringRight);

            if (_vibroManager != null)
            {
                _vibroManager.PlayVibroLight();
            }

            _signalBus.Fire<OtherActionSignal>();
            switch (symbolItem.ItemType)
            {
                case GameEnums.SymbolItems.Symbol:
                    AudioManager.PlayOneShot(GameEnums.Sounds.ColoringRight);
                    // Vector2.zero is treated as "no position", and the current mouse position is
                    // used instead.
                    if (clickPosition == Vector2.zero)
                    {
                        clickPosition = _camera.ScreenToWorldPoint(Input.mousePosition);
                    }

                    _signalBus.Fire(new ActionLayerImageSignal(item, clickPosition, 0f));
                    break;
                case GameEnums.SymbolItems.MagicWand:
                    _actionItems.Clear();
                    // Takes every incomplete item of the tapped item's symbol, sorted nearest to
                    // the click first.
                    _actionItems.AddRange(item.Symbol.GetImageItems.Where(i => !i.IsComplete));
                    _actionItems = _actionItems.OrderBy(i => Vector2.Distance(i.transform.position, clickPosition))
                        .ToList();
                    // The third signal value steps by 1/count from 0: four items give 0, 0.25, 0.5
                    // and 0.75. An empty list gives infinity, but the loop does not run.
                    var magicSpeed = 1f / _actionItems.Count;
                    for (var i = 0; i < _actionItems.Count; i++)
                    {
                        _signalBus.Fire(new ActionLayerImageSignal(_actionItems[i], _actionItems[i].transform.position,
                            i * magicSpeed));
                    }

                    _signalBus.Fire(new UseSymbolSignal(item.Symbol, true));
                    break;
                case GameEnums.SymbolItems.AllIn:
                    _actionItems.Clear();
                    _actionItems.AddRange(_assetImage.GetImageElements());
                    // Steps use the index in the full list, so skipped complete items still take
                    // their slot: with 4 elements, index 3 gets 0.75 even if index 0 is done.
                    var allInSpeed = 1f / _actionItems.Count;
                    for (var i = 0; i < _actionItems.Count; i++)
                    {
                        if (_actionItems[i].IsComplete)
                        {
                            continue;
                        }

                        _signalBus.Fire(new ActionLayerImageSignal(_actionItems[i], _actionItems[i].transform.position,
                            i * allInSpeed));
                    }

                    // Every symbol of the image is reported as used.
                    foreach (var symbol in _assetImage.GetSymbols())
                    {
                        _signalBus.Fire(new UseSymbolSignal(symbol, true));
                    }

                    break;
            }

            // Also reports the symbol that triggered the action, including wand and AllIn tools.
            _signalBus.Fire(new UseSymbolSignal(symbolItem, true));
        }

        private void SetSymbol(SetSymbolSignal signal)
        {
            SetSymbol(signal.SymbolItem, signal.CanUseChecker);
            _signalBus.Fire<OtherActionSignal>();
        }

        private void SetSymbol(LayerSymbolItem symbol, Action<Action> canUseChecker)
        {
            if (_currentSymbol != symbol)
            {
                // Ignore set when selected symbol is inactive
                if (symbol != null && symbol.AutoSelect == false)
                {
                    return;
                }

                // Clearing keeps the previous checker, which sharing zoom-out reuses.
                _currentSymbol = symbol;
                // Do not "canUseChecker" when symbol is "null"
                if (symbol != null)
                {
                    _canUseChecker = canUseChecker;
                }
            }
            else if (symbol != null)
            {
                // Reselecting the same symbol only refreshes its checker.
                _canUseChecker = canUseChecker;
            }
        }

        private void OnSharingZoomin()
        {
            _saveCurrentSymbol = _currentSymbol;
            if (_currentSymbol != null)
            {
                // A null selection is sent as a signal so every listener deselects, not only this
                // manager.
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

        private void OnContinueColoringImage()
        {
            // With no saved symbol, a later sharing zoom-out restores nothing.
            _saveCurrentSymbol = null;
        }
    }
}
