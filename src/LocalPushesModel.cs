/*
 * Saved local notification templates. Each computes its next firing time from the first start
 * time, an earliest offset, a daily clock time and a latest offset. NeedWaiting returns false for
 * this set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

[System.Serializable]
public class LocalPushesModel : DBModel
{
	public const string FileName = "LocalPushes.save";

	[JsonProperty("notifications")]
	public Dictionary<string, LocalPushModel> Pushes = new Dictionary<string, LocalPushModel>();

	public override bool NeedWaiting()
	{
		return false;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.LocalPushes;
	}

	[System.Serializable]
	public class LocalPushModel
	{
		[JsonProperty("localization_title")]
		public string LocalizationTitle;

		[JsonProperty("localization_message")]
		public string LocalizationMessage;

		[JsonProperty("min_time")]
		public short MinTime;

		[JsonProperty("min_time_type")]
		public GameEnums.LocalNotificationTimeType MinTimeType;

		[JsonProperty("max_time")]
		public short MaxTime;

		[JsonProperty("max_time_type")]
		public GameEnums.LocalNotificationTimeType MaxTimeType;

		[JsonProperty("push_time")]
		public string PushTime;

		/// <summary>
		/// Offsets are in hours, counted from the first start or, for the Today type, from today
		/// and now. Example: first start 10:00, MinTime 2, PushTime "09:00": 09:00 that day is not
		/// after 12:00, so it moves to 09:00 the next day; with MaxTime 24 the latest is 10:00 the
		/// next day, so 09:00 is returned.
		/// </summary>
		public DateTime GetDate(DateTime firstStartTime)
		{
			firstStartTime = firstStartTime.ToLocalTime();
			var startDate = (MinTimeType != GameEnums.LocalNotificationTimeType.Today ? firstStartTime.Date.AddHours(MinTime) : DateTime.Today.AddHours(MinTime)).Date;
			int time = GetTime();
			var minTime = MinTimeType != GameEnums.LocalNotificationTimeType.Today ? firstStartTime.AddHours(MinTime) : DateTime.Now.AddHours(MinTime);
			if (startDate.AddMinutes(time) <= minTime)
				startDate = startDate.AddDays(1).Date;
			startDate = startDate.AddMinutes(time);
			var maxTime = MaxTimeType != GameEnums.LocalNotificationTimeType.Today ? firstStartTime.AddHours(MaxTime) : DateTime.Now.AddHours(MaxTime);
			// DateTime.MinValue signals that the clock time falls after the latest allowed moment.
			return startDate <= maxTime ? startDate : DateTime.MinValue;
		}

		private int GetTime()
		{
			// Reads the first hours:minutes match in PushTime as minutes after midnight, so
			// "19:30" gives 1170; with no match it returns 0, which is midnight.
			string text = PushTime;
			Regex regex = new Regex("(\\d{1,2})\\:(\\d{1,2})");
			if (regex.IsMatch(text))
			{
				int hour = int.Parse(regex.Match(text).Groups[1].Value);
				int min = int.Parse(regex.Match(text).Groups[2].Value);
				return min + hour * 60;
			}
			return 0;
		}
	}
}
