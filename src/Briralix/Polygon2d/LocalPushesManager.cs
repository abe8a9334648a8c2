/*
 * Schedules local notifications. A ReinitDailyNotificationsSignal cancels the known IDs, then
 * schedules daily-reward reminders built from localized JSON texts and the pushes listed in the
 * runtime config, timed from the user's first start. Pausing the app schedules one reminder
 * showing the last saved work, for users without a subscription. The first instance to initialize
 * becomes the static Instance and survives scene loads.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Briralix.Localization;
using MenuKeys = Briralix.Localization.LocalizationKey;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

namespace Briralix.Polygon2d
{
    public class ReinitDailyNotificationsSignal
    {
    }

    public class LocalPushesManager : MonoBehaviour, IInitializable
    {
        [Inject] private readonly LocalizationManager _localizationManager;
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly SignalBus _signalBus;
        public const string LastWorkFileName = "last_save.jpg";

        private static LocalPushesManager _instance;
        public static LocalPushesManager Instance => _instance;

        [Serializable]
        private class NotificationTexts
        {
            [JsonProperty("notifications")]
            public readonly System.Collections.Generic.List<NotificationText> Notifications
                = new System.Collections.Generic.List<NotificationText>();

            [Serializable]
            public class NotificationText
            {
                [JsonProperty("title")]
                public string Title;
                [JsonProperty("message")]
                public string Message;
            }
        }

        public void Initialize()
        {
            // Only the first instance is stored, but every initialized instance subscribes to the
            // signal.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            _signalBus.Subscribe<ReinitDailyNotificationsSignal>(ReinitDailyNotifications);
        }

        private void ReinitDailyNotifications()
        {
            ClearNotifications();
            CreateDailyRewardPushes();
            CreateLocalPushes();
            DebugManager.Log("Create local notifications");
        }

        private void CreateDailyRewardPushes()
        {
            var notifJsonString = _localizationManager.GetValue(MenuKeys.months);
            // The error handler marks every deserialization error as handled, so malformed JSON
            // gives a partial or null object instead of an exception; the null and empty check
            // below covers that.
            var settings = new JsonSerializerSettings
            {
                Error = (se, ev) => { ev.ErrorContext.Handled = true; }
            };
            var notificationTexts = JsonConvert.DeserializeObject<NotificationTexts>(notifJsonString, settings);
            // The value is added as minutes after midnight, so 600 would give 10:00 on each
            // scheduled day.
            var hour = _gameConfig.GetDailyRewardTimeNotification();
            if (notificationTexts?.Notifications != null && notificationTexts.Notifications.Any())
            {
                // Every title becomes the same localized string, whatever the JSON held.
                var dailyTitle = _localizationManager.GetValue("daily_boosters");
                foreach (var text in notificationTexts.Notifications)
                {
                    text.Title = dailyTitle;
                }
                //days 1-14
                for (var date = 1; date <= 14; date++)
                {
                    // The day offset doubles as the notification ID, giving IDs 1–14 here and 16,
                    // 18 … 30 below, 22 in all, which are the IDs ClearNotifications cancels;
                    // Random.Range with int bounds excludes the upper one, so any text can be
                    // picked.
                    var time = DateTime.Today.AddDays(date).AddMinutes(hour);
                    CreateNotification(date, time,
                        notificationTexts.Notifications[Random.Range(0, notificationTexts.Notifications.Count)]);
                }
                //days 16-30 (each second day)
                for (var date = 16; date <= 30; date += 2)
                {
                    var time = DateTime.Today.AddDays(date).AddMinutes(hour);
                    CreateNotification(date, time,
                        notificationTexts.Notifications[Random.Range(0, notificationTexts.Notifications.Count)]);
                }
            }
        }

        //{ id, LocalPushModel}
        private void CreateLocalPushes()
        {
            if (_runtimeGameConfig.LocalPushes.Pushes != null &&
                _runtimeGameConfig.LocalPushes.Pushes.Any())
            {
                // IDs start at 1000 and advance only for pushes still in the future;
                // ClearNotifications cancels 1000 to 1010, eleven IDs.
                var id = 1000;
                foreach (var kvp in _runtimeGameConfig.LocalPushes.Pushes)
                {
                    var time = kvp.Value.GetDate(_runtimeGameConfig.UserData.FirstStart);
                    if (time > DateTime.Now)
                    {
                        CreateNotification(id++, time,
                            _localizationManager.GetValue(kvp.Value.LocalizationTitle),
                            _localizationManager.GetValue(kvp.Value.LocalizationMessage));
                    }
                }
            }
        }

        public static void ClearNotifications()
        {
            // Cancels the IDs the daily reward schedule and the config pushes use; ID 1100 is
            // handled separately in OnApplicationPause.
            for (var i = 1; i <= 14; i++)
            {
                CancelNotification(i);
            }
            for (var i = 16; i <= 30; i += 2)
            {
                CancelNotification(i);
            }
            for (var i = 1000; i <= 1010; i++)
            {
                CancelNotification(i);
            }
            LocalNotification.ClearNotifications();
            DebugManager.Log("Clear local notifications");
        }

        private static void CancelNotification(int id)
        {
            // An exception from one cancel is logged, so the remaining IDs are still cancelled.
            try
            {
                LocalNotification.CancelNotification(id);
            }
            catch (Exception e)
            {
                DebugManager.LogException(e);
            }
        }

        private static void CreateNotification(int id, DateTime time, NotificationTexts.NotificationText notification)
        {
            CreateNotification(id, time, notification.Title, notification.Message);
        }

        private static void CreateNotification(int id, DateTime time,
            string title, string message, string imagePath = null)
        {
            DebugManager.LogFormat("CreateNotification: id={0}, time={1}, title={2}, message={3}",
                id, time, title, message);

            if (GameConfig.GetSdk() < 23)
            {
                // char.IsSurrogate is true for both halves of a surrogate pair, so characters
                // outside the Basic Multilingual Plane, such as most emoji, are dropped whole
                // below SDK 23.
                title = new string(title.Where(c => !char.IsSurrogate(c)).ToArray());
                message = new string(message.Where(c => !char.IsSurrogate(c)).ToArray());
            }

            // The delay is the target time minus now, so a time already past gives a negative
            // span.
            LocalNotification.SendNotification(id, time - DateTime.Now, title, message,
                true, true, true, "ic_onesignal_large_icon_default", null, "default", imagePath);
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                var currentDate = DateTime.Now;
                // nextDate starts min hours after now. If its hour is below max hours, it moves to
                // today at max hours. If it then lies before now, falls on a later day, or its
                // hour reaches delay hours, it moves to tomorrow at max hours. Example with min 2,
                // max 10, delay 22: pausing at 15:00 gives 17:00 today, at 07:00 gives 10:00
                // today, and at 21:00 gives 10:00 tomorrow.
                var nextDate = currentDate.AddHours(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.uncompleted_image_notification_min_hours, 0));
                if (nextDate.TimeOfDay.Hours < int.Parse(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.uncompleted_image_notification_max_hours, "")))
                {
                    nextDate = currentDate.Date.AddHours(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.uncompleted_image_notification_max_hours, 0));
                }

                if (nextDate < currentDate || nextDate.Date > currentDate.Date
                    || nextDate.TimeOfDay.Hours >= _gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.uncompleted_image_notification_delay_hours, 0))
                {
                    nextDate = currentDate.Date.AddDays(1).AddHours(int.Parse(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.uncompleted_image_notification_max_hours, "")));
                }

                // The reminder is scheduled only when the final hour is below delay hours.
                if (nextDate.TimeOfDay.Hours < _gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.uncompleted_image_notification_delay_hours, 0))
                {
                    string path = Path.Combine(Application.persistentDataPath, _gameConfig.GetScreenshotPath(true),
                        LastWorkFileName);

                    // Any earlier reminder is cancelled here, so at most one stays pending, even
                    // when no new one is created below.
                    CancelNotification(1100);
                    if (!IAPManager.Instance.HasSubscription() && File.Exists(path))
                    {
                        var title = _localizationManager.GetValue(MenuKeys.dont_leave_key);
                        var message = _localizationManager.GetValue(MenuKeys.my_works_missing);
                        // The saved image path is handed to the notification as its image.
                        CreateNotification(1100, nextDate, title, message, path);
                    }
                }
            }
        }

        public void OnOpenNotification(string s)
        {
            // Only the MyWorks payload opens anything; other strings are ignored.
            if (s == "MyWorks")
            {
                _signalBus.TryFire<OpenMyWorksFromNotificationSignal>();
            }
        }
    }
}
