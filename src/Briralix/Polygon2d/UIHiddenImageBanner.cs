/*
 * Shows a banner for a newly unlocked image, once per unlock, and lets the player start coloring
 * it. The pending image id is read from a static field on RuntimeGameConfig at start and on each
 * CheckUnlockedImageSignal, and is cleared when read. The screenshot loads in stages through
 * FileManager: first the file bytes, then a texture built with the configured format and
 * resolution, then the raw image. The texture is tracked by key and unloaded when the banner
 * closes or is destroyed.
 */
namespace Briralix.Polygon2d
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class UIHiddenImageBanner : UIScrollSnapBanner
    {
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private Text _hiddenImageText;
        [SerializeField] private Text _premiumImageText;
        [SerializeField] private Button _coloredButton;
        [SerializeField] private bool _hideBanner = false;
        [SerializeField] private IUITweener _backgroundTweener;

        [Inject] private readonly AdsManager _adsManager;
        [Inject] private readonly UIBlackoutImage _blur;
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly FileManager _fileManager;
        [Inject] private readonly SignalBus _signalBus;
        [Inject] private readonly SceneLoader _sceneLoader;

        private string _imageId;
        private string _imageKey;
        /// <summary>
        /// True while a screenshot texture loaded under _imageKey is still held and must be
        /// unloaded.
        /// </summary>
        private bool _loadTexture;

        protected override void Awake()
        {
            base.Awake();
            _coloredButton.onClick.AddListener(OnColoredImageClick);
            OnOpen += OnOpenBanner;
            OnClose += OnCloseBanner;
        }

        public override void Initialize()
        {
            base.Initialize();
            _signalBus.Subscribe<CheckUnlockedImageSignal>(CheckUnlockHiddenImage);
        }

        protected override IEnumerator Start()
        {
            // The unlock check runs here after the base start routine and one more frame, and
            // again on each CheckUnlockedImageSignal subscribed in Initialize.
            yield return base.Start();
            yield return null;
            CheckUnlockHiddenImage();
        }

        public virtual void CheckUnlockHiddenImage()
        {
            if (!string.IsNullOrEmpty(RuntimeGameConfig.LastUnlockImage))
            {
                _imageId = RuntimeGameConfig.LastUnlockImage;
                // Clearing the static id makes each unlock show at most once, even if the image is
                // then skipped below.
                RuntimeGameConfig.LastUnlockImage = null;
                // Only images known to the config that the player has not yet worked on get the
                // banner.
                if (_runtimeGameConfig.IsImageContains(_imageId) && !_runtimeGameConfig.IsImageWorkedOn(_imageId))
                {
                    var item = _runtimeGameConfig.Images.GetImage(_imageId);
                    if (item != null)
                    {
                        // The high-power screenshot name also serves as the texture key used later
                        // to unload it.
                        _imageKey = item.GetScreenshot(GameEnums.DevicePower.HIGHT);
                        _loadTexture = true;
                        // Premium images show the premium caption and others show the hidden-image
                        // caption, so exactly one caption is enabled.
                        if (_runtimeGameConfig.IsPremium(item))
                        {
                            _premiumImageText.enabled = true;
                            _hiddenImageText.enabled = false;
                        }
                        else
                        {
                            _premiumImageText.enabled = false;
                            _hiddenImageText.enabled = true;
                        }
                        LoadScreenshot(_imageId, item);
                        OpenBanner();
                    }
                }
            }
        }

        private void LoadScreenshot(string imageKey, ImageModel imageItem)
        {
            _fileManager.LoadScreenshotFile(_imageKey,
                                            imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT),
                                            false,
                                            SetImage, SetImage);
        }

        /// <summary>
        /// Handles both outcomes of LoadScreenshotFile. User screenshots and bundled ones use
        /// different texture formats and resolutions from GameConfig.
        /// </summary>
        protected virtual void SetImage(string id, byte[] bytes, bool userScreenshot)
        {
            if (userScreenshot)
            {
                SetImage(ref bytes, _gameConfig.GetScreenshotsImageFormat(true), _gameConfig.UserScreenshotsResolution);
            }
            else
            {
                SetImage(ref bytes, _gameConfig.GetScreenshotsImageFormat(false), _gameConfig.ScreenshotsResolution);
            }
        }

        protected virtual void SetImage(ref byte[] bytes, TextureFormat format, Vector2Int size)
        {
            _fileManager.LoadTextureFromBytes(_imageKey, ref bytes, format, size, SetImage);
        }

        /// <summary>
        /// Final stage of the load. Setting the color to white makes the texture visible again
        /// after a close set the image to clear.
        /// </summary>
        protected virtual void SetImage(Texture2D texture)
        {
            _rawImage.texture = texture;
            _rawImage.color = Color.white;
        }

        private void OnColoredImageClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
            // Opens the viewer in restart mode under the "unlocked" category, then closes the
            // banner.
            RuntimeGameConfig.CategoryItemKey = "unlocked";
            RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Restart;
            _sceneLoader.LoadViewer(_imageId, false, "unlocked");
            CloseBanner();
        }

        private void OnOpenBanner()
        {
            _blur.ActivateOnlyRaw();
            _backgroundTweener.Play(true, _coroutineManager);
        }

        private void OnCloseBanner()
        {
            // Unloads only a texture this banner loaded, and only once, because the flag is
            // cleared first.
            if (_loadTexture && !string.IsNullOrEmpty(_imageKey))
            {
                _loadTexture = false;
                _fileManager.UnloadImageTexture(_imageKey);
            }
            _rawImage.color = Color.clear;
            _blur.DeactivateOnlyRaw();
            _backgroundTweener.Play(false, _coroutineManager);
        }

        protected override void OnBuySubscription()
        {
        }

        protected override void SetSubscription(bool status)
        {
        }

        private void OnDestroy()
        {
            if (_loadTexture && !string.IsNullOrEmpty(_imageKey))
            {
                _loadTexture = false;
                _fileManager.UnloadImageTexture(_imageKey);
            }
        }
    }
}
