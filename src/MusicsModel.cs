/*
 * Saved music tracks keyed by string, each with an image, a sound and a localization key, plus a
 * lookup that tolerates a missing dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Briralix;

[System.Serializable]
public class MusicsModel : DBModel
{
	public const string FileName = "Musics.save";

	[JsonProperty("musics", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, MusicModel> Items = new Dictionary<string, MusicModel>();

	/// <summary>
	/// Returns null when the key or the dictionary is missing.
	/// </summary>
	public MusicModel GetItem(string key)
	{
		MusicModel result = null;
		if (Items != null)
			Items.TryGetValue(key, out result);
		return result;
	}

	/// <summary>
	/// A reload is forced by debug mode or a newer version, not by an app version change.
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
		// Seeds Timestamp from the musics version only while it is 0.
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.Musics;
	}

	[System.Serializable]
	public class MusicModel
	{
		[JsonProperty("image")]
		public string Image;
		[JsonProperty("sound")]
		public string Sound;
		[JsonProperty("localization")]
		public string Localization;
	}
}
