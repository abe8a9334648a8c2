/*
 * Drives one layered colouring picture. Initialize subscribes to signal-bus events, numbers the
 * symbol groups, appends their image items to the image list and loads or builds saved progress.
 * Later handlers react to colouring taps, symbol use, replay, zoom and save requests. A tap's
 * first click point is stored in a mask keyed by the item's index in the image list, and a
 * debounced save then writes progress and screenshots at several resolutions. The local progress
 * model, the global dictionary entry and the restart flag are shared by almost every method, so
 * Initialize must run first.
 */
using SVGImporter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Its [Inject] fields are filled by Zenject, and the handlers below assume injection has
    /// finished before Initialize is called.
    /// </summary>
    public class AssetImage : MonoBehaviour
    {
        #region Serialize Fields

        /// <summary>
        /// Initialize appends each symbol's items after any serialized entries. An item's position
        /// in this list is the key stored in the saved mask, so reordering symbols or items makes
        /// saved masks point at different items.
        /// </summary>
        [SerializeField]
        protected List<LayerImageItem> _images;

        [SerializeField]
        protected bool _usePhysics2D = false;

        #endregion


        #region Variables

        #region Bind Fields

        [Inject]
        private readonly GameConfig _gameConfig = default;

        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig = default;

        [Inject]
        private readonly ScreenCaptureManager _screenCaptureManager = default;

        [Inject]
        private readonly FileManager _fileManager = default;

        [Inject]
        private readonly ViewerCameraManager _viewerCameraManager = default;

        [Inject]
        private readonly UISymbolsPanel _symbolPanel = default;

        [Inject]
        private readonly ScreenshotCamera _screenshotCamera = default;

        [Inject]
        private readonly CoroutineManager _coroutineManager = default;

        [Inject]
        private readonly IAPManager _iapManager = default;

        [Inject]
        private readonly SignalBus _signalBus = default;


        #endregion

        #region Fields

        /// <summary>
        /// Initialize gives these symbols their TextureId from their position, and GetNextSymbol
        /// walks them in list order.
        /// </summary>
        [SerializeField]
        protected List<LayerSymbolItem> _generateSymbols = new List<LayerSymbolItem>();

        /// <summary>
        /// Tracks hide animations and replay coroutines so ColoringReplayStopCoroutines can stop
        /// them together. Entries are not removed one by one; the list is only cleared there.
        /// </summary>
        private readonly List<Coroutine> _hideImageItemCoroutines = new List<Coroutine>();

        /// <summary>
        /// Holds the SVG renderers found on the Borders layer during Initialize.
        /// </summary>
        private SVGRenderer[] _bordersRenderers;

        /// <summary>
        /// Set once the user colours an item, or in GenerateScreen mode. It gates screenshot saving
        /// and the save in OnDisable, and CancelImageResultMask clears it.
        /// </summary>
        private bool _isSymbolUsed = false;

        private bool _saved = false;

        /// <summary>
        /// While true, the imageProgress and globalProgress getters hand out fresh models instead
        /// of saved ones. The first recorded colouring action clears it.
        /// </summary>
        private bool _restartImage = false;

        /// <summary>
        /// Once true, CheckGlobalProgress returns true at once and OnUseSymbol cannot start the
        /// finish page a second time.
        /// </summary>
        private bool _isComplete = false;

        /// <summary>
        /// Non-null while a delayed save is pending, and RealtimeSaveData will not start a second
        /// one then.
        /// </summary>
        private Coroutine _updateImageCoroutine;

        /// <summary>
        /// Time since level load at session start or at the last recorded action; each difference
        /// is added to ColoringTime.
        /// </summary>
        private float _timeSession;

        private Color _borderColorLite;

        private Color _borderColorFull;

        private Material[] _bordersMaterials;

        private Color _borderColor;

        /// <summary>
        /// Completed item count divided by total item count, recomputed by CheckGlobalProgress.
        /// </summary>
        private float _globalProgressValue = 0;

        /// <summary>
        /// Sum of every item's magnitude size, used as the denominator of the size-weighted
        /// progress. For example, sizes 2, 3 and 5 give 10.
        /// </summary>
        private float _imageSize;

        /// <summary>
        /// True during a replay; RealtimeSaveDataCoroutine holds its screenshot until the replay
        /// has ended.
        /// </summary>
        private bool _replayActive;

        /// <summary>
        /// Symbols that fire a cheer when completed by hand. Each one is removed after its cheer,
        /// so it cheers only once.
        /// </summary>
        private List<LayerSymbolItem> _superSymbols;

        /// <summary>
        /// Key under which local progress is loaded and saved; Initialize sets it from the current
        /// image key.
        /// </summary>
        private string fileName;

        #endregion

        #region Properties

        public bool UsePhysics2D
        {
            get => _usePhysics2D;
            set => _usePhysics2D = value;
        }
        #endregion

        #endregion
        /// <summary>
        /// The added symbol is numbered and its items merged into the image list only if this is
        /// called before Initialize.
        /// </summary>
        public void AddSymbol(LayerSymbolItem item)
        {
            _generateSymbols.Add(item);
        }
        /// <summary>
        /// Returns the live list, not a copy. After Initialize it also contains the items merged in
        /// from the symbols.
        /// </summary>
        public List<LayerImageItem> GetImageElements()
        {
            return _images;
        }
        public List<LayerSymbolItem> GetSymbols()
        {
            return _generateSymbols;
        }

        private ProgressImagesGlobalModel.SavedImageModel _globalProgress = null;

        /// <summary>
        /// Lazily resolves this image's entry in the global progress dictionary. If the image was
        /// worked on before, a pending restart replaces the entry with a new model, and otherwise
        /// the stored one is reused. If it was never worked on, a new model is created and added.
        /// While _restartImage is true, every read builds a new model.
        /// </summary>
        private ProgressImagesGlobalModel.SavedImageModel globalProgress
        {
            get
            {
                if (_globalProgress == null || _restartImage)
                {
                    // The dictionary can be null after loading; it is created here so the indexer
                    // and Add below have something to write to.
                    if (_runtimeGameConfig.ProgressImagesGlobal.Images == null)
                    {
                        _runtimeGameConfig.ProgressImagesGlobal.Images = new Dictionary<string, ProgressImagesGlobalModel.SavedImageModel>();
                    }

                    if (_runtimeGameConfig.IsImageWorkedOn(RuntimeGameConfig.ImageItemKey))
                    {
                        if (_restartImage)
                        {
                            _globalProgress = new ProgressImagesGlobalModel.SavedImageModel();
                            _runtimeGameConfig.ProgressImagesGlobal.Images[RuntimeGameConfig.ImageItemKey] = _globalProgress;
                        }
                        else
                        {
                            _globalProgress = _runtimeGameConfig.ProgressImagesGlobal.Images[RuntimeGameConfig.ImageItemKey];
                        }
                    }
                    else
                    {
                        _globalProgress = new ProgressImagesGlobalModel.SavedImageModel();
                        _runtimeGameConfig.ProgressImagesGlobal.Images.Add(RuntimeGameConfig.ImageItemKey, _globalProgress);
                    }
                }

                return _globalProgress;
            }
        }

        private ProgressImagesLocalModel.SavedImageModel _imageProgress = null;

        /// <summary>
        /// Unlike the field, this getter creates an empty local model when none exists or a restart
        /// is pending, and stores it back into the field.
        /// </summary>
        private ProgressImagesLocalModel.SavedImageModel imageProgress
        {
            get
            {
                if (_imageProgress == null || _restartImage)
                {
                    return _imageProgress = new ProgressImagesLocalModel.SavedImageModel();
                }

                return _imageProgress;
            }
        }

        /// <summary>
        /// The getter reads the field directly and needs an existing local model, so callers check
        /// _imageProgress first. The setter goes through imageProgress and creates one if needed.
        /// </summary>
        private Dictionary<int, float[]> Mask
        {
            get => _imageProgress.Mask;
            set => imageProgress.Mask = value;
        }

        /// <summary>
        /// The setter stamps the local and global models with the same value and creates either
        /// model if it is missing. The getter reads only the local one.
        /// </summary>
        private long Timestamp
        {
            get => _imageProgress.Timestamp;
            set => imageProgress.Timestamp = globalProgress.Timestamp = value;
        }

        /// <summary>
        /// Written to both models like Timestamp, so completion is recorded in the per-image save
        /// and in the global entry.
        /// </summary>
        private bool Completed
        {
            get => _imageProgress.Completed;
            set => imageProgress.Completed = globalProgress.Completed = value;
        }

        /// <summary>
        /// Both accessors use the field directly, so a local model must already exist.
        /// OnActionLayerImageCoroutine sets Timestamp first for this reason.
        /// </summary>
        private float ColoringTime
        {
            get => _imageProgress.Time;
            set => _imageProgress.Time = value;
        }

        /// <summary>
        /// Must be called after injection. It subscribes handlers, numbers and merges symbols, sums
        /// sizes, loads or resets progress, fires InitializeAssetImageSignal and then sets up the
        /// border colours.
        /// </summary>
        public void Initialize()
        {
            _signalBus.Subscribe<SaveDataSignal>(SaveAssetImageData);
            _signalBus.Subscribe<PlayViewerTweenSignal>(OnInitializeAssetImage);

            _signalBus.Subscribe<ContinueColoringImageSignal>(ContinueMenuShowResult);
            _signalBus.Subscribe<FindLayerImageBySymbolSignal>(OnFindLayerImageBySymbol);
            _signalBus.Subscribe<GetNextSymbolSignal>(GetNextSymbol);

            // GenerateScreen only renders a finished result, so replay, tap, symbol and zoom
            // handlers are not connected in that mode.
            if (RuntimeGameConfig.ImageColoringMode != GameEnums.ImageColoringMode.GenerateScreen)
            {
                _signalBus.Subscribe<ColoringReplayPlaySignal>(ColoringReplayPlay);
                _signalBus.Subscribe<ColoringReplayStopSignal>(ColoringReplayStop);

                _signalBus.Subscribe<UseSymbolSignal>(OnUseSymbol);
                _signalBus.Subscribe<ActionLayerImageSignal>(OnActionLayerImage);

                _signalBus.Subscribe<CameraZoomSignal>(OnZoom);
                _viewerCameraManager.onZooming += OnZoom;
            }

            // Numbering is 1-based: with three symbols the TextureIds are 1, 2 and 3.
            for (int symbolIndex = 0; symbolIndex < _generateSymbols.Count; symbolIndex++)
            {
                _generateSymbols[symbolIndex].TextureId = symbolIndex + 1;
            }

            for (int i = 0; i < _generateSymbols.Count; i++)
            {
                LayerImageItem[] layerImageItems = _generateSymbols[i].GetImageItems.ToArray();

                foreach (LayerImageItem layerImageItem in layerImageItems)
                {
                    _images.Add(layerImageItem);
                    layerImageItem.Initialize(_generateSymbols[i]);
                }
            }

            _imageSize = _images.Sum(i => i.GetMagnitudeSize());

            fileName = RuntimeGameConfig.ImageItemKey;
            // Saved progress is loaded only outside the tutorial and only in Continue or
            // GenerateScreen mode. Other modes start from a blank picture.
            if (!TutorialManager.Activate && (RuntimeGameConfig.ImageColoringMode == GameEnums.ImageColoringMode.Continue ||
                                              RuntimeGameConfig.ImageColoringMode == GameEnums.ImageColoringMode.GenerateScreen))
            {
                // The loaded model is adopted if present. In GenerateScreen with nothing saved, a
                // completed model is built whose mask lists every item index, so the whole picture
                // is shown coloured.
                _runtimeGameConfig.LoadProgressImage(fileName, imageItem =>
                {
                    if (imageItem != null)
                    {
                        _imageProgress = imageItem;
                    }
                    else if (RuntimeGameConfig.ImageColoringMode == GameEnums.ImageColoringMode.GenerateScreen)
                    {
                        if (_globalProgress != null)
                        {
                            _imageProgress.Timestamp = _globalProgress.Timestamp;
                        }
                        else
                        {
                            // The Timestamp setter creates both the local and the global model, so
                            // Completed and Mask below have a model to write to.
                            Timestamp = DateTime.UtcNow.Ticks;
                        }

                        Completed = true;
                        for (var index = 0; index < _images.Count; index++)
                        {
                            // Each synthesized entry is a zero click point; only the key matters
                            // for restoring completion.
                            Mask.Add(index, new float[3]);
                        }
                    }

                    // Marks every masked item as complete before listeners are told the image is
                    // ready.
                    if (_imageProgress != null && Mask != null)
                    {
                        SetImageResultMask(Mask.Keys);
                    }

                    _signalBus.Fire(new InitializeAssetImageSignal(this));
                });
            }
            else
            {
                if (RuntimeGameConfig.ImageColoringMode == GameEnums.ImageColoringMode.Restart)
                {
                    AnalyticsManager.LogColoringRestarted(RuntimeGameConfig.ImageItemKey, RuntimeGameConfig.CategoryItemKey);
                }

                if (!TutorialManager.Activate)
                {
                    // Takes a remote-configured fraction of the symbols with the most items, then
                    // drops those below a minimum item count. For example, 10 symbols with
                    // cheer_number 0.2 keep the top 2, and cheer_element_number 30 then removes
                    // any with fewer than 30 items. With the default of 0, Take gets 0 and the
                    // list is empty.
                    _superSymbols = _generateSymbols.OrderByDescending(i => i.ItemsCount).Take((int)(_generateSymbols.Count * _gameConfig.GetRemoteConfigValue<float>(GameEnums.RemoteConfigs.cheer_number, 0f)))
                        .Where(i => i.ItemsCount >= _gameConfig.GetRemoteConfigValue<int>(GameEnums.RemoteConfigs.cheer_element_number, 0)).ToList();
                }
                else
                {
                    // In the tutorial the restart flag makes the progress getters ignore any saved
                    // entry.
                    _restartImage = true;
                }

                _signalBus.Fire(new InitializeAssetImageSignal(this));
            }

            _bordersRenderers =
                GetComponentsInChildren<SVGRenderer>().Where(i => i.gameObject.layer == _gameConfig.GetLayer(GameEnums.Layers.Borders)).ToArray();
            if (_bordersRenderers == null)
            {
                _bordersRenderers = new SVGRenderer[0];
            }

            foreach (SVGRenderer border in _bordersRenderers)
            {
                // Borders are drawn behind the fills and tinted white. Their visible colour comes
                // from the material colour set in OnZoom.
                border.sortingOrder = -1;
                border.color = Color.white;
            }

            // These are shared materials, so the colour set in OnZoom changes every renderer that
            // uses them.
            _bordersMaterials = _bordersRenderers.Select(i => i.GetComponent<MeshRenderer>().sharedMaterial).ToArray();
            _borderColorLite = _gameConfig.BorderColorLite;
            _borderColorFull = _gameConfig.BorderColorFull;

            // A factor of 1 gives the full border colour at start-up.
            OnZoom(1f);
        }

        /// <summary>
        /// Runs only for the non-full tween and decides what to do with saved progress: continue,
        /// restart, show a generated result, or open the sharing menu. The session timer starts
        /// here.
        /// </summary>
        private void OnInitializeAssetImage(PlayViewerTweenSignal signal)
        {
            if (!signal.Full)
            {
                _timeSession = Time.timeSinceLevelLoad;
                if (TutorialManager.Activate == false)
                {
                    if (_imageProgress != null)
                    {
                        // Continue replays the saved mask as symbol uses, and Restart clears it;
                        // both then switch to normal colouring. GenerateScreen shows the result,
                        // marks the picture complete and used, and saves a final screenshot before
                        // opening the premium sharing menu.
                        switch (RuntimeGameConfig.ImageColoringMode)
                        {
                            case GameEnums.ImageColoringMode.Continue:
                                {
                                    ContinueMenuShowResult(true);
                                    RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Coloring;
                                }
                                return;
                            case GameEnums.ImageColoringMode.Restart:
                                {
                                    ContinueMenuShowResult(false);
                                    RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Coloring;
                                }
                                return;
                            case GameEnums.ImageColoringMode.GenerateScreen:
                                {
                                    ContinueMenuShowResult(true);
                                    _isComplete = true;
                                    _isSymbolUsed = true;
                                    SaveAssetImageData(() => _signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.PremiumImage)), true);
                                }
                                return;
                            default:
                                // Any other mode with saved progress opens the sharing menu,
                                // choosing the complete or already-started status from
                                // CheckGlobalProgress, which also fires the progress signals.
                                if (CheckGlobalProgress() == false)
                                {
                                    _signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.AlreadyStarted));
                                    return;
                                }
                                else
                                {
                                    _signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.CompleteImage));
                                    return;
                                }
                        }
                    }
                    else if (RuntimeGameConfig.ImageColoringMode == GameEnums.ImageColoringMode.Restart)
                    {
                        ContinueMenuShowResult(false);
                        RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Coloring;
                        return;
                    }
                }

                // Reached in the tutorial, or when there is no saved progress outside Restart
                // mode.
                ActivateNextSymbol();
            }
        }

        /// <summary>
        /// Only a positive answer acts; declining leaves state unchanged here.
        /// </summary>
        private void ContinueMenuShowResult(ContinueColoringImageSignal signal)
        {
            if (signal.Continue == true)
            {
                ContinueMenuShowResult(signal.Continue);
            }
        }

        /// <summary>
        /// Continuing fires a non-manual UseSymbolSignal for each saved item, so symbol progress is
        /// rebuilt. Declining un-completes the saved items and resets the symbols.
        /// </summary>
        private void ContinueMenuShowResult(bool isContinue)
        {
            if (_imageProgress != null)
            {
                if (isContinue == true)
                {
                    UsageSymbolsFromMask(Mask.Keys);

                    ActivateNextSymbol();
                }
                else
                {
                    CancelImageResultMask(Mask.Keys);

                    ActivateNextSymbol();
                }
            }
            else
            {
                ActivateNextSymbol();
            }

            // After a decline, the next progress access replaces the saved models, and that
            // happens only when the user colours something.
            _restartImage = !isContinue;
            _isComplete = false;
        }

        /// <summary>
        /// Picks the first incomplete item with the symbol's key, in image-list order. Nothing is
        /// fired if the symbol is not owned here or all its items are done.
        /// </summary>
        private void OnFindLayerImageBySymbol(FindLayerImageBySymbolSignal signal)
        {
            if (_generateSymbols.Contains(signal.SymbolItem))
            {
                var layerImage = _images.FirstOrDefault(i => i.Key == signal.SymbolItem.Key && !i.IsComplete);
                if (layerImage != null)
                {
                    _signalBus.Fire(new StartSearchLayerImageBySymbolSignal(signal.SymbolItem, layerImage));
                }
            }
        }

        private void SaveAssetImageData(SaveDataSignal signal)
        {
            SaveAssetImageData(signal.Callback, signal.Finish);
        }

        /// <summary>
        /// True while borders are painted black for a capture; the replay coroutine waits on it.
        /// </summary>
        private bool _createdScreenshot = false;

        /// <summary>
        /// Screenshots are taken only after the user has coloured. OnZoom(-1) blacks out the
        /// borders for the capture, and they are restored to the current zoom once the camera
        /// frames are taken, before the files finish writing.
        /// </summary>
        private void SaveAssetImageData(Action callback, bool finish)
        {
            if (_isSymbolUsed == true)
            {
                OnZoom(-1);
                _createdScreenshot = true;

                SaveScreenshotImage(finish, () =>
                {
                    OnZoom(_viewerCameraManager.ZoomCoef);
                    _createdScreenshot = false;
                }, callback);
            }
            else
            {
                // Nothing was coloured, so only the caller's callback runs.
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Captures the high-resolution frame first. If the image also needs a medium file on a
        /// medium-power device, or any low file, a coroutine is used: finish downscales the high
        /// capture, while progress saves capture again from the camera. Otherwise only the high
        /// file is written.
        /// </summary>
        private void SaveScreenshotImage(bool finish, Action screenshotsCallback, Action callback)
        {
            DebugManager.LogFormat("SaveScreenshotImage: {0}", finish);

            ImageModel imageItem = _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey);
            GameEnums.DevicePower devicePower = _gameConfig.GetDevicePower;

            Texture2D texture = _screenCaptureManager.OnScreenCaptureFromCamera(_gameConfig.GetScreenshotsResolution(GameEnums.DevicePower.HIGHT, true), _gameConfig.GetScreenshotsImageFormat(true), _screenshotCamera.Camera, false);
            if (texture != null)
            {
                texture.name = imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT);

                if ((imageItem.ContainsScreenshot(GameEnums.DevicePower.MEDIUM) && devicePower == GameEnums.DevicePower.MEDIUM) || imageItem.ContainsScreenshot(GameEnums.DevicePower.LOW))
                {
                    if (finish == true)
                    {
                        _coroutineManager.StartCoroutine(SaveFinallyScreenshotImage(texture, screenshotsCallback, callback));
                    }
                    else
                    {
                        _coroutineManager.StartCoroutine(SaveProgressScreenshotImage(texture, screenshotsCallback, callback));
                    }
                }
                else
                {
                    screenshotsCallback?.Invoke();
                    // The callback runs when the file manager reports the save, and the texture is
                    // destroyed right after the save call.
                    _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT), texture, true, false, _ => callback?.Invoke());
                    Destroy(texture);
                }
            }
            else
            {
                // A failed capture still runs both callbacks, so the borders are restored and the
                // caller goes on.
                screenshotsCallback?.Invoke();
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Each resolution is captured separately from the screenshot camera. A counter is raised
        /// before each save and lowered in its completion callback, and the method waits for all
        /// saves to finish.
        /// </summary>
        private IEnumerator SaveProgressScreenshotImage(Texture2D texture, Action screenshotsCallback, Action callback)
        {
            ImageModel imageItem = _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey);
            GameEnums.DevicePower devicePower = _gameConfig.GetDevicePower;

            // With high, medium and low saves the counter goes to 3 and back down to 0, then the
            // callback runs.
            int count = 0;
            count++;
            _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT), texture, true, false, _ => count--);
            Destroy(texture);

            if (devicePower == GameEnums.DevicePower.MEDIUM && imageItem.ContainsScreenshot(GameEnums.DevicePower.MEDIUM))
            {
                texture = _screenCaptureManager.OnScreenCaptureFromCamera(_gameConfig.GetScreenshotsResolution(GameEnums.DevicePower.MEDIUM, true), _gameConfig.GetScreenshotsImageFormat(true),
                    _screenshotCamera.Camera, false);
                if (texture != null)
                {
                    texture.name = imageItem.GetScreenshot(GameEnums.DevicePower.MEDIUM);
                    count++;
                    _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.MEDIUM), texture, true, false, _ => count--);
                    Destroy(texture);
                }
            }

            if (imageItem.ContainsScreenshot(GameEnums.DevicePower.LOW))
            {
                texture = _screenCaptureManager.OnScreenCaptureFromCamera(_gameConfig.GetScreenshotsResolution(GameEnums.DevicePower.LOW, true), _gameConfig.GetScreenshotsImageFormat(true),
                    _screenshotCamera.Camera, false);
                if (texture != null)
                {
                    texture.name = imageItem.GetScreenshot(GameEnums.DevicePower.LOW);

                    // The low capture is also stored for notifications while the picture is
                    // unfinished; null is passed once it is completed.
                    _fileManager.SaveUncompletedScreenshotForNotification(!imageProgress.Completed ? texture : null, null);

                    count++;
                    _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.LOW), texture, true, false, _ => count--);
                    Destroy(texture);
                }
            }

            // Runs after all camera captures, so the borders go back to their normal colour only
            // once every frame is taken.
            screenshotsCallback?.Invoke();

            yield return new WaitUntil(() => count == 0);

            if (texture != null)
            {
                Destroy(texture);
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Keeps the high-resolution texture and downscales its raw pixels on a background task
        /// with a box filter to make the medium and low files. The texture is destroyed only after
        /// every wait, because the NativeArray views the texture's own memory.
        /// </summary>
        private IEnumerator SaveFinallyScreenshotImage(Texture2D texture, Action screenshotsCallback, Action callback)
        {
            ImageModel imageItem = _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey);
            GameEnums.DevicePower devicePower = _gameConfig.GetDevicePower;

            int count = 0;
            // The source size is read once here for both resize calls.
            int[] inSize = { texture.width, texture.height };

            count++;
            _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT), texture, true, false, _ => count--);


            if (devicePower == GameEnums.DevicePower.MEDIUM && imageItem.ContainsScreenshot(GameEnums.DevicePower.MEDIUM))
            {
                Vector2Int size = _gameConfig.GetScreenshotsResolution(GameEnums.DevicePower.MEDIUM, true);
                NativeArray<int> data = texture.GetRawTextureData<int>();
                byte[] mediumTexture = null;
                Task task = Task.Factory.StartNew(() => mediumTexture =
                    TextureScalerPlugin.ResizeTextureBytes(data, inSize[0], inSize[1], size[0], size[1], TextureScalerPlugin.ImageFilterMode.Box, 0.9f));
                // IsCompleted is also true for a faulted task. If the resize fails, the buffer
                // stays null and that size is skipped.
                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

                if (mediumTexture != null)
                {
                    count++;
                    _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.MEDIUM), ref mediumTexture, size[0], size[1], true, false, _ => count--);
                }
            }

            if (imageItem.ContainsScreenshot(GameEnums.DevicePower.LOW))
            {
                Vector2Int size = _gameConfig.GetScreenshotsResolution(GameEnums.DevicePower.LOW, true);
                NativeArray<int> data = texture.GetRawTextureData<int>();
                byte[] miniTexture = null;
                Task task = Task.Factory.StartNew(() => miniTexture =
                    TextureScalerPlugin.ResizeTextureBytes(data, inSize[0], inSize[1], size[0], size[1], TextureScalerPlugin.ImageFilterMode.Box, 0.9f));
                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

                if (miniTexture != null)
                {
                    // The notification thumbnail is stored only while the picture is unfinished;
                    // otherwise a null buffer is passed.
                    if (!imageProgress.Completed)
                    {
                        _fileManager.SaveUncompletedScreenshotForNotification(ref miniTexture, size[0], size[1], null);
                    }
                    else
                    {
                        _fileManager.SaveUncompletedScreenshotForNotification((byte[])null, size[0], size[1], null);
                    }

                    count++;
                    _fileManager.SaveScreenshot(imageItem.GetScreenshot(GameEnums.DevicePower.LOW), ref miniTexture, size[0], size[1], true, false, _ => count--);
                }
            }

            screenshotsCallback?.Invoke();

            yield return new WaitUntil(() => count == 0);

            if (texture != null)
            {
                Destroy(texture);
            }

            callback?.Invoke();
        }
        /// <summary>
        /// Counts running tap animations. ShowFinishPage waits until this reaches zero so the
        /// finish page follows the last animation.
        /// </summary>
        private int _actionCount = 0;

        private void OnActionLayerImage(ActionLayerImageSignal signal)
        {
            OnActionLayerImage(signal.ImageItem, signal.ClickPosition, signal.Delay);
        }
        /// <summary>
        /// Starts the tracked hide animation, whose end callback lowers the action count, and a
        /// coroutine that records the action.
        /// </summary>
        private void OnActionLayerImage(LayerImageItem image, Vector3 clickPoint, float delay)
        {
            _actionCount++;
            _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(image.HideImageItemCoroutine(clickPoint, true, delay, () => _actionCount--)));
            _coroutineManager.StartCoroutine(OnActionLayerImageCoroutine(image, clickPoint));
        }

        /// <summary>
        /// Records only the first tap on each item index and keeps its click point. If a restart is
        /// pending, the Timestamp setter builds fresh models, which drops the old mask before the
        /// new entry is added.
        /// </summary>
        private IEnumerator OnActionLayerImageCoroutine(LayerImageItem image, Vector3 clickPoint)
        {
            yield return new WaitForEndOfFrame();

            var index = _images.IndexOf(image);
            if (_restartImage || _imageProgress == null || !Mask.ContainsKey(index))
            {
                // Must come before Mask and ColoringTime, which read the local model directly and
                // fail if it does not exist yet.
                Timestamp = DateTime.UtcNow.Ticks;
                _restartImage = false;
                Mask.Add(index, new float[] { clickPoint.x, clickPoint.y, clickPoint.z });
                // For example, a session started at 10 s and a tap at 25 s adds 15 s, and the next
                // interval is measured from 25 s.
                ColoringTime += Time.timeSinceLevelLoad - _timeSession;
                _timeSession = Time.timeSinceLevelLoad;

                _isSymbolUsed = true;
                RealtimeSaveData(_gameConfig.GetRemoteConfigValue<float>(GameEnums.RemoteConfigs.runtime_save_progress_timeout, 0f));
            }
        }

        /// <summary>
        /// Cancels a pending delayed save so that CompleteImage can start an immediate one.
        /// </summary>
        private void StopRealtimeSaveData()
        {
            if (_updateImageCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_updateImageCoroutine);
                _updateImageCoroutine = null;
            }
        }

        /// <summary>
        /// Debounces saving: while one save is pending, further taps only update the models, which
        /// that save then writes. With a 5 s timeout, taps at 0, 2 and 4 s lead to one save at
        /// about 5 s.
        /// </summary>
        private void RealtimeSaveData(float timeout)
        {
            if (_updateImageCoroutine == null)
            {
                _updateImageCoroutine = _coroutineManager.StartCoroutine(RealtimeSaveDataCoroutine(timeout));
            }
        }

        /// <summary>
        /// Writes local progress, user data and global progress. It then waits for any replay to
        /// end before taking screenshots, and clears the handle so the next tap can schedule
        /// another save.
        /// </summary>
        private IEnumerator RealtimeSaveDataCoroutine(float timeout)
        {
            if (timeout > 0)
            {
                yield return new WaitForSeconds(timeout);
            }

            if (_imageProgress != null)
            {
                _runtimeGameConfig.SaveProgressImage(fileName, imageProgress);
            }

            _runtimeGameConfig.SaveUserData(true);
            _runtimeGameConfig.SaveProgressImages(true);

            yield return new WaitUntil(() => !_replayActive);

            SaveAssetImageData(() => { }, false);
            _updateImageCoroutine = null;
        }

        /// <summary>
        /// With saved progress, running animations are stopped and the saved mask is replayed.
        /// Without progress the items are only reset and restored, and _replayActive stays false.
        /// </summary>
        private void ColoringReplayPlay()
        {
            if (_imageProgress != null)
            {
                ColoringReplayStopCoroutines();

                _replayActive = true;
                _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(ColoringReplayPlayCoroutine(Mask)));
            }
            else
            {
                _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(ColoringReplayPlayCoroutine(null)));
            }
        }

        /// <summary>
        /// Waits for any capture first, because the replay resets every item. Each recorded item is
        /// then hidden from its stored point, staggered over 2 s. For example, 4 entries start at
        /// 0, 0.5, 1 and 1.5 s. Entries whose index is past the list or that have fewer than two
        /// coordinates are skipped and do not advance the stagger.
        /// </summary>
        private IEnumerator ColoringReplayPlayCoroutine(Dictionary<int, float[]> mask)
        {
            yield return new WaitWhile(() => _createdScreenshot);

            foreach (LayerImageItem imageItem in _images)
            {
                imageItem.ReInitialize(true);
            }

            yield return new WaitForSeconds(0.5f);

            if (mask != null)
            {
                int k = 0;
                var time = 2f / mask.Count;
                foreach (var pair in mask)
                {
                    if (pair.Key < _images.Count && pair.Value.Length > 1)
                    {
                        _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(_images[pair.Key].HideImageItemCoroutine(new Vector2(pair.Value[0], pair.Value[1]), false,
                            time * k++, null)));
                    }
                }
            }

            // After 3 s the real state is restored and listeners are told the replay finished.
            yield return new WaitForSeconds(3f);

            ResetImagesAfterColoringReplay();

            _signalBus.Fire<ColoringReplayFinishSignal>();
        }

        private void ColoringReplayStop()
        {
            ColoringReplayStopCoroutines();
            ResetImagesAfterColoringReplay();
        }

        /// <summary>
        /// Stops every tracked coroutine, including tap animations started in OnActionLayerImage,
        /// then forgets them.
        /// </summary>
        private void ColoringReplayStopCoroutines()
        {
            foreach (Coroutine coroutine in _hideImageItemCoroutines)
            {
                _coroutineManager.StopCoroutine(coroutine);
            }

            _hideImageItemCoroutines.Clear();
        }

        /// <summary>
        /// Restores the true picture after a replay. A pending restart leaves everything
        /// uncoloured, and otherwise masked items are completed and the rest reset. With neither a
        /// restart nor progress, nothing changes.
        /// </summary>
        private void ResetImagesAfterColoringReplay()
        {
            _replayActive = false;
            if (_restartImage)
            {
                foreach (LayerImageItem item in _images)
                {
                    item.IsComplete = false;
                    item.ReInitialize(false);
                }
            }
            else if (_imageProgress != null)
            {
                for (var i = 0; i < _images.Count; i++)
                {
                    LayerImageItem image = _images[i];
                    if (Mask.ContainsKey(i))
                    {
                        image.ItemComplete(false);
                        image.SetSvgLayers(true);
                    }
                    else
                    {
                        image.IsComplete = false;
                        image.ReInitialize(false);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on symbols that have items. A finished symbol either opens the finish page
        /// when the whole picture is done, advances to the next symbol and may cheer when used by
        /// hand, or is only marked complete during a restore. The progress signal is fired here
        /// only for manual use; restores get theirs from UseImageResultMask.
        /// </summary>
        private void OnUseSymbol(UseSymbolSignal signal)
        {
            if (signal.SymbolItem.HasItems)
            {
                var progress = signal.SymbolItem.Progress;
                var isGlobalComplete = CheckGlobalProgress();

                if (progress >= 1f && !_isComplete)
                {
                    if (isGlobalComplete)
                    {
                        _isComplete = true;
                        _coroutineManager.StartCoroutine(ShowFinishPage());
                    }
                    else if (signal.Manual)
                    {
                        ActivateNextSymbol(signal.SymbolItem);

                        if (_superSymbols != null && _superSymbols.Contains(signal.SymbolItem))
                        {
                            _signalBus.Fire(new OnCheerSignal());
                            _superSymbols.Remove(signal.SymbolItem);
                        }
                    }
                    else
                    {
                        signal.SymbolItem.IsComplete = true;
                    }
                }

                if (signal.Manual)
                {
                    _signalBus.Fire(new ProgressSymbolSignal(signal.SymbolItem, progress, signal.Manual));
                }
            }
        }

        /// <summary>
        /// The SetSymbolSignal callback just forwards to the callback it receives.
        /// </summary>
        private void ActivateNextSymbol(LayerSymbolItem symbol = null)
        {
            LayerSymbolItem nextSymbol = GetNextSymbol(symbol);

            if (nextSymbol != null)
            {
                _signalBus.Fire(new SetSymbolSignal(nextSymbol, callback =>
                {
                    callback?.Invoke();
                }));
            }
        }

        private void GetNextSymbol(GetNextSymbolSignal signal)
        {
            signal.Callback(GetNextSymbol());
        }

        /// <summary>
        /// With no argument it returns the first incomplete symbol. With one, the list is built
        /// before the symbol is marked complete, so the symbol's position gives the next entry with
        /// wrap-around. For [A, B, C]: B gives C and C gives A. If the symbol is the only
        /// incomplete one, it returns itself. A symbol not in the list gives null.
        /// </summary>
        private LayerSymbolItem GetNextSymbol(LayerSymbolItem symbol = null)
        {
            var list = _generateSymbols.Where(i => !i.IsComplete).ToList();
            if (symbol == null)
            {
                if (list.Any())
                {
                    return list.First();
                }
            }
            else if (list.Contains(symbol))
            {
                symbol.IsComplete = true;
                var index = list.IndexOf(symbol);
                return list[(index + 1) % list.Count];
            }
            return null;
        }


        /// <summary>
        /// Waits for tap animations, marks both models complete, and logs analytics with a flag
        /// showing whether this picture makes every image complete (completed count + 1 &gt;=
        /// total). The completion date is recorded the first time only.
        /// </summary>
        private IEnumerator ShowFinishPage()
        {
            Debug.LogWarning($"ShowFinishPage");

            yield return new WaitUntil(() => _actionCount == 0);

            Completed = true;

            if (!TutorialManager.Activate)
            {
                AnalyticsManager.LogColoringComplete(RuntimeGameConfig.ImageItemKey, ColoringTime, _runtimeGameConfig.CompletedImages.Count + 1 >= _runtimeGameConfig.Images.Images.Count,
                    RuntimeGameConfig.ViewerSource, RuntimeGameConfig.CategoryItemKey);
            }

            if (!_runtimeGameConfig.CompletedImages.ContainsKey(RuntimeGameConfig.ImageItemKey))
            {
                _runtimeGameConfig.CompletedImages.Add(RuntimeGameConfig.ImageItemKey, DateTime.UtcNow);

                if (!_iapManager.HasSubscription() && _gameConfig.CompleteImagesForUnlockMusic > 0)
                {
                    // Without a subscription, every Nth first-time completion unlocks music. With
                    // N = 5, the 5th and 10th do. That path shows the result through the unlock
                    // callback and returns without CompleteImage's immediate save.
                    if (_runtimeGameConfig.CompletedImages.Count % _gameConfig.CompleteImagesForUnlockMusic == 0)
                    {
                        _signalBus.Fire(new UnlockMusicSignal(() =>
                        {
                            AudioManager.PlayOneShot(GameEnums.Sounds.Applause);

                            _signalBus.Fire(new PlayResultSignal());
                            _signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.FinishColoring));
                        }));

                        _runtimeGameConfig.SaveUserData(true);
                        yield break;
                    }
                }
            }

            _runtimeGameConfig.SaveUserData(true);
            CompleteImage();
        }

        /// <summary>
        /// Cancels any pending delayed save and starts one with no timeout, so the completed state
        /// is written straight away.
        /// </summary>
        private void CompleteImage()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Applause);

            StopRealtimeSaveData();
            RealtimeSaveData(0);

            _signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.FinishColoring));
            _signalBus.Fire(new PlayResultSignal());
        }

        /// <summary>
        /// Computes count progress and size-weighted progress and fires both signals. The picture
        /// is complete when every item is done. For example, 4 items with 3 done give 0.75; if
        /// their sizes are 1, 1, 1 and 7 and the 7 is undone, the weighted value is 0.3.
        /// </summary>
        public bool CheckGlobalProgress()
        {
            if (_isComplete)
            {
                return true;
            }

            _globalProgressValue = (_images.Count(i => i.IsComplete)) / (float)_images.Count;
            _signalBus.Fire(new ProgressImageItemsSignal(_globalProgressValue));

            float progress = _images.FindAll(i => i.IsComplete).Sum(i => i.GetMagnitudeSize()) / _imageSize;
            _signalBus.Fire(new ProgressImageSignal(progress));

            if (_globalProgressValue >= 1)
            {
                _signalBus.Fire<CompleteImageSignal>();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used on restore: every masked item is shown completed with its SVG layers on.
        /// </summary>
        private void SetImageResultMask(ICollection<int> mask)
        {
            UseImageResultMask(mask, image =>
            {
                image.IsComplete = true;
                image.ItemComplete(true);
                image.SetSvgLayers(true);
            });
        }

        /// <summary>
        /// Un-completes the masked items. If the user had coloured, every symbol is reset and the
        /// symbol panel is refilled.
        /// </summary>
        private void CancelImageResultMask(ICollection<int> mask)
        {
            UseImageResultMask(mask, image =>
            {
                image.IsComplete = false;
                image.ReInitialize(false);
            });

            if (_isSymbolUsed)
            {
                _isSymbolUsed = false;

                _generateSymbols.ForEach(i => i.IsComplete = false);
                _symbolPanel.SetSymbols(_generateSymbols);
            }
        }

        /// <summary>
        /// Fires a non-manual use for the symbol of each saved item. Every item's Key must match a
        /// symbol, or First throws.
        /// </summary>
        private void UsageSymbolsFromMask(ICollection<int> mask)
        {
            UseImageResultMask(mask, image => _signalBus.Fire(new UseSymbolSignal(_generateSymbols.First(s => s.Key == image.Key), false)));
        }

        /// <summary>
        /// Applies the callback to the listed indices. It then refreshes progress for every symbol
        /// that owns any item, not only the masked ones.
        /// </summary>
        private void UseImageResultMask(ICollection<int> boolArray, Action<LayerImageItem> callback)
        {
            var symbols = new List<string>();
            for (var imageIndex = 0; imageIndex < _images.Count; imageIndex++)
            {
                if (boolArray.Contains(imageIndex))
                {
                    callback(_images[imageIndex]);
                }

                if (!symbols.Contains(_images[imageIndex].Key))
                {
                    symbols.Add(_images[imageIndex].Key);
                }
            }

            foreach (var symbolItem in _generateSymbols.Where(i => symbols.Contains(i.Key)))
            {
                _signalBus.Fire(new ProgressSymbolSignal(symbolItem, symbolItem.Progress, false));
            }
        }

        private void OnZoom(CameraZoomSignal signal)
        {
            OnZoom(signal.ZoomCoef);
        }

        /// <summary>
        /// Factors 0 to 1 blend from the lite to the full border colour, so 0.5 gives the midpoint.
        /// Color.Lerp clamps values above 1, and a negative factor gives black for screenshots.
        /// </summary>
        private void OnZoom(float factor)
        {
            _borderColor = factor >= 0 ? Color.Lerp(_borderColorLite, _borderColorFull, factor) : Color.black;
            foreach (Material border in _bordersMaterials)
            {
                border.SetColor("_Color", _borderColor);
            }
        }

        /// <summary>
        /// Saves local progress when the object is disabled, but only if the user coloured; no
        /// screenshot is taken here.
        /// </summary>
        public void OnDisable()
        {
            if (_isSymbolUsed)
            {
                _runtimeGameConfig.SaveProgressImage(fileName, imageProgress);
            }
        }
    }
}
