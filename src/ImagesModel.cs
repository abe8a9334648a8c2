/*
 * Saved image catalogue keyed by string, with a lookup that tolerates a missing dictionary and
 * version seeding from the images entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class ImagesModel : DBModel
{
	public static string FileName = "Images.save";

	[JsonProperty("images", NullValueHandling = NullValueHandling.Ignore)]
	public Dictionary<string, ImageModel> Images = new Dictionary<string, ImageModel>();

	/// <summary>
	/// Returns null when the key is missing or Images was nulled.
	/// </summary>
	public ImageModel GetImage(string key)
	{
		ImageModel result = null;
		if (Images != null)
			Images.TryGetValue(key, out result);
		return result;
	}

	public override void CheckVersion(VersionsModel versions)
	{
		if (Timestamp == 0L && versions != null)
			Timestamp = versions.Images;
	}
}
