/*
 * Drives one tile in a scrollable image list. It picks and loads a preview of an ImageModel, shows
 * premium, completed and bonus badges, counts on-screen impressions, and opens the coloring viewer
 * when tapped. The first instance to run Awake becomes a shared static anchor: its injected
 * services and clamped preview quality are what the other tiles read through static properties.
 * Loads go through the file manager with two callbacks: raw bytes go to the private LoadImage(id,
 * data, user), and decoded textures go to SetImage(Texture2D), which also starts impression
 * polling. A tap flows from OnClick to SelectImage, then SelectImageCoroutine, then either
 * OpenStartedImage or StartColoringImage. Signals from other tiles or screens zoom the tile back
 * out and refresh its state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIImageItem : UIImageLoadingItem<ImageModel>
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private UIRectTransformTweenScale _imageScaleTweener;

        [SerializeField]
        private Text _idText;

        [SerializeField]
        private Image[] _premiumImages;

        [SerializeField]
        private Image[] _doneImages;

        [SerializeField]
        private Image[] _bonusImages;

        [SerializeField]
        private RectTransform _container;

        /// <summary>
        /// Preview quality requested in the prefab. Loads use only the first instance's value,
        /// after Awake raises it to the device power and clamps it to _maxPreviewQuality.
        /// </summary>
        [SerializeField]
        private GameEnums.DevicePower _previewQuality = GameEnums.DevicePower.HIGHT;

        [SerializeField]
        private GameEnums.DevicePower _maxPreviewQuality = GameEnums.DevicePower.HIGHT;

        /// <summary>
        /// Played forward when this tile becomes the selected one, and backward when it zooms out.
        /// </summary>
        [SerializeField]
        protected IUITweener[] _previewTweeners = null;

        [Inject]
        private readonly RuntimeGameConfig runtimeGameConfig;

        [Inject]
        private readonly UIPremiumImageBanner premiumImageBanner;

        [Inject]
        private readonly AdsManager adsManager;

        [Inject]
        private readonly UIPaidBannerManager paidBanner;

        [Inject]
        private SceneLoader __sceneLoader = null;

        [Inject]
        private IAPManager __iapManager = null;

        /// <summary>
        /// These use the injected service when present. Otherwise they fall back to the singleton
        /// Instance and cache it in the backing field for later calls.
        /// </summary>
        private SceneLoader sceneLoader => __sceneLoader ?? (__sceneLoader = SceneLoader.Instance);
        protected virtual IAPManager iapManager => __iapManager ?? (__iapManager = IAPManager.Instance);

        private bool _caching = true;
        /// <summary>
        /// Cleared through SetActive so taps are ignored without disabling the button.
        /// </summary>
        private bool _active = true;
        /// <summary>
        /// Half-second poll interval for ImpressionCoroutine, created once and shared by all tiles
        /// instead of allocating a new wait on each pass.
        /// </summary>
        private static readonly WaitForSeconds _waiter = new WaitForSeconds(0.5f);
        /// <summary>
        /// First tile to run Awake. Every static accessor below reads through it, so at least one
        /// tile must have awakened before any of them is used.
        /// </summary>
        private static UIImageItem _instance;

        protected static SceneLoader _sceneLoader => _instance.sceneLoader;
        protected static RuntimeGameConfig _runtimeGameConfig => _instance.runtimeGameConfig;
        protected static IAPManager _iapManager => _instance.iapManager;
        protected static UIPremiumImageBanner _premiumImageBanner => _instance.premiumImageBanner;
        protected static AdsManager _adsManager => _instance.adsManager;
        protected static UIPaidBannerManager _paidBanner => _instance.paidBanner;

        /// <summary>
        /// True when the loaded bytes came from the player's own saved screenshot. This changes the
        /// format and resolution used to decode them.
        /// </summary>
        private bool _userScreenshot;

        /// <summary>
        /// True for premium images regardless of subscription. Callers pair it with HasSubscription
        /// to decide on badges, banners and ads.
        /// </summary>
        private bool Premium => _runtimeGameConfig.IsPremium(_imageItem.Value);

        public RectTransform Container => _container;
        /// <summary>
        /// Quality of the screenshot last requested. It picks the decode resolution in SetImage(ref
        /// bytes) and the file id in GetTextureId, so it is set before each load call.
        /// </summary>
        private GameEnums.DevicePower _loadPreviewQuality;
        private bool _selected;
        private bool _otherItemSelected;
        /// <summary>
        /// Set when the decoded texture came back null. A completed image with a bad texture is
        /// reopened in GenerateScreen mode.
        /// </summary>
        private bool _badTexture;
        private Coroutine _impressionCoroutine;
        private RectTransform _imageListRectTransform;
        /// <summary>
        /// Set as soon as a confirmation timer starts and reset only in UnloadTexture, so at most
        /// one timer and one log run per loaded texture.
        /// </summary>
        private bool _countedImpressed;
        private Coroutine _countedImpressedCoroutine;
        private Vector3 _imagePos;

        public RectTransform GetImageRectTransform
        {
            get
            {
                return _image.rectTransform;
            }
        }

        /// <summary>
        /// Viewport used for impression checks, found lazily from the nearest parent ScrollRect and
        /// cached. When none is found it stays null, and impressions are never tracked.
        /// </summary>
        public RectTransform ImageListRectTransform 
        {
            get
            {
                if (_imageListRectTransform == null)
                {
                    var scroll = GetComponentInParent<ScrollRect>();
                    if (scroll != null)
                    {
                        _imageListRectTransform = scroll.transform as RectTransform;
                    }
                }

                return _imageListRectTransform;
            }

            set
            {
                _imageListRectTransform = value;
            }
        }

        /// <summary>
        /// Only the first instance computes the shared preview quality; every instance wires the
        /// click and debug id label.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_instance == null)
            {
                _instance = this;
                // Example: a serialized MEDIUM on a device reporting HIGHT becomes HIGHT, and the
                // clamp to _maxPreviewQuality may then lower it again. A serialized HIGHT skips
                // the device check and is only clamped.
                if (_previewQuality != GameEnums.DevicePower.HIGHT)
                {
                    GameEnums.DevicePower power = _gameConfig.GetDevicePower;
                    if (power >= _previewQuality)
                    {
                        _previewQuality = power;
                    }
                }
                if (_previewQuality > _maxPreviewQuality)
                {
                    _previewQuality = _maxPreviewQuality;
                }
            }

            if (_button != null)
            {
                _button.onClick.AddListener(OnClick);
            }

            if (_idText != null)
            {
                // The id label shows only in debug builds, though SetItem still writes the key
                // into it.
                _idText.enabled = DebugModeManager.isDebugBuild;
            }
        }

        /// <summary>
        /// Waits one frame so the parent layout has sized the canvas, then sets the zoom target to
        /// 80% of the canvas width minus this tile's width. For example, a 1080-wide canvas and a
        /// 300-wide tile give 864 - 300 = 564, so the tween finishes at (564, 564).
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
            if (scaler != null)
            {
                float width = scaler.GetComponent<RectTransform>().rect.width;
                RectTransform rect = GetComponent<RectTransform>();
                width *= 0.8f;

                width -= rect.rect.width;
                if (_imageScaleTweener != null)
                {
                    _imageScaleTweener.SetFinishValue(new Vector2(width, width));
                }
            }

            // Holds back the enable signal while another tile is selected. The wait ends once a
            // zoom-out-finished signal or this tile's own selection clears _otherItemSelected.
            yield return new WaitUntil(() =>
            {
                return !_otherItemSelected;
            });

            // An empty key fires no signal.
            if (!string.IsNullOrEmpty(_imageItem.Key))
            {
                _signalBus.Fire(new OnUIImageEnableSignal(_imageItem.Key));
            }
        }

        /// <summary>
        /// Subscribes to signals only while _intializeSignals is false, before base.SetItem runs,
        /// then refreshes the label and badges. Premium badges show only for premium images without
        /// a subscription, done badges follow completion, and bonus badges follow manual unlock.
        /// </summary>
        public override void SetItem(string listType, KeyValuePair<string, ImageModel> imageItem)
        {
            if (!_intializeSignals)
            {
                _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
                _signalBus.Subscribe<ContinueColoringImageSignal>(OnContinueColoringImage);
                _signalBus.Subscribe<OnUIImageItemSelectSignal>(OnUIImageItemSelect);
                _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
                _signalBus.Subscribe<OnBuySubscriptionSignal>(OnBuySubscription);
                _signalBus.Subscribe<ProgressImageUpdateSignal>(OnProgressImageUpdate);
                _signalBus.Subscribe<ScreenshotImageUpdateSignal>(OnScreenshotImageUpdate);
            }

            base.SetItem(listType, imageItem);

            if (_imageItem.Value != null)
            {
                _idText.text = _imageItem.Key;
            }
            

            SetPremium(Premium && !_iapManager.HasSubscription());

            if (_runtimeGameConfig.IsImageCompleted(_imageItem.Key))
            {
                foreach (var done in _doneImages)
                {
                    done.enabled = true;
                }
            }
            else
            {
                foreach (var done in _doneImages)
                {
                    done.enabled = false;
                }
            }

            if (_runtimeGameConfig.IsManualUnlocked(_imageItem.Key))
            {
                foreach (var bonus in _bonusImages)
                {
                    bonus.enabled = true;
                }
            }
            else
            {
                foreach (var bonus in _bonusImages)
                {
                    bonus.enabled = false;
                }
            }
        }

        /// <summary>
        /// Gates only OnClick; calling SelectImage directly still selects the tile.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
        }


        /// <summary>
        /// Polls every half second while no impression is counted and a viewport is known. The
        /// first time the image is fully visible, it marks the impression counted and starts a
        /// five-second confirmation, which ends this loop on the next pass.
        /// </summary>
        private IEnumerator ImpressionCoroutine()
        {
            while (!_countedImpressed && _imageListRectTransform != null)
            {
                if (_countedImpressedCoroutine == null && CheckImpressed())
                {
                    _countedImpressed = true;
                    _countedImpressedCoroutine = _coroutineManager.StartCoroutine(CountedImpressedCoroutine());
                }

                yield return _waiter;
            }

            // Cleared so SetImage can start polling again after UnloadTexture resets
            // _countedImpressed.
            _impressionCoroutine = null;
        }

        /// <summary>
        /// True only when a texture is present and the image rect lies wholly inside the viewport,
        /// using each rect's position as its centre in the viewport's local space. Example: a
        /// 1000-high viewport spans -500 to 500, so an image centred at y 400 with height 300
        /// reaches 550 and fails the top test.
        /// </summary>
        private bool CheckImpressed()
        {
            if (_image.texture != null)
            {
                _imagePos = _imageListRectTransform.InverseTransformPoint(GetImageRectTransform.position);

                if (_imagePos.y - GetImageRectTransform.rect.height / 2f > -(_imageListRectTransform.rect.height / 2))
                {
                    if (_imagePos.y + GetImageRectTransform.rect.height / 2f < _imageListRectTransform.rect.height / 2)
                    {
                        if (_imagePos.x - GetImageRectTransform.rect.width / 2f > -(_imageListRectTransform.rect.width / 2))
                        {
                            if (_imagePos.x + GetImageRectTransform.rect.width / 2f < _imageListRectTransform.rect.width / 2)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks visibility again after five seconds and logs the impression with the list type
        /// only if the image is still fully visible. Because _countedImpressed stays set, a failed
        /// check is not retried until the texture is unloaded.
        /// </summary>
        private IEnumerator CountedImpressedCoroutine()
        {
            yield return new WaitForSeconds(5f);
            if (CheckImpressed())
            {
                AnalyticsManager.LogImageImpressions(_imageItem.Key, _listType);
            }

            _countedImpressedCoroutine = null;
        }

        /// <summary>
        /// Decodes raw bytes with the format and resolution that match the level and source of the
        /// last request, so _loadPreviewQuality and _userScreenshot must be set before the bytes
        /// arrive.
        /// </summary>
        protected override void SetImage(ref byte[] bytes)
        {
            SetImage(ref bytes, _gameConfig.GetScreenshotsImageFormat(_userScreenshot), _gameConfig.GetScreenshotsResolution(_loadPreviewQuality, _userScreenshot));
        }

        protected override void SetImage(Texture2D texture)
        {
             // Records a null texture so OpenStartedImage can regenerate the screenshot instead of
             // showing an empty preview.
             _badTexture = texture == null;
            base.SetImage(texture);
            if (_image != null)
            {
                // Impression polling starts only after a real texture is shown, only once per
                // texture, and only inside a scroll view.
                if (_image.texture != null && _impressionCoroutine == null && !_countedImpressed && ImageListRectTransform != null)
                {
                    _impressionCoroutine = _coroutineManager.StartCoroutine(ImpressionCoroutine());
                }
            }
        }

        /// <summary>
        /// Starts a preview load only when nothing is loading, the model has a full-quality
        /// screenshot and the RawImage is empty. With no bytes held, it tries the player's own
        /// screenshot at the shared preview quality, then the stock screenshot at that quality,
        /// then the full-quality one. If bytes are already held and no drag is in progress, it
        /// hands over to the base end-drag handler instead.
        /// </summary>
        protected override void LoadImage()
        {
            if(!_loadingTexture)
            {
                if (_imageItem.Value != null)
                {
                    if (_imageItem.Value.ContainsScreenshot(GameEnums.DevicePower.HIGHT))
                    {
                        if (_image.texture == null)
                        {
                            {
                                if (textureBytes == null || textureBytes.Length == 0)
                                {
                                    // Set before the request so a repeat call during loading
                                    // returns early; the byte callback clears it.
                                    _loadingTexture = true;

                                    bool loaded = false;

                                    // Reads the first tile's preview quality, not this tile's
                                    // serialized one, so all tiles load at the same level.
                                    loaded = LoadUserScreenshot(_instance._previewQuality);
                                    if (!loaded)
                                    {
                                        if (!string.IsNullOrEmpty(_imageItem.Value.GetScreenshot(_instance._previewQuality)))
                                        {
                                            LoadImage(_imageItem.Value.GetScreenshot(_instance._previewQuality), _instance._previewQuality);
                                            loaded = true;
                                        }
                                    }

                                    if(!loaded)
                                    {
                                        LoadFullImage();
                                    }
                                }
                                else if(!_draging)
                                {
                                    OnUIImageListEndDrag(_listType);
                                }
                            }
                        }
                    }
                }
            }
        
            if(!_caching)
            {
                if (_imageItem.Value != null)
                {
                    _caching = true;
                    _fileManager.CacheImageAsset(_imageItem.Value.Asset);
                }
            }
        }

        /// <summary>
        /// Byte callback from the file manager. Results for another id are dropped, because the
        /// tile may have been given a different item while the file was loading.
        /// </summary>
        private void LoadImage(string id, byte[] data, bool user)
        {
            if (id == GetItemId)
            {
                _loadingTexture = false;
                _userScreenshot = user;
                textureBytes = data;
            }
        }

        /// <summary>
        /// Searches the player's own screenshots, only for images already worked on, from the given
        /// level down to MEDIUM, and loads the first file that exists. Starting at HIGHT, it tries
        /// HIGHT first and stops after MEDIUM. It returns false when nothing is found, so the
        /// caller falls back to stock screenshots.
        /// </summary>
        private bool LoadUserScreenshot(GameEnums.DevicePower level)
        {
            {
                if (_runtimeGameConfig.IsImageWorkedOn(_imageItem.Key))
                {
                    for (byte i = (byte)level; i >= (byte)GameEnums.DevicePower.MEDIUM; i--)
                    {
                        if (_fileManager.CheckUserScreenshot(_imageItem.Value.GetScreenshot((GameEnums.DevicePower)i)))
                        {
                            LoadImage(_imageItem.Value.GetScreenshot((GameEnums.DevicePower)i), (GameEnums.DevicePower)i);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the requested level first so the decode resolution and texture id match the file
        /// being loaded.
        /// </summary>
        private void LoadImage(string image, GameEnums.DevicePower power)
        {
            _loadPreviewQuality = power;
            _fileManager.LoadScreenshotFile(_imageItem.Key, image, false, LoadImage, SetImage);
        }

        /// <summary>
        /// Last fallback when no preview-quality file exists: requests the full-quality screenshot.
        /// </summary>
        private void LoadFullImage()
        {
            _loadPreviewQuality = GameEnums.DevicePower.HIGHT;
            _fileManager.LoadScreenshotFile(_imageItem.Key, _imageItem.Value.GetScreenshot(GameEnums.DevicePower.HIGHT), false, LoadImage, SetImage);
        }

        private void LoadMediumImage()
        {
            _loadPreviewQuality = GameEnums.DevicePower.MEDIUM;
            _fileManager.LoadScreenshotFile(_imageItem.Key, _imageItem.Value.GetScreenshot(GameEnums.DevicePower.MEDIUM), false, LoadImage, SetImage);
        }

        private void LoadMiniImage()
        {
            _loadPreviewQuality = GameEnums.DevicePower.LOW;
            _fileManager.LoadScreenshotFile(_imageItem.Key, _imageItem.Value.GetScreenshot(GameEnums.DevicePower.LOW), false, LoadImage, SetImage);
        }

        private void OnClick()
        {
            if(!_active)
            {
                return;
            }

            SelectImage(false);
        }

        /// <summary>
        /// Stops a second tap from starting another selection while one is in progress. The flag is
        /// cleared on zoom-out, when the viewer loads, or when a premium banner takes over.
        /// </summary>
        public void SelectImage(bool forceDisableAds)
        {
            if (!_selected)
            {
                _selected = true;
                _coroutineManager.StartCoroutine(SelectImageCoroutine(forceDisableAds));
            }
        }

        /// <summary>
        /// When the preview is below full quality, it first requests the full-quality screenshot,
        /// unless the image is worked on and the player has no full-quality screenshot of their
        /// own. It waits only one frame, not for the load, before choosing between opening a
        /// started image and starting a new one.
        /// </summary>
        private IEnumerator SelectImageCoroutine(bool forceDisableAds)
        {
            if (_loadPreviewQuality != GameEnums.DevicePower.HIGHT)
            {
                if (!_runtimeGameConfig.IsImageWorkedOn(_imageItem.Key) || _fileManager.CheckUserScreenshot(_imageItem.Value.GetScreenshot(GameEnums.DevicePower.HIGHT)))
                {
                    _fileManager.LoadScreenshotFile(_imageItem.Key, _imageItem.Value.GetScreenshot(GameEnums.DevicePower.HIGHT), true, (string key, byte[] result, bool user) =>
                    {
                        // Late bytes are applied only if the tile is still selected and still
                        // shows the same item; the old texture is force-unloaded before the new
                        // bytes replace it.
                        if (_selected)
                        {
                            if (key == GetItemId)
                            {
                                UnloadTexture(true);
                                _loadPreviewQuality = GameEnums.DevicePower.HIGHT;
                                _loadingTexture = false;
                                _userScreenshot = user;
                                textureBytes = result;
                            }
                        }
                    }, (texture) =>
                    {
                        // A decoded texture replaces the preview directly, without the selection
                        // and id checks the byte path makes.
                        UnloadTexture(true);
                        _loadPreviewQuality = GameEnums.DevicePower.HIGHT;
                        SetImage(texture);
                    });

                    yield return null;
                }
            }

            // Writes the list type and daily date into static config fields before any scene load,
            // so they reflect this tile.
            RuntimeGameConfig.CategoryItemKey = _listType;
            RuntimeGameConfig.DailyDate = _imageItem.Value.DailyDate;
            if (_runtimeGameConfig.IsImageWorkedOn(_imageItem.Key))
            {
                OpenStartedImage(forceDisableAds);
            }
            else
            {
                StartColoringImage(forceDisableAds);
            }
        }

        /// <summary>
        /// A completed image opens in place, with a zoom and the selection signal, when its own
        /// screenshot is present and the texture decoded. If the texture was bad or the file for
        /// the loaded quality is missing, the viewer opens without ads in GenerateScreen mode. An
        /// unfinished image continues coloring through OnContinueColoringImage, which relies on
        /// _selected still being set.
        /// </summary>
        protected virtual void OpenStartedImage(bool forceDisableAds)
        {
            if (_runtimeGameConfig.IsImageCompleted(_imageItem.Key))
            {
                if (_badTexture || !_fileManager.CheckUserScreenshot(_imageItem.Value.GetScreenshot(_loadPreviewQuality)))
                {
                    RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.GenerateScreen;
                    LoadViewer(false);
                }
                else
                {
                    AudioManager.PlayOneShot(GameEnums.Sounds.OpenImage);
                    RuntimeGameConfig.ImageItemKey = _imageItem.Key;
                    // Tells every subscribed tile, including this one, which tile was selected:
                    // the others zoom out and this one plays its preview tweeners.
                    _signalBus.Fire(new OnUIImageItemSelectSignal(this, GetTexture, _runtimeGameConfig.IsImageCompleted(_imageItem.Key)));
                    _imageScaleTweener.Play(true, _coroutineManager);
                    // Premium badges are hidden while zoomed in and restored in OnZoomOut.
                    if (Premium && !_iapManager.HasSubscription())
                    {
                        SetPremium(false);
                    }
                }
            }
            else
            {
                OnContinueColoringImage(true, forceDisableAds);
            }
        }

        protected virtual void StartColoringImage(bool forceDisableAds)
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
            CheckImageForStartColoringImage(forceDisableAds);
        }

        /// <summary>
        /// Free images, subscribers and forced calls go straight to the viewer. Otherwise the
        /// selection is released so the tile stays tappable, and the special banner is tried before
        /// the paid banner.
        /// </summary>
        protected virtual void CheckImageForStartColoringImage(bool forceDisableAds)
        {
            RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Coloring;

            if (!Premium || _iapManager.HasSubscription() || forceDisableAds)
            {
                LoadSceneForStartColoringImage(forceDisableAds);
            }
            else
            {
                _selected = false;
                if (!_iapManager.HasSubscription() && !CheckSpecialBannerForStartColoringImage())
                {
                    OpenPaidBannerForStartColoringImage();
                }
            }
        }

        /// <summary>
        /// Ads are shown only without a subscription and when not forced off. With a texture
        /// present, the RawImage, its size and its position are passed to the viewer, and
        /// _needUnload is cleared first.
        /// </summary>
        protected virtual void LoadSceneForStartColoringImage(bool forceDisableAds)
        {
            _selected = false;
            if (_image != null && _image.texture != null)
            {
                _needUnload = false;
                LoadViewer(!_iapManager.HasSubscription() && !forceDisableAds, _image, _image.rectTransform.rect.size, _image.transform.position);
            }
            else
            {
                LoadViewer(!_iapManager.HasSubscription() && !forceDisableAds);
            }
        }

        /// <summary>
        /// Offers the special banner only when no rewarded ad can be shown and the config enables
        /// it. A true return also stops the paid banner from opening, and a successful result opens
        /// the viewer without ads.
        /// </summary>
        protected virtual bool CheckSpecialBannerForStartColoringImage()
        {
            if (!_adsManager.CanRewardAd() && _gameConfig.ShowSpecialBanner)
            {
                _paidBanner.OpenSpecialBanner((result) =>
                {
                    if (result)
                    {
                        LoadViewer(false);
                    }
                }, GameEnums.BannerPlacements.premium_image);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Success opens the viewer without ads; closing the banner without success does nothing.
        /// </summary>
        protected virtual void OpenPaidBannerForStartColoringImage()
        {
            _premiumImageBanner.OpenBanner(_imageItem.Key, _imageItem.Value, true, () =>
            {
                LoadViewer(false);
            }, () =>
            {

            });
        }

        protected virtual void LoadViewer(bool ads)
        {
            _sceneLoader.LoadViewer(_imageItem.Key, ads, _listType);
        }

        protected virtual void LoadViewer(bool ads, RawImage image, Vector2 sizeDelta, Vector2 position)
        {
            _sceneLoader.LoadViewer(_imageItem.Key, ads, image, sizeDelta, position, _listType);
        }

        protected virtual Texture GetTexture()
        {
            return _image.texture;
        }

        /// <summary>
        /// The id follows _loadPreviewQuality, so it changes when SelectImageCoroutine upgrades the
        /// preview to full quality.
        /// </summary>
        protected override string GetTextureId()
        {
            return _imageItem.Value.GetScreenshot(_loadPreviewQuality);
        }

        protected override void StopLoadingTween()
        {
            base.StopLoadingTween();
        }

        protected virtual void OnUIImageItemSelect(OnUIImageItemSelectSignal signal)
        {
           OnUIImageItemSelect(signal.ImageItem, signal.Finished);
        }

        /// <summary>
        /// Setting _otherItemSelected here also holds back Start's enable signal until
        /// OnSharingZoomoutFinished or this tile's own selection clears it.
        /// </summary>
        protected virtual void OnUIImageItemSelect(UIImageItem item, bool completed)
        {
            if (item != this)
            {
                _otherItemSelected = true;
                OnZoomOut();
            }
            else
            {
                foreach (var tween in _previewTweeners)
                {
                    tween.Play(true, _coroutineManager);
                }

                _otherItemSelected = false;
            }
        }

        /// <summary>
        /// Resetting the impression flag and stopping a pending confirmation lets the next loaded
        /// texture count a fresh impression.
        /// </summary>
        protected override void UnloadTexture(bool force = false)
        {
            base.UnloadTexture(force);

            _countedImpressed = false;
            if (_countedImpressedCoroutine != null && _coroutineManager != null)
            {
                _coroutineManager.StopCoroutine(_countedImpressedCoroutine);
                _countedImpressedCoroutine = null;
            }
        }

        protected virtual void OnSharingZoomout()
        {
            OnZoomOut();
        }

        protected virtual void OnSharingZoomoutFinished()
        {
            _otherItemSelected = false;
        }

        /// <summary>
        /// Only a selected tile reverses its tweens. It also restores the premium badges hidden
        /// when it was opened and releases the selection.
        /// </summary>
        protected virtual void OnZoomOut()
        {
            if (_selected)
            {
                if (Premium && !_iapManager.HasSubscription())
                {
                    SetPremium(true);
                }

                foreach (var tween in _previewTweeners)
                {
                    tween.Play(false, _coroutineManager);
                }

                _imageScaleTweener.Play(false, _coroutineManager);
                _selected = false;
            }
        }

        protected virtual void OnContinueColoringImage(ContinueColoringImageSignal signal)
        {
            OnContinueColoringImage(signal.Continue, false);
        }

        /// <summary>
        /// Acts only while this tile is selected. Ads show only when not forced off, the image is
        /// not premium and there is no subscription, so a premium image continued without a
        /// subscription opens without ads.
        /// </summary>
        protected virtual void OnContinueColoringImage(bool isContinue, bool forceDisableAds = false)
        {
            if (_selected)
            {
                RuntimeGameConfig.ImageColoringMode = isContinue ? GameEnums.ImageColoringMode.Continue : GameEnums.ImageColoringMode.Restart;
                if (_image.texture != null)
                {
                    _needUnload = false;
                    LoadViewer(!forceDisableAds && !Premium && !_iapManager.HasSubscription(), _image, _image.rectTransform.rect.size, _image.transform.position);
                }
                else
                {
                    LoadViewer(!forceDisableAds && !Premium && !_iapManager.HasSubscription());
                }
                _selected = false;
            }
        }

        protected virtual void OnProgressImageUpdate(ProgressImageUpdateSignal signal)
        {
            OnProgressImageUpdate(signal.ImageId);
        }

        /// <summary>
        /// When the updated id matches this tile's key and the tile is enabled, the badges and item
        /// state are refreshed through SetItem. Empty ids are ignored.
        /// </summary>
        protected virtual void OnProgressImageUpdate(string imageId)
        {
            if(!string.IsNullOrEmpty(imageId))
            {
                if(_imageItem.Key.Equals(imageId) && _enabled)
                {
                    if(!_userScreenshot)
                    {
                        SetItem(_listType, _imageItem);
                    }
                    else
                    {
                        SetItem(_listType, _imageItem);
                    }
                }
            }
        }

        protected virtual void OnScreenshotImageUpdate(ScreenshotImageUpdateSignal signal)
        {
            OnScreenshotImageUpdate(signal.ImageId);
        }

        /// <summary>
        /// Force-unloads before reloading, because LoadImage starts a load only when the RawImage
        /// is empty.
        /// </summary>
        protected virtual void OnScreenshotImageUpdate(string imageId)
        {
            if(!string.IsNullOrEmpty(imageId))
            {
                if(_imageItem.Key.Equals(imageId) && _enabled)
                {
                    UnloadTexture(true);
                    LoadImage();
                }
            }
        }

        /// <summary>
        /// Null entries in the badge array are skipped.
        /// </summary>
        protected virtual void SetPremium(bool premium)
        {
            foreach (var image in _premiumImages)
            {
                if (image != null)
                {
                    image.enabled = premium;
                }
            }
        }

        /// <summary>
        /// Buying a subscription hides this tile's premium badges; it does not reload or reopen
        /// anything.
        /// </summary>
        protected virtual void OnBuySubscription()
        {
            SetPremium(false);
        }

        /// <summary>
        /// Stops viewport polling on disable. A five-second confirmation already running is not
        /// stopped here; UnloadTexture stops it.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (_impressionCoroutine != null && _coroutineManager != null)
            {
                _coroutineManager.StopCoroutine(_impressionCoroutine);
                _impressionCoroutine = null;
            }
        }
    }
}
