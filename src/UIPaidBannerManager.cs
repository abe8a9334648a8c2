/*
 * Coordinates the purchase popups: two lists of banners plus three single ones. Awake wires each
 * listed banner's close and buy handlers, and Initialize claims the static instance and may show
 * the post-GDPR banner once. Opening a banner hides the other listed banners and stores the
 * caller's callback, which is called with true after a purchase or false on close, then cleared.
 * Store readiness pushes prices into the listed banners. Pause handling redraws the random banner
 * after long pauses and closes banners whose rules ask for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Extensions;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;

public class UIPaidBannerManager : UIScrollSnapBanner, IDisposable
{
    public const string PrefabName = "UIPaidBanner";
    /// <summary>
    /// Set only by the first Initialize call, and that object also survives scene loads.
    /// </summary>
    private static UIPaidBannerManager _instance;
    /// <summary>
    /// While true, the next GetBannerIndex draws a new banner. It starts true and is set again
    /// after a pause of more than an hour.
    /// </summary>
    private bool _randomizeIndex = true;
    [SerializeField] private List<UIPaidBanner> _banners;
    [SerializeField] private List<UIPaidBanner> _otherBanners;
    /// <summary>
    /// The three single banners get no wiring in Awake, no store data and no disabling on open
    /// unless they are also listed in _banners or _otherBanners.
    /// </summary>
    [SerializeField] private UIPaidBanner _specialBanners;
    [SerializeField] private UIPaidBanner _unlimitedBoosterBanner;
    [SerializeField] private UIPaidBanner _afterGdprBanner;
    [Inject] private readonly UIBlackoutImage _blur;
    [Inject] private readonly LocalizationManager _localizationManager;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly UICamera _uiCamera;

    private Action<bool> _closeCallback;
    private UIPaidBanner _lastOpenBanner;
    private int _randomBannerIndex;

    protected DateTime _pauseDateTime;

    public static UIPaidBannerManager Instance
    {
        get { return _instance; }
    }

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
        UIScrollSnapBanner.OnOpenBannerAction += OnOpenBanner;
        UIScrollSnapBanner.OnCloseBannerAction += OnCloseBanner;
        _signalBus.Subscribe<OnBuySubscriptionCancelSignal>(OnBuySubscriptionCancel);
    }

    private void InitializeBanner(UIPaidBanner banner)
    {
        banner.DisableWindow();
        banner.SetCloseCallback(() =>
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.ClosePopup);
            CloseBanner();
        });
        banner.SetBuyAction(BuySubscription);
    }

    public override void Initialize()
    {
        base.Initialize();
        GetComponent<Canvas>().worldCamera = _uiCamera.Camera;
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            // The preference is saved before opening, so the post-GDPR banner shows only once. Its
            // no-op callback ignores the result.
            if (_runtimeGameConfig.UserData.AppVersion == Application.version &&
                _runtimeGameConfig.Configs.GetShowBannerAfterGdpr && iapManager.NonSubscriptions() && 
                !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.IsShowBannerAfterGdpr))
            {
                UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.IsShowBannerAfterGdpr, true, true);
                OpenAfterGdprBanner(_ => {}, GameEnums.BannerPlacements.after_gdpr);
            }
        }
    }

    public void Dispose()
    {
        CloseBanner();
        if (_disableIfClose)
        {
            DisableWindow();
        }
    }

    public void OpenBanner(Action<bool> closeCallback, GameEnums.BannerPlacements placement)
    {
        OpenBanner(_banners[GetBannerIndex()], closeCallback, placement);
    }

    /// <summary>
    /// Searches _banners first, then _otherBanners. An unknown id falls back to the banner chosen
    /// by GetBannerIndex.
    /// </summary>
    public virtual void OpenBanner(string bannerId, Action<bool> closeCallback, GameEnums.BannerPlacements placement)
    {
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

    /// <summary>
    /// Every other listed banner is disabled, so only the chosen one shows. A callback from an
    /// earlier open that hasn't fired yet is replaced without being called.
    /// </summary>
    protected virtual void OpenBanner(UIPaidBanner obanner, Action<bool> closeCallback, GameEnums.BannerPlacements placement)
    {
        _placement = placement;
        foreach (var banner in _banners)
        {
            if (banner != obanner)
            {
                banner.DisableWindow();
            }
        }
        foreach (var banner in _otherBanners)
        {
            if (banner != obanner)
            {
                banner.DisableWindow();
            }
        }
        _lastOpenBanner = obanner;
        // _id receives the banner's name, the same id its buy buttons pass.
        _id = obanner.ActivateBanner(iapManager.NonSubscriptions(), _coroutineManager);
        _closeCallback = closeCallback;
        base.OpenBanner();
    }

    /// <summary>
    /// With status false, each button's SetStatus plays its loader and hides its texts.
    /// </summary>
    protected override void OnIAPInitialize(bool status)
    {
        base.OnIAPInitialize(status);
        foreach (var banner in _banners)
        {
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
        // The callback is cleared before the base call, so a close that follows calls nothing and
        // the caller hears true only once.
        if (_closeCallback != null)
        {
            _closeCallback(true);
            _closeCallback = null;
        }
        base.OnBuySubscription();
    }

    private void OnCloseBanner()
    {
        _blur.Deactivate();
        if (_closeCallback != null)
        {
            _closeCallback(false);
            _closeCallback = null;
        }
    }

    private void OnOpenBanner()
    {
        _blur.Activate();
    }

    private void OnBuySubscriptionCancel()
    {
        // A cancel signal closes the last opened banner only if that banner has
        // CloseIfSubscriptionCancel set.
        if (_lastOpenBanner != null && _lastOpenBanner.CloseIfSubscriptionCancel)
        {
            CloseBanner();
        }
    }

    private int GetBannerIndex()
    {
        // Debug builds draw on every call. Otherwise the drawn index is kept until _randomizeIndex
        // is set again.
        if (DebugModeManager.isDebugBuild || _randomizeIndex)
        {
            if (iapManager.NonSubscriptions())
            {
                _randomBannerIndex = UnityEngine.Random.Range(0, _banners.Count);
            }
            else
            {
                // Only non-free banners can be picked, and the pick is mapped back to its _banners
                // index. With [free A, B, C], a draw of 1 gives C, index 2.
                var banners = _banners.Where(i => !i.IsFree).ToList();
                _randomBannerIndex = UnityEngine.Random.Range(0, banners.Count);
                _randomBannerIndex = _banners.IndexOf(banners[_randomBannerIndex]);
            } 
            _randomizeIndex = false;
        }
        
        return _randomBannerIndex;
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            // Resuming after more than an hour redraws the banner on the next open. The banner's
            // own rule decides whether to close it now.
            if (DateTime.UtcNow - _pauseDateTime > TimeSpan.FromHours(1))
            {
                _randomizeIndex = true;
            }
            if (_lastOpenBanner != null && _lastOpenBanner.CloseIfUnpauseApplication(_pauseDateTime))
            {
                CloseBanner();
            }
        }
        else
        {
            // UTC matches the DateTime.UtcNow comparisons in the banner's close rule.
            _pauseDateTime = DateTime.UtcNow;
        }
    }
}
