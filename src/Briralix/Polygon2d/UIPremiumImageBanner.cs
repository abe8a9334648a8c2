/*
 * Shows a locked image's screenshot and offers two ways to unlock it: watching a rewarded ad, or
 * buying a subscription through the paid banner. OpenBanner first checks the connection. When that
 * passes, it stores the image id, screenshot key, daily flag and callbacks, starts the screenshot
 * load and opens the banner; when it fails, it only runs the close callback. The screenshot passes
 * through three SetImage overloads: bytes are matched to the current key, decoded to a texture,
 * then shown. Opening starts a five-second countdown that blocks closing. Closing unloads the
 * texture, drops the close callback and stops the countdown.
 */
using System.Collections;
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
using Random = UnityEngine.Random;

namespace Briralix.Polygon2d {
	public class UIPremiumImageBanner : UIScrollSnapBanner {
		protected Coroutine _timerCoroutine = null;
		protected System.Action _callback = null;
		protected System.Action _closeCallback = null;
		
		private string _imageId;
		private bool _isDaily;
		/// <summary>
		/// Screenshot key of the current image, also used as the load key, so bytes arriving for
		/// any other key are ignored.
		/// </summary>
		private string _imageKey;

		/// <summary>
		/// True only between a started load and the next close, so OnCloseBanner unloads the
		/// texture once per load.
		/// </summary>
		private bool _loadTexture;

		private bool _hideBanner;

		[Inject]
		private readonly AdsManager _adsManager = default;
		[Inject]
		private readonly UIPaidBannerManager _paidBanner = null;
		[Inject]
		private readonly UIBlackoutImage _blur = null;
		[Inject]
		private readonly UICamera _uiCamera = null;
		[Inject]
		private readonly GameConfig _gameConfig = null;
		[Inject]
		private readonly RuntimeGameConfig _runtimeGameConfig = null;
		[Inject]
		private readonly FileManager _fileManager = default;
		[Inject]
		private readonly NativePopupManager _nativePopupManager = default;

		public const string PrefabName = "UIPremiumImageBanner";

		[SerializeField]
		private RawImage _rawImage = null;
		[SerializeField]
		private Image _secretImage = null;
		[SerializeField]
		private GameObject _premiumIcon = null;
		
		[SerializeField]
		private Text _titleText = null;

		[SerializeField]
		private Button _rewardAdsButton = null;
		[SerializeField]
		private Image _rewardAdsColoredBackground = null;
		
		[SerializeField]
		private Button _subscriptionButton = null;
		[SerializeField]
		private Image _subscriptionColoredBackground = null;
		
		[SerializeField]
		private Text _timerText = null;
		
		[SerializeField]
		private MaskableGraphic _backgroundImage = null;
		[SerializeField]
		private UIImageColorTween _backgroundTweener = null;
		[SerializeField]
		private ScrollSnapBase _rewardedScrollSnap = null;

		public override void Initialize() {
			base.Initialize();
			GetComponent<Canvas>().worldCamera = _uiCamera.Camera;
		}

		protected override void Awake() {
			base.Awake();
			
			_rewardAdsButton.onClick.AddListener(OnRewardAdsClick);
			_subscriptionButton.onClick.AddListener(OnSubscriptionClick);

			OnOpen += OnOpenBanner;
			OnClose += OnCloseBanner;
			
			_rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);

			// Puts the rewarded-ads button first among its siblings and enables only its coloured
			// background, so the ads option starts highlighted.
			_rewardAdsButton.transform.SetSiblingIndex(0);
			_rewardAdsColoredBackground.enabled = true;
			_subscriptionColoredBackground.enabled = false;
		}

		public void OpenBanner(string imageId, ImageModel imageItem, bool hideBanner, System.Action callback, System.Action closeCallback = null) {
			if (CheckInternet()) {
				_rawImage.gameObject.SetActive(!imageItem.Daily);
				_secretImage.gameObject.SetActive(imageItem.Daily);
				_premiumIcon.SetActive(!imageItem.Daily);
				_loadTexture = true;
				// Hidden until SetImage(Texture2D) assigns the loaded texture and turns the colour
				// to white.
				_rawImage.color = Color.clear;
				_imageId = imageId;
				_imageKey = imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT);
				_isDaily = imageItem.Daily;
				_callback = callback;
				_closeCallback = closeCallback;
				_hideBanner = hideBanner;
				LoadScreenshot(imageItem);
				base.OpenBanner();
			} else {
				// Without a connection the banner stays closed; CheckInternet has already shown
				// the error popup, and the caller learns of it through closeCallback.
				closeCallback?.Invoke();
			}
		}

		private bool CheckInternet() {
			if (InternetManager.CheckInternetConnection()) {
				return true;
			}
			_nativePopupManager.ShowPopup(LocalizationKey.INTERNET_ERROR_HEADER, LocalizationKey.INTERNET_ERROR_TEXT,
				LocalizationKey.OK, null, null);
			return false;
		}

		private void LoadScreenshot(ImageModel imageItem) {
			// The high-power screenshot key is passed both as the key and as the file name, and
			// SetImage fills both callback slots.
			_fileManager.LoadScreenshotFile(_imageKey, imageItem.GetScreenshot(GameEnums.DevicePower.HIGHT),
				false, SetImage, SetImage);
		}

		protected virtual void SetImage(string id, byte[] bytes, bool userScreenshot) {
			// Bytes for another key are dropped, for example a load that finishes after the banner
			// was reopened for a different image.
			if (id == _imageKey) {
				// Decodes with the screenshot format and the high-power resolution; userScreenshot
				// selects which resolution the config returns.
				SetImage(ref bytes, _gameConfig.GetScreenshotsImageFormat(false), _gameConfig.GetScreenshotsResolution(GameEnums.DevicePower.HIGHT, userScreenshot));
			}
		}

		protected virtual void SetImage(ref byte[] bytes, TextureFormat format, Vector2Int size) {
			_fileManager.LoadTextureFromBytes(
				_imageKey,
				ref bytes,
				format,
				size,
				SetImage
			);
		}

		protected virtual void SetImage(Texture2D texture) {
			_rawImage.texture = texture;
			_rawImage.color = Color.white;
		}

		protected override void OnBuySubscription() {
		}

		protected override void OnCloseClick() {
			// While the countdown runs, closing is refused and this handler is registered again
			// with the back button manager, so a later back press retries.
			if (_timerCoroutine == null) {
				if (_closeCallback != null) {
					_closeCallback.Invoke();
					// Nulled after the call so the close callback runs at most once.
					_closeCallback = null;
				}

				base.OnCloseClick();
			} else {
				_backButtonManager.AddAction(OnCloseClick, _backObject, 1);
			}
		}

		private void OnRewardAdsClick() {
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			if (_adsManager.CanRewardAd()) {
				AnalyticsManager.LogRewardedImage(_imageId);
				// The close callback is read here, before CloseBanner, while the field still holds
				// it; OnCloseBanner nulls it.
				_adsManager.PlayRewardAd(OnWatchedVideo, _closeCallback);
				CloseBanner();
			} else {
				// No ad available: the rewarded scroll snaps back to the page the banner opened
				// on.
				_rewardedScrollSnap.ChangePage(_openedPage);
			}
		}

		private void OnWatchedVideo() {
			// For a daily image, records it as the last unlocked daily and clears Premium on its
			// runtime entry if one exists, all before the unlock callback runs.
			if (_isDaily) {
				UserPrefsManager.SetString(GameEnums.UserPrefsKeys.lastUnlockedDailyKey, _imageId, true);
				if (_runtimeGameConfig.Images.Images.ContainsKey(_imageId)) {
					_runtimeGameConfig.Images.Images[_imageId].Premium = false;
				}
			}
			AdvancedMethods.SafeInvoke(_callback);
		}

		private void OnSubscriptionClick() {
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			// The main scroll moves to page 2 while the paid banner is up. On success the unlock
			// callback runs once and the banner closes; on failure the scroll returns to
			// _openedPage.
			_scrollSnap.ChangePage(2);
			_paidBanner.OpenBanner(result => {
				if (result) {
					if (_callback != null) {
						_callback.Invoke();
						_callback = null;
					}
					CloseBanner();
				} else {
					_scrollSnap.ChangePage(_openedPage);
				}
			}, GameEnums.BannerPlacements.premium_image);
		}

		private void OnOpenBanner() {
			// The rewarded scroll restarts at page 0. The countdown handle is kept so OnCloseClick
			// can block closing and OnCloseBanner can stop it.
			_rewardedScrollSnap.ChangePage(0);
			_blur.ActivateOnlyRaw();
			_backgroundTweener.Play(true, _coroutineManager);
			_backgroundImage.raycastTarget = true;
			_timerCoroutine = _coroutineManager.StartCoroutine(TimerCoroutine(5));
		}

		private void OnCloseBanner() {
			if (_loadTexture) {
				_loadTexture = false;
				_fileManager.UnloadImageTexture(_imageKey);
			}
			_rawImage.color = Color.clear;
			_closeCallback = null;
			_backgroundTweener.Play(false, _coroutineManager);
			_backgroundImage.raycastTarget = false;
			_blur.DeactivateOnlyRaw(false);
			if (_timerCoroutine != null) {
				_coroutineManager.StopCoroutine(_timerCoroutine);
				_timerCoroutine = null;
			}
		}

		/// <summary>
		/// Counts down in one-second steps: time 5 shows 5, 4, 3, 2, 1. It then shows the close
		/// button, hides the timer and nulls _timerCoroutine, which allows closing.
		/// </summary>
		protected virtual IEnumerator TimerCoroutine(float time) {
			_closeButton.gameObject.SetActive(false);
			_timerText.transform.parent.gameObject.SetActive(true);
			WaitForSeconds waiting = new WaitForSeconds(1);
			while (time > 0) {
				_timerText.text = Mathf.RoundToInt(time).ToString();
				yield return waiting;
				--time;
			}
			_closeButton.gameObject.SetActive(true);
			_timerText.transform.parent.gameObject.SetActive(false);
			_timerCoroutine = null;
		}

		protected virtual void OnRewardSelectionChangeEndEvent(int page) {
			// Page 1 of the rewarded scroll is never left selected; reaching it snaps back to page
			// 0.
			if (page == 1) {
				_rewardedScrollSnap.ChangePage(0);
			}
		}
	}
}
