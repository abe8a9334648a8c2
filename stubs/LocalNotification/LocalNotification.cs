// Stand-in for the local notifications plugin (global LocalNotification): scheduled notifications are kept in LocalNotification.Scheduled;
// CancelNotification removes one by id; ClearNotifications removes those already due (the ones that would be on display).
using System;
using System.Collections.Generic;

public class LocalNotification
{
	public class Notification
	{
		public int Id;
		public DateTime FireTime;
		public string Title;
		public string Message;
		public bool Sound;
		public bool Vibrate;
		public bool Lights;
		public string BigIcon;
		public string SoundName;
		public string Channel;
		public string ImagePath;
	}

	public static readonly List<Notification> Scheduled = new List<Notification>();

	public static void SendNotification(int id, TimeSpan delay, string title, string message, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, string imagePath)
	{
		CancelNotification(id);
		Scheduled.Add(new Notification { Id = id, FireTime = DateTime.Now + delay, Title = title, Message = message, Sound = sound, Vibrate = vibrate, Lights = lights, BigIcon = bigIcon, SoundName = soundName, Channel = channel, ImagePath = imagePath });
	}

	public static void CancelNotification(int id)
	{
		Scheduled.RemoveAll(n => n.Id == id);
	}

	public static void ClearNotifications()
	{
		var now = DateTime.Now;
		Scheduled.RemoveAll(n => n.FireTime <= now);
	}
}
