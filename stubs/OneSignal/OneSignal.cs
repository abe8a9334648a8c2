// Stand-in for OneSignal push (global namespace): the init builder keeps the notification-opened handler; a test opens a notification with OneSignal.OpenNotification(...), which calls it.
using System.Collections.Generic;

public class OSNotificationPayload
{
	public string title;
	public string body;
	public Dictionary<string, object> additionalData;
}

public class OSNotification
{
	public OSNotificationPayload payload;
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
}

public class OneSignal
{
	public enum OSInFocusDisplayOption
	{
		None,
		InAppAlert,
		Notification
	}

	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public class UnityBuilder
	{
		public string appID;
		public NotificationOpened notificationOpenedDelegate;

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
		{
			notificationOpenedDelegate = inNotificationOpenedDelegate;
			return this;
		}

		public void EndInit()
		{
			Initialized = this;
		}
	}

	/// <summary>
	/// Assigning this has no effect in this stub; in OneSignal it chooses how a notification
	/// arriving while the app is in focus is shown.
	/// </summary>
	public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
	public static UnityBuilder Initialized { get; private set; }

	public static UnityBuilder StartInit(string appID)
	{
		return new UnityBuilder { appID = appID };
	}

	public static void OpenNotification(string title, string body, Dictionary<string, object> additionalData)
	{
		var payload = new OSNotificationPayload { title = title, body = body, additionalData = additionalData };
		Initialized?.notificationOpenedDelegate?.Invoke(new OSNotificationOpenedResult { notification = new OSNotification { payload = payload } });
	}
}
