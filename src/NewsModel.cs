/*
 * Saved news entries keyed by string, each with a link, priority, image and nested localization;
 * NeedWaiting returns false for this set.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json;
using Briralix;

[System.Serializable]
public class NewsModel : DBModel
{
	public const string FileName = "News.save";

	[JsonProperty("news", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, NewsItemModel> Items = new Dictionary<string, NewsItemModel>();

	public override bool NeedWaiting()
	{
		return false;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		// Seeds Timestamp from the news version only while it is still 0.
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.News;
	}

	[System.Serializable]
	public class NewsItemModel
	{
		[JsonProperty("link", NullValueHandling = NullValueHandling.Ignore)]
		public string Link;
		[JsonProperty("priority", NullValueHandling = NullValueHandling.Ignore)]
		public int Priority;
		[JsonProperty("image", NullValueHandling = NullValueHandling.Ignore)]
		public string Image;
		/// <summary>
		/// The outer key selects an inner map of strings, as in LocalizationModel; a null in the
		/// JSON leaves the empty default.
		/// </summary>
		[JsonProperty("localization", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, Dictionary<string, string>> Localization = new Dictionary<string, Dictionary<string , string>>();
	}
}
