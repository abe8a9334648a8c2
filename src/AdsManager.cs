/*
 * Drives Appodeal banner, interstitial and rewarded-video ads for the game, and turns the SDK's
 * listener callbacks into game callbacks and SignalBus signals. Zenject calls Initialize, which
 * keeps the first instance across scene loads and sets up the SDK once per process, unless the
 * player has a subscription. Before each interstitial or rewarded show, a cover canvas is enabled,
 * a 5-second timeout starts and one shared waiter coroutine starts. The SDK's shown, finished and
 * closed callbacks stop the timeout, put the action to run into _globalCallback and set
 * _executeCallback, which lets the waiter run that action. Rewarded requests are counted per day
 * against remote-config limits.
 */
using UnityEngine;
using System;
using System.Collections;
using Zenject;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine.SceneManagement;

public class AdsManager : MonoBehaviour, IInitializable, IDisposable, ILateDisposable, IBannerAdListener, IRewardedVideoAdListener, IInterstitialAdListener
{
    public const string PrefabName = "UIAdsManager";

    /// <summary>
    /// Set only by the first Initialize call; later instances leave it pointing at the first one.
    /// </summary>
    private static AdsManager _instance;
    public static AdsManager Instance => _instance;

    /// <summary>
    /// Cover shown while an ad is pending or playing; it may be unassigned, which ShowCanvas and
    /// HideCanvas allow for.
    /// </summary>
    [SerializeField] Canvas _canvas;
    [Inject] readonly GameConfig _gameConfig;
    [Inject] readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] readonly IAPManager _iapManager;
    [Inject] readonly SignalBus _signalBus;
    [Inject] readonly UICamera _uiCamera;
    [InjectOptional] readonly ScreenManager _screenManager;

    /// <summary>
    /// Reward and cancel actions of the rewarded show in progress; one of them is moved into
    /// _globalCallback when the video closes or times out.
    /// </summary>
    private Action _rewardCallback;
    private Action _rewardCancelCallback;

    /// <summary>
    /// Pending action of an interstitial request; it runs once, either at show time, at the
    /// 5-second timeout, or at once when nothing can be shown.
    /// </summary>
    private Action _interCallback;

    /// <summary>
    /// Set by the close and timeout handlers; WaitForCallbackInvokeCoroutine resets it when it
    /// starts and runs _globalCallback once it turns true.
    /// </summary>
    private bool _executeCallback;
    private Action _globalCallback;

    private Coroutine _waitingInterstitialVideo;
    private Coroutine _waitingRewardVideo;

    /// <summary>
    /// Static, so the SDK is set up once per process even if more instances run Initialize.
    /// </summary>
    private static bool _isInitialize;

    private Coroutine _waitForCallbackInvokeCoroutine;
    /// <summary>
    /// Set by onRewardedVideoFinished, then read and cleared by onRewardedVideoClosed, which uses
    /// it to pick the reward action over the cancel action.
    /// </summary>
    private bool _onRewardedVideoFinished;

    /// <summary>
    /// Starts true; once HasBannerView finds it false, it stays false until LateDispose sets it
    /// true again.
    /// </summary>
    private bool _hasBanner = true;
    public bool HasBannerView
    {
        get
        {
            if (_hasBanner)
            {
                // Example: during a tutorial, in any scene other than menu or game, or with a
                // subscription, this gives false, and later reads return false without checking
                // again.
                _hasBanner = !TutorialManager.Activate && 
                    (SceneManager.GetActiveScene().name == _gameConfig.Scenes[GameEnums.Scenes.Menu] ||
                     SceneManager.GetActiveScene().name == _gameConfig.Scenes[GameEnums.Scenes.Game]) &&
                     !_iapManager.HasSubscription();
            }

            return _hasBanner;
        }
    }

    public void Initialize()
    {
        // Evaluates the banner conditions against the scene that is active at injection time.
        _hasBanner = HasBannerView;

        // Buying a subscription hides the banner through HideBanner.
        _signalBus.Subscribe<OnBuySubscriptionSignal>(HideBanner);

        // A second instance skips DontDestroyOnLoad, but it can still set up the SDK if the first
        // one never did.
        if (_instance == null || !_isInitialize)
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(gameObject);
                _instance = this;
            }

            // With a subscription the SDK is not set up and _isInitialize stays false, so a later
            // Initialize without one will set it up.
            if (!_isInitialize && !_iapManager.HasSubscription())
            {
                _isInitialize = true;

                // Debug builds put the SDK in test mode with verbose logging.
                if (DebugModeManager.isDebugBuild)
                {
                    Appodeal.setTesting(true);
                    Appodeal.setLogLevel(Appodeal.LogLevel.Verbose);
                }

                Appodeal.disableLocationPermissionCheck();
                Appodeal.disableWriteExternalStoragePermissionCheck();
                Appodeal.muteVideosIfCallsMuted(true);

                Appodeal.setTabletBanners(DisplayInfo.IsTablet);
                Appodeal.setBannerBackground(false);
                Appodeal.setSmartBanners(false);

                // Requests the interstitial, rewarded video and bottom banner formats under one
                // app key.
                Appodeal.initialize(_gameConfig.AppodealAndroidAppKey, Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO | Appodeal.BANNER_BOTTOM, true);

                // Listeners are attached after initialize, so this instance receives all banner,
                // interstitial and rewarded callbacks.
                Appodeal.setBannerCallbacks(this);
                Appodeal.setInterstitialCallbacks(this);
                Appodeal.setRewardedVideoCallbacks(this);
            }
        }
    }

    public void Dispose()
    {
        // Hides the banner whenever the container disposes this object.
        HideBanner();
    }

    public void LateDispose()
    {
        // Lets HasBannerView evaluate its conditions again on the next read.
        _hasBanner = true;
    }

    public void PlayAd(byte placement)
    {
        DebugManager.Log("PlayAd: " + Appodeal.INTERSTITIAL);

        // Debug builds never show interstitials.
        if (DebugModeManager.isDebugBuild)
        {
            return;
        }

        if (!ShowInterstitial(placement))
        {
            DebugManager.LogWarning("ShowInterstitial");
        }
    }

    /// <summary>
    /// The callback runs once. It runs at once in debug builds or when nothing can be shown;
    /// otherwise it runs when the interstitial is shown or at the 5-second timeout, not when the ad
    /// closes.
    /// </summary>
    public void PlayAd(byte placement, Action callback)
    {
        DebugManager.Log("PlayAd: " + Appodeal.INTERSTITIAL);

        if (DebugModeManager.isDebugBuild)
        {
            callback();
            return;
        }

        // Stored before the show, so that onInterstitialShown or WaitingInterstitialVideo can run
        // it.
        _interCallback = callback;

        if (!ShowInterstitial(placement))
        {
            DebugManager.LogWarning("ShowInterstitial");
            _interCallback();
            _interCallback = null;
        }
    }

    public bool CanRewardAd()
    {
        return CanRewardAd(Appodeal.REWARDED_VIDEO);
    }

    public bool CanBoosterRewardAd()
    {
        // Twice the rewarded format flag serves as the booster key in CanRewardAd, PlayRewardAd
        // and GetPlacement.
        return CanRewardAd(2 * Appodeal.REWARDED_VIDEO);
    }

    private bool CanRewardAd(int id)
    {
        // Counters apply only when they were last stamped today; on a new day both limits are
        // treated as unused.
        if (_runtimeGameConfig.RewardedLimit.Timestamp == DateTime.Today)
        {
            switch (id)
            {
                case Appodeal.REWARDED_VIDEO:

                    // Example: with a remote value of "3" and 3 rewarded requests counted today,
                    // this returns false. int.Parse throws if the remote value is not a number.
                    if (_runtimeGameConfig.RewardedLimit.GetValue(GameEnums.RemoteConfigs.image_unlock_reward_limit_per_day) >= int.Parse(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.image_unlock_reward_limit_per_day)))
                    {
                        return false;
                    }

                    break;
                case Appodeal.REWARDED_VIDEO * 2:

                    if (_runtimeGameConfig.RewardedLimit.GetValue(GameEnums.RemoteConfigs.booster_unlock_reward_limit_per_day) >= int.Parse(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.booster_unlock_reward_limit_per_day)))
                    {
                        return false;
                    }

                    break;
            }
        }

        // Debug builds skip the SDK readiness check, so only the daily limits apply.
        if (DebugModeManager.isDebugBuild)
        {
            return true;
        }

        // The readiness check always uses the rewarded format; only the placement differs between
        // the plain and booster ids.
        return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) &&
                Appodeal.canShow(Appodeal.REWARDED_VIDEO, GetPlacement(id));
    }

    public void PlayRewardAd(Action rewardCallback, Action cancelCallback = null)
    {
        DebugManager.Log("PlayRewardAd: " + Appodeal.REWARDED_VIDEO);

        PlayRewardAd(rewardCallback, Appodeal.REWARDED_VIDEO, cancelCallback);
    }

    public void PlayBoosterRewardAd(Action rewardCallback, Action cancelCallback = null)
    {
        DebugManager.Log("PlayBoosterRewardAd: " + Appodeal.REWARDED_VIDEO * 2);

        PlayRewardAd(rewardCallback, Appodeal.REWARDED_VIDEO * 2, cancelCallback);
    }

    private void PlayRewardAd(Action rewardCallback, int id, Action cancelCallback)
    {
        // The request is counted before it plays, whether or not the reward is granted later.
        if (_runtimeGameConfig.RewardedLimit.Timestamp != DateTime.Today)
        {
            // On a new day the stamp moves to today and the counter for this kind starts at 1; the
            // other kind's counter is not touched here.
            _runtimeGameConfig.RewardedLimit.Timestamp = DateTime.Today;

            switch (id)
            {
                case Appodeal.REWARDED_VIDEO:
                    _runtimeGameConfig.RewardedLimit.SetValue(GameEnums.RemoteConfigs.image_unlock_reward_limit_per_day, 1);
                    break;
                case Appodeal.REWARDED_VIDEO * 2:
                    _runtimeGameConfig.RewardedLimit.SetValue(GameEnums.RemoteConfigs.booster_unlock_reward_limit_per_day, 1);
                    break;
            }
        }
        else
        {
            switch (id)
            {
                case Appodeal.REWARDED_VIDEO:
                    _runtimeGameConfig.RewardedLimit.IncValue(GameEnums.RemoteConfigs.image_unlock_reward_limit_per_day, 1);
                    break;
                case Appodeal.REWARDED_VIDEO * 2:
                    _runtimeGameConfig.RewardedLimit.IncValue(GameEnums.RemoteConfigs.booster_unlock_reward_limit_per_day, 1);
                    break;
            }
        }

        // Saves the updated counters before the ad starts.
        _runtimeGameConfig.SaveUserData(true);

        _rewardCallback = rewardCallback;
        _rewardCancelCallback = cancelCallback;

        // Debug builds grant the reward at once, with no video and no cancel path.
        if (DebugModeManager.isDebugBuild)
        {
            _rewardCallback();
            return;
        }

        ShowRewardedVideo(id);
    }

    /// <summary>
    /// Orientation is unlocked first, where a ScreenManager is bound, and the cover and 5-second
    /// timeout start before the show call.
    /// </summary>
    private void ShowRewardedVideo(int id)
    {
        Action show = () => {

            _waitingRewardVideo = StartCoroutine(WaitingRewardVideoCoroutine());
            StartWaitingCallbackInvoke();

            Appodeal.show(Appodeal.REWARDED_VIDEO, GetPlacement(id));
        };
        // With a ScreenManager bound, the show runs inside the callback of SupportAllOrientation;
        // without one, it runs at once.
        if (_screenManager == null) show(); else _screenManager.SupportAllOrientation(show);
    }

    private bool ShowInterstitial(byte placement)
    {
        // Placements 0, 1 and 2 select the tap, game-start and game-left placements; any other
        // value gives an empty placement name.
        if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) &&
                Appodeal.canShow(Appodeal.INTERSTITIAL, GetPlacement(Appodeal.INTERSTITIAL + placement)))
        {
            // Both coroutines start only when a show is attempted; if the SDK reports nothing
            // ready, no cover appears and false is returned.
            _waitingInterstitialVideo = StartCoroutine(WaitingInterstitialVideo());
            StartWaitingCallbackInvoke();

            Appodeal.show(Appodeal.INTERSTITIAL, GetPlacement(Appodeal.INTERSTITIAL + placement));
            return true;
        }

        return false;
    }

    public void ShowBanner()
    {
        // When banners are not allowed, the signal still fires, with false as its second argument.
        if (!HasBannerView)
        {
            _signalBus.Fire(new AdsBannerViewSignal(false, false));
            return;
        }

        // In debug builds no SDK banner is shown, but the signal still reports it as shown.
        if (!DebugModeManager.isDebugBuild)
        {
            Appodeal.show(Appodeal.BANNER_BOTTOM, GetPlacement(Appodeal.BANNER_BOTTOM));
        }

        _signalBus.Fire(new AdsBannerViewSignal(false, true));
    }

    public void HideBanner()
    {
        // The SDK hide runs even when no banner was shown; the signal's second argument reports
        // whether banners are still allowed.
        Appodeal.hide(Appodeal.BANNER_BOTTOM);

        _signalBus.Fire(new AdsBannerViewSignal(true, HasBannerView));
    }

    /// <summary>
    /// Maps an SDK format id, or one of the offset ids used in this class, to a placement name from
    /// GameConfig, choosing the phone or tablet variant; unknown ids give an empty string.
    /// </summary>
    private string GetPlacement(int id)
    {
        switch (id)
        {
            case Appodeal.BANNER_BOTTOM:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.Banner_phone : GameEnums.Placements.Banner_tablet];

            case Appodeal.INTERSTITIAL:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.InterTap_phone : GameEnums.Placements.InterTap_tablet];

            case Appodeal.INTERSTITIAL + 1:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.InterGameStart_phone : GameEnums.Placements.InterGameStart_tablet];

            case Appodeal.INTERSTITIAL + 2:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.InterGameLeft_phone : GameEnums.Placements.InterGameLeft_tablet];

            case Appodeal.REWARDED_VIDEO:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.Rewarded_phone : GameEnums.Placements.Rewarded_tablet];

            case Appodeal.REWARDED_VIDEO * 2:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.Rewarded_booster_phone : GameEnums.Placements.Rewarded_booster_tablet];

            default:
                return string.Empty;
        }
    }

    private void StartWaitingCallbackInvoke()
    {
        // Only one waiter runs at a time; a show started while one is waiting reuses it and its
        // _globalCallback.
        if (_waitForCallbackInvokeCoroutine == null)
        {
            _waitForCallbackInvokeCoroutine = StartCoroutine(WaitForCallbackInvokeCoroutine());
        }
    }

    private IEnumerator WaitForCallbackInvokeCoroutine()
    {
        // Clears the flag left by an earlier show, so that a stale value does not trigger the
        // waiter.
        _executeCallback = false;

        yield return new WaitUntil(() => _executeCallback);

        // _globalCallback is not cleared here, so it keeps the last action until a handler assigns
        // another.
        if (_globalCallback != null)
        {
            _globalCallback();
        }

        // Cleared last, so the next show starts a fresh waiter.
        _waitForCallbackInvokeCoroutine = null;
    }

    public void onBannerLoaded(bool isPrecache)
    {
        DebugManager.Log("onBannerLoaded: " + isPrecache);
    }

    public void onBannerLoaded() 
    {
        DebugManager.Log("onBannerLoaded");
    }

    public void onBannerFailedToLoad() 
    {
        DebugManager.Log("onBannerFailedToLoad");
    }

    public void onBannerShown() 
    {
        DebugManager.Log("onBannerShown");
    }

    public void onBannerClicked() 
    {
        AnalyticsManager.LogBannerAdClick();
        DebugManager.Log("onBannerClicked");
    }

    public void onBannerExpired() 
    {
        DebugManager.LogWarning("onBannerExpired");
    }

    #region Rewarded Video
    public void onRewardedVideoLoaded(bool precache)
    {
        // Fires OnRewardedVideoLoadedSignal for every load, whether precached or not.
        _signalBus.Fire<OnRewardedVideoLoadedSignal>();
        DebugManager.Log("onRewardedVideoLoaded: " + precache);
    }

    public void onRewardedVideoFailedToLoad()
    {
        DebugManager.LogWarning("onRewardedVideoFailedToLoad");
    }

    /// <summary>
    /// Timeout for when onRewardedVideoShown does not arrive within 5 seconds. It restores the
    /// screen and sound, and hands the cancel callback to the waiter.
    /// </summary>
    private IEnumerator WaitingRewardVideoCoroutine()
    {
        // ShowCanvas runs synchronously inside StartCoroutine before the first yield, so the cover
        // is up before Appodeal.show is called.
        ShowCanvas();

        yield return new WaitForSeconds(5f);

        // Reached only when onRewardedVideoShown did not stop this coroutine within 5 seconds.
        Appodeal.hide(Appodeal.REWARDED_VIDEO);
        OnRewardedVideoHide(() =>
        {
            // Clears both reward actions, so a later close event finds no reward action to run.
            _globalCallback = _rewardCancelCallback;
            _rewardCallback = null;
            _rewardCancelCallback = null;
            _executeCallback = true;
        });

        DebugManager.Log("Rewarded video not loaded");
    }

    private IEnumerator WaitingInterstitialVideo()
    {
        // Covers the screen while the interstitial is pending.
        ShowCanvas();

        yield return new WaitForSeconds(5f);

        // Reached only when neither onInterstitialShown nor InterstitialHideCallback stopped this
        // coroutine within 5 seconds; the pending callback then runs with no ad shown.
        HideCanvas();
        _waitingInterstitialVideo = null;

        if (_interCallback != null)
        {
            _interCallback();
            _interCallback = null;
        }
    }

    public void onRewardedVideoShown()
    {
        // Stopping the timeout keeps the cover up and the stored actions in place until the video
        // closes.
        if (_waitingRewardVideo != null)
        {
            StopCoroutine(_waitingRewardVideo);
            _waitingRewardVideo = null;
        }

        // Sound stays paused until OnRewardedVideoHide unpauses it.
        AudioManager.Pause();

        _signalBus.Fire<OnRewardedVideoShowSignal>();
        AnalyticsManager.LogRewardedAdShow();

        DebugManager.Log("onRewardedVideoShown");
    }

    public void onRewardedVideoClosed(bool finished)
    {
        OnRewardedVideoHide(() =>
        {
            // The flag set by onRewardedVideoFinished decides which stored action the waiter runs.
            if (_onRewardedVideoFinished)
            {
                _onRewardedVideoFinished = false;

                AnalyticsManager.LogRewardedAdSuccess();

                // Only the reward action is cleared; the cancel action stays stored until the next
                // PlayRewardAd overwrites it.
                _globalCallback = _rewardCallback;
                _rewardCallback = null;
                _executeCallback = true;
            }
            else
            {
                _globalCallback = _rewardCancelCallback;
                _rewardCancelCallback = null;
                _executeCallback = true;
            }
        });
    }

    public void onRewardedVideoExpired() 
    {
        DebugManager.LogWarning("onRewardedVideoExpired");
    }

    /// <summary>
    /// Orientation is restored first where a ScreenManager is bound; hiding the cover, unpausing
    /// sound and the callback follow once ResetAutorotate calls back.
    /// </summary>
    private void OnRewardedVideoHide(Action callback = null)
    {
        Action hide = () => {

            HideCanvas();

            AudioManager.UnPause();
            callback.SafeInvoke();

        };
        if (_screenManager == null) hide(); else _screenManager.ResetAutorotate(hide);
    }

    public void onRewardedVideoFinished(double amount, string name)
    {
        // Only marks the reward as earned; it is granted when onRewardedVideoClosed runs.
        _onRewardedVideoFinished = true;
        DebugManager.Log($"onRewardedVideoFinished: amount = {amount}; name = {name}");
    }
    #endregion

    #region Interstitial Video

    public void onInterstitialLoaded(bool isPrecache) 
    {
        DebugManager.Log("onInterstitialLoaded: " + isPrecache);
    }

    public void onInterstitialFailedToLoad() 
    {
        DebugManager.LogWarning("onInterstitialFailedToLoad");
    }

    /// <summary>
    /// True from onInterstitialShown until InterstitialHideCallback runs after the close.
    /// </summary>
    public static bool IsAdPlaying { get; private set; }

    public void onInterstitialShown() 
    {
        if (_waitingInterstitialVideo != null)
        {
            StopCoroutine(_waitingInterstitialVideo);
            _waitingInterstitialVideo = null;
        }

        // The interstitial callback runs as soon as the ad is shown, not after it closes.
        ExecuteInterstitialCallback();
        AnalyticsManager.LogInterAdShow();
        DebugManager.Log("onInterstitialShown");
    }

    private void ExecuteInterstitialCallback()
    {
        IsAdPlaying = true;
        if (_interCallback != null)
        {
            _interCallback();
            _interCallback = null;
        }
    }

    public void onInterstitialClosed()
    {
        // Stops the timeout and marks that no ad is playing; after half a second it hides the
        // cover and releases the waiter to fire OnInterstitialClosedSignal.
        StartCoroutine(InterstitialHideCallback());

        DebugManager.Log("onInterstitialClosed");
    }

    private IEnumerator InterstitialHideCallback()
    {
        if (_waitingInterstitialVideo != null)
        {
            StopCoroutine(_waitingInterstitialVideo);
            _waitingInterstitialVideo = null;
        }

        IsAdPlaying = false;
        // Replaces whatever _globalCallback held; the waiter runs it on a later frame, once
        // _executeCallback is set below.
        _globalCallback = () => 
        {
            _signalBus.Fire<OnInterstitialClosedSignal>();
        };

        // The cover stays up for 0.5 s after the close before it is removed.
        yield return new WaitForSeconds(0.5f);
        HideCanvas();
        _executeCallback = true;
    }

    public void onInterstitialClicked() 
    {
        AnalyticsManager.LogInterAdClick();
        DebugManager.Log("onInterstitialClicked");
    }

    public void onInterstitialExpired() 
    {
        DebugManager.LogWarning("onInterstitialExpired");
    }

    #endregion

    private void ShowCanvas()
    {
        // The null check allows the canvas to be unassigned; only the enabled flag is toggled, so
        // the object itself stays active.
        if (_canvas != null && !_canvas.enabled)
        {
            _canvas.enabled = true;
        }
    }

    private void HideCanvas()
    {
        if (_canvas != null && _canvas.enabled)
        {
            _canvas.enabled = false;
        }
    }
}
