/*
 * Saved purchasable items keyed by string, looked up either by that key or by the store ID inside
 * each item.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Briralix;
using UnityEngine;

[System.Serializable]
public class PaidItemsModel : DBModel
{
	public const string FileName = "PaidItems.save";

	[JsonProperty("paid_items", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, PaidItemModel> Items = new Dictionary<string, PaidItemModel>();

	public PaidItemModel GetItem(string key)
	{
		PaidItemModel result = null;
		if (Items != null)
			Items.TryGetValue(key, out result);
		return result;
	}

	/// <summary>
	/// Scans entries in dictionary order and returns the first whose StoreId.ID equals key, or null
	/// when none match.
	/// </summary>
	public PaidItemModel GetSpecificItem(string key)
	{
		if (Items != null)
			return Items.FirstOrDefault(i => i.Value.StoreId.ID == key).Value;
		return null;
	}

	public string GetSpecificKey(string key)
	{
		// When nothing matches, this yields the Key of the default pair, which is null;
		// string.Empty comes only when Items is null.
		if (Items != null)
			return Items.FirstOrDefault(i => i.Value.StoreId.ID == key).Key;
		return string.Empty;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.PaidItems;
	}
}
