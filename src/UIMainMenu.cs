/*
 * Builds the main menu once dependency injection has finished, then hides the splash screen.
 * Initialize starts a coroutine that fills the work-history strip and adds category tabs for new
 * images, popular images and each configured category. A byte counter is raised for every page
 * that loads asynchronously and lowered by that page's callback. The tab controller is initialized
 * only after the counter falls back to zero. After that, the splash is hidden, and the banner,
 * push setup and daily-reward check run either right away or after an interstitial closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class UIMainMenu : MonoBehaviour, IInitializable
{
    [Header("Panels")]
    [SerializeField]
    private UIPreviewImageList _workHistoryImageList;

    [SerializeField]
    private UICategoryTabController _categoryTabController;

    [SerializeField]
    private UIDailyReward _dailyReward;

    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    [Inject]
    private readonly UISplashScreen _splashScreen;

    [Inject]
    private readonly BackButtonManager _backButtonManager;

    [Inject]
    private readonly SignalBus _signalBus;

    [Inject]
    private readonly DatabaseManager _databaseManager;

    [Inject]
    private readonly AdsManager _adsManager;

    private readonly object _backObject = new object();

    private void Awake()
    {
        // The back action is keyed by _backObject, so this menu's quit handler can be told apart
        // from other screens' handlers.
        _backButtonManager.AddAction(CloseApplication, _backObject);
    }

    public void Initialize()
    {
        _coroutineManager.StartCoroutine(InitializeCoroutine());
        RuntimeGameConfig.ViewMode = GameEnums.ImageListMode.WorkHistory;

        // Обновление конфигов только при старте игры
        if (RuntimeGameConfig.TimeLastUpdateDataBase < DateTime.Now.AddHours(-1))
        {
            _databaseManager.ReadConfigs();
        }
    }

    private IEnumerator InitializeCoroutine()
    {
        // Counts pages whose load callback has not fired yet. Each increment pairs with a lambda
        // that decrements it.
        byte coroutines = 0;

        // The increment comes after the call because InitializeWorkHistory returns true only when
        // it has actually started a load that will call back.
        if (InitializeWorkHistory((_) => coroutines--))
        {
            coroutines++;
        }

        var newImages = GetNewImages();

        if (newImages.Count > 0)
        {
            coroutines++;
            CreateCategoryTabPage(GameEnums.ImageListMode.NewImages.ToString(), "new_images", newImages, (_) => coroutines--);
        }

        var popularImages = GetPopulars();

        // The popular tab needs at least 10 ids. GetPopulars fills up from images already in
        // progress, so this fails only when fewer than 10 images are flagged Popular in total.
        if (popularImages.Count >= 10)
        {
            coroutines++;
            CreateCategoryTabPage(GameEnums.ImageListMode.Populars.ToString(), "popular", popularImages, (_) => coroutines--);
        }

        if (_runtimeGameConfig.Categories != null && _runtimeGameConfig.Categories.Categories != null)
        {
            foreach (var item in _runtimeGameConfig.Categories.Categories)
            {
                if (item.Value.Items != null && item.Value.Items.Count > 0)
                {
                    coroutines++;
                    CreateCategoryTabPage(item.Key, item.Value.Localization, item.Value.Items, (_) => coroutines--);
                }
            }
        }

        // The tabs are initialized only after every requested page has reported back, whether it
        // succeeded or failed.
        yield return new WaitUntil(() => coroutines <= 0);
        _categoryTabController.Initialize();

        _splashScreen.Hide(() =>
        {
            _adsManager.ShowBanner();
            // If an ad is still playing, push setup and the daily-reward check wait for the
            // interstitial-closed signal, so they do not run under the ad.
            if (AdsManager.IsAdPlaying)
            {
                _signalBus.Subscribe<OnInterstitialClosedSignal>(OnInterstitialClosed);
            }
            else
            {
                OnInterstitialClosed();
            }
        });

        // The first-open event is logged once, and only when the stored user data already matches
        // the running app version. The preference flag stops it from being logged again.
        if (_runtimeGameConfig.UserData.AppVersion == Application.version && !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.FirstOpen))
        {
            UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.FirstOpen, true);
            AnalyticsManager.LogMainFirstOpened();
        }
    }

    // Создание таблицы с категориями
    private void CreateCategoryTabPage(string categoryId, string categoryName, List<string> items, Action<bool> callback)
    {
        _categoryTabController.AddCategory(categoryId, categoryName, items, callback);
    }

    private List<string> GetPopulars()
    {
        // Starts with popular images that have no progress entry. All images count when the
        // progress map is null.
        var populars = _runtimeGameConfig.Images.Images.Where(i => i.Value.Popular && (_runtimeGameConfig.ProgressImagesGlobal.Images == null
                                                             || !_runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(i.Key)))
                                                             .ToDictionary(i => i.Key, i => i.Value);

        // With fewer than 10 unstarted popular images, the list is topped up with other popular
        // images, newest UpdateDate first, up to 20. For example, 4 unstarted images gain up to 16
        // popular images that are already in progress.
        if (populars.Count() < 10)
        {
            populars = populars.OrderByDescending(i => i.Value.UpdateDate).ToDictionary(i => i.Key, i => i.Value);
            populars = populars.Concat(_runtimeGameConfig.Images.Images.OrderByDescending(i => i.Value.UpdateDate)
                               .Where(i => i.Value.Popular && !populars.ContainsKey(i.Key))
                               .Take(20 - populars.Count()))
                               .ToDictionary(i => i.Key, i => i.Value);
        }
        else
        {
            // With 10 or more unstarted popular images, only the 20 newest are kept.
            populars = populars.OrderByDescending(i => i.Value.UpdateDate).Take(20).ToDictionary(i => i.Key, i => i.Value);
        }

        return populars.Select(i => i.Key).ToList();
    }

    private List<string> GetNewImages()
    {
        var newImages = _runtimeGameConfig.Images.Images.Where(i => _runtimeGameConfig.ProgressImagesGlobal.Images == null
                                                             || !_runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(i.Key))
                                                             .ToDictionary(i => i.Key, i => i.Value);

        // Same scheme as GetPopulars, but without the Popular filter and with a threshold of 20.
        // For example, 12 unstarted images are topped up with the 8 newest images that already
        // have progress.
        if (newImages.Count() < 20)
        {
            newImages = newImages.OrderByDescending(i => i.Value.UpdateDate).ToDictionary(i => i.Key, i => i.Value);
            newImages = newImages.Concat(_runtimeGameConfig.Images.Images.OrderByDescending(i => i.Value.UpdateDate)
                               .Where(i => !newImages.ContainsKey(i.Key))
                               .Take(20 - newImages.Count()))
                               .ToDictionary(i => i.Key, i => i.Value);
        }
        else
        {
            newImages = newImages.OrderByDescending(i => i.Value.UpdateDate).Take(20).ToDictionary(i => i.Key, i => i.Value);
        }

        return newImages.Select(i => i.Key).ToList();
    }

    private bool InitializeWorkHistory(Action<bool> callback)
    {
        // With no progress entries, the strip is hidden and false is returned, so the caller adds
        // nothing to its pending count.
        if (_runtimeGameConfig.ProgressImagesGlobal.Images != null && _runtimeGameConfig.ProgressImagesGlobal.Images.Count > 0)
        {
            // Берем сначала не completed, сортируем по дате, добавляем completed, сортируем по дате
            // берем первых 20 элементов, помещая их в лист ворк истори
            // первых, потому что если юзер сделал 25 рисунков подряд, будут сначала не рисованные
            IEnumerable<string> completed = _runtimeGameConfig.ProgressImagesGlobal.Images.Where(i => i.Value.Completed == false).OrderByDescending(i => i.Value.Timestamp)
                .Select(i => i.Key);

            // The sequence named notCompleted holds images whose Completed is true, and the one
            // named completed holds the unfinished ones.
            IEnumerable<string> notCompleted = _runtimeGameConfig.ProgressImagesGlobal.Images.Where(x => x.Value.Completed).OrderByDescending(i => i.Value.Timestamp)
                .Select(i => i.Key);

            completed = completed.Concat(notCompleted).Take(20);

            _workHistoryImageList.Initialize(GameEnums.ImageListMode.WorkHistory.ToString(),
                                         completed.ToList(),
                                         result =>
                                         {
                                             callback.SafeInvoke(result);
                                             // A failed load hides the strip, but the callback
                                             // still fires first so the caller's pending count
                                             // still drops.
                                             if (!result)
                                             {
                                                 _workHistoryImageList.gameObject.SetActive(false);
                                             }
                                         });
            return true;
        }
        else
        {
            _workHistoryImageList.gameObject.SetActive(false);
            return false;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus is false when the app resumes, so the daily reward is checked again on every
        // return to the foreground.
        if (!pauseStatus)
        {
            _dailyReward.CheckDailyReward();
        }
    }

    private void OnInterstitialClosed()
    {
        DebugManager.Log("OneSignalSetup");
        InitializeManager.OneSignalSetup();
        _dailyReward.CheckDailyReward();
    }

    private static void CloseApplication()
    {
        Application.Quit();
    }
}
