/*
 * Saved category catalogue keyed by string, with a lookup that tolerates a missing dictionary and
 * a version check that ignores the app version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Briralix;
using UnityEngine;

[System.Serializable]
public class CategoriesModel : DBModel
{
	public const string FileName = "Categories.save";

	[JsonProperty("categories", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, CategoryModel> Categories = new Dictionary<string, CategoryModel>();

	/// <summary>
	/// Returns null when the key is absent or the dictionary itself was nulled.
	/// </summary>
	public CategoryModel GetItem(string key)
	{
		CategoryModel result = null;
		if (Categories != null)
			Categories.TryGetValue(key, out result);
		return result;
	}

	/// <summary>
	/// Unlike the base class, a changed app version alone does not force a reload; only debug mode
	/// or a newer version does.
	/// </summary>
	public override bool NeedUpdate(long version)
	{
		if (DebugModeManager.isDebugBuild || version > Timestamp)
			return true;

		return false;
	}

	/// <summary>
	/// Seeds Timestamp from the categories version only while it is still 0.
	/// </summary>
	public override void CheckVersion(VersionsModel versions)
	{
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.Categories;
	}
}
