/*
 * Sends named analytics events, with optional key-value parameters, to Facebook, Firebase and
 * Branch through one Zenject-bound MonoBehaviour whose logging methods are mostly static and
 * funnel into LogEvent. Facebook and Firebase events logged before their SDKs are ready are held
 * in static lists and replayed later. The Facebook list is replayed from the FB.Init callback
 * started by the first Initialize, and the Firebase list when a FirebaseInitializeSignal reports
 * completion. Branch events are not sent until BranchManager reports ready. Initialize must run
 * first, since it sets the static Instance that counter events and image-progress enrichment read.
 * Subscription events share a remembered window and placement id: opening a paywall sets them, and
 * skip, fail or success clear them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Firebase.Analytics;
using Facebook.Unity;
using Newtonsoft.Json;
using Zenject;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Zenject calls Initialize after injection and Dispose at container teardown. Only the first
    /// instance to initialize becomes the static singleton and is kept across scene loads; later
    /// instances leave shared state alone.
    /// </summary>
    public class AnalyticsManager : MonoBehaviour, IInitializable, IDisposable
    {
        /// <summary>
        /// A deferred event: its name and the same parameter dictionary reference the caller
        /// passed, replayed unchanged once the SDK is ready.
        /// </summary>
        private struct EventStruct
        {
            public string Event;
            public Dictionary<string, object> Parameters;
        }

        /// <summary>
        /// Window and placement of the most recent subscription screen, attached to the later
        /// tapped, cancel, fail and success events; some methods write these backing fields
        /// directly, bypassing the properties below.
        /// </summary>
        private static string _lastSubscriptionWindowId = string.Empty;
        private static string _lastSubscriptionPlacementId = string.Empty;

        /// <summary>
        /// Set once by the first Initialize and never cleared here.
        /// </summary>
        private static AnalyticsManager _instance;

        /// <summary>
        /// Filled by Zenject. CheckEvent and the day-one tracking read and save user data through
        /// _runtimeGameConfig.
        /// </summary>
        [Inject]
        private readonly GameConfig _gameConfig;
        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject]
        private readonly GlobalCoroutineManager _globalCoroutineManager;
        [Inject]
        private readonly SignalBus _signalBus;

        public static AnalyticsManager Instance => _instance;

        /// <summary>
        /// Static queues, filled by LogFacebookEvent and LogFirebaseEvent while their SDK is not
        /// ready, and drained by CheckQueueFbEvents and OnFirebaseInitialize.
        /// </summary>
        private static readonly List<EventStruct> _facebookEvents = new List<EventStruct>();
        private static readonly List<EventStruct> _firebaseEvents = new List<EventStruct>();

        /// <summary>
        /// Set only in InitializeFB. It decides whether Facebook calls go out at once or are
        /// queued, and whether a Facebook purchase is logged at all.
        /// </summary>
        private static bool _fbInitialized;

        /// <summary>
        /// Reads never return null: a null backing value is replaced with string.Empty first.
        /// window_id therefore stays in the parameter dictionaries, where LogFirebaseEvent and
        /// LogBranchEvent would drop a null value.
        /// </summary>
        private static string lastSubscriptionWindowId
        {
            get
            {
                if (string.IsNullOrEmpty(_lastSubscriptionWindowId))
                    _lastSubscriptionWindowId = string.Empty;

                return _lastSubscriptionWindowId;
            }
            set => _lastSubscriptionWindowId = value;
        }

        /// <summary>
        /// Same null-to-empty rule as the window id, so placement_id is always present in the
        /// parameters it is added to.
        /// </summary>
        private static string lastSubscriptionPlacementId
        {
            get
            {
                if (string.IsNullOrEmpty(_lastSubscriptionPlacementId))
                    _lastSubscriptionPlacementId = string.Empty;

                return _lastSubscriptionPlacementId;
            }
            set => _lastSubscriptionPlacementId = value;
        }

        /// <summary>
        /// The static-instance guard makes repeat calls or second instances do nothing. Order:
        /// Facebook init starts (asynchronously if FB is not yet initialized), then day-one
        /// tracking, then the Firebase-ready subscription, then the config event. That last event
        /// goes through LogEvent, so it is queued for any SDK that is not yet ready.
        /// </summary>
        public void Initialize()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);

                InitializeFB(true);
                CheckDayOneTime();

                _signalBus.Subscribe<FirebaseInitializeSignal>(OnFirebaseInitialize);
				
                // Round-trips the configs through JSON to get a dictionary of their top-level
                // serialized members. Nested objects come back as JSON tokens, which the Firebase
                // and Branch helpers turn into text with ToString.
                LogConfigs(JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(_runtimeGameConfig.Configs)));
            }
        }

        /// <summary>
        /// Adds the whole seconds since the current level loaded to the avg_time counter, which may
        /// fire its configured event. The cast truncates, so 59.9 s adds 59.
        /// </summary>
        public void Dispose()
        {
            CheckEvent(GameEnums.Events.avg_time, (int)Time.timeSinceLevelLoad);
        }

        /// <summary>
        /// Unity passes false on resume. If FB is ready this only reports an app activation;
        /// otherwise it re-runs FB.Init without replaying the queue.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if(!pauseStatus)
            {
                InitializeFB(false);
            }
        }

        /// <summary>
        /// If FB is already initialized, this marks it ready and activates the app. Otherwise it
        /// clears the flag and calls FB.Init, and the callback does the rest. Facebook events
        /// logged between Init and the callback land in the queue. The queue is replayed only when
        /// initialize is true, which is the call from Initialize.
        /// </summary>
        private static void InitializeFB(bool initialize)
        {
            if (FB.IsInitialized) // FB.Init() has already been called so we can now activate the app
            {
                _fbInitialized = true;
                FB.ActivateApp();
            }
            else
            {
                _fbInitialized = false;
                FB.Init(() =>
                {
                    _fbInitialized = true;
                    FB.ActivateApp();  // Signal an app activation App Event
                    // Runs after the flag is set, so this event's Facebook call goes out directly
                    // instead of being queued.
                    LogInitializing();
                    // A saved preference makes first_open_custom fire once per install rather than
                    // once per launch.
                    if (!UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.FirstOpenLogged, false))
                    {
                        LogFirstOpenCustom();
                        UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.FirstOpenLogged, true);
                    }
                    if (initialize)
                    {
                        CheckQueueFbEvents();
                    }
                });
            }
        }

        /// <summary>
        /// Adds value to a per-event counter kept in user prefs and logs the configured event once
        /// the count reaches its threshold. Only keys present in the remote event config take part.
        /// After firing, the counter is stored as -1, and any negative stored value stops further
        /// counting. Example: Count 3, Days 1. Three interstitials on day 0 fire it, but on day 2
        /// the count keeps growing and nothing fires.
        /// </summary>
        private void CheckEvent(GameEnums.Events eventId, int value)
        {
            string eventKey = eventId.ToString();
            if(_runtimeGameConfig.Events.Events != null && _runtimeGameConfig.Events.Events.ContainsKey(eventKey))
            {
                int currentCount = UserPrefsManager.GetInt(eventKey);
                if(currentCount >= 0)
                {
                    currentCount += value;
                    var baseEvent = _runtimeGameConfig.Events.Events[eventKey];
                    if (currentCount >= baseEvent.Count)
                    {
                        if (baseEvent.Days > 0)
                        {
                            // An unset first start (DateTime.MinValue) is replaced with now, so
                            // the day window starts at this call. This method changes it only in
                            // memory and does not save it.
                            if (_runtimeGameConfig.UserData.FirstStart <= DateTime.MinValue)
                            {
                                _runtimeGameConfig.UserData.FirstStart = DateTime.UtcNow;
                            }
                            // Whole days since first start, truncated: 1.9 days counts as 1. With
                            // Days = 1 the event can still fire until just under 2 days have
                            // passed.
                            if ((int)(DateTime.UtcNow - _runtimeGameConfig.UserData.FirstStart).TotalDays <= baseEvent.Days)
                            {
                                currentCount = -1;
                                LogEvent(baseEvent.EventId);
                            }
                        }
                        else
                        {
                            currentCount = -1;
                            LogEvent(baseEvent.EventId);
                        }
                    }

                    // Saved even when nothing fired, so the running count carries across sessions.
                    UserPrefsManager.SetInt(eventKey, currentCount);
                }
            }
        }

        /// <summary>
        /// Reports session minutes during the first 24 hours after first start, for minutes 0
        /// through 10. DayOneTime holds the next minute to log and is saved as it advances, so a
        /// restart resumes rather than repeats. An unset first start of DateTime.MinValue fails the
        /// date check, so nothing is logged.
        /// </summary>
        private void CheckDayOneTime()
        {
            if (DateTime.UtcNow <= _runtimeGameConfig.UserData.FirstStart.AddDays(1) &&
                _runtimeGameConfig.UserData.DayOneTime >= 0 &&
                _runtimeGameConfig.UserData.DayOneTime <= 10)
            {
                if(_runtimeGameConfig.UserData.DayOneTime == 0)
                {
                    // Postfix increment logs minute 0 and stores 1. It saves at once so a restart
                    // does not log minute 0 again.
                    LogDayOneSessionTime(_runtimeGameConfig.UserData.DayOneTime++);
                    _runtimeGameConfig.SaveUserData(true);
                }
                _globalCoroutineManager.StartCoroutine(CheckDayOneTimeCoroutine());
            }
        }

        /// <summary>
        /// Waits 60 seconds of scaled game time, logs the stored minute, advances it and saves,
        /// then repeats. It stops after minute 10 is logged or once the first day has ended.
        /// Example: a session starting at DayOneTime 4 logs 4 after one minute, 5 after two, and so
        /// on up to 10. The check comes after logging, so each started run logs at least once.
        /// </summary>
        private IEnumerator CheckDayOneTimeCoroutine()
        {
            // One WaitForSeconds instance is reused for every iteration.
            var waiter = new WaitForSeconds(60f);
            do
            {
                yield return waiter;
                LogDayOneSessionTime(_runtimeGameConfig.UserData.DayOneTime++);
                _runtimeGameConfig.SaveUserData(true);

            } while (DateTime.UtcNow <= _runtimeGameConfig.UserData.FirstStart.AddDays(1) && _runtimeGameConfig.UserData.DayOneTime <= 10);
        }

        #region System Events
        private static void LogInitializing()
        {
            LogEvent("initialize");
        }

        public static void LogFirstOpenCustom()
        {
            LogEvent("first_open_custom");
        }

        public static void LogMainFirstOpened()
        {
            LogEvent("main_first_opened");
        }

        public static void LogRateUsShown()
        {
            LogEvent("rate_us_shown");
        }

        public static void LogRateUs(string action)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["action"] = action;
            LogEvent("rate_us_action", parameters);
        }

        /// <summary>
        /// Sent as stars + 1, so an input of 0 is reported as 1 and 4 as 5.
        /// </summary>
        public static void LogRateUs(int stars)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["stars"] = stars + 1;
            LogEvent("rate_us_stars", parameters);
        }

        public static void LogDayOneSessionTime(int minute)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["minute"] = minute;
            LogEvent("day_one_session_time", parameters);
        }

        /// <summary>
        /// A null or empty dictionary sends nothing; otherwise each config entry becomes an event
        /// parameter.
        /// </summary>
        public static void LogConfigs(Dictionary<string, object> parameters)
        {
            if(parameters != null && parameters.Count > 0)
            {
                LogEvent("server_configs", parameters);
            }
        }

        public static void LogLostStreamingAssets(string newFolder, string oldFolder, string file)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["new_folder"] = newFolder;
            parameters["old_folder"] = oldFolder;
            parameters["file"] = file;
            LogEvent("lost_streaming_assets", parameters);
        }

        public static void LogOpenUrl(string url)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["url"] = url;
            LogEvent("open_url", parameters);
        }
        #endregion System Events

        #region Purchase Events
        /// <summary>
        /// Logged only when an internet connection is reported; otherwise no SDK receives it and
        /// nothing is queued. The Firebase part goes through LogFirebaseEvent and is queued until
        /// Firebase is ready. The Facebook and Branch parts are skipped while their SDK is not
        /// ready.
        /// </summary>
        public static void LogPurchase(decimal priceAmount, string priceCurrency, string packageName)
        {
            if (InternetManager.CheckInternetConnection())
            {
                LogFacebookPurchase(priceAmount, priceCurrency, packageName);
                LogFirebasePurchase(priceAmount, priceCurrency, packageName);
                LogBranchPurchase(priceAmount, priceCurrency, packageName);
            }
        }
        #endregion Purchase Events

        #region Subscr Events
        /// <summary>
        /// Adds the started and completed image counts, plus the last colored image id when it is
        /// non-empty, read from the singleton's runtime config. Before Initialize sets the
        /// instance, or without a config, the dictionary is left unchanged.
        /// </summary>
        private static void AddImagesProgressInfo(Dictionary<string, object> parameters)
        {
            if (Instance != null && Instance == _instance)
            {
                if (Instance._runtimeGameConfig != null)
                {
                    parameters["started_images"] = Instance._runtimeGameConfig.ProgressImagesGlobal.Images.Count;
                    parameters["completed_images"] = Instance._runtimeGameConfig.CompletedImages.Count;
                    if (!string.IsNullOrEmpty(Instance._runtimeGameConfig.UserData.LastColoringImageId))
                    {
                        parameters["last_coloring_image_id"] = Instance._runtimeGameConfig.UserData.LastColoringImageId;
                    }
                }
            }
        }

        /// <summary>
        /// Remembers window and placement for the later subscription events. A null or empty window
        /// id logs nothing and keeps the previous values.
        /// </summary>
        public static void LogSubscrOpened(string windowId, string placementId)
        {
            if (!string.IsNullOrEmpty(windowId))
            {
                lastSubscriptionWindowId = windowId;
                lastSubscriptionPlacementId = placementId;
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["window_id"] = lastSubscriptionWindowId;
                parameters["placement_id"] = lastSubscriptionPlacementId;
                AddImagesProgressInfo(parameters);
                LogEvent("Subscr_opened", parameters);
            }
        }

        /// <summary>
        /// Clears the remembered ids whether or not the event was logged, so a later fail or
        /// success with no new open, tap or restore logs nothing.
        /// </summary>
        public static void LogSkipPaidBanner(string windowId)
        {
            if (!string.IsNullOrEmpty(windowId))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["window_id"] = windowId;
                AddImagesProgressInfo(parameters);
                LogEvent("Subscr_skipped", parameters);
            }

            _lastSubscriptionWindowId = string.Empty;
            _lastSubscriptionPlacementId = string.Empty;
        }

        /// <summary>
        /// Overwrites the remembered window but keeps the placement from the last open. A null
        /// window id reads back as empty through the property.
        /// </summary>
        public static void LogSubscrTapped(string itemId, string windowId)
        {
            lastSubscriptionWindowId = windowId;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["item_id"] = itemId;
            parameters["window_id"] = lastSubscriptionWindowId;
            parameters["placement_id"] = lastSubscriptionPlacementId;
            AddImagesProgressInfo(parameters);
            LogEvent("Subscr_tapped", parameters);
        }

        /// <summary>
        /// Unlike fail and success, this logs even with no remembered window and leaves the
        /// remembered ids in place, so a following attempt still carries them.
        /// </summary>
        public static void LogSubscrCancel(string itemId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["item_id"] = itemId;
            parameters["window_id"] = lastSubscriptionWindowId;
            parameters["placement_id"] = lastSubscriptionPlacementId;
            AddImagesProgressInfo(parameters);
            LogEvent("Subscr_cancel", parameters);
        }

        /// <summary>
        /// Logs only if a window is remembered, checked on the backing field, then clears both ids.
        /// A second fail or success without a new open, tap or restore therefore logs nothing.
        /// </summary>
        public static void LogSubscrFail(string itemId)
        {
            if (!string.IsNullOrEmpty(_lastSubscriptionWindowId))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["item_id"] = itemId;
                parameters["window_id"] = lastSubscriptionWindowId;
                parameters["placement_id"] = lastSubscriptionPlacementId;
                AddImagesProgressInfo(parameters);
                LogEvent("Subscr_fail", parameters);
            }

            _lastSubscriptionWindowId = string.Empty;
            _lastSubscriptionPlacementId = string.Empty;
        }

        /// <summary>
        /// Same rule as LogSubscrFail: logs only with a remembered window, then clears both ids.
        /// </summary>
        public static void LogSubscrSuccess(string itemId)
        {
            if (!string.IsNullOrEmpty(_lastSubscriptionWindowId))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["item_id"] = itemId;
                parameters["window_id"] = lastSubscriptionWindowId;
                parameters["placement_id"] = lastSubscriptionPlacementId;
                AddImagesProgressInfo(parameters);
                LogEvent("Subscr_success", parameters);
            }

            _lastSubscriptionWindowId = string.Empty;
            _lastSubscriptionPlacementId = string.Empty;
        }
        #endregion Subscr Events

        #region Booster Events
        public static void LogBoosterItemSelect(string imageId, string itemId, string color)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["booster_id"] = itemId;
            parameters["color"] = color;
            LogEvent("booster_tapped", parameters);
        }

        public static void LogBoosterItemUse(string imageId, string itemId, string color)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["booster_id"] = itemId;
            parameters["color"] = color;
            LogEvent("booster_used", parameters);
        }

        public static void LogBoosterItemAdd(string imageId, string itemId, string color)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["booster_id"] = itemId;
            parameters["color"] = color;
            LogEvent("booster_add", parameters);
        }
        #endregion Booster Events

        #region InApp Events
        /// <summary>
        /// Besides the event, adds 1 to three config-driven counters. Instance must already be set
        /// by Initialize, or the CheckEvent calls throw NullReferenceException.
        /// </summary>
        public static void LogInterAdShow()
        {
            LogEvent("inter_shown");
            Instance.CheckEvent(GameEnums.Events.avg_inter_shown, 1);
            Instance.CheckEvent(GameEnums.Events.inter_shown_d0, 1);
            Instance.CheckEvent(GameEnums.Events.avg_ad_shown, 1);
        }
        public static void LogInterAdClick()
        {
            LogEvent("inter_clicked");
        }
        public static void LogBannerAdClick()
        {
            LogEvent("banner_clicked");
        }
        /// <summary>
        /// The enum value itself goes into the dictionary. Firebase and Branch send it through
        /// ToString, which gives the member name.
        /// </summary>
        public static void LogRewardedAdShow(GameEnums.RewardType type)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["type"] = type;
            LogEvent("reward_shown", parameters);
        }
        public static void LogRewardedClick(GameEnums.RewardType type)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["type"] = type;
            LogEvent("reward_click", parameters);
        }
        /// <summary>
        /// Sends a generic event carrying the type name and a second event named
        /// reward_{name}_success, then adds 1 to three counters, which needs Instance to be set.
        /// </summary>
        public static void LogRewardedAdSuccess(GameEnums.RewardType type)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["type"] = type.ToString();
            LogEvent("reward_success", parameters);
            LogEvent($"reward_{type.ToString()}_success");
            Instance.CheckEvent(GameEnums.Events.avg_reward_success, 1);
            Instance.CheckEvent(GameEnums.Events.reward_success_d0, 1);
            Instance.CheckEvent(GameEnums.Events.avg_ad_shown, 1);
        }
        public static void LogRewardedAdBooster(string imageId, string itemId, string color)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["booster_id"] = itemId;
            parameters["image_id"] = imageId;
            parameters["color"] = color;
            LogEvent("rewardBooster_tapped", parameters);
        }
        public static void LogRewardedImage(string imageId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            LogEvent("rewardImage_tapped", parameters);
        }
        #endregion InApp Events.

        #region Main Events
        public static void LogLibraryTapped()
        {
            LogEvent("library_tapped");
        }

        public static void LogLibraryShown()
        {
            LogEvent("library_shown");
        }

        public static void LogDailyTapped()
        {
            LogEvent("daily_tapped");
        }

        public static void LogDailyOpened()
        {
            LogEvent("daily_opened");
        }

        public static void LogDailyShown()
        {
            LogEvent("daily_shown");
        }

        public static void LogNewsTapped()
        {
            LogEvent("news_list_tapped");
        }

        public static void LogNewsShown()
        {
            LogEvent("news_list_shown");
        }

        public static void LogWorkHistoryTapped()
        {
            LogEvent("work_history_tapped");
        }

        public static void LogWorkHistoryShown()
        {
            LogEvent("work_history_shown");
        }

        public static void LogSettingsTapped()
        {
            LogEvent("settings_tapped");
        }

        public static void LogSettingsShown()
        {
            LogEvent("settings_shown");
        }

        public static void LogCategoryTapped(string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["category_id"] = categoryId;
            LogEvent("category_tapped", parameters);
        }

        public static void LogShowCategory(string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["category_id"] = categoryId;
            LogEvent("category_opened", parameters);
        }

        /// <summary>
        /// Passes the caller's dictionary through as is. The same reference is stored if an event
        /// is queued, so later changes by the caller show up in the replayed event.
        /// </summary>
        public static void LogDailyRewards(Dictionary<string, object> parameters)
        {
            LogEvent("daily_bonus_get", parameters);
        }
        #endregion Main Events.

        #region Library Events
        public static void LogFindMoreTapped()
        {
            LogEvent("find_more_tapped");
        }
        #endregion Library Events.

        #region Image Events
        public static void LogGetMoreTapped()
        {
            LogEvent("more_images");
        }

        public static void LogImageBonusGet(string imageId, string source)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["source"] = source;
            LogEvent("image_bonus_get", parameters);
        }

        public static void LogUserConnected(string imageId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            LogEvent("user_connected", parameters);
        }
        #endregion Image Events.

        #region News Events
        public static void LogNewsTapped(string key)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["key"] = key;
            LogEvent("news_tapped", parameters);
        }
        #endregion News Events

        #region Banner Event
        /// <summary>
        /// The event name comes from the caller. A null or empty eventId reaches no SDK, but the
        /// call still writes to the debug log.
        /// </summary>
        public static void LogTopBannerClickEvent(string bannerId, string eventId, string linkTo)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["banner_name"] = bannerId;
            parameters["link_to"] = linkTo;
            LogEvent(eventId, parameters);
        }
        #endregion Banner Event

        #region Image Event
        public static void LogImageImpressions(string imageId, string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["category_id"] = categoryId;
            LogEvent("image_impressions", parameters);
        }
        #endregion Image Event.

        #region Tutor Events
        public static void LogTutorialStart(int count)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["count"] = count;
            LogEvent("tutor_opened", parameters);
        }
        /// <summary>
        /// Takes seconds and reports whole minutes, rounded to the nearest: 100 s gives 2, 80 s
        /// gives 1.
        /// </summary>
        public static void LogTutorialComplete(float time)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["time"] = UnityEngine.Mathf.RoundToInt(time / 60f);
            LogEvent("tutor_completed", parameters);
        }
        public static void LogTutorialLeave(float time, int steps)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["time"] = UnityEngine.Mathf.RoundToInt(time / 60f);
            parameters["steps"] = steps;
            LogEvent("tutor_skipped", parameters);
        }
        /// <summary>
        /// The type parameter is added only when non-empty.
        /// </summary>
        public static void LogTutorialStep(float time, int steps, string type = null)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["time"] = UnityEngine.Mathf.RoundToInt(time / 60f);
            parameters["steps"] = steps;
            if (!string.IsNullOrEmpty(type))
            {
                parameters["type"] = type;
            }
            LogEvent("tutor_step", parameters);
        }
        #endregion Tutor Events

        #region Game Events
        public static void LogImageOpened(string imageId, string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["category_id"] = categoryId;
            LogEvent("image_opened", parameters);
        }

        public static void LogColoringStart(string imageId, string source, string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["source"] = source;
            parameters["category_id"] = categoryId;
            LogEvent("coloring_start", parameters);
        }

        /// <summary>
        /// Time goes in as seconds and is reported in rounded minutes, like the tutorial events;
        /// percents is passed through unchanged.
        /// </summary>
        public static void LogColoringLeave(string imageId, float time, int percents, string source, string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["time"] = UnityEngine.Mathf.RoundToInt(time / 60f);
            parameters["percents"] = percents;
            parameters["source"] = source;
            parameters["category_id"] = categoryId;
            LogEvent("coloring_session", parameters);
        }

        public static void LogColoringComplete(string imageId, float time, bool completeAll, string source, string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["time"] = UnityEngine.Mathf.RoundToInt(time / 60f);
            parameters["complete_all"] = completeAll;
            parameters["source"] = source;
            parameters["category_id"] = categoryId;
            LogEvent("coloring_complete", parameters);
        }

        public static void LogColoringRestarted(string imageId, string categoryId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["category_id"] = categoryId;
            LogEvent("coloring_restarted", parameters);
        }

        public static void LogNextImageOpened(string imageId, string button)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["button"] = button;
            LogEvent("next_opened", parameters);
        }

        /// <summary>
        /// The char is boxed into the dictionary, and Firebase and Branch send it as a
        /// one-character string.
        /// </summary>
        public static void LogUseZoomPanel(char id)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["action"] = id;
            LogEvent("zooming_use", parameters);
        }

        public static void LogDoubleTap()
        {
            LogEvent("double_tap");
        }
        #endregion Game Events.

        #region Music Events
        public static void LogOpenMusicMenu()
        {
            LogEvent("music_open");
        }
        public static void PlayMusic(string musicId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["music_id"] = musicId;
            LogEvent("music_play", parameters);
        }

        public static void LogUnlockMusic(string musicId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["music_id"] = musicId;
            LogEvent("music_unlock", parameters);
        }

        public static void LogUnlockAllMusicTapped()
        {
            LogEvent("music_unlock_all_tapped");
        }
        #endregion Music Events

        #region Share Events
        public static void LogSharingClick(string imageId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            LogEvent("shareBtn_tapped", parameters);
        }

        public static void LogSharingSaveClick(string imageId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            LogEvent("saveBtn_tapped", parameters);
        }

        public static void LogSharingOpened(string imageId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            LogEvent("shareScr_opened", parameters);
        }

        public static void LogSharing(string imageId, string type)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            parameters["type"] = type;
            LogEvent("sharing", parameters);
        }

        public static void LogRestart(string imageId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["image_id"] = imageId;
            LogEvent("redoBtn_tapped", parameters);
        }

        public static void LogSharingAppClick()
        {
            LogEvent("share_button_link");
        }
        #endregion Share Events

        #region Settings Events
        public static void LogSettingsContactUsTapped()
        {
            LogEvent("contactUs_tapped");
        }

        public static void LogSettingsHelpCenterTapped()
        {
            LogEvent("helpCenter_tapped");
        }

        /// <summary>
        /// Writes the backing fields directly, so a following restore success or fail is logged
        /// with these ids. A null id here reads back as empty through the properties. The event
        /// itself carries no parameters.
        /// </summary>
        public static void LogSettingsPurchasesRestored(string windowId, string placementId)
        {
            _lastSubscriptionWindowId = windowId;
            _lastSubscriptionPlacementId = placementId;
            LogEvent("purchases_restored_tapped");
        }

        public static void LogSettingsPrivacyTapped()
        {
            LogEvent("privacy_tapped");
        }

        public static void LogSettingsAboutUsTapped()
        {
            LogEvent("aboutUs_tapped");
        }

        public static void LogSettingsSharingApp()
        {
            LogEvent("sharingApp_tapped");
        }

        public static void LogSettingsTutorialTapped()
        {
            LogEvent("tutorial_tapped");
        }

        public static void LogSettingsToggleer(string itemId, bool on)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["item_id"] = itemId;
            parameters["enable"] = on;
            LogEvent("settings_toggle", parameters);
        }
        #endregion Settings Events

        #region Our App Events
        public static void LogOurAppTapped(string itemId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["item_id"] = itemId;
            LogEvent("our_app_tapped", parameters);
        }
        #endregion Our App Events

        #region Notification Events
        public static void LogNotificationClick()
        {
            LogEvent("notification_tapped");
        }
        #endregion Settings Events

        #region Service Methods
        /// <summary>
        /// Called from the FB.Init callback after the flag is set, so each replay is sent rather
        /// than queued again. It iterates a snapshot array, letting entries be removed from the
        /// live list during the loop. Remove compares the struct by value and drops the first entry
        /// with the same name and dictionary reference.
        /// </summary>
        private static void CheckQueueFbEvents()
        {
            if (_facebookEvents.Any())
            {
                try
                {
                    foreach (var e in _facebookEvents.ToArray())
                    {
                        LogFacebookEvent(e.Event, null, e.Parameters);
                        _facebookEvents.Remove(e);
                    }
                }
                catch (Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Drains the Firebase queue only when the signal reports completion. Each replay goes
        /// through LogFirebaseEvent, which checks FirebaseManager.IsComplete on its own.
        /// DebugManager is marked as having analytics initialized whether or not the signal
        /// completed.
        /// </summary>
        private void OnFirebaseInitialize(FirebaseInitializeSignal signal)
        {
            if (signal.IsComplete && _firebaseEvents.Any())
            {
                try
                {
                    foreach (var e in _firebaseEvents.ToArray())
                    {
                        LogFirebaseEvent(e.Event, e.Parameters);
                        _firebaseEvents.Remove(e);
                    }
                }
                catch (Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }

            DebugManager.InitializedAnalytics = true;
        }

        /// <summary>
        /// Each SDK helper sends or queues on its own, so one SDK not being ready does not hold
        /// back the others. A null or empty name reaches no SDK. In a debug build, events with
        /// parameters are logged to DebugManager as the name plus key=value pairs joined by ';'.
        /// Otherwise only the name goes to Unity's console, in release builds too.
        /// </summary>
        private static void LogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            if (!string.IsNullOrEmpty(eventName))
            {
                LogFacebookEvent(eventName, null, parameters);
                LogFirebaseEvent(eventName, parameters);
                LogBranchEvent(eventName, parameters);
            }
            if (parameters != null && DebugModeManager.isDebugBuild)
            {
                DebugManager.LogFormat("Log event: {0}\r\n{1}", eventName, string.Join(";", parameters.Select(x => $"{x.Key}={x.Value}").ToArray()));
            }
            else
            {
                Debug.LogFormat("Log event: {0}", eventName);
            }
        }

        /// <summary>
        /// Both callers in this class pass a null count. Exceptions are caught and logged, so a
        /// Facebook failure does not stop LogEvent from reaching Firebase and Branch.
        /// </summary>
        private static void LogFacebookEvent(string eventName, float? count = null, Dictionary<string, object> parameters = null)
        {
            try
            {
                if (_fbInitialized)
                    FB.LogAppEvent(eventName, count, parameters);
                else
                    _facebookEvents.Add(new EventStruct { Event = eventName, Parameters = parameters });
            }
            catch (Exception ex)
            {
                DebugManager.LogException(ex);
            }
        }

        /// <summary>
        /// Every non-null parameter value is sent as its ToString text, so 5 becomes "5" and true
        /// becomes "True"; null values are left out. Before Firebase reports complete, the event is
        /// queued with its original dictionary and converted only when replayed.
        /// </summary>
        private static void LogFirebaseEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            try
            {
                if (FirebaseManager.IsComplete)
                {
                    if (parameters != null)
                    {
                        // Capacity matches the parameter count; fewer entries are added when some
                        // values are null.
                        List<Parameter> firebaseParams = new List<Parameter>(parameters.Count);
                        foreach (var pair in parameters)
                        {
                            if (pair.Value != null)
                            {
                                firebaseParams.Add(new Parameter(pair.Key, pair.Value.ToString()));
                            }
                        }
                        FirebaseAnalytics.LogEvent(eventName, firebaseParams.ToArray());
                    }
                    else
                    {
                        FirebaseAnalytics.LogEvent(eventName);
                    }
                }
                else
                    _firebaseEvents.Add(new EventStruct { Event = eventName, Parameters = parameters });
            }
            catch (Exception ex)
            {
                DebugManager.LogException(ex);
            }
        }

        /// <summary>
        /// Unlike the Facebook and Firebase helpers, nothing is queued: while BranchManager is not
        /// complete the event is not sent to Branch. Parameters are attached as custom-data
        /// strings, skipping nulls.
        /// </summary>
        private static void LogBranchEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            if (BranchManager.IsComplete)
            {
                try
                {
                    BranchEvent branchEvent = new BranchEvent(eventName);
                    if (parameters != null)
                    {
                        foreach (var pair in parameters)
                        {
                            if (pair.Value != null)
                            {
                                branchEvent.AddCustomData(pair.Key, pair.Value.ToString());
                            }
                        }
                    }
                    Branch.sendEvent(branchEvent);
                }
                catch (Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }
        }
        #endregion Service Methods.

        #region Purchase Methods
        /// <summary>
        /// The decimal price is cast to float for the SDK, so amounts are rounded to the nearest
        /// float value. The call is skipped, not queued, before FB is ready, and the debug line is
        /// written either way.
        /// </summary>
        private static void LogFacebookPurchase(decimal priceAmount, string priceCurrency, string packageName)
        {
            try
            {
                if (_fbInitialized)
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>(3)
                    {
                        { "priceAmount", (float)priceAmount },
                        { "priceCurrency", priceCurrency },
                        { "packageName", packageName }
                    };
                    FB.LogPurchase((float)priceAmount, priceCurrency, parameters);
                }
            }
            catch (Exception ex)
            {
                DebugManager.LogException(ex);
            }
            DebugManager.Log("LogFacebookPurchase");
        }

        /// <summary>
        /// Goes through LogFirebaseEvent, so it is queued until Firebase is ready, and the float
        /// price arrives as a string.
        /// </summary>
        private static void LogFirebasePurchase(decimal priceAmount, string priceCurrency, string packageName)
        {
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>(3)
                {
                    { "priceAmount", (float)priceAmount },
                    { "priceCurrency", priceCurrency },
                    { "packageName", packageName }
                };
                LogFirebaseEvent("in_app_purchase", parameters);
            }
            catch (Exception ex)
            {
                DebugManager.LogException(ex);
            }
            DebugManager.Log("LogFirebasePurchase");
        }

        /// <summary>
        /// Rounds the price to a whole number before passing it on, so 4.99 becomes 5; packageName
        /// is not sent.
        /// </summary>
        private static void LogAppodealPurchase(decimal priceAmount, string priceCurrency, string packageName)
        {
            try
            {
                AppodealAds.Unity.Api.Appodeal.trackInAppPurchase(Mathf.RoundToInt((float)priceAmount), priceCurrency);
            }
            catch (Exception ex)
            {
                DebugManager.LogException(ex);
            }
            DebugManager.Log("LogAppMetricaPurchase");
        }

        /// <summary>
        /// Skipped entirely until BranchManager reports complete.
        /// </summary>
        private static void LogBranchPurchase(decimal priceAmount, string priceCurrency, string packageName)
        {
            if (BranchManager.IsComplete)
            {
                try
                {
                    // Sends the purchase only when the currency code parses as a
                    // BranchCurrencyType member; any other code sends nothing. This overload of
                    // Enum.TryParse is case-sensitive and also accepts numeric strings.
                    if (Enum.TryParse(priceCurrency, out BranchCurrencyType currency))
                    {
                        BranchEvent branchEvent = new BranchEvent(BranchEventType.PURCHASE);
                        // Revenue is a float, while the priceAmount custom data keeps the full
                        // decimal text.
                        branchEvent.SetRevenue((float)priceAmount);
                        branchEvent.SetCurrency(currency);
                        branchEvent.AddCustomData("packageName", packageName);
                        branchEvent.AddCustomData("priceAmount", priceAmount.ToString());
                        branchEvent.AddCustomData("priceCurrency", priceCurrency);
                        Branch.sendEvent(branchEvent);
                    }
                }
                catch (Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }
            DebugManager.Log("LogBranchPurchase");
        }
        #endregion Purchase Methods.
    }
}
