/*
 * Schedules daily-reward reminders as local notifications. Initialize cancels the existing set,
 * parses localized JSON into title and message pairs, and schedules one notification per id with a
 * randomly picked text. ClearNotifications cancels the same ids, so the id ranges in both methods
 * must stay in step.
 */
#define __ANDROID__
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;
using GameEnums;

public class LocalPushesManager
{
    #region Variables

    #region Private

    [Inject] private readonly LocalizationManager _localizationManager;
    [Inject] private readonly GameConfig _gameConfig;

    #endregion

    #region Public
    #endregion

    #endregion

    #region Events
    #endregion

    #region Event handlers
    #endregion

    #region Public methods

    public void Initialize()
    {
        ClearNotifications();

        var texts = _localizationManager.GetValue(LocalizationKey.DailyRewardPush);
        // The error handler marks every deserialization error as handled, so malformed JSON gives
        // null or partial data instead of throwing. The check below then skips scheduling.
        var settings = new JsonSerializerSettings() { Error = (se, ev) => { ev.ErrorContext.Handled = true; } };
        var notificationTexts = JsonConvert.DeserializeObject<NotificationTexts>(texts, settings);
        var editTime = _gameConfig.GetDailyRewardTimeNotification();
        if (notificationTexts != null && notificationTexts.Notifications != null && notificationTexts.Notifications.Any()) 
        {
            // Ids 1 to 14 fire daily, then 16, 18 and so on up to 30 fire every other day, for 22
            // notifications. Each fires at midnight plus editTime minutes, e.g. editTime 600 gives
            // 10:00 on each of those days.
            for (int i = 1; i <= 14; i++)
            {
                DateTime time = DateTime.Today.AddDays(i).AddMinutes(editTime);
                // The int overload of Random.Range excludes its upper bound, so the index stays
                // inside the list.
                CreateNotification(i, time, notificationTexts.Notifications[UnityEngine.Random.Range(0, notificationTexts.Notifications.Count)]);
            }

            for (int i = 16; i <= 30; i+=2)
            {
                DateTime time = DateTime.Today.AddDays(i).AddMinutes(editTime);
                CreateNotification(i, time, notificationTexts.Notifications[UnityEngine.Random.Range(0, notificationTexts.Notifications.Count)]);
            }
        }

        DebugManager.Log("Create local notifications");
    }

    public static void ClearNotifications()
    {
        for (int i = 1; i <= 14; i++)
        {
            CancelNotification(i);
        }

        for (int i = 16; i <= 30; i += 2)
        {
            CancelNotification(i);
        }

        LocalNotification.ClearNotifications();
        DebugManager.Log("Clear local notifications");
    }

    private static void CancelNotification(int id)
    {
        LocalNotification.CancelNotification(id);
    }

    private static void CreateNotification(int id, DateTime time, NotificationTexts.NotificationText notification)
    {
        var title = notification.Title;
        var message = notification.Message;

        using (AndroidJavaClass jc = new AndroidJavaClass("com.lordano.one_signal_extensions.ExtensionGcmBroadcastReceiver"))
        {
            // Both strings pass through a static Java method before scheduling, which requires an
            // Android runtime.
            title = (jc.CallStatic<string>("FixNotificationMessage", title));
            message = (jc.CallStatic<string>("FixNotificationMessage", message));
        }

        // The scheduling call takes a delay rather than a time, computed here from the local
        // clock.
        LocalNotification.SendNotification(id, time - DateTime.Now, title,
            message);
    }
    #endregion

    #region Private methods
    #endregion

    #region Help classes
    [Serializable]
    private class NotificationTexts
    {
        [JsonProperty("notifications")]
        public readonly List<NotificationText> Notifications = new List<NotificationText>();

        [Serializable]
        public class NotificationText
        {
            [JsonProperty("title")]
            public string Title;
            [JsonProperty("message")]
            public string Message;
        }
    }
    #endregion
}
