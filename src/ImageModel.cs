/*
 * One image record from JSON with asset paths per platform, screenshot sizes, category and
 * collection links, and flags. Some values are derived on first read: the daily date is parsed and
 * cached, and the update date falls back to the numeric key. DailyComparer lets daily images be
 * deduplicated by date.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class ImageModel
{
	[JsonProperty("key")]
	public string Key;
	[JsonProperty("preview")]
	public string Image;
	[JsonProperty("mini")]
	public string MiniImage;
	[JsonProperty("medium")]
	public string MediumImage;
	[JsonProperty("ios")]
	public string Ios;
	[JsonProperty("android")]
	public string Android;
	[JsonProperty("ios_2d")]
	public string Ios2D;
	[JsonProperty("android_2d")]
	public string Android2D;
	[JsonProperty("web")]
	public string Web;

	[JsonProperty("collections", NullValueHandling = NullValueHandling.Ignore)]
	public string[] Collections = new string[0];
	[JsonProperty("categories", NullValueHandling = NullValueHandling.Ignore)]
	public string[] Categories = new string[0];

	[JsonProperty("popular", NullValueHandling = NullValueHandling.Ignore)]
	public bool Popular = false;
	[JsonProperty("premium", NullValueHandling = NullValueHandling.Ignore)]
	public bool Premium = false;
	[JsonProperty("date")]
	public long Timestamp;
	/// <summary>
	/// Raw daily flag; Daily below also requires dailyDate to be non-empty.
	/// </summary>
	[JsonProperty("daily")]
	private bool daily;
	[JsonProperty("dailydate")]
	private string dailyDate;
	[JsonProperty("hard_mode", NullValueHandling = NullValueHandling.Ignore)]
	public bool Hard = false;
	[JsonProperty("hidden", NullValueHandling = NullValueHandling.Ignore)]
	public bool Hidden = false;

	[JsonIgnore]
	public bool Daily
	{
		get
		{
			return daily && !string.IsNullOrEmpty(dailyDate);
		}
	}

	[NonSerialized]
	[JsonIgnore]
	private DateTime _dailyDate = DateTime.MinValue;

	[JsonIgnore]
	public DateTime DailyDate
	{
		get
		{
			// A failed parse leaves MinValue, so a bad date string is parsed again on each read.
			if(_dailyDate == DateTime.MinValue && !string.IsNullOrEmpty(dailyDate))
				DateTime.TryParse(dailyDate, out _dailyDate);
			return _dailyDate;
		}
	}

	[JsonIgnore]
	public long UpdateDate
	{
		get
		{
			if(Timestamp > 0)
				return Timestamp;
			// With Timestamp 0, a Key of "1500" sets and returns Timestamp 1500; an empty key
			// gives 0, and long.Parse throws if the key is not numeric.
			return Timestamp = !string.IsNullOrEmpty(Key) ? long.Parse(Key) : 0;
		}
	}

	[JsonIgnore]
	public string Asset
	{
		get
		{
			// Prefers the Android 2D asset and falls back to the plain Android one; the iOS fields
			// are not used here.
			if(!string.IsNullOrEmpty(Android2D))
				return Android2D;
			return Android;
		}
	}

	public string GetScreenshot(GameEnums.DevicePower power = GameEnums.DevicePower.HIGHT)
	{
		// LOW maps to the mini image, MEDIUM to the medium image, and HIGHT or any other value to
		// the preview image.
		switch(power)
		{
			case GameEnums.DevicePower.LOW:
				return MiniImage;
			case GameEnums.DevicePower.MEDIUM:
				return MediumImage;
			default:
				return Image;
		}
	}

	/// <summary>
	/// Uses the same mapping as GetScreenshot and reports whether that size's path is present.
	/// </summary>
	public bool ContainsScreenshot(GameEnums.DevicePower power = GameEnums.DevicePower.HIGHT)
	{
		switch(power)
		{
			case GameEnums.DevicePower.LOW:
				return !string.IsNullOrEmpty(MiniImage);
			case GameEnums.DevicePower.MEDIUM:
				return !string.IsNullOrEmpty(MediumImage);
			default:
				return !string.IsNullOrEmpty(Image);
		}
	}

	/// <summary>
	/// Treats two entries as equal when their images have the same parsed daily date.
	/// </summary>
	public class DailyComparer : IEqualityComparer<KeyValuePair<string, ImageModel>>
	{
		public bool Equals(KeyValuePair<string, ImageModel> x, KeyValuePair<string, ImageModel> y)
		{
			return x.Value.DailyDate == y.Value.DailyDate;
		}

		public int GetHashCode(KeyValuePair<string, ImageModel> image)
		{
			// Hashes only the time-of-day text, so equal dates always hash alike while different
			// days may share a hash.
			return image.Value.DailyDate.ToLongTimeString().GetHashCode();
		}
	}
}
