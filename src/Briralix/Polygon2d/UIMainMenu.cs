using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Facebook.Unity;
using Briralix.Localization;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIMainMenu : MonoBehaviour, IInitializable
    {
        [Header("Panels")]
        [SerializeField] private UIImageListWithPool _workHistoryImageList = null;
        [SerializeField] private UIPreviewImageList _dailyImageList = null;
        [SerializeField] private UICategoryTabController _categoryTabController = null;
        [SerializeField] private UIMainTabController _mainTabController = null;
        [SerializeField] private UIDailyReward _dailyReward;
        
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly CoroutineManager _coroutineManager;
        [Inject] private readonly UISplashScreen _splashScreen;
        [Inject] private readonly BackButtonManager _backButtonManager;
        [Inject] private readonly SignalBus _signalBus;
        [Inject] private readonly DatabaseManager _databaseManager;
        [Inject] private readonly AdsManager _adsManager;
        [Inject] private readonly SceneLoader _sceneLoader;

        private readonly object _backObject = new object();
        private DateTime _pauseTime = DateTime.UtcNow;

        private void Awake()
        {
            _backButtonManager.AddAction(CloseApplication, _backObject);
            _signalBus.Subscribe<HideCompletedToggleSignal>(ReinitWorkHistoryList);
            _signalBus.Subscribe<ProgressImageUpdateSignal>(OnProgressImageUpdate);
            _signalBus.Subscribe<CheckUnlockedImageSignal>(OnCheckUnlockedImage);
        }

        protected virtual void OnProgressImageUpdate(ProgressImageUpdateSignal signal)
        {
            if (signal.NewProgress)
            {
                InitializeWorkHistory(_ => {});
            }
        }

        protected virtual void ReinitWorkHistoryList()
        {
            InitializeWorkHistory(_ => {});
        }

        protected virtual void OnCheckUnlockedImage(CheckUnlockedImageSignal signal)
        {
            var bonuses = GetBonuses();
            if (bonuses.Count >= 0)
            {
                CreateCategoryTabPage(GameEnums.ImageListMode.Bonuses, LocalizationKey.bonuses.ToString(), bonuses, _ => { });
            }
        }

        public void Initialize()
        {
            _coroutineManager.StartCoroutine(InitializeCoroutine());
            RuntimeGameConfig.ViewMode = GameEnums.ImageListMode.WorkHistory;
            if (RuntimeGameConfig.TimeLastUpdateDataBase < DateTime.UtcNow.AddHours(-1))
            {
                _databaseManager.ReadConfigs();
            }
        }

        private IEnumerator InitializeCoroutine()
        {
            var coroutines = 0;
            
            if (InitializeWorkHistory(_ => coroutines--)) coroutines++;
            if (InitializeDaily(_ => coroutines--)) coroutines++;

            var newImages = GetNewImages();
            if (newImages.Count > 0)
            {
                coroutines++;
                CreateCategoryTabPage(GameEnums.ImageListMode.NewImages, LocalizationKey.new_images.ToString(), newImages, _ => coroutines--);
            }

            var bonuses = GetBonuses();
            if (bonuses.Count >= 0)
            {
                coroutines++;
                CreateCategoryTabPage(GameEnums.ImageListMode.Bonuses, LocalizationKey.bonuses.ToString(), bonuses, _ => coroutines--);
            }
            
            var popularImages = GetPopulars();
            if (popularImages.Count >= 10)
            {
                coroutines++;
                CreateCategoryTabPage(GameEnums.ImageListMode.Populars, LocalizationKey.popular.ToString(), popularImages, _ => coroutines--);
            }

            if (_runtimeGameConfig.Categories != null && _runtimeGameConfig.Categories.Categories != null)
            {
                foreach (var category in _runtimeGameConfig.Categories.Categories)
                {
                    if (category.Value.Items != null && category.Value.Items.Count > 0)
                    {
                        var dic = _runtimeGameConfig.Images.Images
                            .Where(i => !i.Value.Daily && !_runtimeGameConfig.IsImageBonus(i.Key) && category.Value.Items.Contains(i.Key))
                            .ToDictionary(i => i.Key, i => i.Value);
                        
                        if (dic.Count > 0)
                        {
                            coroutines++;
                            CreateCategoryTabPage(category.Key, category.Value.Localization, dic, _ => coroutines--);
                        }
                    }
                }
            }
            yield return new WaitUntil(() => coroutines <= 0);
            _categoryTabController.Initialize();
            _splashScreen.Hide(() =>
            {
                if (AdsManager.IsAdPlaying) _signalBus.Subscribe<OnInterstitialClosedSignal>(OnInterstitialClosed);
                else OnInterstitialClosed();
            }, true);
            
            if (_runtimeGameConfig.UserData.AppVersion == Application.version && !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.is_app_opened_firs_time_after_update))
            {
                UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.is_app_opened_firs_time_after_update, true, true);
                AnalyticsManager.LogMainFirstOpened();
            }
        }

        private void CreateCategoryTabPage(string categoryId, string categoryName, Dictionary<string, ImageModel> items, Action<bool> callback)
        {
            _categoryTabController.AddCategory(categoryId, categoryName, items, callback);
        }
        
        private void CreateCategoryTabPage(GameEnums.ImageListMode categoryId, string categoryName, List<string> items, Action<bool> callback)
        {
            _categoryTabController.AddCategory(categoryId, categoryName, items, callback);
        }

        private List<string> GetPopulars()
        {
            var populars = _runtimeGameConfig.Images.Images
                .Where(i => i.Value.Popular && !i.Value.Daily && !_runtimeGameConfig.IsImageBonus(i.Key) && !_runtimeGameConfig.IsImageWorkedOn(i.Key))
                .ToDictionary(i => i.Key, i => i.Value);

            if (populars.Count() < 10)
            {
                populars = populars.Concat(_runtimeGameConfig.Images.Images
                        .Where(i => i.Value.Popular && !i.Value.Daily && !_runtimeGameConfig.IsImageBonus(i.Key) && !populars.ContainsKey(i.Key))
                        .Take(20 - populars.Count()))
                    .ToDictionary(i => i.Key, i => i.Value);
            }
            else
            {
                populars = populars.Take(20)
                    .ToDictionary(i => i.Key, i => i.Value);
            }

            return populars.Select(i => i.Key).ToList();
        }
        
        private List<string> GetNewImages()
        {
            var newImages = _runtimeGameConfig.Images.Images
                .Where(i => !i.Value.Daily && !_runtimeGameConfig.IsImageBonus(i.Key) && !_runtimeGameConfig.IsImageWorkedOn(i.Key))
                .ToDictionary(i => i.Key, i => i.Value);

            if (newImages.Count() < 20)
            {
                newImages = newImages.Concat(_runtimeGameConfig.Images.Images
                        .Where(i => !i.Value.Daily && !_runtimeGameConfig.IsImageBonus(i.Key) && !newImages.ContainsKey(i.Key))
                        .Take(20 - newImages.Count()))
                    .ToDictionary(i => i.Key, i => i.Value);
            }

            return newImages.Select(i => i.Key).ToList();
        }
        
        private List<string> GetBonuses()
        {
            var newImages = _runtimeGameConfig.Images.Images
                .Where(i => !i.Value.Daily && _runtimeGameConfig.IsImageBonus(i.Key) && _runtimeGameConfig.IsManualUnlocked(i.Key) && !_runtimeGameConfig.IsImageCompleted(i.Key))
                .OrderByDescending(i => _runtimeGameConfig.UnlockedImages[i.Key].Item2)
                .ToDictionary(i => i.Key, i => i.Value);

            if (newImages.Count() < 20)
            {
                newImages = newImages.Concat(_runtimeGameConfig.Images.Images
                        .Where(i => !i.Value.Daily && _runtimeGameConfig.IsImageBonus(i.Key) && _runtimeGameConfig.IsManualUnlocked(i.Key) && !newImages.ContainsKey(i.Key))
                        .OrderByDescending(i => _runtimeGameConfig.UnlockedImages[i.Key].Item2)
                        .Take(20 - newImages.Count()))
                    .ToDictionary(i => i.Key, i => i.Value);
            }

            return newImages.Select(i => i.Key).ToList();
        }

        private bool InitializeDaily(Action<bool> callback)
        {
            Dictionary<string, ImageModel> dailyImages = _runtimeGameConfig.DailyImages;
            if (dailyImages.Count > 0)
            {
                _dailyImageList.Initialize(GameEnums.ImageListMode.Daily.ToString(), dailyImages.Keys.ToList(), result =>
                {
                    callback.SafeInvoke(result);
                    if (result == false)
                    {
                        _dailyImageList.gameObject.SetActive(false);
                    }
                });
                if (_dailyImageList is UIDailyList)
                {
                    (_dailyImageList as UIDailyList).SetImagesList(dailyImages);
                }
                return true;
            }
            _dailyImageList.gameObject.SetActive(false);
            return false;
        }

        private bool InitializeWorkHistory([NotNull] Action<bool> callback)
        {
            if (_runtimeGameConfig.ProgressImagesGlobal.Images != null && _runtimeGameConfig.ProgressImagesGlobal.Images.Count > 0)
            {
                var progressItems = _runtimeGameConfig.ProgressImagesGlobal.Images
                    .Where(i => _runtimeGameConfig.IsImageInprogress(i.Key))
                    .OrderByDescending(i => i.Value.Timestamp)
                    .Select(i => i.Key);
               
                if (!_runtimeGameConfig.Settings.HideCompleted)
                {
                    var completeItems = _runtimeGameConfig.ProgressImagesGlobal.Images
                        .Where(i => _runtimeGameConfig.IsImageCompleted(i.Key))
                        .OrderByDescending(i => i.Value.Timestamp)
                        .Select(i => i.Key);
                    
                    progressItems = progressItems.Concat(completeItems);
                }

                _workHistoryImageList.Initialize(GameEnums.ImageListMode.WorkHistory.ToString(), progressItems.ToList(), result =>
                {
                    callback(result);
                });
                return true;
            }
            return false;
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == false)
            {
                if (!_backButtonManager.ContainsAction(_backObject))
                {
                    _backButtonManager.AddAction(CloseApplication, _backObject);
                }

                if (_pauseTime.AddHours(1) > DateTime.UtcNow)
                {
                    _dailyReward.CheckDailyReward();
                }
                else
                {
                    _sceneLoader.LoadScene(GameEnums.Scenes.Initialize);
                }
            }
            else
            {
                _pauseTime = DateTime.UtcNow;
            }
        }

        private void OnInterstitialClosed()
        {
            DebugManager.Log("OneSignalSetup");
            _adsManager.ShowBanner();
            InitializeManager.OneSignalSetup();
            _dailyReward.CheckDailyReward();
        }
        
        private static void CloseApplication()
        {
#if UNITY_ANDROID
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call<bool>("moveTaskToBack", true);
#endif
        }
    }
}
