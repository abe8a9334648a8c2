/*
 * Grants a once-a-day random booster reward and shows it in a banner. CheckDailyReward uses the
 * saved last-reward stamp to decide whether a reward is due. If it is, the method draws weighted
 * boosters from the game config, adds them to the runtime booster stock, saves and logs them, and
 * calls Open to fill the matching item views and show the banner. The hooks registered in Awake
 * switch the blur, the background tween and the ad banner on and off around it. _nextStep links
 * Open with the get button, so the first tap can show a second text page, but only for the first
 * three rewards counted in user prefs.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIDailyReward : UIScrollSnapBanner
{
    #region Inspector properties and methods

    [SerializeField]
    private Button _getButton;
    [SerializeField]
    private UIDailyRewardItem[] _rewardItems;
    [SerializeField]
    private ScrollSnapBase _textScrollSnap;
    [SerializeField]
    private ScrollSnapBase _buttonTextScrollSnap;
    [SerializeField]
    private IUITweener _backgroundTeener;

    #endregion //Inspector properties and methods

    #region Injection

    [Inject]
    private readonly GameConfig _gameConfig;
    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private readonly LocalPushesManager _localPushesManager;
    [Inject]
    private readonly UIBlackoutImage _blur;
    [Inject]
    private readonly AdsManager _adsManager;

    #endregion //Injection

    /// <summary>
    /// False from Open until the get button is next handled; while it is false and the prefs
    /// counter is below 3, a tap turns the text pages instead of closing.
    /// </summary>
    private bool _nextStep = true;

    #region Monobehaviour

    protected override void Awake()
    {
        base.Awake();

        _getButton.onClick.AddListener(OnGetButtonClick);

        // Registered once here, so the blur and ad banner follow every open and close of the base
        // banner.
        OnAfterOpenBanner += OnOpenBanner;
        OnBeforeCloseBanner += OnCloseBanner;
    }

    #endregion //Monobehaviour

    #region Public properties and methods

    /// <summary>
    /// For subscribers this only clears local notifications. A first run only stamps today's date,
    /// so no reward is given on that day.
    /// </summary>
    public void CheckDailyReward()
    {
        if (iapManager.HasSubscription())
        {
            LocalPushesManager.ClearNotifications();
            return;
        }
        // DateTime.Today is local midnight, so a reward can come due at most once per local
        // calendar day.
        if (_runtimeGameConfig.UserData.LastDailyRewardTime < DateTime.Today.ToUniversalTime())
        {
            if (_runtimeGameConfig.UserData.LastDailyRewardTime <= DateTime.MinValue)
            {
                _runtimeGameConfig.UserData.LastDailyRewardTime = DateTime.Today.ToUniversalTime();
                _runtimeGameConfig.SaveUserData(true);
                _localPushesManager.Initialize();
            }
            else if (_runtimeGameConfig.UserData.LastDailyRewardTime.AddDays(1).AddMinutes(_gameConfig.GetDailyRewardTime()) <= DateTime.UtcNow)
            {
                // Reached when a full day plus GetDailyRewardTime minutes has passed since the
                // stamp; a midnight stamp with 60 minutes comes due at 01:00 the next day. The
                // stamp is saved before the draw, so the day counts as used even if no booster
                // comes out.
                _runtimeGameConfig.UserData.LastDailyRewardTime = DateTime.Today.ToUniversalTime();
                _runtimeGameConfig.SaveUserData(true);
                var dicRewards = _gameConfig.GetDailyRewardBoosters;

                if (dicRewards.Count > 0)
                {
                    // Ascending weight order fixes the order in which the cumulative walk below
                    // scans the entries.
                    dicRewards = dicRewards.OrderBy(i => i.Value).ToDictionary(i => i.Key, i => i.Value);
                    var resultRewards = new Dictionary<GameEnums.SymbolItems, uint>();

                    // Guaranteed draws: up to GetDailyRewardMinBoosters boosters, each with an
                    // amount in the configured min to max range, stopping early if the pool runs
                    // out.
                    for (int j = 0; j < _gameConfig.GetDailyRewardMinBoosters && dicRewards.Count > 0; j++)
                    {
                        int count = dicRewards.Values.Sum();
                        GameEnums.SymbolItems booster = GameEnums.SymbolItems.Symbol;

                        do
                        {
                            // Weighted pick: item lies in 0..count-1 and weights are subtracted
                            // until one is at least the remainder. With A=2, B=5 and item 4, A
                            // fails, item becomes 2, and B is chosen.
                            int item = UnityEngine.Random.Range(0, count);

                            foreach (var pair in dicRewards)
                            {
                                if (pair.Value >= item)
                                {
                                    booster = pair.Key;
                                    break;
                                }
                                else
                                    item -= pair.Value;
                            }
                        }
                        while (resultRewards.ContainsKey(booster));

                        if (dicRewards.ContainsKey(booster))
                        {
                            // The +1 makes the max inclusive, because the int overload of
                            // Random.Range excludes its upper bound.
                            int boosterCount = UnityEngine.Random.Range(
                                _gameConfig.GetDailyRewardMinBoostersCount,
                                _gameConfig.GetDailyRewardMaxBoostersCount + 1);

                            if (boosterCount > 0)
                                resultRewards.Add(booster, (uint)boosterCount);

                            // Removing the drawn booster keeps it from being drawn again, even
                            // when its amount was zero and it was not added.
                            dicRewards.Remove(booster);
                        }
                    }

                    // Optional draws up to GetDailyRewardMaxBoosters in total; they use the same
                    // weighted pick but may yield nothing.
                    for (int j = _gameConfig.GetDailyRewardMinBoosters; j < _gameConfig.GetDailyRewardMaxBoosters && dicRewards.Count > 0; j++)
                    {
                        int count = dicRewards.Values.Sum();
                        GameEnums.SymbolItems booster = GameEnums.SymbolItems.Symbol;

                        do
                        {
                            int item = UnityEngine.Random.Range(0, count);

                            foreach (var pair in dicRewards)
                            {
                                if (pair.Value >= item)
                                {
                                    booster = pair.Key;
                                    break;
                                }
                                else
                                    item -= pair.Value;
                            }
                        }
                        while (resultRewards.ContainsKey(booster));

                        if (dicRewards.ContainsKey(booster))
                        {
                            // Only values above zero pay out. With a max of 3 the range -3..3 has
                            // 3 positive values out of 7, so each optional draw grants a booster
                            // with chance 3/7.
                            int boosterCount = UnityEngine.Random.Range(
                                -_gameConfig.GetDailyRewardMaxBoostersCount,
                                _gameConfig.GetDailyRewardMaxBoostersCount + 1);

                            if (boosterCount > 0)
                                resultRewards.Add(booster, (uint)boosterCount);

                            dicRewards.Remove(booster);
                        }
                    }

                    // If every draw gave nothing, no banner opens and nothing is logged.
                    if (resultRewards.Any())
                    {
                        var analyticData = new Dictionary<string, object>();

                        foreach (var item in resultRewards)
                        {
                            if (_runtimeGameConfig.Boosters.ContainsKey(item.Key))
                                _runtimeGameConfig.Boosters[item.Key] += item.Value;
                            else
                                _runtimeGameConfig.Boosters.Add(item.Key, item.Value);

                            // For each booster, analytics record the new total under "_count" and
                            // the amount just granted under "_get".
                            analyticData.Add(item.Key + "_count", _runtimeGameConfig.Boosters[item.Key]);
                            analyticData.Add(item.Key + "_get", item.Value);
                        }

                        _runtimeGameConfig.SaveMagicItems(true);
                        _localPushesManager.Initialize();

                        Open(resultRewards);

                        AnalyticsManager.LogDailyRewards(analyticData);
                    }
                }
            }
        }
    }

    #endregion //Public properties and methods

    #region Private properties and methods

    private void Open(Dictionary<GameEnums.SymbolItems, uint> rewards)
    {
        foreach (var reward in rewards)
        {
            // Rewards whose symbol has no matching item view are still granted but not shown.
            var item = _rewardItems.FirstOrDefault(i => i.Symbol == reward.Key);
            if (item != null)
            {
                item.Count = (int)reward.Value;
                item.gameObject.SetActive(true);
            }
        }

        _nextStep = false;
        // Cleared before opening, so the first get-button tap can show the second page.
        OpenBanner();
    }
    private void OnOpenBanner()
    {
        _blur.Activate();

        if (_backgroundTeener != null)
            _backgroundTeener.Play(true, _coroutineManager);

        // The ad banner stays hidden while the reward is shown; OnCloseBanner shows it again.
        _adsManager.HideBanner();
    }
    private void OnCloseBanner()
    {
        _blur.Deactivate();

        if (_backgroundTeener != null)
            _backgroundTeener.Play(false, _coroutineManager);

        _adsManager.ShowBanner();
    }
    private void OnGetButtonClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);

        // The second page appears only while both scroll snaps are set and the prefs counter is
        // below 3, and each time it appears the counter is raised. So the first three rewards use
        // two taps to close.
        if (!_nextStep && _textScrollSnap != null && _buttonTextScrollSnap != null)
        {
            int dailyReward = UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.DailyReward, 0);
            if (dailyReward < 3)
            {
                UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.DailyReward, dailyReward + 1, true);

                _textScrollSnap.ChangePage(1);
                _buttonTextScrollSnap.ChangePage(1);

                _nextStep = true;
                return;
            }
        }

        // Both snaps are reset to page 0 so the next opening starts on the first page.
        CloseBanner();

        if (_textScrollSnap != null)
            _textScrollSnap.ChangePage(0);
        if (_buttonTextScrollSnap != null)
            _buttonTextScrollSnap.ChangePage(0);

        _nextStep = true;
    }

    #endregion //Private properties and methods
}
