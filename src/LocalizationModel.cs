/*
 * Saved localization tables, where an outer key selects an inner map of strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Briralix;

[System.Serializable]
public class LocalizationModel : DBModel
{
	public const string FileName = "Localization.save";

	[JsonProperty("localization", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, Dictionary<string, string>> Localization = new Dictionary<string, Dictionary<string , string>>();

	/// <summary>
	/// Returns that inner map, or null when the key or the whole table is missing.
	/// </summary>
	public Dictionary<string, string> GetLocalization(string key)
	{
		Dictionary<string, string> result = null;
		if (Localization != null)
			Localization.TryGetValue(key, out result);
		return result;
	}

	/// <summary>
	/// Only debug mode or a newer version triggers a reload; an app version change alone does not.
	/// </summary>
	public override bool NeedUpdate(long version)
	{
		if (DebugModeManager.isDebugBuild || version > Timestamp)
			return true;

		return false;
	}

	public override bool NeedWaiting()
	{
		return false;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.Localization;
	}
}
