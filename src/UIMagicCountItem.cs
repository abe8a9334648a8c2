/*
 * Adds a visible count, an add button and an unlimited-use timer to booster buttons.
 * CheckCountAndAds sets state from persisted data: a default stock of three, a stored count, an
 * unlimited period with an expiry, or a subscription. It also decides whether the add button
 * shows. While unlimited, Update redraws the remaining time each frame. Once the expiry passes, it
 * waits until no banner or sharing zoom is open and a full viewer tween has played, then ends the
 * period and offers a paid banner up to a configured number of times per day. Outside the
 * tutorial, count changes are written back to the config and saved.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIMagicCountItem : UIMagicItem
{
    [SerializeField]
    protected Text _countText;
    [SerializeField]
    protected Button _addButton;
    [SerializeField]
    protected Text _timerText;
    [Inject]
    protected readonly RuntimeGameConfig _runtimeGameConfig;

    /// <summary>
    /// Set while an unlimited period is recorded; the count then reads as 5 even after the period
    /// is cancelled.
    /// </summary>
    private bool _unlimBoosters;
    DateTime _unlimBoostersTime;
    /// <summary>
    /// Marks an expired period that Update has not yet closed; it makes UnlimBoosters false.
    /// </summary>
    private bool _cancelUnlimForBooster;
    /// <summary>
    /// Open banners plus sharing zooms; the expiry banner waits until this is zero.
    /// </summary>
    private int _canShownCancelUnlimForBooster;

    /// <summary>
    /// True after a full viewer tween; gates the expiry handling in Update.
    /// </summary>
    private bool _startColoring;

    /// <summary>
    /// Last displayed remaining time, used to skip redundant text updates.
    /// </summary>
    private TimeSpan _lastUnlimTimeSpan;

    public override uint CurrentCount
    {
        get
        {
            // Outside the tutorial, unlimited or subscribed users see a fixed count of 5 instead
            // of the stored one.
            if (!TutorialManager.Activate)
            {
                if (_unlimBoosters)
                {
                    return 5;
                }
                else
                {
                    if (_hasSubscription)
                    {
                        return 5;
                    }
                }
            }

            return _currentCount;
        }

        protected set
        {
            _currentCount = value;

            _countText.text = value.ToString();

            // Tutorial counts are kept only in memory; otherwise the booster dictionary is updated
            // and saved on every change.
            if (!TutorialManager.Activate)
            {
                if (_runtimeGameConfig.Boosters.ContainsKey(_magicItem))
                {
                    _runtimeGameConfig.Boosters[_magicItem] = value;
                }
                else
                {
                    _runtimeGameConfig.Boosters.Add(_magicItem, value);
                }

                _runtimeGameConfig.SaveMagicItems(true);
            }
        }
    }

    protected bool UnlimBoosters
    {
        get => _unlimBoosters && !_cancelUnlimForBooster;
    }

    protected override bool CanUse
    {
        get => base.CanUse || UnlimBoosters;
    }
    protected override bool CanDecrement
    {
        get => base.CanDecrement && !UnlimBoosters;
    }

    protected override void Start()
    {
        base.Start();

        _addButton.onClick.AddListener(OnAddClick);
    }

    public override void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
    {
        base.SetSymbol(symbol, index, count);

        CheckCountAndAds();

        _signalBus.Subscribe<OnRewardedVideoLoadedSignal>(OnRewardedVideoLoaded);
        _signalBus.Subscribe<OnRewardedVideoShowSignal>(OnRewardedVideoShow);

        _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
        _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);

        _signalBus.Subscribe<ScrollBannerViewSignal>(OnAdsBannerView);

        _signalBus.Subscribe<ContinueColoringImageSignal>(OnContinueColoringImage);
    }

    /// <summary>
    /// Does not call the base handler; it only records whether the tween was full.
    /// </summary>
    protected override void PlayViewerTween(PlayViewerTweenSignal signal)
    {
        _startColoring = signal.Full;
    }

    private void CheckCountAndAdsHasSubscription()
    {
        _unlimBoosters = false;
        _countText.transform.parent.gameObject.SetActive(false);

        DisableTimer();
    }

    private void CheckCountAndAdsHasUnlim()
    {
        _unlimBoosters = true;
        _cancelUnlimForBooster = false;

        // The expiry is compared in UTC and cached in local time, which Update compares against
        // DateTime.Now.
        if (_runtimeGameConfig.MagicItemsUnlim.MagicItems[_magicItem] > DateTime.UtcNow)
        {
            _unlimBoostersTime = _runtimeGameConfig.MagicItemsUnlim.MagicItems[_magicItem].ToLocalTime();
            _countText.transform.parent.gameObject.SetActive(false);

            EnableTimer();
        }
        else
        {
            CheckCountAndAdsEndUnlim();
        }
    }

    private void CheckCountAndAdsEndUnlim()
    {
        // The period is marked cancelled but _unlimBoosters stays set, so Update still runs the
        // end-of-period banner flow.
        _cancelUnlimForBooster = true;
        _runtimeGameConfig.MagicItemsUnlim.MagicItems.Remove(_magicItem);

        DisableTimer();
    }

    private void CheckCountAndAdsTutorial()
    {
        // The tutorial starts from zero; the setter does not persist it.
        CurrentCount = 0;

        DisableTimer();
    }

    private void CheckCountAndAdsNonSubscription()
    {
        if (_runtimeGameConfig.Boosters.ContainsKey(_magicItem))
        {
            CurrentCount = _runtimeGameConfig.Boosters[_magicItem];
        }

        _countText.transform.parent.gameObject.SetActive(true);

        if (_runtimeGameConfig.MagicItemsUnlim.MagicItems.ContainsKey(_magicItem))
        {
            CheckCountAndAdsHasUnlim();
        }
        else
        {
            _unlimBoosters = false;
            _countText.transform.parent.gameObject.SetActive(true);

            DisableTimer();
        }
    }

    private void CheckCountAndAds()
    {
        if (!TutorialManager.Activate)
        {
            if (!_runtimeGameConfig.Boosters.ContainsKey(_magicItem))
            {
                // New players get a stock of three, added straight to the dictionary without
                // saving here.
                _runtimeGameConfig.Boosters.Add(_magicItem, 3);
            }

            if (!_hasSubscription)
            {
                CheckCountAndAdsNonSubscription();
            }
            else
            {
                CheckCountAndAdsHasSubscription();
            }
        }
        else
        {
            CheckCountAndAdsTutorial();
        }

        // The add button shows only outside the tutorial, without a subscription, while online,
        // with no unlimited period, and when a booster reward ad is available.
        if (TutorialManager.Activate || _hasSubscription || !InternetManager.CheckInternetConnection() || _unlimBoosters)
        {
            _addButton.gameObject.SetActive(false);
        }
        else
        {
            _addButton.gameObject.SetActive(_adsManager.CanBoosterRewardAd());
        }
    }

    public override void CanUseChecker(Action callback)
    {
        // Without a use available, the add flow opens and the callback is dropped.
        if (!CanUse)
        {
            OnAddClick();
            return;
        }

        AdvancedMethods.SafeInvoke(callback);
    }
    
    private void Update()
    {
        if (_unlimBoosters)
        {
            if (_cancelUnlimForBooster)
            {
                // The expiry banner waits for all banners and zooms to close and for a full viewer
                // tween.
                if (_canShownCancelUnlimForBooster == 0 && _startColoring)
                {
                    _unlimBoosters = false;
                    _runtimeGameConfig.MagicItemsUnlim.MagicItems.Remove(_magicItem);
                    DisableTimer();
                    // With the period removed, this re-check takes the normal branch and shows the
                    // stored count.
                    CheckCountAndAds();

                    // DateTime.Today.ToUniversalTime is local midnight in UTC, so the day key
                    // follows the local calendar. On the same day the counter is pre-incremented.
                    // With a cap of 2, the third expiry gives 3 > 2 and no banner.
                    if (_runtimeGameConfig.MagicItemsUnlim.LastShowBannerDay == DateTime.Today.ToUniversalTime())
                    {
                        if (++_runtimeGameConfig.MagicItemsUnlim.CountShowBannerDay > _gameConfig.GetShowCanceledUnlimitedBoostersBannerPerDay)
                        {
                            return;
                        }
                    }
                    else
                    {
                        _runtimeGameConfig.MagicItemsUnlim.LastShowBannerDay = DateTime.Today.ToUniversalTime();
                        _runtimeGameConfig.MagicItemsUnlim.CountShowBannerDay = 1;
                    }

                    _adsManager.HideBanner();
                    _paidBanner.OpenUnlimitedBoostersBanner((result) =>
                    {
                        // Counts and the add button are re-evaluated whatever the result; the ad
                        // banner is shown again only on false.
                        CheckCountAndAds();
                        
                        if (!result)
                        {
                            _adsManager.ShowBanner();
                        }
                    }, GameEnums.BannerPlacements.unlimited_booster);
                    
                    _runtimeGameConfig.SaveMagicItems(true);
                }
            }
            else
            {
                if (_unlimBoostersTime > DateTime.Now)
                {
                    // One minute is added so the display rounds up: 30 seconds left shows 00:01,
                    // and 59 minutes 30 seconds shows 01:00. Hours drops whole days, so 25 hours
                    // left shows 01 hours.
                    TimeSpan timeSpan = _unlimBoostersTime.AddMinutes(1) - DateTime.Now;

                    // Text is rewritten only when the remaining time changes by more than 0.001
                    // minutes, about 0.06 seconds.
                    if (Math.Abs(_lastUnlimTimeSpan.TotalMinutes - timeSpan.TotalMinutes) > 0.001f)
                    {
                        _lastUnlimTimeSpan = timeSpan;

                        _timerText.text = string.Format("{0:00}:{1:00}", timeSpan.Hours, timeSpan.Minutes);
                    }
                }
                else
                {
                    // The expiry has passed; the next frames take the cancellation branch.
                    _cancelUnlimForBooster = true;
                }
            }
        }
    }

    protected virtual void OnRewardedVideoLoaded()
    {
        // The subscription is queried live here rather than read from the cached flag.
        if (!TutorialManager.Activate && !_iapManager.HasSubscription() && !_unlimBoosters)
        {
            _addButton.gameObject.SetActive(true);
        }
    }

    protected virtual void OnRewardedVideoShow()
    {
        if (!TutorialManager.Activate && !_iapManager.HasSubscription() && !_unlimBoosters)
        {
            _addButton.gameObject.SetActive(false);
        }
    }
    
    protected virtual void OnSharingZoomin()
    {
        _canShownCancelUnlimForBooster++;
    }

    protected virtual void OnSharingZoomoutFinished()
    {
        _canShownCancelUnlimForBooster--;
    }

    protected virtual void OnAdsBannerView(ScrollBannerViewSignal signal)
    {
        _canShownCancelUnlimForBooster += signal.Show ? 1 : -1;
    }

    protected virtual void OnContinueColoringImage(ContinueColoringImageSignal signal)
    {
        if (!signal.Continue)
        {
            // Leaving the image re-reads counts and expiry state.
            CheckCountAndAds();
        }
    }

    protected override void OnBuySubscription()
    {
        base.OnBuySubscription();

        // Outside the tutorial, a subscription hides the count, add button and timer and ends the
        // unlimited state.
        if (!TutorialManager.Activate)
        {
            _addButton.gameObject.SetActive(false);
            _countText.transform.parent.gameObject.SetActive(false);

            DisableTimer();

            _unlimBoosters = false;
        }
    }

    protected virtual void EnableTimer()
    {
        // The timer is optional; its grandparent object is toggled as a whole.
        if (_timerText != null)
        {
            _timerText.transform.parent.parent.gameObject.SetActive(true);
        }
    }

    protected virtual void DisableTimer()
    {
        if (_timerText != null)
        {
            _timerText.transform.parent.parent.gameObject.SetActive(false);
        }
    }

    protected override void LogUsed()
    {
        if (!TutorialManager.Activate)
        {
            AnalyticsManager.LogBoosterItemUse(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
        }
    }
}
