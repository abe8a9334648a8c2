/*
 * Saved list of other games, each with a name, an image and store links per platform, plus a
 * shared top-level links entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Briralix;

[System.Serializable]
public class OurGamesModel : DBModel
{
	public const string FileName = "OurGames.save";

	/// <summary>
	/// Has no default, so it stays null when the JSON omits it or gives null.
	/// </summary>
	[JsonProperty("links", NullValueHandling = NullValueHandling.Ignore)]
	public LinksModel Links;

	[JsonProperty("our_games", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, OurGameModel> Items = new Dictionary<string, OurGameModel>();

	public override bool NeedWaiting()
	{
		return false;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		// Seeds Timestamp from the our_games version only while it is 0.
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.OurGames;
	}

	[System.Serializable]
	public class OurGameModel
	{
		[JsonProperty("image")]
		public string Image;
		[JsonProperty("name")]
		public string Name;
		[JsonProperty("links", NullValueHandling = NullValueHandling.Ignore)]
		public LinksModel Links;
	}

	[System.Serializable]
	public class LinksModel
	{
		[JsonProperty("android")]
		public string Android;
		[JsonProperty("ios")]
		public string Ios;
	}
}
