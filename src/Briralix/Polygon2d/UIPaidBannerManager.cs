/*
 * Shows one paid subscription banner at a time over a blur, on top of the scroll-snap banner base.
 * Awake hides each banner in _banners and _otherBanners and wires its close and buy buttons. The
 * public Open methods pick a banner by cached random index, by name or by role, and all end in the
 * protected OpenBanner, which hides the other listed banners, activates the chosen one and keeps
 * the caller's close callback. The OnOpen and OnClose handlers show or close that banner and the
 * blur, and the callback gets true after a purchase or false on close.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using Briralix.Localization;

namespace Briralix.Polygon2d
{
    public class UIPaidBannerManager : UIScrollSnapBanner, IDisposable
    {
        public new const string PrefabName = "UIPaidBanner";
        private static UIPaidBannerManager _instance;
        public static UIPaidBannerManager Instance => _instance;

        [SerializeField] private List<UIPaidBanner> _banners;
        [SerializeField] private List<UIPaidBanner> _otherBanners;
        [SerializeField] private UIPaidBanner _specialBanners;
        [SerializeField] private UIPaidBanner _unlimitedBoosterBanner;
        [SerializeField] private UIPaidBanner _afterGdprBanner;
        [Inject] private readonly UIBlackoutImage _blur;
        [Inject] private readonly LocalizationManager _localizationManager;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly UICamera _uiCamera;

        /// <summary>
        /// Holds the callback of the current opening; it is cleared after each call so one opening
        /// does not invoke it twice.
        /// </summary>
        private Action<bool> _closeCallback;
        /// <summary>
        /// Starts true so the first pick rolls; GetBannerIndex then keeps that index until a resume
        /// after more than an hour sets this again.
        /// </summary>
        private bool _randomizeIndex = true;
        private UIPaidBanner _lastOpenBanner;
        private bool _opened;
        private int _randomBannerIndex;
        protected DateTime _pauseDateTime;

        protected override void Awake()
        {
            base.Awake();

            foreach (var banner in _banners)
            {
                InitializeBanner(banner);
            }

            foreach (var banner in _otherBanners)
            {
                InitializeBanner(banner);
            }

            OnOpen += OnOpenBanner;
            OnClose += OnCloseBanner;
            _signalBus.Subscribe<OnBuySubscriptionCancelSignal>(OnBuySubscriptionCancel);
        }

        /// <summary>
        /// Starts the banner hidden and routes its close button, after the button sound, to
        /// CloseBanner and its buy button to BuySubscription.
        /// </summary>
        private void InitializeBanner(UIPaidBanner banner)
        {
            banner.DisableWindow();
            banner.SetCloseCallback(() => {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                CloseBanner();
            });
            banner.SetBuyAction(BuySubscription);
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // The canvas is bound to the injected UI camera on every instance, before the
            // singleton check.
            GetComponent<Canvas>().worldCamera = _uiCamera.Camera;

            // Only the first instance becomes Instance and persists across scenes, and only it
            // checks the one-time after-GDPR banner.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
                
                // All five conditions must hold; the user-prefs flag is set before opening, so
                // this path does not show the banner again while the flag stays set.
                if (_runtimeGameConfig.UserData.AppVersion == Application.version &&
                    TutorialManager.Activate && 
                    _runtimeGameConfig.Configs.GetShowBannerAfterGdpr && 
                    iapManager.NonSubscriptions() && 
                    !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.show_after_gdpr_banner))
                {
                    UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.show_after_gdpr_banner, true);
                    OpenAfterGdprBanner(_ => { }, GameEnums.BannerPlacements.after_gdpr);
                    // Returning skips the DefaultProduct check below, so this call does not
                    // request the after-GDPR banner a second time.
                    return;
                }
            }
        
            // Reached by later instances and by the first one when the GDPR conditions fail; any
            // DefaultProduct other than None opens the after-GDPR banner with a no-op callback.
            if (IAPNativeManager.DefaultProduct != IAPNativeManager.DefaultProductType.None)
            {
                OpenAfterGdprBanner(_ => { }, GameEnums.BannerPlacements.after_gdpr);
            }
        }

        public void Dispose()
        {
            CloseBanner();
            if (_disableIfClose) DisableWindow();
        }

        public void OpenBanner(Action<bool> closeCallback, GameEnums.BannerPlacements placement)
        {
            // The index comes from GetBannerIndex, so repeated calls show the same banner until
            // the index is re-rolled.
            OpenBanner(_banners[GetBannerIndex()], closeCallback, placement);
        }

        public virtual void OpenBanner(string bannerId, Action<bool> closeCallback, GameEnums.BannerPlacements placement)
        {
            // Matches by GameObject name, searching _banners before _otherBanners and taking the
            // first match; an unknown id falls back to the indexed banner from _banners.
            if (_banners.Any(i => i.name == bannerId))
            {
                OpenBanner(_banners.Find(i => i.name == bannerId), closeCallback, placement);
            }
            else if (_otherBanners.Any(i => i.name == bannerId))
            {
                OpenBanner(_otherBanners.Find(i => i.name == bannerId), closeCallback, placement);
            }
            else
            {
                OpenBanner(closeCallback, placement);
            }
        }

        public void OpenSpecialBanner(Action<bool> closeCallback, GameEnums.BannerPlacements placement)
        {
            OpenBanner(_specialBanners, closeCallback, placement);
        }

        public void OpenUnlimitedBoostersBanner(Action<bool> closeCallback, GameEnums.BannerPlacements placement)
        {
            OpenBanner(_unlimitedBoosterBanner, closeCallback, placement);
        }

        public void OpenAfterGdprBanner(Action<bool> closeCallback, GameEnums.BannerPlacements placement)
        {
            OpenBanner(_afterGdprBanner, closeCallback, placement);
        }

        protected virtual void OpenBanner(UIPaidBanner obanner, Action<bool> closeCallback, GameEnums.BannerPlacements placement)
        {
            // While a banner is open, further requests are dropped and their callbacks are never
            // called.
            if (_opened) return;
            
            _placement = placement;

            // Hides every other listed banner so only the chosen one can show.
            foreach (var banner in _banners)
            {
                if (banner != obanner) banner.DisableWindow();
            }

            foreach (var banner in _otherBanners)
            {
                if (banner != obanner) banner.DisableWindow();
            }

            _lastOpenBanner = obanner;
            // _id comes from the banner's ActivateBanner, which is given the result of
            // iapManager.NonSubscriptions() and the coroutine manager.
            _id = obanner.ActivateBanner(iapManager.NonSubscriptions(), _coroutineManager);
            _closeCallback = closeCallback;
            // _opened itself is set in OnOpenBanner, the OnOpen handler subscribed in Awake, not
            // here.
            OpenBanner();
        }

        protected override void OnIAPInitialize(bool status)
        {
            base.OnIAPInitialize(status);

            foreach (var banner in _banners)
            {
                // Each listed banner gets the store data and the status; null entries are skipped
                // inside InitializeStoreDataBanner.
                InitializeStoreDataBanner(banner, status);
            }

            foreach (var banner in _otherBanners)
            {
                InitializeStoreDataBanner(banner, status);
            }
        }
        
        protected virtual void InitializeStoreDataBanner(UIPaidBanner banner, bool active)
        {
            if (banner != null)
            {
                banner.InitializeStoreDataBanner(_gameConfig, _runtimeGameConfig, _localizationManager, iapManager, active);
            }
        }

        protected override void OnBuySubscription()
        {
            // Reports true and clears the callback before the base runs, so a close that follows
            // does not also report false.
            _closeCallback?.Invoke(true);
            _closeCallback = null;
            
            base.OnBuySubscription();
        }

        private void OnCloseBanner()
        {
            // Clearing _opened lets the next OpenBanner request through; then the window closes,
            // the blur goes and the caller hears false.
            _opened = false;

            if (_lastOpenBanner != null)
            {
                _lastOpenBanner.CloseWindow();
            }

            _blur.Deactivate();
            _closeCallback?.Invoke(false);
            _closeCallback = null;
        }

        private void OnOpenBanner()
        {
            _opened = true;

            if (_lastOpenBanner != null)
            {
                _lastOpenBanner.OpenWindow();
            }

            _blur.Activate();
        }

        private void OnBuySubscriptionCancel()
        {
            // Closes only when the open banner opts in through CloseIfSubscriptionCancel.
            if (_lastOpenBanner != null && _lastOpenBanner.CloseIfSubscriptionCancel)
            {
                CloseBanner();
            }
        }

        private int GetBannerIndex()
        {
            // The index is re-rolled when _randomizeIndex is set, or on every call in a debug
            // build; otherwise the cached one is returned.
            if (DebugModeManager.isDebugBuild || _randomizeIndex)
            {
                if (iapManager.NonSubscriptions())
                {
                    // Integer Random.Range excludes its upper bound, so any valid index of
                    // _banners can come out.
                    _randomBannerIndex = UnityEngine.Random.Range(0, _banners.Count);
                }
                else
                {
                    // Otherwise the pick is limited to banners whose IsFree is false and mapped
                    // back to its position in _banners; with only the second of three banners not
                    // free, the list holds it alone, Range(0, 1) gives 0 and IndexOf gives 1.
                    var freeBanners = _banners.Where(i => !i.IsFree).ToList();

                    _randomBannerIndex = UnityEngine.Random.Range(0, freeBanners.Count);
                    _randomBannerIndex = _banners.IndexOf(freeBanners[_randomBannerIndex]);
                }

                _randomizeIndex = false;
            }

            return _randomBannerIndex;
        }
        
        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                // _pauseDateTime starts at DateTime.MinValue, so a resume with no recorded pause
                // also counts as over an hour.
                if (DateTime.UtcNow - _pauseDateTime > TimeSpan.FromHours(1))
                {
                    _randomizeIndex = true;
                }
                
                // The open banner decides from the pause time whether it should close on resume.
                if (_lastOpenBanner != null && _lastOpenBanner.CloseIfUnpauseApplication(_pauseDateTime))
                {
                    CloseBanner();
                }
            }
            else
            {
                _pauseDateTime = DateTime.UtcNow;
            }
        }
    }
}
