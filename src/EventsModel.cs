/*
 * Saved event definitions keyed by string, each with a day count and per-platform counts;
 * NeedWaiting returns false for this set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class EventsModel : DBModel
{
	public const string FileName = "Events.save";

	[JsonProperty("events")]
	public Dictionary<string,EventModel> Events = new Dictionary<string, EventModel>();

	public override bool NeedWaiting()
	{
		return false;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		// Seeds Timestamp from the events version only while it is still 0.
		if(Timestamp == 0L && versions != null)
			Timestamp = versions.Events;
	}

	[System.Serializable]
	public class EventModel
	{
		[JsonProperty("eventId")]
		public string EventId;
		[JsonProperty("days")]
		public long Days;
		[JsonIgnore]
		public long Count
		{
			get
			{
				// Reads only the Android count; with no count object the limit is long.MaxValue.
				if(count != null)
					return count.Android;
				return long.MaxValue;
			}
		}
		[JsonProperty("count")]
		public CountModel count;

		[System.Serializable]
		public class CountModel
		{
			[JsonProperty("android")]
			public long Android;
			[JsonProperty("ios")]
			public long Ios;
		}
	}
}
