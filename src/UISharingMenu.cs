/*
 * Runs the share panel shown over a coloring image. An open signal sets a Status, and the Status
 * together with the screen shape decides which buttons are visible. Clicks lead into the continue,
 * restart, next-image, gallery and sharing flows. The shared image is either supplied by the
 * caller or captured from the screenshot camera on first use, and it gets a watermark unless the
 * user has a subscription. In the viewer scene a replay of the coloring is recorded after the
 * zoom-in, and that file then replaces the image in every share action. Most exits stop any
 * running recording through CancelVideoRecord before closing, saving or loading a scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
using Object = UnityEngine.Object;
using Briralix;
using Briralix.Localization;
using Briralix.Polygon2d;

/// <summary>
/// Zenject calls Initialize after injection to subscribe to signals, while Awake wires the
/// serialized buttons. The panel counts as open while _scrollSnap is on page 0 and closed on page
/// 1.
/// </summary>
public class UISharingMenu : MonoBehaviour, IInitializable
{
    /// <summary>
    /// Values are cast directly from the status carried by the open signals, so they must match
    /// what senders put there. PremiumImage has no case in SetStatus or SetTitleText, so opening
    /// with it leaves the buttons and the title as they were.
    /// </summary>
    public enum Status: byte
    {
            AlreadyStarted = 1,
            FinishColoring = 2,
            CompleteImage = 3,
            ShareImage = 4,
            PremiumImage = 5,
    }
    /// <summary>
    /// Page 0 shows the panel and page 1 hides it. HasClose and OnClose both depend on that
    /// mapping.
    /// </summary>
    [SerializeField]
    private ScrollSnapBase _scrollSnap;
    [SerializeField]
    private MaskableGraphic _backgroundImage;
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Button _continueButton;
    /// <summary>
    /// _continue34Button, _next34Button and _restartMiniButton are the variants that SetStatus
    /// shows instead of the regular buttons when DisplayInfo.Check34Screen returns true.
    /// </summary>
    [SerializeField]
    private Button _continue34Button;
    [SerializeField]
    private Button _restartButton;
    [SerializeField]
    private Button _restartMiniButton;
    [SerializeField]
    private Button _goToGalleryButton;
    [SerializeField]
    private Button _closeTutorialButton;
    [SerializeField]
    private Button _nextButton;
    [SerializeField]
    private Button _next34Button;
    [SerializeField]
    private Button _nextMiniButton;
    [SerializeField]
    private RectTransform _gridRect;
    [SerializeField]
    private RectTransform _gridContent;
    /// <summary>
    /// Enabled while a banner opened from this panel is pending, and disabled again in that
    /// banner's callbacks.
    /// </summary>
    [SerializeField]
    private MaskableGraphic _blockImage;
    /// <summary>
    /// Page 0 shows the restart confirmation and page 1 hides it. Its parent object is shown only
    /// in the layouts that use the mini restart button.
    /// </summary>
    [SerializeField]
    private ScrollSnapBase _restartConfirmScrollSnap;
    [SerializeField]
    private Button _restartConfirmYesButton;
    [SerializeField]
    private Button _restartConfirmNoButton;
    [Header("Image panel")]
    [SerializeField]
    private Button _closeButton;
    [SerializeField]
    private GameObject _premiumImage;
    /// <summary>
    /// Faded in by OnPreviewZoomingFinish and stopped at once in OnClose.
    /// </summary>
    [SerializeField]
    private UICanvasAlphaTween[] _canvasTweeners;
    [SerializeField]
    private UIWatermarkElement _watermark;
    [Header("SharingButtons")]
    [SerializeField]
    private UISharingButton _fbShareButton;
    [SerializeField]
    private UISharingButton _nativeShareButton;
    [SerializeField]
    private UISharingButton _saveImageButton;
    [SerializeField]
    private UISharingButton _videoShareButton;
    [SerializeField]
    private UISharingButton _instagramShareButton;
    [SerializeField]
    private UIRectTransformTweenRotate _videoSharingRotateTweener;
    [SerializeField]
    private UIRectTransformTweenScale _videoSharingScaleTweener;
    [SerializeField]
    private Button _sharingTextWithTagButton;
    /// <summary>
    /// Page 0 is shown after saving to the gallery and page 2 after copying the hashtag. Both
    /// coroutines return it to page 1 afterwards.
    /// </summary>
    [SerializeField]
    private ScrollSnapBase _hashtagCopyScrollSnap;
    [Header("Premium tweeners")]
    [SerializeField]
    private List<UIImageColorTween> _premiumColorTweeners;
    [Inject]
    private readonly GameConfig _gameConfig;
    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private readonly CoroutineManager _coroutineManager;
    [Inject]
    private readonly FileManager _fileManager;
    /// <summary>
    /// These optional bindings are dereferenced only on paths that need gameScene. Screen capture
    /// follows Open(Status), which is subscribed only in the viewer, and recording is gated by
    /// canRecordVideo.
    /// </summary>
    [InjectOptional]
    private readonly ViewerCameraManager _pithZoom;
    [InjectOptional]
    private readonly ScreenshotCamera _screenshotCamera;
    [InjectOptional]
    private readonly ScreenCaptureManager _screenCaptureManager;
    /// <summary>
    /// Whether _tutorialManager was injected decides, in OnCloseClick, OnContinueClick and the
    /// restart paths, whether the panel closes itself with Close(true). The static
    /// TutorialManager.Activate is a separate check.
    /// </summary>
    [InjectOptional]
    private readonly TutorialManager _tutorialManager;
    [Inject]
    private readonly IAPManager _iapManager;
    [Inject]
    private readonly LocalizationManager _localizationManager;
    [Inject]
    private readonly UIBlackoutImage _blur;
    [Inject]
    private readonly UIPaidBannerManager _paidBanner;
    [Inject]
    private readonly AdsManager _adsManager;
    [Inject]
    private readonly BackButtonManager _backButtonManager;
    [Inject]
    private readonly SceneLoader _sceneLoader;
    [Inject]
    private readonly NativePopupManager _nativePopupManager;
    [Inject]
    private readonly UIPremiumImageBanner _premiumImageBanner;
    [InjectOptional]
    private readonly VideoRecorder _videoRecorder;
    [Inject]
    private readonly SignalBus _signalBus;
    /// <summary>
    /// Identity keys for BackButtonManager. _backObject tags the panel's close action and
    /// _backConfirmObject tags the restart-confirm page's action, so each can be removed on its
    /// own.
    /// </summary>
    private readonly object _backObject = new object();
    protected readonly object _backConfirmObject = new object();
    /// <summary>
    /// Set when the panel opens and cleared on close and before actions that leave the panel.
    /// OnPreviewZoomingFinish animates only while it is still set.
    /// </summary>
    private bool _hasClose;
    private Texture2D _texture;
    private Status _currentStatus;
    /// <summary>
    /// True means _texture was captured here and is owned by this component: it is recreated,
    /// watermarked in place and destroyed in OnDestroy. False means the texture came from outside,
    /// and GetPngBytes strips the watermark again after encoding.
    /// </summary>
    private bool _overwrite;
    /// <summary>
    /// Filled by CheckNextImage during SetStatus. It stays empty when there is no next image, and
    /// the next buttons are then hidden.
    /// </summary>
    private string _nextImageId;
    /// <summary>
    /// Records whether AddWatermark has stamped the current _texture. This lets GetPngTexture avoid
    /// stamping an owned texture twice and remove the stamp after a purchase.
    /// </summary>
    private bool _addedWatermark;
    private bool gameScene;
    /// <summary>
    /// Set when the opening zoom finishes and cleared after the zoom-out. OnSelectionChangeEndEvent
    /// starts recording only while it is set.
    /// </summary>
    private bool _zoominComplete;
    /// <summary>
    /// Path of the finished recording, reset to empty on each open. A non-empty path makes
    /// canShareVideo true, so every share action then uses the video.
    /// </summary>
    private string _videoFilePath;
    private bool _currentVideoRecord;

    /// <summary>
    /// Lazily captures the screen on the first read after Open(Status) has set _overwrite; supplied
    /// textures are returned unchanged. Reading it can therefore change the camera zoom and
    /// allocate a new texture.
    /// </summary>
    private Texture2D texture
    {
        get
        {
            if (_texture == null && _overwrite)
            {
                CreateScreenCapture();
            }

            return _texture;
        }
    }

    /// <summary>
    /// Video is recorded only in the viewer scene, only after finishing coloring, only outside the
    /// tutorial and only on devices above LOW power. canShareVideo also requires a recorded file
    /// path.
    /// </summary>
    private bool canRecordVideo => gameScene && _currentStatus == Status.FinishColoring && !TutorialManager.Activate && _gameConfig.GetDevicePower > GameEnums.DevicePower.LOW;
    private bool canShareVideo => canRecordVideo && !string.IsNullOrEmpty(_videoFilePath);
    /// <summary>
    /// Setting it hides the four image share buttons while recording and shows them again
    /// afterwards. CheckPremium then refreshes the watermark visibility.
    /// </summary>
    private bool currentVideoRecord
    {
        get => _currentVideoRecord;
        set
        {
            _currentVideoRecord = value;
            if (value)
            {
                _fbShareButton.Hide();
                _saveImageButton.Hide();
                _nativeShareButton.Hide();
                _instagramShareButton.Hide();
            }
            else
            {
                _fbShareButton.Show();
                _saveImageButton.Show();
                _nativeShareButton.Show();
                _instagramShareButton.Show();
            }

            CheckPremium();
        }
    }

    /// <summary>
    /// Page 0 of _scrollSnap is the open panel, so Close does nothing unless the panel is showing.
    /// </summary>
    public bool HasClose => _scrollSnap.CurrentPage == 0;

    /// <summary>
    /// The viewer scene opens the panel from ShowSharingMenuSignal and stops recording when the
    /// replay ends. Other scenes open with a supplied image and can accept a late texture through
    /// OnUIImageLoadImageSignal. The zoom signals are used in both.
    /// </summary>
    public void Initialize()
    {
        gameScene = _sceneLoader.IsViewer;
        _signalBus.Subscribe<OnSharingZoominFinishedSignal>(OnPreviewZoomingFinish);
        _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnPreviewZoomoutFinish);
        if (gameScene)
        {
            _signalBus.Subscribe<ShowSharingMenuSignal>(Open);
            _signalBus.Subscribe<ColoringReplayFinishSignal>(OnColoringReplayFinish);
        }
        else
        {
            _signalBus.Subscribe<ShowSharingMenuWithImageSignal>(Open);
            _signalBus.Subscribe<OnUIImageLoadImageSignal>(OnUIImageLoadImage);
        }
    }

    private void Awake()
    {
        // The close button hands off to the back manager, so it follows the same path as the back
        // key: OnCloseClick, registered in OpenCoroutine.
        _closeButton.onClick.AddListener(delegate
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
            _backButtonManager.OnClick(_backObject);
        });
        _continueButton.onClick.AddListener(OnContinueClick);
        _continue34Button.onClick.AddListener(OnContinueClick);
        _restartButton.onClick.AddListener(OnRestartClick);
        _restartMiniButton.onClick.AddListener(OnRestartAdvClick);
        _goToGalleryButton.onClick.AddListener(OnGoToGalleryClick);
        _closeTutorialButton.onClick.AddListener(OnCloseTutorialClick);
        _nextButton.onClick.AddListener(OnNextImageClick);
        _nextMiniButton.onClick.AddListener(OnNextImageClick);
        _next34Button.onClick.AddListener(OnNextImageClick);
        _fbShareButton.ButtonAddListener(OnFacebookSharingClick);
        // The share buttons start Active, because each click handler checks Active before doing
        // anything.
        _fbShareButton.Active = true;
        _nativeShareButton.ButtonAddListener(OnNativeSharingClick);
        _nativeShareButton.Active = true;
        _saveImageButton.ButtonAddListener(OnSaveImageClick);
        _saveImageButton.Active = true;
        _instagramShareButton.ButtonAddListener(OnInstagramShareButtonClick);
        _instagramShareButton.Active = true;
        _watermark.onClick += OnDeleteWatermarkClick;
        _restartConfirmYesButton.onClick.AddListener(OnRestartAdvConfirmClick);
        // The "no" button passes true so it also removes the back action that OnRestartAdvClick
        // registered.
        _restartConfirmNoButton.onClick.AddListener(delegate { OnRestartAdvNonConfirmClick(true); });
        if (gameScene)
        {
            _videoShareButton.gameObject.SetActive(false);
        }
        else
        {
            _videoShareButton.gameObject.SetActive(false);
        }

        // The hashtag button is optional in the scene. When present, it copies the remote-config
        // hashtag (empty if unset) and plays the copied-confirmation page.
        if (_sharingTextWithTagButton != null)
        {
            _sharingTextWithTagButton.onClick.AddListener(delegate
            {
                UniClipboard.SetText(_gameConfig.GetRemoteConfigValue<string>(GameEnums.RemoteConfigs.hashtag, string.Empty));
                ShowHashTagCopyPage();
            });
        }

        // Each time the main scroll snap settles on a page, a recording may start if the zoom-in
        // has already finished.
        _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);
    }

    private void Start()
    {
        if (_gridContent != null)
        {
            // Marks the grid content for a layout rebuild on the first frame.
            LayoutRebuilder.MarkLayoutForRebuild(_gridContent);
        }
    }

    private void OnUIImageLoadImage(OnUIImageLoadImageSignal signal)
    {
        OnUIImageLoadImage(signal.Texture);
    }

    /// <summary>
    /// Accepts only the first texture that arrives while none is set. It is stored with overwrite
    /// false, so this component neither destroys it nor keeps a watermark in it. The share buttons
    /// blocked by Open are then released.
    /// </summary>
    private void OnUIImageLoadImage(Texture texture)
    {
        if (_texture == null)
        {
            SetTexture(texture, false);
            ActivateAllSharingButtons();
        }
    }

    private void Open(ShowSharingMenuSignal signal)
    {
        Open((Status)signal.Status);
    }

    /// <summary>
    /// Sets _overwrite before any share, so the texture getter captures the colored scene on
    /// demand. In the viewer, an already-started image keeps the share buttons in the loading
    /// state.
    /// </summary>
    private void Open(Status status)
    {
        AnalyticsManager.LogSharingOpened(RuntimeGameConfig.ImageItemKey);
        _hasClose = true;
        _signalBus.Fire<OnSharingZoominSignal>();
        _overwrite = true;
        CheckPremium();
        SetStatus(status);
        _coroutineManager.StartCoroutine(OpenCoroutine());
        if (gameScene && status == Status.AlreadyStarted)
        {
            BlockAllSharingButtons();
        }
    }

    /// <summary>
    /// signal.Texture is a factory. If it returns null or a non-Texture2D, Open receives null and
    /// the buttons stay blocked until OnUIImageLoadImage supplies a texture.
    /// </summary>
    private void Open(ShowSharingMenuWithImageSignal signal)
    {
        Open((Status)signal.Status, signal.Texture?.Invoke() as Texture2D);
    }

    private void Open(Status status, Texture2D texture)
    {
        AnalyticsManager.LogImageOpened(RuntimeGameConfig.ImageItemKey, RuntimeGameConfig.CategoryItemKey);
        _hasClose = true;
        _signalBus.Fire<OnSharingZoominSignal>();
        if (texture != null)
        {
            SetTexture(texture, false);
        }

        SetStatus(status);
        _coroutineManager.StartCoroutine(OpenCoroutine());
        if (texture == null)
        {
            BlockAllSharingButtons();
        }
    }

    /// <summary>
    /// Runs on CoroutineManager and waits a frame between steps, so the layout set by SetStatus
    /// settles before the premium badge is set and before page 0 is shown. It registers
    /// OnCloseClick as the back action under _backObject and hides the ad banner.
    /// </summary>
    private IEnumerator OpenCoroutine()
    {
        SetObjectStatus(_hashtagCopyScrollSnap.transform.parent, true);
        _backgroundImage.enabled = true;
        _videoFilePath = string.Empty;
        yield return null;
        // Unknown image keys fall back to SetPremiumImage's default of false.
        if (_runtimeGameConfig.Images.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
        {
            SetPremiumImage(_runtimeGameConfig.IsPremium(_runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey)));
        }
        else
        {
            SetPremiumImage();
        }

        _backButtonManager.AddAction(OnCloseClick, _backObject);
        yield return null;
        _scrollSnap.ChangePage(0);
        _adsManager.HideBanner();
    }

    /// <summary>
    /// The watermark element is visible only without a subscription. This is called after opens,
    /// texture changes, recording changes and banner results.
    /// </summary>
    private void CheckPremium()
    {
        if (!_iapManager.HasSubscription())
        {
            _watermark.Show();
        }
        else
        {
            _watermark.Hide();
        }
    }

    private void SetTitleText()
    {
        // Leaves the title unchanged when no title text is assigned, and for PremiumImage.
        if (_titleText != null)
        {
            switch (_currentStatus)
            {
                case Status.AlreadyStarted:
                    _titleText.text = _localizationManager.GetValue(LocalizationKey.sharing_menu_title_already_started);
                    break;
                case Status.FinishColoring:
                    _titleText.text = _localizationManager.GetValue(LocalizationKey.sharing_menu_title_finish_coloring);
                    break;
                case Status.CompleteImage:
                    _titleText.text = _localizationManager.GetValue(LocalizationKey.sharing_menu_title_complete_image);
                    break;
                case Status.ShareImage:
                    _titleText.text = _localizationManager.GetValue(LocalizationKey.sharing_menu_title_share_image);
                    break;
            }
        }
    }

    private void SetStatus(Status status)
    {
        // Resets and recomputes _nextImageId first, because the FinishColoring and CompleteImage
        // layouts depend on whether a next image exists. For example, FinishColoring with a next
        // image shows _nextButton and close. Without one, it shows the gallery button and the
        // restart confirmation page.
        _nextImageId = string.Empty;
        _currentStatus = status;
        bool check = CheckNextImage();
        switch (status)
        {
            case Status.AlreadyStarted:
                SetObjectStatus(_nextButton, false);
                SetObjectStatus(_next34Button, false);
                SetObjectStatus(_nextMiniButton, false);
                SetObjectStatus(_goToGalleryButton, false);
                // Regular screens show the full restart and continue buttons. Check34Screen
                // layouts use the compact continue button plus the mini restart button with its
                // confirm page.
                if (!DisplayInfo.Check34Screen())
                {
                    SetObjectStatus(_restartConfirmScrollSnap.transform.parent, false);
                    SetObjectStatus(_restartButton, true);
                    SetObjectStatus(_continueButton, true);
                    SetObjectStatus(_continue34Button, false);
                    SetObjectStatus(_restartMiniButton, false);
                }
                else
                {
                    SetObjectStatus(_restartButton, false);
                    SetObjectStatus(_continueButton, false);
                    SetObjectStatus(_continue34Button, true);
                    SetObjectStatus(_restartMiniButton, true);
                    EnableRestartScrollSnap();
                }

                SetObjectStatus(_closeButton, true);
                break;
            case Status.FinishColoring:
                SetObjectStatus(_continueButton, false);
                SetObjectStatus(_restartButton, false);
                SetObjectStatus(_goToGalleryButton, !check);
                if (check)
                {
                    SetObjectStatus(_restartConfirmScrollSnap.transform.parent, false);
                    SetObjectStatus(_nextButton, true);
                }
                else
                {
                    SetObjectStatus(_continue34Button, false);
                    SetObjectStatus(_restartMiniButton, false);
                    SetObjectStatus(_next34Button, false);
                    SetObjectStatus(_nextMiniButton, false);
                    EnableRestartScrollSnap();
                }

                SetObjectStatus(_closeButton, true);
                break;
            case Status.CompleteImage:
                SetObjectStatus(_continueButton, false);
                SetObjectStatus(_continue34Button, false);
                SetObjectStatus(_goToGalleryButton, false);
                SetObjectStatus(_nextMiniButton, false);
                // On Check34Screen layouts, the mini restart button and confirm page appear only
                // together with _next34Button. Without a next image, the full restart button is
                // shown instead.
                if (!DisplayInfo.Check34Screen())
                {
                    SetObjectStatus(_restartConfirmScrollSnap.transform.parent, false);
                    SetObjectStatus(_restartButton, true);
                    SetObjectStatus(_nextButton, check);
                    SetObjectStatus(_next34Button, false);
                }
                else
                {
                    SetObjectStatus(_restartButton, !check);
                    SetObjectStatus(_nextButton, false);
                    SetObjectStatus(_next34Button, check);
                    SetObjectStatus(_restartMiniButton, check);
                    if (check)
                    {
                        EnableRestartScrollSnap();
                    }
                    else
                    {
                        SetObjectStatus(_restartConfirmScrollSnap.transform.parent, false);
                    }
                }

                SetObjectStatus(_closeButton, true);
                break;
            case Status.ShareImage:
                // Turns off restart, next and the confirm page, and shows continue and close.
                // Every other button keeps the state from the previous call.
                SetObjectStatus(_restartConfirmScrollSnap.transform.parent, false);
                SetObjectStatus(_restartButton, false);
                SetObjectStatus(_nextButton, false);
                SetObjectStatus(_continueButton, true);
                SetObjectStatus(_closeButton, true);
                break;
        }

        SetTitleText();
        // Buttons were just toggled, so the grid is marked for rebuild to reflow them.
        LayoutRebuilder.MarkLayoutForRebuild(_gridRect);
        // Facebook and Instagram are enabled based on whether the platform can share the media
        // this status will produce: video when recording is possible, otherwise an image.
        _fbShareButton.interactable = canRecordVideo ? NativeShare.CanFbShareVideo() : NativeShare.CanFbShareImage();
        _instagramShareButton.interactable = canRecordVideo ? NativeShare.CanInstagramShareVideo() : NativeShare.CanInstagramShareImage();
    }

    private void EnableRestartScrollSnap()
    {
        // The confirm page's layout is rebuilt one frame later, after its parent has been
        // activated.
        SetObjectStatus(_restartConfirmScrollSnap.transform.parent, true);
        _coroutineManager.StartCoroutine(RebuildRestartScrollSnap());
    }

    private IEnumerator RebuildRestartScrollSnap()
    {
        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(_restartConfirmScrollSnap.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Toggles the whole GameObject of the component, not just its enabled flag.
    /// </summary>
    private static void SetObjectStatus(Component button, bool status)
    {
        button.gameObject.SetActive(status);
    }

    private void OnSelectionChangeEndEvent(int page)
    {
        // OnVideoShareRecord ignores the call while a recording is already running, so repeated
        // page changes start at most one recording.
        if (canRecordVideo && _zoominComplete)
        {
            OnVideoShareRecord();
        }
    }

    /// <summary>
    /// Clears the loading state that BlockAllSharingButtons sets on the same four buttons. It runs
    /// once a texture or a recorded video is ready.
    /// </summary>
    private void ActivateAllSharingButtons()
    {
        _fbShareButton.StopLoading();
        _instagramShareButton.StopLoading();
        _nativeShareButton.StopLoading();
        _saveImageButton.StopLoading();
    }

    private void BlockAllSharingButtons()
    {
        _fbShareButton.PlayLoading();
        _instagramShareButton.PlayLoading();
        _nativeShareButton.PlayLoading();
        _saveImageButton.PlayLoading();
    }

    public void Close(bool removeAction = false)
    {
        // Stops any recording first and closes only after the recorder reports back. Passing
        // removeAction also unregisters the back action; callers other than OnCloseClick, the back
        // action itself, pass true.
        if (HasClose)
        {
            CancelVideoRecord(() => OnClose(removeAction));
        }
    }

    private void OnClose(bool removeAction)
    {
        // Resets the watermark flag and element, returns the panel to page 1, stops the fades
        // immediately, restores the ad banner and fires the zoom-out signal.
        _addedWatermark = false;
        _hasClose = false;
        for (int i = 0; i < _canvasTweeners.Length; i++)
        {
            _canvasTweeners[i].Stop(true);
        }

        _scrollSnap.ChangePage(1);
        _backgroundImage.enabled = false;
        _adsManager.ShowBanner();
        _signalBus.Fire<OnSharingZoomoutSignal>();
        _watermark.Clear();
        if (removeAction)
        {
            _backButtonManager.RemoveAction(_backObject);
        }
    }

    private void SetPremiumImage(bool premium = false)
    {
        // A subscription forces the badge off. The tweeners are touched only when the badge state
        // actually changes, and OnTween(1) or OnTween(0) snaps them to the end that matches the
        // new state.
        if (_iapManager.HasSubscription())
        {
            premium = false;
        }

        if (_premiumImage != null && premium != _premiumImage.activeSelf)
        {
            _premiumImage.SetActive(premium);
            for (int index = 0; index < _premiumColorTweeners.Count; index++)
            {
                _premiumColorTweeners[index].InitializeValues(false);
                _premiumColorTweeners[index].OnTween(premium ? 1 : 0);
            }
        }
    }

    private void OnPreviewZoomingFinish()
    {
        // Runs only if the panel is still open when the zoom-in ends.
        if (_hasClose)
        {
            // y is interpolated from the aspect ratio. A 1080x1920 screen gives t = 0.5625, so y =
            // 320 - 380 * 0.5625 ≈ 106. Mathf.Lerp clamps t, so screens wider than tall get -60.
            float y = Mathf.Lerp(320, -60, (float)Screen.width / Screen.height);
            if (TutorialManager.Activate || _iapManager.HasSubscription())
            {
                // In the tutorial or with a subscription, the watermark moves a further 40 down,
                // or 15 on Check34Screen layouts.
                y -= !DisplayInfo.Check34Screen() ? 40 : 15;
            }

            _watermark.SetPosition(new Vector2(0, y));
            foreach (UICanvasAlphaTween item in _canvasTweeners)
            {
                item.Play(true, _coroutineManager);
            }

            if (gameScene)
            {
                if (InternetManager.CheckInternetConnection() && !TutorialManager.Activate && gameScene && !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.disable_rateus))
                {
                    int rateCounter = UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.skip_rateus);
                    // The rate-prompt threshold grows by 10 for each prompt shown: 3 completed
                    // images at first, then 13, then 23. Showing the prompt increments the
                    // counter.
                    int progressCount = 3 + (rateCounter * 10);
                    if (_runtimeGameConfig.CompletedImages.Count >= progressCount)
                    {
                        UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.skip_rateus, rateCounter + 1, true);
                        _nativePopupManager.ShowRate();
                    }
                }

                // Starts recording as soon as the zoom-in completes. OnSelectionChangeEndEvent
                // covers page changes that settle after this point.
                if (_currentStatus == Status.FinishColoring && canRecordVideo)
                {
                    OnVideoShareRecord();
                }
            }

            _zoominComplete = true;
        }
    }

    private void OnPreviewZoomoutFinish()
    {
        _zoominComplete = false;
    }

    private void CreateScreenCapture()
    {
        // Destroys the previous texture before capturing a new one. The new texture is stored
        // through SetTexture with the default overwrite of true, so it counts as owned.
        if (_texture != null)
        {
            Destroy(_texture);
        }

        // The capture is taken at zoom 1, whatever the user's current zoom, and the viewer's
        // coefficient is restored right after.
        _signalBus.Fire(new CameraZoomSignal(1, true));
        _texture = _screenCaptureManager.OnScreenCaptureFromCamera(_gameConfig.UserScreenshotsResolution, TextureFormat.RGB24, _screenshotCamera.Camera);
        _signalBus.Fire(new CameraZoomSignal(_pithZoom.ZoomCoef, true));
        _texture.Apply();
        SetTexture(_texture);
    }

    private byte[] GetPngBytes()
    {
        // Encodes the watermarked texture to JPG bytes. For a supplied texture, the watermark is
        // removed again right after encoding, leaving the caller's texture as it was when
        // DeleteWatermark succeeds. Returns null when no texture exists yet.
        Texture2D pngTexture = GetPngTexture();
        if (pngTexture != null)
        {
            byte[] bytes = pngTexture.EncodeToJPG();
            if (!_overwrite && _watermark.DeleteWatermark(_texture))
            {
                _addedWatermark = false;
            }

            return bytes;
        }

        return null;
    }

    private Texture2D GetPngTexture()
    {
        // Users without a subscription get a watermark. A supplied texture is stamped on every
        // call and cleaned up by GetPngBytes; an owned texture is stamped only once. If an owned
        // texture was stamped and the user has since subscribed, the stamp is removed instead.
        if (texture != null)
        {
            if (!_overwrite || !_addedWatermark)
            {
                if (_gameConfig.Watermark != null && !_iapManager.HasSubscription())
                {
                    _addedWatermark = _watermark.AddWatermark(_texture, _gameConfig.Watermark);
                }
            }
            else if (_addedWatermark && _overwrite && _iapManager.HasSubscription())
            {
                if (_watermark.DeleteWatermark(_texture))
                {
                    _addedWatermark = false;
                }
            }
        }

        return _texture;
    }

    private void SetTexture(Texture texture, bool overwrite = true)
    {
        // Hard-casts, so a texture that is not a Texture2D throws InvalidCastException.
        SetTexture((Texture2D)texture, overwrite);
    }

    private void SetTexture(Texture2D texture, bool overwrite = true)
    {
        // Records only the texture and its ownership; no watermark is applied until GetPngTexture
        // runs.
        CheckPremium();
        _texture = texture;
        _overwrite = overwrite;
    }

    private void OnDeleteWatermarkClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        ShowPaidBanner();
    }

    private bool CheckNextImage()
    {
        // During the tutorial, premium images are skipped unless the user has a subscription.
        bool skipPremium = false, skipHard = false;
        if (TutorialManager.Activate)
        {
            skipPremium = !_iapManager.HasSubscription();
            skipHard = true;
        }

        string nextImage = GetNextImage(RuntimeGameConfig.ImageItemKey, skipPremium, skipHard);
        _nextImageId = nextImage;
        return !string.IsNullOrEmpty(nextImage);
    }

    /// <summary>
    /// Searches forward from imageKey for an image that exists in Images and is not in
    /// ProgressImagesGlobal. The starting category is the first one that contains imageKey and
    /// still has an unstarted known image. If there is none, the first category with an unstarted
    /// known image is used, and its first item becomes the start.
    /// </summary>
    private string GetNextImage(string imageKey, bool skipPremium, bool skipHard)
    {
        List<string> list = null;
        Dictionary<string, CategoryModel> categories = null;
        string category = string.Empty;
        KeyValuePair<string, CategoryModel> temp = _runtimeGameConfig.Categories.Categories.FirstOrDefault(c
            => c.Value.Items != null && c.Value.Items.Count > 0 &&
               c.Value.Items.Contains(imageKey) &&
               c.Value.Items.Any(i
                   => _runtimeGameConfig.Images.Images.ContainsKey(i)) &&
               (_runtimeGameConfig.ProgressImagesGlobal.Images == null || c.Value.Items.Any(i
                   => !_runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(i))));

        if (temp.Value != null)
        {
            categories = _runtimeGameConfig.Categories.Categories;
        }
        else
        {
            temp = _runtimeGameConfig.Categories.Categories.FirstOrDefault(c
                => c.Value.Items != null && c.Value.Items.Count > 0 &&
                   c.Value.Items.Any(i
                       => _runtimeGameConfig.Images.Images.ContainsKey(i)) &&
                   (_runtimeGameConfig.ProgressImagesGlobal.Images == null || c.Value.Items.Any(i
                       => !_runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(i))));

            if (temp.Value != null)
            {
                categories = _runtimeGameConfig.Categories.Categories;
                imageKey = temp.Value.Items.FirstOrDefault();
            }
        }

        if (temp.Value != null && temp.Value.Items != null)
        {
            // Items are ordered newest first by UpdateDate, so "next" means the next older image
            // in that order.
            list = temp.Value.Items.Where(i => _runtimeGameConfig.Images.GetImage(i) != null)
                .OrderByDescending(i => _runtimeGameConfig.Images.GetImage(i).UpdateDate).ToList();
            category = temp.Key;
        }

        if (list != null && categories != null)
        {
            // This cleanup edits the shared category dictionary in place. Empty categories are
            // removed before and after pruning unknown images, so every remaining category keeps
            // at least one known item.
            KeyValuePair<string, CategoryModel>[] emptyCategoryToRemove
                = categories.Where(i
                    => i.Value.Items == null || i.Value.Items.Count == 0).ToArray();
            foreach (KeyValuePair<string, CategoryModel> item in emptyCategoryToRemove)
            {
                categories.Remove(item.Key);
            }

            foreach (KeyValuePair<string, CategoryModel> item in categories)
            {
                foreach (string i in item.Value.Items.ToArray())
                {
                    if (_runtimeGameConfig.Images.GetImage(i) == null)
                    {
                        item.Value.Items.Remove(i);
                    }
                }
            }

            emptyCategoryToRemove = categories.Where(i
                => i.Value.Items == null || i.Value.Items.Count == 0).ToArray();
            foreach (KeyValuePair<string, CategoryModel> item in emptyCategoryToRemove)
            {
                categories.Remove(item.Key);
            }

            // categoryIndex is used as a position, together with categories.Count and ElementAt
            // below. A negative result ends the search with an empty string.
            int categoryIndex = categories.IndexOf(category);

            if (categoryIndex >= 0)
            {
                // premiumLoop records whether category 0 is already covered: if the search starts
                // there, running past the last category ends it; otherwise it wraps once to
                // category 0. lastLoop does the same for the current list: starting at index 0
                // means an overflow moves straight to the next category.
                bool premiumLoop = categoryIndex == 0;
                int index = list.IndexOf(imageKey);
                bool lastLoop = index == 0;
                // For example, with four items and imageKey at index 2, indices 3, 0, 1 and 2 are
                // tried in this category before moving on. A candidate is rejected if it is empty,
                // unknown, already in progress, or premium while skipPremium is set.
                while (true)
                {
                    // Without a progress collection, the stepping below is skipped entirely.
                    if (_runtimeGameConfig.ProgressImagesGlobal.Images != null)
                    {
                        string id = null;
                        ImageModel imageModel = null;
                        do
                        {
                            do
                            {
                                index++;
                                if (index >= list.Count)
                                {
                                    if (lastLoop)
                                    {
                                        categoryIndex++;
                                        if (categoryIndex >= categories.Count)
                                        {
                                            // Past the last category, the search stops if category
                                            // 0 was already covered; otherwise it wraps to
                                            // category 0 once.
                                            if (premiumLoop)
                                            {
                                                return string.Empty;
                                            }

                                            categoryIndex = 0;
                                            premiumLoop = true;
                                            index = 0;
                                            KeyValuePair<string, CategoryModel> temp2 = categories.ElementAt(categoryIndex);
                                            if (temp2.Value != null)
                                            {
                                                list = temp2.Value.Items.OrderByDescending(i
                                                    => _runtimeGameConfig.Images.GetImage(i).UpdateDate).ToList();
                                            }
                                            else
                                            {
                                                return string.Empty;
                                            }

                                            continue;
                                        }

                                        index = 0;
                                        KeyValuePair<string, CategoryModel> temp1 = categories.ElementAt(categoryIndex);
                                        if (temp1.Value != null)
                                        {
                                            list = temp1.Value.Items.OrderByDescending(i
                                                => _runtimeGameConfig.Images.GetImage(i).UpdateDate).ToList();
                                        }
                                        else
                                        {
                                            return string.Empty;
                                        }

                                        continue;
                                    }

                                    // The first overflow in the starting category wraps to its
                                    // top, so images newer than the current one are also tried.
                                    index = 0;
                                    lastLoop = true;
                                }

                                id = list[index];
                                imageModel = _runtimeGameConfig.Images.GetImage(id);
                            } while (index >= list.Count || string.IsNullOrEmpty(id) || imageModel == null
                                                              || _runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(
                                                                  id));
                        } while (skipPremium && _runtimeGameConfig.IsPremium(imageModel));
                    }

                    if (index < list.Count)
                    {
                        return list[index];
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        return string.Empty;
    }

    private void OnCloseClick()
    {
        // Handles the back button. For FinishColoring with an injected TutorialManager, it goes to
        // the gallery or the tutorial exit; for AlreadyStarted in that case, it continues
        // coloring. _hasClose is cleared before Close, so the zoom-in handler won't animate a
        // panel that is closing.
        switch (_currentStatus)
        {
            case Status.FinishColoring:
                if (_tutorialManager == null)
                {
                    _hasClose = false;
                    Close();
                }
                else
                {
                    if (!TutorialManager.Activate)
                    {
                        OnGoToGalleryClick();
                    }
                    else
                    {
                        OnCloseTutorialClick();
                    }
                }

                break;
            case Status.CompleteImage:
                _hasClose = false;
                Close();
                break;
            case Status.ShareImage:
                Close();
                break;
            case Status.AlreadyStarted:
                if (_tutorialManager == null)
                {
                    _hasClose = false;
                    Close();
                }
                else
                {
                    OnContinueClick();
                }

                break;
        }
    }

    private void OnContinueClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        // Fires ContinueColoringImageSignal(true) only for AlreadyStarted. The panel closes
        // itself, removing its back action, only when a TutorialManager is injected.
        if (_currentStatus == Status.AlreadyStarted)
        {
            _signalBus.Fire(new ContinueColoringImageSignal(true));
        }

        if (_tutorialManager != null)
        {
            Close(true);
        }
    }

    private void OnRestartAdvClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        _restartConfirmScrollSnap.ChangePage(0);
        // The back key then hides the confirm page again and plays the click sound, because this
        // call passes no argument.
        _backButtonManager.AddAction(() => OnRestartAdvNonConfirmClick(), _backConfirmObject);
    }

    private void OnRestartAdvConfirmClick()
    {
        // Hides the confirm page first. In the viewer, the recording is stopped and the game data
        // saved, and the restart runs from SaveDataSignal's callback.
        OnRestartAdvNonConfirmClick(true);
        if (gameScene)
        {
            CancelVideoRecord(SaveAndRestart);
        }
        else
        {
            OnRestartClick();
        }
    }

    private void SaveAndRestart()
    {
        _signalBus.Fire(new SaveDataSignal(OnRestartClick));
    }

    private void OnRestartAdvNonConfirmClick(bool removeAction = false)
    {
        _restartConfirmScrollSnap.ChangePage(1);
        if (removeAction)
        {
            _backButtonManager.RemoveAction(_backConfirmObject);
        }
        else
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        }
    }

    private void OnRestartClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        // Free images, and any image for subscribers, restart at once with
        // ContinueColoringImageSignal(false). Premium images go through a banner: the special paid
        // banner when no rewarded ad is available and the config allows it, otherwise the premium
        // image banner. The restart happens only in their success callbacks.
        if (_iapManager.HasSubscription()
            || !_runtimeGameConfig.IsPremium(_runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey)))
        {
            _hasClose = false;
            _signalBus.Fire<ContinueColoringImageSignal>(new ContinueColoringImageSignal(false));
            if (_tutorialManager != null)
            {
                Close(true);
            }

            AnalyticsManager.LogRestart(RuntimeGameConfig.ImageItemKey);
        }
        else
        {
            _blockImage.enabled = true;
            if (!_adsManager.CanRewardAd() && _gameConfig.ShowSpecialBanner)
            {
                _paidBanner.OpenBanner(delegate(bool result)
                    {
                        if (result)
                        {
                            _signalBus.Fire(new ContinueColoringImageSignal(false));
                            if (_tutorialManager != null)
                            {
                                Close(true);
                            }

                            AnalyticsManager.LogRestart(RuntimeGameConfig.ImageItemKey);
                        }

                        _blockImage.enabled = false;
                    }, GameEnums.BannerPlacements.restart_image);
            }
            else
            {
                _premiumImageBanner.OpenBanner(RuntimeGameConfig.ImageItemKey,
                    _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey),
                    false,
                    delegate
                    {
                        _signalBus.Fire(new ContinueColoringImageSignal(false));
                        if (_tutorialManager != null)
                        {
                            Close(true);
                        }

                        _blockImage.enabled = false;
                        AnalyticsManager.LogRestart(RuntimeGameConfig.ImageItemKey);
                    },
                    delegate { _blockImage.enabled = false; });
            }
        }
    }

    private void ShowPaidBanner()
    {
        // Hides the close button and blocks the panel while the paid banner is open. Whatever the
        // result, the watermark visibility is refreshed and both controls are restored.
        _blockImage.enabled = true;
        _closeButton.gameObject.SetActive(false);
        _paidBanner.OpenBanner(delegate(bool result)
        {
            CheckPremium();
            // The null checks cover the case where these objects were destroyed before the banner
            // reported back.
            if (_blockImage != null)
            {
                _blockImage.enabled = false;
            }

            if (_closeButton != null)
            {
                _closeButton.gameObject.SetActive(true);
            }
        }, GameEnums.BannerPlacements.watermark);
    }

    private void OnNextImageClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        // Uses the _nextImageId computed in SetStatus, after any recording has stopped.
        CancelVideoRecord(() => LoadNextImage(_nextImageId));
    }

    private void LoadNextImage(string imageId)
    {
        // In the viewer, progress is saved before switching images, and the load runs from the
        // save callback.
        if (gameScene)
        {
            _signalBus.Fire(new SaveDataSignal(delegate { CheckPremiumAndLoadNextImage(imageId); }));
        }
        else
        {
            CheckPremiumAndLoadNextImage(imageId);
        }
    }

    private void CheckPremiumAndLoadNextImage(string nextImageId)
    {
        // A premium image without a subscription must pass a banner, and the load happens only on
        // success, with ads skipped. In the tutorial, a paid banner may be shown first, and the
        // load follows whatever its result. Otherwise the image loads with ads allowed.
        ImageModel image = _runtimeGameConfig.Images.GetImage(nextImageId);
        if (_runtimeGameConfig.IsPremium(image) && !_iapManager.HasSubscription())
        {
            if (!_adsManager.CanRewardAd() && _gameConfig.ShowSpecialBanner)
            {
                _paidBanner.OpenSpecialBanner(delegate(bool result)
                    {
                        if (result)
                        {
                            LoadNextImage(nextImageId, true);
                        }
                    },
                    GameEnums.BannerPlacements.premium_image);
            }
            else
            {
                _premiumImageBanner.OpenBanner(nextImageId, image, false,
                    () => LoadNextImage(nextImageId, true), null);
            }
        }
        else if (TutorialManager.Activate)
        {
            if (_gameConfig.ShowBannerAfterTutor && !_iapManager.HasSubscription())
            {
                _paidBanner.OpenBanner(delegate(bool result)
                {
                    LoadNextImage(nextImageId, true);
                }, GameEnums.BannerPlacements.tutorial_next);
            }
            else
            {
                LoadNextImage(nextImageId, false);
            }
        }
        else
        {
            LoadNextImage(nextImageId, false);
        }
    }

    private void LoadNextImage(string imageId, bool skipAds)
    {
        string category;
        GameEnums.ImageListMode mode;
        // The image's category becomes the current one for the viewer. If no category contains
        // imageId, nothing happens.
        KeyValuePair<string, CategoryModel> temp = _runtimeGameConfig.Categories.Categories.FirstOrDefault(i
            => i.Value.Items.Contains(imageId));

        if (temp.Value != null)
        {
            category = temp.Key;
            mode = GameEnums.ImageListMode.Categories;
        }
        else
        {
            return;
        }

        RuntimeGameConfig.CategoryItemKey = category;
        RuntimeGameConfig.ViewMode = mode;
        AnalyticsManager.LogNextImageOpened(imageId, "next");
        // Ads are shown on load only without skipAds, only without a subscription, and only once
        // more than two images are in progress.
        _sceneLoader.LoadViewer(imageId,
            !skipAds && !_iapManager.HasSubscription()
                     && _runtimeGameConfig.ProgressImagesGlobal.Images != null
                     && _runtimeGameConfig.ProgressImagesGlobal.Images.Count > 2, "next");
    }

    private void OnCloseTutorialClick()
    {
        // With one image or none known, the exit goes to the main menu, which needs a connection.
        // Otherwise it behaves like going to the gallery.
        if (_runtimeGameConfig.Images.Images == null || _runtimeGameConfig.Images.Images.Count == 1)
        {
            if (InternetManager.CheckInternetConnection())
            {
                _sceneLoader.LoadScene(GameEnums.Scenes.MainMenu);
            }
            else
            {
                _nativePopupManager.ShowPopup(LocalizationKey.popup_network_connection_header,
                    LocalizationKey.popup_network_connection_message,
                    LocalizationKey.popup_network_connection_positive);
            }
        }
        else
        {
            OnGoToGalleryClick();
        }
    }

    private void OnGoToGalleryClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        // In the viewer, stops recording, saves, then fires EndViewerSignal. Elsewhere it only
        // closes the panel.
        if (gameScene)
        {
            CancelVideoRecord(OnGoToGallery);
        }
        else
        {
            Close(true);
        }
    }

    private void OnGoToGallery()
    {
        _signalBus.Fire(new SaveDataSignal(delegate { _signalBus.Fire<EndViewerSignal>(); }));
    }

    /// <summary>
    /// Runs callback only when permission is granted, either already or after asking, and hands it
    /// a continuation that reports true. The callback must call that continuation, or
    /// finishCallback never fires. Denied or refused requests report false at once, and any other
    /// permission value proceeds as granted.
    /// </summary>
    private static void CheckWritePermission(Action<Action> callback, Action<bool> finishCallback)
    {
        switch (NativeGallery.CheckPermission())
        {
            case NativeGallery.Permission.Denied:
                DebugManager.Log(NativeGallery.Permission.Denied);
                finishCallback.SafeInvoke(false);
                return;
            case NativeGallery.Permission.ShouldAsk:
                NativeGallery.Permission permission = NativeGallery.RequestPermission();
                if (permission != NativeGallery.Permission.Granted)
                {
                    DebugManager.Log(NativeGallery.Permission.Denied);
                    finishCallback.SafeInvoke(false);
                    return;
                }

                break;
        }

        callback.SafeInvoke(() => finishCallback.SafeInvoke(true));
    }

    private IEnumerator ShowOkPage()
    {
        // Waits two frames, shows the saved-confirmation page 0 for 1.8 seconds, then returns to
        // page 1.
        yield return null;
        yield return null;
        _hashtagCopyScrollSnap.ChangePage(0);
        yield return new WaitForSeconds(0.8f);
        yield return new WaitForSeconds(1f);
        _hashtagCopyScrollSnap.ChangePage(1);
    }

    private void ShowHashTagCopyPage()
    {
        _coroutineManager.StartCoroutine(ShowHashTagCopyPageCoroutine());
    }

    private IEnumerator ShowHashTagCopyPageCoroutine()
    {
        // Same timing as ShowOkPage, but shows the hashtag-copied page 2.
        yield return null;
        yield return null;
        _hashtagCopyScrollSnap.ChangePage(2);
        yield return new WaitForSeconds(0.8f);
        yield return new WaitForSeconds(1f);
        _hashtagCopyScrollSnap.ChangePage(1);
    }

    private void SaveImage(byte[] bytes, Action<string> callback = null)
    {
        // Writes the bytes under the image key with a .jpg name and passes the resulting full path
        // to callback.
        _fileManager.SaveScreenshot($"{RuntimeGameConfig.ImageItemKey}.jpg", ref bytes, callback);
    }

    private void OnSaveImageClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        // Loading stays on until the permission flow finishes, and the button is then reactivated.
        // A refusal opens the settings dialog.
        if (_saveImageButton.Active)
        {
            AnalyticsManager.LogSharingSaveClick(RuntimeGameConfig.ImageItemKey);
            _saveImageButton.PlayLoading();
            CheckWritePermission(SaveToGallery, delegate(bool result)
            {
                _saveImageButton.StopLoading();
                _saveImageButton.Active = true;
                if (!result)
                {
                    OpenSettingsDialog();
                }
            });
        }
    }

    private void OnVideoShareReplayClick()
    {
        // Starts the replay only when no recording is running, stopping the video button's idle
        // tweens first.
        if (!currentVideoRecord)
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
            _videoSharingRotateTweener.Stop(true);
            _videoSharingScaleTweener.Stop(true);
            _signalBus.Fire<ColoringReplayPlaySignal>();
        }
    }

    private void OnVideoShareRecord()
    {
        if (!currentVideoRecord)
        {
            // The result of StartRecording becomes currentVideoRecord, which hides the image share
            // buttons. The replay starts from the recorder's callback, and when it ends the flow
            // reaches OnColoringReplayFinish.
            currentVideoRecord = _videoRecorder.StartRecording(_gameConfig.UserScreenshotsResolution,
                !_iapManager.HasSubscription(),
                _ => _signalBus.Fire<ColoringReplayPlaySignal>());
        }
    }

    public void CancelVideoRecord(Action callback)
    {
        // Stops the replay and the recording before running callback, so the recorder is halted
        // before the panel closes or the scene changes. With no recording, callback runs
        // immediately.
        if (currentVideoRecord)
        {
            _signalBus.Fire<ColoringReplayStopSignal>();
            _videoRecorder.StopRecording(delegate(string _)
            {
                currentVideoRecord = false;
                callback.Invoke();
            });
        }
        else
        {
            callback.SafeInvoke();
        }
    }

    private void OnColoringReplayFinish()
    {
        // Storing the path switches sharing to video through canShareVideo and releases the share
        // buttons.
        _videoRecorder.StopRecording(delegate(string path)
        {
            currentVideoRecord = false;
            _videoFilePath = path;
            ActivateAllSharingButtons();
        });
    }

    private void SaveToGallery(Action callback)
    {
        // Clears _hasClose, saves either the video or the image depending on canShareVideo, shows
        // the confirmation page, then signals completion back to CheckWritePermission.
        _hasClose = false;
        if (canShareVideo)
        {
            SaveToGalleryVideo();
        }
        else
        {
            SaveToGalleryImage();
        }

        _coroutineManager.StartCoroutine(ShowOkPage());
        callback.SafeInvoke();
    }

    private void SaveToGalleryImage()
    {
        // The bytes come from GetPngBytes, so they carry the watermark for users without a
        // subscription.
        NativeGallery.SaveImageToGallery(GetPngBytes(), Application.productName,
            $"{RuntimeGameConfig.ImageItemKey}.png");
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "imageGallery");
    }

    private void SaveToGalleryVideo()
    {
        NativeGallery.SaveVideoToGallery(_videoFilePath, Application.productName,
            $"{RuntimeGameConfig.ImageItemKey}.mp4");
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "videoGallery");
    }

    private void OnNativeSharingClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        if (_nativeShareButton.Active)
        {
            // Loading stays on until sharing hands back through the callback. For an image, that
            // happens only after the file is written.
            _nativeShareButton.PlayLoading();
            if (canShareVideo)
            {
                OnNativeSharingVideo(() => _nativeShareButton.StopLoading());
            }
            else
            {
                OnNativeSharingImage(() => _nativeShareButton.StopLoading());
            }
        }
    }

    private void OnNativeSharingImage(Action callback)
    {
        // The image is first written to disk, because NativeShare.Share takes a file path.
        // Sharing, analytics and the callback all run once the save reports that path.
        SaveImage(GetPngBytes(), delegate(string fullPath)
        {
            string subject = _localizationManager.GetValue(LocalizationKey.sharing_share_subject);
            string path = fullPath;
            string message = _localizationManager.GetValue(LocalizationKey.sharing_share_message);
            NativeShare.Share(subject, path, null, message, "image/png", true, "Select sharing app");
            AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "imageNative");
            callback.Invoke();
        });
    }

    private void OnNativeSharingVideo(Action callback)
    {
        string subject = _localizationManager.GetValue(LocalizationKey.sharing_share_subject);
        string path = _videoFilePath;
        string message = _localizationManager.GetValue(LocalizationKey.sharing_share_message);
        NativeShare.Share(subject, path, null, message, "video/mp4", true, "Select sharing app");
        callback.SafeInvoke();
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "videoNative");
    }

    private void OnFacebookSharingClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        if (_fbShareButton.Active)
        {
            // The Facebook share call returns synchronously here, so loading is stopped right
            // after it.
            _fbShareButton.PlayLoading();
            if (canShareVideo)
            {
                OnFacebookSharingVideo(_videoFilePath);
            }
            else
            {
                OnFacebookSharingImage(GetPngBytes());
            }

            _fbShareButton.StopLoading();
        }
    }

    private static void OnFacebookSharingImage(byte[] bytes)
    {
        NativeShare.ShareImageFb(bytes);
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "imageFacebook");
    }

    private static void OnFacebookSharingVideo(string filePath)
    {
        NativeShare.ShareVideoFb(filePath);
        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "videoFacebook");
    }

    private void OnInstagramShareButtonClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        if (_instagramShareButton.Active)
        {
            _instagramShareButton.PlayLoading();
            if (canShareVideo)
            {
                OnInstagramVideoShare(_instagramShareButton.StopLoading);
            }
            else
            {
                OnInstagramImageShare(_instagramShareButton.StopLoading);
            }
        }
    }

    private void OnInstagramImageShare(Action callback)
    {
        // The watermarked image is saved, and the saved path goes to ShareInstagramImage. The
        // analytics event is logged after the permission check returns, whatever its result.
        CheckWritePermission(delegate(Action finishCallback)
            {
                SaveImage(GetPngBytes(), NativeShare.ShareInstagramImage);
                finishCallback.SafeInvoke();
            },
            delegate(bool result)
            {
                callback.SafeInvoke();
                if (!result)
                {
                    OpenSettingsDialog();
                }
            });

        AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "imageInstagram");
    }

    private void OnInstagramVideoShare(Action callback)
    {
        // Shares the recorded file after the permission check. Nothing happens when no file path
        // is set.
        if (!string.IsNullOrEmpty(_videoFilePath))
        {
            CheckWritePermission(delegate(Action finishCallback)
                {
                    NativeShare.ShareInstagramVideo(_videoFilePath);
                    finishCallback.SafeInvoke();
                },
                delegate(bool result)
                {
                    callback.SafeInvoke();
                    if (!result)
                    {
                        OpenSettingsDialog();
                    }
                });

            AnalyticsManager.LogSharing(RuntimeGameConfig.ImageItemKey, "videoInstagram");
        }
    }

    private void OpenSettingsDialog()
    {
        // Offers to open the app settings or skip. It is used after a storage permission is
        // refused.
        _nativePopupManager.ShowPopup(LocalizationKey.popup_network_connection_header,
            LocalizationKey.popup_network_connection_message,
            new Dictionary<LocalizationKey, Action> { { LocalizationKey.popup_network_connection_positive, OpenSettings }, { LocalizationKey.popup_skip, () => { } } });
    }

    private void OpenSettings()
    {
        // Calls a static Java helper through AndroidJavaClass, which is available only on Android.
        AndroidJavaClass settingsClass = new AndroidJavaClass("com.lordano.settings.settings");
        settingsClass.CallStatic("OpenAppSettings");
    }

    private void OnDestroy()
    {
        // Only owned textures, captured here, are destroyed. Supplied textures are left to their
        // owner.
        if (_texture != null && _overwrite)
        {
            Destroy(_texture);
        }
    }
}
