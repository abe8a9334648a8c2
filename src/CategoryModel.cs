/*
 * One category entry as read from JSON: image, colour, localization key, item keys, and a priority
 * kept as a string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class CategoryModel
{
	[JsonProperty("image")]
	public string Image;
	[JsonProperty("prior")]
	public string Prior;
	[JsonIgnore]
	public int Priority
	{
		get
		{
			int priority = int.MaxValue;
			// Priority is parsed from Prior again on every read rather than stored.
			int.TryParse(Prior, out priority);
			return priority;
		}
	}
	[JsonProperty("color")]
	public string Color;
	[JsonProperty("localization")]
	public string Localization;

	[JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
	public List<string> Items = new List<string>();
}
