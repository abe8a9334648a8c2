/*
 * Wraps the Appodeal SDK to show banner, interstitial and rewarded video ads, gated on remote
 * config, tutorial state, subscription and per-day reward counts kept in RuntimeGameConfig.
 * Callers go through CheckAndPlayAds or the Play methods. Each interstitial or rewarded show
 * starts a timeout coroutine and one shared waiter before calling Appodeal. The listener methods
 * at the bottom then stop the timeout, hide the overlay canvas, restore sound and rotation, store
 * the next action in _globalCallback and set _executeCallback, which releases the waiter to run
 * it. Initialize must run first: it registers the listeners and sets up the SDK only once, since
 * the flags are static. A banner asked for before the SDK is ready appears one second after setup.
 */
namespace Briralix {
    using System;
    using System.Collections;
    using AppodealAds.Unity.Api;
    using AppodealAds.Unity.Common;
    using static GameEnums;
    using Briralix.Polygon2d;
    using UnityEngine;
    using Zenject;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Zenject drives it through IInitializable and ILateDisposable, and Appodeal calls the
    /// interstitial and rewarded listener methods once Initialize registers them. Every coroutine
    /// here runs on GlobalCoroutineManager rather than on this component.
    /// </summary>
    public class AdsManager : MonoBehaviour, IInitializable, IDisposable, ILateDisposable, IBannerAdListener, IRewardedVideoAdListener, IInterstitialAdListener {
        public const string PrefabName = "UIAdsManager";
        /// <summary>
        /// Set by the first instance to run Initialize; later instances leave it pointing at that
        /// one.
        /// </summary>
        private static AdsManager _instance;

        /// <summary>
        /// Values are added to Appodeal.INTERSTITIAL to form placement ids. None gives the plain
        /// interstitial placement; the others get a placement in GetPlacement only where the sum
        /// matches a case there, otherwise the empty string.
        /// </summary>
        public enum InterstitialPlacement : byte {
            None,
            StartColoring,
            EndColoring
        }

        /// <summary>
        /// Chooses what CheckAndPlayAds tries: an interstitial, a rewarded video whose reward and
        /// cancel run the same callback, or the rewarded video first with the interstitial as
        /// fallback.
        /// </summary>
        public enum InterstitialType : byte {
            Interstitial,
            Reward,
            RewardOrInterstitial
        }

        /// <summary>
        /// Overlay shown while an ad is awaited and hidden when it closes or times out; it may be
        /// left unassigned, since ShowCanvas and HideCanvas check for null.
        /// </summary>
        [SerializeField] private Canvas _canvas;
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly IAPManager _iapManager;
        [Inject] private readonly SignalBus _signalBus;
        [Inject] private readonly GlobalCoroutineManager _globalCoroutineManager;
        /// <summary>
        /// Optional binding; when absent, the rotation steps are skipped and their continuations
        /// run at once.
        /// </summary>
        [Inject(Optional = true)] private readonly ScreenManager _screenManager;
        /// <summary>
        /// Kept from PlayRewardAd until a close or timeout moves one of them into _globalCallback.
        /// </summary>
        private Action _rewardCallback;
        private Action _rewardCancelCallback;
        /// <summary>
        /// Cleared right after it runs, so the timeout and the shown listener cannot both run it.
        /// </summary>
        private Action _interCallback;
        /// <summary>
        /// Release flag for WaitForCallbackInvokeCoroutine: cleared when the waiter starts, set by
        /// the close and timeout paths after _globalCallback is assigned.
        /// </summary>
        private bool _executeCallback;
        /// <summary>
        /// Action the waiter runs when released; whichever path assigned it last wins.
        /// </summary>
        private Action _globalCallback;
        /// <summary>
        /// Timeout coroutine handles, kept so the shown and closed listeners can stop them before
        /// they fire.
        /// </summary>
        private Coroutine _waitingInterstitialVideo;
        private Coroutine _waitingRewardVideo;

        /// <summary>
        /// _isInitialize is set when the SDK initialize call is made; _isInitialized follows one
        /// second later and gates the banner show and hide calls.
        /// </summary>
        private static bool _isInitialize;
        private static bool _isInitialized;

        private GameEnums.RewardType _rewardType;
        /// <summary>
        /// Id used only inside this class for the booster rewarded placement and its daily limit;
        /// Appodeal is always given REWARDED_VIDEO as the ad type.
        /// </summary>
        private const int BOOSTER_REWARD = 256;
        /// <summary>
        /// Matched in GetPlacement against Appodeal.INTERSTITIAL + placement to select the
        /// game-start and game-left interstitial placements.
        /// </summary>
        private const int INTERSTITIAL_START = 4;
        private const int INTERSTITIAL_LEFT = 5;
        /// <summary>
        /// Starts true so the first HasBannerView read computes it; once false it stays false until
        /// LateDispose resets it.
        /// </summary>
        private bool _hasBanner = true;

        public static AdsManager Instance => _instance;
        public bool HasBannerView {
            get {
                if (_hasBanner) {
                    // Recomputed only while still true, so a banner ruled out by tutorial, remote
                    // config or a subscription is not re-enabled by this getter.
                    _hasBanner = !TutorialManager.Activate && !_gameConfig.GetRemoteConfigBooleanValue(RemoteConfigs.disable_ads) && !_iapManager.HasSubscription();
                }
                return _hasBanner;
            }
        }
        public void Initialize() {
            _hasBanner = HasBannerView;
            // After a subscription purchase the banner hides, and HideBanner's HasBannerView read
            // turns false because HasSubscription is now checked.
            _signalBus.Subscribe<OnBuySubscriptionSignal>(HideBanner);
            // Entered when this is the first instance or the SDK is not set up yet; a later
            // instance after setup only reads HasBannerView and subscribes.
            if (_instance == null || !_isInitialize) {
                if (_instance == null) {
                    DontDestroyOnLoad(gameObject);
                    _instance = this;
                }
                // Tutorial users and subscribers skip SDK setup, leaving _isInitialized false so
                // banner calls do not reach Appodeal; a later Initialize can still set it up.
                if (!_isInitialize && !TutorialManager.Activate && !_iapManager.HasSubscription()) {
                    // Debug builds switch the SDK to test mode with verbose logging.
                    if (DebugModeManager.isDebugBuild) {
                        Appodeal.setTesting(true);
                        Appodeal.setLogLevel(Appodeal.LogLevel.Verbose);
                    }
                    Appodeal.disableLocationPermissionCheck();
                    Appodeal.disableWriteExternalStoragePermissionCheck();
                    Appodeal.muteVideosIfCallsMuted(true);
                    Appodeal.setTabletBanners(DisplayInfo.IsTablet);
                    Appodeal.setBannerBackground(false);
                    Appodeal.setSmartBanners(false);
                    Appodeal.setBannerAnimation(false);
                    // These ad networks are turned off before the initialize call below.
                    Appodeal.disableNetwork("chartboost");
                    Appodeal.disableNetwork("inmobi");
                    Appodeal.disableNetwork("ironsource");
                    Appodeal.disableNetwork("mintegral");
                    Appodeal.disableNetwork("startapp");
                    Appodeal.disableNetwork("my_target");
                    Appodeal.disableNetwork("ogury");
                    Appodeal.disableNetwork("yandex");
                    // Requests the three ad types used here; only interstitial and rewarded
                    // callbacks are registered after it, no banner callbacks.
                    Appodeal.initialize(_gameConfig.AppodealAndroidAppKey, Appodeal.REWARDED_VIDEO | Appodeal.INTERSTITIAL | Appodeal.BANNER, true);
                    Appodeal.setInterstitialCallbacks(this);
                    Appodeal.setRewardedVideoCallbacks(this);
                    _isInitialize = true;
                    _globalCoroutineManager.StartCoroutine(InitializedCoroutine());
                }
            }
        }
        /// <summary>
        /// Marks the SDK usable after a fixed one-second delay. ShowBanner only calls Appodeal.show
        /// when it flips _currentBannerStatus from false to true, so the flag is cleared first to
        /// let a banner requested earlier actually appear.
        /// </summary>
        private IEnumerator InitializedCoroutine() {
            yield return new WaitForSeconds(1f);
            _isInitialized = true;
            if (_currentBannerStatus) {
                _currentBannerStatus = false;
                ShowBanner();
            }
        }

        public void Dispose() { }
        /// <summary>
        /// Resets the cached banner flag so the next HasBannerView read recomputes it.
        /// </summary>
        public void LateDispose() {
            _hasBanner = true;
        }
        public void CheckAndPlayAds(bool ads, InterstitialPlacement placement, InterstitialType type, Action callback) {
            CheckAndPlayAds(ads, (byte) placement, type, callback);
        }
        /// <summary>
        /// With ads false, or nothing available for the chosen type, the callback runs at once;
        /// otherwise it runs from the ad flow. Example: RewardOrInterstitial with no rewarded video
        /// loaded but an interstitial ready plays the interstitial.
        /// </summary>
        public void CheckAndPlayAds(bool ads, byte placement, InterstitialType type, Action callback) {
            if (ads) {
                switch (type) {
                    case InterstitialType.Interstitial:
                        if (CanInterstitial(placement)) {
                            PlayInterstitial(placement, callback);
                            return;
                        }
                        break;
                    case InterstitialType.Reward:
                        // The same callback is passed as reward and cancel, so the caller
                        // continues whether or not the video is watched.
                        if (CanFakeInterRewardAd(placement)) {
                            PlayFakeInterRewardAd(placement, callback, callback);
                            return;
                        }
                        break;
                    case InterstitialType.RewardOrInterstitial:
                        if (CanFakeInterRewardAd(placement)) {
                            PlayFakeInterRewardAd(placement, callback, callback);
                            return;
                        }
                        if (CanInterstitial(placement)) {
                            PlayInterstitial(placement, callback);
                            return;
                        }
                        break;
                }
            }
            callback();
        }

        #region Intesrstitial

        /// <summary>
        /// Debug builds skip the ad and continue at once. Otherwise the callback is stored and runs
        /// on the first of onInterstitialShown or the WaitingInterstitialVideo timeout, so the game
        /// continues while the ad is on screen; if nothing can be shown, it runs here and is
        /// cleared.
        /// </summary>
        public void PlayInterstitial(byte placement, Action callback) {
            DebugManager.LogFormat("PlayInterstitial: {0} {1}", Appodeal.INTERSTITIAL, placement);
            if (DebugModeManager.isDebugBuild) {
                callback();
                return;
            }
            _interCallback = callback;
            if (!ShowInterstitial(placement)) {
                DebugManager.LogWarning("ShowInterstitial");
                _interCallback();
                _interCallback = null;
            }
        }
        public bool CanInterstitial(byte placement) {
            // Needs a loaded interstitial and SDK permission for this placement's name.
            if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) && Appodeal.canShow(Appodeal.INTERSTITIAL, GetPlacement(Appodeal.INTERSTITIAL + placement))) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Remote disable_ads blocks the show even with a loaded ad; CanInterstitial itself does
        /// not check that flag.
        /// </summary>
        private bool ShowInterstitial(byte placement) {
            if (_gameConfig.GetRemoteConfigBooleanValue(RemoteConfigs.disable_ads)) {
                return false;
            }
            if (CanInterstitial(placement)) {
                // The timeout and the shared waiter start before Appodeal.show, so the shown and
                // closed listeners find them running.
                _waitingInterstitialVideo = _globalCoroutineManager.StartCoroutine(WaitingInterstitialVideo());
                StartWaitingCallbackInvoke();
                Appodeal.show(Appodeal.INTERSTITIAL, GetPlacement(Appodeal.INTERSTITIAL + placement));
                return true;
            }
            return false;
        }

        #endregion

        #region Reward

        /// <summary>
        /// Each overload picks an id that selects both the daily limit checked and the placement
        /// name.
        /// </summary>
        public bool CanRewardAd() {
            return CanRewardAd(Appodeal.REWARDED_VIDEO);
        }
        public bool CanFakeInterRewardAd(byte placement) {
            return CanRewardAd(Appodeal.INTERSTITIAL + placement);
        }
        public bool CanBoosterRewardAd() {
            return CanRewardAd(BOOSTER_REWARD);
        }
        /// <summary>
        /// Limits apply only when the stored counts are stamped today; counts from an earlier day
        /// are ignored because PlayRewardAd resets them on the next play. Example: with
        /// image_unlock_reward_limit_per_day at 3 and a count of 3 stamped today, REWARDED_VIDEO
        /// returns false, while a fake interstitial id has no limit case and falls through.
        /// </summary>
        private bool CanRewardAd(int id) {
            if (_gameConfig.GetRemoteConfigBooleanValue(RemoteConfigs.disable_ads)) {
                return false;
            }
            if (_runtimeGameConfig.RewardedLimit.Timestamp == DateTime.Today) {
                switch (id) {
                    case Appodeal.REWARDED_VIDEO:
                        if (_runtimeGameConfig.RewardedLimit.GetValue(RemoteConfigs.image_unlock_reward_limit_per_day) >= _gameConfig.GetRemoteConfigValue<int>(RemoteConfigs.image_unlock_reward_limit_per_day)) {
                            return false;
                        }
                        break;
                    case BOOSTER_REWARD:
                        if (_runtimeGameConfig.RewardedLimit.GetValue(RemoteConfigs.booster_unlock_reward_limit_per_day) >= _gameConfig.GetRemoteConfigValue<int>(RemoteConfigs.booster_unlock_reward_limit_per_day)) {
                            return false;
                        }
                        break;
                }
            }
            // Debug builds report availability without asking the SDK, once the limits pass.
            if (DebugModeManager.isDebugBuild) {
                return true;
            }
            // All rewarded variants use the REWARDED_VIDEO ad type and differ only in placement
            // name.
            return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && Appodeal.canShow(Appodeal.REWARDED_VIDEO, GetPlacement(id));
        }
        public void PlayRewardAd(Action rewardCallback, Action cancelCallback = null) {
            PlayRewardAd(GameEnums.RewardType.UNLOCK_IMAGE, rewardCallback, Appodeal.REWARDED_VIDEO, cancelCallback);
        }
        public void PlayFakeInterRewardAd(byte placement, Action rewardCallback, Action cancelCallback = null) {
            PlayRewardAd(GameEnums.RewardType.FAKE_INTER, rewardCallback, Appodeal.INTERSTITIAL + placement, cancelCallback);
        }
        public void PlayBoosterRewardAd(Action rewardCallback, Action cancelCallback = null) {
            PlayRewardAd(GameEnums.RewardType.GET_BOOSTER, rewardCallback, BOOSTER_REWARD, cancelCallback);
        }
        /// <summary>
        /// The play is counted before the video is shown, so a cancelled or timed-out video still
        /// uses one of the day's allowed plays.
        /// </summary>
        private void PlayRewardAd(GameEnums.RewardType type, Action rewardCallback, int id, Action cancelCallback) {
            _rewardType = type;
            DebugManager.LogFormat("PlayBoosterRewardAd: {0}", id);
            // First play of a new day resets both counters and counts this play as 1. Example: an
            // image count of 3 from yesterday becomes 1 after today's first image unlock, and the
            // booster count becomes 0.
            if (_runtimeGameConfig.RewardedLimit.Timestamp != DateTime.Today) {
                _runtimeGameConfig.RewardedLimit.Timestamp = DateTime.Today;
                _runtimeGameConfig.RewardedLimit.SetValue(RemoteConfigs.image_unlock_reward_limit_per_day, 0);
                _runtimeGameConfig.RewardedLimit.SetValue(RemoteConfigs.booster_unlock_reward_limit_per_day, 0);
                switch (id) {
                    case Appodeal.REWARDED_VIDEO:
                        _runtimeGameConfig.RewardedLimit.SetValue(RemoteConfigs.image_unlock_reward_limit_per_day, 1);
                        break;
                    case BOOSTER_REWARD:
                        _runtimeGameConfig.RewardedLimit.SetValue(RemoteConfigs.booster_unlock_reward_limit_per_day, 1);
                        break;
                }
            } else {
                switch (id) {
                    case Appodeal.REWARDED_VIDEO:
                        _runtimeGameConfig.RewardedLimit.IncValue(RemoteConfigs.image_unlock_reward_limit_per_day, 1);
                        break;
                    case BOOSTER_REWARD:
                        _runtimeGameConfig.RewardedLimit.IncValue(RemoteConfigs.booster_unlock_reward_limit_per_day, 1);
                        break;
                }
            }
            // Persisted before the video starts, so the updated count is stored first.
            _runtimeGameConfig.SaveUserData(true);
            _rewardCallback = rewardCallback;
            _rewardCancelCallback = cancelCallback;
            // Debug builds grant the reward at once; the cancel callback is not called.
            if (DebugModeManager.isDebugBuild) {
                _rewardCallback();
                return;
            }
            ShowRewardedVideo(id);
        }
        private void ShowRewardedVideo(int id) {
            // The timeout is GetAdsWhiteScreenTime with closeReward false; if onRewardedVideoShown
            // does not stop it first, the caller's cancel callback runs.
            Action show = () => {
                _waitingRewardVideo = _globalCoroutineManager.StartCoroutine(WaitingRewardVideoCoroutine(_gameConfig.GetAdsWhiteScreenTime, false));
                StartWaitingCallbackInvoke();
                Appodeal.show(Appodeal.REWARDED_VIDEO, GetPlacement(id));
            };
            // Rotation is unlocked for the video, where a ScreenManager is bound, and restored in
            // OnRewardedVideoHide.
            if (_screenManager == null) show(); else _screenManager.SupportAllOrientation(show);
        }

        #endregion

        #region Banner

        /// <summary>
        /// True while a banner is wanted, even before the SDK is ready; InitializedCoroutine reads
        /// it to show a banner asked for during setup.
        /// </summary>
        private bool _currentBannerStatus;

        /// <summary>
        /// Calling again while already shown only refires the signal. Before _isInitialized, or in
        /// debug builds, the flag is set without an SDK call.
        /// </summary>
        public void ShowBanner() {
            DebugManager.LogFormat("ShowBanner: HasBannerView = {0} / _currentBannerStatus = {1}", HasBannerView, _currentBannerStatus);
            if (!HasBannerView) {
                // Listeners still hear of the request, with the second argument false because
                // banners are not allowed.
                _signalBus.Fire(new AdsBannerViewSignal(true, false));
                return;
            }
            if (!_currentBannerStatus) {
                _currentBannerStatus = true;
                if (!DebugModeManager.isDebugBuild && _isInitialized) {
                    Appodeal.show(Appodeal.BANNER_BOTTOM, GetPlacement(Appodeal.BANNER_BOTTOM));
                }
            }
            _signalBus.Fire(new AdsBannerViewSignal(true, true));
        }
        /// <summary>
        /// Fires the signal even when no banner was showing, passing HasBannerView as the second
        /// argument.
        /// </summary>
        public void HideBanner() {
            DebugManager.LogFormat("HideBanner: _currentBannerStatus = {0}", _currentBannerStatus);
            if (_currentBannerStatus) {
                _currentBannerStatus = false;
                if (_isInitialized) {
                    Appodeal.hide(Appodeal.BANNER_BOTTOM);
                }
            }
            _signalBus.Fire(new AdsBannerViewSignal(false, HasBannerView));
        }
        /// <summary>
        /// Maps an internal id to a phone or tablet placement name from GameConfig; ids without a
        /// case, such as an interstitial sum matching none of the constants, return string.Empty.
        /// </summary>
        private string GetPlacement(int id) {
            switch (id) {
                case Appodeal.BANNER_BOTTOM:
                    return _gameConfig.GetPlacement(DisplayInfo.IsPhone ? Placements.Banner_phone : Placements.Banner_tablet);
                case Appodeal.INTERSTITIAL:
                    return _gameConfig.GetPlacement(DisplayInfo.IsPhone ? Placements.InterTap_phone : Placements.InterTap_tablet);
                case INTERSTITIAL_START:
                    return _gameConfig.GetPlacement(DisplayInfo.IsPhone ? Placements.InterGameStart_phone : Placements.InterGameStart_tablet);
                case INTERSTITIAL_LEFT:
                    return _gameConfig.GetPlacement(DisplayInfo.IsPhone ? Placements.InterGameLeft_phone : Placements.InterGameLeft_tablet);
                case Appodeal.REWARDED_VIDEO:
                    return _gameConfig.GetPlacement(DisplayInfo.IsPhone ? Placements.Rewarded_phone : Placements.Rewarded_tablet);
                case BOOSTER_REWARD:
                    return _gameConfig.GetPlacement(DisplayInfo.IsPhone ? Placements.Rewarded_booster_phone : Placements.Rewarded_booster_tablet);
                default:
                    return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Handle of the single shared waiter; null when none is running.
        /// </summary>
        private Coroutine _waitForCallbackInvokeCoroutine;
        /// <summary>
        /// Starts the waiter only if none is running, so a second show joins the pending one
        /// instead of starting another.
        /// </summary>
        private void StartWaitingCallbackInvoke() {
            if (_waitForCallbackInvokeCoroutine == null) {
                _waitForCallbackInvokeCoroutine = _globalCoroutineManager.StartCoroutine(WaitForCallbackInvokeCoroutine());
            }
        }
        /// <summary>
        /// Clears the release flag, waits for a close or timeout path to set it, then runs whatever
        /// _globalCallback holds at that moment. The handle is nulled last so the next show starts
        /// a fresh waiter.
        /// </summary>
        private IEnumerator WaitForCallbackInvokeCoroutine() {
            _executeCallback = false;
            yield return new WaitUntil(() => { return _executeCallback; });
            if (_globalCallback != null) {
                _globalCallback();
            }
            _waitForCallbackInvokeCoroutine = null;
        }

        #region Страничная хрень

        public void onBannerLoaded(bool isPrecache) {
            DebugManager.Log("onBannerLoaded: " + isPrecache);
        }
        public void onBannerFailedToLoad() {
            DebugManager.Log("onBannerFailedToLoad");
        }
        public void onBannerShown() {
            DebugManager.Log("onBannerShown");
        }
        public void onBannerClicked() {
            AnalyticsManager.LogBannerAdClick();
            DebugManager.Log("onBannerClicked");
        }
        public void onBannerExpired() {
            DebugManager.LogWarning("onBannerExpired");
        }
        public void onRewardedVideoLoaded(bool precache) {
            _signalBus.Fire<OnRewardedVideoLoadedSignal>();
            DebugManager.Log("onRewardedVideoLoaded: " + precache);
        }
        public void onRewardedVideoFailedToLoad() {
            DebugManager.LogWarning("onRewardedVideoFailedToLoad");
        }
        /// <summary>
        /// Keeps the overlay up while the video is awaited; a timeout of zero or less skips the
        /// wait. closeReward asks the SDK to hide the video before cancelling.
        /// </summary>
        private IEnumerator WaitingRewardVideoCoroutine(float timeout, bool closeReward) {
            ShowCanvas();
            if (timeout > 0) {
                yield return new WaitForSeconds(timeout);
            }
            if (closeReward) {
                Appodeal.hide(Appodeal.REWARDED_VIDEO);
            }
            // A video that never showed cancels; one that did is decided when it closes.
            OnRewardedVideoHide(() => {
                // Both callbacks are cleared so a later close event has no stored action to hand
                // on.
                _globalCallback = _rewardCancelCallback;
                _rewardCallback = null;
                _rewardCancelCallback = null;
                _executeCallback = true;
            });
            DebugManager.Log("Rewarded video not loaded");
        }
        /// <summary>
        /// Handles an interstitial that does not report shown within GetAdsWhiteScreenTime: hides
        /// the overlay and lets the caller continue.
        /// </summary>
        private IEnumerator WaitingInterstitialVideo() {
            ShowCanvas();
            yield return new WaitForSeconds(_gameConfig.GetAdsWhiteScreenTime);
            HideCanvas();
            _waitingInterstitialVideo = null;
            if (_interCallback != null) {
                _interCallback();
                _interCallback = null;
            }
        }
        /// <summary>
        /// Stopping the timeout here keeps a shown video from being treated as cancelled.
        /// </summary>
        public void onRewardedVideoShown() {
            if (_waitingRewardVideo != null) {
                _globalCoroutineManager.StopCoroutine(_waitingRewardVideo);
                _waitingRewardVideo = null;
            }
            // Sound stays paused, and the overlay stays, until OnRewardedVideoHide at the close.
            AudioManager.Pause();
            _signalBus.Fire<OnRewardedVideoShowSignal>();
            AnalyticsManager.LogRewardedAdShow(_rewardType);
            DebugManager.Log("onRewardedVideoShown");
        }

        /// <summary>
        /// Set by onRewardedVideoFinished; either it or the close event's finished argument grants
        /// the reward, and it is cleared only on that path.
        /// </summary>
        private bool _onRewardedVideoFinished;
        /// <summary>
        /// Also stops the timeout, covering a close that arrives without a shown event.
        /// </summary>
        public void onRewardedVideoClosed(bool finished) {
            if (_waitingRewardVideo != null) {
                _globalCoroutineManager.StopCoroutine(_waitingRewardVideo);
                _waitingRewardVideo = null;
            }
            DebugManager.LogFormat("onRewardedVideoClosed: {0}", finished);
            OnRewardedVideoHide(() => {
                // Example: finished false, but onRewardedVideoFinished already ran, still grants
                // the reward.
                if (_onRewardedVideoFinished || finished) {
                    _onRewardedVideoFinished = false;
                    AnalyticsManager.LogRewardedAdSuccess(_rewardType);
                    _globalCallback = _rewardCallback;
                    _rewardCallback = null;
                    _executeCallback = true;
                } else {
                    _globalCallback = _rewardCancelCallback;
                    _rewardCancelCallback = null;
                    _executeCallback = true;
                }
            });

        }
        public void onRewardedVideoExpired() {
            DebugManager.LogWarning("onRewardedVideoExpired");
        }
        public void onRewardedVideoClicked() {
            AnalyticsManager.LogRewardedClick(_rewardType);
            DebugManager.LogWarning("onRewardedVideoClicked");
        }
        /// <summary>
        /// Shared by the timeout and close paths; each passes the callback that decides the
        /// reward or the cancel.
        /// </summary>
        private void OnRewardedVideoHide(Action callback = null) {
            // Overlay hide, sound resume and the deciding callback run together after rotation is
            // reset, or at once without a ScreenManager.
            Action hide = () => {
                HideCanvas();
                AudioManager.UnPause();
                AdvancedMethods.SafeInvoke(callback);
            };
            if (_screenManager == null) hide(); else _screenManager.ResetAutorotate(hide);
        }
        public void onRewardedVideoFinished(double amount, string name) {
            _onRewardedVideoFinished = true;
            DebugManager.LogFormat("onRewardedVideoFinished: amount = {0}; name = {1}", amount, name);
        }

        /// <summary>
        /// True from onInterstitialShown until onInterstitialClosed; rewarded videos do not change
        /// it.
        /// </summary>
        public static bool IsAdPlaying { get; private set; }

        public void onInterstitialLoaded(bool isPrecache) {
            DebugManager.LogFormat("onInterstitialLoaded: {0}", isPrecache);
        }
        public void onInterstitialFailedToLoad() {
            DebugManager.LogWarning("onInterstitialFailedToLoad");
        }
        /// <summary>
        /// Stops the timeout, then lets the caller continue at once, before the ad is closed.
        /// </summary>
        public void onInterstitialShown() {
            if (_waitingInterstitialVideo != null) {
                _globalCoroutineManager.StopCoroutine(_waitingInterstitialVideo);
                _waitingInterstitialVideo = null;
            }
            ExecuteInterstitialCallback();
            AnalyticsManager.LogInterAdShow();
            DebugManager.Log("onInterstitialShown");
        }
        /// <summary>
        /// Marks an ad as playing and runs the stored interstitial action once, clearing it so the
        /// timeout cannot run it again.
        /// </summary>
        private void ExecuteInterstitialCallback() {
            IsAdPlaying = true;
            if (_interCallback != null) {
                _interCallback();
                _interCallback = null;
            }
        }
        /// <summary>
        /// Cleanup runs in a coroutine so the half-second delay can pass before the overlay is
        /// hidden.
        /// </summary>
        public void onInterstitialClosed() {
            _globalCoroutineManager.StartCoroutine(InterstitialHideCallback());
            DebugManager.Log("onInterstitialClosed");
        }
        /// <summary>
        /// Sets _globalCallback to fire OnInterstitialClosedSignal, then after 0.5 s hides the
        /// overlay and releases the shared waiter, which fires the signal. The caller's own action
        /// already ran on show or timeout.
        /// </summary>
        private IEnumerator InterstitialHideCallback() {
            if (_waitingInterstitialVideo != null) {
                _globalCoroutineManager.StopCoroutine(_waitingInterstitialVideo);
                _waitingInterstitialVideo = null;
            }
            IsAdPlaying = false;
            _globalCallback = () => { _signalBus.Fire<OnInterstitialClosedSignal>(); };
            yield return new WaitForSeconds(.5f);
            HideCanvas();
            _executeCallback = true;
        }
        public void onInterstitialClicked() {
            AnalyticsManager.LogInterAdClick();
            DebugManager.Log("onInterstitialClicked");
        }
        public void onInterstitialExpired() {
            DebugManager.LogWarning("onInterstitialExpired");
        }
        /// <summary>
        /// Both canvas helpers accept an unassigned canvas and only toggle when the state differs.
        /// </summary>
        private void ShowCanvas() {
            DebugManager.Log("ShowCanvas");
            if (_canvas != null && !_canvas.enabled) {
                _canvas.enabled = true;
            }
        }
        private void HideCanvas() {
            DebugManager.Log("HideCanvas");
            if (_canvas != null && _canvas.enabled) {
                _canvas.enabled = false;
            }
        }

        #endregion
    }
}
