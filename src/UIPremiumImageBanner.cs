/*
 * Image unlock banner on a scroll snap. OpenBanner checks the connection, stores the image id, the
 * callbacks and the ad-hiding flag, loads the screenshot into a raw image and opens the banner.
 * The player can watch a rewarded ad, which receives the stored callbacks, or go to a paid banner,
 * whose success result runs the unlock callback. Each open starts a five-second countdown during
 * which the close button is hidden and back presses do not close. Each close unloads the texture,
 * stops the countdown, fades the background and shows the ad banner again if it was hidden.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIPremiumImageBanner : UIScrollSnapBanner
{
	public const string PrefabName = "UIPremiumImageBanner";


	//Fields
	[SerializeField]
	private RawImage _rawImage;

	[SerializeField]
	private Text _titleText;

	[SerializeField]
	private Button _rewardAdsButton;
	[SerializeField]
	private Image _rewardAdsColoredBackground;

	[SerializeField]
	private Button _subscriptionButton;
	[SerializeField]
	private Image _subscriptionColoredBackground;

	[SerializeField]
	private Text _timerText;

	//Turn off click on background
	[SerializeField]
	private MaskableGraphic _backgroundImage;
	[SerializeField]
	private UIImageColorTween _backgroundTweener;

	[SerializeField]
	private ScrollSnapBase _rewardedScrollSnap;


	[Inject]
	private readonly AdsManager _adsManager;
	[Inject]
	private readonly UIPaidBannerManager _paidBanner;
	[Inject]
	private readonly UIBlackoutImage _blur;
	[Inject]
	private readonly UICamera _uiCamera;

	[Inject]
	private readonly GameConfig _gameConfig;
	[Inject]
	private readonly RuntimeGameConfig _runtimeGameConfig;
	[Inject]
	private readonly FileManager _fileManager;
	[Inject]
	private readonly NativePopupManager _nativePopupManager;

	//Fields
	protected Coroutine _timerCoroutine;
	/// <summary>
	/// _callback runs on a successful unlock. _closeCallback runs when the player closes the banner
	/// or when there is no connection, and it is cleared after use and on every close.
	/// </summary>
	protected Action _callback;
	protected Action _closeCallback;

	private string _imageId;
	private string _imageKey;

	//Texture
	private bool _loadTexture;

	//Can close without tap
	private bool _hideBanner;


	//Initialize
	public override void Initialize()
	{
		base.Initialize();

		// The canvas renders through the injected UI camera.
		GetComponent<Canvas>().worldCamera = _uiCamera.Camera;
	}

	//Events
	protected override void Awake()
	{
		base.Awake();

		//Subscriptions
		_rewardAdsButton.onClick.AddListener(OnRewardAdsClick);
		_subscriptionButton.onClick.AddListener(OnSubscriptionClick);

		//Open/Close
		OnOpen += OnOpenBanner;
		OnClose += OnCloseBanner;


		//Ad default item
		_rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);

		//Set start view
		_rewardAdsButton.transform.SetSiblingIndex(0);
		// Starts with the rewarded-ad option placed first and highlighted, and the subscription
		// option not highlighted.
		_rewardAdsColoredBackground.enabled = true;
		_subscriptionColoredBackground.enabled = false;
	}

	//Banners
	public void OpenBanner(string imageId, ImageModel imageItem, bool hideBanner, Action callback, Action closeCallback = null)
	{
		// Without a connection, a popup is shown and closeCallback runs at once; nothing is stored
		// or opened.
		if (CheckInternet())
		{
			//Set Picture
			_loadTexture = true;
			// The image stays transparent until SetImage(Texture2D) receives the loaded texture.
			_rawImage.color = Color.clear;

			//Menu
			_imageId = imageId;
			_imageKey = imageItem.Image;

			//Callback
			_callback = callback;
			//Close
			_closeCallback = closeCallback;

			_hideBanner = hideBanner;

			//Picture
			LoadScreenshot(imageItem);

			OpenBanner();

			//Ads
			if (hideBanner)
			{
				_adsManager.HideBanner();
			}
		}
		else
		{
			//Close
			if (closeCallback != null)
			{
				closeCallback();
			}
		}
	}

	private bool CheckInternet()
	{
		if (InternetManager.CheckInternetConnection())
		{
			return true;
		}
		else
		{
			_nativePopupManager.ShowPopup(GameEnums.LocalizationKey.ErrorMiniPopup_Title, GameEnums.LocalizationKey.ErrorMiniPopup_SimpleMessage, GameEnums.LocalizationKey.UIKeyboard_Error_ButtonOk);
			return false;
		}
	}


	//Picture
	private void LoadScreenshot(ImageModel imageItem)
	{
		// Both callbacks go to SetImage(byte[], bool), which receives the bytes and whether they
		// are a user screenshot.
		_fileManager.LoadScreenshotFile(_imageKey, imageItem.Image, false, SetImage, SetImage);
	}

	protected virtual void SetImage(byte[] bytes, bool userScreenshot)
	{
		// User screenshots and regular ones each use their own texture format and resolution from
		// GameConfig before the bytes are turned into a texture under _imageKey.
		if (userScreenshot)
		{
			SetImage(ref bytes, _gameConfig.GetScreenshotsImageFormat(true), _gameConfig.UserScreenshotsResolution);
		}
		else
		{
			SetImage(ref bytes, _gameConfig.GetScreenshotsImageFormat(false), _gameConfig.ScreenshotsResolution);
		}
	}

	protected virtual void SetImage(ref byte[] bytes, TextureFormat format, int[] size)
	{
		_fileManager.LoadTextureFromBytes(_imageKey, ref bytes, format, size, SetImage);
	}

	protected virtual void SetImage(Texture2D texture)
	{
		_rawImage.texture = texture;
		_rawImage.color = Color.white;
	}


	//Subscriptions
	protected override void OnBuySubscription()
	{
		//Disable main subscriptions
	}


	//Banner Events
	protected override void OnCloseClick()
	{
		//Force close
		if (_timerCoroutine == null)
		{
			// With no countdown running, the close callback runs once and is cleared. The base
			// close then marks the close as manual and scrolls to the closed page.
			if (_closeCallback != null)
			{
				_closeCallback();
				_closeCallback = null;
			}

			base.OnCloseClick();
		}
		//Back Button Action
		else
		{
			// During the countdown the banner stays open, and OnCloseClick is registered again for
			// _backObject so a later back press repeats this check.
			_backButtonManager.AddAction(OnCloseClick, _backObject);
		}
	}

	private void OnRewardAdsClick()
	{
		AudioManager.PlayOneShot(GameEnums.Sounds.UIButtonClick);

		//Rewarded Ads
		if (_adsManager.CanRewardAd())
		{
			AnalyticsManager.LogRewardedImage(_imageId);
			// The ad manager receives the delegates themselves, so clearing _closeCallback when
			// this banner closes right after does not affect them.
			_adsManager.PlayRewardAd(_callback, _closeCallback);

			CloseBanner();
		}
		//Banner
		else
		{
			// Without an available ad, the rewarded scroll snap is moved to _openedPage instead.
			_rewardedScrollSnap.ChangePage(_openedPage);
		}
	}

	private void OnSubscriptionClick()
	{
		AudioManager.PlayOneShot(GameEnums.Sounds.UIButtonClick);

		//Banner
		_scrollSnap.ChangePage(2);
		// The main scroll snap moves to page 2 while the paid banner decides. A successful result
		// runs the unlock callback once and closes the banner; any other result returns to
		// _openedPage.
		_paidBanner.OpenBanner((result =>
			{
				if (result)
				{
					//callback
					if (_callback != null)
					{
						_callback();
						_callback = null;
					}

					CloseBanner();
				}
				//Come back to Image Rewarded Banner
				else
				{
					_scrollSnap.ChangePage(_openedPage);
				}
			}));
	}

	private void OnOpenBanner()
	{
		// Each open resets the rewarded scroll snap to its first page, makes the background catch
		// raycasts so clicks behind the banner are blocked, and starts a five-second countdown.
		_rewardedScrollSnap.ChangePage(0);

		_blur.ActivateOnlyRaw();

		//Tween
		_backgroundTweener.Play(true, _coroutineManager);
		_backgroundImage.raycastTarget = true;

		//Timer
		_timerCoroutine = _coroutineManager.StartCoroutine(TimerCoroutine(5));
	}

	private void OnCloseBanner()
	{
		//Unload picture
		if (_loadTexture)
		{
			// Only a texture this banner loaded is unloaded, and clearing the flag stops a second
			// unload in OnDestroy.
			_loadTexture = false;
			_fileManager.UnloadImageTexture(_imageKey);
		}
		_rawImage.color = Color.clear;

		_closeCallback = null;

		//Tween
		_backgroundTweener.Play(false, _coroutineManager);
		_backgroundImage.raycastTarget = false;

		//Need true for check how much banners on the scene
		_blur.DeactivateOnlyRaw(false);

		//Stop timer
		if (_timerCoroutine != null)
		{
			_coroutineManager.StopCoroutine(_timerCoroutine);
			_timerCoroutine = null;
		}

		//Ads 
		if (_hideBanner)
		{
			// The ad banner is shown again only when this open hid it.
			_adsManager.ShowBanner();
		}
	}

	protected virtual IEnumerator TimerCoroutine(float time)
	{
		_closeButton.gameObject.SetActive(false);
		_timerText.transform.parent.gameObject.SetActive(true);

		var waiting = new WaitForSeconds(1);
		// Shows the remaining whole seconds, once per second. With 5 it displays 5, 4, 3, 2, 1,
		// and after about five seconds it restores the close button and clears _timerCoroutine,
		// which lets OnCloseClick close the banner again.
		while (time > 0)
		{
			_timerText.text = Mathf.RoundToInt(time).ToString();
			yield return waiting;
			time--;
		}

		_closeButton.gameObject.SetActive(true);
		_timerText.transform.parent.gameObject.SetActive(false);
		_timerCoroutine = null;
	}


	protected virtual void OnRewardSelectionChangeEndEvent(int page)
	{
		// Settling on page 1 of the rewarded scroll snap sends it back to page 0.
		if (page == 1)
		{
			_rewardedScrollSnap.ChangePage(0);
		}
	}

	private void OnDestroy()
	{
		//Unload picture
		if (_loadTexture && !string.IsNullOrEmpty(_imageKey))
		{
			_loadTexture = false;
			_fileManager.UnloadImageTexture(_imageKey);
		}
	}
}
